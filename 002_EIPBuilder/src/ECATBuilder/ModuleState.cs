/*
 * Data holder for one module: device name, INI text, node and module ids, the IsRight flag,
 * monitored object parameters and IO mappings by key.
 */
using System.Collections.Generic;

namespace ECATBuilder
{
    public class ModuleState
    {
        public string DeviceName { get; set; }
        public string IniContent { get; set; }
        public int NodeId { get; set; }
        public int ModuleId { get; set; }
        public bool IsRight { get; set; }
        public List<ModuleECAT.ObjParameter> ObjectMonitorList { get; set; }
        public Dictionary<string, IOMappingInfo> IoMappingDic { get; set; }



    }
    
     
}
