namespace Delta.ESIPaser
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Device節點資訊
    /// </summary>
    [Serializable]
    public class DeviceInfo
    {
        /// <summary>
        /// Lists and Slots start empty, so a device without Sm, PDOs, InitCmds or Slots never
        /// gives null there. Dc, Profile and InfoType stay null when the ESI has no such element.
        /// </summary>
        public DeviceInfo()
        {
            this.SmList = new List<string>();
            this.RxPdos = new List<PdoInfo>();
            this.TxPdos = new List<PdoInfo>();
            this.InitCmd = new List<InitCmdInfo>();
            this.Slots = new Slots();
        }

        /// <summary>
        /// Physics屬性
        /// </summary>
        public string Physics { get; set; }

        /// <summary>
        /// 型號(Type節點文字)
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 名稱(Name節點)
        /// </summary>
        public string DetailName { get; set; }

        public uint ProductCode { get; set; }

        public uint RevisionNo { get; set; }

        public string GroupType { get; set; }

        public string DeviceImageData16x14 { get; set; }

        public InfoTypeInfo InfoType { get; set; }

        public ProfileInfo Profile { get; set; }

        public Slots Slots { get; set; }

        /// <summary>
        /// Sm節點文字,依檔案順序
        /// </summary>
        public List<string> SmList { get; set; }

        public List<PdoInfo> RxPdos { get; set; }

        public List<PdoInfo> TxPdos { get; set; }

        public List<InitCmdInfo> InitCmd { get; set; }

        /// <summary>
        /// Dc節點資訊
        /// </summary>
        public DCInfo Dc { get; set; }
    }
}
