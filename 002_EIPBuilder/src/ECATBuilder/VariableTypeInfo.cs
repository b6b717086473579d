namespace ECATBuilder
{

    using System;

    using Delta.ESIPaser;
    using System.Windows.Forms;
    using EIPBuilder.NetworkNode;
    using EIPBuilder.Utility;
    using ECATBuilder.Communication;
    using Resource;

    /// <summary>
    /// Saving all the EntryInfo data
    /// </summary>
    class VariableTypeInfo
    {
        /// <summary>
        /// Data type, 20020040 etc
        /// </summary>
        public PdoType Type { get; set; }

        /// <summary>
        /// Variable name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Variable size
        /// </summary>
        public int BitSize { get; set; }

        /// <summary>
        /// Bit offset
        /// </summary>
        public int BitOffs { get; set; }
    }
}
