/*
 * Configures a modular slave that exposes 256 terminal slots, each described by a module ident
 * number and a submodule ident number. Read registers hidden dictionary objects 0x1000 to 0x10FF
 * that hold those two numbers per slot. ReadSlotModData builds a catalog of slots and module
 * entries for each slave type, caches it in SlaveTypeCache, and pairs each slot with the entry
 * whose ident numbers match the stored values. ReadAndActivated takes the V2 path when slot
 * assignment is flagged or present, and the V1 path otherwise: V1 derives the modules from the
 * slave's mapped variables, V2 from the slot pairs. Both paths end in CreateObject0X8002, which
 * serializes four fixed submodules plus one per module into 48-byte records and spreads them over
 * the CfgData sub-entries in chunks of at most 816 bytes. A static helper rebuilds the modules
 * section of the slave XML by reading those records back from exported ENI files.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace EcEniEngine
{
    /// <summary>
    /// Derives from EcEniSlaveXml.XmlSlave. Every instance method reads and writes the wrapped
    /// _slave, so its dictionary, SlotModData, feature list and slave configuration are the state
    /// shared between calls.
    /// </summary>
    class EcEniSlaveXmlEl66310010 : EcEniSlaveXml.XmlSlave
    {
        private readonly EcEniSlaveXml _slave;

        public EcEniSlaveXmlEl66310010(EcEniSlaveXml slave)
        {
            _slave = slave;
        }

        /// <summary>
        /// Returns true when dictionary value (1,1) is exactly "1". Otherwise, if any slot pairs
        /// exist, it writes "1" there as a side effect before returning true.
        /// </summary>
        private bool HasSlotModuleSupport()
        {
            string v = _slave.FindValueByDictionary(1, 1);
            if (v != null && v.Equals("1"))
                return true;

            if (_slave.SlotModData.Pairs.Count > 0)
            {
                _slave.Write(1, 1, "1", true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Activation is read from dictionary value (1,0); null or any value other than the exact
        /// string "1" counts as inactive.
        /// </summary>
        public override bool IsActivated()
        {
            string v = _slave.FindValueByDictionary(1, 0);
            return v != null && v.Equals("1");
        }

        /// <summary>
        /// Registers the feature set, then adds hidden entries 0x1000..0x10FF ("Terminal
        /// 0".."Terminal 255"), each with ModuleIdentNumber and SubModuleIdentNumber sub-entries
        /// defaulting to "0". ReadSlotModData reads these through FindValue(0x1000 + i, 0) and
        /// (0x1000 + i, 1). Always returns true.
        /// </summary>
        public override bool Read()
        {
            _slave.Features.Add(EcEniSlaveXml.EFeature.EGeneralSettings);
            _slave.Features.Add(EcEniSlaveXml.EFeature.EModuleSortOrder);
            _slave.Features.Add(EcEniSlaveXml.EFeature.ESlotModuleAssignment);
            _slave.Features.Add(EcEniSlaveXml.EFeature.EFixedPdos);
            _slave.Features.Add(EcEniSlaveXml.EFeature.ERenamePdos);

            // Only index 0x1000 is checked: if that entry already exists, none of the 256 entries
            // are added, so repeated Read calls do not create duplicates.
            if (_slave.XmlDataItem.Dictionary.All(d => d.Index != 0x1000))
            {
                for (uint i = 0; i < 256; i++)
                {
                    var e = new EcEniSlaveXml.XmlData.DictionaryEntry
                    {
                        Index = 0x1000 + i,
                        Name = string.Format("Terminal {0}", i),
                        Visible = false
                    };

                    e.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = e,
                        Name = "ModuleIdentNumber",
                        Type = "UINT32",
                        BitSize = 32,
                        Access = "rw",
                        DefaultValue = "0",
                        Enum = "",
                        Visible = false
                    });
                    e.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = e,
                        Name = "SubModuleIdentNumber",
                        Type = "UINT32",
                        BitSize = 32,
                        Access = "rw",
                        DefaultValue = "0",
                        Enum = "",
                        Visible = false
                    });

                    _slave.XmlDataItem.Dictionary.Add(e);
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the slot/module catalog or reuses it, then rebuilds SlotModData.Pairs from this
        /// slave's per-slot dictionary values.
        /// </summary>
        public override void ReadSlotModData()
        {
            // The catalog is shared by every slave of the same type: it is built once, stored with
            // SlaveTypeCache.Instance.Set, and later calls get the cached lists, which are wrapped
            // read-only below.
            EcEniSlaveXml.SlaveTypeCache.SlotModules d = EcEniSlaveXml.SlaveTypeCache.Instance.GetAsSlotModules(_slave.Slave.Type);
            if (d == null)
            {
                string type = _slave.Slave.Type;

                // create Slots
                var slots = new List<EcEniSlaveXml.Slot>();
                // Slot j gets Data = j and Index = 0x1000 + j, matching the entries added in Read;
                // j = 7 gives Index 0x1007 and the name "007: Terminal".
                for (uint j = 0; j < 256; j++)
                {
                    var slot = new EcEniSlaveXml.Slot()
                    {
                        Data = j,
                        Index = 0x1000 + j,
                        Name = string.Format("{0:D3}: Terminal", j)
                    };
                    slots.Add(slot);
                }

                // create ModuleEntries
                var moduleEntriesToId = new Dictionary<uint, EcEniSlaveXml.ModuleEntry>();
                var modules = new List<EcEniSlaveXml.Module>();
                // Groups are visited in array order, which fixes the order of Modules. Each
                // (IsInput, DataType) combination occurs once in Groups, so a module lands in at
                // most one group.
                foreach (Group g in Groups)
                {
                    var m = new EcEniSlaveXml.Module { Name = g.Name };
                    var entries = new List<EcEniSlaveXml.ModuleEntry>();

                    foreach (EcEniSlaveXml.XmlData.Module el in _slave.XmlDataItem.Modules)
                    {
                        // A group with IsInput true accepts only EIn modules and one with IsInput
                        // false only EOut modules; DataType must then match exactly, case
                        // included.
                        if (g.IsInput && el.Type != EcEniSlaveXml.XmlData.Module.EType.EIn)
                            continue;

                        if (!g.IsInput && el.Type != EcEniSlaveXml.XmlData.Module.EType.EOut)
                            continue;

                        if (!el.DataType.Equals(g.DataType))
                            continue;

                        string name = el.Name;
                        // DWORD is removed before WORD so that no stray "D" is left behind. For
                        // example, "12 DWORD" becomes "12 ", and in the DWORD Input group the
                        // entry name becomes "12 DWORD Input".
                        name = name.Replace("BYTE", "");
                        name = name.Replace("DWORD", "");
                        name = name.Replace("WORD", "");
                        name = name.Replace("FLOAT32", "");
                        name += g.Name;

                        var entry = new EcEniSlaveXml.ModuleEntry { Data = el, Name = name, Values = new string[] { el.ModuleIdentNumber.ToString(), el.SubModuleIdentNumber.ToString() } };
                        entries.Add(entry);

                        // The lookup key packs the module ident number into the upper 16 bits and
                        // the submodule ident number into the lower bits: module 0x12 with
                        // submodule 3 gives 0x00120003. ReadSlotModData builds the same key from
                        // the stored values. Dictionary.Add throws if two modules produce the same
                        // key.
                        uint id = (el.ModuleIdentNumber << 16) | el.SubModuleIdentNumber;
                        moduleEntriesToId.Add(id, entry);
                    }

                    // Groups without a matching module are dropped, so Modules can have fewer than
                    // eight entries.
                    if (entries.Count == 0)
                        continue;

                    m.ModuleEntries = entries.AsReadOnly();
                    modules.Add(m);
                }

                d = new EcEniSlaveXml.SlaveTypeCache.SlotModules { Slots = slots, Modules = modules, ModuleEntriesToId = moduleEntriesToId };
                EcEniSlaveXml.SlaveTypeCache.Instance.Set(type, d);
            }

            _slave.SlotModData.Slots = d.Slots.AsReadOnly();
            _slave.SlotModData.Modules = d.Modules.AsReadOnly();

            // create Pairs
            var Pairs = new Dictionary<EcEniSlaveXml.Slot, EcEniSlaveXml.ModuleEntry>();
            for (uint i = 0; i < 256; i++)
            {
                EcEniSlaveXml.Slot s = _slave.SlotModData.Slots.FirstOrDefault(_s => (uint)_s.Data == i);
                if (s == null)
                    continue;

                // A slot is paired only when sub-entries 0 and 1 are both non-empty and their
                // packed key is in the catalog; otherwise it is left out of Pairs. uint.Parse
                // throws on non-numeric text or on values too large for uint.
                string moduleIdentNumber = _slave.FindValue(0x1000 + i, 0);
                if (!string.IsNullOrEmpty(moduleIdentNumber))
                {
                    string subModuleIdentNumber = _slave.FindValue(0x1000 + i, 1);
                    if (!string.IsNullOrEmpty(subModuleIdentNumber))
                    {
                        var mi = uint.Parse(moduleIdentNumber);
                        var smi = uint.Parse(subModuleIdentNumber);
                        var id = (mi << 16) | smi;
                        if (d.ModuleEntriesToId.ContainsKey(id))
                        {
                            Pairs.Add(s, d.ModuleEntriesToId[id]);
                        }
                    }
                }
            }

            // Pairs is replaced as a whole, so a slot cleared in the dictionary drops out of the
            // assignment.
            _slave.SlotModData.Pairs = Pairs;

        }

        /// <summary>
        /// HasSlotModuleSupport also sets the flag the first time slot pairs exist, so from then on
        /// the V2 path is chosen.
        /// </summary>
        public override bool ReadAndActivated()
        {
            if (HasSlotModuleSupport())
                return ReadAndActivatedV2();
            else
                return ReadAndActivatedV1();
        }

        /// <summary>
        /// Variable-driven path. PDOs are generated first. The module list then gets one entry per
        /// qualifying variable. cfgData is written without a slot list, which stores an empty
        /// AssignedSlots string, and init commands are generated last. Always returns true.
        /// </summary>
        public bool ReadAndActivatedV1()
        {
            // generate PDOs
            _slave.GeneratePdos(_slave.XmlDataItem);

            var modules = new List<EcEniSlaveXml.XmlData.Module>();
            GenerateModuleMapping(_slave.Slave, modules);

            // generate cfgData objects			
            CreateObject0X8002(_slave.Slave, modules);

            // generate Init commands
            _slave.GenerateInitCommands(_slave.XmlDataItem);

            return true;
        }

        /// <summary>
        /// Slot-driven path. Init commands and PDOs are each generated into separate lists and
        /// written to the slave only when they differ from what it already holds, so an unchanged
        /// configuration leaves the existing settings as they are.
        /// </summary>
        public bool ReadAndActivatedV2()
        {
            // generate init commands
            var initCommands = new List<EcInfoCoEInitCommand>();
            // Init commands are generated into a separate list for comparison; the slave's
            // commands are replaced only when they differ from the generated set.
            _slave.GenerateInitCommands(_slave.XmlDataItem, initCommands);
            // When the generated init commands differ from the slave's current CoE init commands,
            // the old ones are removed before the generated ones are added, so they are replaced
            // rather than appended.
            if (!EcEniSlaveXml.InitCmdsEquals(_slave.Slave.SlaveConfig.Information.Mailbox.CoE.CoEInitCommands, initCommands))
            {
                _slave.RemoveInitCommands(_slave.XmlDataItem);
                _slave.AddGeneratedInitCommands(initCommands);
            }

            // create cfgData objects
            var slots = new List<uint>();
            var modules = new List<EcEniSlaveXml.XmlData.Module>();
            // For each pair, the ident numbers are parsed back from the entry's Values strings and
            // the first XmlData module with both numbers equal is taken. Pairs without such a
            // module are skipped, which keeps modules and slots index-aligned.
            foreach (KeyValuePair<EcEniSlaveXml.Slot, EcEniSlaveXml.ModuleEntry> kv in _slave.SlotModData.Pairs)
            {
                uint moduleIdentNumber = uint.Parse(kv.Value.Values[0]);
                uint subModuleIdentNumber = uint.Parse(kv.Value.Values[1]);

                EcEniSlaveXml.XmlData.Module module = null;
                foreach (EcEniSlaveXml.XmlData.Module el in _slave.XmlDataItem.Modules)
                {
                    if (el.ModuleIdentNumber != moduleIdentNumber)
                        continue;

                    if (el.SubModuleIdentNumber != subModuleIdentNumber)
                        continue;

                    module = el;
                    break;
                }

                if (module == null)
                    continue;

                modules.Add(module);
                // Slot numbers are zero-based: a slot with Index 0x1005 contributes 5.
                slots.Add(kv.Key.Index - 0x1000);
            }

            // AssignedSlots is read before and after CreateObject0X8002 rewrites it, so the old
            // and new slot strings can be compared when deciding whether to merge PDOs.
            string oldAssignedSlotsV2 = GetAssignedSlots();
            CreateObject0X8002(_slave.Slave, modules, slots);
            string newAssignedSlotsV2 = GetAssignedSlots();

            // generate PDOs
            var pdos = new List<EcInfoPdo>();
            _slave.GeneratePdos(_slave.XmlDataItem, pdos, true);
            _slave.GenerateModulePdos(_slave.XmlDataItem, modules, pdos, true);

            // The current PDOs and aliases are copied because the settings lists are cleared
            // below, while the merge still needs their previous contents.
            var prevPdos = new List<EcInfoPdo>();
            prevPdos.AddRange(_slave.Slave.SlaveConfig.Settings.InputPdos);
            prevPdos.AddRange(_slave.Slave.SlaveConfig.Settings.OutputPdos);
            var prevAliasList = new List<EcConfigVariableAlias>();
            prevAliasList.AddRange(_slave.Slave.SlaveConfig.Settings.AliasList);

            if (!EcEniSlaveXml.PdosEquals(prevPdos, pdos))
            {
                _slave.Slave.SlaveConfig.Settings.InputPdos.Clear();
                _slave.Slave.SlaveConfig.Settings.OutputPdos.Clear();
                _slave.Slave.SlaveConfig.Settings.AliasList.Clear();

                // Merges only when the new slot string starts with the old one, or when the old
                // one minus its last three characters starts with the new one; an empty old string
                // always qualifies. For example, slots 0,1,2 give "01 01 01". Adding slot 3 gives
                // "01 01 01 01", which starts with the old string. Dropping slot 2 gives "01 01",
                // which equals the trimmed old string. Any other change adds the generated PDOs
                // without merging.
                if (newAssignedSlotsV2.StartsWith(oldAssignedSlotsV2) ||
                    ((oldAssignedSlotsV2.Length > 3) && (oldAssignedSlotsV2.Substring(0, oldAssignedSlotsV2.Length - 3).StartsWith(newAssignedSlotsV2))))
                {
                    // The previous PDOs and copied aliases are passed together with the emptied
                    // settings alias list as the destination.
                    EcEniSlaveXml.MergeGeneratedPdos(prevPdos, pdos, prevAliasList, _slave.Slave.SlaveConfig.Settings.AliasList);
                }

                _slave.AddGeneratedPdos(_slave.XmlDataItem, pdos);
            }

            return true;
        }

        /// <summary>
        /// Appends one XmlData module for each slave variable that has a non-zero PdoEntryIndex and
        /// whose PDO index exists in the XML data. A variable is skipped when its PDO entry is
        /// found but has UseForInit false; if the entry is not found, the variable still counts. A
        /// variable without module info raises EErrSlaveCfgData through Notify and is skipped.
        /// </summary>
        public static void GenerateModuleMapping(EcEniSlave slave, List<EcEniSlaveXml.XmlData.Module> modules)
        {
            EcEniSlaveXml.XmlData.Item xmlItem = slave.XmlSlaveData.XmlDataItem;

            foreach (EcEniSlaveVariables.Variable variable in slave.VariablesData.Variables)
            {
                if (variable.PdoEntryIndex == 0)
                    continue;

                EcEniSlaveXml.XmlData.Pdo pdo = xmlItem.Pdos.Find(p => p.Index == variable.PdoIndex);
                if (pdo == null)
                    continue;

                EcEniSlaveXml.XmlData.PdoEntry pdoEntry = pdo.Entries.Find(e =>
                    variable.PdoEntryIndex == e.Index && variable.PdoEntrySubIndex == e.SubIndex);

                if (pdoEntry != null && !pdoEntry.UseForInit)
                    continue;

                EcEniSlaveXml.XmlData.Module module = xmlItem.GetModuleInfo(variable);
                if (module == null)
                {
                    slave.Device.AppInstance.EniEngine.Notify(EcEniEngineCode.EErrSlaveCfgData, slave.Name, variable.DataType, variable.Name);
                    continue;
                }

                modules.Add(module);
            }
        }

        /// <summary>
        /// Builds the cfgData byte image and writes it, the module and submodule counts and the
        /// assigned-slot string into the slave's dictionary sub-entries. Each sub-entry is written
        /// only if it exists.
        /// </summary>
        private static void CreateObject0X8002(EcEniSlave slave, List<EcEniSlaveXml.XmlData.Module> modules, List<uint> slots = null)
        {
            // The four fixed submodules always come first, with ReferenceNumber 0 to 3 and
            // SlotNumber and ApiNumber left at 0. As a result, GetData returns data here and
            // module records start at index 4.
            var cfgData = new CfgDataBuilder();

            // add EC master information module (module ident number depends on Host Controller Capabilities (Group2 bit 11) EnOS_ConfigCreate() => unclear)
            cfgData.SubModules.Add(new CfgDataBuilder.SubModule
            {
                ModuleIdentNumber = 4,    // 4 => ID-Number for Function Package EA1
                ReferenceNumber = 0,   // e.g. Slot number for normal modules (0 for module 0)
                SubModuleIdentNumber = 0x8000,
                SubSlotNumber = 0x8000, // e.g. 0x8001 for submodule 1
                TypeOfSubmodule = 2     // Input & Output
            });

            cfgData.SubModules.Add(new CfgDataBuilder.SubModule
            {
                ModuleIdentNumber = 4,    // 4 => ID-Number for Function Package EA1
                ReferenceNumber = 1,   // e.g. Slot number for normal modules (0 for module 0)
                SubModuleIdentNumber = 0x8001,
                SubSlotNumber = 0x8001, // e.g. 0x8001 for submodule 1
                TypeOfSubmodule = 4     // Pseudo Module Type depends on Host Controller Capabilities (Group2 bit 11) EnOS_ConfigCreate() => otherwise CompactFeature300000
            });
            cfgData.SubModules.Add(new CfgDataBuilder.SubModule
            {
                ModuleIdentNumber = 4,    // 4 => ID-Number for Function Package EA1
                ReferenceNumber = 2,   // e.g. Slot number for normal modules (0 for module 0)
                SubModuleIdentNumber = 0x8002,
                SubSlotNumber = 0x8002, // e.g. 0x8001 for submodule 1
                TypeOfSubmodule = 4     // Pseudo Module Type CompactFeatureb300000
            });

            cfgData.SubModules.Add(new CfgDataBuilder.SubModule
            {
                ModuleIdentNumber = 4,    // 4 => ID-Number for Function Package EA1
                ReferenceNumber = 3,   // e.g. Slot number for normal modules (0 for module 0)
                SubModuleIdentNumber = 0x00000001,
                SubSlotNumber = 0x00000001, // e.g. 0x8001 for submodule 1
                TypeOfSubmodule = 8     // Real Module
            });

            // create mapping between used  modules and their positions (with reserved position for master module above)
            ushort slotNumber = 1;
            // Modules take slot numbers from 1 and reference numbers from 4, after the four fixed
            // submodules. After the loop the counters hold the module count + 1 and the module
            // count + 4; three modules give 4 and 7, which are stored as NumberOfModules and
            // NumberOfSubmodules.
            ushort referenceNumber = 4; // count of subslots

            foreach (EcEniSlaveXml.XmlData.Module module in modules)
            {
                // An EOut module's size goes to DataLengthIn and an EIn module's size to
                // DataLengthOut, and the other length stays 0. Records follow list order, and the
                // slots list only feeds AssignedSlots.
                cfgData.SubModules.Add(new CfgDataBuilder.SubModule
                {
                    DataLengthIn = (uint)(module.Type == EcEniSlaveXml.XmlData.Module.EType.EOut ? module.Size : 0),
                    DataLengthOut = (uint)(module.Type == EcEniSlaveXml.XmlData.Module.EType.EIn ? module.Size : 0),
                    ModuleIdentNumber = module.ModuleIdentNumber,
                    ReferenceNumber = referenceNumber,
                    SlotNumber = slotNumber,
                    SubModuleIdentNumber = module.SubModuleIdentNumber,
                    SubSlotNumber = 1,
                    TypeOfSubmodule = 8
                });

                ++slotNumber;
                ++referenceNumber;
            }

            string assignedSlots = "";

            if (slots != null)
            {
                // One byte per possible slot marks assignment, so slot values must be below 256.
                var tmp = new byte[0x100];
                foreach (uint slot in slots)
                    tmp[slot] = 1;

                foreach (byte b in tmp)
                    assignedSlots += string.Format("{0:D2} ", b);
                // Each byte becomes "00 " or "01 ", and TrimEnd strips the trailing zeros and
                // blanks. Slots 0 and 2 give "01 00 01", and an empty slot list gives "".
                assignedSlots = assignedSlots.TrimEnd(new char[] { '0', ' ' });
            }
            var subEntry = slave.XmlSlaveData.GetDictionarySubEntry("NumberOfModules");
            if (subEntry != null)
                slave.XmlSlaveData.SetValueAsString(subEntry, slotNumber.ToString(CultureInfo.InvariantCulture));
            subEntry = slave.XmlSlaveData.GetDictionarySubEntry("NumberOfSubmodules");
            if (subEntry != null)
                slave.XmlSlaveData.SetValueAsString(subEntry, referenceNumber.ToString(CultureInfo.InvariantCulture));
            subEntry = slave.XmlSlaveData.GetDictionarySubEntry("AssignedSlots");
            if (subEntry != null)
                slave.XmlSlaveData.SetValueAsString(subEntry, assignedSlots);

            // put data into 0x8002:1..14 or create an error message if too long
            var bytes = cfgData.GetData();
            // The image is split into ceil(length / 816) chunks, each holding at most 17 records
            // of 48 bytes. For example, 7 records (336 bytes) give one chunk, and 20 records (960
            // bytes) give two chunks of 816 and 144 bytes.
            int numEntries = (bytes.Length + 816 - 1) / 816;
            int totalLength = bytes.Length;
            // At least 14 sub-entries, CfgData8002 to CfgData800F, are visited, because the index
            // is formatted as hex (i = 8 gives CfgData800A). Sub-entries past the last chunk are
            // set to the empty string.
            for (int i = 0; i < Math.Max(14, numEntries); i++)
            {
                subEntry = slave.XmlSlaveData.GetDictionarySubEntry(string.Format("CfgData800{0:X}", 2 + i));
                if (subEntry != null)
                {
                    string s = "";
                    if (numEntries > i)
                    {
                        // Each chunk has a two-byte header, so its buffer is 818 bytes when more
                        // than 816 bytes remain and the remaining length + 2 otherwise.
                        byte[] b = new byte[totalLength > 816 ? 818 : totalLength + 2];

                        // The low header byte holds the record count times 15, which
                        // CfgDataBuilder.SetData divides back by 15. A full chunk gives 17 * 15 =
                        // 255, the largest value that can occur.
                        int dataAvailable = ((b.Length - 2)/48)*15;
                        b[0] = (byte) (dataAvailable > 255 ? 255 : dataAvailable);
                        b[1] = 0;

                        // Copies this chunk from offset 816 * i, and totalLength then drops by the
                        // chunk's payload so the next buffer is sized from what remains.
                        Array.Copy(bytes, 816*i, b, 2, b.Length - 2);
                        s = EcTypeConverter.ConvertByteArrayToString(b);
                        totalLength -= b.Length - 2;
                    }
                    slave.XmlSlaveData.SetValueAsString(subEntry, s);
                }
            }
        }

        /// <summary>
        /// Returns the stored AssignedSlots string, or "" when the slave has no such sub-entry.
        /// </summary>
        string GetAssignedSlots()
        {
            var subEntry = _slave.Slave.XmlSlaveData.GetDictionarySubEntry("AssignedSlots");
            if (subEntry != null)
                return _slave.Slave.XmlSlaveData.GetValueAsString(subEntry);
            return "";
        }

        /// <summary>
        /// Holds submodule descriptors and converts them to and from a flat little-endian byte
        /// image. Each record takes 48 bytes: 28 bytes of fields followed by 20 zero bytes.
        /// </summary>
        private class CfgDataBuilder
        {
            public List<SubModule> SubModules { get; private set; }

            public CfgDataBuilder()
            {
                SubModules = new List<SubModule>();
            }

            /// <summary>
            /// Returns null when there are no submodules; otherwise it returns one 48-byte record
            /// per submodule in list order, without any header.
            /// </summary>
            public byte[] GetData()
            {
                if (SubModules.Count == 0)
                    return null;

                using (var bw = new BinaryWriter(new MemoryStream()))
                {
                    foreach (SubModule subModule in SubModules)
                    {
                        bw.Write(subModule.ApiNumber);
                        bw.Write(subModule.SlotNumber);
                        bw.Write(subModule.SubSlotNumber);
                        bw.Write(subModule.ModuleIdentNumber);
                        bw.Write(subModule.SubModuleIdentNumber);
                        bw.Write(subModule.DataLengthIn);
                        bw.Write(subModule.DataLengthOut);
                        bw.Write(subModule.ReferenceNumber);
                        bw.Write(subModule.TypeOfSubmodule);
                        bw.Write(new byte[20]);
                    }
                    if (bw.BaseStream.Length == 0)
                        return null;
                    return ((MemoryStream)bw.BaseStream).ToArray();
                }
            }

            /// <summary>
            /// Picks the converter by whether the text contains a blank, so both blank-separated
            /// and unseparated text are accepted.
            /// </summary>
            public void SetData(string s)
            {
                SetData(s.IndexOf(' ') != -1 ? EcTypeConverter.ConvertStringToByteArray(s) : EcTypeConverter.ConvertStringToByteArrayNoBlanks(s));
            }

            /// <summary>
            /// Expects the two-byte header written by CreateObject0X8002, whose value divided by 15
            /// is the record count (105 gives 7). Existing submodules are cleared first, and
            /// reading stops when fewer than 48 bytes remain, so a short buffer yields fewer
            /// submodules instead of a read past the end.
            /// </summary>
            public void SetData(byte[] data)
            {
                using (var br = new BinaryReader(new MemoryStream(data)))
                {
                    SubModules.Clear();

                    uint n = br.ReadUInt16() / 15u;
                    for (int i = 0; i < n; i++)
                    {
                        if (br.BaseStream.Position + 48 > br.BaseStream.Length)
                            break;

                        var subModule = new SubModule();
                        subModule.ApiNumber = br.ReadUInt32();
                        subModule.SlotNumber = br.ReadUInt16();
                        subModule.SubSlotNumber = br.ReadUInt16();
                        subModule.ModuleIdentNumber = br.ReadUInt32();
                        subModule.SubModuleIdentNumber = br.ReadUInt32();
                        subModule.DataLengthIn = br.ReadUInt32();
                        subModule.DataLengthOut = br.ReadUInt32();
                        subModule.ReferenceNumber = br.ReadUInt16();
                        subModule.TypeOfSubmodule = br.ReadUInt16();
                        br.ReadBytes(20);

                        SubModules.Add(subModule);
                    }
                }
            }

            /// <summary>
            /// Returns true when both lists have the same length and the submodules at each
            /// position match field by field. Order matters, and both arguments must be non-null.
            /// </summary>
            public static bool Equals(CfgDataBuilder cfgData1, CfgDataBuilder cfgData2)
            {
                if (cfgData1.SubModules.Count != cfgData2.SubModules.Count)
                    return false;

                for (int i = 0; i < cfgData1.SubModules.Count; i++)
                {
                    if (!SubModule.Equals(cfgData1.SubModules[i], cfgData2.SubModules[i]))
                        return false;
                }
                return true;
            }

            public class SubModule
            {
                public uint ApiNumber { get; set; }
                public ushort SlotNumber { get; set; }
                public ushort SubSlotNumber { get; set; }
                public uint ModuleIdentNumber { get; set; }
                public uint SubModuleIdentNumber { get; set; }
                public uint DataLengthIn { get; set; }
                public uint DataLengthOut { get; set; }
                public ushort ReferenceNumber { get; set; }
                public ushort TypeOfSubmodule { get; set; }

                /// <summary>
                /// Compares all nine fields; the 20 padding bytes are not stored and play no part.
                /// </summary>
                public static bool Equals(SubModule subModule1, SubModule subModule2)
                {
                    if (subModule1.ApiNumber != subModule2.ApiNumber)
                        return false;

                    if (subModule1.SlotNumber != subModule2.SlotNumber)
                        return false;

                    if (subModule1.SubSlotNumber != subModule2.SubSlotNumber)
                        return false;

                    if (subModule1.ModuleIdentNumber != subModule2.ModuleIdentNumber)
                        return false;

                    if (subModule1.SubModuleIdentNumber != subModule2.SubModuleIdentNumber)
                        return false;

                    if (subModule1.DataLengthIn != subModule2.DataLengthIn)
                        return false;

                    if (subModule1.DataLengthOut != subModule2.DataLengthOut)
                        return false;

                    if (subModule1.ReferenceNumber != subModule2.ReferenceNumber)
                        return false;

                    if (subModule1.TypeOfSubmodule != subModule2.TypeOfSubmodule)
                        return false;

                    return true;
                }
            }
        }

        /// <summary>
        /// Regenerates the modules section of the XML file from ENI files in dir. A file is used
        /// only if it imports, has a slave at address 1009 and carries a CoE init command for index
        /// 0x8002; other files are skipped.
        /// </summary>
        public static void GenerateModulesInEl66310010Xml(string dir, string xml)
        {
            // Keys are the type tokens accepted in file names; any other token makes the += below
            // throw KeyNotFoundException. Each value collects the XML fragments for that token.
            var types = new Dictionary<string, string>();
            types.Add("BYTE", "");
            types.Add("WORD", "");
            types.Add("DWORD", "");
            types.Add("FLOAT32", "");

            foreach (string fn in Directory.GetFiles(dir))
            {
                var f = new EcEniFile(null, null);
                var d = new EcEniDevice(f, null);
                if (!d.ImportEni(fn))
                    continue;

                var es = d.Slaves.FirstOrDefault(s => s.Address == 1009);
                if (es == null)
                    continue;

                var initCmd = es.CoeData.InitCmds.FirstOrDefault(c => c.Index == 0x8002);
                if (initCmd == null)
                    continue;

                // fetch props from cfgData
                var cfgData = new CfgDataBuilder();
                cfgData.SetData(initCmd.Data);

                // Index 4 is the first record after four leading ones, where CreateObject0X8002
                // places the first module. A command with fewer than five records throws
                // ArgumentOutOfRangeException.
                var subModule = cfgData.SubModules[4];

                // The file name needs at least three blank-separated parts. "007 WORD IN" gives id
                // "7", tp "WORD" and dir2 "IN"; an id of "000" trims to an empty string.
                var p = Path.GetFileNameWithoutExtension(fn).Split(new char[] { ' ' });
                string id = p[0].TrimStart(new char[] {'0'});
                string tp = p[1];
                string dir2 = p[2];

                // fetch module type
                string type = tp;
                // Type tokens are mapped to the DataType names used in Groups; BYTE passes through
                // unchanged.
                if (tp.Equals("WORD"))
                    type = "UINT";
                if (tp.Equals("DWORD"))
                    type = "UDINT";
                if (tp.Equals("FLOAT32"))
                    type = "REAL";

                string xmld = "";
                xmld += string.Format("    <module Name=\"{0} {1}\" TypeName=\"{2}\">\n", id, tp, dir2);
                xmld += string.Format("      <ModuleIdentNumber>#x{0:X8}</ModuleIdentNumber>\n", subModule.ModuleIdentNumber);
                xmld += string.Format("      <SubModuleIdentNumber>#x{0:X8}</SubModuleIdentNumber>\n", subModule.SubModuleIdentNumber);
                // Only the direction "IN" gives type 1 and takes its size from DataLengthOut; any
                // other direction gives 0 and DataLengthIn.
                xmld += string.Format("      <type>{0}</type>\n", dir2.Equals("IN") ? 1 : 0);
                xmld += string.Format("      <datatype>{0}</datatype>\n", type);
                xmld += string.Format("      <size>{0}</size>\n", dir2.Equals("IN") ? subModule.DataLengthOut : subModule.DataLengthIn);
                xmld += string.Format("    </module>\n");
                types[tp] += xmld;
            }

            var text = "";
            // Lines before the first one containing "<modules>" are kept. That line and everything
            // after it are replaced by the regenerated section and a closing xmlslave tag.
            var lns = File.ReadAllLines(xml);
            foreach (string l in lns)
            {
                if (l.Contains("<modules>"))
                    break;
                text = text + l + "\n";
            }

            text += "  <modules>\n";

            foreach (string key in types.Keys)
            {
                text += string.Format("    <!-- {0} -->\n", key);
                text += types[key];
            }

            text += "  </modules>\n";
            text += "</xmlslave>\n";
            // Lines are built with "\n" and converted to the platform newline only on writing.
            File.WriteAllText(xml, text.Replace("\n", Environment.NewLine));
        }

        /// <summary>
        /// Eight groups, one for each direction and data type. Groups named Input have IsInput
        /// false and so collect EOut modules, while the Output groups collect EIn modules. Each
        /// group name is appended to the names of its entries.
        /// </summary>
        private static readonly Group[] Groups = new[]
        {
            new Group { Name = "BYTE Input",   IsInput = false, DataType = "BYTE" },
            new Group { Name = "WORD Input",   IsInput = false, DataType = "UINT" },
            new Group { Name = "DWORD Input",  IsInput = false, DataType = "UDINT" },
            new Group { Name = "FLOAT32 Input", IsInput = false, DataType = "REAL" },
            new Group { Name = "BYTE Output",  IsInput = true, DataType = "BYTE" },
            new Group { Name = "WORD Output",  IsInput = true, DataType = "UINT" },
            new Group { Name = "DWORD Output", IsInput = true, DataType = "UDINT" },
            new Group { Name = "FLOAT32 Output", IsInput = true, DataType = "REAL" },
        };

        /// <summary>
        /// Filter used to build the module catalog: IsInput chooses between EIn and EOut modules,
        /// and DataType must equal the module's DataType string.
        /// </summary>
        private class Group
        {
            public string Name { get; set; }
            public bool IsInput { get; set; }
            public string DataType { get; set; }
        }
    }
}
