#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Collections.ObjectModel;
using EcResources;

#endregion // Using Directives

namespace EcEniEngine
{
    /// <summary>
    /// Represents an EtherCAT Subnetwork (Master)
    /// </summary>
    public class EcEniDevice : IDisposable
    {
        #region START_STATION_ADDRESS_COUNTER

        /// <summary>
        /// Counter behind NextStationAddress; it starts at 1 unless StartStationAddress overrides
        /// it.
        /// </summary>
        uint _stationAddressCounter = 1;
        
        /// <summary>
        /// Set the station address counter.
        /// </summary>
        public uint StartStationAddress
        {
            // Sets only the next value handed out. Addresses already given to slaves are not
            // changed, so setting a lower value can repeat them.
            set { _stationAddressCounter = value; }
        }

        /// <summary>
        /// Gets the next assignable station address by auto increment.
        /// </summary>
        public uint NextStationAddress
        {
            // Post-increment: each read returns the current value and moves the counter on. With a
            // start of 1, the first read gives 1 and the next gives 2. Reading this property only
            // to look at it uses up an address.
            get { return _stationAddressCounter++; }
        }
        #endregion // START_STATION_ADDRESS_COUNTER

        /// <summary>
        /// Top node of the physical tree. The constructor also sets it as the root slave's
        /// PhysicalTreeNode, so both refer to the same node until Dispose sets this field to null.
        /// </summary>
        private EcToplevelSlaveNode _phyRootNode;       // Configuration Root Node
        /// <summary>
        /// Stands for the master itself. It is skipped in every slave list and holds the device
        /// ports that slaves attach to.
        /// </summary>
        private readonly EcEniSlave _rootSlave;

        /// <summary>
        /// The application instance reference to EcEniFile.
        /// </summary>
        public EcEniFile AppInstance { get; private set; }
        /// <summary>
        /// Taken from the constructor argument or created by the engine. Every setting and
        /// dependency read in this class goes through it.
        /// </summary>
        private readonly EcConfigDevice _configDevice;
        /// <summary>
        /// Count invalid EtherCAT slaves connected to this device.
        /// </summary>
        public uint InvalidSlavesCounter { get; set; }

        /// <summary>
        /// Not read or written anywhere in this class.
        /// </summary>
        public bool IsConnected { get; set; }

        /// <summary> Enable EOE Endpoint driver usage </summary>
        public bool EoeUseEndPointDriver { get; set; }
        /// <summary> Name of the EOELocalConnection to use </summary>
        public string EoeConnectionName { get; set; }

        /// <summary>
        /// The device type name of this device, e.g. EL6601.
        /// </summary>
        public string Name
        {
            get
            {
                // The getter reads only the config device description. The setter also writes the
                // root slave type, so both show the same name.
                return ConfigDevice.Description; // Use name of config device 
            }

            set
            {
                // Assert returns true when the condition fails, so the setter then leaves the name
                // unchanged.
                if (Logger.InternalError.Assert(ConfigDevice != null)) { return; }
                // The root slave type is written first so it matches the description set on the
                // next line.
                RootSlave.SlaveConfig.Information.Type = value;     // Root Slave
                ConfigDevice.Description = value;                   // Use name of config device
            }
        }
        internal EcConfigDevice ConfigDevice
        {
            get { return _configDevice; }
        }

        /// <summary>
        /// Gets or sets whether the dependencies need to be updated before generating the ENI file or getting new dependencies, etc.
        /// </summary>
        public bool UpdateDependenciesNeeded { get; set; }
        /// <summary>
        /// Set elsewhere when the first pass leaves the dependencies inconsistent.
        /// VerifyUpdateDependenciesInt then runs one second pass and clears this flag.
        /// </summary>
        internal bool UpdateDependenciesNeededAgain { get; set; }

        /// <summary>
        /// Gets whether the device contains imported safety slaves.
        /// </summary>
        public bool ContainsImportedSafetySlaves { get; private set; }

        /// <summary>
        /// The device settings data.
        /// </summary>
        public Settings SettingsData { get; private set; }
        /// <summary>
        /// The groups associated with this device.
        /// </summary>
        public List<GroupMember> Groups { get; private set; }
        /// <summary>
        /// The cyclic tasks used by this device.
        /// </summary>
        public EcEniDeviceCyclicTasks CyclicTasksData { get; private set; }
        /// <summary>
        /// The slave to slave copy links used by this device.
        /// </summary>
        public EcEniDeviceSlaveToSlave SlaveToSlaveData { get; private set; }
        /// <summary>
        /// The trace data used by this device.
        /// </summary>
        public EcEniDeviceTraceData TraceData { get; private set; }
        /// <summary>
        /// Gets the ports on the device.
        /// </summary>
        public ReadOnlyCollection<EcEniSlave.SlavePort> Ports { get { return RootSlave.Ports; } }
        /// <summary>
        /// Gets the first slave on the device.
        /// </summary>
        public EcEniSlave FirstSlave
        {
            get
            {
                // Returns null when the root slave has no port list. It also returns null when
                // nothing is connected on port B.
                if (Ports == null) { return null; }

                // Slaves attach to the root slave on port B; ConnectSlaves wires the first slave
                // there.
                var portDeviceB = Ports.FirstOrDefault(p => p.Name == EcEniSlave.SlavePort.PortName.EPortB);
                if (portDeviceB != null) { return portDeviceB.ConnectedSlave; }

                return null;
            }
        }
        /// <summary>
        /// Gets the root slave.
        /// </summary>
        public EcEniSlave RootSlave { get { return _rootSlave; } }
        /// <summary>
        /// Gets all slaves connected to this device.
        /// </summary>
        public ReadOnlyCollection<EcEniSlave> Slaves { get; private set; }
        /// <summary>
        /// Gets the slaves connected to this device in bus (physical) order.
        /// </summary>
        public ReadOnlyCollection<EcEniSlave> SlavesInBusOrder
        {
            get
            {
                var slaves = new List<EcEniSlave>();
                // Pre-order walk of the physical tree, so each parent comes before the slaves
                // behind its ports. This is computed again on every read.
                foreach (var x in RootSlave.PhysicalTreeNode.PreOrderTraversalEnumerator)
                {
                    // The root slave stands for the master and is never listed as a slave.
                    if (x.Value.IsRootSlave) { continue; }
                    slaves.Add(x.Value);
                }
                return slaves.AsReadOnly();
            }
        }

        /// <summary>
        /// Byte size of the input part of the Process Image 
        /// </summary>
        public uint ProcessImageInputByteSize
        {
            get
            {
                EcDependencyEni dependency = ConfigDevice.Dependency;
                // Returns 0 until a process image has been computed by a dependency update.
                return (uint)((dependency.ProcessImage != null) ? dependency.ProcessImage.ImageInByteSize : 0);
            }
        }

        /// <summary>
        /// Byte size of the output part of the Process Image 
        /// </summary>
        public uint ProcessImageOutputByteSize
        {
            get
            {
                EcDependencyEni dependency = ConfigDevice.Dependency;
                return (uint)((dependency.ProcessImage != null) ? dependency.ProcessImage.ImageOutByteSize : 0);
            }
        }

        /// <summary>
        /// Gets or sets the dependency update mode.
        /// </summary>
        public EUpdateDependencyMode UpdateDependencyMode
        {
            // The cast relies on both enums having the same numeric flag values.
            get { return (EUpdateDependencyMode)ConfigDevice.Settings.UpdateDependencyMode; }
            set { ConfigDevice.Settings.UpdateDependencyMode = (EcConfigDeviceSettings.EUpdateDependencyMode)value; }
        }
        /// <summary> Sum of ethernet frame sizes for this master </summary>
        public uint EthernetFrameSize
        {
            get
            {
                // No process image yet means no frames, so the result is 0. The 84-byte minimum
                // below does not apply in that case.
                EcDependencyProcessImage imageRoot = ConfigDevice.Dependency.ProcessImage;
                if (imageRoot == null)
                {
                    return 0;
                }
                // Calculate size
                uint size = 0;
                // Adds up the bytes of all cyclic tasks. Every task adds its own 16 bytes of
                // overhead, even when it has no frames.
                foreach (EcDependencyCyclicTask dfCyclicTask in imageRoot.CyclicTasks)
                {
                    foreach (EcDependencyFrame frame in dfCyclicTask.Frames)
                    {
                        foreach (EcDependencyCommand command in frame.Commands)
                        {
                            // Each command counts 10 header bytes, its data and a 2-byte working
                            // counter. For example, one command with DataLength 20 gives 10 + 20 +
                            // 2 = 32.
                            size += 10 +            // Ethernet Frame + EtherCAT Frame + command headers without data field
                                    command.DataLength +
                                    2;          // size of working counter
                        }
                    }
                    size += 2;                  // size of variance
                    // Continuing the example, one task with that single command gives 32 + 2 + 14
                    // = 48 bytes, which the check below raises to 84.
                    size += 14;                 // Ethernet Frame + EtherCAT Frame header
                }
                // Check for minimal Ethernet frame size
                if (size < 84)
                {
                    // Any total under 84 bytes is reported as 84.
                    size = 84;
                }
                return size;
            }
        }

        /// <summary>
        /// If this value is set to false, VerifyProcessImage() will fail with a warning if some checks are not passed 
        /// when calling GetDependency() with eType=[EcEni.EType.Process|EcEni.EType.Dependency|EcEni.EType.DependencySortInformation] passed in pFlags.<br />
        /// If this value is set to true, VerifyProcessImage() will not report a warning even if the device is in use.
        /// </summary>
        public bool IsFinalRebuild
        {
            get { return ConfigDevice.IsFinalRebuild; }
            set { ConfigDevice.IsFinalRebuild = value; }
        }

        /// <summary>
        /// Do not use this method anymore! Use CreateDevice instead.
        /// </summary>
        /// <param name="appInstance"></param>
        /// <returns></returns>
        [Obsolete("CreateDefaultDevice is deprecated, please use CreateDevice instead.")]
        public static EcEniDevice CreateDefaultDevice(EcEniFile appInstance)
        {
            // Kept only as a forwarder so older callers still compile.
            return CreateDevice(appInstance);
        }

        /// <summary>
        /// Creates a new and default EtherCAT Subnetwork device
        /// </summary>
        /// <param name="appInstance"></param>
        /// <returns>An EcEniDevice object (Master), which has only a _rootSlave</returns>
        public static EcEniDevice CreateDevice(EcEniFile appInstance)
        {
            // Generate the ENI for the device
            if (Logger.InternalError.Assert(appInstance != null, "EcEniDevice.CreateDevice: appInstance is null!")) { return null; }
            // Remembers whether this method was the one that turned HideErrors on, so it only
            // turns it off again if it did.
            bool hideErrors = false;
            if (!appInstance.HideErrors)
            {
                // Errors are hidden while an empty device builds its first dependencies, because
                // an empty network would otherwise report findings.
                appInstance.HideErrors = true;
                hideErrors = true;
            }
            EcEniDevice device = new EcEniDevice(appInstance);
            // The constructor already leaves UpdateDependenciesNeeded true, so this call always
            // runs a full update.
            device.VerifyUpdateDependencies();
            // Restores the previous state. If the caller already had errors hidden, they stay
            // hidden.
            if (hideErrors) { appInstance.HideErrors = false; }

            return device;

        }

        /// <summary>
        /// When cfg is given, that existing config device is wrapped; otherwise the engine creates
        /// a new one. If the engine is missing, _configDevice stays null and the Name setter below
        /// fails.
        /// </summary>
        internal EcEniDevice(EcEniFile appInstance, EcConfigDevice cfg = null)
        {
            // On a null appInstance the constructor returns early and leaves all fields null.
            // CreateDevice has already checked for this case.
            if (Logger.InternalError.Assert(appInstance != null, "EcEniDevice: appInstance is null!")) { return; }
            // Create ENI master
            _configDevice = (cfg != null) ? cfg : ((appInstance != null && appInstance.EniEngine != null) ? appInstance.EniEngine.CreateDevice() : null);
            AppInstance = appInstance;

            // The root slave must exist before Name is set, because the Name setter writes to it.
            _rootSlave = EcEniSlave.CreateSlave(this);
            _rootSlave.IsRootSlave = true;
            // Parses the root slave port description; ports are needed before slaves can be
            // attached.
            _rootSlave.Port.Parse("YY");
            _rootSlave.SlaveConfig.Information.Type = "Network";

            // Set tree for ENI
            _phyRootNode = new EcToplevelSlaveNode(_rootSlave);
            // The tree node and the root slave point to each other; Dispose releases the node.
            _rootSlave.PhysicalTreeNode = _phyRootNode;

            // This goes through the property setter, so both the root slave type and the config
            // description become "Network".
            Name = "Network";
            // Starts with an empty slave list. BuildSlaveList fills it during the first dependency
            // update.
            Slaves = new List<EcEniSlave>().AsReadOnly();

            // Create devices settings
            SettingsData = LoadSettings();
            // Create default groups

            Groups = new List<GroupMember>();
            // These helper objects are created after Groups and SettingsData, because
            // OnUpdateDependency below reads all of them.
            CyclicTasksData = EcEniDeviceCyclicTasks.Create(this);
            SlaveToSlaveData = EcEniDeviceSlaveToSlave.Create(this);
            TraceData = EcEniDeviceTraceData.Create(this);

            // Marks the device as dirty, so the first VerifyUpdateDependencies call always does a
            // full update.
            UpdateDependenciesNeeded = true;
            // Fills the settings, groups and task data from the config device straight away, so
            // the properties can be read before any verification.
            OnUpdateDependency();
        }

        public void Dispose()
        {
            Dispose(true);
            // Only managed resources are released, and there is no finalizer in this class. The
            // call is the usual dispose pattern.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the explicit Dispose path releases the tree.
            if (!disposing) { return; }

            // Dispose configuration
            if (_phyRootNode != null)
            {
                _phyRootNode.Dispose();
                _phyRootNode = null;
            }
        }

        /// <summary>
        /// Rebuilds the whole physical tree from a flat list. The list is expected to carry
        /// physical addresses and previous-port settings, as ImportEni sets them. A null list
        /// leaves the tree unchanged.
        /// </summary>
        internal void OpBuildTree(List<EcEniSlave> slaveList)
        {
            if (slaveList == null) { return; }

            // Build hierarchy
            EcToplevelSlaveNode phyRootNode = (EcToplevelSlaveNode)RootSlave.PhysicalTreeNode;
            // Existing children are dropped first, so a slave missing from the list is no longer
            // in the tree.
            phyRootNode.Children.Clear();

            EcEniPhysicalSlaveNode.BuildTree(slaveList, phyRootNode);
            // Port layout is computed after all nodes are placed, because it depends on the
            // finished tree.
            phyRootNode.MakePortLayout();
        }

