using System.Linq;
using System.Xml;
using System.Xml.XPath;
using EcResources.Logger;

namespace EcEniEngine
{
    /// <summary>
    /// The configuration of one slave of an EcConfigDevice: its ESI identity (Id), the ESI
    /// information (Information), the user's settings (Settings) and what the ENI gets from them
    /// (Dependency).
    /// </summary>
    public class EcConfigSlave
    {
        public EcConfigSlave(EcConfigDevice device = null)
        {
            ConfigurationDevice = device;
            Information = new EcInfoSlave();
            AttachInformation();
            Settings = new EcConfigSlaveSettings(this);
            Dependency = new EcDependencySlave(this);
        }

        internal EcConfigSlaveId Id { get; private set; } = new EcConfigSlaveId();
        internal EcInfoSlave Information { get; private set; }
        internal EcConfigSlaveSettings Settings { get; private set; }
        internal EcDependencySlave Dependency { get; private set; }
        public EcConfigDevice ConfigurationDevice { get; private set; }

        /// <summary>
        /// Reads the ESI information of the device Id.DeviceData holds. A new slave (reload false)
        /// also takes its settings' defaults from it; a reload keeps the settings.
        /// </summary>
        public void LoadEsiDefaults(string languageTag, bool reload)
        {
            if (InternalError.Assert(Id.DeviceData != null, "EcConfigSlave.LoadEsiDefaults: no device data")) return;

            var serInfo = NewSerializationInfo(languageTag);
            var info = new EcInfoSlave();
            info.DeserializeXml(serInfo, Id.DeviceData);
            Information = info;
            AttachInformation();

            if (reload) return;
            if (!string.IsNullOrEmpty(info.Name)) Settings.CustomName = info.Name;
            // Each slot (numbered from 1 as in EcEniMdpSlotList) starts with its ESI default module.
            uint slotNr = 1;
            foreach (var slot in info.Slots ?? new EcInfoSlotList())
            {
                var module = info.Modules?.FirstOrDefault(m => m.ModuleIdent == slot.DefaultModuleIdent);
                for (uint i = 0; i < (slot.MaxInstances == 0 ? 1 : slot.MaxInstances); i++, slotNr++)
                {
                    if (module != null) Settings.SlotModulePairs.Add(new EcConfigSlotModulePair { UsedSlotNumber = slotNr, Module = module });
                }
            }
            if (info.Mailbox != null)
            {
                Settings.MboxStateSupported = info.Mailbox.MboxStateSupported;
                Settings.MailboxStateMode = info.Mailbox.MboxStateSupported ? EcMboxStateModeType.EMboxState : EcMboxStateModeType.EPolling;
            }
        }

        /// <summary>Recomputes what this slave alone contributes to the ENI (all but its place in the process image).</summary>
        public void UpdateDependency()
        {
            Dependency.UpdateNoPdi();
        }

        /// <summary>Moves the slave to another device.</summary>
        public void UpdateConfigDevice(EcConfigDevice device)
        {
            ConfigurationDevice = device;
        }

        /// <summary>
        /// Writes Id, the ESI information (Device) and Settings; LoadConfiguration reads them back.
        /// </summary>
        public void SaveConfiguration(XmlWriter writer)
        {
            if (InternalError.AssertArgument(writer != null, "EcConfigSlave.SaveConfiguration: writer is null!")) return;
            Id.SerializeXml(writer);
            Information.SerializeToXml(writer);
            Settings.SerializeXml(writer);
        }

        /// <summary>
        /// A slave of serInfo.DeviceConfiguration from the node SaveConfiguration wrote; null when
        /// it holds no ESI information.
        /// </summary>
        internal static EcConfigSlave LoadConfiguration(EcSerializationInfo serInfo, XPathNavigator engineNode)
        {
            if (InternalError.AssertArgument(serInfo != null && engineNode != null, "EcConfigSlave.LoadConfiguration: serInfo or engineNode is null!")) return null;
            var deviceNode = engineNode.SelectSingleNode("Device");
            if (deviceNode == null) return null;

            var slave = new EcConfigSlave(serInfo.DeviceConfiguration);
            serInfo.SlaveConfiguration = slave;

            var idNode = engineNode.SelectSingleNode("Id");
            if (idNode != null) slave.Id.DeserializeXml(serInfo, idNode);
            slave.Information.DeserializeXml(serInfo, deviceNode);
            slave.AttachInformation();
            var settingsNode = engineNode.SelectSingleNode("Settings");
            if (settingsNode != null) slave.Settings.DeserializeXml(serInfo, settingsNode);
            return slave;
        }

        private EcSerializationInfo NewSerializationInfo(string languageTag)
        {
            return new EcSerializationInfo
            {
                FileType = EcSerializationInfo.EFileType.ECustom,
                LanguageTag = languageTag,
                CurrentXmlSource = Id.EsiFileName,
                DeviceConfiguration = ConfigurationDevice,
                SlaveConfiguration = this
            };
        }

        // The ESI information and its parts that lead back to their slave. A slave whose ESI lists
        // no sync units has the default sync unit 0, which its PDOs without Su belong to.
        private void AttachInformation()
        {
            Information.Configuration = this;
            if (Information.SyncUnits.Count == 0) Information.SyncUnits.Add(EcInfoSyncUnit.CreateDefaultSu(Information));
            if (Information.Mailbox == null) return;
            Information.Mailbox.Configuration = this;
            if (Information.Mailbox.CoE != null) Information.Mailbox.CoE.Configuration = this;
            if (Information.Mailbox.AoE != null) Information.Mailbox.AoE.Configuration = this;
            if (Information.Mailbox.EoE != null) Information.Mailbox.EoE.Configuration = this;
        }
    }
}
