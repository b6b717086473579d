using System.Collections.Generic;
using System.Linq;
using static EcEniEngine.EcEniSlaveVariables;
using static EcEniEngine.EcEniSlaveXml.XmlData;
using System;
using System.Text.RegularExpressions;
#if MasterSide
using EcDataExchange;
#endif

namespace EcEniEngine  {
    internal class EcEniSlaveXmlEl67310010 : EcEniSlaveXml.XmlSlave {
        private readonly EcEniSlaveXml _slave;

        public EcEniSlaveXmlEl67310010(EcEniSlaveXml slave) {
            _slave = slave;
        }

        private bool HasSlotModuleSupport() {
            string val = _slave.FindValueByDictionary(0x1, 0x1);
            if(val != null && val.Equals("1")) return true;

            if(_slave.SlotModData.Pairs.Count > 0) {
                _slave.Write(0x1, 0x1, "1", true);
                return true;
            }
            return false;
        }

        public override bool IsActivated() {
            string val = _slave.FindValueByDictionary(0x1, 0x0);
            return val != null && val.Equals("1");
        }

        public override bool Read() {
            _slave.Features.Add(EcEniSlaveXml.EFeature.EGeneralSettings);
            _slave.Features.Add(EcEniSlaveXml.EFeature.EModuleSortOrder);
            _slave.Features.Add(EcEniSlaveXml.EFeature.ESlotModuleAssignment);
            _slave.Features.Add(EcEniSlaveXml.EFeature.EFixedPdos);
            _slave.Features.Add(EcEniSlaveXml.EFeature.ERenamePdos);

            // If no slots are defined we generate them here!
            if (_slave.XmlDataItem.Dictionary.All(d => d.Index != 0x1000)) {
                for (uint i = 0; i < 256; i++) {
                    // Since this information can´t be read from the .xml, we generate it in the engine
                    DictionaryEntry entry = new DictionaryEntry { 
                        Index = 0x1000 + i, 
                        Name = string.Format("Terminal {0}",i),
                        Visible = false
                    };
                    entry.SubEntries.Add(new DictionarySubEntry {
                        Parent = entry,
                        Name = "ModuleIdentNumber",
                        Type = "UINT32",
                        BitSize = 32, Access = "rw",
                        DefaultValue = "0",
                        Enum = "",Visible = false
                    });
                    entry.SubEntries.Add(new DictionarySubEntry {
                        Parent = entry,
                        Name = "SubModuleIdentNumber",
                        Type = "UINT32",
                        BitSize = 32, Access = "rw",
                        DefaultValue = "0",
                        Enum = "",Visible = false
                    });

                    _slave.XmlDataItem.Dictionary.Add(entry);
                }
            }
            return true;
        }

