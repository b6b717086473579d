namespace Delta.ESIPaser
{
    using System;

    /// <summary>
    /// Object Info節點資訊
    /// </summary>
    [Serializable]
    public class ObjectInfoTypeInfo
    {
        public string DefaultString { get; set; }

        /// <summary>
        /// Min/Max/DefaultData are decimal text made from the little-endian hex in the ESI.
        /// </summary>
        public string MinData { get; set; }

        public string MaxData { get; set; }

        public string DefaultData { get; set; }

        public string MinValue { get; set; }

        public string MaxValue { get; set; }

        public string DefaultValue { get; set; }
    }
}
