namespace Delta.ESIPaser
{
    using System;

    /// <summary>
    /// InitCommand節點資訊
    /// </summary>
    [Serializable]
    public class InitCmdInfo
    {
        public InitCmdInfo()
        {
            // A new command starts as not overwritten by a module.
            this.OverwrittenByModule = 0;
        }

        /// <summary>
        /// 交易方向
        /// </summary>
        public Trans InitCmdTrans { get; set; }

        /// <summary>
        /// Index數據
        /// </summary>
        public uint Index { get; set; }

        /// <summary>
        /// Sub-Index數據
        /// </summary>
        public uint SubIndex { get; set; }

        /// <summary>
        /// Data數據
        /// </summary>
        public string Data { get; set; }

        /// <summary>
        /// 備註
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// CompleteAccess
        /// </summary>
        public uint? CompleteAccess { get; set; }

        /// <summary>
        /// 是否被子模塊修改
        /// </summary>
        public uint OverwrittenByModule { get; set; }
    }
}