        public override void ReadSlotModData() {
            // Use the copy from the cache if there is one
            var typeData = EcEniSlaveXml.SlaveTypeCache.Instance.GetAsSlotModules(_slave.Slave.Type);
            if (null == typeData) {
                string type = _slave.Slave.Type;
                // Get all slots
                var slots = new List<EcEniSlaveXml.Slot>();
                for (uint i = 0; i < 256; i++) {
                    var slot = new EcEniSlaveXml.Slot {
                        Data = i,
                        Index = 0x1000 + i,
                        Name = string.Format("{0:D3}: Terminal", i)
                    };
                    slots.Add(slot);
                }

                // Generate all module entries
                var moduleEntriesToId = new Dictionary<uint,EcEniSlaveXml.ModuleEntry>();
                var modules = new List<EcEniSlaveXml.Module>();
                foreach (Group group in Groups) {
                    var module = new EcEniSlaveXml.Module {Name = group.Name};

                    var moduleEntries = new List<EcEniSlaveXml.ModuleEntry>();
                    foreach (EcEniSlaveXml.XmlData.Module m in _slave.XmlDataItem.Modules) {
                        if (group.IsInput) { // Is module Slave-In/Master-Out?
                            if (m.Type != EcEniSlaveXml.XmlData.Module.EType.EIn) continue;
                        } else { // Is module Slave-Out/Master-In?
                            if (m.Type != 0) continue;
                        }

                        if (!m.DataType.Equals(group.DataType)) continue;

                        var moduleEntry = new EcEniSlaveXml.ModuleEntry {
                            Data = m, Name = m.Name.Replace("BYTE", "").Replace("WORD", "") + group.Name,
                            Values = new[] {m.ModuleIdentNumber.ToString(),m.SubModuleIdentNumber.ToString()}
                        };
                        moduleEntries.Add(moduleEntry);
                        var keyname = (m.ModuleIdentNumber << 16 | m.SubModuleIdentNumber);
                        moduleEntriesToId.Add(keyname,moduleEntry);
                    }

                    if (moduleEntries.Count == 0) continue;

                    module.ModuleEntries = moduleEntries.AsReadOnly();
                    modules.Add(module);
                }
                var assignableModules = new EcEniSlaveXml.SlaveTypeCache.SlotModules {
                    Slots = slots, Modules = modules, ModuleEntriesToId = moduleEntriesToId
                };
                EcEniSlaveXml.SlaveTypeCache.Instance.Set(type, assignableModules);
                typeData = assignableModules;
            }
            _slave.SlotModData.Slots = typeData.Slots.AsReadOnly();
            _slave.SlotModData.Modules = typeData.Modules.AsReadOnly();

            // Get the values from the .xml
            var pairs = new Dictionary<EcEniSlaveXml.Slot, EcEniSlaveXml.ModuleEntry>();
            for (uint i = 0; i < 256; i++) {
                var slot = _slave.SlotModData.Slots.FirstOrDefault(s => (uint)s.Data == i);
                if (slot == null) continue;

                string moduleIdentNumber = _slave.FindValue(0x1000 + i, 0x0);
                if (string.IsNullOrEmpty(moduleIdentNumber)) continue;

                string subModuleIdentNumber = _slave.FindValue(0x1000 + i, 0x1);
                if (string.IsNullOrEmpty(subModuleIdentNumber)) continue;

                var imoduleIdentNumber = uint.Parse(moduleIdentNumber);
                var isubModuleIdentNumber = uint.Parse(subModuleIdentNumber);
                            
                var iasid = (imoduleIdentNumber << 16 | isubModuleIdentNumber);
                if(typeData.ModuleEntriesToId.ContainsKey(iasid)) {
                    pairs.Add(slot,typeData.ModuleEntriesToId[iasid]);
                }
            }

            _slave.SlotModData.Pairs = pairs;
        }

        public override bool ReadAndActivated() {
            if (HasSlotModuleSupport()) return ReadAndActivatedV2();
            else return ReadAndActivatedV1();
        }

        public bool ReadAndActivatedV1() {
            _slave.GeneratePdos(_slave.XmlDataItem);

            // Create a module list
            var modules = new List<Module>();

            // Generate currently used module mapping
            GenerateModuleMapping(_slave.Slave,modules);

            // Write module maping to .xml
            UpdateCfgData(modules);

            _slave.GenerateInitCommands(_slave.XmlDataItem);

            return true;
        }

