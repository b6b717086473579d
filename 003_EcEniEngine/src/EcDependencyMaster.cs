using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace EcEniEngine
{
    /// <summary>
    /// The master in the ENI (ENI Config/Master): its frame addressing, mailbox states, EoE limits
    /// and the init commands it sends to all slaves at once.
    /// </summary>
    class EcDependencyMaster
    {
        private const uint RegFmmu = 0x0600;
        private const uint RegSm = 0x0800;
        private const int FmmuAreaLength = 256;
        private const int SmAreaLength = 256;

        public EcDependencyMaster(EcConfigDevice cfg)
        {
            Configuration = cfg;
            InitCommands = new List<EcDependencyInitCmd>();
        }

        public EcConfigDevice Configuration { get; private set; }
        public EcDependencyMailboxStates MailboxStates { get; set; }
        public EcDependencyEoE EoE { get; set; }
        public List<EcDependencyInitCmd> InitCommands { get; private set; }

        public void Update()
        {
            // In INIT every slave's FMMUs and sync managers are cleared before the slaves' own
            // commands set them up.
            InitCommands.Clear();
            InitCommands.Add(ClearCmd("clear FMMUs", RegFmmu, FmmuAreaLength));
            InitCommands.Add(ClearCmd("clear SMs", RegSm, SmAreaLength));
        }

        private static EcDependencyInitCmd ClearCmd(string comment, uint ado, int length)
        {
            var cmd = new EcDependencyInitCmd
            {
                Comment = comment,
                Cmd = EcCommandType.EBwr,
                Ado = ado,
                DataLength = (uint)length,
                BeforeSlave = true
            };
            cmd.Transition.Add(EcTransitionType.EIp);
            return cmd;
        }

        public void GenerateXml(XmlWriter writer)
        {
            writer.WriteStartElement("Master");

            writer.WriteStartElement("Info");
            writer.WriteElementString("Name", Configuration.Description ?? "Master");
            writer.WriteElementString("Destination", "FFFFFFFFFFFF");
            writer.WriteElementString("Source", EcXmlUtility.ToHexBinary(Configuration.SourceMacAddress ?? new byte[6]));
            // The EtherType as it lies in the frame: 0x88A4, or 0x0800 (IP) when the frames go in UDP.
            writer.WriteElementString("EtherType", Configuration.Settings.EtherTypeUdp ? "0008" : "A488");
            writer.WriteEndElement();

            if (MailboxStates != null) MailboxStates.GenerateXml(writer);
            if (EoE != null) EoE.GenerateXml(writer);
            if (InitCommands.Any()) EcDependencyInitCmd.GenerateXml(writer, InitCommands);

            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// A master sync unit as placed in the process image: its settings, the commands that carry its
    /// data and the image areas they cover.
    /// </summary>
    class EcDependencyMasterSyncUnit
    {
        public class CommandRef
        {
            public EcDependencyCommand Command { get; set; }
        }

        public EcDependencyMasterSyncUnit(EcConfigDeviceMasterSyncUnit settings)
        {
            Settings = settings;
            Commands = new List<CommandRef>();
        }

        public EcConfigDeviceMasterSyncUnit Settings { get; private set; }
        public List<CommandRef> Commands { get; private set; }
        /// <summary>Byte offsets and sizes of the unit's data in the input and output image.</summary>
        public uint InputOffset { get; private set; }
        public uint InputSize { get; private set; }
        public uint OutputOffset { get; private set; }
        public uint OutputSize { get; private set; }

        /// <summary>
        /// Groups the sync units of all slaves: the slaves of one slave group (same GroupNo) go
        /// together, with the settings of the group's head; the other slaves form the default group.
        /// </summary>
        public static void CreateSyncUnitGroups(EcDependencyProcessImage img)
        {
            var groups = new List<EcSyncUnitGroup>();
            foreach (var slave in img.Configuration.Slaves)
            {
                var groupNo = slave.Dependency.GroupNo;
                var group = groups.FirstOrDefault(g => g.GroupNo == groupNo);
                if (group == null)
                {
                    group = new EcSyncUnitGroup
                    {
                        GroupNo = groupNo,
                        GroupSettings = slave.Settings.GroupSettings,
                        EsiSyncUnits = new List<EcInfoSyncUnit>(),
                        SyncUnitPairs = new List<EcDependencySyncUnitPair>()
                    };
                    groups.Add(group);
                }
                group.EsiSyncUnits.AddRange(slave.Information.SyncUnits);
            }
            img.AllSyncUnitGroups = groups;
        }

        /// <summary>
        /// Finds for each configured master sync unit the commands carrying the sync units assigned
        /// to it (by its slave groups or by sync unit pairs) and the image areas they cover.
        /// </summary>
        public static void CalculateSize(EcDependencyProcessImage img)
        {
            img.MasterSyncUnits.Clear();
            var settings = img.Configuration.Settings;
            foreach (var msuSettings in settings.MasterSyncUnits)
            {
                var msu = new EcDependencyMasterSyncUnit(msuSettings);
                var pairs = img.SyncUnitPairs.Where(p => BelongsTo(p, msuSettings.SyncUnitId, settings)).ToList();
                var commands = img.CyclicTasks.SelectMany(t => t.Frames).SelectMany(f => f.Commands)
                    .Where(c => c.SuPairs != null && c.SuPairs.Any(pairs.Contains));
                foreach (var cmd in commands) msu.Commands.Add(new CommandRef { Command = cmd });

                var inputs = pairs.Where(p => p.Su1.Type == EcPdoType.EInput || (p.Su2 != null && p.Su2.Type == EcPdoType.EInput)).ToList();
                var outputs = pairs.Where(p => p.Su1.Type == EcPdoType.EOutput || (p.Su2 != null && p.Su2.Type == EcPdoType.EOutput)).ToList();
                if (inputs.Count > 0)
                {
                    msu.InputOffset = inputs.Min(p => p.Offset) / 8;
                    msu.InputSize = EcDependencyProcessImage.ByteAlignUp(inputs.Max(p => p.Offset + p.BitLen)) / 8 - msu.InputOffset;
                }
                if (outputs.Count > 0)
                {
                    msu.OutputOffset = outputs.Min(p => p.Offset) / 8;
                    msu.OutputSize = EcDependencyProcessImage.ByteAlignUp(outputs.Max(p => p.Offset + p.BitLen)) / 8 - msu.OutputOffset;
                }
                img.MasterSyncUnits.Add(msu);
            }
        }

        private static bool BelongsTo(EcDependencySyncUnitPair pair, ushort msuId, EcConfigDeviceSettings settings)
        {
            var slave = pair.SlaveConfig;
            if (slave.Dependency.GroupInfo != null && slave.Dependency.GroupNo != EcDependencyEni.DefaultGroupNo &&
                slave.Dependency.GroupInfo.GroupSettings.MsuId == msuId) return true;
            return settings.SyncUnitPairs.Any(sup => sup.SyncUnit == msuId && sup.SlaveAddress == slave.Settings.PhysAddr && sup.SlaveSu == pair.Su1.SuIdx);
        }

        /// <summary>
        /// Writes the offsets the sync units got into the entries of their PDOs, and the offsets
        /// of the variable aliases that refer to those entries.
        /// </summary>
        public static void PatchSyncUnitsOfPdos(EcDependencyProcessImage img)
        {
            foreach (var pair in img.SyncUnitPairs)
            {
                pair.Su1.PlaceEntries();
                if (pair.Su2 != null) pair.Su2.PlaceEntries();
            }
            foreach (var slave in img.Configuration.Slaves)
                EcDependencyVariableAlias.GenerateAliasOffsets(slave.Dependency);
        }
    }

    /// <summary>
    /// EtherCAT P (power over the EtherCAT cable): nothing of it goes into the ENI here.
    /// </summary>
    class EcDependencyEtherCatP
    {
        public void Calculate(EcDependencyProcessImage img)
        {
        }
    }
}
