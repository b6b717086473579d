namespace Delta.ESIPaser
{
    using System.Collections.Generic;

    /// <summary>
    /// Model模型資訊
    /// </summary>
    public class ModuleType
    {
        /// <summary>
        /// Every list starts empty, so readers never meet null here unless a setter replaces a
        /// list.
        /// </summary>
        public ModuleType()
        {
            this.DetailNameList = new List<NameTypeInfo>();
            this.RxPdos = new List<PdoInfo>();
            this.TxPdos = new List<PdoInfo>();
            this.SafetyParaMapping = new List<PdoInfo>();
            this.InitCmd = new List<InitCmdInfo>();
        }

        /// <summary>
        /// 名稱
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// IdentNo
        /// </summary>
        public uint ModuleIdent { get; set; }

        /// <summary>
        /// ModuleClass
        /// </summary>
        public string ModuleClass { get; set; }

        /// <summary>
        /// ModulePdoGroup
        /// </summary>
        public int ModulePdoGroup { get; set; } = 0;

        /// <summary>
        /// 名稱列表
        /// </summary>
        public List<NameTypeInfo> DetailNameList { get; set; }

        /// <summary>
        /// RxPDO列表
        /// </summary>
        public List<PdoInfo> RxPdos { get; set; }

        /// <summary>
        /// TxPDO列表
        /// </summary>
        public List<PdoInfo> TxPdos { get; set; }

        /// <summary>
        /// 安規參數列表
        /// </summary>
        public List<PdoInfo> SafetyParaMapping { get; set; }

        /// <summary>
        /// InitCmd列表
        /// </summary>
        public List<InitCmdInfo> InitCmd { get; set; }

        /// <summary>
        /// Profile
        /// </summary>
        public ProfileInfo Profile { get; set; }

        /// <summary>
        /// DC-OpMode 名稱
        /// </summary>
        public string DcOpModeName { get; set; }

        /// <summary>
        /// ModuleImageData16x14
        /// </summary>
        public string ModuleImageData16x14 { get; set; }
    }
}
