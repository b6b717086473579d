/*
 * Models one configured slave in a device's physical tree and connects its stored configuration
 * (EcConfigSlave) to derived views: ports, features, init commands and per-protocol data objects.
 * Factory methods build a slave either from a stored config or from an ESI lookup. The constructor
 * and Init create the data objects, and OnUpdateDependency re-reads them from the config's
 * dependency data each time that data is recomputed. Topology edits (append, insert, move, remove,
 * hot-connect operations) are handed to the physical tree node and are usually followed by
 * Device.UpdateDependencies. Copies and equality checks round-trip the slave through the XML
 * configuration serializer. Parent links and the port list are cached and rebuilt lazily.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using EcResources;

namespace EcEniEngine
{
    public class EcEniSlave : IDisposable
    {
        /// <summary>
        /// Format for fake ESI file names: vendor id, product code and revision fill the three
        /// placeholders, both in CreateFakeSlave and in GenerateFakeEsiFileName.
        /// </summary>
        private const string FakeEsiSlaveFileName = "valvovia_fake_slave_{0}_{1}_{2}.xml";
        private const string FakeEsiSlaveVendorName = "valvovia technologies GmbH";
        private const string FakeEsiSlaveName = "valvovia_fake_slave";
        /// <summary>
        /// This vendor id together with FakeEsiSlaveProductCode is the pair IsFakeEsiSlave tests;
        /// CreateFakeSlave writes both into the fake slave's config.
        /// </summary>
        private const UInt32 FakeEsiSlaveVendorId = 16724;
        private const UInt32 FakeEsiSlaveProductCode = 0x46616B65;

        // used for EEps (normal) values
        public const UInt32 VendorIdBeckhoff = 2;
        public const UInt32 VendorIdOmron = 131;
        public const UInt32 VendorIdNi = 505;
        public const UInt32 VendorIdKuka = 24776;

        #region Nested types
        /// <summary>
        /// A candidate upstream connection: the slave that offers the port, and which of its output
        /// ports this slave would hang on. BuildAllPossibleLinks fills ParentLinks with these, and
        /// OpChangeParentLink matches them by the slave's Address and by PortName.
        /// </summary>
        public class ParentLink
        {
            public EcEniSlave Slave { get; set; }
            public SlavePort.PortName PortName { get; set; }
        }

        public class EcValidate
        {
            public byte[] Data { get; set; }
            public byte[] DataMask { get; set; }
            public UInt32? Timeout { get; set; }
        }

        /// <summary>
        /// Describes one port of a slave as built by EcEniSlave.Ports; its static helpers translate
        /// between the public PortName/PortType enums and the engine's EcEniPort/EcEniPortPhysics
        /// values.
        /// </summary>
        public class SlavePort
        {
            public enum PortName
            {
                EPortUndef = -1,
                EPortA = 10,
                EPortB = 11,
                EPortC = 12,
                EPortD = 13,
                EPortBackplane = 187
            }

            public enum PortType
            {
                EUnused = 0,
                EEbus = 1,
                EEthernet = 2,
                EBackplane = 3,
                EHotConnect = 4,
            }

            public PortName Name { get; set; }
            public PortType Type { get; set; }
            /// <summary>
            /// Position in the build order of Ports, not in the list itself: output slots that turn
            /// out unused still consume an index (see Ports).
            /// </summary>
            public Int32 Index { get; set; }
            public bool IsOutput { get; set; }
            /// <summary>
            /// Parent reads this on the port A entry to find the upstream slave.
            /// </summary>
            public EcEniSlave ConnectedSlave { get; set; }

            internal EcEniPort ToEcEniPort()
            {
                return ToEcEniPort(Name);
            }

            /// <summary>
            /// Any name without a counterpart, including EPortUndef, maps to EcEniPort.EPortUndef.
            /// </summary>
            internal static EcEniPort ToEcEniPort(PortName name)
            {
                if (name == PortName.EPortA)
                    return EcEniPort.EPortA;
                if (name == PortName.EPortB)
                    return EcEniPort.EPortB;
                if (name == PortName.EPortC)
                    return EcEniPort.EPortC;
                if (name == PortName.EPortD)
                    return EcEniPort.EPortD;
                if (name == PortName.EPortBackplane)
                    return EcEniPort.EPortBackplane;

                return EcEniPort.EPortUndef;
            }

            /// <summary>
            /// Despite the name, this overload converts a PortType into physics; EUnused and
            /// unknown values become EcEniPortPhysics.EUnused.
            /// </summary>
            internal static EcEniPortPhysics ToEcEniPort(PortType type)
            {
                if (type == PortType.EEbus)
                    return EcEniPortPhysics.EEbus;
                if (type == PortType.EEthernet)
                    return EcEniPortPhysics.EEthernet;
                if (type == PortType.EBackplane)
                    return EcEniPortPhysics.EBackplane;
                if (type == PortType.EHotConnect)
                    return EcEniPortPhysics.EHotConnect;

                return EcEniPortPhysics.EUnused;
            }

            internal static PortType FromEcEniPort(EcEniPortPhysics type)
            {
                if (type == EcEniPortPhysics.EEbus)
                    return PortType.EEbus;
                if (type == EcEniPortPhysics.EEthernet)
                    return PortType.EEthernet;
                if (type == EcEniPortPhysics.EBackplane)
                    return PortType.EBackplane;
                if (type == EcEniPortPhysics.EHotConnect)
                    return PortType.EHotConnect;

                return PortType.EUnused;
            }

            /// <summary>
            /// Inverse of ToEcEniPort(PortName); ports without a match stay EPortUndef.
            /// </summary>
            internal static PortName FromEcEniPort(EcEniPort port)
            {
                var name = PortName.EPortUndef;
                if (port == EcEniPort.EPortA)
                    name = PortName.EPortA;
                else if (port == EcEniPort.EPortB)
                    name = PortName.EPortB;
                else if (port == EcEniPort.EPortC)
                    name = PortName.EPortC;
                else if (port == EcEniPort.EPortD)
                    name = PortName.EPortD;
                else if (port == EcEniPort.EPortBackplane)
                    name = PortName.EPortBackplane;
                return name;
            }

            /// <summary>
            /// Short labels used in assertion messages and as the ESI label fallback; the backplane
            /// port yields "MDP" and anything else "Undef".
            /// </summary>
            public static string GetPortShortName(PortName name)
            {
                switch (name)
                {
                    case PortName.EPortA:
                        return "A";
                    case PortName.EPortB:
                        return "B";
                    case PortName.EPortC:
                        return "C";
                    case PortName.EPortD:
                        return "D";
                    case PortName.EPortBackplane:
                        return "MDP";
                    default:
                        return "Undef";
                }
            }

            /// <summary>
            /// Only "A" to "D" are recognised; "MDP", "Undef" and any other text give EPortUndef,
            /// so a round trip through GetPortShortName works only for the four physical ports.
            /// </summary>
            public static PortName ParseShortName(string name)
            {
                var port = PortName.EPortUndef;
                switch (name)
                {
                    case "A":
                        port = PortName.EPortA;
                        break;
                    case "B":
                        port = PortName.EPortB;
                        break;
                    case "C":
                        port = PortName.EPortC;
                        break;
                    case "D":
                        port = PortName.EPortD;
                        break;
                }
                return port;
            }

            /// <summary>
            /// Finds the port's position among the slave's existing physical ports in A, B, C, D
            /// order and returns the ESI port label at that position. Example: a slave with ports
            /// A, B and D, asked for D, gets idx 2 and so Ports[2].Label. A port not in that list,
            /// such as the backplane port, leaves idx at 0 and takes the first label. When the ESI
            /// list is null or too short, the short name is returned.
            /// </summary>
            public static string GetPortEsiLabel(EcEniSlave slave, SlavePort port)
            {
                var sortedPorts = new List<PortName>
                {
                    PortName.EPortA,
                    PortName.EPortB,
                    PortName.EPortC,
                    PortName.EPortD,
                };
                int idx = 0;
                // Looks each of A to D up in slave.Ports and drops the ones the slave lacks, so
                // gaps collapse and the positions line up with the ESI port list.
                var phyPorts = sortedPorts.Select(sortedPort => slave.Ports.FirstOrDefault(p => p.Name == sortedPort)).Where(port2 => port2 != null).ToList();
                for (var i = 0; i < phyPorts.Count; i++)
                {
                    if (phyPorts[i].Name == port.Name)
                    {
                        idx = i;
                        break;
                    }
                }

                var ports = slave.SlaveConfig.Information.Ports;
                if (ports != null && ports.Count > idx)
                {
                    return ports[idx].Label;
                }

                return GetPortShortName(port.Name);
            }
        }

        /// <summary>
        /// One initialisation command, rebuilt from the config by OnUpdateDependency; comment,
        /// transitions and data come from the EcEniSlaveInitCmd base.
        /// </summary>
        public class InitCmd : EcEniSlaveInitCmd
        {
            public ERequiresType Requires { get; set; }
            public ECommandType Cmd { get; set; }
            public UInt32? Adp { get; set; }
            public UInt32? Ado { get; set; }
            public UInt32 Addr { get; set; }
            public UInt32 DataLength { get; set; }
            public UInt32? Cnt { get; set; }
            public UInt32? Retries { get; set; }
            public UInt32? Timeout { get; set; }
        }

        /// <summary>
        /// OnUpdateDependency fills InitCmd.Cmd by a numeric cast from the config's command value,
        /// so these numbers must stay in step with the config's enum.
        /// </summary>
        public enum ECommandType
        {
            ENop = 0,
            EAprd = 1,
            EApwr = 2,
            EAprw = 3,
            EFprd = 4,
            EFpwr = 5,
            EFprw = 6,
            EBrd = 7,
            EBwr = 8,
            EBrw = 9,
            ELrd = 10,
            ELwr = 11,
            ELrw = 12,
            EArmw = 13,
            EFrmw = 14,
        }

        /// <summary>
        /// Capabilities recorded in Features. Init adds the MDP, bootstrap and FoE entries from the
        /// config. OnUpdateDependency reads the DC, MDP, CoE, EoE, SoE and AoE data only when the
        /// matching entry is present.
        /// </summary>
        public enum EFeature
        {
            EMdp,
            EMdpAnyWithAny,
            EMdpSafetyParaMapping,
            EDc,
            EDcWithOversampling,
            EBootstrap,
            EMailBox,
            EMailBoxState,
            EChangeProcessDataMode,
            ECoe,
            ECoeSdoInfo,
            ECoeOfflineOd,
            ECoePdoUpload,
            ECoePdoConfig,
            ECoePdoAssign,
            ECoeCompleteAccess,
            ECoeDiagHistory,
            EFoe,
            EEoe,
            ESoe,
            ESoeOfflineOd,
            EAoe,
        }

        /// <summary>
        /// Also filled by a numeric cast from the config's value in OnUpdateDependency, so the
        /// numbering must match.
        /// </summary>
        public enum ERequiresType
        {
            EUndefined = 0,
            EFrame = 1,
            ECycle = 2,
        }

        #endregion

        /// <summary>
        /// Configuration store behind most properties; the constructor sets it once and it never
        /// changes for the lifetime of the slave.
        /// </summary>
        internal EcConfigSlave SlaveConfig { get { return _slaveConfig; } }

        private readonly EcConfigSlave _slaveConfig;

        /// <summary>
        /// Node in the device's physical tree. Children are indexed by output port slot and Parent
        /// points upstream. Dispose and ResetPhysicalTreeNode detach it.
        /// </summary>
        internal EcSlaveNode PhysicalTreeNode { get; set; }

        public EcEniDevice Device { get; set; }
        /// <summary>
        /// Parsed port physics. The Ports cache is built from it, so change it through
        /// ParsePortPhysics to keep the cache consistent.
        /// </summary>
        internal EcEniPortInfo Port { get; set; }

        /// <summary>
        /// Rebuilt from Port on every read, so it reflects the latest parse.
        /// </summary>
        public string PortPhysics { get { return Port.BuildPhysicsString(); } }

        public byte[] IconAsBytes { get; set; }

        public bool LinkedCopyLinkSlave { get; internal set; }

        /// <summary>
        /// True whenever MainSubDevice is non-zero, regardless of IsMainSubDevice.
        /// </summary>
        public bool IsSubDevice
        {
            get { return MainSubDevice != 0; }
        }

        public bool IsMainSubDevice { get; internal set; }

        public UInt32 MainSubDevice { get; internal set; }

        /// <summary>
        /// Messages collected while loading ESI defaults in CreateSlave; they are moved here from
        /// the application's shared error list.
        /// </summary>
        public List<string> EniEngineErrors { get; private set; }

        public bool IsRootSlave { get; set; }
        public bool IsFirstSlave
        {
            // Reference comparison with the device's first slave.
            get { return Device.FirstSlave == this; }
        }

        internal EcEniMdpModulesList MdpModulesList { get; set; }
        internal EcEniMdpSlotList MdpSlotList { get; set; }

        /// <summary>
        /// Init appends to this list without clearing it, so repeated Init calls can add
        /// duplicates; IsSupported only tests for presence, so duplicates do not change its
        /// answers.
        /// </summary>
        public List<EFeature> Features { get; set; }

        #region Slave Data

        #region Cfg Slave Data

        /// <summary>
        /// These data objects are created in Init and refreshed in OnUpdateDependency; the
        /// protocol-specific ones are refreshed only when the matching feature is listed.
        /// </summary>
        public EcEniSlaveDc DcData { get; private set; }
        public EcEniSlaveMdp MdpData { get; private set; }
        public EcEniSlaveCoe CoeData { get; private set; }
        public EcEniSlaveEoe EoeData { get; private set; }
        public EcEniSlaveSoe SoeData { get; private set; }
        public EcEniSlaveAoe AoeData { get; private set; }
        public EcEniSlaveSettings SettingsData { get; private set; }
        public EcEniSlavePdo PdosData { get; private set; }
        public EcEniSlaveVariables VariablesData { get; private set; }
        /// <summary>
        /// Created and refreshed only while EcEniEngineDefaults.EnableXmlSlaveSupport is set;
        /// otherwise it stays null.
        /// </summary>
        public EcEniSlaveXml XmlSlaveData { get; private set; }

        #endregion

        /// <summary>
        /// Each OnUpdateDependency call clears and refills this list, so InitCmd objects taken from
        /// an earlier call are no longer part of it.
        /// </summary>
        public List<InitCmd> InitCmds { get; private set; }

        #endregion

        public EcEniSlavePatch PatchData { get; private set; }

        #region Properties

        public EcEniSlave Parent
        {
            // all invalid slaves have no parent slave, therefore this can be used for validation
            get
            {
                // The upstream slave is whatever is recorded on the port A entry. A slave whose
                // input physics was not recognised has no port A entry, and so no parent.
                var portA = Ports.FirstOrDefault(port => port.Name == SlavePort.PortName.EPortA);
                return portA != null ? portA.ConnectedSlave : null;
            }
        }

        /// <summary>
        /// Reads and writes the custom name in the settings. The setter calls
        /// Device.UpdateDependencies only when the value actually changes.
        /// </summary>
        public string Name
        {
            get { return SlaveConfig.Settings.CustomName; }
            set
            {
                if (SlaveConfig.Settings.CustomName != value)
                {
                    SlaveConfig.Settings.CustomName = value;
                    Device.UpdateDependencies();
                }
            }
        }

        public string Description { get { return SlaveConfig.Information.Name; } }
        public string Type { get { return SlaveConfig.Information.Type; } }

        /// <summary>
        /// Station address from the settings; as with Name, a changed value triggers
        /// Device.UpdateDependencies on the whole device.
        /// </summary>
        public UInt32 Address
        {
            get { return SlaveConfig.Settings.PhysAddr; }
            set
            {
                if (SlaveConfig.Settings.PhysAddr != value)
                {
                    SlaveConfig.Settings.PhysAddr = value;
                    Device.UpdateDependencies();
                }
            }
        }

        /// <summary>
        /// Unlike Name and Address, changing the unique id does not trigger a dependency update.
        /// </summary>
        public UInt32 UniqueId
        {
            get { return SlaveConfig.Settings.UniqueId; }
            set
            {
                if (SlaveConfig.Settings.UniqueId != value)
                {
                    SlaveConfig.Settings.UniqueId = value;
                }
            }
        }

        /// <summary>
        /// Returns 0 until the config has dependency data.
        /// </summary>
        public int AutoIncrementAddress { get { return SlaveConfig.Dependency != null ? SlaveConfig.Dependency.AutoIncrementAddress : 0; } }

        public UInt32 VendorId { get { return SlaveConfig.Id.VendorId; } }

        public string VendorName { get { return SlaveConfig.Id.VendorName; } }

        public string EsiFileName { get { return SlaveConfig.Id.EsiFileName; } }

        public UInt32 ProductCode { get { return SlaveConfig.Information.ProductCode; } }

        /// <summary>
        /// A missing revision number reads as 0.
        /// </summary>
        public UInt32 RevisionNo { get { return SlaveConfig.Information.RevisionNo ?? 0; } }

        public UInt32 SerialNo
        {
            get { return SlaveConfig.Information.SerialNo; }
            set { SlaveConfig.Information.SerialNo = value; }
        }

        public ushort IdentificationValueRegister
        {
            get { return SlaveConfig.Information.IdentificationValueRegister; }
        }

        public bool IsImportedSafetySlave
        {
            get { return SlaveConfig.Settings.IsImportedSafetySlave; }
        }


        /// <summary>
        /// Only checks that an ESI file name is set. Fake slaves from CreateFakeSlave get one, so
        /// they also count as valid here.
        /// </summary>
        public bool IsEsiInfoValid { get { return !string.IsNullOrEmpty(SlaveConfig.Id.EsiFileName); } }

        public bool IsFakeEsiSlave
        {
            // Matches the vendor id and product code that CreateFakeSlave writes on fake slaves.
            get { return VendorId == FakeEsiSlaveVendorId && ProductCode == FakeEsiSlaveProductCode; }

        }

        public XmlDocument VendorSpecific { get { return SlaveConfig.Information.VendorSpecific; } }

        /// <summary>
        /// Null when the tree node is not an EcEniPhysicalSlaveNode.
        /// </summary>
        internal EcEniPhysicalSlaveNode PhysicalSlaveNode { get { return PhysicalTreeNode as EcEniPhysicalSlaveNode; } }

        /// <summary>
        /// Lazy: after OnUpdateDependency marks the links dirty, the next read clears the flag and
        /// rebuilds them through BuildAllPossibleLinks; later reads return the cached list.
        /// </summary>
        public IList<ParentLink> ParentLinks
        {
            get
            {
                if (_parentLinksAreDirty)
                {
                    _parentLinksAreDirty = false;
                    BuildAllPossibleLinks();
                }
                return _parentLinks;
            }
        }

        /// <summary>
        /// Shares the dirty flag with ParentLinks, so reading either one rebuilds both the list and
        /// the selection.
        /// </summary>
        public ParentLink SelectedParentLink
        {
            get
            {
                if (_parentLinksAreDirty)
                {
                    _parentLinksAreDirty = false;
                    BuildAllPossibleLinks();
                }
                return _selectedParentLink;
            }
        }

        /// <summary>
        /// Built once and cached in _ports; only ParsePortPhysics resets the cache. Input port A
        /// comes first if its physics is known, then the three output slots in ToOutName order,
        /// then a backplane port for MDP slaves. Example: input EBus with all outputs used gives
        /// indexes 0 to 3 and backplane index 4; without an input, the outputs take 0 to 2 and the
        /// backplane takes 3.
        /// </summary>
        public ReadOnlyCollection<SlavePort> Ports
        {
            get
            {
                if (_ports == null)
                {
                    var infoList = new List<SlavePort>();

                    var portIndex = 0;
                    // device indexes are: A (in), D (out), B(out), C (out)
                    var inputPort = Port.InPhysics;
                    // Unknown or unused input physics adds no port A entry, which also makes
                    // Parent null.
                    if (inputPort == EcEniPortPhysics.EEbus)
                    {
                        infoList.Add(new SlavePort
                        {
                            IsOutput = false,
                            Name = SlavePort.PortName.EPortA,
                            Type = SlavePort.PortType.EEbus,
                            Index = portIndex++
                        });
                    }
                    else if (inputPort == EcEniPortPhysics.EEthernet)
                    {
                        infoList.Add(new SlavePort
                        {
                            IsOutput = false,
                            Name = SlavePort.PortName.EPortA,
                            Type = SlavePort.PortType.EEthernet,
                            Index = portIndex++
                        });
                    }
                    else if (inputPort == EcEniPortPhysics.EBackplane)
                    {
                        infoList.Add(new SlavePort
                        {
                            IsOutput = false,
                            Name = SlavePort.PortName.EPortA,
                            Type = SlavePort.PortType.EBackplane,
                            Index = portIndex++
                        });
                    }
                    else if (inputPort == EcEniPortPhysics.EHotConnect)
                    {
                        infoList.Add(new SlavePort
                        {
                            IsOutput = false,
                            Name = SlavePort.PortName.EPortA,
                            Type = SlavePort.PortType.EHotConnect,
                            Index = portIndex++
                        });
                    }

                    // Each output slot takes the next index before its physics is known, so an
                    // unused slot leaves a gap: with an input present and slot 0 unused, the
                    // remaining outputs get indexes 2 and 3.
                    for (int i = 0; i < 3; i++)
                    {
                        var info = new SlavePort
                        {
                            IsOutput = true,
                            Name = SlavePort.PortName.EPortUndef,
                            Type = SlavePort.PortType.EUnused,
                            Index = portIndex++
                        };
                        var ecPort = EcEniPortInfo.ToOutName(i);
                        info.Name = SlavePort.FromEcEniPort(ecPort);
                        EcEniPortPhysics physics = Port.GetPhysics(ecPort);

                        if (physics == EcEniPortPhysics.EEbus)
                            info.Type = SlavePort.PortType.EEbus;
                        else if (physics == EcEniPortPhysics.EEthernet)
                            info.Type = SlavePort.PortType.EEthernet;
                        else if (physics == EcEniPortPhysics.EBackplane)
                            info.Type = SlavePort.PortType.EBackplane;
                        else if (physics == EcEniPortPhysics.EHotConnect)
                            info.Type = SlavePort.PortType.EHotConnect;

                        if (info.Type != SlavePort.PortType.EUnused)
                            infoList.Add(info);
                    }

                    // append additional slot ports if the slave has MDP support
                    if (IsSupported(EFeature.EMdp))
                    {
                        // The backplane entry takes the current portIndex without incrementing it;
                        // it is the last entry added.
                        infoList.Add(new SlavePort
                        {
                            IsOutput = true,
                            Name = SlavePort.PortName.EPortBackplane,
                            Type = SlavePort.PortType.EBackplane,
                            Index = portIndex
                        });
                    }

                    _ports = infoList;
                }
                // Callers get a read-only wrapper over the cached list, but the SlavePort objects
                // inside are shared and their properties can still be set.
                return _ports.AsReadOnly();
            }
        }

        #endregion

        /// <summary>
        /// Builds the basic objects and then runs Init, so the per-protocol data objects exist when
        /// the constructor returns. If the assertion on device reports a failure, construction
        /// returns before any field is set. A null cfg is replaced by a fresh config for the
        /// device; parent is used only to give the new tree node its upward link.
        /// </summary>
        internal EcEniSlave(EcEniDevice device, EcEniSlave parent, EcConfigSlave cfg)
        {
            if (Logger.InternalError.AssertArgument(device != null, "EcEniSlave: device is null."))
                return;
            EniEngineErrors = new List<string>();
            _parentLinks = new List<ParentLink>();
            Device = device;
            Port = new EcEniPortInfo();
            PhysicalTreeNode = new EcEniPhysicalSlaveNode(this, parent == null ? null : parent.PhysicalTreeNode);
            _slaveConfig = cfg ?? new EcConfigSlave(device.ConfigDevice);
            Features = new List<EFeature>();
            InitCmds = new List<InitCmd>();

            PatchData = new EcEniSlavePatch(this);

            Init();
        }


        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path does any work: it empties the node's child list, cuts the upward
        /// link and drops Device and Port. After that, members that reach through Device, Port or
        /// PhysicalTreeNode cannot be used.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            if (PhysicalTreeNode != null)
            {
                // Clearing the list leaves Count at 0, whereas ResetPhysicalTreeNode keeps the
                // slots and sets them to null.
                PhysicalTreeNode.Children.Clear();
                PhysicalTreeNode.Parent = null;
                PhysicalTreeNode = null;
            }
            Device = null;
            Port = null;
        }

        #endregion

        /// <summary>
        /// Writes the settings directly instead of going through Name, so no dependency update
        /// runs. D3 pads to at least three digits: address 7 gives Slave_007, address 1234 gives
        /// Slave_1234.
        /// </summary>
        public void GenerateDefaultSlaveName()
        {
            SlaveConfig.Settings.CustomName = String.Format("Slave_{0:D3}", SlaveConfig.Settings.PhysAddr);
        }

        /// <summary>
        /// Example: type X at address 1001 prints as "X [1001]".
        /// </summary>
        public override string ToString()
        {
            return SlaveConfig.Information.Type + " [" + SlaveConfig.Settings.PhysAddr + "]";
        }

        /// <summary>
        /// Derives the feature list, creates every data object and then reads them all through
        /// OnUpdateDependency. It can run more than once for one slave (constructor, CreateSlave,
        /// ReloadEsiDefaults), and each run replaces the data objects. The MDP module and slot
        /// lists are rebuilt first, with the stored slot/module pairs applied.
        /// </summary>
        public void Init()
        {
            var cfgSlaveInfo = SlaveConfig.Information;
            if (cfgSlaveInfo.MdpSupported)
            {
                MdpModulesList = new EcEniMdpModulesList(cfgSlaveInfo.Modules, cfgSlaveInfo.Slots);
                MdpSlotList = new EcEniMdpSlotList(this);
                MdpSlotList.SetSlotModulePairs(SlaveConfig.Settings.SlotModulePairs, MdpModulesList);
            }

            if (SlaveConfig == null)
                return;

            if (SlaveConfig.Information.MdpSupported)
            {
                Features.Add(EFeature.EMdp);

                if (SlaveConfig.Information.MdpSupportType == EcInfoSlave.EMdpSupportType.EAnyWithAny)
                    Features.Add(EFeature.EMdpAnyWithAny);

                if (SlaveConfig.Information.HasSafetyParaMapping)
                    Features.Add(EFeature.EMdpSafetyParaMapping);
            }

            // The config's dependency data must be current before the data objects are created and
            // before OnUpdateDependency walks its InitCommands.
            SlaveConfig.UpdateDependency();

            SettingsData = EcEniSlaveSettings.Create(this);

            DcData = EcEniSlaveDc.Create(this);
            MdpData = EcEniSlaveMdp.Create(this);
            CoeData = EcEniSlaveCoe.Create(this);
            EoeData = EcEniSlaveEoe.Create(this);
            SoeData = EcEniSlaveSoe.Create(this);
            AoeData = EcEniSlaveAoe.Create(this);
            PdosData = EcEniSlavePdo.Create(this);
            VariablesData = EcEniSlaveVariables.Create(this);

            // XmlSlaveData stays null while the switch is off; every later access to it in this
            // class is guarded by the same switch.
            if (EcEniEngineDefaults.EnableXmlSlaveSupport)
                XmlSlaveData = EcEniSlaveXml.Create(this);

            if (SlaveConfig.Information != null)
            {
                if (SlaveConfig.Information.Eeprom != null && SlaveConfig.Information.Eeprom.BootStrap != null)
                    Features.Add(EFeature.EBootstrap);

                if (SlaveConfig.Information.Mailbox != null && SlaveConfig.Information.Mailbox.FoE != null)
                    Features.Add(EFeature.EFoe);
            }

            // Final read pass over the newly created objects; it also marks the parent links
            // dirty.
            OnUpdateDependency();
        }

        /// <summary> Update for Dependent Data / Value lists </summary>
        public bool UpdateDependency()
        {
            // Does nothing and returns false until the config has dependency data with a process
            // image; otherwise it recomputes the dependency and re-reads every data object.
            if (SlaveConfig.Dependency == null || SlaveConfig.Dependency.ProcessImage == null)
                return false;
            SlaveConfig.UpdateDependency();
            OnUpdateDependency();
            return true;
        }

        /// <summary>
        /// Rebuilds derived data from SlaveConfig.Dependency. It needs Init to have created
        /// SettingsData, PdosData and VariablesData, and needs Dependency.InitCommands to be
        /// non-null. The order is: settings, then init commands, then the feature-gated protocol
        /// data, then PDOs and variables.
        /// </summary>
        public void OnUpdateDependency()
        {
            SettingsData.Read();
            InitCmds.Clear();
            foreach (var cfgInitCmd in SlaveConfig.Dependency.InitCommands)
            {
                var initCmd = new InitCmd();
                initCmd.Comment = cfgInitCmd.Comment;
                // Transitions and the enums below are converted by numeric cast, so the engine and
                // config enums must keep matching values.
                foreach (EcTransitionType trans in cfgInitCmd.Transition)
                {
                    initCmd.Transition.Add((EcEniSlaveInitCmd.ETransition)trans);
                }
                initCmd.Retries = cfgInitCmd.Retries;
                initCmd.Addr = cfgInitCmd.Addr;
                initCmd.Ado = cfgInitCmd.Ado;
                initCmd.Adp = cfgInitCmd.Adp;
                initCmd.Cmd = (ECommandType)cfgInitCmd.Cmd;
                initCmd.Cnt = cfgInitCmd.Cnt;
                initCmd.Data = cfgInitCmd.Data;
                initCmd.DataLength = cfgInitCmd.DataLength;
                initCmd.Requires = (ERequiresType)cfgInitCmd.Requires;
                initCmd.Timeout = cfgInitCmd.Timeout;
                InitCmds.Add(initCmd);
            }

            if (IsSupported(EFeature.EDc))
                DcData.Read();
            if (IsSupported(EFeature.EMdp))
                MdpData.Read();
            if (IsSupported(EFeature.ECoe))
                CoeData.Read();
            if (IsSupported(EFeature.EEoe))
                EoeData.Read();
            if (IsSupported(EFeature.ESoe))
                SoeData.Read();
            if (IsSupported(EFeature.EAoe))
                AoeData.Read();

            PdosData.Read();
            VariablesData.Read();
            if (EcEniEngineDefaults.EnableXmlSlaveSupport)
                XmlSlaveData.Read();

            // Invalidates the cached parent links so the next read of ParentLinks or
            // SelectedParentLink recomputes them against the updated tree.
            _parentLinksAreDirty = true;
        }

        /// <summary>
        /// Builds a slave from a stored config. With an ESI file name, the config is kept, its
        /// physics string parsed, dependencies refreshed and Init run a second time after the
        /// constructor's run. Without one, the config-built slave is dropped and a new slave is
        /// looked up by vendor id, product code and revision (a null revision counts as 0), so the
        /// stored settings are not carried over.
        /// </summary>
        internal static EcEniSlave CreateSlave(EcEniDevice device, EcConfigSlave cfgSlave)
        {

            var slave = new EcEniSlave(device, null, cfgSlave);

            if (string.IsNullOrEmpty(slave.SlaveConfig.Id.EsiFileName))
                return CreateSlave(device, cfgSlave.Id.VendorId, cfgSlave.Information.ProductCode, cfgSlave.Information.RevisionNo ?? 0, false);

            // update dependencies and initialize slave
            slave.Port.Parse(cfgSlave.Information.Physics);
            slave.SlaveConfig.UpdateDependency();
            slave.Init();

            return slave;
        }

        /// <summary>
        /// A null revision becomes 0. Because the argument is then a plain UInt32, the call binds
        /// to the internal overload that does the lookup instead of calling itself.
        /// </summary>
        public static EcEniSlave CreateSlave(EcEniDevice device, UInt32 vendorId, UInt32 productCode, UInt32? revisionNo, bool forTryOnly = false)
        {
            if (Logger.InternalError.AssertArgument(device != null, "CreateSlave: device is null!"))
                return null;
            return CreateSlave(device, vendorId, productCode, revisionNo ?? 0, forTryOnly);
        }

        /// <summary>
        /// Both arguments are asserted, and a failed assertion yields null; the row's vendor id,
        /// product code and revision drive the ESI lookup.
        /// </summary>
        public static EcEniSlave CreateSlave(EcEniDevice device, EcEsiManager.Device deviceRow)
        {
            if (Logger.InternalError.AssertArgument(device != null, "CreateSlave: device is null!"))
                return null;
            if (Logger.InternalError.AssertArgument(deviceRow != null, "CreateSlave: deviceRow is null!"))
                return null;

            return CreateSlave(device, deviceRow.VendorId, deviceRow.ProductCode, deviceRow.RevisionNo);
        }

        /// <summary>
        /// Creates an empty slave with a fresh default config and no ESI lookup.
        /// </summary>
        public static EcEniSlave CreateSlave(EcEniDevice device)
        {
            return new EcEniSlave(device, null, null);
        }

        /// <summary>
        /// Builds a placeholder slave that keeps the original's port layout under the fake vendor
        /// id and product code, with " - FAKE" appended to the type. Its tree node is linked to the
        /// original's parent. Its file name records the original's vendor, product and revision.
        /// </summary>
        internal static EcEniSlave CreateFakeSlave(EcEniDevice device, EcEniSlave orgSlave)
        {
            var slave = new EcEniSlave(device, orgSlave.Parent, null);

            // Packs the physics string into a number, last character in the lowest byte: each
            // character code is shifted left 8 bits per position from the end, then summed.
            // Example: two characters with codes 0x41 and 0x42 give 0x4142. In UInt32 arithmetic,
            // a character four or more positions from the end is shifted out entirely.
            var byteCounter = 0;
            UInt32 portDescriptorRepresentation = 0;
            var ch = orgSlave.PortPhysics.ToCharArray();
            for (var c = ch.Length - 1; c >= 0; c--)
            {
                var chValue = Convert.ToUInt32(ch[c]);
                for (var i = 0; i < byteCounter; i++)
                    chValue <<= 8;
                portDescriptorRepresentation += chValue;
                byteCounter++;
            }

            slave.Port.Parse(orgSlave.PortPhysics);

            slave.SlaveConfig.Id.EsiFileName = string.Format(FakeEsiSlaveFileName, orgSlave.VendorId, orgSlave.SlaveConfig.Information.ProductCode, orgSlave.SlaveConfig.Information.RevisionNo ?? 0);
            slave.SlaveConfig.Id.VendorName = FakeEsiSlaveVendorName;
            slave.SlaveConfig.Id.VendorId = FakeEsiSlaveVendorId;
            slave.SlaveConfig.Information.ProductCode = FakeEsiSlaveProductCode;
            // The revision field receives the packed physics value, so fake slaves with different
            // port layouts get different revisions.
            slave.SlaveConfig.Information.RevisionNo = portDescriptorRepresentation;
            slave.SlaveConfig.Information.Type = orgSlave.SlaveConfig.Information.Type + " - FAKE";
            slave.SlaveConfig.Information.Name = FakeEsiSlaveName;
            slave.SlaveConfig.Information.Physics = orgSlave.PortPhysics;
            return slave;
        }

        /// <summary>
        /// Same pattern as the file name in CreateFakeSlave; vendor 2, product 7 and no revision
        /// give a name ending in _2_7_0.xml.
        /// </summary>
        internal static string GenerateFakeEsiFileName(uint vendorId, uint productCode, uint? revisionNo)
        {
            return string.Format(FakeEsiSlaveFileName, vendorId, productCode, revisionNo ?? 0);
        }

        /// <summary>
        /// Looks the device up in the ESI manager and fills in identity, physics, icon and station
        /// address. ESI defaults are loaded, dependencies refreshed and Init rerun only when device
        /// data with a device node is found. Otherwise the slave keeps just the requested ids and
        /// counts as invalid on the device, or null is returned when forTryOnly is set. Any
        /// non-null result gets the default name.
        /// </summary>
        internal static EcEniSlave CreateSlave(EcEniDevice device, UInt32 vendorId, UInt32 productCode, UInt32 revisionNo,
            bool forTryOnly = false)
        {
            var slave = new EcEniSlave(device, null, null);
            var foundDevice = false;

            var devicesFindData =
                EcEsiManager.Create(device.ConfigDevice.EniEngine).FindFirstDevice(vendorId, productCode, revisionNo);

            if (devicesFindData != null)
            {
                var cfgSlaveId = slave.SlaveConfig.Id;
                cfgSlaveId.EsiFileName = EcEsiManager.Create(device.ConfigDevice.EniEngine).FindEsiFileNameByFileId(devicesFindData.FileId);
                slave.Port.Parse(devicesFindData.Physics);

                // foundDevice needs the ESI file's device node, not just a cache hit; a hit
                // without a node still ends up as an invalid slave.
                cfgSlaveId.DeviceData = EcEsiManager.Create(device.ConfigDevice.EniEngine).HitDevice(cfgSlaveId.EsiFileName, devicesFindData.DeviceIdx);
                if (cfgSlaveId.DeviceData != null && cfgSlaveId.DeviceData.DeviceNode != null)
                {
                    foundDevice = true;
                }

                var vendor = devicesFindData.VendorRow;

                cfgSlaveId.VendorId = devicesFindData.VendorId;
                cfgSlaveId.VendorName = vendor.VendorName;

                // Icon priority: the device's own image, then its group's, then its vendor's. An
                // image id of 0 or less means none, and if no image is found IconAsBytes stays
                // null.
                if (devicesFindData.ImageId > 0)
                {
                    slave.IconAsBytes = devicesFindData.GetImageData(devicesFindData.ImageId);
                }
                else if (devicesFindData.GroupRow != null && devicesFindData.GroupRow.ImageId > 0)
                {
                    slave.IconAsBytes = devicesFindData.GetImageData(devicesFindData.GroupRow.ImageId);
                }
                else if (devicesFindData.VendorRow != null && devicesFindData.VendorRow.ImageId > 0)
                {
                    slave.IconAsBytes = devicesFindData.GetImageData(devicesFindData.VendorRow.ImageId);
                }
            }
            else
            {
                slave.SlaveConfig.Id.VendorId = vendorId; // pretent normal slave
                slave.SlaveConfig.Information.ProductCode = productCode;
                slave.SlaveConfig.Information.RevisionNo = revisionNo;
            }

            // Takes the device's next station address whether or not the lookup succeeded.
            slave.SlaveConfig.Settings.PhysAddr = device.NextStationAddress;

            if (foundDevice)
            {
                // The application's error list is cleared first, so only the messages from this
                // LoadEsiDefaults call are moved onto the slave.
                device.AppInstance.EniEngineErrors.Clear();
                slave.SlaveConfig.LoadEsiDefaults(device.AppInstance.LanguageTag, false);
                if (device.AppInstance.EniEngineErrors.Count > 0)
                {
                    slave.EniEngineErrors.AddRange(device.AppInstance.EniEngineErrors);
                    device.AppInstance.EniEngineErrors.Clear();
                }
                slave.SlaveConfig.UpdateDependency();
                slave.Init();
            }
            else
            {
                // Try mode returns before the invalid counter changes, so a discarded probe leaves
                // the device's count unchanged.
                if (forTryOnly) return null;
                // Paired with the decrement in RemoveSlaves for slaves whose info never loaded.
                device.InvalidSlavesCounter++;
            }

            slave.GenerateDefaultSlaveName();
            return slave;
        }

        /// <summary>
        /// The copy goes after the last EBUS child of this slave when there is one, otherwise right
        /// after this slave's own node. Returns null when the tree node is not a physical slave
        /// node.
        /// </summary>
        public EcEniSlave SlaveOpCopyEbus()
        {
            var thisNode = PhysicalSlaveNode;
            if (thisNode == null)
                return null;

            // ``slavePosition`` determines the new insert position after the current slaves EBUS children are choosen
            var slavePosition = PhysicalTreeNode;
            // list all EBUS children
            var ebusChildren = thisNode.SelectEbusChildren().ToList();
            if (ebusChildren.Any())
            {
                slavePosition = ebusChildren.Last();
            }

            return thisNode.Copy(slavePosition);
        }

        /// <summary>
        /// Hands the copy to the node with no filter predicate.
        /// </summary>
        public EcEniSlave SlaveOpCopy()
        {
            return PhysicalSlaveNode.Copy((Predicate<EcTreeNode<EcEniSlave>>)null);
        }

        /// <summary>
        /// Any exception during the copy is reported to the engine with the slave's station
        /// address, and null is returned.
        /// </summary>
        public EcEniSlave Copy()
        {
            try
            {
                return CopyInternal();
            }
            catch (Exception)
            {
                Device.ConfigDevice.EniEngine.Notify(EcEniEngineCode.EErrCopySlaveFailed, SlaveConfig.Settings.PhysAddr);
            }
            return null;
        }

        /// <summary>
        /// Copies by serialising to XML bytes and loading them back onto the same device. Error
        /// display is switched off meanwhile and restored in finally, even when an exception
        /// escapes. When XML support is on, XmlSlaveData is then copied over from this slave
        /// separately.
        /// </summary>
        private EcEniSlave CopyInternal()
        {
            // disable Show error for Load/Save Esi Configuration
            var prevError = Device.AppInstance.HideErrors;
            Device.AppInstance.HideErrors = true;
            try
            {
                var data = ToBytes();
                var slave = FromBytes(Device, data);
                if (EcEniEngineDefaults.EnableXmlSlaveSupport)
                    slave.XmlSlaveData.Copy(XmlSlaveData);

                return slave;
            }
            finally
            {
                Device.AppInstance.HideErrors = prevError;
            }
        }

        /// <summary>
        /// Writes the slave with EcEsiConfiguration.SaveConfiguration into an in-memory XML
        /// document. Flush must come before ToArray, because the writer buffers its output and the
        /// stream would otherwise be missing the tail.
        /// </summary>
        internal byte[] ToBytes()
        {
            var mem = new MemoryStream();
            using (XmlWriter writer = XmlWriter.Create(mem))
            {
                writer.WriteStartDocument();
                EcEsiConfiguration.SaveConfiguration(writer, this);
                writer.Flush();
                return mem.ToArray();
            }
        }

        /// <summary>
        /// Reads the bytes back as an XPath document, moves to the top-level Slave element and
        /// loads it with custom-file serialisation info at format version 2.0 and the device's
        /// language tag. Returns whatever LoadConfiguration gives, including null.
        /// </summary>
        private static EcEniSlave FromBytes(EcEniDevice device, byte[] bytes)
        {
            EcEniSlave slave;
            using (XmlReader reader = XmlReader.Create(new MemoryStream(bytes)))
            {
                reader.MoveToContent();
                XPathNavigator navigator = new XPathDocument(reader).CreateNavigator();
                // note: with xpathnavigator we have to move to slave node
                navigator = navigator.SelectSingleNode("Slave");

                var cfgInfo = new EcSerializationInfo
                {
                    FileType = EcSerializationInfo.EFileType.ECustom,
                    CurrentXmlSource = "",
                    FileVersion = new Version(2, 0),
                    DeviceConfiguration = device.ConfigDevice,
                    LanguageTag = device.AppInstance.LanguageTag
                };

                slave = EcEsiConfiguration.LoadConfiguration(cfgInfo, device, navigator);
                if (slave == null)
                    return null;
            }

            return slave;
        }

        /// <summary>
        /// Structural comparison: both slaves are copied, the fields that identify a particular
        /// instance are set to fixed values on the copies, and the serialised bytes must then match
        /// exactly. The Address and Name setters call Device.UpdateDependencies when their values
        /// change, so the comparison can trigger dependency updates. Any exception is reported as a
        /// failed copy and yields false.
        /// </summary>
        public bool Equals(EcEniSlave slave)
        {
            try
            {
                EcEniSlave slave1 = CopyInternal();
                EcEniSlave slave2 = slave.CopyInternal();

                // modify some values to make them equal
                slave1.UniqueId = 0;
                slave2.UniqueId = 0;
                slave1.Address = 0;
                slave2.Address = 0;
                slave1.Name = "Slave";
                slave2.Name = "Slave";
                slave1.SlaveConfig.Id.EsiFileName = "";
                slave2.SlaveConfig.Id.EsiFileName = "";

                // ignore additional port-information for slave comparison
                slave1.SlaveConfig.Settings.HasPreviousPort = false;
                // Previous-port data is reset on both copies so that where each slave was attached
                // does not affect the result.
                slave1.SlaveConfig.Settings.PreviousPort.PhysAddr = 0;
                slave1.SlaveConfig.Settings.PreviousPort.Port = EcPortNumber.EPortUndef;
                slave2.SlaveConfig.Settings.HasPreviousPort = false;
                slave2.SlaveConfig.Settings.PreviousPort.PhysAddr = 0;
                slave2.SlaveConfig.Settings.PreviousPort.Port = EcPortNumber.EPortUndef;

                Byte[] bytes1 = slave1.ToBytes();
                Byte[] bytes2 = slave2.ToBytes();

                return bytes1.SequenceEqual(bytes2);
            }
            catch (Exception)
            {
                Device.ConfigDevice.EniEngine.Notify(EcEniEngineCode.EErrCopySlaveFailed, SlaveConfig.Settings.PhysAddr);
            }
            return false;
        }

        /// <summary>
        /// Clamps a non-zero group member count to the size of this slave's subtree, which includes
        /// the slave itself. Example: a count of 5 with two descendants becomes 3; a count of 0 is
        /// left alone.
        /// </summary>
        public void AdjustGroupMemberCount()
        {
            var groupSettings = SlaveConfig.Settings.GroupSettings;
            if (groupSettings.GroupMemberCnt != 0)
            {
                var children = new List<EcEniSlave>();
                CollectChildren(children);
                if (groupSettings.GroupMemberCnt > (UInt32)children.Count)
                    groupSettings.GroupMemberCnt = (UInt32)children.Count;
            }
        }

        /// <summary>
        /// Linear presence test over Features.
        /// </summary>
        public bool IsSupported(EFeature feature)
        {
            return Features.Any(f => f == feature);
        }

        /// <summary>
        /// BuildAllPossibleLinks clears _parentLinks but not this field, so an earlier selection
        /// stays in place when no port in the new walk is marked as selected.
        /// </summary>
        private ParentLink _selectedParentLink;
        private bool _parentLinksAreDirty;

        private readonly IList<ParentLink> _parentLinks;

        private List<SlavePort> _ports;

        /// <summary>
        /// Fallback for a root child whose frame-processing walk is empty: links this slave to the
        /// parent output slot that holds that child, or to output slot 0 when none of the first
        /// three slots does. The link becomes the selection only if nothing is selected yet.
        /// </summary>
        private void CreateStandardLinksNoOutputPorts(EcTreeNode<EcEniSlave> phyFirstChildNode, EcTreeNode<EcEniSlave> phyParentNode)
        {
            var ecPort = EcEniPortInfo.ToOutName(0); // we could not handle a detached backplane HC slave with this function.
            // find the parent-slaves port we can connect to
            for (var i = 0; i < 3; i++)
            {
                // Reads the first three child slots, so the parent node must have at least three.
                if (phyParentNode.Value.PhysicalTreeNode.Children[i] != phyFirstChildNode)
                    continue;
                ecPort = EcEniPortInfo.ToOutName(i);
                break;
            }
            var parentLink = new ParentLink
            {
                PortName = SlavePort.FromEcEniPort(ecPort),
                Slave = phyParentNode.Value
            };
            _parentLinks.Add(parentLink);
            if (_selectedParentLink == null)
                _selectedParentLink = parentLink;
        }

        /// <summary>
        /// Collects the free output ports, across all trees hanging off the root slave, that this
        /// slave could attach to. Each root child is walked in frame-processing order. A port
        /// qualifies when it has the same physics as this slave's port A, is unoccupied and is not
        /// on this slave itself. The port this slave currently uses is added whenever the walk
        /// reaches it, and becomes the selected link.
        /// </summary>
        private void CreateStandardLinks(EcEniSlave thisSlave, EcTreeNode<EcEniSlave> phyThisNode, EcTreeNode<EcEniSlave> phyParentNode)
        {
            var masterSlave = Device.RootSlave;

            foreach (var child in masterSlave.PhysicalTreeNode.Children.Where(child => child != null))
            {
                // ignore all EHotconnect ports which are connected to different parents (in/out mixed)
                var phyChildNode = child as EcEniPhysicalSlaveNode;
                if (phyChildNode == null)
                {
                    continue;
                }

                var isSelectedSlave = false;
                var lastAddress = 0;

                // A root child with an empty frame-processing walk gets the fallback link instead.
                if (!phyChildNode.FrameProcessingOrderEnumerator.Any())
                {
                    CreateStandardLinksNoOutputPorts(phyChildNode, phyParentNode);
                    continue;
                }

                // standard slaves -> everything is fine
                foreach (var tuple in phyChildNode.FrameProcessingOrderEnumerator)
                {
                    ParentLink parentLink = null;
                    var otherSlave = tuple.Node.Value;
                    // The index of tuple.Port is used both as the child slot of the walked node
                    // and as the output physics slot checked below.
                    var ecPortIdx = (int)EcEniPortHelper.ToIdx(tuple.Port);

                    // link the new slave to the MDP master if we ony want to TryAppend -> SlaveOpCopy
                    var isMdpChild = phyParentNode is EcToplevelSlaveNode && thisSlave == otherSlave;
                    // The current attachment is the entry where the walk is at this slave's parent
                    // (or at this slave itself, when it hangs under a top-level MDP node) and that
                    // parent's child in this port slot is this slave's node.
                    var isSelectedPort = (otherSlave.PhysicalTreeNode == phyParentNode || isMdpChild) &&
                                         phyParentNode.Children[ecPortIdx] == phyThisNode;

                    // check whether the previous slave is already part of a hotconnect group, where the End-Port of this slave is selected to connect with
                    if (!isSelectedSlave)
                    {
                        // Skipping starts when the walk reaches this slave's own node; lastAddress
                        // is set in the same step, so it holds this slave's auto-increment
                        // address.
                        isSelectedSlave = otherSlave.PhysicalTreeNode == phyThisNode;
                        lastAddress = otherSlave.SlaveConfig.Dependency.AutoIncrementAddress;
                    }
                    else
                    {
                        // FeaturesLinks should not be displayed after HC Group
                        if (otherSlave.PhysicalTreeNode == phyParentNode || lastAddress < otherSlave.SlaveConfig.Dependency.AutoIncrementAddress)
                        {
                            // Skipping ends when the walk reaches the parent node again or a slave
                            // with a larger auto-increment address; that entry is then checked
                            // normally.
                            isSelectedSlave = false;
                        }
                    }

                    // we do not allow the selection of another HC group port (we need to ensure there is no other HC slave, which result in a alternative next slave)
                    if (isSelectedSlave && !isSelectedPort)
                        continue;

                    // we should also ignore all ports which are already in use or where the parent slave of this slave is not in the setups
                    if (!isSelectedPort &&
                        ((otherSlave.PhysicalTreeNode == phyThisNode) ||           // ignore self
                         (otherSlave.Port.GetPhysics(EcEniPortInfo.ToOutName(ecPortIdx)) != thisSlave.Port.PortAPhysics) || // ignore ports with wrong physics
                         (otherSlave.PhysicalTreeNode.Children[ecPortIdx] != null)))  // ignore ports which are already in use
                        continue;

                    // Under a top-level MDP node, the link names the root slave instead of the
                    // walked slave.
                    parentLink = new ParentLink
                    {
                        PortName = SlavePort.FromEcEniPort(EcEniPortInfo.ToOutName(ecPortIdx)),
                        Slave = isMdpChild ? Device.RootSlave : otherSlave
                    };
                    _parentLinks.Add(parentLink);

                    // Later matches overwrite the selection, unlike the fallback, which only fills
                    // an empty one.
                    if (isSelectedPort)
                    {
                        _selectedParentLink = parentLink;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the candidate list. A slave without a tree parent returns early and keeps
        /// whatever list it had; a detached hot-connect head ends up with an empty list.
        /// </summary>
        private void BuildAllPossibleLinks()
        {
            var thisSlave = this;
            var thisNode = thisSlave.PhysicalTreeNode;
            var parentNode = thisNode.Parent;
            if (parentNode == null)
                return;

            _parentLinks.Clear();
            if (!PhysicalSlaveNode.IsDetachedHcNode())
            {
                CreateStandardLinks(thisSlave, thisNode, parentNode);
            }
        }

        /// <summary>
        /// Moves this slave onto the candidate link matching the given parent address and port;
        /// with no match nothing changes. Reading ParentLinks may rebuild the candidates first.
        /// Only the first match is applied, followed by a full dependency update.
        /// </summary>
        public void OpChangeParentLink(uint address, SlavePort.PortName portName)
        {
            foreach (var link in ParentLinks)
            {
                if (link.Slave.Address != address)
                    continue;

                if (link.PortName != portName)
                    continue;

                var ecPortIdx = (int)EcEniPortHelper.ToIdx(SlavePort.ToEcEniPort(portName));
                var childNode = link.Slave.PhysicalSlaveNode.Children[ecPortIdx];
                // When the target port is already occupied, that occupant moves into the slot this
                // slave holds in its old parent, before this slave is relinked.
                if (childNode != null)
                {
                    // Parent comes from the port A entry; with no parent, the occupant is not
                    // moved before the relink.
                    var parent = Parent;
                    if (parent != null)
                    {
                        for (int i = 0; i < parent.PhysicalSlaveNode.Children.Count; i++)
                        {
                            if (parent.PhysicalSlaveNode.Children[i] != null &&
                                parent.PhysicalSlaveNode.Children[i].Value == this)
                            {
                                parent.PhysicalSlaveNode.Children[i] = link.Slave.PhysicalSlaveNode.Children[ecPortIdx];
                                childNode.Parent = parent.PhysicalSlaveNode;
                                break;
                            }
                        }
                    }
                }

                PhysicalSlaveNode.ChangeParentLink(SlavePort.ToEcEniPort(link.PortName), link.Slave);
                Device.UpdateDependencies();
                break;
            }
        }

        /// <summary>
        /// Searches the whole ESI cache for the first device row with this slave's product code and
        /// revision; the vendor id is not part of the match. An empty ESI file name is filled from
        /// that row, and in that case a default name is generated and the MDP lists are rebuilt.
        /// ESI defaults are reloaded, dependencies refreshed and Init rerun only when the ESI file
        /// yields a device node.
        /// </summary>
        public void ReloadEsiDefaults()
        {
            var slave = this;
            IEnumerable<EcEsiCacheDb.DeviceRow> results = EcEsiManager.Create(Device.ConfigDevice.EniEngine).Devices.Device.Cast<EcEsiCacheDb.DeviceRow>()
                .Where(deviceRow => deviceRow.ProductCode == slave.SlaveConfig.Information.ProductCode &&
                                                 deviceRow.RevisionNo == slave.SlaveConfig.Information.RevisionNo);
            EcEsiCacheDb.DeviceRow devicesFindData = results.FirstOrDefault();

            if (devicesFindData != null)
            {
                var generateSlaveName = false;
                if (string.IsNullOrEmpty(slave.SlaveConfig.Id.EsiFileName))
                {
                    generateSlaveName = true;
                    slave.SlaveConfig.Id.EsiFileName = devicesFindData.FileRow.FileName;
                }

                var cfgSlaveId = slave.SlaveConfig.Id;
                cfgSlaveId.DeviceData = EcEsiManager.Create(Device.ConfigDevice.EniEngine).HitDevice(cfgSlaveId.EsiFileName, devicesFindData.DeviceIdx);
                if (cfgSlaveId.DeviceData != null && cfgSlaveId.DeviceData.DeviceNode != null)
                {
                    slave.SlaveConfig.LoadEsiDefaults(Device.AppInstance.LanguageTag, true);
                    if (generateSlaveName)
                    {
                        slave.GenerateDefaultSlaveName();

                        var cfgSlaveInfo = slave.SlaveConfig.Information;
                        if (cfgSlaveInfo.MdpSupported)
                        {
                            slave.MdpModulesList = new EcEniMdpModulesList(cfgSlaveInfo.Modules, cfgSlaveInfo.Slots);
                            slave.MdpSlotList = new EcEniMdpSlotList(slave);
                        }
                    }

                    slave.SlaveConfig.UpdateDependency();
                    Init();
                }
            }
        }

        /// <summary>
        /// With hot-connect group settings present, the question is whether the group may be
        /// removed; otherwise it is whether a new group may be formed here, asked with false.
        /// </summary>
        public bool IsHotConnectChangable()
        {
            EcConfigHotConnectGroupSettings hotConnectGroupSettings = null;
            if (SlaveConfig.Settings != null && SlaveConfig.Settings.GroupSettings != null)
                hotConnectGroupSettings = SlaveConfig.Settings.GroupSettings.HotConnectGroupSettings;

            return hotConnectGroupSettings != null ? PhysicalSlaveNode.IsHcRemovalAllowed() : PhysicalSlaveNode.IsHcGroupAllowed(false);
        }

        public bool IsHeadOfFloatingHcGroup()
        {
            return PhysicalSlaveNode.IsDetachedHcNode();
        }

        /// <summary>
        /// The tree move is followed by a full dependency update.
        /// </summary>
        public void MoveHcGroupToEnd(bool detachHcNode)
        {
            PhysicalSlaveNode.MoveHcGroupToEnd(detachHcNode);
            Device.UpdateDependencies();
        }

        /// <summary>
        /// tryOnly asks the node whether removal would succeed and skips the dependency update; the
        /// node's answer is returned either way.
        /// </summary>
        public bool RemoveHcGroup(bool tryOnly)
        {
            if (PhysicalSlaveNode.RemoveHcGroup(tryOnly))
            {
                if (!tryOnly)
                    Device.UpdateDependencies();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Hangs the node under the root slave by appending to the root's child list instead of
        /// filling a port slot; CreateStandardLinks walks these root children as well.
        /// </summary>
        public void AddAsDetachedHcNode()
        {
            PhysicalTreeNode.Parent = Device.RootSlave.PhysicalTreeNode;
            Device.RootSlave.PhysicalTreeNode.Children.Add(PhysicalTreeNode);
        }

        public void ResetGroupSettings()
        {
            SlaveConfig.Settings.GroupSettings.Reset();
        }

        /// <summary>
        /// Cuts the node loose but keeps its child slots, set to null, so slot indexes stay valid
        /// for later attaching.
        /// </summary>
        public void ResetPhysicalTreeNode()
        {
            PhysicalTreeNode.Parent = null;
            for (var i = 0; i < PhysicalTreeNode.Children.Count; ++i)
                PhysicalTreeNode.Children[i] = null;
        }

        public void ResetMdpSettings()
        {
            SlaveConfig.Settings.SlotModulePairs.Clear();
        }

        public void ResetCopyLinks()
        {
            SlaveConfig.Settings.SlaveToSlaveCopyLinks.Clear();
        }

        /// <summary>
        /// Same effect as calling ResetGroupSettings, ResetMdpSettings and ResetCopyLinks.
        /// </summary>
        public void ResetCopySlave()
        {
            ResetGroupSettings();
            SlaveConfig.Settings.SlotModulePairs.Clear();
            SlaveConfig.Settings.SlaveToSlaveCopyLinks.Clear();
        }

        /// <summary>
        /// Only finds groups headed by this slave, so IsGroupMember is true only for heads, while
        /// IsMemberOfGroup also checks the members.
        /// </summary>
        public EcEniDevice.GroupMember GetGroupMemberData()
        {
            return Device.Groups.FirstOrDefault(g => g.HeadSlave == this);
        }

        public bool IsGroupMember()
        {
            return GetGroupMemberData() != null;
        }

        /// <summary>
        /// Parses the target's port physics string. Without aggregate physics on the row, the
        /// answer is whether any output of that layout matches its input physics. Otherwise, the
        /// first character of the aggregate string is skipped and each remaining character is
        /// compared with the id of the input physics. An empty aggregate string or a null row gives
        /// false.
        /// </summary>
        public bool IsPossibleToAddMultipleDevices(EcEsiManager.Device deviceRow, string portPhysics)
        {
            // The device intended to be inserted is automatically dragged up one slave with higher address in other ecpap if the address was already taken

            var portInfo = new EcEniPortInfo();
            portInfo.Parse(portPhysics);

            if (deviceRow != null)
            {
                if (deviceRow.AggregatePhysics == null)
                    return portInfo.OutPhysics.Any(physics => physics == portInfo.InPhysics);

                // we could simply split by character in output ports:
                // generally there are only two possibilities:
                // a) "E" is supported in output port section, there can be maximal three E's -> only combinations allowed at the moment
                // b) "Non-E" nothing possible, give back false -> device can not be attached to this port
                // -> let first row of device data decide, because there will be  the same possibilities from all rows of current device
                var aggregatePhysics = deviceRow.AggregatePhysics;
                if (aggregatePhysics.Length > 0)
                {
                    // Example: for a four-character aggregate string, only the last three
                    // characters are compared.
                    aggregatePhysics = aggregatePhysics.Substring(1);
                    return aggregatePhysics.Any(physics => physics == EcEniPortHelper.GetId(portInfo.InPhysics));
                }
            }
            return false;
        }

        /// <summary>
        /// EUnused when the slave has no port with that name; the cast of 0 is EUnused.
        /// </summary>
        public SlavePort.PortType GetPortPhysics(SlavePort.PortName name)
        {
            var port = Ports.FirstOrDefault(p => p.Name == name);
            return (SlavePort.PortType)(port != null ? port.Type : 0);
        }

        /// <summary>
        /// Returns false only when the settings hold no previous-port object; HasPreviousPort is
        /// not consulted. The stored port number is turned into a short name and parsed, so
        /// anything other than A to D comes back as EPortUndef.
        /// </summary>
        public bool GetPreviousPortFromConfigSettings(out UInt32 physAddr, out SlavePort.PortName portName)
        {
            physAddr = 0;
            portName = SlavePort.PortName.EPortUndef;

            if (SlaveConfig.Settings.PreviousPort == null)
                return false;

            physAddr = SlaveConfig.Settings.PreviousPort.PhysAddr;
            var name = EcPortNumberHelper.GetName(SlaveConfig.Settings.PreviousPort.Port);
            portName = SlavePort.ParseShortName(name);

            return true;
        }

        /// <summary>
        /// The only non-output entry Ports can contain is port A, so these three tests look at the
        /// input physics.
        /// </summary>
        public bool IsInputPortTypeEthernet()
        {
            return Ports.FirstOrDefault(port => !port.IsOutput && port.Type == SlavePort.PortType.EEthernet) != null;
        }

        public bool IsInputPortTypeEbus()
        {
            return Ports.FirstOrDefault(port => !port.IsOutput && port.Type == SlavePort.PortType.EEbus) != null;
        }

        public bool IsInputPortTypeFastHotConnect()
        {
            return Ports.FirstOrDefault(port => !port.IsOutput && port.Type == SlavePort.PortType.EHotConnect) != null;
        }

        /// <summary>
        /// EUnused when the input physics was not recognised and Ports has no input entry.
        /// </summary>
        public SlavePort.PortType GetInputPortType()
        {
            var inputPort = Ports.FirstOrDefault(port => !port.IsOutput);
            return (SlavePort.PortType)(inputPort != null ? inputPort.Type : 0);
        }

        /// <summary>
        /// With tryOnly, the tree is only asked whether the append is possible. A real append that
        /// fails raises an internal assertion naming MASTER for the root slave or the station
        /// addresses, and returns false; success triggers a dependency update.
        /// </summary>
        public bool AppendSlave(EcEniSlave newSlave, SlavePort.PortName port = SlavePort.PortName.EPortUndef, bool tryOnly = false)
        {
            var ecEniPort = SlavePort.ToEcEniPort(port);
            if (tryOnly) return PhysicalTreeNode.CanAppend(newSlave, ecEniPort);

            if (PhysicalTreeNode.Append(newSlave, ecEniPort))
            {
                Device.UpdateDependencies();
                return true;
            }
            Logger.InternalError.ShowAssertion(String.Format("EcEniSlave.AppendSlave({0} -> {1})",
                IsRootSlave ? "MASTER" : Address.ToString(), newSlave.Address));
            return false;
        }

        /// <summary>
        /// Same try/commit pattern as AppendSlave, but inserts above this slave.
        /// </summary>
        public bool InsertSlaveBefore(EcEniSlave insertTopSlave, bool tryOnly = false)
        {
            if (tryOnly) return PhysicalSlaveNode.CanInsertBefore(insertTopSlave);

            if (PhysicalSlaveNode.InsertBefore(insertTopSlave))
            {
                Device.UpdateDependencies();
                return true;
            }
            Logger.InternalError.ShowAssertion(String.Format("EcEniSlave.InsertSlaveBefore({0} -> {1})",
                IsRootSlave ? "MASTER" : Address.ToString(), insertTopSlave.Address));
            return false;
        }

        public bool CanAppendSlaves()
        {
            return PhysicalTreeNode.CanAppend();
        }

        /// <summary>
        /// Appends a batch with one tree call and one dependency update; unlike AppendSlave, a
        /// failure raises no assertion.
        /// </summary>
        public bool AppendSlaves(List<EcEniSlave> newSlaves, SlavePort.PortName childPort)
        {
            var ecEniPort = SlavePort.ToEcEniPort(childPort);
            if (PhysicalTreeNode.Append(newSlaves, ecEniPort))
            {
                Device.UpdateDependencies();
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when at least one child slot is occupied.
        /// </summary>
        public bool CanInsertAfterSlaves()
        {
            var notEmptyChildren = PhysicalTreeNode.Children.Count(t => t != null);
            return notEmptyChildren != 0;
        }

        /// <summary>
        /// skipUpdateDependencies lets a caller insert several slaves and run
        /// Device.UpdateDependencies once at the end.
        /// </summary>
        public bool InsertAfterSlave(EcEniSlave newSlave, SlavePort.PortName childPort, bool skipUpdateDependencies = false)
        {
            var slaves = new List<EcEniSlave> { newSlave };
            var ecEniPort = SlavePort.ToEcEniPort(childPort);
            if (PhysicalTreeNode.InsertAfter(slaves, ecEniPort))
            {
                if (!skipUpdateDependencies)
                    Device.UpdateDependencies();
                return true;
            }
            Logger.InternalError.ShowAssertion(String.Format("EcEniSlave.InsertAfterSlave({0} -> {1} [{2}])",
                IsRootSlave ? "MASTER" : Address.ToString(), newSlave, EcEniSlave.SlavePort.GetPortShortName(childPort)));
            return false;
        }

        /// <summary>
        /// Passes null through; otherwise materialises the slaves in node order.
        /// </summary>
        private static IEnumerable<EcEniSlave> SlaveNodeListToSlaveList(IEnumerable<EcSlaveNode> nodeSlaves)
        {
            if (nodeSlaves == null)
                return null;
            return nodeSlaves.Select(ecSlaveNode => ecSlaveNode.Value).ToList();
        }

        public IEnumerable<EcEniSlave> GetSlaveToRemove()
        {
            return SlaveNodeListToSlaveList(PhysicalSlaveNode.SelectToBeRemoved());
        }

        /// <summary>
        /// Cuts this slave's part of the tree, then collects the slaves to remove from the node. It
        /// undoes the invalid-slave count for any whose info never loaded, resets their sync units
        /// and, unless told to skip, updates dependencies. Returns false when nothing was cut.
        /// </summary>
        public bool RemoveSlaves(bool skipUpdateDependencies = false)
        {
            var slave = PhysicalSlaveNode.CutUntilCompatibleOwnChild();
            if (slave != null)
            {
                var removedSlaves = GetSlaveToRemove().ToList();
                foreach (var removedSlave in removedSlaves)
                {
                    if (!removedSlave.SlaveConfig.Information.InfoLoaded())
                    {
                        Device.InvalidSlavesCounter--;
                    }
                }
                Device.ResetSyncUnitsOfSlaves(removedSlaves, true);
                if (!skipUpdateDependencies)
                    Device.UpdateDependencies();
                return true;
            }
            return false;
        }

        public bool MoveSlave(EcEniSlave dst, bool insert, bool skipUpdateDependencies = false)
        {
            var slave = CutUntilCompatibleOwnChild();
            if (slave == null)
                return false;

            // Cuts this slave's part first; insert places it above dst, otherwise it is appended
            // to dst at an undefined port.
            var ok = insert
                         ? dst.PhysicalSlaveNode.InsertBefore(slave)
                         : dst.PhysicalTreeNode.Append(slave, EcEniPort.EPortUndef);
            if (!ok)
                return false;

            if (!skipUpdateDependencies)
            {
                Device.UpdateDependencies();
            }

            return true;
        }

        public EcEniSlave CutUntilCompatibleOwnChild()
        {
            return PhysicalSlaveNode.CutUntilCompatibleOwnChild();
        }

        public bool IsCopyEbusAllowed()
        {
            return PhysicalSlaveNode.IsCopyEbusAllowed();
        }

        /// <summary>
        /// Requires both the node's structural check and a successful dry run of RemoveHcGroup.
        /// </summary>
        public bool IsHcRemovalAllowed()
        {
            if (PhysicalSlaveNode.IsHcRemovalAllowed())
            {
                return RemoveHcGroup(true);
            }
            return false;
        }

        public IEnumerable<EcEniSlave> SelectUntilNextGroup()
        {
            return SlaveNodeListToSlaveList(PhysicalSlaveNode.SelectUntilNextGroup());
        }

        public bool IsHcGroupAllowed()
        {
            return PhysicalSlaveNode.IsHcGroupAllowed(true);
        }

        /// <summary>
        /// Counts this slave plus every descendant.
        /// </summary>
        public int EnumerateChildren()
        {
            var children = new List<EcEniSlave>();
            CollectChildren(children);
            return children.Count;
        }

        /// <summary>
        /// Depth-first pre-order: this slave first, then each non-null child slot in index order,
        /// recursively.
        /// </summary>
        public void CollectChildren(List<EcEniSlave> children)
        {
            var thisSlave = this;

            children.Add(thisSlave);

            foreach (EcTreeNode<EcEniSlave> childNode in thisSlave.PhysicalTreeNode.Children)
            {
                if (childNode == null)
                    continue;

                childNode.Value.CollectChildren(children);
            }
        }

        /// <summary>
        /// Child slot 2 always counts; slot 1 counts only when port B has Ethernet physics.
        /// </summary>
        public bool IsSlaveConnectedWithMii(EcEniSlave ecSlave)
        {
            if (PhysicalTreeNode.Children[2] == ecSlave.PhysicalTreeNode || (Port.PortBPhysics == EcEniPortPhysics.EEthernet && PhysicalTreeNode.Children[1] == ecSlave.PhysicalTreeNode))
            {
                return true;
            }
            return false;
        }

        public bool IsMemberOfGroup()
        {
            foreach (var group in Device.Groups)
            {
                if (group.HeadSlave == this)
                    return true;
                if (group.Slaves.FirstOrDefault(s => s == this) != null)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Same as IsMemberOfGroup, but only for groups that carry a hot-connect identification
        /// value.
        /// </summary>
        public bool IsMemberOfHcGroup()
        {
            foreach (var group in Device.Groups)
            {
                if (!group.HcIdentificationValue.HasValue)
                    continue;

                if (group.HeadSlave == this)
                    return true;
                if (group.Slaves.FirstOrDefault(s => s == this) != null)
                    return true;
            }
            return false;
        }

        public bool IsHeadOfGroup()
        {
            var deviceGroup = Device.Groups.FirstOrDefault(g => g.HeadSlave == this);
            return deviceGroup != null;
        }

        public bool IsHeadOfHcGroup()
        {
            var deviceGroup = Device.Groups.FirstOrDefault(g => g.HeadSlave == this);
            return deviceGroup != null && deviceGroup.HcIdentificationValue.HasValue;
        }

        /// <summary>
        /// A head whose group lists no other slaves.
        /// </summary>
        public bool IsHeadOfSingleGroup()
        {
            var deviceGroup = Device.Groups.FirstOrDefault(g => g.HeadSlave == this);
            return deviceGroup != null && deviceGroup.Slaves.Count == 0;
        }

        /// <summary>
        /// A head counts as last even when its group has members; otherwise the slave must be the
        /// final entry in some group's list.
        /// </summary>
        public bool IsLastOfGroup()
        {
            foreach (var group in Device.Groups)
            {
                if (group.HeadSlave == this)
                    return true;

                if (group.Slaves.Count > 0)
                {
                    var childSlave = group.Slaves[group.Slaves.Count - 1];
                    if (childSlave == this)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The first group with this slave as head or member wins; null when it belongs to none.
        /// </summary>
        public EcEniSlave GetHeadOfGroup()
        {
            foreach (var group in Device.Groups)
            {
                if (group.HeadSlave == this)
                    return group.HeadSlave;
                if (group.Slaves.FirstOrDefault(s => s == this) != null)
                    return group.HeadSlave;
            }
            return null;
        }

        /// <summary>
        /// Resets the Ports cache so the next read rebuilds it from the new physics.
        /// </summary>
        public void ParsePortPhysics(string physicsString)
        {
            Port.Parse(physicsString);
            _ports = null;
        }

        public static SlavePort.PortName PortIdxToName(int idx)
        {
            return SlavePort.FromEcEniPort(EcEniPortInfo.ToOutName(idx));
        }

        /// <summary>
        /// Builds the physics string from a port descriptor byte through a temporary EcEniPortInfo.
        /// </summary>
        public static string BuildPortPhysicsString(byte portDescriptor)
        {
            var portInfo = new EcEniPortInfo();
            portInfo.Parse(portDescriptor);
            return portInfo.BuildPhysicsString();
        }

        /// <summary>
        /// Returns the one-character id of a single port: i = 0 for the input, 1 to 3 for output
        /// slots 0 to 2.
        /// </summary>
        public static char BuildPortPhysicsString(string physicsString, int i)
        {
            var portInfo = new EcEniPortInfo();
            portInfo.Parse(physicsString);
            return EcEniPortInfo.LookupPhysicsId(i == 0 ? portInfo.InPhysics : portInfo.OutPhysics[i - 1]);
        }

        /// <summary>
        /// Port A reads the input physics; D, B and C read output slots 0, 1 and 2 respectively.
        /// Other names, including the backplane, give EUnused.
        /// </summary>
        public static SlavePort.PortType GetPortPhysics(string physicsString, SlavePort.PortName port)
        {
            var portInfo = new EcEniPortInfo();
            portInfo.Parse(physicsString);
            if (port == SlavePort.PortName.EPortA)
            {
                return SlavePort.FromEcEniPort(portInfo.InPhysics);
            }
            else if (port == SlavePort.PortName.EPortB)
            {
                return SlavePort.FromEcEniPort(portInfo.OutPhysics[1]);
            }
            else if (port == SlavePort.PortName.EPortC)
            {
                return SlavePort.FromEcEniPort(portInfo.OutPhysics[2]);
            }
            else if (port == SlavePort.PortName.EPortD)
            {
                return SlavePort.FromEcEniPort(portInfo.OutPhysics[0]);
            }
            return SlavePort.PortType.EUnused;
        }
    }
}
