/*
 * Holds the flattened per-slave engine settings and writes them to, or reads them from, a
 * "Settings" element of the ENI file. The PDO, CoE init command and profile accessors do not store
 * data of their own. Each one picks a source from HasMdpFeature: the modular device config, the DC
 * dependency, or the slave information. Station addresses come from a static counter that every
 * constructed instance advances. EcConfigSlotData is per-slot data shared between modules.
 * EcConfigSlotDataOrg keeps cloned copies of that data so it can be restored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EcEniEngine;

namespace EcEniEngine
{
    /// <summary>
    /// Represents a flattened out set of settings for one EC slave
    /// </summary>
    internal class EcConfigSlaveSettings
    {
        /// <summary>
        /// Only ENoSafetyDevice, ESafetyMaster and ESafetySlave have their own element text. The
        /// two imported values are written as "NoSafetyDevice", so after a round trip through the
        /// file they come back as ENoSafetyDevice.
        /// </summary>
        public enum ESafetyDeviceType
        {
            ENoSafetyDevice = 0,
            ESafetyMaster,
            ESafetySlave,
            EImportedSafetyDevice,
            EImportedNonSafetyDevice
        }

        /// <summary>
        /// Flags for individual MDP features supported
        /// </summary>
        [Flags]
        public enum MdpFeatureFlag : uint
        {
            /// <summary>
            /// MDP support disabled
            /// </summary>
            EMdpDisabled = 0x0,
            /// <summary>
            /// Use MDP Pdos
            /// </summary>
            EMdpPdos = 0x1,
            /// <summary>
            /// Use MDP CoEInitCommands
            /// </summary>
            EMdpCoeInitCmds = 0x2,
            /// <summary>
            /// Use ObjectDictionary from XDD file
            /// </summary>
            EMdpObjectDictionary = 0x4
        }

        public EcConfigSlave Slave { get; set; }
        /// <summary>
        /// Set from the static counter in the constructor, then replaced by the StationAddress
        /// element when settings are read from a file.
        /// </summary>
        public uint PhysAddr { get; set; }
        public uint UniqueId { get; set; }
        /// <summary>
        /// Decides whether PreviousPort is serialized at all. PreviousPort itself is never null
        /// after construction, because the constructor creates an empty connection.
        /// </summary>
        public bool HasPreviousPort { get; set; }
        public EcConfigPortConnection PreviousPort { get; protected set; }
        public bool UseLrw { get; set; }
        /// <summary>
        /// Receives this instance as its owner in the constructor. It is written only when its
        /// GroupMemberCnt is not zero.
        /// </summary>
        public EcConfigSlaveGroupSettings GroupSettings { get; protected set; }

        /// <summary>
        /// Indirect access to vendor ID. Typically required for the master to perform a plausibility check.
        /// </summary>
        public bool CheckVendorId { get; set; }
        /// <summary>
        /// Written and read under the element name MailboxAccessTimeout.
        /// </summary>
        public uint MailboxAccessTimout { get; set; }
        /// <summary>
        /// Only two states reach the file: MboxState is written as "MailboxState", and any other
        /// value is written as "Polling".
        /// </summary>
        public EcMboxStateModeType MailboxStateMode { get; set; }
        /// <summary>
        /// Defaults to false on construction, but DeserializeXml sets it to true when the element
        /// is absent.
        /// </summary>
        public bool MboxStateSupported { get; set; }
        /// <summary>
        /// The constructor sets this to 10.
        /// </summary>
        public uint MailboxPollPeriod { get; set; }
        /// <summary>
        /// Neither of these nullable sizes is written or read by SerializeXml or DeserializeXml.
        /// </summary>
        public uint? MailBoxInputSize { get; set; }
        public uint? MailBoxOutputSize { get; set; }
        public EcConfigSlotModulePairList SlotModulePairs { get; protected set; }

        /// <summary>
        /// Container for slave RxPDOs
        /// </summary>
        public List<EcInfoPdo> OutputPdos
        {
            // Precedence: when the PDO feature is on, the modular device config is used, and if
            // that config is null the result is null with no fallback. Next, a DC-capable slave
            // uses the DC output PDOs if there is at least one. Otherwise the ESI list is used.
            // Example: DcSupported is true but Dc.OutputPdos is empty, so Information.OutputPdos
            // is returned.
            get
            {
                if (Slave.Information == null)
                    return null;
                
                if (HasMdpFeature(MdpFeatureFlag.EMdpPdos))
                    return Slave.Dependency.ModularDeviceConfig != null ? Slave.Dependency.ModularDeviceConfig.OutputPdOs : null;
                if (Slave.Information.DcSupported && Slave.Dependency.Dc.OutputPdos.Count > 0)
                    return Slave.Dependency.Dc.OutputPdos;
                return Slave.Information.OutputPdos;
            }
        }

        /// <summary>
        /// Container for slave TxPDOs
        /// </summary>
        public List<EcInfoPdo> InputPdos
        {
            // Mirrors OutputPdos, with the same order of sources, for the input PDOs.
            get
            {
                if (Slave.Information == null)
                    return null;

                if (HasMdpFeature(MdpFeatureFlag.EMdpPdos))
                    return Slave.Dependency.ModularDeviceConfig != null ? Slave.Dependency.ModularDeviceConfig.InputPdOs : null;
                if (Slave.Information.DcSupported && Slave.Dependency.Dc.InputPdos.Count > 0)
                    return Slave.Dependency.Dc.InputPdos;
                return Slave.Information.InputPdos;
            }
        }

        /// <summary>
        /// Starts as an empty list and is not part of the Settings element.
        /// </summary>
        public List<EcEniSlavePatch.Entry> Patches { get; private set; }

        /// <summary>
        /// (Read/Write) access to initial CoE settings
        /// </summary>
        public List<EcInfoCoEInitCommand> CoEInitCommands
        {
            // Requires a CoE section in the slave information even when the MDP branch would
            // supply the commands. A slave without CoE information therefore yields null whatever
            // its MDP support.
            get
            {
                if (Slave.Information == null || Slave.Information.Mailbox == null || Slave.Information.Mailbox.CoE == null)
                    return null;

                if (HasMdpFeature(MdpFeatureFlag.EMdpCoeInitCmds))
                    return Slave.Dependency.ModularDeviceConfig != null ? Slave.Dependency.ModularDeviceConfig.CoEInitCommands : null;
                return Slave.Information.Mailbox.CoE.CoEInitCommands;
            }
        }

        /// <summary>
        /// (Read/Write) access to the initial SoE settings
        /// </summary>
        public List<EcInfoSoEInitCommand> SoEInitCommands
        {
            // Has no MDP branch: SoE commands always come from the slave information, or null when
            // any link in the chain is missing.
            get
            {
                return Slave.Information == null || Slave.Information.Mailbox == null || Slave.Information.Mailbox.SoE == null ? null : Slave.Information.Mailbox.SoE.SoEInitCommands;
            }
        }

        /// <summary>
        /// (Read-only) access to current CoE/SoE profile
        /// </summary>
        internal EcInfoProfile Profile
        {
            // Follows the object-dictionary MDP feature rather than the PDO feature. A slave can
            // therefore take its PDOs from the modular config and its profile from FirstProfile,
            // or the other way round.
            get
            {
                if (Slave.Information == null)
                    return null;

                if (HasMdpFeature(MdpFeatureFlag.EMdpObjectDictionary))
                    return Slave.Dependency.ModularDeviceConfig != null ? Slave.Dependency.ModularDeviceConfig.Profile : null;
                return Slave.Information.FirstProfile;
            }
        }

        /// <summary>
        /// Custom assigned name (if the slave allows this), or null for the slave configuration's name
        /// </summary>
        public string CustomName { get; set; }
        /// <summary>
        /// Filled by DeserializeXml and written under a CopyLinks wrapper only when it is not
        /// empty.
        /// </summary>
        public List<EcConfigSlaveToSlaveCopyLink> SlaveToSlaveCopyLinks { get; private set; }
        public List<EcConfigVariableAlias> AliasList { get; set; }
        public ESafetyDeviceType SafetyDeviceType { get; set; }
        /// <summary>
        /// True for every type other than ENoSafetyDevice, ESafetyMaster and ESafetySlave included.
        /// When true, HasMdpFeature reports only EMdpPdos as enabled.
        /// </summary>
        public bool IsImportedSafetySlave { get { return SafetyDeviceType != ESafetyDeviceType.ENoSafetyDevice; } }

        /// <summary>
        /// Last station address that has been assigned to a slave.
        /// </summary>
        private static uint _lastStationAddress;

        /// <summary>
        /// MDP features disabled ?
        /// </summary>
        public bool IsMdpFeatureDisabled()
        {
            // True only for a non-safety slave whose MdpSupportType is ENone. This goes through
            // the equality branch of HasMdpFeature, because EMdpDisabled is zero.
            return HasMdpFeature(MdpFeatureFlag.EMdpDisabled);
        }

        /// <summary>
        /// Determine if the the specified ETG.2000 MDP feature is enabled
        /// </summary>
        public bool HasMdpFeature(MdpFeatureFlag flags)
        {
            // Works out the effective feature set first. A safety device gets only EMdpPdos, a
            // slave with MdpSupportType ENone gets no features, and any other slave gets all bits.
            // Slave.Information is dereferenced on the non-safety path, which is why the accessors
            // check it for null before calling.
            MdpFeatureFlag effectiveFlags;
            if (IsImportedSafetySlave)
                effectiveFlags = MdpFeatureFlag.EMdpPdos;
            else //MdpSupportType may be unitialized while we are loading an XML
                effectiveFlags = Slave.Information.MdpSupportType == EcInfoSlave.EMdpSupportType.ENone ? MdpFeatureFlag.EMdpDisabled : (MdpFeatureFlag)0xffffffff;
                
            // Asking for zero needs equality, since (x & 0) is always 0. Other requests succeed if
            // any requested bit is set. Example: on a safety device, EMdpPdos|EMdpCoeInitCmds
            // gives 0x1 & 0x3 = 1 and so true, while EMdpCoeInitCmds alone gives 0x1 & 0x2 = 0 and
            // so false.
            return flags ==MdpFeatureFlag.EMdpDisabled ? effectiveFlags == MdpFeatureFlag.EMdpDisabled : (effectiveFlags & flags)!=0;
        }

        /// <summary>
        /// constructor for basic settings
        /// </summary>
        public EcConfigSlaveSettings(EcConfigSlave slave)
        {
            // Slave is assigned before SlotModulePairs and GroupSettings are created, because both
            // receive the slave or this instance.
            Slave = slave;
            // Pre-increment on a counter shared by all instances: the first instance gets 1 and
            // the second gets 2. Reading a StationAddress from a file overwrites PhysAddr but
            // leaves the counter where it is.
            PhysAddr = ++_lastStationAddress;
            CheckVendorId = true;
            MailboxPollPeriod = 10;
            UseLrw = true;
            // With this default, SerializeXml writes a CustomName element unless the caller sets
            // the name to null.
            CustomName = "Slave";
            SlaveToSlaveCopyLinks = new List<EcConfigSlaveToSlaveCopyLink>();
            AliasList = new List<EcConfigVariableAlias>();
            SlotModulePairs = new EcConfigSlotModulePairList(slave);
            PreviousPort = new EcConfigPortConnection();
            GroupSettings = new EcConfigSlaveGroupSettings(this);
            Patches = new List<EcEniSlavePatch.Entry>();
        }

        /// <summary>
        /// Serialize instance data to the ENI file
        /// </summary>
        public void SerializeXml(System.Xml.XmlWriter writer)
        {
            // Elements are written in a fixed order. PreviousPort, SlaveGroup, CustomName and
            // CopyLinks are left out when their condition is false.
            writer.WriteStartElement("Settings");

            writer.WriteElementString("StationAddress", PhysAddr.ToString());
            writer.WriteElementString("UniqueId", UniqueId.ToString());
            if (HasPreviousPort)
            {
                PreviousPort.SerializeXml(writer);
            }
            writer.WriteElementString("UseLRW", UseLrw ? "true" : "false");
            if (GroupSettings.GroupMemberCnt != 0)
            {
                GroupSettings.SerializeXml(writer);
            }
            writer.WriteElementString("CheckVendorId", CheckVendorId ? "true" : "false");
            writer.WriteElementString("MailboxAccessTimeout", MailboxAccessTimout.ToString());
            writer.WriteElementString("MailboxStateMode", MailboxStateMode == EcMboxStateModeType.EcMboxStateModeTypeMboxState ? "MailboxState" : "Polling");
            writer.WriteElementString("MboxStateSupported", MboxStateSupported ? "true" : "false");
            writer.WriteElementString("MailboxPollPeriod", MailboxPollPeriod.ToString());
            if (CustomName!=null)
            {
                writer.WriteStartElement("CustomName");
                // Written as CDATA, so the name text is stored as given inside the element.
                writer.WriteCData(CustomName);
                writer.WriteEndElement();
            }
            SlotModulePairs.SerializeToXml(writer);
            // Any type other than ESafetyMaster or ESafetySlave, the imported ones included, keeps
            // the "NoSafetyDevice" text.
            string infoNode = "NoSafetyDevice";
            if (SafetyDeviceType == ESafetyDeviceType.ESafetyMaster) infoNode = "SafetyMaster";
            else if (SafetyDeviceType == ESafetyDeviceType.ESafetySlave) infoNode = "SafetySlave";
            writer.WriteElementString("SafetyDeviceType", infoNode);  

            // The wrapper is opened and closed only when there is at least one link.
            // DeserializeXml reads the matching "CopyLinks/CopyLink" path.
            if(SlaveToSlaveCopyLinks.Count > 0)
                writer.WriteStartElement("CopyLinks");
            foreach (var copyLink in SlaveToSlaveCopyLinks)
            {
                copyLink.SerializeXml(writer);
            }
            if (SlaveToSlaveCopyLinks.Count > 0)
                writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Deserialize instance data from the ENI file
        /// </summary>
        public void DeserializeXml(EcSerializationInfo serInfo, System.Xml.XPath.XPathNavigator settingsNode)
        {
            // Each required element that is missing is reported through ReportEsiError, and this
            // method leaves that property unchanged and moves on to the next element.
            System.Xml.XPath.XPathNavigator node = settingsNode.SelectSingleNode("StationAddress");
            if (node == null)
            {
                EcXmlUtility.ReportEsiError(serInfo, settingsNode, "Expected tag Device/Slave/Engine/Settings/StationAddress");
            }
            else
            {
                PhysAddr = EcXmlUtility.ParseUint(serInfo, node);
            }

            node = settingsNode.SelectSingleNode("UniqueId");

            //optional
            if (node != null)
            {
                UniqueId = EcXmlUtility.ParseUint(serInfo, node);
            }

            // Cleared first so that a reused instance does not keep a port flag from earlier data.
            HasPreviousPort = false;

            node = settingsNode.SelectSingleNode("PreviousPort");
            if (node != null)
            {
                PreviousPort.DeserializeXml(serInfo, node);
                HasPreviousPort = true;
            }

            node = settingsNode.SelectSingleNode("UseLRW");

            if (node == null)
            {
                EcXmlUtility.ReportEsiError(serInfo, settingsNode, "Expected tag Device/Slave/Engine/Settings/UseLRW");
            }
            else
            {
                UseLrw = EcXmlUtility.ParseBoolean(serInfo, node.Value);
            }

            node = settingsNode.SelectSingleNode("SlaveGroup");

            //optional
            if (node != null)
            {
                GroupSettings.DeserializeXml(serInfo, node);
            }

            node = settingsNode.SelectSingleNode("CheckVendorId");

            if (node == null)
            {
                EcXmlUtility.ReportEsiError(serInfo, settingsNode, "Expected tag Device/Slave/Engine/Settings/CheckVendorId");
            }
            else
            {
                CheckVendorId = EcXmlUtility.ParseBoolean(serInfo, node.Value);
            }

            node = settingsNode.SelectSingleNode("MailboxAccessTimeout");

            if (node == null)
            {
                EcXmlUtility.ReportEsiError(serInfo, settingsNode, "Expected tag Device/Slave/Engine/Settings/MailboxAccessTimeout");
            }
            else
            {
                MailboxAccessTimout = EcXmlUtility.ParseUint(serInfo, node);
            }

            node = settingsNode.SelectSingleNode("MailboxStateMode");

            if (node == null)
            {
                EcXmlUtility.ReportEsiError(serInfo, settingsNode, "Expected tag Device/Slave/Engine/Settings/MailboxStateMode");
            }
            else
            {
                // Any text other than "MailboxState" is read as polling.
                MailboxStateMode = node.Value.Equals("MailboxState") ? EcMboxStateModeType.EcMboxStateModeTypeMboxState : EcMboxStateModeType.EcMboxStateModeTypePolling;
            }

            node = settingsNode.SelectSingleNode("MboxStateSupported");

            //optional
            if (node != null)
            {
                MboxStateSupported = EcXmlUtility.ParseBoolean(serInfo, node.Value);
            }
            else
            {
                // An absent element is taken as support, unlike the false default that the
                // constructor leaves.
                MboxStateSupported = true;
            }

            node = settingsNode.SelectSingleNode("MailboxPollPeriod");

            if (node == null)
            {
                EcXmlUtility.ReportEsiError(serInfo, settingsNode, "Expected tag Device/Slave/Engine/Settings/MailboxPollPeriod");
            }
            else
            {
                MailboxPollPeriod = EcXmlUtility.ParseUint(serInfo, node);
            }

            node = settingsNode.SelectSingleNode("CustomName");

            // Optional
            if (node != null)
            {
                // When the element is absent, the name keeps its current value, which is "Slave"
                // on a freshly constructed instance.
                CustomName = node.Value;
            }

            node = settingsNode.SelectSingleNode("AssignedModules");
            if (node != null)
            {
                // Only the Module children of AssignedModules are passed to the slot/module list.
                System.Xml.XPath.XPathNodeIterator it = node.Select("Module");
                SlotModulePairs.DeserializeXml(serInfo, it);
            }

            // Reset before reading. Unrecognised text keeps ENoSafetyDevice, and the imported
            // values are never produced from the file.
            SafetyDeviceType = ESafetyDeviceType.ENoSafetyDevice;
            node = settingsNode.SelectSingleNode("SafetyDeviceType");
            if (node != null)
            {
                if (node.Value.Equals("SafetyMaster"))
                    SafetyDeviceType = ESafetyDeviceType.ESafetyMaster;
                else if (node.Value.Equals("SafetySlave"))
                    SafetyDeviceType = ESafetyDeviceType.ESafetySlave; 
            }

            // Each CopyLink element becomes a new link bound to this slave and is appended to the
            // existing list, which is not cleared here.
            System.Xml.XPath.XPathNodeIterator cit = settingsNode.Select("CopyLinks/CopyLink");
            while (cit.MoveNext())
            {
                var copyLink = new EcConfigSlaveToSlaveCopyLink(Slave);
                copyLink.DeserializeXml(serInfo, cit.Current);
                SlaveToSlaveCopyLinks.Add(copyLink);
            }
        }

        /// <summary>
        /// Remove all CoE initialization commands that are not "fixed"
        /// </summary>
        public uint RemoveNonFixedInitCmds()
        {
            // The non-fixed commands are collected with FindAll before removing them, because
            // removing from the list while enumerating it would throw. The count adds the removals
            // from the ESI list to those the modular device config reports, if that config exists.
            uint cnt = 0;
            List<EcInfoCoEInitCommand> coeCmds = Slave.Information.Mailbox.CoE.CoEInitCommands;

            if (coeCmds !=null)
            {
                var nonFixedInitCommands = coeCmds.FindAll(p => !p.Fixed);
                foreach (var cmd in nonFixedInitCommands)
                {
                    if (coeCmds.Remove(cmd))
                    {
                        ++cnt;
                    }
                }
            }
            if (Slave.Dependency.ModularDeviceConfig != null)
            {
                cnt += Slave.Dependency.ModularDeviceConfig.RemoveNonFixedInitCmds();
            }
            return cnt;
        }

        /// <summary>
        /// Remove the specified CoE init command
        /// </summary>
        public bool RemoveCoEInitCommand(EcInfoCoEInitCommand cmd)
        {
            // An MdpSlotNo of uint.MaxValue marks a command that lives in the slave information.
            // Any other value is delegated to the modular device config, and the result is false
            // when that config is null.
            if (cmd.MdpSlotNo == uint.MaxValue)
            {
                return Slave.Information.Mailbox.CoE.CoEInitCommands.Remove(cmd);
            }
            return Slave.Dependency.ModularDeviceConfig != null && Slave.Dependency.ModularDeviceConfig.RemoveCoEInitCommand(cmd);
        }

        /// <summary>
        /// Remove the specified SoE init command
        /// </summary>
        public bool RemoveSoEInitCommand(EcInfoSoEInitCommand cmd)
        {
            // Removes from the slave information's SoE list. The result is false if the command is
            // not in that list.
            return Slave.Information.Mailbox.SoE.SoEInitCommands.Remove(cmd);
        }
    }

    /// <summary>
    /// Per-slave config storage when running in MDP mode (ETG.2000). Instances are shared
    /// by various modules in the slot configuration of an EC device.
    /// </summary>
    internal class EcConfigSlotData
    {
        public uint ReferenceCounter;
        public List<EcInfoPdo> OutputPdos { get; set; }
        public List<EcInfoPdo> InputPdos { get; set; }
        public List<EcInfoCoEInitCommand> CoEInitCommands { get; set; }
        public EcInfoProfile Profile { get; set; }
        public EcConfigSlotDataOrg OrgData { get; set; }
    }
    /// <summary>
    /// original module config values gathered from XDD file are stored here
    /// to enable restoring this config
    /// </summary>
    internal class EcConfigSlotDataOrg
    {
        /// <summary>
        /// Clones every PDO and CoE init command and deep-copies the profile, so later edits to the
        /// live slot data leave the snapshot unchanged. The three lists must be non-null, because
        /// Select on null throws, while a null Profile stays null.
        /// </summary>
        public static EcConfigSlotDataOrg Create(EcConfigSlotData data)
        {
            return new EcConfigSlotDataOrg
            {
                InputPdos = data.InputPdos.Select(p => p.Clone()).ToList(),
                OutputPdos = data.OutputPdos.Select(p => p.Clone()).ToList(),
                CoEInitCommands = data.CoEInitCommands.Select(p => p.Clone()).ToList(),
                Profile = data.Profile != null ? data.Profile.DepthCopy() : null
            };
        }
        /// <summary>
        /// Mirrors EcConfigSlotData without the reference counter and the OrgData link, so a
        /// snapshot cannot refer to another snapshot.
        /// </summary>
        public List<EcInfoPdo> OutputPdos { get; set; }
        public List<EcInfoPdo> InputPdos { get; set; }
        public List<EcInfoCoEInitCommand> CoEInitCommands { get; set; }
        public EcInfoProfile Profile { get; set; }
    }
}
