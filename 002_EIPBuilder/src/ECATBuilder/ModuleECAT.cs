using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Delta.ESIPaser;
using EIPBuilder.NetworkNode;
using ModuleType = Delta.ESIPaser.ModuleType;

namespace ECATBuilder
{
    /// <summary>
    /// The EtherCAT part of one slave module: its station address, the port of the module before it,
    /// the device data read from its ini copy, the MDP slots and the CoE objects it monitors.
    /// The parsed ESI file is not kept in the module but in a cache shared by path, so the undo
    /// history's deep copies and the project file hold only EsiPath.
    /// </summary>
    [Serializable]
    public class ModuleECAT : ModuleBase
    {
        /// <summary>
        /// A CoE object (index and subindex) monitored on the slave's parameter tab.
        /// </summary>
        [Serializable]
        public class ObjParameter
        {
            public uint Index { get; set; }
            public uint SunIndex { get; set; }
            public string Name { get; set; }
            public string DataType { get; set; }
            public string Flags { get; set; }
            public string Value { get; set; }
            /// <summary>
            /// The MDP slot the object comes from, -1 for the device's own objects.
            /// </summary>
            public int SlotIndex { get; set; }
        }

        private static readonly Dictionary<string, ESI> esiCache = new Dictionary<string, ESI>(StringComparer.OrdinalIgnoreCase);

        public uint? StationAddress { get; set; }
        public EcatPreviousNodeInfo PreviousInfo { get; set; }
        public DeviceInfo Device { get; set; }
        public VendorInfo Vendor { get; set; }
        public Slots Slots { get; set; }
        public StartupChecking StartupChecking { get; set; }
        public List<ObjParameter> ObjectMonitorList { get; set; }
        /// <summary>
        /// The ESI file the device was taken from; set by AttachEsi.
        /// </summary>
        public string EsiPath { get; set; }

        /// <summary>
        /// The parsed ESI file of EsiPath, or null when there is none or it cannot be read.
        /// </summary>
        public ESI Esi
        {
            get { return LoadEsi(this.EsiPath); }
        }

        public ModuleECAT()
            : base()
        {
            this.Device = new DeviceInfo();
            this.Vendor = new VendorInfo();
            this.Slots = new Slots();
            this.StartupChecking = new StartupChecking();
            this.ObjectMonitorList = new List<ObjParameter>();
        }

        /// <summary>
        /// Forgets every parsed ESI file, so the next use reads the (reinstalled) files again.
        /// </summary>
        public static void ClearCache()
        {
            lock (esiCache)
            {
                esiCache.Clear();
            }
        }

        private static ESI LoadEsi(string esiPath)
        {
            if (string.IsNullOrWhiteSpace(esiPath))
            {
                return null;
            }
            lock (esiCache)
            {
                ESI esi;
                if (!esiCache.TryGetValue(esiPath, out esi))
                {
                    if (!File.Exists(esiPath))
                    {
                        return null;
                    }
                    esi = new ESI(esiPath);
                    if (!esi.ParseResult)
                    {
                        return null;
                    }
                    // Modules kept in a file of their own (InfoReference) join the ESI's list.
                    try
                    {
                        esi.ParseModuleInfoReferenceXML();
                    }
                    catch (Exception)
                    {
                    }
                    esiCache[esiPath] = esi;
                }
                return esi;
            }
        }

        /// <summary>
        /// Takes the ESI file of this module; false when the file is missing or cannot be parsed.
        /// </summary>
        public bool AttachEsi(string esiPath)
        {
            if (LoadEsi(esiPath) == null)
            {
                return false;
            }
            this.EsiPath = esiPath;
            return true;
        }

        public void SetDeviceInfo(DeviceInfo deviceInfo)
        {
            this.Device = deviceInfo;
        }

        /// <summary>
        /// The device of the attached ESI that this module is (same product code and revision).
        /// </summary>
        private DeviceInfo GetEsiDevice()
        {
            ESI esi = this.Esi;
            if (esi == null)
            {
                return null;
            }
            return esi.Devices.FirstOrDefault(x => x.ProductCode == this.Device.ProductCode && x.RevisionNo == this.Device.RevisionNo);
        }

