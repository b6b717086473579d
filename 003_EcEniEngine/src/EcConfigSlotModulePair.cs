/*
 * Pairs the modules of a modular slave with its slots and expands them into the PDOs and CoE init
 * commands the slave contributes. EcConfigSlotModulePairList holds the pairs, writes and reads
 * them as AssignedModules XML, and computes how far object indices move per slot and per slot
 * group. EcDependencyModularDevice.Update rebuilds the slave's PDO and command lists from the
 * ESI's own entries plus each pair's slot data, which it builds once per pair from the module with
 * indices moved for that slot. Slot numbers start at 1, and a slot definition covers MaxInstances
 * consecutive numbers, or one when MaxInstances is 0.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

namespace EcEniEngine
{
    /// <summary>
    /// A module (ESI Modules/Module) put into a slot of a modular device (ETG.5001 MDP), with the
    /// PDOs and init commands it has in that slot (Data).
    /// </summary>
    internal class EcConfigSlotModulePair
    {
        /// <summary>The slot number, from 1.</summary>
        public uint UsedSlotNumber { get; set; }
        public EcInfoModuleType Module { get; set; }
        public string CustomModuleName { get; set; }
        /// <summary>
        /// Null until EcDependencyModularDevice.Update builds it; after that it is reused, so edits
        /// to its commands survive later updates.
        /// </summary>
        public EcConfigSlotData Data { get; set; }
    }

    /// <summary>
    /// The modules of a modular slave, by slot.
    /// </summary>
    internal class EcConfigSlotModulePairList : List<EcConfigSlotModulePair>
    {
        /// <summary>
        /// How much the object indices of a module in a slot are moved: by slot (SlotIndexIncrement
        /// per slot before it) or by slot group (SlotGroupIndexIncrement per group before it).
        /// </summary>
        public class SlotToIndex
        {
            public uint SlotNr { get; set; }
            /// <summary>
            /// Tells whether Increment is the per-slot or the per-group shift;
            /// CreateSlotToIndexList emits one of each for every pair.
            /// </summary>
            public EcInfoOdObject.EDependOnSlot DependOn { get; set; }
            public uint Increment { get; set; }
        }

        private readonly EcConfigSlave _slave;

        public EcConfigSlotModulePairList(EcConfigSlave slave)
        {
            _slave = slave;
        }

        /// <summary>
        /// Two entries per pair, in slot order. With SlotIndexIncrement 0x10, slot 3 gets a Slot
        /// increment of (3 - 1) * 0x10 = 0x20. The Group increment is the position of the slot's
        /// group among groups in order of first appearance, times the group increment: if used
        /// slots bring groups 2 then 5, group 5 gets 1 * SlotGroupIndexIncrement.
        /// </summary>
        public List<SlotToIndex> CreateSlotToIndexList()
        {
            var result = new List<SlotToIndex>();
            var slots = _slave.Information.Slots;
            // Without slot definitions the list stays empty.
            if (slots == null) return result;
            var groups = new List<uint>();
            foreach (var pair in this.OrderBy(p => p.UsedSlotNumber))
            {
                var slot = SlotOf(slots, pair.UsedSlotNumber);
                // A slot's own increment wins unless it is 0; then the list-wide value applies, as
                // for the group and PDO increments.
                var indexIncrement = slot != null && slot.SlotIndexIncrement != 0 ? slot.SlotIndexIncrement : slots.SlotIndexIncrement;
                result.Add(new SlotToIndex { SlotNr = pair.UsedSlotNumber, DependOn = EcInfoOdObject.EDependOnSlot.Slot, Increment = (pair.UsedSlotNumber - 1) * indexIncrement });

                // A slot number beyond every definition counts as group 0 and uses the list-wide
                // increments.
                var group = slot != null ? slot.SlotGroup : 0;
                if (!groups.Contains(group)) groups.Add(group);
                var groupIncrement = slot != null && slot.SlotGroupIndexIncrement != 0 ? slot.SlotGroupIndexIncrement : slots.SlotGroupIndexIncrement;
                result.Add(new SlotToIndex { SlotNr = pair.UsedSlotNumber, DependOn = EcInfoOdObject.EDependOnSlot.Group, Increment = (uint)groups.IndexOf(group) * groupIncrement });
            }
            return result;
        }

        /// <summary>The slot definition of a slot number: each definition stands for MaxInstances (at least one) slots.</summary>
        internal static EcInfoSlot SlotOf(EcInfoSlotList slots, uint slotNr)
        {
            // Trace: definitions with MaxInstances 2 and 0 cover slots 1–2 and 3, so slot 4 gives
            // null.
            uint first = 1;
            foreach (var slot in slots)
            {
                var count = slot.MaxInstances == 0 ? 1 : slot.MaxInstances;
                if (slotNr < first + count) return slot;
                first += count;
            }
            return null;
        }

        public void SerializeToXml(XmlWriter writer)
        {
            // An empty list writes no AssignedModules element at all.
            if (Count == 0) return;
            writer.WriteStartElement("AssignedModules");
            foreach (var pair in this)
            {
                writer.WriteStartElement("Module");
                writer.WriteAttributeString("SlotNr", pair.UsedSlotNumber.ToString());
                writer.WriteAttributeString("ModuleIdent", EcXmlUtility.ToHexDec(pair.Module.ModuleIdent));
                if (pair.CustomModuleName != null) writer.WriteAttributeString("Name", pair.CustomModuleName);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>Reads the Module nodes SerializeToXml wrote; modules the slave's ESI does not know are left out.</summary>
        public void DeserializeXml(EcSerializationInfo serInfo, XPathNodeIterator it)
        {
            // Reading replaces the pairs rather than adding to them.
            Clear();
            while (it.MoveNext())
            {
                var ident = EcXmlUtility.ParseHexInt(it.Current.GetAttribute("ModuleIdent", ""));
                var module = _slave.Information.Modules.FirstOrDefault(m => m.ModuleIdent == ident);
                if (module == null)
                {
                    // The unknown module is reported and skipped; the remaining modules still
                    // load.
                    EcXmlUtility.ReportEsiError(serInfo, it.Current, string.Format("Module {0} not found", EcXmlUtility.ToHexDec(ident)));
                    continue;
                }
                // A missing or empty Name becomes null, so SerializeToXml again omits the
                // attribute.
                var name = it.Current.GetAttribute("Name", "");
                Add(new EcConfigSlotModulePair
                {
                    UsedSlotNumber = EcXmlUtility.ParseUint(it.Current.GetAttribute("SlotNr", "")),
                    Module = module,
                    CustomModuleName = name.Length > 0 ? name : null
                });
            }
        }
    }

    /// <summary>
    /// The PDOs, CoE init commands and profile of a modular slave: the device's own ones and those of
    /// the modules in its slots, with PDO indices moved by SlotPdoIncrement per slot and object
    /// indices by SlotIndexIncrement.
    /// </summary>
    class EcDependencyModularDevice
    {
        /// <summary>
        /// Lets the ESI's own commands be taken only on the first Update; later updates keep the
        /// list as edited.
        /// </summary>
        private bool _ownCmdsRead;

        public EcDependencyModularDevice(EcConfigSlave cfg)
        {
            Configuration = cfg;
            InputPdOs = new List<EcInfoPdo>();
            OutputPdOs = new List<EcInfoPdo>();
            CoEInitCommands = new List<EcInfoCoEInitCommand>();
        }

        public EcConfigSlave Configuration { get; private set; }
        public List<EcInfoPdo> InputPdOs { get; private set; }
        public List<EcInfoPdo> OutputPdOs { get; private set; }
        public List<EcInfoCoEInitCommand> CoEInitCommands { get; private set; }

        public EcInfoProfile Profile
        {
            get { return Configuration.Information.FirstProfile; }
        }

        public void Update()
        {
            var info = Configuration.Information;
            InputPdOs.Clear();
            OutputPdOs.Clear();
            // PDOs marked MdpGenerated were made by ForSlot, so leaving them out keeps the
            // device's own PDOs and avoids duplicating slot PDOs.
            InputPdOs.AddRange(info.InputPdos.Where(p => !p.MdpGenerated));
            OutputPdOs.AddRange(info.OutputPdos.Where(p => !p.MdpGenerated));

            // The device's own commands start as the ESI's and then keep the user's changes.
            var ownCmds = CoEInitCommands.Where(c => c.MdpSlotNo == uint.MaxValue).ToList();
            if (!_ownCmdsRead && info.Mailbox != null && info.Mailbox.CoE != null && info.Mailbox.CoE.CoEInitCommands != null)
                ownCmds = info.Mailbox.CoE.CoEInitCommands.ToList();
            _ownCmdsRead = true;
            // The combined list is rebuilt as own commands followed by slot commands in slot
            // order, so a slot command removed only here returns on the next Update.
            CoEInitCommands.Clear();
            CoEInitCommands.AddRange(ownCmds);

            var indexShifts = Configuration.Settings.SlotModulePairs.CreateSlotToIndexList();
            foreach (var pair in Configuration.Settings.SlotModulePairs.OrderBy(p => p.UsedSlotNumber))
            {
                if (pair.Data == null) pair.Data = CreateSlotData(pair, indexShifts);
                InputPdOs.AddRange(pair.Data.InputPdos);
                OutputPdOs.AddRange(pair.Data.OutputPdos);
                CoEInitCommands.AddRange(pair.Data.CoEInitCommands);
            }
        }

        private EcConfigSlotData CreateSlotData(EcConfigSlotModulePair pair, List<EcConfigSlotModulePairList.SlotToIndex> indexShifts)
        {
            var slots = Configuration.Information.Slots;
            var slot = EcConfigSlotModulePairList.SlotOf(slots, pair.UsedSlotNumber);
            var pdoIncrement = slot != null && slot.SlotPdoIncrement != 0 ? slot.SlotPdoIncrement : slots.SlotPdoIncrement;
            // Only the per-slot shift is applied here; the group entries are not used by this
            // class.
            var indexShift = indexShifts.First(s => s.SlotNr == pair.UsedSlotNumber && s.DependOn == EcInfoOdObject.EDependOnSlot.Slot).Increment;

            var data = new EcConfigSlotData
            {
                InputPdos = pair.Module.TxPdo.Select(p => ForSlot(p, pair.UsedSlotNumber, pdoIncrement, indexShift)).ToList(),
                OutputPdos = pair.Module.RxPdo.Select(p => ForSlot(p, pair.UsedSlotNumber, pdoIncrement, indexShift)).ToList(),
                CoEInitCommands = pair.Module.CoEInitCommands.Select(c =>
                {
                    // Cloning leaves the module's commands untouched for every other slot using
                    // the same module.
                    var cmd = c.Clone();
                    cmd.MdpSlotNo = pair.UsedSlotNumber;
                    // Only commands marked DependOnSlot move; others keep their ESI index.
                    if (cmd.DependOnSlot) cmd.Index += indexShift;
                    return cmd;
                }).ToList(),
                Profile = Configuration.Information.FirstProfile
            };
            data.OrgData = EcConfigSlotDataOrg.Create(data);
            return data;
        }

        /// <summary>
        /// Example: module PDO 0x1A00 in slot 3 with pdoIncrement 1 becomes 0x1A02; its
        /// slot-dependent entries with a nonzero index move by indexShift, entries with index 0
        /// stay.
        /// </summary>
        private static EcInfoPdo ForSlot(EcInfoPdo modulePdo, uint slotNr, uint pdoIncrement, uint indexShift)
        {
            var pdo = modulePdo.Clone();
            // The mark is what Update's filter uses to tell slot PDOs from the ESI's own.
            pdo.MdpGenerated = true;
            pdo.Index += (slotNr - 1) * pdoIncrement;
            foreach (var entry in pdo.PdoEntries.Where(e => e.DependOnSlot && e.Index != 0))
                entry.Index += indexShift;
            return pdo;
        }

        /// <summary>
        /// Drops every command not marked Fixed from each pair's slot data and from the combined
        /// list; the result adds up the removals from both.
        /// </summary>
        public uint RemoveNonFixedInitCmds()
        {
            uint count = 0;
            foreach (var pair in Configuration.Settings.SlotModulePairs.Where(p => p.Data != null))
                count += (uint)pair.Data.CoEInitCommands.RemoveAll(c => !c.Fixed);
            count += (uint)CoEInitCommands.RemoveAll(c => !c.Fixed);
            return count;
        }

        /// <summary>
        /// Removing from the slot's data as well, found by MdpSlotNo, keeps the next Update from
        /// bringing the command back; true when either list held it.
        /// </summary>
        public bool RemoveCoEInitCommand(EcInfoCoEInitCommand cmd)
        {
            var pair = Configuration.Settings.SlotModulePairs.FirstOrDefault(p => p.UsedSlotNumber == cmd.MdpSlotNo && p.Data != null);
            var removed = pair != null && pair.Data.CoEInitCommands.Remove(cmd);
            return CoEInitCommands.Remove(cmd) || removed;
        }
    }
}
