using System;
using System.Collections.Generic;
using System.Linq;
using Delta.ESIPaser;
using EIPBuilder.NetworkNode;
using EIPBuilder.Utility;

namespace ECATBuilder
{
    /// <summary>
    /// The EtherCAT helper layer over the operator's network: shared editor state, the chain of
    /// slaves (each module names the module and port before it in PreviousInfo), the physics of the
    /// ports, the per-slave ini copies and the ESI cache, and the data-type helpers of the tabs.
    /// </summary>
    public static partial class EcatUtility
    {
        #region Shared state
        private static readonly NetworkMemonto undoRedoMemonto = new NetworkMemonto();

        /// <summary>
        /// The undo and redo history of the network, the I/O mapping and the slave tab.
        /// </summary>
        public static NetworkMemonto UndoRedoMemonto
        {
            get { return undoRedoMemonto; }
        }

        public static void UndoRedoMemontoClear()
        {
            undoRedoMemonto.Clear();
        }

        /// <summary>
        /// The device ini and operation mode of the open slave tab, recorded with each undo state.
        /// </summary>
        public static SlaveSettingTabState SlaveSettingTabState { get; set; } = new SlaveSettingTabState();

        /// <summary>
        /// The slave last copied, for paste; null when nothing was copied.
        /// </summary>
        public static ModuleState CopyDeviceState { get; set; }

        /// <summary>
        /// While set, the bottom tabs are not rebuilt (bulk changes such as joining scanned slaves).
        /// </summary>
        public static bool IsTempPauseRefreshBottomTab { get; set; }
        #endregion

        #region Topology
        /// <summary>
        /// The order in which a frame entering at port A leaves a slave's ports (A, D, B, C), so
        /// slaves are listed in the order of their position on the bus.
        /// </summary>
        private static readonly Port[] PORT_ORDER = { Port.DEFAULT, Port.A, Port.D, Port.B, Port.C };

        private class ModuleEntry
        {
            public int NodeId;
            public bool IsMaster;
            public ModuleInfo Module;
            public ModuleECAT Ecat;
        }

        private static List<NodeInfo> GetAllNodeInfo()
        {
            BaseOperator op = ProjectInfo.GetOperator();
            return op.GetAllNodeId().Select(id => op.GetNode(id)).Where(x => x != null).ToList();
        }

        private static List<ModuleEntry> GetAllModuleEntries()
        {
            List<ModuleEntry> list = new List<ModuleEntry>();
            foreach (NodeInfo node in GetAllNodeInfo())
            {
                foreach (ModuleInfo module in node.GetAllModuleList(true))
                {
                    list.Add(new ModuleEntry() { NodeId = node.Id, IsMaster = node.IsMaster, Module = module, Ecat = module.ModuleBase as ModuleECAT });
                }
            }
            return list;
        }

        /// <summary>
        /// The modules whose PreviousInfo names the given module, in port order.
        /// </summary>
        private static List<ModuleEntry> GetNextEntries(List<ModuleEntry> all, int nodeId, int moduleId)
        {
            return all.Where(x => x.Ecat != null && x.Ecat.PreviousInfo != null
                                  && x.Ecat.PreviousInfo.NodeId == nodeId && x.Ecat.PreviousInfo.ModuleId == moduleId
                                  && !(x.NodeId == nodeId && x.Module.Id == moduleId))
                      .OrderBy(x => Array.IndexOf(PORT_ORDER, x.Ecat.PreviousInfo.Port))
                      .ToList();
        }

        private static void VisitChain(List<ModuleEntry> all, ModuleEntry entry, List<ModuleEntry> result, bool sameNodeOnly)
        {
            if (result.Contains(entry))
            {
                return;
            }
            result.Add(entry);
            foreach (ModuleEntry next in GetNextEntries(all, entry.NodeId, entry.Module.Id))
            {
                if (sameNodeOnly && (next.NodeId != entry.NodeId || next.Module.Id == ModuleInfo.CPU_MOUDLE_ID))
                {
                    continue;
                }
                VisitChain(all, next, result, sameNodeOnly);
            }
        }

