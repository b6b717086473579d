namespace Delta.ESIPaser
{
    using System;

    /// <summary>
    /// PDOEntry節點資訊
    /// </summary>
    [Serializable]
    public class PdoEntryInfo
    {
        /// <summary>
        /// Index數據
        /// </summary>
        public uint Index { get; set; }

        /// <summary>
        /// Sub-Index數據
        /// </summary>
        public uint? Subindex { get; set; }

        /// <summary>
        /// 位元長度
        /// </summary>
        public uint BitLen { get; set; }

        /// <summary>
        /// 名稱數據
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 備註
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// 資料型態
        /// </summary>
        public string Datatype { get; set; }
    }
}
