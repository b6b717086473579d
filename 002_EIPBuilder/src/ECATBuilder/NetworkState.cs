/*
 * One network snapshot in the undo history: the network, node and module ids, the IsRight flag, IO
 * mappings by key and slave tab settings.
 */
using System.Collections.Generic;
using EIPBuilder.NetworkNode;

namespace ECATBuilder
{
    /// <summary>
    /// 紀錄Network的狀態
    /// 如果要改其他Network狀態要來記錄這邊
    /// </summary>
    public class NetworkState
    {
        public int NodeId { get; set; }
        public int ModuleId { get; set; }
        public bool IsRight { get; set; }
        public Network Network { get; set; }
        public Dictionary<string, IOMappingInfo> IoMappingDic { get; set; } 
        public SlaveSettingTabState SlaveSettingTabState { get; set; }
    }
}