        /// <summary>
        /// Every module in bus order: each master, then depth first along the ports. Modules
        /// not reachable from a master come last, in network order.
        /// </summary>
        private static List<ModuleEntry> GetSortedEntries()
        {
            List<ModuleEntry> all = GetAllModuleEntries();
            List<ModuleEntry> result = new List<ModuleEntry>();
            foreach (ModuleEntry master in all.Where(x => x.IsMaster && x.Module.Id == ModuleInfo.CPU_MOUDLE_ID))
            {
                VisitChain(all, master, result, false);
            }
            result.AddRange(all.Where(x => !result.Contains(x)));
            return result;
        }

        public static List<NodeInfo> GetMasterNodeInfoList()
        {
            return GetAllNodeInfo().Where(x => x.IsMaster).ToList();
        }

        /// <summary>
        /// All modules in bus order, so a module always comes after the one it is connected to.
        /// </summary>
        public static List<ModuleInfo> GetAllSortModuleList(bool isIncludeMaster)
        {
            return GetSortedEntries().Where(x => isIncludeMaster || !x.IsMaster).Select(x => x.Module).ToList();
        }

        /// <summary>
        /// The node ids in bus order (the order of their CPU modules).
        /// </summary>
        public static List<int> GetAllSortNodeId(bool isIncludeMaster = true)
        {
            return GetSortedEntries().Where(x => x.Module.Id == ModuleInfo.CPU_MOUDLE_ID && (isIncludeMaster || !x.IsMaster))
                                     .Select(x => x.NodeId).Distinct().ToList();
        }

        public static int GetFirstSlaveNodeId()
        {
            List<int> ids = GetAllSortNodeId(false);
            return ids.Any() ? ids[0] : -1;
        }

        /// <summary>
        /// The E-Bus modules of a node chained after the given module, in bus order; the given
        /// module comes first unless it is the CPU module.
        /// </summary>
        public static void GetSortModuleList(int nodeId, ref List<ModuleInfo> moduleList, int moduleId = -1)
        {
            List<ModuleEntry> all = GetAllModuleEntries();
            List<ModuleEntry> result = new List<ModuleEntry>();
            ModuleEntry start = all.FirstOrDefault(x => x.NodeId == nodeId && x.Module.Id == moduleId);
            if (start != null)
            {
                VisitChain(all, start, result, true);
            }
            moduleList = result.Where(x => x.Module.Id != ModuleInfo.CPU_MOUDLE_ID).Select(x => x.Module).ToList();
        }

        /// <summary>
        /// The nodes whose CPU module is connected to any module of the given node.
        /// </summary>
        public static List<NodeInfo> GetConnectedNodeInfoList(int nodeId)
        {
            return GetAllNodeInfo().Where(x => x.Id != nodeId && x.CpuModule.ModuleBase is ModuleECAT
                                               && (x.CpuModule.ModuleBase as ModuleECAT).PreviousInfo != null
                                               && (x.CpuModule.ModuleBase as ModuleECAT).PreviousInfo.NodeId == nodeId).ToList();
        }

        /// <summary>
        /// The modules (E-Bus modules and CPU modules of other nodes) connected to the given module.
        /// </summary>
        public static List<ModuleInfo> GetConnectedModuleInfoList(int nodeId, int moduleId)
        {
            return GetNextEntries(GetAllModuleEntries(), nodeId, moduleId).Select(x => x.Module).ToList();
        }

        public static void GetNodeIdModuleIdFromModuleECAT(ModuleECAT moduleECAT, out int nodeId, out int moduleId)
        {
            ModuleEntry entry = GetAllModuleEntries().FirstOrDefault(x => moduleECAT != null && ReferenceEquals(x.Ecat, moduleECAT));
            nodeId = entry == null ? -1 : entry.NodeId;
            moduleId = entry == null ? -1 : entry.Module.Id;
        }

        public static void GetNodeIdModuleIdFromModuleInfo(ModuleInfo moduleInfo, out int nodeId, out int moduleId)
        {
            ModuleEntry entry = GetAllModuleEntries().FirstOrDefault(x => ReferenceEquals(x.Module, moduleInfo));
            nodeId = entry == null ? -1 : entry.NodeId;
            moduleId = entry == null ? -1 : entry.Module.Id;
        }