        public bool ReadAndActivatedV2() {
            // Set init commands
            var initCmds = new List<EcInfoCoEInitCommand>();
            _slave.GenerateInitCommands(_slave.XmlDataItem, initCmds);

            if (!EcEniSlaveXml.InitCmdsEquals(_slave.Slave.SlaveConfig.Information.Mailbox.CoE.CoEInitCommands, initCmds)) {
                // Init commands have changed
                _slave.RemoveInitCommands(_slave.XmlDataItem);
                _slave.AddGeneratedInitCommands(initCmds);
            }
            // Set module mapping
            var slots = new List<uint>();
            var modules = new List<Module>();
            foreach(var slot in _slave.SlotModData.Pairs) {
                var moduleIdentNumber = uint.Parse(slot.Value.Values[0]);
                var subModuleIdentNumber = uint.Parse(slot.Value.Values[1]);
                Module module = null;
                foreach (var m in _slave.XmlDataItem.Modules) {
                    if (m.ModuleIdentNumber != moduleIdentNumber) continue;
                    if (m.SubModuleIdentNumber != subModuleIdentNumber) continue;
                    module = m;
                    break;
                }
                if(module == null) continue;
                modules.Add(module);
                // Slot offset must be subtracted since ids always start at zero
                slots.Add((uint)(slot.Key.Index - 0x1000));
            }

            var oldSlots = GetAssignedSlots();
            BuildCfgData(_slave.Slave,modules,slots);
            var newSlots = GetAssignedSlots();

            // Set PDO list
            // Generate currently active pdos
            var active = new List<EcInfoPdo>();
            _slave.GeneratePdos(_slave.XmlDataItem,active,true);

            // Generate module pdos
            _slave.GenerateModulePdos(_slave.XmlDataItem,modules,active);

            // Filter out pdos with no size
            active.RemoveAll(p => p.BitLen == 0);

            var pdos = new List<EcInfoPdo>();
            pdos.AddRange(_slave.Slave.SlaveConfig.Settings.InputPdos);
            pdos.AddRange(_slave.Slave.SlaveConfig.Settings.OutputPdos);

            var vars = new List<EcConfigVariableAlias>();
            vars.AddRange(_slave.Slave.SlaveConfig.Settings.AliasList);

            if (!EcEniSlaveXml.PdosEquals(pdos,active)) {
                // The pdos have changed
                _slave.Slave.SlaveConfig.Settings.InputPdos.Clear();
                _slave.Slave.SlaveConfig.Settings.OutputPdos.Clear();
                _slave.Slave.SlaveConfig.Settings.AliasList.Clear();
                if(newSlots.StartsWith(oldSlots) ||
                   (oldSlots.Length > 3 && oldSlots.Substring(0,oldSlots.Length - 3).StartsWith(newSlots)))
                    EcEniSlaveXml.MergeGeneratedPdos(pdos,active,vars,_slave.Slave.SlaveConfig.Settings.AliasList);
                _slave.AddGeneratedPdos(_slave.XmlDataItem,active);
            }
            return true;
        }

        private static readonly Group[] Groups = {
            new Group { Name = "BYTE Slave-In/Master-Out", IsInput = true, DataType = "BYTE" },
            new Group { Name = "WORD Slave-In/Master-Out", IsInput = true, DataType = "UINT"},
            new Group { Name = "BYTE Slave-Out/Master-In", IsInput = false, DataType = "BYTE" },
            new Group { Name = "WORD Slave-Out/Master-In", IsInput = false, DataType = "UINT"}
        };

        private class Group {
            public string Name { get; set; }
            public bool IsInput { get; set; }
            public string DataType { get; set; }
        }

        private static void BuildCfgData(EcEniSlave slave,List<Module> modules,List<uint> slots = null) {
            // Build module mapping
            string cfgData = string.Empty;
            foreach (Module module in modules) {
                cfgData += ((module.SubModuleIdentNumber == 0)
                             ? string.Format("{0:X02}", module.ModuleIdentNumber)
                             : string.Format("{0:X02} {1:X02}", module.ModuleIdentNumber, 
                                                                module.SubModuleIdentNumber)) + " ";
            }
            cfgData = cfgData.Trim();
            string assignedSlots = "";
            byte[] assignedSlot = new byte[256];
            foreach(uint slot in slots) { assignedSlot[slot] = 1; }
            foreach (byte assign in assignedSlot) assignedSlots += string.Format("{0:D2} ", assign);
            assignedSlots = assignedSlots.TrimEnd(new char[] {'0',' '});

            var cfgDataEntry = slave.XmlSlaveData.GetDictionarySubEntry("CfgData");
            if (cfgDataEntry != null) {
                var current = slave.XmlSlaveData.GetValueAsString(cfgDataEntry);
                if (!current.Equals(cfgData))
                    slave.XmlSlaveData.SetValueAsString(cfgDataEntry, cfgData);
            }
            cfgDataEntry = slave.XmlSlaveData.GetDictionarySubEntry("AssignedSlots");
            if (cfgDataEntry != null)
                slave.XmlSlaveData.SetValueAsString(cfgDataEntry, assignedSlots);
        }

