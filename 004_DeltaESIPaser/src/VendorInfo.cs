namespace Delta.ESIPaser
{
    using System;

    /// <summary>
    /// Model-Vendor資訊
    /// </summary>
    [Serializable]
    public class VendorInfo
    {
        /// <summary>
        /// Id屬性
        /// </summary>
        public uint Id { get; set; }

        /// <summary>
        /// Name屬性
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 圖檔資訊
        /// </summary>
        public string ImageData16x14 { get; set; }
    }
}
