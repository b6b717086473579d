/*
 * Builds the ENI Slave element for one configured slave from its ESI information and settings.
 * UpdateNoPdi refreshes the MDP and DC parts through Update, rebuilds the PDO list from the PDOs
 * assigned to a sync manager, and rebuilds the mailbox, so it has to run before UpdateWithPdi.
 * UpdateWithPdi needs ProcessImage set with its sync unit pairs placed. It reorders the PDOs to
 * follow the image and regenerates every init command in a fixed order: station address, mailbox
 * SMs, process data SMs, FMMUs, then DC. GenerateXml only writes the state those calls left in
 * InitCommands, ProcessData, Mailbox and Dc.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace EcEniEngine
{
    /// <summary>
    /// What the ENI says about one slave (ENI Config/Slave, ETG.2100): its identity and addresses,
    /// process data, mailbox, init commands and distributed clock. UpdateNoPdi computes what does
    /// not depend on the process image, UpdateWithPdi the rest once the image is allocated.
    /// </summary>
    class EcDependencySlave
    {
        // ESC registers (ETG.1000.4)
        private const uint RegStationAddress = 0x0010;
        /// <summary>
        /// Sync manager n has 8 registers at 0x0800 + 8n and FMMU n has 16 at 0x0600 + 16n, as the
        /// commands below compute; for example SM2 lies at 0x0810 and FMMU1 at 0x0610.
        /// </summary>
        private const uint RegFmmu = 0x0600;
        private const uint RegSm = 0x0800;
        /// <summary>
        /// The activation write starts here and carries two bytes, RegLatch then RegSyncControl of
        /// the selected op mode.
        /// </summary>
        private const uint RegDcActivation = 0x0980;
        private const uint RegDcCycleTime0 = 0x09A0;

        /// <summary>
        /// Mailbox, Dc and ModularDeviceConfig stay null until Update or UpdateNoPdi creates them.
        /// </summary>
        public EcDependencySlave(EcConfigSlave cfg)
        {
            Configuration = cfg;
            AliasList = new List<EcDependencyVariableAlias>();
            InitCommands = new List<EcDependencyInitCmd>();
            ProcessData = new EcDependencyProcessData();
        }

        public EcConfigSlave Configuration { get; private set; }
        /// <summary>0 for the first visible slave, then -1, -2, ... in ENI order.</summary>
        public int AutoIncrementAddress { get; set; }
        /// <summary>
        /// CreateSyncUnitGroups groups slaves by this number, and BelongsTo only uses GroupInfo
        /// when the number is not DefaultGroupNo.
        /// </summary>
        public uint GroupNo { get; set; }
        public EcSyncUnitGroup GroupInfo { get; set; }
        /// <summary>
        /// This must be set before UpdateWithPdi, and before GenerateXml whenever the slave has
        /// PDOs.
        /// </summary>
        public EcDependencyProcessImage ProcessImage { get; set; }
        public EcDependencyProcessData ProcessData { get; private set; }
        public EcDependencyMailbox Mailbox { get; private set; }
        public EcDependencyDc Dc { get; private set; }
        /// <summary>The modular device (MDP) configuration built from the slot assignments; null for other slaves.</summary>
        public EcDependencyModularDevice ModularDeviceConfig { get; private set; }
        public List<EcDependencyVariableAlias> AliasList { get; private set; }
        /// <summary>Register init commands of the slave, in ENI order.</summary>
        public List<EcDependencyInitCmd> InitCommands { get; private set; }

        /// <summary>The selected DC op mode assigns its own PDOs.</summary>
        public bool DcOperationModeDependentPdos
        {
            // This is true only after Dc.Update has found at least one op mode PDO in the ESI PDO
            // lists.
            get { return Dc != null && (Dc.InputPdos.Count > 0 || Dc.OutputPdos.Count > 0); }
        }

        private EcInfoSlave Info
        {
            get { return Configuration.Information; }
        }

        /// <summary>Recomputes the parts that follow the slave's own configuration: MDP and DC.</summary>
        public void Update()
        {
            if (Info.MdpSupported)
            {
                if (ModularDeviceConfig == null) ModularDeviceConfig = new EcDependencyModularDevice(Configuration);
                ModularDeviceConfig.Update();
            }
            else
            {
                ModularDeviceConfig = null;
            }

            if (Info.Dc != null)
            {
                // An existing Dc object is reused, but its Update resets ReferenceClock to false,
                // so the reference clock has to be chosen after this call.
                if (Dc == null) Dc = new EcDependencyDc(Configuration);
                Dc.Update();
            }
            else
            {
                Dc = null;
            }
        }

        public void UpdateNoPdi()
        {
            Update();

            // Outputs come before inputs, and PDOs without a sync manager are left out because
            // they have no place in the image.
            ProcessData.PdoList.Clear();
            foreach (var pdo in AssignedPdos())
                ProcessData.PdoList.Add(new EcDependencyPdo(Configuration, pdo));

            if (Info.MailboxSupported)
            {
                // A new mailbox is built only when the ESI mailbox object differs by reference;
                // otherwise the old one is updated in place.
                if (Mailbox == null || Mailbox.Information != Info.Mailbox) Mailbox = new EcDependencyMailbox(Info.Mailbox);
                Mailbox.Update();
            }
            else
            {
                Mailbox = null;
            }
        }

        public void UpdateWithPdi()
        {
            // Pairs are matched to this slave by reference to its configuration. Each pair adds
            // Su1 and, when present, Su2.
            var pairs = ProcessImage.SyncUnitPairs.Where(p => p.SlaveConfig == Configuration).ToList();
            var units = pairs.SelectMany(p => p.Su2 == null ? new[] { p.Su1 } : new[] { p.Su1, p.Su2 }).ToList();

            // The PDOs as placed in the image; assigned PDOs without a sync unit stay as they were.
            var placed = units.SelectMany(su => su.PdoList).ToList();
            // Matching is by reference to the ESI PDO. If A, B and C are assigned and the sync
            // units hold B then A, the list becomes B, A, C.
            var rest = ProcessData.PdoList.Where(p => placed.All(q => q.Information != p.Information)).ToList();
            ProcessData.PdoList.Clear();
            ProcessData.PdoList.AddRange(placed);
            ProcessData.PdoList.AddRange(rest);

            InitCommands.Clear();
            // The station address goes first because every later command is an FPWR addressed to
            // PhysAddr.
            AddStationAddressCmd();
            AddMailboxSmCmds();
            AddProcessDataSmCmds();
            AddFmmuCmds(units);
            AddDcCmds();
        }

        private IEnumerable<EcInfoPdo> AssignedPdos()
        {
            var settings = Configuration.Settings;
            var outputs = settings.OutputPdos ?? new List<EcInfoPdo>();
            // Null lists in the settings count as empty.
            var inputs = settings.InputPdos ?? new List<EcInfoPdo>();
            return outputs.Concat(inputs).Where(pdo => pdo.Sm != null);
        }

        // ..........................................................
        // Init commands

        private EcDependencyInitCmd AddCmd(string comment, uint ado, byte[] data, params EcTransitionType[] transitions)
        {
            // Cnt 1 expects exactly one slave to answer. Retries keeps the default of 3 set in the
            // constructor.
            var cmd = new EcDependencyInitCmd
            {
                Comment = comment,
                Cmd = EcCommandType.EFpwr,
                Adp = Configuration.Settings.PhysAddr,
                Ado = ado,
                Data = data,
                Cnt = 1
            };
            cmd.Transition.AddRange(transitions);
            InitCommands.Add(cmd);
            return cmd;
        }

        private void AddStationAddressCmd()
        {
            var cmd = AddCmd("set station address", RegStationAddress, Word(Configuration.Settings.PhysAddr), EcTransitionType.EIp);
            cmd.Cmd = EcCommandType.EApwr;
            // The position is stored as 16 bits, so auto-increment address -2 becomes 0xFFFE
            // (65534).
            cmd.Adp = (uint)(ushort)AutoIncrementAddress;
        }

        private void AddMailboxSmCmds()
        {
            if (Mailbox == null) return;
            var smList = Info.SyncManagers;
            int outIdx = EcInfoSyncManager.LookupFirstOf(smList, EcSyncManagerType.EMboxOut);
            int inIdx = EcInfoSyncManager.LookupFirstOf(smList, EcSyncManagerType.EMboxIn);
            // Both mailbox sync managers must exist. If either lookup gives a negative index, no
            // mailbox SM command is added.
            if (outIdx < 0 || inIdx < 0) return;

            // With the output mailbox on SM0 and the input mailbox on SM1, the writes go to 0x0800
            // and 0x0808. 0x26 and 0x22 are used only when the ESI gives no control byte, and
            // mailbox SMs are always enabled.
            AddCmd("set SM" + outIdx + " (mailbox out)", RegSm + 8 * (uint)outIdx,
                SmData(Mailbox.Send.Start, Mailbox.Send.Length, smList[outIdx].ControlByte ?? 0x26, true),
                EcTransitionType.EIp);
            AddCmd("set SM" + inIdx + " (mailbox in)", RegSm + 8 * (uint)inIdx,
                SmData(Mailbox.Recv.Start, Mailbox.Recv.Length, smList[inIdx].ControlByte ?? 0x22, true),
                EcTransitionType.EIp);
        }

        private void AddProcessDataSmCmds()
        {
            var smList = Info.SyncManagers;
            for (var smIdx = 0; smIdx < smList.Count; smIdx++)
            {
                var sm = smList[smIdx];
                if (sm.Type != EcSyncManagerType.EOutputs && sm.Type != EcSyncManagerType.EInputs) continue;

                var bitLen = (uint)ProcessData.PdoList.Where(p => p.Information.Sm == smIdx).Sum(p => p.Information.BitLen);
                // A sync manager with no PDOs gets length 0, and the command then writes it
                // disabled, because enable is length > 0.
                var length = EcDependencyProcessImage.ByteAlignUp(bitLen) / 8;
                var control = sm.ControlByte ?? (uint)(sm.Type == EcSyncManagerType.EOutputs ? 0x64 : 0x20);
                AddCmd("set SM" + smIdx + (sm.Type == EcSyncManagerType.EOutputs ? " (outputs)" : " (inputs)"),
                    RegSm + 8 * (uint)smIdx, SmData(sm.StartAddress, length, control, length > 0),
                    EcTransitionType.EPs);
            }
        }

        private void AddFmmuCmds(List<EcDependencySyncUnit> units)
        {
            uint fmmuIdx = 0;
            var smList = Info.SyncManagers;

            // Outputs first, as the FMMUs are usually listed in the ESI.
            foreach (var su in units.Where(u => u.FmmuPresent && u.SuPair.UseLogicalCommand).OrderBy(u => u.Type == EcPdoType.EOutput ? 0 : 1))
            {
                var sm = su.PdoList.Select(p => p.Information.Sm).FirstOrDefault(s => s != null);
                // The sync manager comes from the first PDO that has one. Skipped units don't
                // advance fmmuIdx, so FMMU numbers stay contiguous.
                if (sm == null || sm.Value >= smList.Count || su.BitLen == 0) continue;

                var logStart = su.SuPair.LogicalAddress.StartAddress;
                // The logical bit address is split into byte and bit. For example, 131 gives byte
                // 16, bit 3. The physical side is the SM start at bit 0, and the type is 2 (write)
                // for outputs and 1 (read) for inputs.
                var data = FmmuData((uint)(logStart / 8), (byte)(logStart % 8), su.BitLen, smList[(int)sm.Value].StartAddress, 0,
                    su.Type == EcPdoType.EOutput ? (byte)2 : (byte)1);
                AddCmd("set FMMU" + fmmuIdx + (su.Type == EcPdoType.EOutput ? " (outputs)" : " (inputs)"),
                    RegFmmu + 16 * fmmuIdx, data, EcTransitionType.EPs);
                fmmuIdx++;
            }

            // The mailbox state FMMU maps the "mailbox full" bit of the receive mailbox to the bit
            // of this slave in the master's mailbox states.
            var statusBit = Mailbox == null ? null : Mailbox.Recv.StatusBitAddr;
            // This is added only when the receive mailbox has a status bit address and the ESI
            // lists a mailbox state FMMU. It takes the next FMMU index after the process data
            // FMMUs.
            if (statusBit != null && EcInfoFmmu.LookupFirstOf(Info.Fmmus, EcFmmuType.EMboxstate) != -1)
            {
                int inIdx = EcInfoSyncManager.LookupFirstOf(smList, EcSyncManagerType.EMboxIn);
                // For status bit 13 the logical byte is PdMboxstateLogicalByteaddr + 1 and the
                // start bit is 5.
                var logStart = EcDependencyProcessImage.PdMboxstateLogicalByteaddr + statusBit.Value / 8;
                // This maps one bit, bit 3 of the input mailbox SM's status register (SM base +
                // 5), read as type 1.
                var data = FmmuData(logStart, (byte)(statusBit.Value % 8), 1, RegSm + 8 * (uint)inIdx + 5, 3, 1);
                AddCmd("set FMMU" + fmmuIdx + " (mailbox state)", RegFmmu + 16 * fmmuIdx, data, EcTransitionType.EIp);
            }
        }

        private void AddDcCmds()
        {
            if (Dc == null || !Dc.DcEnabled()) return;
            // Dc.DcEnabled() being true implies Info.Dc is not null here.
            var opMode = Info.Dc.SelectedOpMode;
            // CycleTime0 falls back to the device cycle when the op mode's own time and factor
            // give 0.
            var cycle = Dc.CycleTime0;
            var data = new byte[4];
            Array.Copy(BitConverter.GetBytes(cycle), data, 4);
            AddCmd("set DC cycle time SYNC0", RegDcCycleTime0, data, EcTransitionType.EPs);
            // The cycle time is written in PS and the activation in SO, so activation comes after
            // the time is set.
            AddCmd("activate DC", RegDcActivation, new[] { opMode.RegLatch, opMode.RegSyncControl }, EcTransitionType.ESo);
        }

        private static byte[] Word(uint value)
        {
            // The low byte comes first, so PhysAddr 1001 (0x03E9) gives E9 03.
            return new[] { (byte)value, (byte)(value >> 8) };
        }

        // Sync manager registers: start (2), length (2), control (1), status (1), activate (1), PDI control (1)
        private static byte[] SmData(uint start, uint length, uint control, bool enable)
        {
            // Start and length are low byte first and status and PDI control are 0. For example,
            // start 0x1000 with 128 bytes begins 00 10 80 00.
            return new[] { (byte)start, (byte)(start >> 8), (byte)length, (byte)(length >> 8), (byte)control, (byte)0, (byte)(enable ? 1 : 0), (byte)0 };
        }

        // FMMU registers: logical start (4), length (2), logical start bit (1), logical stop bit (1),
        // physical start (2), physical start bit (1), type (1), activate (1), reserved (3)
        private static byte[] FmmuData(uint logStart, byte logStartBit, uint bitLen, uint physStart, byte physStartBit, byte type)
        {
            // For start bit 3 and 10 bits: byteLen is (3 + 10 + 7) / 8 = 2 and the stop bit is (3
            // + 10 - 1) % 8 = 4.
            var byteLen = (logStartBit + bitLen + 7) / 8;
            var stopBit = (byte)((logStartBit + bitLen - 1) % 8);
            return new[]
            {
                (byte)logStart, (byte)(logStart >> 8), (byte)(logStart >> 16), (byte)(logStart >> 24),
                (byte)byteLen, (byte)(byteLen >> 8), logStartBit, stopBit,
                (byte)physStart, (byte)(physStart >> 8), physStartBit, type, (byte)1, (byte)0, (byte)0, (byte)0
            };
        }

        // ..........................................................
        // ENI

        public void GenerateXml(XmlWriter writer)
        {
            var settings = Configuration.Settings;
            writer.WriteStartElement("Slave");

            writer.WriteStartElement("Info");
            // The name falls back from the custom name to the ESI name, then to an empty string. A
            // missing RevisionNo is written as 0.
            writer.WriteElementString("Name", settings.CustomName ?? Info.Name ?? "");
            writer.WriteElementString("PhysAddr", settings.PhysAddr.ToString());
            writer.WriteElementString("AutoIncAddr", AutoIncrementAddress.ToString());
            if (!string.IsNullOrEmpty(Info.Physics)) writer.WriteElementString("Physics", Info.Physics);
            writer.WriteElementString("VendorId", Configuration.Id.VendorId.ToString());
            writer.WriteElementString("ProductCode", Info.ProductCode.ToString());
            writer.WriteElementString("RevisionNo", (Info.RevisionNo ?? 0).ToString());
            writer.WriteElementString("SerialNo", Info.SerialNo.ToString());
            writer.WriteEndElement();

            GenerateProcessDataXml(writer);
            if (Mailbox != null) Mailbox.GenerateXml(writer);
            if (InitCommands.Count > 0) EcDependencyInitCmd.GenerateXml(writer, InitCommands);
            // This is written only when the settings record a previous port.
            if (settings.HasPreviousPort)
            {
                // the port of the slave before this one, by which an import rebuilds the topology
                writer.WriteStartElement("PreviousPort");
                writer.WriteAttributeString("Selected", "1");
                writer.WriteElementString("Port", settings.PreviousPort.Port.GetName());
                writer.WriteElementString("PhysAddr", settings.PreviousPort.PhysAddr.ToString());
                writer.WriteEndElement();
            }
            // The DC element appears only when DC is enabled, matching AddDcCmds.
            if (Dc != null && Dc.DcEnabled()) Dc.GenerateXml(writer);

            writer.WriteEndElement();
        }

        private void GenerateProcessDataXml(XmlWriter writer)
        {
            // No ProcessData element is written for a slave without PDOs, which is the only case
            // that doesn't read ProcessImage.
            if (ProcessData.PdoList.Count == 0) return;
            writer.WriteStartElement("ProcessData");

            var units = ProcessImage.SyncUnitPairs.Where(p => p.SlaveConfig == Configuration)
                .SelectMany(p => p.Su2 == null ? new[] { p.Su1 } : new[] { p.Su1, p.Su2 }).ToList();
            // Send spans the output sync units and Recv spans the input ones, as bit ranges in the
            // image.
            WriteArea(writer, "Send", units.Where(su => su.Type == EcPdoType.EOutput));
            WriteArea(writer, "Recv", units.Where(su => su.Type == EcPdoType.EInput));

            var smList = Info.SyncManagers;
            for (var smIdx = 0; smIdx < smList.Count; smIdx++)
            {
                var sm = smList[smIdx];
                if (sm.Type != EcSyncManagerType.EOutputs && sm.Type != EcSyncManagerType.EInputs) continue;
                var pdos = ProcessData.PdoList.Where(p => p.Information.Sm == smIdx).ToList();
                writer.WriteStartElement("Sm" + smIdx);
                writer.WriteElementString("Type", sm.Type == EcSyncManagerType.EOutputs ? "Outputs" : "Inputs");
                writer.WriteElementString("StartAddress", sm.StartAddress.ToString());
                writer.WriteElementString("ControlByte", (sm.ControlByte ?? 0).ToString());
                // Every process data sync manager gets an Sm element, even an unused one, with
                // Enable set by whether any PDO is assigned to it.
                writer.WriteElementString("Enable", pdos.Count > 0 ? "true" : "false");
                foreach (var pdo in pdos) writer.WriteElementString("Pdo", pdo.Information.Index.ToString());
                writer.WriteEndElement();
            }

            // Output PDOs are serialized as RxPdo and input PDOs as TxPdo.
            foreach (var pdo in ProcessData.PdoList.Where(p => p.Information.Type == EcPdoType.EOutput))
                pdo.Information.SerializeToXml(writer, "RxPdo");
            foreach (var pdo in ProcessData.PdoList.Where(p => p.Information.Type == EcPdoType.EInput))
                pdo.Information.SerializeToXml(writer, "TxPdo");

            writer.WriteEndElement();
        }

        private static void WriteArea(XmlWriter writer, string name, IEnumerable<EcDependencySyncUnit> units)
        {
            var list = units.ToList();
            if (list.Count == 0) return;
            // The area runs from the lowest offset to the furthest end, including gaps. Units at
            // bit 64 (16 bits) and bit 96 (8 bits) give BitStart 64 and BitLength 40.
            var start = list.Min(su => su.Offset);
            var end = list.Max(su => su.Offset + su.BitLen);
            writer.WriteStartElement(name);
            writer.WriteElementString("BitStart", start.ToString());
            writer.WriteElementString("BitLength", (end - start).ToString());
            writer.WriteEndElement();
        }
    }
}