        public void UpdateDependencies()
        {
            // Only marks the device as dirty. The actual work runs at the next
            // VerifyUpdateDependencies call or at ENI generation.
            UpdateDependenciesNeeded = true;
        }

        /// <summary>
        /// Resolves the dependencies of all slaves, groups and syncunits and orders all EtherCAT slaves in the device.
        /// Updates the ENI data of all EtherCAT slaves in the device and the ENI data of the device itself.
        /// Does not perform any actual ENI file generation or EtherCAT command transmission.
        /// This method must be called when any EtherCAT parameters have been changed.
        /// </summary>
        public void VerifyUpdateDependencies(bool force = false)
        {
            // Without force, a clean device returns at once, so repeated calls cost nothing. With
            // force, the update runs even when nothing was marked.
            if (!force && !UpdateDependenciesNeeded) { return; }
            // The flag is cleared before the work starts. Anything during the update that calls
            // UpdateDependencies marks the device dirty again for the next call.
            UpdateDependenciesNeeded = false;

            AppInstance.EniEngine.Notify(EcEniEngineCode.EStatUpdateDependenciesStarted);

            // The started and stopped notifications always come in pairs around the internal pass.
            VerifyUpdateDependenciesInt(false);
            
            // Inform that we stopped 
            AppInstance.EniEngine.Notify(EcEniEngineCode.EStatUpdateDependenciesStopped);
        }

        /// <summary>
        /// againMode limits the work to at most one extra pass, so it cannot recurse without end.
        /// </summary>
        private void VerifyUpdateDependenciesInt(bool againMode)
        {
            // Engine errors are cleared first. VerifyNoEniEngineErrors then counts only errors
            // raised during this pass.
            AppInstance.EniEngineErrors.Clear();

            // The config slave list must match the tree before the config device computes its
            // dependencies.
            BuildSlaveList();

            // The device-level dependencies are computed first. Each slave's update, and the
            // marking steps after it, read the result.
            _configDevice.UpdateDependencies();
            foreach (EcEniSlave slave in Slaves)
            {
                slave.OnUpdateDependency();
            }

            // Copy-link and sub-device marks are computed from the fresh Slaves list, so they must
            // come after BuildSlaveList.
            MarkSlavesAsLinked();

            MarkSlavesAsSubDevice();

            // Device settings, groups and connections are refreshed last, so they see the slave
            // updates.
            OnUpdateDependency();

            // The ENoVerifications mode flag skips all checks below. The dependencies are still
            // updated.
            if (!ConfigDevice.Settings.IsUpdateDependencyModeFeatureSet(EcConfigDeviceSettings.EUpdateDependencyMode.ENoVerifications))
            {
                VerifyInvalidSlaves();
                VerifyNoEniEngineErrors();
                VerifyUniquePhySlaveAddresses();
                VerifyUniqueStationAliasAddresses();
                VerifyUniqueSlaveNames();
                // Uses the default tryOnly = true: duplicate variable names are only reported
                // here, never renamed.
                VerifyUniqueVariableNames(Slaves);
            }

            // Do it again? (If a slave disabled/enabled SM usage, the dependencies are not correct!!)
            if (!againMode && UpdateDependenciesNeededAgain) VerifyUpdateDependenciesInt(true);
            // The flag is cleared after both passes, so a request raised during the second pass is
            // dropped.
            UpdateDependenciesNeededAgain = false;
        }

        // Append all slaves according to the GUI tree
        internal void BuildSlaveList()
        {
            // The config slave list is rebuilt in tree (ENI) order each time; removed slaves
            // therefore disappear from it.
            _configDevice.Slaves.Clear();

            // The ENI-order walk sets the order of config slaves in the generated file.
            foreach (EcSlaveNode childNodeAux in _phyRootNode.EniOrderEnumerator)
            {
                EcEniSlave slave = childNodeAux.Value;
                if (slave.IsRootSlave)
                {
                    continue;
                }

                // Update Port if needed
                EcConfigSlaveSettings slaveSettings = slave.SlaveConfig.Settings;
                // Reset first, so a slave now attached directly to the master has no previous port
                // left over from earlier.
                slaveSettings.HasPreviousPort = false;
                // Slaves whose parent is the root slave have no previous port; they are connected
                // to the master.
                if (childNodeAux.Parent != null && !childNodeAux.Parent.Value.IsRootSlave)
                {
                    EcEniPhysicalSlaveNode parentNode = (EcEniPhysicalSlaveNode)childNodeAux.Parent;
                    EcEniSlave parentSlave = parentNode.Value;
                    EcEniPort portParentSlave = parentNode.Lookup(slave);
                    EcConfigPortConnection configPortConnection = slaveSettings.PreviousPort;
                    // Only ports B, C and D are mapped. For any other port the previous port keeps
                    // its old number.
                    switch (portParentSlave)
                    {
                        case EcEniPort.EPortB: configPortConnection.Port = EcPortNumber.EPortB; break;
                        case EcEniPort.EPortC: configPortConnection.Port = EcPortNumber.EPortC; break;
                        case EcEniPort.EPortD: configPortConnection.Port = EcPortNumber.EPortD; break;
                    }
                    // The previous port is identified by the parent's physical address together
                    // with the port number.
                    configPortConnection.PhysAddr = parentSlave.SlaveConfig.Settings.PhysAddr;
                    slaveSettings.HasPreviousPort = true;
                }
                
                // Check for valid ESI Info
                if (!slave.SlaveConfig.Information.InfoLoaded())
                {
                    // Ignore
                    continue;
                }

                // MDP support?
                if (slave.SlaveConfig.Information.MdpSupported)
                {
                    // YES
                    slave.MdpSlotList.SetSlotModulePairs(slave.SlaveConfig.Settings.SlotModulePairs, slave.MdpModulesList);
                }

                // Add slaveconfig
                _configDevice.Slaves.Add(slave.SlaveConfig);
            }

            // Slaves includes every non-root tree node, even those skipped above for missing ESI
            // information.
            Slaves = GetSlavesInEniOrder();
        }

