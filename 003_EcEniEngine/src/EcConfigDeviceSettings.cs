using System.Collections.Generic;

namespace EcEniEngine
{
    /// <summary>
    /// Master settings of a device: cycle time, distributed clocks, cyclic tasks, master sync
    /// units and the layout of the process image and its frames. The enums have the values of
    /// their EcEniDevice counterparts, which are cast to them.
    /// </summary>
    public class EcConfigDeviceSettings
    {
        [System.Flags]
        public enum EProcessImageLayout
        {
            EDefaultLayout = 0,
            EWithProtocolHeaders = (1 << 0),
            EWithVlanTag = (1 << 1),
            ENoFrameAlignment = (1 << 2),
            EAlphabeticEniOrder = (1 << 3),
            ECompatibleToEniSpecV100 = (1 << 4),
            EBrdAlStatusLastCmd = (1 << 5),
            EDisableCommandSplitting = (1 << 6),
        }

        [System.Flags]
        public enum ECyclicFrameLayoutMode
        {
            EDefaultLayout = 0,
            ESingleLogicalCommandPerFrame = (1 << 0)
        }

        [System.Flags]
        public enum EUpdateDependencyMode
        {
            EDefault = 0,
            ENoVerifications = (1 << 0),
            ENoProcessImage = (1 << 1),
        }

        public EcConfigDeviceSettings()
        {
            Dc = new EcConfigDeviceDcSettings();
            Properties = new EcConfigMasterSettings();
            CyclicTasks = new List<EcConfigDeviceCyclicTask>();
            MasterSyncUnits = new List<EcConfigDeviceMasterSyncUnit>();
            SyncUnitPairs = new List<EcConfigDeviceSyncUnitPair>();
            TraceVariables = new List<EcConfigDeviceTraceVariable>();
        }

        public uint CycleTimeUs { get; set; }
        public uint InitCmdsRetries { get; set; }
        public EcConfigDeviceDcSettings Dc { get; set; }
        public bool ByteAlignProcessImage { get; set; }
        public bool WordAlignEthercatDatagrams { get; set; }
        /// <summary>Starts each cyclic task's process image on a new frame.</summary>
        public bool ProcessImageFrameAlign { get; set; }
        public EProcessImageLayout ProcessImageLayout { get; set; }
        public ECyclicFrameLayoutMode CyclicFrameLayout { get; set; }
        public EUpdateDependencyMode UpdateDependencyMode { get; set; }
        /// <summary>EtherCAT frames carried in UDP instead of Ethernet frames of type 0x88A4.</summary>
        public bool EtherTypeUdp { get; set; }
        public bool RemoveDcNopCommand { get; set; }
        public EcConfigMasterSettings Properties { get; set; }
        public List<EcConfigDeviceCyclicTask> CyclicTasks { get; private set; }
        public List<EcConfigDeviceMasterSyncUnit> MasterSyncUnits { get; private set; }
        public List<EcConfigDeviceSyncUnitPair> SyncUnitPairs { get; private set; }
        public List<EcConfigDeviceTraceVariable> TraceVariables { get; private set; }

        /// <summary>True when any of the given layout flags is set.</summary>
        public bool IsProcessImageLayoutFeatureSet(EProcessImageLayout flags)
        {
            return (ProcessImageLayout & flags) != 0;
        }

        public bool IsUpdateDependencyModeFeatureSet(EUpdateDependencyMode flags)
        {
            return (UpdateDependencyMode & flags) != 0;
        }
    }

    /// <summary>
    /// Distributed clock settings of the master.
    /// </summary>
    public class EcConfigDeviceDcSettings
    {
        public enum EDcMode
        {
            EDcModeMasterShift = 0,
            EDcModeBusShift = 1,
            EDcModeExternalSync = 2
        }

        public static class EcDcModeHelper
        {
            /// <summary>The name used in the EBC file, e.g. "BusShift".</summary>
            public static string GetName(EDcMode mode)
            {
                return mode.ToString().Substring("EDcMode".Length);
            }
        }

        public EcConfigDeviceDcSettings()
        {
            DcSupported = true;
        }

        public EDcMode DcMode { get; set; }
        public bool DcSupported { get; set; }
        public bool ContinuousRunTimeMeasuring { get; set; }
        public bool SyncWindowMonitoring { get; set; }
        public bool SystemTime64Bit { get; set; }
        /// <summary>Station address of the slave whose SYNC signal drives the master (external sync).</summary>
        public uint ExternalSyncSlaveAddress { get; set; }
    }

    /// <summary>
    /// Named values of the master.
    /// </summary>
    public class EcConfigMasterSettings
    {
        public EcConfigMasterSettings()
        {
            Properties = new List<EcMasterProperty>();
        }

        public List<EcMasterProperty> Properties { get; private set; }
    }

    public class EcConfigDeviceCyclicTask
    {
        public string TaskId { get; set; }
        public string Comment { get; set; }
        /// <summary>Cycle time in µs; null means the device cycle time.</summary>
        public uint? CycleTime { get; set; }
        public uint? Priority { get; set; }
    }

    /// <summary>
    /// A master sync unit: process data of several slaves' sync units exchanged together in one
    /// cyclic task, optionally at fixed offsets of the process image.
    /// </summary>
    public class EcConfigDeviceMasterSyncUnit
    {
        public ushort SyncUnitId { get; set; }
        public string TaskId { get; set; }
        public string Name { get; set; }
        public bool UseFixedOffsets { get; set; }
        public uint InputOffset { get; set; }
        public uint OutputOffset { get; set; }
    }

    /// <summary>
    /// Assigns sync unit SlaveSu of the slave at SlaveAddress to master sync unit SyncUnit.
    /// </summary>
    public class EcConfigDeviceSyncUnitPair
    {
        public uint SyncUnit { get; set; }
        public uint SlaveAddress { get; set; }
        public int SlaveSu { get; set; }
    }

    /// <summary>
    /// A variable of the trace data the master reads each cycle.
    /// </summary>
    public class EcConfigDeviceTraceVariable
    {
        public string Name { get; set; }
        public string DataType { get; set; }
        public uint BitSize { get; set; }
    }
}
