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
    /// Save the CoE Index and SubIndex.
    /// </summary>
    internal class CoeInitCmdInfo
    {
        /// <summary>
        /// Get or set the OD Index 
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Get or set the OD SubIndex.
        /// </summary>
        public int SubIndex { get; set; }
    }
}