        private static void PatchSortingOrder(EcEniSlave slave, uint indx) {
            // in beckhoff ctframwork, probably by introducing new cfgdata with slot support, 
            // the sorting order can not be found for ai/ao for each slots
            var touchedWithoutsortingOrder = slave.VariablesData.Variables.Where(o=>o.PdoIndex == indx && o.SortingOrder == 0 && o.PdoEntry != null && o.PdoEntry.RootVarName != null).ToList();
            if(touchedWithoutsortingOrder.Count > 0) {
                uint maxSortingOrder = 0;
                foreach (EcEniSlaveVariables.Variable variable in slave.VariablesData.Variables.Where(x=>maxSortingOrder<x.SortingOrder)) maxSortingOrder = variable.SortingOrder;
                maxSortingOrder++;
                uint nSortingOrder = maxSortingOrder;
                foreach (var variable in touchedWithoutsortingOrder) {
                    variable.SortingOrder = nSortingOrder++;
                }
            }
        }

        private void UpdateCfgData(List<Module> modules) {
            // build module mapping
            string cfgData = string.Empty;
            foreach(Module module in modules) {
                cfgData += ((module.SubModuleIdentNumber == 0)
                             ? string.Format("{0:X02}", module.ModuleIdentNumber)
                             : string.Format("{0:X02} {1:X02}", module.ModuleIdentNumber, 
                                                                module.SubModuleIdentNumber)) + " ";
            }
            cfgData = cfgData.Trim();

            // write settings to .xml
            var cfgDataEntry = _slave.GetDictionarySubEntry("CfgData");
            if(cfgDataEntry != null) _slave.SetValueAsString(cfgDataEntry,cfgData);
        }

        public static void GenerateModuleMapping(EcEniSlave slave,List<Module> modules) {
            // Get the device properties
            Item item = slave.XmlSlaveData.XmlDataItem;

            // in order to avoid BECO suggestion set same sortingorder onward, patch mapping with to sortingorder
            PatchSortingOrder(slave, 0x1600);
            PatchSortingOrder(slave, 0x1A00);


            // fix sorting order and create the cfgdata
            var variables = slave.VariablesData.Variables.Where(o => o.SortingOrder != 0).ToList();

            // generate mapping
            variables.Sort((x, y) => x.SortingOrder.CompareTo(y.SortingOrder));
            foreach(var variable in variables) {
                if (variable.PdoEntryIndex == 0) continue;
                var pdo = item.Pdos.Find(p => p.Index == variable.PdoIndex);
                if(pdo == null) continue;
                if(!pdo.CfgData) continue;
                var module = item.GetModuleInfo(variable);
                if(module == null) {
                    // return error
                    slave.Device.AppInstance.EniEngine.Notify(EcEniEngineCode.EErrSlaveCfgData,
                                                              new object[]{slave.Name,variable.DataType,variable.Name});
                }else modules.Add(module);
            }
        }

        private string GetAssignedSlots() {
            var dictionaryEntry = _slave.Slave.XmlSlaveData.GetDictionarySubEntry("AssignedSlots");
            if (dictionaryEntry != null)
                return _slave.Slave.XmlSlaveData.GetValueAsString(dictionaryEntry);
            return "";
        }
    }
}
