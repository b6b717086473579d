using System.Collections.Generic;
using System.Linq;

namespace EcEniEngine
{
    /// <summary>
    /// The slots of a modular slave (ETG.5001 MDP), numbered from 1, each ESI slot definition
    /// standing for MaxInstances slots, with the module assigned to each; Get/SetSlotModulePairs
    /// carry the assignment to and from the slave's configuration.
    /// </summary>
    internal class EcEniMdpSlotList : List<EcEniMdpSlotEntry>
    {
        // the configuration's pair of each assignment, kept so its slot data survives an update
        private readonly Dictionary<EcSlotData, EcConfigSlotModulePair> _pairs = new Dictionary<EcSlotData, EcConfigSlotModulePair>();

        public EcEniMdpSlotList(EcEniSlave slave)
        {
            var slots = slave.SlaveConfig.Information.Slots;
            if (slots == null) return;
            uint slotNr = 1;
            foreach (var slot in slots)
            {
                var count = slot.MaxInstances == 0 ? 1 : slot.MaxInstances;
                for (uint i = 0; i < count; i++) Add(new EcEniMdpSlotEntry(slave, slotNr++, slot));
            }
        }

        private EcEniMdpSlotEntry Find(uint slotNr)
        {
            return this.FirstOrDefault(e => e.SlotNr == slotNr);
        }

        /// <summary>
        /// Puts the module into the slot. With <paramref name="moveSubsequentAssignments"/> the modules
        /// from that slot up to the next free slot first move up by one slot.
        /// </summary>
        public bool AssignSlot(uint slotNr, EcEniModuleEntry moduleEntry, string name, bool moveSubsequentAssignments, Dictionary<uint, uint> movedAssignments)
        {
            var entry = Find(slotNr);
            if (entry == null || moduleEntry == null || !entry.ModuleAllowed(moduleEntry.ModuleType)) return false;

            if (entry.SlotUsed && moveSubsequentAssignments)
            {
                int idx = IndexOf(entry);
                int free = FindIndex(idx, e => !e.SlotUsed);
                if (free < 0) return false;
                for (int i = free; i > idx; i--)
                {
                    if (!this[i].ModuleAllowed(this[i - 1].SlotData.ModuleEntry.ModuleType)) return false;
                }
                for (int i = free; i > idx; i--) Move(this[i - 1], this[i], movedAssignments);
            }

            entry.SlotData = new EcSlotData { Name = name ?? moduleEntry.Name, ModuleEntry = moduleEntry };
            return true;
        }

        /// <summary>Empties the slot; with <paramref name="moveSubsequentAssignments"/> the modules after it move down by one slot.</summary>
        public bool ClearSlot(uint slotNr, bool moveSubsequentAssignments, Dictionary<uint, uint> movedAssignments)
        {
            var entry = Find(slotNr);
            if (entry == null) return false;
            entry.SlotData = null;
            if (!moveSubsequentAssignments) return true;

            for (int i = IndexOf(entry) + 1; i < Count && this[i].SlotUsed; i++)
            {
                if (!this[i - 1].ModuleAllowed(this[i].SlotData.ModuleEntry.ModuleType)) break;
                Move(this[i], this[i - 1], movedAssignments);
            }
            return true;
        }

        public bool MoveModule(EcEniMdpSlotEntry src, EcEniMdpSlotEntry dst, Dictionary<uint, uint> movedAssignments)
        {
            if (src == null || dst == null || !src.SlotUsed || dst.SlotUsed) return false;
            if (!dst.ModuleAllowed(src.SlotData.ModuleEntry.ModuleType)) return false;
            Move(src, dst, movedAssignments);
            return true;
        }

        private static void Move(EcEniMdpSlotEntry src, EcEniMdpSlotEntry dst, Dictionary<uint, uint> movedAssignments)
        {
            dst.SlotData = src.SlotData;
            src.SlotData = null;
            if (movedAssignments != null) movedAssignments[src.SlotNr] = dst.SlotNr;
        }

        /// <summary>Writes the assignments into <paramref name="pairs"/>.</summary>
        public void GetSlotModulePairs(EcConfigSlotModulePairList pairs)
        {
            foreach (var entry in this.Where(e => e.SlotUsed))
            {
                var data = entry.SlotData;
                var module = data.ModuleEntry.ModuleType;
                EcConfigSlotModulePair pair;
                if (!_pairs.TryGetValue(data, out pair) || pair.Module != module)
                {
                    pair = new EcConfigSlotModulePair { Module = module };
                    _pairs[data] = pair;
                }
                // the module's PDOs and objects are placed by slot number: a moved module gets them anew
                if (pair.UsedSlotNumber != entry.SlotNr) pair.Data = null;
                pair.UsedSlotNumber = entry.SlotNr;
                pair.CustomModuleName = data.Name != data.ModuleEntry.Name ? data.Name : null;
                pairs.Add(pair);
            }
        }

        /// <summary>Takes the assignments from <paramref name="pairs"/>; the module entries come from <paramref name="modules"/>.</summary>
        public void SetSlotModulePairs(EcConfigSlotModulePairList pairs, EcEniMdpModulesList modules)
        {
            foreach (var entry in this) entry.SlotData = null;
            _pairs.Clear();
            var entries = modules == null ? new List<EcEniModuleEntry>() : modules.SelectMany(m => m).ToList();
            foreach (var pair in pairs)
            {
                var entry = Find(pair.UsedSlotNumber);
                if (entry == null || pair.Module == null) continue;
                var moduleEntry = entries.FirstOrDefault(m => m.ModuleType == pair.Module)
                                  ?? entries.FirstOrDefault(m => m.ModuleType != null && m.ModuleType.ModuleIdent == pair.Module.ModuleIdent)
                                  ?? new EcEniModuleEntry(pair.Module, null);
                entry.SlotData = new EcSlotData { Name = pair.CustomModuleName ?? moduleEntry.Name, ModuleEntry = moduleEntry };
                _pairs[entry.SlotData] = pair;
            }
        }
    }
}
