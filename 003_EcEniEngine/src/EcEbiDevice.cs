using System.Collections.Generic;

namespace EcEniEngine
{
    /// <summary>
    /// The master of an EBC file (element Config/Master). The lists hold the attributes of each
    /// CyclicTask, MasterSyncUnit, Group and SyncUnitPair element by name.
    /// </summary>
    public class EcEbiDevice
    {
        /// <summary>
        /// Distributed clocks of the master (element Master/Dc).
        /// </summary>
        public class MasterDcInfo
        {
            /// <summary>"BusShift", "MasterShift" or "ExternalSync" (attribute Mode).</summary>
            public string DcMode { get; set; }
            public bool SyncWindowMonitoring { get; set; }
            public bool SystemTime64Bit { get; set; }
        }

        public EcEbiDevice()
        {
            DcInfo = new MasterDcInfo();
            CyclicTasks = new List<Dictionary<string, string>>();
            MasterSyncUnits = new List<Dictionary<string, string>>();
            Groups = new List<Dictionary<string, string>>();
            SyncUnitPairs = new List<Dictionary<string, string>>();
        }

        public string Name { get; set; }
        public uint CycleTimeUs { get; set; }
        /// <summary>Null when the file has no Master/Dc.</summary>
        public MasterDcInfo DcInfo { get; set; }
        public List<Dictionary<string, string>> CyclicTasks { get; private set; }
        public List<Dictionary<string, string>> MasterSyncUnits { get; private set; }
        public List<Dictionary<string, string>> Groups { get; private set; }
        public List<Dictionary<string, string>> SyncUnitPairs { get; private set; }
    }
}
