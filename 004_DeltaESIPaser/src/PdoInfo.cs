namespace Delta.ESIPaser
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// PDO節點資訊
    /// </summary>
    [Serializable]
    public class PdoInfo
    {
        /// <summary>
        /// Only the type is set here. Index, name and Sm are left for the reader to fill in.
        /// </summary>
        public PdoInfo(PdoType type)
        {
            this.Type = type;
            this.Excludes = new List<uint>();
            this.PdoEntries = new List<PdoEntryInfo>();
            this.OverwrittenByModule = 0;
        }

        /// <summary>
        /// Index數據
        /// </summary>
        public uint Index { get; set; }

        /// <summary>
        /// 名稱數據
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Exclude數據
        /// </summary>
        public List<uint> Excludes { get; set; }

        /// <summary>
        /// PDOEntry數據,若有設定Subindex 0 為entryCount
        /// </summary>
        public List<PdoEntryInfo> PdoEntries { get; set; }

        /// <summary>
        /// PDO類型
        /// </summary>
        public PdoType Type { get; set; }

        /// <summary>
        /// PDO開放給SM
        /// </summary>
        public uint? Sm { get; set; }

        /// <summary>
        /// PDO強制啟用
        /// </summary>
        public uint Mandatory { get; set; }

        /// <summary>
        /// PDO強制固定
        /// </summary>
        public uint Fixed { get; set; }

        /// <summary>
        /// 該PDO是否被修改
        /// </summary>
        public uint OverwrittenByModule { get; set; }

        /// <summary>
        /// Index依Slot位移
        /// </summary>
        public bool DependOnSlot { get; set; }

        /// <summary>
        /// Index依SlotGroup位移
        /// </summary>
        public bool DependOnSlotGroup { get; set; }
    }
}