        public static void GetNodeIdModuleIdFromStationAddress(uint stationAddress, out int nodeId, out int moduleId)
        {
            ModuleEntry entry = GetAllModuleEntries().FirstOrDefault(x => x.Ecat != null && x.Ecat.StationAddress == stationAddress);
            nodeId = entry == null ? -1 : entry.NodeId;
            moduleId = entry == null ? -1 : entry.Module.Id;
        }

        public static ModuleECAT GetModuleECATFromStationAddress(uint stationAddress)
        {
            ModuleEntry entry = GetAllModuleEntries().FirstOrDefault(x => x.Ecat != null && x.Ecat.StationAddress == stationAddress);
            return entry == null ? null : entry.Ecat;
        }

        public static bool IsDuplicateNodeID(uint stationAddress)
        {
            return GetModuleECATFromStationAddress(stationAddress) != null;
        }

        public static bool AnySlaveExist()
        {
            return GetAllNodeInfo().Any(x => !x.IsMaster);
        }

        /// <summary>
        /// Reads a project tree key: "3" is node 3, "3.right.2" its right module 2 and
        /// "3.slots..." the slots of node 3. Other keys (root, master) leave the values unchanged.
        /// </summary>
        public static void ParserProjectTreeNodeName(string name, ref int nodeId, ref int moduleId, ref bool isRight)
        {
            string[] parts = (name ?? string.Empty).Split('.');
            int id;
            if (!int.TryParse(parts[0], out id))
            {
                return;
            }
            nodeId = id;
            moduleId = ModuleInfo.CPU_MOUDLE_ID;
            isRight = true;
            int module;
            if (parts.Length >= 3 && (parts[1] == "right" || parts[1] == "left") && int.TryParse(parts[2], out module))
            {
                moduleId = module;
                isRight = parts[1] == "right";
            }
        }

        #endregion

        #region Physics
        /// <summary>
        /// One character of a Physics string per port, A first: Y and H are Ethernet (MII), K and
        /// E are E-Bus, anything else (space) an unused port.
        /// </summary>
        private static PortType GetPortType(char physics)
        {
            switch (char.ToUpperInvariant(physics))
            {
                case 'Y':
                case 'H':
                    return PortType.MII;
                case 'K':
                case 'E':
                    return PortType.EBUS;
                default:
                    return PortType.NONE;
            }
        }

        /// <summary>
        /// The output ports (B, C, D) of the given type. For example "YYK " with MII gives B.
        /// </summary>
        public static List<Port> GetSlaveOutputPortListByPhysics(PortType portType, string physics)
        {
            List<Port> ports = new List<Port>();
            physics = physics ?? string.Empty;
            for (int i = 1; i < physics.Length && i < 4; i++)
            {
                if (GetPortType(physics[i]) == portType)
                {
                    ports.Add((Port)(i + 1));
                }
            }
            return ports;
        }

        /// <summary>
        /// The type of port A, the port a slave is connected through.
        /// </summary>
        public static PortType GetInputPortType(string physics)
        {
            if (string.IsNullOrEmpty(physics))
            {
                return PortType.NONE;
            }
            return GetPortType(physics[0]);
        }

        /// <summary>
        /// isMii true asks about the input port (A), false about the output ports.
        /// </summary>
        public static bool CheckPhysicsExists(string physics, bool isMii, PortType portType)
        {
            if (isMii)
            {
                return GetInputPortType(physics) == portType;
            }
            return GetSlaveOutputPortListByPhysics(portType, physics).Any();
        }

        /// <summary>
        /// True when the previous device has an output port of the type and the next device's input
        /// port is of that type.
        /// </summary>
        public static bool CheckPhysicsMatch(string previousPhysics, string nextPhysics, PortType portType)
        {
            return GetSlaveOutputPortListByPhysics(portType, previousPhysics).Any() && GetInputPortType(nextPhysics) == portType;
        }

        public static bool CheckPhysicsMatch(ModuleECAT previous, ModuleECAT next, PortType portType)
        {
            if (previous == null || next == null)
            {
                return false;
            }
            return CheckPhysicsMatch(previous.Device.Physics, next.Device.Physics, portType);
        }

        /// <summary>
        /// True when the device can be chained after a copy of itself.
        /// </summary>
        public static bool CheckPhysicsCascade(string physics)
        {
            PortType input = GetInputPortType(physics);
            return input != PortType.NONE && GetSlaveOutputPortListByPhysics(input, physics).Any();
        }
        #endregion
    }
}