        /// <summary>
        /// Find EoE and CoE Copy Links and mark the EtherCAT slaves as linked
        /// </summary>
        private void MarkSlavesAsLinked()
        {
            // Addresses of every slave that is a source or destination of a copy link. The All
            // checks keep each address only once.
            List<uint> links = new List<uint>();
            // Find EoE and CoE Copy Links
            foreach (EcEniSlave slave in Slaves)
            {
                foreach (EcConfigSlaveToSlaveCopyLink eniSlaveLink in slave.SlaveConfig.Settings.SlaveToSlaveCopyLinks)
                {
                    if (links.All(a => a != slave.Address)) links.Add(slave.Address);
                    // The destination is stored by physical address; it may match no slave, and
                    // then it simply marks nothing.
                    if (links.All(a => a != eniSlaveLink.DstSlavePhysAddr)) links.Add(eniSlaveLink.DstSlavePhysAddr);
                }
            }
            // Mark
            foreach (EcEniSlave slave in Slaves)
            {
                // All marks are cleared first, so slaves whose links were removed lose the mark.
                slave.LinkedCopyLinkSlave = false;
            }
            foreach (uint addr in links)
            {
                foreach (EcEniSlave slave in Slaves)
                {
                    // Only the first slave with a matching address is marked; duplicate addresses
                    // are reported later by VerifyUniquePhySlaveAddresses.
                    if (slave.Address == addr)
                    {
                        slave.LinkedCopyLinkSlave = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Detect EtherCAT Slaves with SubDevice Information and mark them
        /// </summary>
        private void MarkSlavesAsSubDevice()
        {
            foreach (EcEniSlave slave in Slaves)
            {
                // Clears all sub-device marks before recomputing them, so the result depends only
                // on the current topology.
                slave.IsMainSubDevice = false;
                slave.MainSubDevice = 0;
            }
            foreach (EcEniSlave slave in Slaves)
            {
                if (slave.SlaveConfig.Information.SubDevices == null || slave.SlaveConfig.Information.SubDevices.Count == 0) continue;

                foreach (EcEniSlave subSlave in Slaves)
                {
                    if (subSlave == slave) continue;
                    // A sub-device must have the same vendor as the slave that declares it. Its
                    // product code must match, and its revision must match too unless the
                    // declaration leaves the revision null.
                    if (subSlave.VendorId != slave.VendorId) continue;
                    if (!slave.SlaveConfig.Information.SubDevices.Any(s => s.ProductCode == subSlave.ProductCode &&
                                                                           (s.RevisionNo == null || s.RevisionNo == subSlave.RevisionNo))) continue;
                    // Walks up from the sub-slave to the nearest ancestor that declares
                    // sub-devices. That ancestor is marked as main, even if it is not the slave
                    // matched above.
                    EcEniSlave parent = subSlave.Parent;
                    while (parent != null)
                    {
                        if (parent.SlaveConfig.Information.SubDevices == null || parent.SlaveConfig.Information.SubDevices.Count == 0)
                        {
                            parent = parent.Parent;
                        }
                        else
                        {
                            parent.IsMainSubDevice = true;
                            // If no ancestor declares sub-devices, the sub-slave keeps
                            // MainSubDevice 0.
                            subSlave.MainSubDevice = parent.Address;
                            break;
                        }
                    }
                } // end of foreach (EcEniSlave subSlave in Slaves)
            } // end of foreach (EcEniSlave slave in Slaves)
        }

        private void VerifyUniquePhySlaveAddresses()
        {
            // Invisible slaves are left out of the check, so they may share an address with a
            // visible slave.
            List<EcEniSlave> slaves = Slaves.Where(s => !s.SettingsData.Settings.Invisible).ToList();
            var verifier = new UniqueNameVerifier<EcEniSlave>
            {
                Objects = slaves.ToArray(),
                Names = slaves.Select(s => s.Address.ToString()).ToArray(),
                StopOnFirst = true
            };
            if (!verifier.Verify())
            {
                // Only the first duplicate pair is reported, because StopOnFirst is set.
                AppInstance.EniEngine.Notify(EcEniEngineCode.EErrSlavesWithSamePhyAddressFound, verifier.FoundObjects[0].Objects[0].Name, verifier.FoundObjects[0].Objects[1].Name);
            }
        }

        private void VerifyUniqueStationAliasAddresses()
        {
            // Only groups with a hot-connect identification value take part; the value must be
            // unique among them.
            List<GroupMember> groupsWithHc = Groups.Where(s => s.HcIdentificationValue.HasValue).ToList();
            var verifier = new UniqueNameVerifier<GroupMember>
            {
                Objects = groupsWithHc.ToArray(),
                Names = groupsWithHc.Select(s => s.HcIdentificationValue.Value.ToString()).ToArray(),
                StopOnFirst = true
            };
            if (!verifier.Verify())
            {
                // Reports the head slaves of the first two groups found sharing the value,
                // together with the value itself.
                AppInstance.EniEngine.Notify(EcEniEngineCode.EErrSlavesWithSameStationAliasAddressFound, verifier.FoundObjects[0].Objects[0].HeadSlave.Name, verifier.FoundObjects[0].Objects[1].HeadSlave.Name, verifier.FoundObjects[0].Objects[0].HcIdentificationValue.Value);
            }
        }

        private void VerifyUniqueSlaveNames()
        {
            // Invisible slaves are left out of this check as well.
            List<EcEniSlave> slaves = Slaves.Where(s => !s.SettingsData.Settings.Invisible).ToList();
            var verifier = new UniqueNameVerifier<EcEniSlave>
            {
                Objects = slaves.ToArray(),
                Names = slaves.Select(s => s.Name).ToArray(),
                StopOnFirst = true
            };
            if (!verifier.Verify())
            {
                // The clashing slaves are reported by address, because the name is the shared
                // value.
                AppInstance.EniEngine.Notify(EcEniEngineCode.EErrSlavesWithSameNameFound, verifier.FoundObjects[0].Objects[0].Address, verifier.FoundObjects[0].Objects[1].Address);
            }
        }

        public void VerifyUniqueVariableNames(IEnumerable<EcEniSlave> slaves, bool tryOnly = true)
        {
            // Assert returns true on failure, so a null argument makes this a no-op.
            if (Logger.InternalError.Assert(slaves != null, "EcEniDevice.VerifyUniqueVariableNames: slaves is null!")) { return; }

            // The whole check, including the report in tryOnly mode, runs only while automatic
            // renaming of duplicates is enabled.
            if (!EcEniEngineDefaults.EnableAutoRenamingDuplicateVariables) { return; }

            // Copied once into a list, because the sequence is walked twice.
            List<EcEniSlave> slaveList = slaves.ToList();
            // Inputs are checked first. In tryOnly mode a duplicate input is reported and outputs
            // are then not checked; otherwise outputs are always handled.
            if (!VerifyUniqueVariableNames(slaveList, true, tryOnly))
            {
                VerifyUniqueVariableNames(slaveList, false, tryOnly);
            }
        }

        private bool VerifyUniqueVariableNames(IEnumerable<EcEniSlave> slaves, bool isInput, bool tryOnly)
        {
            // Alignment entries are left out, and inputs and outputs are checked separately, so an
            // input and an output may share a name.
            List<EcEniSlaveVariables.Variable> processVariables = slaves
                .SelectMany(slave => slave.VariablesData.Variables,
                            (slave, ecProcessVariable) => new { slave, ecProcessVariable })
                .Where(a => a.ecProcessVariable.IsAlignmentEntry == false)
                .Where(a => a.ecProcessVariable.IsInput == isInput)
                .Select(a => a.ecProcessVariable).ToList();
            var verifier = new UniqueNameVerifier<EcEniSlaveVariables.Variable>
            {
                Objects = processVariables.ToArray(),
                Names = processVariables.Select(s => s.CustomName ?? s.Path + s.Name).ToArray(),
                StopOnFirst = tryOnly
            };
            if (!verifier.Verify())
            {
                if (tryOnly)
                {
                    // Offsets are bit offsets shown as byte.bit; for example, a bit offset of 19
                    // shows as "2.3".
                    AppInstance.EniEngine.Notify(EcEniEngineCode.EErrVariableWithSameNameFound, string.Format("{0}.{1}", verifier.FoundObjects[0].Objects[0].Offset / 8, verifier.FoundObjects[0].Objects[0].Offset % 8), string.Format("{0}.{1}", verifier.FoundObjects[0].Objects[1].Offset / 8, verifier.FoundObjects[0].Objects[1].Offset % 8), verifier.FoundObjects[0].Name);
                    // Returning true tells the caller a duplicate was reported, so the second
                    // direction is skipped.
                    return true;
                }

                List<string> newProcessVariableNames = new List<string>();
                foreach (UniqueNameVerifier<EcEniSlaveVariables.Variable>.Elem elem in verifier.FoundObjects)
                {
                    // Sorted by offset so the variable at the lowest offset keeps its name and
                    // only the later ones are renamed.
                    elem.Objects.Sort((x, y) => x.Offset.CompareTo(y.Offset));
                    foreach (EcEniSlaveVariables.Variable processVariable in elem.Objects)
                    {
                        // The first entry of each duplicate set keeps its name.
                        if (elem.Objects.IndexOf(processVariable) == 0) { continue; }

                        // Names already generated in this call are passed in, so they are not
                        // handed out twice.
                        string newProcessVariableName = GenerateVariableName(newProcessVariableNames, processVariable);
                        // The new name is written through the owning variable collection.
                        processVariable.Parent.WriteName(processVariable, newProcessVariableName, false);
                        newProcessVariableNames.Add(newProcessVariableName);
                    }
                }
            }
            return false;
        }

        private string GenerateVariableName(List<string> newProcessVariableNames, EcEniSlaveVariables.Variable processVariable)
        {
            // Counter suffixes start at _1 and go up until a candidate not yet used in this call
            // is found.
            int counter = 1;
            while (true)
            {
                string name = processVariable.Path + processVariable.Name;
                if (processVariable.CustomName != null) { name = processVariable.CustomName; }

                // Uniqueness is checked on the full name (custom name, or path plus name) with the
                // suffix added.
                name += string.Format("_{0}", counter);
                if (!newProcessVariableNames.Any(newProcessVariableName => newProcessVariableName.Equals(name)))
                {
                    // The full candidate is recorded here, and the caller then records the
                    // returned short name as well. Both forms end up in the list.
                    newProcessVariableNames.Add(name);
                    // The returned name is the plain Name plus the suffix, without the path; it is
                    // the value written back to the variable.
                    return string.Format("{0}_{1}", processVariable.Name, counter);
                }
                counter++;
            }
        }

        #region UNIQUE_VARIABLE_NAMES

        /// <summary>
        /// Finds equal names by sorting and comparing neighbours. Objects and Names must be
        /// parallel arrays of the same length, since an index into one is used to read the other.
        /// </summary>
        private class UniqueNameVerifier<T>
        {
            public T[] Objects { private get; set; }
            public string[] Names { private get; set; }
            public bool StopOnFirst { private get; set; }

            /// <summary>
            /// One entry per duplicate name, holding all objects that share it. With StopOnFirst
            /// set, only the first pair found is held.
            /// </summary>
            public Elem[] FoundObjects { get; private set; }

            public class Elem
            {
                public List<T> Objects { get; set; }
                public string Name { get; set; }
            }

            private class SortElem
            {
                public string Name { get; set; }
                public int Index { get; set; }
            }

            private static int SortElemComparison(SortElem elem1, SortElem elem2)
            {
                // Uses culture-sensitive string comparison for sorting; equality below is ordinal.
                return elem1.Name.CompareTo(elem2.Name);
            }

            public bool Verify()
            {
                List<Elem> found = new List<Elem>();
                List<string> lstNames = Names.ToList();
                // Each name keeps its original index, so after sorting the matching object can
                // still be found.
                List<SortElem> sortedNames = lstNames.Select((t, i) => new SortElem { Name = t, Index = i }).ToList();
                sortedNames.Sort(SortElemComparison);

                // Equal names end up next to each other after sorting, so comparing neighbours
                // finds every duplicate. With no names or one name, the loop does not run and the
                // result is true.
                for (int i = 1; i < sortedNames.Count; i++)
                {
                    if (sortedNames[i - 1].Name.Equals(sortedNames[i].Name))
                    {
                        int idx1 = sortedNames[i - 1].Index;
                        int idx2 = sortedNames[i].Index;

                        // Indices start at 0, so this condition is always true here.
                        if (idx1 != -1 && idx2 != -1)
                        {
                            // Three or more equal names fall into one entry. The All checks keep
                            // each object only once.
                            Elem elem = found.FirstOrDefault(f => f.Name.Equals(Names[idx1]));
                            if (elem != null)
                            {
                                if (elem.Objects.All(o => (object)o != (object)Objects[idx1])) elem.Objects.Add(Objects[idx1]);
                                if (elem.Objects.All(o => (object)o != (object)Objects[idx2])) elem.Objects.Add(Objects[idx2]);
                            }
                            else
                            {
                                Elem newElem = new Elem { Name = Names[idx1], Objects = new List<T> { Objects[idx1], Objects[idx2] } };
                                found.Add(newElem);
                            }
                            // Stops at the first pair. FoundObjects then holds one entry with two
                            // objects, which the callers read as Objects[0] and Objects[1].
                            if (StopOnFirst)
                            {
                                FoundObjects = found.ToArray();
                                return false;
                            }
                        }
                    }
                }

                FoundObjects = found.ToArray();
                // True means no duplicates were found.
                return found.Count == 0;
            }
        }
        #endregion //UNIQUE_VARIABLE_NAMES
        private void VerifyInvalidSlaves()
        {
            // Only the first slave without valid ESI information is reported.
            foreach (EcEniSlave slave in Slaves)
            {
                if (!slave.IsEsiInfoValid)
                {
                    AppInstance.EniEngine.Notify(EcEniEngineCode.EErrNoEsiEntryFoundInCache, slave.SlaveConfig.Settings.PhysAddr, slave.SlaveConfig.Id.VendorId, slave.SlaveConfig.Information.ProductCode, slave.SlaveConfig.Information.RevisionNo);
                    break;
                }
            }
        }

        private void VerifyNoEniEngineErrors()
        {
            int errorCounter = 0;
            // Device-level errors take priority. When there are any, slave errors are not counted,
            // and the device list is emptied after counting.
            if (AppInstance.EniEngineErrors.Count > 0)
            {
                errorCounter += AppInstance.EniEngineErrors.Count;
                AppInstance.EniEngineErrors.Clear(); // All errors are collected by device
            }
            else
            {
                foreach (EcEniSlave slave in Slaves)
                {
                    if (slave.EniEngineErrors.Count > 0)
                    {
                        errorCounter += slave.EniEngineErrors.Count;
                    }
                }
            }

            if (errorCounter > 0)
            {
                // Posts one summary notification with the total count, not one per error.
                AppInstance.EniEngine.Notify(EcEniEngineCode.EStatEniErrorsOccurred, errorCounter);
            }
        }

        /// <summary>
        /// Resolves the dependencies of the device and all slaves. 
        /// All EtherCAT slaves in the device are ordered here.
        /// Updates the ENI data of all the EtherCAT slaves the device and of the device itself.
        /// Does not perform any actual ENI file generation or EtherCAT command transmission.
        /// This method is called when any EtherCAT parameters have been changed.
        /// </summary>
        private void OnUpdateDependency()
        {
            // Settings come first; the group and task readers use data the settings step
            // refreshes, such as the cyclic task list.
            UpdateSettings();
            UpdateGroups();
            // Port links are rebuilt from the tree each time, so they always match the current
            // Slaves list.
            ConnectSlaves();
            CyclicTasksData.Read();
            SlaveToSlaveData.Read();
            TraceData.Read();
            // Recomputed on every update; true as soon as any slave is an imported safety slave.
            ContainsImportedSafetySlaves = false;
            foreach (EcEniSlave slave in Slaves)
            {
                if (!slave.IsImportedSafetySlave) { continue; }
                ContainsImportedSafetySlaves = true;
                break;
            }
        }

        /// <summary>
        /// Generates a new ENI file.
        /// </summary>
        /// <param name="filename">The target file name.</param>
        /// <returns>true on success or false otherwise.</returns>
        public bool GenerateEni(string filename)
        {
            // An empty name is refused, and no file is created.
            if (Logger.InternalError.Assert(!string.IsNullOrEmpty(filename), "EcEniDevice.GenerateEni: filename is null!")) { return false; }

            Stream fileData = null;
            try
            {
                // FileMode.Create overwrites an existing file. A failed generation still leaves a
                // new, possibly empty, file behind.
                fileData = File.Open(filename, FileMode.Create, FileAccess.Write);
                return GenerateEni(fileData);
            }
            catch (Exception ex)
            {
                // Any exception during open or write is reported as a file-not-found notification
                // carrying the message.
                ConfigDevice.EniEngine.Notify(EcEniEngineCode.EErrFileNotFound, new object[] { ex.Message });
                return false;
            }
            finally
            {
                // The stream is closed on every path, including when an exception has already been
                // reported.
                if (fileData != null) { fileData.Close(); }
            }
        }

        /// <summary>
        /// Generates a new ENI file.
        /// </summary>
        /// <param name="outStream">The target stream.</param>
        /// <returns>true on success or false otherwise.</returns>
        public bool GenerateEni(Stream outStream)
        {
            // Verify
            VerifyUpdateDependencies();

            // Write data
            return _configDevice.WriteEni(outStream);
        }

        /// <summary>
        /// Replaces the slave's ESI PDO list of one direction with the PDOs from the imported ENI.
        /// </summary>
        private void MergePdos(EcEniSlave slave, EcEniParserSlave eniParserSlave, EcPdoType pdoType)
        {
            EcInfoSlave slaveInformation = slave.SlaveConfig.Information;
            EcConfigSlaveSettings slaveSettings = slave.SlaveConfig.Settings;

            List<EcInfoPdo> informationPdos, configPdos, eniPdos;
            if (pdoType == EcPdoType.EInput)
            {
                informationPdos = slaveInformation.InputPdos;
                configPdos = slaveSettings.InputPdos;
                eniPdos = eniParserSlave.InputPdoList;
            }
            else
            {
                informationPdos = slaveInformation.OutputPdos;
                configPdos = slaveSettings.OutputPdos;
                eniPdos = eniParserSlave.OutputPdoList;
            }

            List<EcInfoPdo> mergedPdos = new List<EcInfoPdo>();
            foreach (var ecInfoPdo in eniPdos)
            {
                // For slaves that support modular device profiles, ENI PDOs whose index matches a
                // PDO generated from the module configuration are dropped, so they are not added
                // twice.
                if ((slave.SlaveConfig.Information.MdpSupported) &&
                    (configPdos.FirstOrDefault(p => (p.MdpGenerated) && (p.Index == ecInfoPdo.Index)) != null)) { continue; }

                mergedPdos.Add(ecInfoPdo);
            }

            // The list is cleared and refilled in place, so holders of the same list object see
            // the new content.
            informationPdos.Clear();
            informationPdos.AddRange(mergedPdos);
        }

        public bool ImportEni(string fileName)
        {
            // The schema check is turned off, so the import relies on the parser alone to read the
            // file.
            EcEniParser eniParser = new EcEniParser(AppInstance) { NoSchemaCheck = true };
            if (eniParser.Parse(fileName))
            {
                List<uint> copyLinks = new List<uint>();
                List<EcEniSlave> slaves = new List<EcEniSlave>();
                Dictionary<EcEniParserSlave, EcEniSlave> eni2SlaveDict = new Dictionary<EcEniParserSlave, EcEniSlave>();
                // Create list of all slaves
                foreach (EcEniParserSlave eniSlave in eniParser.SlaveList)
                {
                    // Slaves are created from the ESI cache by vendor, product and revision.
                    EcEniSlave slave = CreateSlave(eniSlave.VendorId, eniSlave.ProductCode, eniSlave.RevisionNo);
                    if (!slave.IsEsiInfoValid)
                    {
                        AppInstance.EniEngine.Notify(EcEniEngineCode.EErrNoEsiEntryFoundInCache, eniSlave.Name, eniSlave.VendorId, eniSlave.ProductCode, eniSlave.RevisionNo);
                        // A single slave missing from the cache aborts the whole import before the
                        // tree is touched. Slaves created so far are not attached.
                        return false;
                    }
                    EcConfigSlaveSettings slaveSettings = slave.SlaveConfig.Settings;
                    EcInfoSlave slaveInformation = slave.SlaveConfig.Information;
                    slaveSettings.PhysAddr = eniSlave.PhysAddr;
                    // A previous port is taken over only when the file has more than one slave; a
                    // lone slave goes directly on the master.
                    if (eniSlave.PreviousPort != null && eniParser.SlaveList.Count > 1)
                    {
                        slaveSettings.HasPreviousPort = true;
                        slaveSettings.PreviousPort.PhysAddr = eniSlave.PreviousPort.PhysAddr;
                        slaveSettings.PreviousPort.Port = eniSlave.PreviousPort.Port;
                    }
                    slaveSettings.SafetyDeviceType = EcConfigSlaveSettings.ESafetyDeviceType.ENoSafetyDevice;
                    if (slaveInformation.HasSafetyParaMapping)
                    {
                        // With safety parameter mapping, a slave whose ENI lists no PDOs in either
                        // direction counts as an imported safety device. If any PDO is listed, it
                        // counts as an imported non-safety device.
                        slaveSettings.SafetyDeviceType = eniSlave.InputPdoList.Count == 0 && eniSlave.OutputPdoList.Count == 0 ? EcConfigSlaveSettings.ESafetyDeviceType.EImportedSafetyDevice : EcConfigSlaveSettings.ESafetyDeviceType.EImportedNonSafetyDevice;
                    }
                    slaves.Add(slave);
                    // Keeps the link from each parsed ENI slave to the slave created for it, for
                    // the second pass below.
                    eni2SlaveDict.Add(eniSlave, slave);
                }

                // Create connections between slaves (uses physical address and port)
                OpBuildTree(slaves);

                // Calc dependencies
                VerifyUpdateDependencies(true);

                foreach (EcEniParserSlave eniSlave in eniParser.SlaveList)
                {
                    EcEniSlave slave = eni2SlaveDict[eniSlave];
                    EcConfigSlaveSettings slaveSettings = slave.SlaveConfig.Settings;
                    EcInfoSlave slaveInformation = slave.SlaveConfig.Information;

                    // Some modules can be represented as mdp
                    bool isMdpFromEni = slave.VendorId == 2 && slave.Type.StartsWith("EL6");

                    // MDP support?
                    if (slaveSettings.IsImportedSafetySlave || isMdpFromEni || slaveSettings.IsMdpFeatureDisabled())
                    {
                        bool mdpFeatureDisabled = slaveSettings.IsMdpFeatureDisabled();
                        // YES (remove EL6910 entries for generated Pdos)
                        if (!mdpFeatureDisabled)
                        {
                            // YES
                            slaveSettings.SlotModulePairs.Clear();
                            // Clearing the module pairs changes the generated PDOs, so
                            // dependencies are rebuilt before MergePdos checks for generated PDOs.
                            VerifyUpdateDependencies(true);
                        }

                        MergePdos(slave, eniSlave, EcPdoType.EInput);

                        MergePdos(slave, eniSlave, EcPdoType.EOutput);

                        // Verify settings
                        VerifyUpdateDependencies(true);
                    }
                    else
                    {
                        // Slaves outside the cases above keep their ESI PDOs, and the user is told
                        // to check their module setup.
                        AppInstance.EniEngine.Notify(EcEniEngineCode.EWrnEniImportCheckSettings, "Modular Device Profile (MDP)", eniSlave.Name);
                    }

                    // Inform user to check settings:
                    // 1. CoE
                    if (slaveInformation.MailboxSupported && slaveInformation.Mailbox.CoE != null)
                    {
                        // ESI init commands are replaced by the ENI ones.
                        slaveInformation.Mailbox.CoE.CoEInitCommands.Clear();
                        foreach (EcInfoCoEInitCommand initCmd in eniSlave.CoEInitCommands)
                        {
                            // Fixed commands already produced by the dependencies are skipped, so
                            // they do not appear twice.
                            if (initCmd.Fixed && slave.SlaveConfig.Dependency.Mailbox.CoE.CoEInitCommands.Any(c => (c.Index == initCmd.Index) && (c.SubIndex == initCmd.SubIndex))) { continue; } // Ignore fixed CoE init commands
                            slaveInformation.Mailbox.CoE.CoEInitCommands.Add(initCmd);
                        }
                    }

                    // 2. SoE
                    if (slaveInformation.MailboxSupported && slaveInformation.Mailbox.SoE != null)
                    {
                        // SoE init commands are handled the same way as CoE, matched on Idn and
                        // channel.
                        slaveInformation.Mailbox.SoE.SoEInitCommands.Clear();
                        foreach (EcInfoSoEInitCommand initCmd in eniSlave.SoEInitCommands)
                        {
                            if (initCmd.Fixed && slave.SlaveConfig.Dependency.Mailbox.SoE.SoEInitCommands.Any(c => (c.Information.Idn == initCmd.Idn) && (c.Information.Chn == initCmd.Chn))) { continue; } // Ignore fixed SoE init commands
                            slaveInformation.Mailbox.SoE.SoEInitCommands.Add(initCmd);
                        }
                    }

                    // 3. DC
                    if (slaveInformation.DcSupported)
                    {
                        if (eniSlave.HasDcEnabled)
                        {
                            // With DC on, the first operation mode that enables SYNC0 or SYNC1 is
                            // chosen. If there is none, the current mode stays.
                            EcInfoDcOpMode opMode = slaveInformation.Dc.OpModes.FirstOrDefault(mode => mode.Sync0Enabled || mode.Sync1Enabled);
                            if (opMode != null) slaveInformation.Dc.SelectedOpMode = opMode;
                        }
                        else
                        {
                            // With DC off, the first mode without sync output is chosen.
                            EcInfoDcOpMode opModeFree = slaveInformation.Dc.OpModes.FirstOrDefault(mode => mode.SyncOutEnabled == false);
                            if (opModeFree != null) slaveInformation.Dc.SelectedOpMode = opModeFree;
                        }
                        // The DC notice is sent for every DC-capable slave, whichever mode was
                        // chosen.
                        AppInstance.EniEngine.Notify(EcEniEngineCode.EWrnEniImportCheckSettings, "Distributed Clocks (DC)", eniSlave.Name);
                    }

                    // 4. Hot Connect
                    if (eniSlave.HotConnect != null)
                    {
                        EcConfigSlaveGroupSettings groupSettings = slaveSettings.GroupSettings;
                        groupSettings.Name = eniSlave.HotConnect.GroupName;
                        // A new hot-connect settings object is always created here, replacing any
                        // earlier one.
                        groupSettings.HotConnectGroupSettings = new EcConfigHotConnectGroupSettings(slaveSettings.GroupSettings);
                        groupSettings.GroupMemberCnt = eniSlave.HotConnect.GroupMemberCnt;
                        groupSettings.HotConnectGroupSettings.IdentificationValue = eniSlave.HotConnect.IdentificationValue;
                        slaveInformation.IdentificationAdo = eniSlave.HotConnect.IdentificationAdo;
                    }


                    // 5. Set Name of the slave
                    slaveSettings.CustomName = eniSlave.Name;

                    // 6. Import slave to slave copy links
                    foreach (EcEniParserSlave.SlaveLink eniSlaveLink in eniSlave.SlaveToSlaveCopyLinks)
                    {
                        // Only links with relocation information are imported.
                        if (eniSlaveLink.RelocatedCopyInfo == null) { continue; }

                        EcConfigSlaveToSlaveCopyLink cfgSlaveLink = new EcConfigSlaveToSlaveCopyLink(slave.SlaveConfig)
                        {
                            DstSlavePhysAddr = eniSlaveLink.Dst.PhysAddr,
                            BitSize = eniSlaveLink.RelocatedCopyInfo.BitSize,
                            SrcBitOffs = eniSlaveLink.RelocatedCopyInfo.SrcBitOffs,
                            DstBitOffs = eniSlaveLink.RelocatedCopyInfo.DstBitOffs
                        };
                        slaveSettings.SlaveToSlaveCopyLinks.Add(cfgSlaveLink);
                        // 6.1. Imported `fixed` copy links should be marked
                        if (copyLinks.All(a => a != slave.Address)) copyLinks.Add(slave.Address);
                        // The collected addresses are not used after this loop; MarkSlavesAsLinked
                        // recomputes the marks from the stored links.
                        if (copyLinks.All(a => a != eniSlaveLink.Dst.PhysAddr)) copyLinks.Add(eniSlaveLink.Dst.PhysAddr);
                    }
                }

                // Inform
                AppInstance.EniEngine.Notify(EcEniEngineCode.EWrnEniImportCheckSlaves);

                // Verify settings
                UpdateDependencies();

                //// Rename duplicate variables
                if (EcEniEngineDefaults.EnableAutoRenamingDuplicateVariables)
                {
                    // Hide all errors because duplicate variables will be renamed automatically
                    bool hideErrorsSave = AppInstance.HideErrors;
                    // Errors stay hidden during this update, because duplicate variable names are
                    // renamed right after it.
                    AppInstance.HideErrors = true;

                    VerifyUpdateDependencies();

                    // Restores the caller's setting before renaming, so later errors show again.
                    AppInstance.HideErrors = hideErrorsSave;

                    // tryOnly false renames duplicates instead of reporting them.
                    VerifyUniqueVariableNames(Slaves, false);
                    // Renaming changes variable names, so the device is marked dirty again.
                    UpdateDependencies();
                }

                // Verify settings (removes ENI entries for invisible slaves)
                VerifyUpdateDependencies();

                return true;
            }
            return false;
        }

        public void Cleanup()
        {
        }

        /// <summary>
        /// Orders inputs before outputs, then by ascending bit offset. Equal offsets compare as
        /// equal, so List.Sort may leave them in any order.
        /// </summary>
        static int VariableComparison(EcEniSlaveVariables.Variable left, EcEniSlaveVariables.Variable right)
        {
            bool leftInput = left.IsInput;
            bool rightInput = right.IsInput;

            if (leftInput && !rightInput) { return -1; }
            if (!leftInput && rightInput) { return 1; }

            uint leftOffset = left.Offset;
            uint rightOffset = right.Offset;

            if (leftOffset == rightOffset) { return 0; }

            return (leftOffset > rightOffset) ? 1 : -1;
        }

        /// <summary>
        /// Returns a list of process variable that all slaves connected to this device own.
        /// </summary>
        /// <returns>a list of process variables</returns>
        public List<EcEniSlaveVariables.Variable> GetProcessVariables()
        {
            List<EcEniSlaveVariables.Variable> processVariables = new List<EcEniSlaveVariables.Variable>();
            // Built from the tree, not from Slaves, so it also reflects changes made since the
            // last dependency update.
            ReadOnlyCollection<EcEniSlave> collectedSlaves = GetSlavesInEniOrder();
            foreach (EcEniSlave slave in collectedSlaves)
            {
                processVariables.AddRange(slave.VariablesData.Variables);
            }
            // The sorted list keeps the inputs block first, each direction in offset order.
            processVariables.Sort(VariableComparison);
            return processVariables;
        }

        /// <summary>
        /// Gets the slaves connected to this device ordered as in the ENI file.
        /// </summary>
        public ReadOnlyCollection<EcEniSlave> GetSlavesInEniOrder(EcEniSlave startSlave = null)
        {
            // With no start slave the whole tree is walked. A start slave limits the walk to that
            // slave's subtree.
            if (startSlave == null) startSlave = RootSlave;
            var slaves = new List<EcEniSlave>();
            foreach (var x in startSlave.PhysicalTreeNode.PreOrderTraversalEnumerator)
            {
                if (x.Value.IsRootSlave) { continue; }
                slaves.Add(x.Value);
            }
            return slaves.AsReadOnly();
        }

        private Settings LoadSettings()
        {
            // Every call returns fresh empty settings; UpdateSettings fills them from the config
            // device.
            Settings settings = new Settings();
            return settings;
        }

        private void UpdateSettings()
        {
            SettingsData.CycleTimeUs = ConfigDevice.Settings.CycleTimeUs;
            SettingsData.InitCmdsRetries = ConfigDevice.Settings.InitCmdsRetries;
            // Taken from the last dependency result, so it is null until dependencies are built.
            SettingsData.ReferenceClock = DcGetReferenceClockSlave();
            if (ConfigDevice.Settings.Dc.DcMode == EcConfigDeviceDcSettings.EDcMode.EDcModeMasterShift)
            {
                SettingsData.DcMode = SettingsDcMode.EDcModeMasterShift;
            }
            else if (ConfigDevice.Settings.Dc.DcMode == EcConfigDeviceDcSettings.EDcMode.EDcModeExternalSync)
            {
                SettingsData.DcMode = SettingsDcMode.EDcModeExternalSync;
            }
            else
            {
                // Any mode other than master shift or external sync is shown as bus shift.
                SettingsData.DcMode = SettingsDcMode.EDcModeBusShift;
            }
            SettingsData.ContinuousRunTimeMeasuring = ConfigDevice.Settings.Dc.ContinuousRunTimeMeasuring;
            SettingsData.SyncWindowMonitoring = ConfigDevice.Settings.Dc.SyncWindowMonitoring;
            SettingsData.SystemTime64Bit = ConfigDevice.Settings.Dc.SystemTime64Bit;
            SettingsData.ExternalSyncSlaveAddress = ConfigDevice.Settings.Dc.ExternalSyncSlaveAddress;
            SettingsData.SourceMacAddress = ConfigDevice.SourceMacAddress;
            SettingsData.ByteAlignProcessImage = ConfigDevice.Settings.ByteAlignProcessImage;
            SettingsData.ProcessImageLayout = (SettingsProcessImageLayout)ConfigDevice.Settings.ProcessImageLayout;
            SettingsData.WordAlignEthercatDatagrams = ConfigDevice.Settings.WordAlignEthercatDatagrams;
            SettingsData.DcSupported = ConfigDevice.Settings.Dc.DcSupported;
            SettingsData.CyclicFrameLayout = (SettingsCyclicFrameLayoutMode)ConfigDevice.Settings.CyclicFrameLayout;
            SettingsData.EtherTypeUdp = ConfigDevice.Settings.EtherTypeUdp;
            SettingsData.RemoveDcNopCommand = ConfigDevice.Settings.RemoveDcNopCommand;

            // Properties are created on first use, so the copy below never meets a null container.
            if (ConfigDevice.Settings.Properties == null) ConfigDevice.Settings.Properties = new EcConfigMasterSettings();
            SettingsData.MasterProperties.Clear();
            foreach (EcMasterProperty prop in ConfigDevice.Settings.Properties.Properties)
            {
                SettingsData.MasterProperties.Add(new Settings.MasterProperty { Name = prop.Name, Value = prop.Value });
            }

            List<EcConfigDeviceCyclicTask> cyclicTasks = new List<EcConfigDeviceCyclicTask>();
            cyclicTasks.AddRange(ConfigDevice.Settings.CyclicTasks);
            // With no tasks configured, one default task "0" is shown, so there is always at least
            // one task row.
            if (cyclicTasks.Count == 0) cyclicTasks.Add(new EcConfigDeviceCyclicTask { TaskId = "0", Comment = "Task 0" });
            SettingsData.CyclicTasks.Clear();
            for (int i = 0; i < cyclicTasks.Count; i++)
            {
                EcConfigDeviceCyclicTask ecCyclicTask = cyclicTasks[i];
                // Calc PDO size
                uint inputPdoSize = 0;
                uint outputPdoSize = 0;
                foreach (EcEniSlave slave in Slaves)
                {
                    List<EcInfoSyncUnit> syncUnits = slave.SlaveConfig.Information.SyncUnits;
                    if (syncUnits == null) continue;
                    foreach (var syncUnit in syncUnits)
                    {
                        int su = syncUnits.IndexOf(syncUnit);
                        // A sync unit with a task index at or past the number of tasks is counted
                        // in task 0.
                        uint msuIdx = cyclicTasks.Count > syncUnit.DependencyCyclicTaskIdx ? syncUnit.DependencyCyclicTaskIdx : (uint)0;
                        if (i != msuIdx) continue;
                        if (slave.SlaveConfig.Dependency.ProcessData.PdoList == null) continue;
                        foreach (EcDependencyPdo pdo in slave.SlaveConfig.Dependency.ProcessData.PdoList)
                        {
                            if (pdo == null || pdo.Information.Sm == null) continue;
                            // A PDO without a sync unit number belongs to sync unit 0. PDOs
                            // without a sync manager are skipped.
                            if (su != (pdo.Information.Su ?? 0)) continue;
                            foreach (EcDependencyPdoEntry pdoEntry in pdo.PdoEntries)
                            {
                                if (pdoEntry == null) continue;

                                if (pdo.Information.Type == EcPdoType.EInput)
                                {
                                    // Sizes are summed in bits here. CalculatePdoSize converts
                                    // them to bytes.
                                    inputPdoSize += pdoEntry.Information.BitLen;
                                }
                                else
                                {
                                    outputPdoSize += pdoEntry.Information.BitLen;
                                }
                            }
                        }
                    }
                }

                // Calc Ethernet frame size
                EcDependencyEni dependency = ConfigDevice.Dependency;
                uint ethernetFrameInfo = 0;
                // Only tasks that already have a computed process image entry get a frame size;
                // others keep 0.
                if (dependency.ProcessImage != null && dependency.ProcessImage.CyclicTasks.Count > i)
                { // 12 byte destination / source MAC + 14 byte header + frame lengths
                    // For example, frames of 30 bytes in total give 12 + 14 + 30 = 56, which is
                    // raised to 72.
                    ethernetFrameInfo = Math.Max((uint)(12 + 14 +
                                                       dependency.ProcessImage.CyclicTasks[i].Frames.Sum(f => f.Length)),
                                                 72); // minimal frame size
                }

                SettingsData.CyclicTasks.Add(new Settings.CyclicTask
                {
                    Comment = ecCyclicTask.Comment,
                    CycleTime = ecCyclicTask.CycleTime != null ? ecCyclicTask.CycleTime.Value : SettingsData.CycleTimeUs,
                    TaskId = ecCyclicTask.TaskId,
                    InputPdoSize = CalculatePdoSize(inputPdoSize),
                    OutputPdoSize = CalculatePdoSize(outputPdoSize),
                    EthernetSize = ethernetFrameInfo
                });
            }
        }

        private uint CalculatePdoSize(uint pdoSize)
        {
            // Any non-zero size under one byte counts as one byte. Larger sizes are divided by 8
            // and rounded down: 5 bits give 1, 12 bits give 1, 16 bits give 2, and 0 gives 0.
            if (pdoSize > 0 && pdoSize < 8)
            {
                pdoSize = 1;
            }
            else
            {
                pdoSize /= 8;
            }
            return pdoSize;
        }

        /// <summary>
        /// The first slave is the reference clock slave. Calculates the reference clock slave
        /// </summary>
        private EcEniSlave DcGetReferenceClockSlave()
        {
            // Without dependency data, or with no DC-enabled slave, there is no reference clock.
            if (ConfigDevice.Dependency == null || ConfigDevice.Dependency.FirstDcEnabledSlave == null)
            {
                return null;
            }
            // Matched by config object identity. A DC slave missing from Slaves also gives null.
            return Slaves.FirstOrDefault(slave => slave.SlaveConfig == ConfigDevice.Dependency.FirstDcEnabledSlave.Configuration);
        }

        public bool SettingsUpdate(Settings settings, bool skipUpdateDependencies = false)
        {
            if (Logger.InternalError.Assert(settings != null, "EcEniDevice.SettingsUpdate: settings is null!")) { return false; }

            ConfigDevice.Settings.CycleTimeUs = settings.CycleTimeUs;
            ConfigDevice.Settings.InitCmdsRetries = settings.InitCmdsRetries;
            // Any mode other than master shift or external sync is stored as bus shift.
            if (settings.DcMode == SettingsDcMode.EDcModeMasterShift)
            {
                ConfigDevice.Settings.Dc.DcMode = EcConfigDeviceDcSettings.EDcMode.EDcModeMasterShift;
            }
            else if (settings.DcMode == SettingsDcMode.EDcModeExternalSync)
            {
                ConfigDevice.Settings.Dc.DcMode = EcConfigDeviceDcSettings.EDcMode.EDcModeExternalSync;
            }
            else
            {
                ConfigDevice.Settings.Dc.DcMode = EcConfigDeviceDcSettings.EDcMode.EDcModeBusShift;
            }
            ConfigDevice.Settings.Dc.ContinuousRunTimeMeasuring = settings.ContinuousRunTimeMeasuring;
            ConfigDevice.Settings.Dc.SyncWindowMonitoring = settings.SyncWindowMonitoring;
            ConfigDevice.Settings.Dc.SystemTime64Bit = settings.SystemTime64Bit;
            ConfigDevice.Settings.Dc.ExternalSyncSlaveAddress = settings.ExternalSyncSlaveAddress;
            ConfigDevice.Settings.ByteAlignProcessImage = settings.ByteAlignProcessImage;
            ConfigDevice.Settings.ProcessImageLayout = (EcConfigDeviceSettings.EProcessImageLayout)settings.ProcessImageLayout;
            ConfigDevice.Settings.WordAlignEthercatDatagrams = settings.WordAlignEthercatDatagrams;
            ConfigDevice.Settings.Dc.DcSupported = settings.DcSupported;
            ConfigDevice.Settings.CyclicFrameLayout = (EcConfigDeviceSettings.ECyclicFrameLayoutMode)settings.CyclicFrameLayout;
            ConfigDevice.Settings.EtherTypeUdp = settings.EtherTypeUdp;
            ConfigDevice.Settings.RemoveDcNopCommand = settings.RemoveDcNopCommand;
            ConfigDevice.SourceMacAddress = settings.SourceMacAddress;

            if (ConfigDevice.Settings.Properties == null) ConfigDevice.Settings.Properties = new EcConfigMasterSettings();
            // The property list is emptied and refilled, so properties missing from the passed
            // settings are removed.
            ConfigDevice.Settings.Properties.Properties.Clear();
            var properties = _configDevice.Settings.Properties;
            foreach (Settings.MasterProperty mp in settings.MasterProperties)
            {
                properties.Properties.Add(new EcMasterProperty { Name = mp.Name, Value = mp.Value });
            }

            ConfigDevice.Settings.CyclicTasks.Clear();
            // Tasks are stored only when there are two or more; with one task the list stays
            // empty, and UpdateSettings shows the default task again.
            if (settings.CyclicTasks.Count > 1)
                foreach (Settings.CyclicTask ct in settings.CyclicTasks)
                {
                    ConfigDevice.Settings.CyclicTasks.Add(new EcConfigDeviceCyclicTask
                    {
                        Comment = (ct.Comment),
                        CycleTime = (settings.CyclicTasks.IndexOf(ct) == 0) ? null : ct.CycleTime,
                        TaskId = ct.TaskId
                    });
                }

            // Only marks the device dirty. SettingsData shows the new values after the next
            // dependency update.
            if (!skipUpdateDependencies) UpdateDependencies();
            return true;
        }

        #region Group Functions

        /// <summary>
        /// Finds all assigned groups and populates a list with group information and bound EtherCAT slaves.
        /// </summary>
        private void UpdateGroups()
        {
            // The group list is rebuilt from the slave settings each time; GroupMember objects
            // from earlier calls are no longer listed.
            Groups.Clear();

            // Config slaves are grouped by group number from the dependencies. Each group is keyed
            // by the group settings object of its first member.
            var settingsWithGroups = ConfigDevice.Slaves
                .Cast<EcConfigSlave>()
                .GroupBy(slave => new { slave.Dependency.GroupNo })
                .Select(slaveGroup => new { slaveGroup, configSlave = slaveGroup.FirstOrDefault() })
                .Where(a => a.configSlave != null)
                .Select(a => new { GroupSettings = a.configSlave.Settings.GroupSettings, Slaves = a.slaveGroup.ToList() })
                .ToList();

            foreach (EcEniSlave slave in Slaves)
            {
                // Only slaves with a member count act as group heads.
                if (slave.SlaveConfig.Settings.GroupSettings.GroupMemberCnt == 0) continue;
                EcConfigSlaveGroupSettings groupSettings;
                groupSettings = slave.SlaveConfig.Settings.GroupSettings;
                // Compared by reference: a slave is a head only if its settings object is the one
                // its group is keyed by.
                var settingGroup = settingsWithGroups.FirstOrDefault(g => (g.GroupSettings == groupSettings));
                if (settingGroup == null) continue;

                GroupMember group = new GroupMember();
                group.HeadSlave = slave;
                group.EcGroup = groupSettings;
                group.GroupMemberCnt = groupSettings.GroupMemberCnt;
                group.PinGroup = groupSettings.PinGroup;
                group.UseSeparateInOutOffset = groupSettings.UseSeperateInOutOffset;
                group.PdiOffset = groupSettings.PdiOffset;
                group.PdiInOffset = groupSettings.PdiInOffset;
                group.PdiOutOffset = groupSettings.PdiOutOffset;
                group.MsuId = groupSettings.MsuId;
                group.TaskId = groupSettings.TaskId;
                group.Name = groupSettings.Name;

                foreach (EcConfigSlave baseSlaveGroup in settingGroup.Slaves)
                {
                    var foundSlave = Slaves.FirstOrDefault(s => s.SlaveConfig == baseSlaveGroup);
                    if (foundSlave == null) continue;
                    // The head slave is kept in HeadSlave, not in the member list.
                    if (foundSlave == slave) continue; // HEAD
                    group.Slaves.Add(foundSlave);
                }

                if (groupSettings.HotConnectGroupSettings != null)
                    group.HcIdentificationValue = groupSettings.HotConnectGroupSettings.IdentificationValue;

                Groups.Add(group);
            }
        }

        /// <summary>
        /// Creates a new EtherCAT slave group and assigns the slaves (filters invalid slaves).
        /// </summary>
        /// <param name="group">settings of the new group and the slaves to assign</param>
        /// <param name="skipUpdateDependencies">should the dependencies updated after that</param>
        /// <returns>success</returns>
        public bool GroupAdd(GroupMember group, bool skipUpdateDependencies = false)
        {
            return GroupAdd2(group, true, skipUpdateDependencies);
        }

        /// <summary>
        /// Creates a new EtherCAT slave group and assigns the slaves (filters invalid slaves).
        /// Recalculates the sync units.
        /// </summary>
        /// <param name="group">settings of the new group and the slaves to assign</param>
        /// <param name="updateMsus">should the sync units be updated</param>
        /// <param name="skipUpdateDependencies">should the dependencies updated after that</param>
        /// <returns>success</returns>
        public bool GroupAdd2(GroupMember group, bool updateMsus, bool skipUpdateDependencies = false)
        {
            if (Logger.InternalError.Assert(group != null, "EcEniDevice.GroupAdd2: group is null!")) { return false; }

            // The settings are written onto the head slave's config, which is where UpdateGroups
            // finds groups again.
            EcConfigSlaveGroupSettings groupSettings = group.HeadSlave.SlaveConfig.Settings.GroupSettings;
            groupSettings.GroupMemberCnt = group.GroupMemberCnt;
            groupSettings.PinGroup = group.PinGroup;
            groupSettings.UseSeperateInOutOffset = group.UseSeparateInOutOffset;
            groupSettings.PdiOffset = group.PdiOffset;
            groupSettings.PdiInOffset = group.PdiInOffset;
            groupSettings.PdiOutOffset = group.PdiOutOffset;
            groupSettings.MsuId = group.MsuId;
            groupSettings.TaskId = group.TaskId;
            groupSettings.Name = group.Name;
            if (group.HcIdentificationValue != null)
            {
                EcConfigHotConnectGroupSettings hcSettings = groupSettings.HotConnectGroupSettings ?? (groupSettings.HotConnectGroupSettings = new EcConfigHotConnectGroupSettings(groupSettings));
                // The cast fails at run time if the value is null, so it is only reached when a
                // value is set.
                hcSettings.IdentificationValue = (ushort)group.HcIdentificationValue;
            }

            if (updateMsus)
            {
                // An unnamed group gets a name from the current group count; for example, with 2
                // groups it becomes "Group 2".
                if (string.IsNullOrEmpty(group.Name)) groupSettings.Name = string.Format("Group {0}", Groups.Count);
                // A new sync unit ID is generated only when none was given. An existing ID leaves
                // the sync unit pairs as they are.
                if (groupSettings.MsuId == 0)
                {
                    group.MsuId = CyclicTasksData.GenerateMsuId();
                    groupSettings.MsuId = group.MsuId;
                    // Old pairs of the member slaves are removed before new ones are added, so
                    // each sync unit is listed once.
                    ResetSyncUnitsOfGroup(group, skipUpdateDependencies);
                    UpdateMsusForGroups(group, skipUpdateDependencies);
                }
            }

            if (!skipUpdateDependencies) UpdateDependencies();
            return true;
        }

        /// <summary>
        /// Removes EtherCAT slave group. Recalculates the sync units.
        /// </summary>
        /// <param name="group">group to remove</param>
        /// <param name="skipUpdateDependencies">do not update dependencies after</param>
        /// <returns>success</returns>
        public bool GroupRemove(GroupMember group, bool skipUpdateDependencies = false)
        {
            return GroupRemove2(group, true, skipUpdateDependencies);
        }

        /// <summary>
        /// Removes EtherCAT slave group. Recalculates the sync units.
        /// </summary>
        /// <param name="group">group to remove</param>
        /// <param name="updateMsus">should the sync units be updated</param>
        /// <param name="skipUpdateDependencies">do not update dependencies after</param>
        /// <returns>success</returns>
        public bool GroupRemove2(GroupMember group, bool updateMsus, bool skipUpdateDependencies = false)
        {
            if (Logger.InternalError.Assert(group != null, "EcEniDevice.GroupRemove2: group is null!")) { return false; }

            // The group settings are reset before the hot-connect group is removed. If the removal
            // fails, the method returns false with the settings already reset.
            group.HeadSlave.ResetGroupSettings();
            if (!group.HeadSlave.RemoveHcGroup(false)) { return false; }
            if (updateMsus)
            {
                ResetSyncUnitsOfGroup(group, skipUpdateDependencies);
            }

            if (!skipUpdateDependencies) UpdateDependencies();
            return true;
        }

        /// <summary>
        /// Updates existing EtherCAT slave group. Recalculates the sync units.
        /// </summary>
        /// <param name="group">group to update</param>
        /// <param name="skipUpdateDependencies">do not update dependencies after</param>
        /// <returns>success</returns>
        public bool GroupUpdate(GroupMember group, bool skipUpdateDependencies = false)
        {
            return GroupUpdate2(group, true, skipUpdateDependencies);
        }

        /// <summary>
        /// Updates existing EtherCAT slave group.
        /// </summary>
        /// <param name="group">group to update</param>
        /// <param name="updateMsus">should the sync units be updated</param>
        /// <param name="skipUpdateDependencies">do not update dependencies after</param>
        /// <returns>success</returns>
        public bool GroupUpdate2(GroupMember group, bool updateMsus, bool skipUpdateDependencies = false)
        {
            if (Logger.InternalError.Assert(group != null, "EcEniDevice.GroupUpdate2: group is null!")) { return false; }
            // Works on the settings object recorded by UpdateGroups, so the group must come from
            // Groups.
            EcConfigSlaveGroupSettings groupSettings = group.EcGroup;
            groupSettings.GroupMemberCnt = group.GroupMemberCnt;
            groupSettings.PinGroup = group.PinGroup;
            groupSettings.UseSeperateInOutOffset = group.UseSeparateInOutOffset;
            groupSettings.PdiOffset = group.PdiOffset;
            groupSettings.PdiInOffset = group.PdiInOffset;
            groupSettings.PdiOutOffset = group.PdiOutOffset;
            groupSettings.MsuId = group.MsuId;
            groupSettings.TaskId = group.TaskId;
            groupSettings.Name = group.Name;
            if (groupSettings.UseSeperateInOutOffset)
            {
                // With separate offsets on, a missing input or output offset falls back to the
                // common PDI offset.
                if (groupSettings.PdiInOffset == null) groupSettings.PdiInOffset = groupSettings.PdiOffset;
                if (groupSettings.PdiOutOffset == null) groupSettings.PdiOutOffset = groupSettings.PdiOffset;
            }
            if (group.HcIdentificationValue != null)
            {
                EcConfigHotConnectGroupSettings hcSettings = groupSettings.HotConnectGroupSettings ?? (groupSettings.HotConnectGroupSettings = new EcConfigHotConnectGroupSettings(groupSettings));
                hcSettings.IdentificationValue = (ushort)group.HcIdentificationValue;
            }
            else
            {
                // Clearing the identification value removes the hot-connect settings completely.
                groupSettings.HotConnectGroupSettings = null;
            }
            if (updateMsus)
            {
                ResetSyncUnitsOfGroup(group, skipUpdateDependencies);
                UpdateMsusForGroups(group, skipUpdateDependencies);
            }

            if (!skipUpdateDependencies) UpdateDependencies();
            return true;
        }

        private void ResetSyncUnitsOfGroup(GroupMember group, bool skipUpdateDependencies = false)
        {
            List<EcEniSlave> groupSlaves = GetGroupMembers(group);
            ResetSyncUnitsOfSlaves(groupSlaves, skipUpdateDependencies);
        }

        public void ResetSyncUnitsOfSlaves(List<EcEniSlave> slaves, bool skipUpdateDependencies = false)
        {
            // Pairs are matched by slave address, so slaves sharing an address also lose each
            // other's pairs.
            var syncUnitsPairsToReset = slaves.SelectMany(slave => CyclicTasksData.SyncUnitPairs, (slave, suPair) => new { slave, suPair })
                .Where(a => a.suPair.SlaveAddress == a.slave.Address)
                .Select(a => a.suPair)
                .ToList();
            foreach (var syncUnitPair in syncUnitsPairsToReset)
            {
                CyclicTasksData.SyncUnitPairs.Remove(syncUnitPair);
            }
            // Writes the changed pair list back through the cyclic task data.
            CyclicTasksData.Write(CyclicTasksData.MasterSyncUnits, CyclicTasksData.SyncUnitPairs, skipUpdateDependencies);
        }

        private void UpdateMsusForGroups(GroupMember group, bool skipUpdateDependencies = false)
        {
            List<EcEniSlave> groupSlaves = GetGroupMembers(group);
            foreach (var slave in groupSlaves)
            {
                foreach (EcEniSlavePdo.SyncUnit syncUnit in slave.PdosData.SyncUnits)
                {
                    CyclicTasksData.SyncUnitPairs.Add(new EcEniDeviceCyclicTasks.SyncUnitPair
                    {
                        SlaveAddress = slave.Address,
                        SlaveSu = slave.PdosData.SyncUnits.IndexOf(syncUnit),
                        SyncUnit = group.MsuId
                    });
                }
            }
            CyclicTasksData.Write(CyclicTasksData.MasterSyncUnits, CyclicTasksData.SyncUnitPairs, skipUpdateDependencies);
        }

        /// <summary>
        /// Converts a group to a slave collection.
        /// </summary>
        private List<EcEniSlave> GetGroupMembers(GroupMember group)
        {
            List<EcEniSlave> slaves = new List<EcEniSlave>();
            var allSlaves = SlavesInBusOrder;
            // Members are the head plus the next slaves in bus order, GroupMemberCnt slaves in
            // total. A head not on the bus gives an empty list.
            int startIdx = allSlaves.IndexOf(group.HeadSlave);
            if (startIdx == -1) return slaves;
            // A member count that reaches past the end of the bus stops at the last slave.
            for (int idx = startIdx; idx < startIdx + group.GroupMemberCnt && idx < allSlaves.Count; idx++)
            {
                slaves.Add(allSlaves[idx]);
            }
            return slaves;
        }

        #endregion //Group Functions

        #region Slave Functions

        /// <summary>
        /// Connect all slaves to each other.
        /// </summary>
        private void ConnectSlaves()
        {
            // All links are cleared first, so links to slaves that were removed do not stay
            // behind.
            foreach (EcEniSlave.SlavePort port in RootSlave.Ports)
            {
                port.ConnectedSlave = null;
            }

            foreach (EcEniSlave slave in Slaves)
            {
                foreach (EcEniSlave.SlavePort port in slave.Ports)
                {
                    port.ConnectedSlave = null;
                }
            }

            foreach (EcEniSlave slave in Slaves)
            {
                // Only the first slave in ENI order is linked to the master: its port A goes to
                // the root slave's port B.
                if (slave == Slaves[0])
                {
                    // First Slave connected to root slave

                    // Master
                    EcEniSlave masterSlave1 = Slaves[0];
                    EcEniSlave.SlavePort port1 = masterSlave1.Ports.FirstOrDefault(port => port.Name == EcEniSlave.SlavePort.PortName.EPortA);
                    if (port1 != null) port1.ConnectedSlave = RootSlave;

                    // This Device
                    EcEniSlave.SlavePort port2 = RootSlave.Ports.FirstOrDefault(port => port.Name == EcEniSlave.SlavePort.PortName.EPortB);
                    if (port2 != null) port2.ConnectedSlave = masterSlave1;
                }

                // Only the first three child positions of each node are checked.
                for (int childIt = 0; childIt < 3; childIt++)
                {
                    // Children
                    EcEniPort childPort = EcEniPortInfo.ToOutName(childIt);
                    if (slave.PhysicalTreeNode.Children[childIt] != null)
                    {
                        EcEniSlave childSlave = slave.PhysicalTreeNode.Children[childIt].Value;
                        if (childSlave == null) continue;

                        // Children not in Slaves get no port links.
                        foreach (EcEniSlave otherSlave in Slaves)
                        {
                            if (childSlave == otherSlave)
                            {
                                EcEniSlave.SlavePort.PortName portName = EcEniSlave.SlavePort.PortName.EPortUndef;
                                if (childPort == EcEniPort.EPortA) portName = EcEniSlave.SlavePort.PortName.EPortA;
                                else if (childPort == EcEniPort.EPortB) portName = EcEniSlave.SlavePort.PortName.EPortB;
                                else if (childPort == EcEniPort.EPortC) portName = EcEniSlave.SlavePort.PortName.EPortC;
                                else if (childPort == EcEniPort.EPortD) portName = EcEniSlave.SlavePort.PortName.EPortD;
                                else if (childPort == EcEniPort.EPortBackplane) portName = EcEniSlave.SlavePort.PortName.EPortBackplane;

                                EcEniSlave.SlavePort port1 = slave.Ports.FirstOrDefault(port => port.Name == portName);
                                if (port1 != null) port1.ConnectedSlave = otherSlave;

                                // A child is always linked back through its port A, its incoming
                                // port.
                                EcEniSlave.SlavePort port2 = otherSlave.Ports.FirstOrDefault(port => port.Name == EcEniSlave.SlavePort.PortName.EPortA);
                                if (port2 != null) port2.ConnectedSlave = slave;

                                break;
                            } // endif
                        } // end of foreach (EcEniSlave otherSlave in Slaves)
                    } // endif
                } // end of for (int childIt = 0; childIt < 3; childIt++)
            } // end of foreach (EcEniSlave slave in Slaves)
        }

        public void ResetEsiData(bool resetModulesCache)
        {
            // The module cache is optionally cleared before the ESI defaults are reloaded.
            if (resetModulesCache)
            {
                AppInstance.ClearModulesCache();
            }

            foreach (EcEniSlave slave in Slaves)
            {
                slave.ReloadEsiDefaults();
            }

            // Only marks the device dirty. The reloaded data takes effect at the next dependency
            // update.
            UpdateDependencies();
        }

        #endregion //Slave Functions

        #region COMPATIBILITY
        public static bool FindCompatibleParentSlave(IEnumerable<EcEniSlave> parentSlaves, EcEniSlave slave, out bool forInsert, out EcEniSlave compatibleSlave, out EcEniSlave.SlavePort.PortName compatiblePort)
        {
            forInsert = false;
            compatibleSlave = null;
            compatiblePort = EcEniSlave.SlavePort.PortName.EPortUndef;
            if (Logger.InternalError.AssertArgument(parentSlaves != null, "FindCompatibleParentSlave: parentSlaves is null!")) { return false; }
            if (Logger.InternalError.AssertArgument(slave != null, "FindCompatibleParentSlave: slave is null!")) { return false; }
            // A free port is tried first. Only if none is found is an occupied compatible port
            // accepted, and forInsert is then set to true.
            if (FindCompatibleParentSlave(parentSlaves, slave, false, out compatibleSlave, out compatiblePort)) return true;
            if (FindCompatibleParentSlave(parentSlaves, slave, true, out compatibleSlave, out compatiblePort))
            {
                forInsert = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Looks for a first compatible parent slave for the selected slave without knowing the port.
        /// </summary>
        /// <param name="parentSlaves"></param>
        /// <param name="slave"></param>
        /// <param name="forInsert"></param>
        /// <param name="compatibleSlave"></param>
        /// <param name="compatiblePort"></param>
        /// <returns></returns>
        public static bool FindCompatibleParentSlave(IEnumerable<EcEniSlave> parentSlaves, EcEniSlave slave, bool forInsert, out EcEniSlave compatibleSlave, out EcEniSlave.SlavePort.PortName compatiblePort)
        {
            compatibleSlave = null;
            compatiblePort = EcEniSlave.SlavePort.PortName.EPortUndef;
            if (Logger.InternalError.AssertArgument(parentSlaves != null, "FindCompatibleParentSlave: parentSlaves is null!")) { return false; }
            if (Logger.InternalError.AssertArgument(slave != null, "FindCompatibleParentSlave: slave is null!")) { return false; }

            foreach (var parentSlave in parentSlaves)
            {
                // With forInsert an occupied port also counts. Otherwise only ports with no
                // connected slave count.
                var port = forInsert ? GetFirstCompatiblePort(parentSlave, slave) : GetFirstCompatibleAndFreePort(parentSlave, slave);
                if (port != null)
                {
                    compatibleSlave = parentSlave;
                    compatiblePort = port.Name;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks for a first compatible slave child slave port for the selected slave.
        /// </summary>
        /// <param name="parentSlave"></param>
        /// <param name="slave"></param>
        /// <returns></returns>
        public static EcEniSlave.SlavePort GetFirstCompatibleAndFreePort(EcEniSlave parentSlave, EcEniSlave slave)
        {
            if (Logger.InternalError.AssertArgument(parentSlave != null, "EcEniDevice.GetFirstCompatibleAndFreePort: parentSlave is null!")) { return null; }
            if (Logger.InternalError.AssertArgument(slave != null, "EcEniDevice.GetFirstCompatibleAndFreePort: slave is null!")) { return null; }
            var ports = GetCompatiblePorts(parentSlave, slave, true).ToArray();
            if (Logger.InternalError.AssertListArgument(ports, "GetFirstCompatiblePort: ports is null!")) { return null; }
            // The first port in the parent's port order wins.
            return ports.Length > 0 ? ports[0] : null;
        }

        public static EcEniSlave.SlavePort GetFirstCompatiblePort(EcEniSlave parentSlave, EcEniSlave slave)
        {
            if (Logger.InternalError.AssertArgument(parentSlave != null, "EcEniDevice.GetFirstCompatiblePort: parentSlave is null!")) { return null; }
            if (Logger.InternalError.AssertArgument(slave != null, "EcEniDevice.GetFirstCompatiblePort: slave is null!")) { return null; }
            var ports = GetCompatiblePorts(parentSlave, slave, false).ToArray();
            if (Logger.InternalError.AssertListArgument(ports, "GetFirstCompatiblePort: ports is null!")) { return null; }
            return ports.Length > 0 ? ports[0] : null;
        }

        /// <summary>
        /// Looks for all compatible slave child slave ports for the selected slave.
        /// </summary>
        /// <param name="parentSlave"></param>
        /// <param name="slave"></param>
        /// <param name="freePortsOnly"></param>
        /// <returns></returns>
        public static IEnumerable<EcEniSlave.SlavePort> GetCompatiblePorts(EcEniSlave parentSlave, EcEniSlave slave, bool freePortsOnly)
        {
            if (Logger.InternalError.AssertArgument(parentSlave != null, "EcEniDevice.GetFirstCompatiblePort: parentSlave is null!")) { return null; }
            if (Logger.InternalError.AssertArgument(slave != null, "EcEniDevice.GetFirstCompatiblePort: slave is null!")) { return null; }
            // The slave's first non-output port is taken as its input. A slave without one is
            // compatible with no port.
            var inputPort = slave.Ports.FirstOrDefault(port => !port.IsOutput);
            if (inputPort == null) return new List<EcEniSlave.SlavePort>();
            // Output ports are compatible when their physical type equals that input type. The
            // result is evaluated lazily when enumerated.
            return parentSlave.Ports
                .Where(port => port.IsOutput && port.Type == inputPort.Type && (!freePortsOnly || port.ConnectedSlave == null));
        }
        #endregion // COMPATIBILITY

        #region TOPOLOGY_CHANGES
        /// <summary>
        /// Creates a new EtherCAT slave with data received from ESI cache.
        /// </summary>
        /// <param name="vendorId">ESI information Vendor ID.</param>
        /// <param name="productCode">ESI information Product Code.</param>
        /// <param name="revisionNo">ESI information Revision Number.</param>
        /// <param name="forTryOnly">Do not check device and no messages (for the slave toolbox)</param>
        /// <returns>A new EtherCAT slave without parent slave and free port.</returns>
        public EcEniSlave CreateSlave(uint vendorId, uint productCode, uint? revisionNo, bool forTryOnly = false)
        {
            return EcEniSlave.CreateSlave(this, vendorId, productCode, revisionNo, forTryOnly);
        }

        /// <summary>
        /// Copies the EtherCAT slave and resets its topology relations (parent slave and free port).
        /// </summary>
        /// <param name="eniSlave">source EtherCAT slave.</param>
        /// <returns>a new copied independent EtherCAT slave without parent slave and free port.</returns>
        public EcEniSlave CopyAndResetSlave(EcEniSlave eniSlave)
        {
            EcEniSlave newEniSlave = CopySlave(eniSlave);
            newEniSlave.ResetCopySlave();
            return newEniSlave;
        }

        /// <summary>
        /// Copies the EtherCAT slave by keeping its relations.
        /// </summary>
        /// <param name="eniSlave">source EtherCAT slave.</param>
        /// <returns>a new copied independent EtherCAT slave (no changes).</returns>
        public EcEniSlave CopySlave(EcEniSlave eniSlave)
        {
            if (Logger.InternalError.Assert(eniSlave != null, "EcEniDevice.CopySlave: eniSlave is null!")) { return null; }

            // Create a sub-slave for this device
            EcEniDevice eniDevice = null;
            // A slave from another device is moved onto this device for the copy, so the copy is
            // bound here. It is then moved back.
            if (!ReferenceEquals(eniSlave.Device, this))
            {
                // The source device's module cache is copied in, so the copy can resolve its
                // modules here.
                AppInstance.CopyModulesCache(eniSlave.Device.AppInstance);
                eniDevice = eniSlave.Device;
                ChangeSlaveDevice(eniSlave, this);
            }
            EcEniSlave newEniSlave = eniSlave.Copy();
            if (eniDevice != null)
            {
                // Moves the source slave and its subtree back to their own device.
                ChangeSlaveDevice(eniSlave, eniDevice);
            }
            return newEniSlave;
        }

        /// <summary>
        /// Appends the EtherCAT slave to this device at the first free compatible port.
        /// </summary>
        /// <param name="slave">EtherCAT slave that should be added to the device.</param>
        /// <param name="skipUpdateDependencies">Do not update dependencies after slave addition</param>
        /// <returns>success.</returns>
        public bool AddSlave(EcEniSlave slave, bool skipUpdateDependencies = false)
        {
            if (Logger.InternalError.Assert(slave != null, "EcEniDevice.AddSlave: slave is null!")) { return false; }
            // The skip flag is ignored here; this overload never marks the device dirty.
            return RootSlave.AppendSlave(slave, EcEniSlave.SlavePort.PortName.EPortUndef, false);
        }

        /// <summary>
        /// Appends a copy of the EtherCAT slave to the parent slave on parent slave port.
        /// </summary>
        /// <param name="parentSlave">parent EtherCAT slave</param>
        /// <param name="parentSlavePort">port of parent slave</param>
        /// <param name="slave">child EtherCAT slave</param>
        /// <param name="skipUpdateDependencies">skip updating device dependencies after adding the slave</param>
        /// <returns>success</returns>
        public bool AddSlave(EcEniSlave parentSlave, EcEniSlave.SlavePort parentSlavePort, EcEniSlave slave, bool skipUpdateDependencies = false)
        {
            if (Logger.InternalError.Assert(parentSlave != null, "EcEniDevice.AddSlave: parentSlave is null!")) { return false; }
            if (Logger.InternalError.Assert(slave != null, "EcEniDevice.AddSlave: slave is null!")) { return false; }

            // Without a port, the first compatible free port of the parent is used; if there is
            // none, nothing is added.
            if (parentSlavePort == null)
            {
                parentSlavePort = GetFirstCompatibleAndFreePort(parentSlave, slave);
                if (parentSlavePort == null) return false;
            }
            parentSlave.AppendSlave(slave, parentSlavePort.Name, false);
            if (!skipUpdateDependencies)
            {
                UpdateDependencies();
            }
            return true;
        }

        /// <summary>
        /// Removes an EtherCAT slave and its child slaves.
        /// </summary>
        /// <remarks>
        /// Sets the process image offset of the passed EtherCAT salve to 0, because after its removal new slaves will be placed at the freed process image memory.
        /// Updates the ENI data of this device which must be done before ENI generation and EtherCAT command transmission.
        /// </remarks>
        /// <param name="slave">removes EtherCAT slave and all child slaves from this device.</param>
        /// <param name="skipUpdateDependencies">skip updating device dependencies after removing the slave</param>
        /// <returns>success.</returns>
        public bool RemoveSlave(EcEniSlave slave, bool skipUpdateDependencies = false)
        {
            if (Logger.InternalError.Assert(slave != null, "EcEniDevice.RemoveSlave: slave is null!")) { return false; }
            return slave.RemoveSlaves(skipUpdateDependencies);
        }

        /// <summary>
        /// Collects all sub-slaves of the parent slave <paramref name="slave"/>.
        /// </summary>
        /// <param name="slave">EtherCAT slave that has sub-devices.</param>
        /// <param name="insert">for insert - lists all sub-slaves of <paramref name="slave"/></param>
        /// <param name="subSlaves2">list of all sub-slaves that were added to <paramref name="slave"/>.</param>
        /// <param name="subSlavePortNames">port name list of the sub-slaves in <paramref name="subSlaves2"/> (assigned to <paramref name="slave"/> port).</param>
        /// <param name="subSlaveParents">parent slaves of the sub-slaves in <paramref name="subSlaves2"/>.</param>
        /// <returns>success - <paramref name="slave"/> is a parent EtherCAT slave with sub-devices.</returns>
        public bool GetSubSlaves(EcEniSlave slave, bool insert, out List<EcEniSlave> subSlaves2, out List<EcEniSlave.SlavePort.PortName> subSlavePortNames, out List<int> subSlaveParents)
        {
            subSlavePortNames = null;
            List<int> subSlavePortNodes;
            // Port indices are tree indices; they are converted to port names below.
            if (!GetSubSlaves2(slave, insert, out subSlaves2, out subSlavePortNodes, out subSlaveParents))
                return false;
            subSlavePortNames = new List<EcEniSlave.SlavePort.PortName>();
            foreach (int portIdx in subSlavePortNodes)
            {
                EcEniSlave.SlavePort.PortName portName = EcEniSlave.SlavePort.FromEcEniPort(EcEniPortInfo.ToOutName(portIdx));
                subSlavePortNames.Add(portName);
            }
            return true;
        }

        /// <summary>
        /// Collects all sub-slaves of the parent slave <paramref name="slave"/>.
        /// </summary>
        /// <param name="slave">EtherCAT slave that has sub-devices.</param>
        /// <param name="insert">for insert - lists all sub-slaves of <paramref name="slave"/></param>
        /// <param name="subSlaves2">list of all sub-slaves that were added to <paramref name="slave"/>.</param>
        /// <param name="subSlavePorts">port name node index list of the sub-slaves in <paramref name="subSlaves2"/> (assigned to <paramref name="slave"/> port).</param>
        /// <returns>success - <paramref name="slave"/> is a parent EtherCAT slave with sub-devices.</returns>
        public bool GetSubSlaves(EcEniSlave slave, bool insert, out List<EcEniSlave> subSlaves2, out List<int> subSlavePorts)
        {
            List<int> subSlaveParents;
            return GetSubSlaves2(slave, insert, out subSlaves2, out subSlavePorts, out subSlaveParents);
        }

        /// <summary>
        /// Collects all sub-slaves of the parent slave <paramref name="slave"/>.
        /// </summary>
        /// <param name="slave">EtherCAT slave that has sub-devices.</param>
        /// <param name="insert">for insert - lists all sub-slaves of <paramref name="slave"/></param>
        /// <param name="subSlaves2">list of all sub-slaves that were added to <paramref name="slave"/>.</param>
        /// <param name="subSlavePorts">port name node index list of the sub-slaves in <paramref name="subSlaves2"/> (assigned to <paramref name="slave"/> port).</param>
        /// <param name="subSlaveParents">parent slaves of the sub-slaves in <paramref name="subSlaves2"/>.</param>
        /// <returns>success - <paramref name="slave"/> is a parent EtherCAT slave with sub-devices.</returns>
        public bool GetSubSlaves2(EcEniSlave slave, bool insert, out List<EcEniSlave> subSlaves2, out List<int> subSlavePorts, out List<int> subSlaveParents)
        {
            subSlaves2 = null;
            subSlavePorts = null;
            subSlaveParents = null;
            if (Logger.InternalError.Assert(slave != null, "EcEniDevice.GetSubSlaves: slave is null!")) { return false; }
            // Slaves without valid ESI information, or without declared sub-devices, have no
            // sub-slaves.
            if (!slave.IsEsiInfoValid) { return false; }
            List<EcInfoSubDevice> subDevices = slave.SlaveConfig.Information.SubDevices;
            if (subDevices == null || subDevices.Count == 0) { return false; }

            List<EcEniSlave> slaves = new List<EcEniSlave>();
            slaves.Add(slave);
            // Index 0 is the parent slave itself. Sub-device PreviousDevice numbers refer to
            // positions in this list.
            List<EcEniSlave> slaves2 = new List<EcEniSlave>() { slave };
            foreach (var subDevice in subDevices)
            {
                // Sub-devices without both product code and revision are skipped. Later entries
                // move forward in the list, so PreviousDevice numbers can point to different
                // slaves.
                if ((subDevice.ProductCode == null) || (subDevice.RevisionNo == null)) { continue; }
                EcEniSlave ecEniSlave = CreateSlave(slave.VendorId, (uint)subDevice.ProductCode, (uint)subDevice.RevisionNo);
                if (!ecEniSlave.IsEsiInfoValid) { continue; }
                slaves2.Add(ecEniSlave);
            }

            subSlaves2 = new List<EcEniSlave>();
            subSlavePorts = new List<int>();
            subSlaveParents = new List<int>();
            for (int slaveIdx = 1; slaveIdx < slaves2.Count; slaveIdx++)
            {
                EcEniSlave subSlave = slaves2[slaveIdx];
                EcEniSlave parentSlave;
                int parentSlavePortIdx;
                var subDevice = subSlave.SlaveConfig.Information.SubDevices.FirstOrDefault();
                // Without placement information, a sub-slave is attached to the entry before it,
                // on that entry's first compatible port.
                if ((subDevice == null) || (subDevice.PreviousDevice == null) || (subDevice.PreviousPortNo == null))
                {
                    parentSlave = slaves2[slaveIdx - 1]; // take the parent slave from the list
                    parentSlavePortIdx = parentSlave.PhysicalTreeNode.GetFirstCompatiblePortIdx(subSlave.Port.InPhysics, !insert);
                }
                else
                {
                    int prevSub = (int)subDevice.PreviousDevice;
                    // A PreviousDevice outside the list skips this sub-slave.
                    if (prevSub >= slaves2.Count) continue;
                    parentSlave = slaves2[prevSub]; // take the parent slave from the list
                    parentSlavePortIdx = EcEniPortUtility.MapPortIdxEsi2Node((int)subDevice.PreviousPortNo);
                    // A negative index means the ESI port number has no tree position; the
                    // sub-slave is skipped.
                    if (parentSlavePortIdx < 0) continue;
                }

                subSlaves2.Add(subSlave);
                subSlavePorts.Add(parentSlavePortIdx);
                subSlaveParents.Add(slaves2.IndexOf(parentSlave));
                // The sub-slaves are attached to new tree nodes here, which changes the tree of
                // the parent slave.
                parentSlave.PhysicalTreeNode.AppendChildNode(subSlave.PhysicalTreeNode, parentSlavePortIdx);
            }

            return true;
        }

        /// <summary>
        /// Appends an EtherCAT slave to its parent EtherCAT slave as a sub-device on the specified port
        /// </summary>
        /// <param name="parentSlave"></param>
        /// <param name="subSlave"></param>
        /// <param name="parentTreePortIdx"></param>
        public void AppendSubSlave(EcEniSlave parentSlave, EcEniSlave subSlave, int parentTreePortIdx)
        {
            if (Logger.InternalError.Assert(parentSlave != null, "EcEniDevice.AppendSubSlave: parentSlave is null!")) { return; }
            if (Logger.InternalError.Assert(subSlave != null, "EcEniDevice.AppendSubSlave: subSlave is null!")) { return; }
            parentSlave.PhysicalTreeNode.AppendChildNode(subSlave.PhysicalTreeNode, parentTreePortIdx);
        }

        public static void ChangeSlaveDevice(EcEniSlave slave, EcEniDevice device)
        {
            // Collecting also moves each visited slave to the new device; the loop below repeats
            // that for the children.
            List<EcEniSlave> oldChildlren = CollectSlavesByPhysicalTreeNode(slave, device);
            foreach (EcEniSlave child in oldChildlren)
            {
                child.Device = device;
                child.SlaveConfig.UpdateConfigDevice(device.ConfigDevice);
            }
        }

        /// <summary>
        /// Collects all EtherCAT slaves in the physical tree from the treeNode (Depth-First search).
        /// </summary>
        /// <param name="slave"></param>
        /// <param name="device"></param>
        /// <returns></returns>
        public static List<EcEniSlave> CollectSlavesByPhysicalTreeNode(EcEniSlave slave, EcEniDevice device)
        {
            List<EcEniSlave> children = new List<EcEniSlave>();
            CollectSlavesByPhysicalTreeNode(slave, device, children);
            return children;
        }

        private static void CollectSlavesByPhysicalTreeNode(EcEniSlave slave, EcEniDevice device, List<EcEniSlave> children)
        {
            if (Logger.InternalError.AssertArgument(slave != null, "CollectSlavesByPhysicalTreeNode: slave is null")) { return; }
            if (Logger.InternalError.AssertArgument(device != null, "CollectSlavesByPhysicalTreeNode: device is null")) { return; }
            // Every visited slave, including the start slave, is moved to the given device.
            slave.Device = device;
            slave.SlaveConfig.UpdateConfigDevice(device.ConfigDevice);

            foreach (var child in slave.PhysicalTreeNode.Children)
            {
                if (child == null) continue;
                // A child already collected stops the walk at this node, so a looped tree cannot
                // recurse without end.
                if (Logger.InternalError.Assert(children.All(c => c != child.Value), "EcEniDevice: CollectSlavesByPhysicalTreeNode() avoid possible endless loop"))
                {
                    break;    
                }
               
                children.Add(child.Value);
                CollectSlavesByPhysicalTreeNode(child.Value, device, children);
            }
        }

        #endregion // TOPOLOGY_CHANGES

        #region TREE_COMPARE

        public class EniDeviceTree
        {
            /// <summary>
            /// Gives each detached hot-connect entry its own running number, starting at 0 per
            /// tree.
            /// </summary>
            private uint _hcGroupId;

            public enum EntryType : int
            {
                EUnknown = 0,
                ESlave = 1,
                EMaster = 2,
                EHcSlave = 3
            };

            public class Entry : IComparable
            {
                public uint Slave { get; set; }
                public uint ParentSlave { get; set; }
                public string ParentPort { get; set; }
                public EntryType Type { get; set; }
                public uint HcGroup { get; set; }

                public override string ToString()
                {
                    if (Type == EntryType.EMaster) return string.Format("{0} -> MASTER", Slave);
                    if (Type == EntryType.EHcSlave) return string.Format("{0} -> HC{1}", Slave, HcGroup);
                    return string.Format("{0} -> {1} ({2}) - {3}", Slave, ParentSlave, ParentPort, Type);
                }

                /// <summary>
                /// Entries sort and compare by their text form, so two entries with equal text
                /// count as equal.
                /// </summary>
                public int CompareTo(object obj)
                {
                    return ToString().CompareTo(obj.ToString());
                }
            }

            public List<Entry> Entries { get; set; }

            public List<Entry> SortedEntries
            {
                get
                {
                    List<Entry> clone = new List<Entry>();
                    clone.AddRange(Entries);
                    clone.Sort();
                    return clone;
                }
            } 

            public EniDeviceTree()
            {
                Entries = new List<Entry>();
            }

            public void Add(EcEniSlave slave)
            {
                // Slaves with no parent are recorded as detached hot-connect entries. Slaves
                // directly under the root are recorded as master entries.
                var type = slave.Parent != null ? (slave.Parent.IsRootSlave ? EntryType.EMaster : EntryType.ESlave) : EntryType.EHcSlave;

                uint parentAddr = 0;
                string portShortName = "Undef";
                if (slave.Parent != null)
                {
                    parentAddr = slave.Parent.Address;
                    var port = slave.Parent.Ports.FirstOrDefault(p => (p.ConnectedSlave == slave));
                    // The port is found through the parent's links, which ConnectSlaves sets.
                    // Without a link the port stays "Undef".
                    if (port != null) portShortName = EcEniSlave.SlavePort.GetPortShortName(port.Name);
                }

                Entries.Add(new Entry
                {
                    Slave = slave.Address,
                    ParentSlave = parentAddr,
                    ParentPort = portShortName,
                    HcGroup = (uint)(type == EntryType.EHcSlave ? _hcGroupId++ : 0),
                    Type = type
                });
            }

            public void Add(uint slave, uint parentSlave, string parentPort, EntryType type)
            {
                Entries.Add(new Entry
                {
                    Slave = slave,
                    ParentSlave = parentSlave,
                    ParentPort = parentPort,
                    HcGroup = (uint)(type == EntryType.EHcSlave ? _hcGroupId++ : 0),
                    Type = type
                });
            }

            public bool Equals(EniDeviceTree deviceTree)
            {
                // Compared after sorting by text, so the order of adding entries does not matter.
                // Hot-connect numbers still depend on the order in which entries were added.
                if (Entries.Count != deviceTree.Entries.Count) return false;
                var ours = SortedEntries;
                var others = deviceTree.SortedEntries;

                for (int i = 0; i < ours.Count; i++)
                {
                    Entry e1 = ours[i];
                    Entry e2 = others[i];
                    if (!e1.ToString().Equals(e2.ToString())) return false;
                }
                
                return true;
            }

            public static EniDeviceTree FromEcDevice(EcEniDevice device)
            {
                EniDeviceTree deviceTree = new EniDeviceTree();
                foreach (EcEniSlave slave in device.Slaves)
                {
                    deviceTree.Add(slave);

                }
                return deviceTree;
            }

            public bool AreAllSlavesConnected(out uint unconnectedSlave)
            {
                unconnectedSlave = 0;

                List<Entry> copy = SortedEntries;
                // Master and hot-connect entries are the starting points; every slave entry must
                // be reachable from one of them.
                List<Entry> rootEntries = copy.Where(e => e.Type != EntryType.ESlave).ToList();
                List<Entry> slaves = copy.Where(e => e.Type == EntryType.ESlave).ToList();
                foreach(Entry slave in slaves) {
                    // Reachability goes by parent address only, so port names are not checked.
                    if (!rootEntries.Any(rootNode =>  FindSlaveRecursively(slaves, rootNode, slave.Slave))) 
                    {
                        unconnectedSlave = slave.Slave;
                        return false;
                    }
                }
                return true;
            }

            private bool FindSlaveRecursively(List<Entry> slaves, Entry slave, uint search)
            {
                // Recursion follows parent addresses. If entries point to each other as parents,
                // this recursion does not end.
                if (slave.Slave == search) return true;
                List<Entry> childs = slaves.Where(e => e.ParentSlave == slave.Slave).ToList();
                foreach(Entry child in childs) {
                    if (FindSlaveRecursively(slaves, child, search)) return true;
                }
                return false;
            }
        }
        #endregion

        public bool RebuildTree(EniDeviceTree deviceTree)
        {
            // All existing tree links are dropped before the tree is rebuilt from the entries.
            RootSlave.ResetPhysicalTreeNode();

            foreach (EcEniSlave slave in Slaves)
            {
                slave.ResetPhysicalTreeNode();
            }

            foreach (EniDeviceTree.Entry entry in deviceTree.Entries)
            {
                EcEniSlave slave = Slaves.FirstOrDefault(s => s.Address == entry.Slave);
                // Any entry naming an unknown slave address aborts with false. The tree is then
                // left partly rebuilt.
                if (slave == null) { return false; }
                if (entry.Type == EniDeviceTree.EntryType.EMaster)
                {
                    // Child position 1 of the root node is used for the slave attached to the
                    // master.
                    RootSlave.PhysicalTreeNode.Children[1] = slave.PhysicalSlaveNode;
                    slave.PhysicalSlaveNode.Parent = RootSlave.PhysicalTreeNode;
                }
                else if (entry.Type == EniDeviceTree.EntryType.ESlave)
                {
                    EcEniSlave parentSlave = Slaves.FirstOrDefault(s => s.Address == entry.ParentSlave);
                    if (parentSlave == null) { return false; }
                    EcEniSlave.SlavePort.PortName portName = EcEniSlave.SlavePort.ParseShortName(entry.ParentPort);
                    // An unknown port name aborts with false; the tree is then left partly
                    // rebuilt.
                    if (portName == EcEniSlave.SlavePort.PortName.EPortUndef) { return false; }
                    parentSlave.PhysicalSlaveNode.Append(slave, EcEniSlave.SlavePort.ToEcEniPort(portName));
                }
                else if (entry.Type == EniDeviceTree.EntryType.EHcSlave)
                {
                    slave.AddAsDetachedHcNode();
                }
            }

            // Only marks the device dirty. Slaves and links follow the new tree at the next
            // dependency update.
            UpdateDependencies();

            return true;
        }

        public bool IsProcessImageLayoutFeatureSet(SettingsProcessImageLayout feature)
        {
            // True when any bit of the given flag is set in the current layout.
            return (SettingsData.ProcessImageLayout & feature) != 0;
        }

        public bool IsCyclicFrameLayoutFeatureSet(SettingsCyclicFrameLayoutMode feature)
        {
            return (SettingsData.CyclicFrameLayout & feature) != 0;
        }

        /// <summary>
        /// <c>EtherCatFirstMasterSlaveValidation</c>
        /// <c>EtherCatSlaveConnectionValidation</c>
        /// Based on http://wiki.beckhoff.com/english.php?title=KC1110_CoE_entry_0xF080_%28SlaveInit%29
        /// </summary>
        public bool VerifyValidTopology(out EcEniSlave firstSlave, out string rule)
        {
            firstSlave = null;
            rule = null;
            // Rule 1: If the slave is used in a group – the FTS is the topological master of the group
            var hcSlaves = Slaves.Where(s => s.IsMemberOfHcGroup()).ToList();
            foreach (EcEniSlave hcSlave in hcSlaves)
            {
                // Rule 1a: HC groups cannot be connected to master anymore
                EcEniSlave parent = hcSlave.Parent;
                // A hot-connect slave without a parent is detached, which is allowed.
                if (parent == null) continue;
                if (parent.IsRootSlave)
                {
                    firstSlave = hcSlave;
                    rule = "fixed HC group on master, please detach HC group";
                    return false;
                }
            }

            // Rule 2,3
            // Hot Connected Slaves are FTSs (first top level slaves) now - configuration of child slaves on master is not
            // possible
            var hotConnectedSlaves = Slaves.Where(s => s.IsMemberOfHcGroup()).ToList();
            // Non-hot-connect slaves must not hang directly below a hot-connect group slave.
            var notHotconnectedSlaves = Slaves.Where(s => !hotConnectedSlaves.Any(hc => hc == s)).ToList();
            foreach (var notHotConnectedSlave in notHotconnectedSlaves)
            {
                var parentSlave = notHotConnectedSlave.Parent;
                if (parentSlave == null) continue;
                if (hotConnectedSlaves.Any(hc => hc == parentSlave))
                {
                    // Rule 2: If the slave is connected downstream of a FTS – the FTS is the topological master and only a
                    // direct slave of it.
                    firstSlave = notHotConnectedSlave;
                    rule = "slave connected to HC group";
                    return false;
                }
            }

            // Rule 3: If the fastly slave have a ptype that do not fit topologically then they cannot talk to each other anymore
            foreach (EcEniSlave eniSlave in Slaves)
            {
                foreach (EcEniSlave.SlavePort slavePort in eniSlave.Ports)
                {
                    // Only outgoing ports are checked; each link is checked from its parent side.
                    if (slavePort.Name == EcEniSlave.SlavePort.PortName.EPortA)
                    {
                        // Ignore incoming port
                        continue;
                    }
                    var connectedSlave = slavePort.ConnectedSlave;
                    if (connectedSlave == null) continue;
                    var connectedSlavePortA = connectedSlave.Ports.FirstOrDefault(p => p.Name == EcEniSlave.SlavePort.PortName.EPortA);
                    if (connectedSlavePortA == null) continue;
                    // The connected slave's port A must have the same physical type as the parent
                    // port it hangs on.
                    if (connectedSlavePortA.Type != slavePort.Type)
                    {
                        firstSlave = connectedSlave;
                        rule = "slave connected with different port type";
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Logic device to store group settings.
        /// </summary>
        public class GroupMember
        {
            internal EcConfigSlaveGroupSettings EcGroup { get; set; }

            public EcEniSlave HeadSlave { get; set; }
            public List<EcEniSlave> Slaves { get; set; }
            public uint GroupMemberCnt { get; set; }
            public bool PinGroup { get; set; }
            public bool UseSeparateInOutOffset { get; set; }
            public uint PdiOffset { get; set; }
            public uint? PdiInOffset { get; set; }
            public uint? PdiOutOffset { get; set; }
            /// <summary>
            /// A null value means the group is not a hot-connect group.
            /// </summary>
            public ushort? HcIdentificationValue { get; set; }
            /// <summary>
            /// 0 means no sync unit yet; GroupAdd2 then generates one.
            /// </summary>
            public ushort MsuId { get; set; }
            public ushort TaskId { get; set; }
            public string Name { get; set; }

            public GroupMember()
            {
                Slaves = new List<EcEniSlave>();
            }
        }

        /// <summary>
        /// Logic device for device setting.
        /// </summary>
        public class Settings
        {
            public uint CycleTimeUs { get; set; }
            public uint InitCmdsRetries { get; set; }
            public string LocalEniFile { get; set; }
            public EcEniSlave ReferenceClock { get; set; }
            public SettingsDcMode DcMode { get; set; }
            public bool ContinuousRunTimeMeasuring { get; set; }
            public bool SyncWindowMonitoring { get; set; }
            public bool SystemTime64Bit { get; set; }
            public bool DcSupported { get; set; }
            public uint ExternalSyncSlaveAddress { get; set; }
            public bool ByteAlignProcessImage { get; set; }
            public SettingsProcessImageLayout ProcessImageLayout { get; set; }
            public bool WordAlignEthercatDatagrams { get; set; }
            public SettingsCyclicFrameLayoutMode CyclicFrameLayout { get; set; }
            public bool EtherTypeUdp { get; set; }
            public bool RemoveDcNopCommand { get; set; }
            public List<MasterProperty> MasterProperties { get; private set; }

            public class MasterProperty
            {
                public string Name;
                public string Value;
            }

            public class CyclicTask
            {
                public string Comment { get; set; }
                public uint? CycleTime { get; set; }
                public string TaskId { get; set; }
                public uint InputPdoSize { get; set; }
                public uint OutputPdoSize { get; set; }
                public uint EthernetSize { get; set; }
            }

            public List<CyclicTask> CyclicTasks { get; private set; }

            public byte[] SourceMacAddress { get; set; }

            public Settings()
            {
                MasterProperties = new List<MasterProperty>();
                CyclicTasks = new List<CyclicTask>();
            }
        }

        public enum SettingsDcMode : int
        {
            EDcModeMasterShift = 0,     // Master shift, use distributed clock mechanism
            EDcModeBusShift = 1,        // Bus shift, use distributed clock mechanism
            EDcModeExternalSync = 2     // SYNC(0|1) Out of selected slave provides mSync signal
        }

        // ENI settings flags values. This enum marked with [Flags] attribute. ( 0 <= eni_value <= 255 ) 
        [System.Flags]
        public enum SettingsProcessImageLayout : int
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
        public enum SettingsCyclicFrameLayoutMode : int
        {
            EDefaultLayout = 0,
            ESingleLogicalCommandPerFrame = (1 << 0)
        }

        /// <summary>
        /// Device selection flags (EC_ENI_DEVSEL_FLAG_UPDATE_DEPENDENCIES which is default)<br />
        /// Performing this operation can take a long time. Thus its better to update the dependencies
        /// once using a individual call of EcEniFile.VerifyUpdateDependencies()
        /// instead of doing all those operations multiple times in a single function e.g. CEcEni::addSlave()
        /// Updates the dependencies in any case 
        /// </summary>
        [System.Flags]
        public enum EUpdateDependencyMode : int
        {
            /// <summary>
            /// No verifications, EC_ENI_DEVSEL_FLAG_UPDATE_DEPENDENCIES
            /// </summary>
            EDefault = 0,
            /// <summary>
            /// UpdateDependencies update dependencies but don’t do all those failure checks for some reason
            /// </summary>
            ENoVerifications = (1 << 0),
            /// <summary>
            /// UpdateDependencies update dependencies and build ENI but not the ProcessImage Layout
            /// </summary>
            ENoProcessImage = (1 << 1),
        }
    }
}