        /// <summary>
        /// Attaches the ESI and builds the empty MDP slots of the device the ini copy names:
        /// each slot of the ESI gives MaxInstances slots, numbered from 0, until MaxSlotCount.
        /// </summary>
        public void InitialSlotInfo(string iniPath, string esiPath)
        {
            Delta.IO.Ini ini = new Delta.IO.Ini(iniPath);
            this.Device.ProductCode = (uint)ini.ReadInteger("Device", "ProductCode", 0);
            this.Device.RevisionNo = (uint)ini.ReadInteger("Device", "RevisionNo", 0);
            this.Slots = new Slots();
            if (!AttachEsi(esiPath))
            {
                return;
            }
            DeviceInfo device = GetEsiDevice();
            if (device == null || device.Slots == null)
            {
                return;
            }
            Delta.ESIPaser.Slots esiSlots = device.Slots;
            this.Slots.MaxSlotCount = esiSlots.MaxSlotCount;
            this.Slots.MaxSlotGroupCount = esiSlots.MaxSlotGroupCount;
            this.Slots.SlotPdoIncrement = esiSlots.SlotPdoIncrement;
            this.Slots.SlotGroupPdoIncrement = esiSlots.SlotGroupPdoIncrement;
            this.Slots.SlotIndexIncrement = esiSlots.SlotIndexIncrement;
            this.Slots.SlotGroupIndexIncrement = esiSlots.SlotGroupIndexIncrement;
            uint count = esiSlots.MaxSlotCount ?? (uint)esiSlots.SlotList.Sum(x => x.MaxInstances);
            uint slotIndex = 0;
            foreach (Slot slot in esiSlots.SlotList)
            {
                for (uint i = 0; i < Math.Max(slot.MaxInstances, 1) && slotIndex < count; i++)
                {
                    this.Slots.SlotList.Add(new SlotInfo(slotIndex++, slot));
                }
            }
        }

        /// <summary>
        /// The module type plugged into the slot, or null for an empty slot or an unknown ident.
        /// </summary>
        public ModuleType GetModuleType(SlotInfo slotInfo)
        {
            if (slotInfo == null || slotInfo.Empty || this.Esi == null)
            {
                return null;
            }
            return this.Esi.Modules.FirstOrDefault(x => x.ModuleIdent == slotInfo.ModuleIdent.Value);
        }

        /// <summary>
        /// Plugs a module of the ESI into an empty slot that accepts its ident or class.
        /// </summary>
        public bool PlugModule(uint slotIndex, uint moduleIdent)
        {
            SlotInfo slotInfo = this.Slots.SlotList.FirstOrDefault(x => x.SlotIndex == slotIndex);
            if (slotInfo == null || !slotInfo.Empty || this.Esi == null)
            {
                return false;
            }
            ModuleType module = this.Esi.Modules.FirstOrDefault(x => x.ModuleIdent == moduleIdent);
            if (module == null)
            {
                return false;
            }
            Slot spec = slotInfo.SlotSpec;
            if (spec != null && !spec.ModuleIdentList.Any(x => x.Ident == moduleIdent)
                && !spec.ModuleClassList.Any(x => x.Class == module.ModuleClass))
            {
                return false;
            }
            slotInfo.ModuleIdent = moduleIdent;
            return true;
        }

        public bool UnplugModule(uint slotIndex)
        {
            SlotInfo slotInfo = this.Slots.SlotList.FirstOrDefault(x => x.SlotIndex == slotIndex);
            if (slotInfo == null)
            {
                return false;
            }
            slotInfo.ModuleIdent = null;
            return true;
        }

        #region Monitored objects
        public List<ObjParameter> GetObjectMonitorList()
        {
            return this.ObjectMonitorList;
        }

        public void AddObjectToMonitor(uint index, uint subIndex, string dataType, string name, string flags, int slotIndex)
        {
            if (ExistObjectMonitorList(index, subIndex))
            {
                return;
            }
            this.ObjectMonitorList.Add(new ObjParameter()
            {
                Index = index,
                SunIndex = subIndex,
                DataType = dataType,
                Name = name,
                Flags = flags,
                Value = string.Empty,
                SlotIndex = slotIndex
            });
        }

        public void RemoveObjectFromMonitor(uint index, uint subIndex)
        {
            this.ObjectMonitorList.RemoveAll(x => x.Index == index && x.SunIndex == subIndex);
        }

        public bool ExistObjectMonitorList(uint index, uint subIndex)
        {
            return this.ObjectMonitorList.Exists(x => x.Index == index && x.SunIndex == subIndex);
        }

        public ObjParameter GetSpecificObject(uint index, uint subIndex)
        {
            return this.ObjectMonitorList.Find(x => x.Index == index && x.SunIndex == subIndex);
        }

        public List<Tuple<uint, uint>> GetIndexSubIndex()
        {
            return this.ObjectMonitorList.Select(x => new Tuple<uint, uint>(x.Index, x.SunIndex)).ToList();
        }

        /// <summary>
        /// Keeps the value last read from or written to the monitored object.
        /// </summary>
        public void InsertValue(uint index, uint subIndex, string value)
        {
            ObjParameter obj = GetSpecificObject(index, subIndex);
            if (obj != null)
            {
                obj.Value = value;
            }
        }
        #endregion
    }
}
