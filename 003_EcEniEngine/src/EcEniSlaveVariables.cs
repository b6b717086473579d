/*
 * Turns a slave's PDO configuration into a flat list of named process variables and aliases, and
 * edits that configuration when variables or aliases are added, renamed, moved or deleted. Read
 * rebuilds Variables from the dependency PDO list, joining consecutive entries that share a root
 * variable name into one variable, and rebuilds AliasList from the dependency alias list. Variable
 * edits rebuild a PDO's entry list, strip and re-insert padding entries, and pass the list to
 * Slave.PdosData.Write. Alias edits change the alias list in the slave settings, then call
 * Slave.Device.UpdateDependencies unless told to skip it. None of the editing methods call Read,
 * so Variables and AliasList show the state of the last Read; CanMoveVariable, CalculatePdoOffset
 * and the fallback path of MoveVariable rely on that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EcResources.Logger;

namespace EcEniEngine
{
    /// <summary>
    /// Holds the variable and alias view of one slave; instances come only from Create, and the
    /// lists stay empty until Read runs.
    /// </summary>
    public class EcEniSlaveVariables
    {
        /// <summary>
        /// Label that GetMsuInfo returns when no sync unit pair matches the variable's slave;
        /// GetMsuInfo also uses it as a marker that no pair has been seen yet.
        /// </summary>
        public const string DefaultGroupInfo = @"Id 0: Default 0";

        /// <summary>
        /// Owning slave, set once by the constructor; every method reads its configuration and PDO
        /// data through it.
        /// </summary>
        public EcEniSlave Slave { get; protected set; }

        /// <summary>
        /// Rebuilt from scratch by each Read; a variable split over several PDO entries appears
        /// here once, with the summed size.
        /// </summary>
        public List<Variable> Variables { get; protected set; }

        /// <summary>
        /// Snapshot built by Read from the dependency alias list; AddAlias, EditAlias and
        /// DeleteAlias change the settings list, not this one.
        /// </summary>
        public List<AliasVariable> AliasList { get; protected set; }

        #region Create, Read

        /// <summary>
        /// Private, so callers go through Create, which checks the slave argument first.
        /// </summary>
        private EcEniSlaveVariables(EcEniSlave slave)
        {
            Slave = slave;
            Variables = new List<Variable>();
            AliasList = new List<AliasVariable>();
        }

        public static EcEniSlaveVariables Create(EcEniSlave slave)
        {
            // When the assertion helper reports the check as failed, Create returns null instead
            // of an instance, so callers must handle a null result.
            if (InternalError.AssertArgument(slave != null, @"EcEniSlaveVariables: slave is null!")) return null;

            var slaveVariables = new EcEniSlaveVariables(slave);
            return slaveVariables;
        }

        /// <summary>
        /// Always returns true. Variables is cleared first, so with no dependency PDO list it stays
        /// empty, while AliasList is only cleared and refilled inside that branch and otherwise
        /// keeps its old entries.
        /// </summary>
        public bool Read()
        {
            Variables.Clear();

            // Traverse all PDOs
            var pdoList = Slave.SlaveConfig.Dependency.ProcessData.PdoList;

            if (pdoList != null)
            {
                foreach (var depPdo in pdoList)
                {
                    // PDOs without a sync manager assignment give no variables.
                    if (depPdo == null || depPdo.Information.Sm == null) continue;

                    // Sorting by bit offset makes the segments of a split variable come in order,
                    // which the joining below depends on.
                    var pdoEntries = depPdo.PdoEntries.OrderBy(o => o.BitOffs).ToList();

                    // The variable being assembled; it is added to Variables only when an entry
                    // that starts a new variable arrives, or after the loop.
                    Variable lastVar = null;

                    // Traverse all entry PDOs
                    foreach (var entryPdo in pdoEntries)
                    {
                        if (entryPdo == null) continue;

                        // Read first entry var
                        if (lastVar == null)
                        {
                            // Path is empty when the slave has no custom name, otherwise
                            // "CustomName.PdoName.". A null Datatype marks the entry as an
                            // alignment entry, which is how padding entries are built in this
                            // class.
                            lastVar = new Variable(this)
                            {
                                Path = String.IsNullOrEmpty(Slave.SlaveConfig.Settings.CustomName) ? "" : Slave.SlaveConfig.Settings.CustomName + "." + depPdo.Information.Name + ".",
                                Name = entryPdo.Information.Name,
                                CustomName = entryPdo.Information.CustomProcessVariableName,
                                Comment = entryPdo.Information.Comment,
                                Offset = entryPdo.BitOffs,
                                Size = entryPdo.Information.BitLen,
                                DataType = entryPdo.Information.Datatype,
                                IsInput = depPdo.Information.Type == EcPdoType.EInput,
                                IsAlignmentEntry = entryPdo.Information.Datatype == null,
                                PdoIndex = depPdo.Information.Index,
                                PdoEntryIndex = entryPdo.Information.Index,
                                PdoEntrySubIndex = entryPdo.Information.Subindex ?? 0,
                                Pdo = Slave.PdosData.FindPdo(depPdo.Information, depPdo.Information.Type == EcPdoType.EOutput),
                                PdoEntry = Slave.PdosData.FindPdoEntry(depPdo.Information, entryPdo.Information, depPdo.Information.Type == EcPdoType.EOutput),
                                SortingOrder = entryPdo.Information.SortingOrder
                            };
                            continue;
                        }

                        // Is current var same as assembled one? Then assemble those, otherwise run with new one.
                        if (lastVar.Name == null || String.IsNullOrEmpty(entryPdo.Information.RootVarName) || (lastVar.Name != entryPdo.Information.Name && lastVar.Name != entryPdo.Information.RootVarName))
                        {
                            Variables.Add(lastVar);

                            lastVar = new Variable(this)
                            {
                                Path = String.IsNullOrEmpty(Slave.SlaveConfig.Settings.CustomName) ? "" : Slave.SlaveConfig.Settings.CustomName + "." + depPdo.Information.Name + ".",
                                Name = entryPdo.Information.Name,
                                CustomName = entryPdo.Information.CustomProcessVariableName,
                                Comment = entryPdo.Information.Comment,
                                Offset = entryPdo.BitOffs,
                                Size = entryPdo.Information.BitLen,
                                DataType = entryPdo.Information.Datatype,
                                IsInput = depPdo.Information.Type == EcPdoType.EInput,
                                IsAlignmentEntry = entryPdo.Information.Datatype == null,
                                PdoIndex = depPdo.Information.Index,
                                PdoEntryIndex = entryPdo.Information.Index,
                                PdoEntrySubIndex = entryPdo.Information.Subindex ?? 0,
                                Pdo = Slave.PdosData.FindPdo(depPdo.Information, depPdo.Information.Type == EcPdoType.EOutput),
                                PdoEntry = Slave.PdosData.FindPdoEntry(depPdo.Information, entryPdo.Information, depPdo.Information.Type == EcPdoType.EOutput),
                                SortingOrder = entryPdo.Information.SortingOrder
                            };
                            continue;
                        }

                        // If assembling current var, and it's from simple entry PDO, then assembling now it should go as whole variable
                        // Fix for: VariablesAligment16Bit, but every variable pdoEntry had to be touched.
                        if (lastVar.PdoEntry != null && entryPdo.Information.RootVarName == lastVar.PdoEntry.RootVarName)
                            lastVar.Size += entryPdo.Information.BitLen;
                    }

                    // Add last value
                    if (lastVar != null)
                        Variables.Add(lastVar);
                }

                // Again with Alias
                AliasList.Clear();
                // Relative-offset aliases keep their own BitOffset as AbsoluteOffset; other
                // aliases take the offset held on the dependency alias.
                foreach (var depAlias in Slave.SlaveConfig.Dependency.AliasList)
                {
                    var aliasVariable = new AliasVariable()
                    {
                        PdoIndex = depAlias.Information.PdoIndex,
                        PdoEntryIndex = depAlias.Information.PdoEntryIndex,
                        PdoEntrySubIndex = depAlias.Information.PdoEntrySubIndex,
                        FullName = depAlias.Name,
                        Name = depAlias.Information.Name,
                        AbsoluteOffset = depAlias.Information.IsRelativeOffset ? depAlias.Information.BitOffset : depAlias.Offset,
                        Size = depAlias.Information.BitSize,
                        IsOutput = depAlias.Information.IsOutput,
                        IsRelativeOffset = depAlias.Information.IsRelativeOffset,
                    };

                    AliasList.Add(aliasVariable);
                }
            }

            return true;
        }
        #endregion Create, Read

        #region Parse

        /// <summary>
        /// Builds the sync unit label for a variable's slave. Each generated sync unit pair with
        /// the slave's address counts, filtered by the PDO's sync unit when the PDO has one. If a
        /// master sync unit has the pair's id, "Id n: name" is returned at once; otherwise the
        /// first match sets "Id n: Default n". Example: a pair with SyncUnit 2 and no master unit 2
        /// gives "Id 2: Default 2". Returns null when the assertion helper flags a missing
        /// variable, parent or slave.
        /// </summary>
        public static string GetMsuInfo(Variable variable)
        {
            if (InternalError.Assert(variable != null, @"EcEniSlaveVariables.GetMsuInfo: variable is null!")) return null;
            if (InternalError.Assert(variable.Parent != null, @"EcEniSlaveVariables.GetMsuInfo: variable.Parent is null!")) return null;
            if (InternalError.Assert(variable.Parent.Slave != null, @"EcEniSlaveVariables.GetMsuInfo: variable.Parent.Slave is null!")) return null;

            var slave = variable.Parent.Slave;
            var info = DefaultGroupInfo;

            // Try Find SU of Master and SU of Slave
            var masterSus = slave.Device.CyclicTasksData.ReadGeneratedMasterSyncUnits(false);
            var su = slave.Device.CyclicTasksData.ReadGeneratedSyncUnitPairs(false);
            foreach (var e in su)
            {
                if (slave.Address != e.SlaveAddress) continue;
                if (variable.Pdo.Su != null && variable.Pdo.Su != e.SlaveSu) continue;

                // Only the first matching pair sets the fallback label, because later pairs find
                // info already different from the default. A pair with SyncUnit 0 builds a string
                // equal to the default, so a later pair can still replace it.
                if (info.Equals(DefaultGroupInfo)) info = "Id " + e.SyncUnit + ": Default " + e.SyncUnit;

                foreach (var masterSu in masterSus)
                {
                    if (masterSu.SyncUnitId != e.SyncUnit)
                        continue;
                    return "Id " + masterSu.SyncUnitId + ": " + masterSu.Name;
                }
            }

            return info;
        }

        /// <summary>
        /// Does nothing when the variable has no PDO entry. With changeCompleteVariableName the
        /// text goes to CustomProcessVariableName, which Read copies to CustomName and FullName
        /// prefers; otherwise the entry's own Name changes. The Variable object keeps its old
        /// values until the next Read.
        /// </summary>
        public void WriteName(Variable variable, string variableName, bool changeCompleteVariableName, bool skipUpdateDependencies = false)
        {
            if (variable.PdoEntry == null) return;

            if (changeCompleteVariableName)
                variable.PdoEntry.CustomProcessVariableName = variableName;
            else
                variable.PdoEntry.Name = variableName;
            // Rewrites the PDO with its current entry list so the changed name is stored;
            // skipUpdateDependencies is passed through to that write.
            Slave.PdosData.Write(variable.Pdo, null, variable.Pdo.PdoEntries.ToList(), skipUpdateDependencies);
        }

        /// <summary>
        /// Same path as WriteName, but always passes false for skipping the dependency update.
        /// </summary>
        public void WriteComment(Variable variable, string comment)
        {
            if (variable.PdoEntry == null) return;
            variable.PdoEntry.Comment = comment;
            Slave.PdosData.Write(variable.Pdo, null, variable.Pdo.PdoEntries.ToList(), false);
        }
        #endregion Parse

        #region Action

        /// <summary>
        /// Strips padding entries in place: null Datatype, Index 0 and no root name. Segments of a
        /// split variable also have no Datatype but carry a root name, so they stay. The index only
        /// advances when nothing was removed, so runs of padding entries are all removed.
        /// </summary>
        private void RemoveAlignmentPDOs(List<EcEniSlavePdo.PdoEntry> entries)
        {
            int index = 0;

            if (entries == null) return;

            while (index < entries.Count)
            {
                if (entries[index].Datatype == null &&
                     entries[index].Index == 0 &&
                    String.IsNullOrEmpty(entries[index].RootVarName))
                    entries.RemoveAt(index);
                else
                    index++;
            }
        }

        /// <summary>
        /// Pads each run of sub-byte entries to a byte boundary. Bits of entries shorter than 8
        /// bits are summed; before the next entry of 8 or more bits, a padding entry of 8 - (sum %
        /// 8) bits is inserted. Example: three 1-bit entries then a 16-bit one give a 5-bit padding
        /// entry before the 16-bit entry. Entries of 8 bits or more are not counted, and a run that
        /// already fills whole bytes gets no padding.
        /// </summary>
        private void InsertAlignmentPDOs(List<EcEniSlavePdo.PdoEntry> entries)
        {
            int index = 0;
            uint addBit = 0;

            if (entries == null) return;

            while (index < entries.Count)
            {
                if (entries[index].BitLen < 8)
                    addBit += entries[index].BitLen;
                else if (addBit != 0)
                {
                    var align = addBit % 8;
                    if (align != 0)
                    {
                        var skipEntry = new EcEniSlavePdo.PdoEntry()
                        {
                            Index = 0,
                            Subindex = 0,
                            BitLen = 8 - align,
                            Name = null,
                            Datatype = null,
                        };
                        entries.Insert(index, skipEntry);
                        // Steps over the inserted padding so the index again points at the entry
                        // that ended the run; the increment below then moves past it.
                        index++;
                    }
                    addBit = 0;
                }

                index++;
            }

            // A run of sub-byte entries at the end of the list is padded by appending, since no
            // later entry ends it.
            if (addBit != 0)
            {
                var align = addBit % 8;
                if (align != 0)
                {
                    var skipEntry = new EcEniSlavePdo.PdoEntry()
                    {
                        Index = 0,
                        Subindex = 0,
                        BitLen = 8 - align,
                        Name = null,
                        Datatype = null,
                    };
                    entries.Add(skipEntry);
                }
            }
        }

        /// <summary>
        /// True when any entry of any PDO in the list already uses the given entry index.
        /// </summary>
        private static bool LookupPdoEntry(IEnumerable<EcEniSlavePdo.Pdo> pdoList, uint pdoEntryIndex)
        {
            return pdoList.SelectMany(pdo => pdo.PdoEntries).Any(entry => entry.Index == pdoEntryIndex);
        }

        /// <summary>
        /// Returns the first entry index from baseAddress upward that no PDO in the list uses,
        /// checking 0xFFF values (baseAddress to baseAddress + 0xFFE). Example: with 0x6000 and
        /// 0x6001 taken, 0x6002 is returned. Returns null when all are taken.
        /// </summary>
        private static uint? CreatePdoIndex(System.Collections.ObjectModel.ReadOnlyCollection<EcEniSlavePdo.Pdo> pdoList, uint baseAddress)
        {
            for (var pdoEntryIndex = baseAddress; pdoEntryIndex < (baseAddress + 0xFFF); pdoEntryIndex++)
            {
                if (!LookupPdoEntry(pdoList, pdoEntryIndex))
                    return pdoEntryIndex;
            }

            return null;
        }

        /// <summary>
        /// Picks a sorting order, then adds the variable through the overload below. When the
        /// slave's XML data supports module sort order, the new order is one above the highest
        /// SortingOrder among Slave.VariablesData.Variables. Example: orders 1, 4 and 2 give 5; no
        /// variables gives 1. Otherwise the order is 0.
        /// </summary>
        public bool AddVariable(EcEniSlavePdo.Pdo pdo, string pdoEntryName, string dataTypeName, uint dataTypeBitLen, uint arrayCount, bool changeCompleteVariableName = false)
        {
            uint maxSortingOrder = 0;


            if (EcEniEngineDefaults.EnableXmlSlaveSupport && // Temporary
                Slave.XmlSlaveData.IsSupported && Slave.XmlSlaveData.IsFeatureSupported(EcEniSlaveXml.EFeature.EModuleSortOrder))
            {
                foreach (var variable in Slave.VariablesData.Variables.Where(x => maxSortingOrder < x.SortingOrder))
                    maxSortingOrder = variable.SortingOrder;
                maxSortingOrder++;
            }

            var retVal = AddVariable(pdo, pdoEntryName, dataTypeName, dataTypeBitLen, arrayCount, maxSortingOrder, changeCompleteVariableName);
            return retVal;
        }

        #region VariableAlias

        /// <summary>
        /// Appends an alias with an absolute bit offset, since IsRelativeOffset is left unset, to
        /// the slave settings. Existing aliases are not checked, so the same values added twice
        /// give two entries. Always returns true.
        /// </summary>
        public bool AddAlias(uint pdoIndex, uint pdoEntryIndex, uint pdoEntrySubIndex, string name, string dataTypeName, uint dataTypeBitLen, uint offset, bool isOutput, bool skipUpdateDependencies = false)
        {
            var alias = new EcConfigVariableAlias()
            {
                PdoIndex = pdoIndex,
                PdoEntryIndex = pdoEntryIndex,
                PdoEntrySubIndex = pdoEntrySubIndex,
                Name = name,
                BitOffset = offset,
                BitSize = dataTypeBitLen,
                IsOutput = isOutput,
            };

            Slave.SlaveConfig.Settings.AliasList.Add(alias);

            if (!skipUpdateDependencies)
            {
                Slave.Device.UpdateDependencies();
            }

            return true;
        }

        /// <summary>
        /// Same as AddAlias but marks the offset as relative, so Read uses BitOffset directly as
        /// AbsoluteOffset.
        /// </summary>
        public bool AddAlias2(uint pdoIndex, uint pdoEntryIndex, uint pdoEntrySubIndex, bool isOutput, uint offset, string name, string dataTypeName, uint dataTypeBitLen, bool skipUpdateDependencies = false)
        {
            var alias = new EcConfigVariableAlias()
            {
                PdoIndex = pdoIndex,
                PdoEntryIndex = pdoEntryIndex,
                PdoEntrySubIndex = pdoEntrySubIndex,
                Name = name,
                BitOffset = offset,
                BitSize = dataTypeBitLen,
                IsOutput = isOutput,
                IsRelativeOffset = true,
            };

            Slave.SlaveConfig.Settings.AliasList.Add(alias);

            if (!skipUpdateDependencies)
            {
                Slave.Device.UpdateDependencies();
            }

            return true;
        }


        /// <summary>
        /// Renames only the first alias with the given name and bit offset. Returns true and still
        /// updates dependencies even when nothing matched.
        /// </summary>
        public bool EditAlias(string oldname, uint offset, string newname, bool skipUpdateDependencies = false)
        {
            foreach (var e in Slave.SlaveConfig.Settings.AliasList)
            {
                if (e.Name == oldname && e.BitOffset == offset)
                {
                    e.Name = newname;
                    break;
                }
            }

            if (!skipUpdateDependencies)
            {
                Slave.Device.UpdateDependencies();
            }

            return true;
        }

        /// <summary>
        /// Finds the alias by its full key of PDO index, entry index, subindex, direction and bit
        /// offset. Returns false without updating dependencies when there is no match.
        /// </summary>
        public bool EditAlias2(uint pdoIndex, uint pdoEntryIndex, uint pdoEntrySubIndex, bool isOutput, uint offset, string newname, bool skipUpdateDependencies = false)
        {
            var e = Slave.SlaveConfig.Settings.AliasList
                .FirstOrDefault(a => a.PdoIndex == pdoIndex && a.PdoEntryIndex == pdoEntryIndex && a.PdoEntrySubIndex == pdoEntrySubIndex && a.IsOutput == isOutput && a.BitOffset == offset);
            if (e == null)
                return false;

            e.Name = newname;

            if (!skipUpdateDependencies)
            {
                Slave.Device.UpdateDependencies();
            }

            return true;
        }

        /// <summary>
        /// Removes the first alias with the given name and bit offset. Returns true and updates
        /// dependencies even when nothing matched.
        /// </summary>
        public bool DeleteAlias(string name, uint offset, bool skipUpdateDependencies = false)
        {
            foreach (var e in Slave.SlaveConfig.Settings.AliasList)
            {
                if (e.Name == name && e.BitOffset == offset)
                {
                    Slave.SlaveConfig.Settings.AliasList.Remove(e);
                    // Leaving the loop right after Remove is required, because continuing to
                    // iterate a List that was changed during foreach throws
                    // InvalidOperationException.
                    break;
                }
            }

            if (!skipUpdateDependencies)
            {
                Slave.Device.UpdateDependencies();
            }

            return true;
        }

        /// <summary>
        /// Key match as in EditAlias2. Returns false, with no dependency update, when no alias
        /// matches.
        /// </summary>
        public bool DeleteAlias2(uint pdoIndex, uint pdoEntryIndex, uint pdoEntrySubIndex, bool isOutput, uint offset, bool skipUpdateDependencies = false)
        {
            var e = Slave.SlaveConfig.Settings.AliasList.
               FirstOrDefault(a => a.PdoIndex == pdoIndex && a.PdoEntryIndex == pdoEntryIndex && a.PdoEntrySubIndex == pdoEntrySubIndex && a.IsOutput == isOutput && a.BitOffset == offset);
            if (e == null)
                return false;

            Slave.SlaveConfig.Settings.AliasList.Remove(e);

            if (!skipUpdateDependencies)
            {
                Slave.Device.UpdateDependencies();
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Adds a variable as one or more PDO entries at the end of the PDO, re-pads the entries
        /// and writes them. Returns false when no free entry index is left, otherwise the result of
        /// the write.
        /// </summary>
        public bool AddVariable(EcEniSlavePdo.Pdo pdo, string pdoEntryName, string dataTypeName, uint dataTypeBitLen, uint arrayCount, uint sortingOrder, bool changeCompleteVariableName = false)
        {
            uint subIndex = 1;
            var slave = Slave;

            // Clone dataType for new var - prevent crosscoating
            var varDataTypeName = dataTypeName;
            var varBitLen = dataTypeBitLen;

            // Output PDOs search from 0x7000 and input PDOs from 0x6000, each only among PDOs of
            // the same direction.
            var pdoEntryIndex = pdo.IsOutput ? CreatePdoIndex(slave.PdosData.OutputPdos, 0x7000) : CreatePdoIndex(slave.PdosData.InputPdos, 0x6000);
            if (pdoEntryIndex == null) return false;

            // Array adding - use data type xxxByte when array Int8,Uint8 (special case)
            // ARRAY [0..2] OF BYTE

            if (arrayCount != 0)
            {
                // For 8, 16 and 32 bit element sizes the type becomes an array name. SINT, INT and
                // DINT stay signed; any other type name maps to BYTE, UINT or UDINT. Example: 3
                // elements of 16-bit "INT" give "ARRAY [0..2] OF INT" and 48 bits. Other sizes
                // keep the given type name, and an arrayCount of 0 means a single value.
                switch (varBitLen)
                {
                    case 8: varDataTypeName = @"ARRAY [0.." + (arrayCount - 1) + @"] OF " + (dataTypeName.Equals("SINT") ? "SINT" : "BYTE"); break;
                    case 16: varDataTypeName = @"ARRAY [0.." + (arrayCount - 1) + @"] OF " + (dataTypeName.Equals("INT") ? "INT" : "UINT"); break;
                    case 32: varDataTypeName = @"ARRAY [0.." + (arrayCount - 1) + @"] OF " + (dataTypeName.Equals("DINT") ? "DINT" : "UDINT"); break;
                }

                varBitLen = varBitLen * arrayCount;
            }

            //  Entries created as PDO assignments, same PdoEntriesIndex must be named differently
            //============================================================================
            const uint splitBitLen = 240;

            // Works on a copy of the entry list; the PDO itself changes only through the Write at
            // the end.
            var pdoEntryList = pdo.PdoEntries.ToList();

            // --- Remove previous alignment padding
            RemoveAlignmentPDOs(pdoEntryList);


            // insert createdVar variable at sorting index
            var pdoEntries = new List<EcEniSlavePdo.PdoEntry>() {   new EcEniSlavePdo.PdoEntry
                                                                        {
                                                                            // The first entry carries the name, type and up to
                                                                            // 240 bits. All segments share the entry index,
                                                                            // subindex 1 and the root name, which is how Read
                                                                            // joins them and how DeleteVariable and MoveVariable
                                                                            // find them.
                                                                            Index = pdoEntryIndex.Value,
                                                                            Subindex = subIndex,
                                                                            BitLen = (varBitLen > splitBitLen) ? splitBitLen : varBitLen,
                                                                            Name = pdoEntryName,
                                                                            Datatype = varDataTypeName,
                                                                            SortingOrder = sortingOrder,
                                                                            RootVarName = pdoEntryName,
                                                                            CustomProcessVariableName = changeCompleteVariableName ? slave.Name + "." + pdo.Name + "." + pdoEntryName : null,
                                                                        }
                                                                    };

            // One more 240-bit "---" segment is added for each further full 240 bits. Example: 600
            // bits gives 600 / 240 = 2, so one extra 240-bit segment; 720 bits gives two.
            for (var segment = (uint)1; segment < (varBitLen / splitBitLen); segment++)
            {
                pdoEntries.Add(new EcEniSlavePdo.PdoEntry
                {
                    Index = pdoEntryIndex.Value,
                    Subindex = subIndex,
                    BitLen = splitBitLen,
                    Name = "---",
                    SortingOrder = sortingOrder,
                    RootVarName = pdoEntryName,
                });
            }

            // The remainder segment exists only for variables over 240 bits. Example: 600 bits
            // gives a 120-bit remainder, so 240 + 240 + 120 = 600; 300 bits gives 240 + 60.
            if ((varBitLen > splitBitLen) && (varBitLen % splitBitLen) != 0)
            {
                pdoEntries.Add(new EcEniSlavePdo.PdoEntry
                {
                    Index = pdoEntryIndex.Value,
                    Subindex = subIndex,
                    BitLen = (varBitLen % splitBitLen),
                    Name = "---",
                    SortingOrder = sortingOrder,
                    RootVarName = pdoEntryName,
                });
            }
            pdoEntryList.AddRange(pdoEntries);
            pdo.Fixed = false;
            pdo.Virtual = false;

            // --- Insert new alignment padding
            InsertAlignmentPDOs(pdoEntryList);

            // --- 16 bit alignment feature HACK ---
            if (EcEniEngineDefaults.EnableXmlSlaveSupport && // Temporary
                slave.XmlSlaveData.IsSupported && slave.XmlSlaveData.IsFeatureSupported(EcEniSlaveXml.EFeature.EVariablesAligment16Bit))
            {
                // Total bits of all entries after byte padding. When this is not a multiple of 16,
                // a padding entry of the remainder's size is appended. Example: 40 bits leaves 8,
                // so 8 bits are added, giving 48.
                var bitLen = pdoEntryList.Aggregate<EcEniSlavePdo.PdoEntry, uint>(0, (current, pdoEntry) => current + pdoEntry.BitLen);
                var bitForAlign = bitLen % 16;
                if (bitForAlign != 0)
                {
                    var entry = new EcEniSlavePdo.PdoEntry()
                    {
                        Index = 0,
                        Subindex = 0,

                        BitLen = bitForAlign,
                        Name = null,
                        Datatype = null,
                        SortingOrder = 0,
                    };

                    pdoEntryList.Add(entry);
                }
            }
            // --- End HACK ---

            // --- Write and store --- //
            return slave.PdosData.Write(pdo, null, pdoEntryList, false);
        }

        /// <summary>
        /// Removes the entry and every entry sharing its non-null root name, so all segments of a
        /// split variable go together; an entry with no root name is removed alone. Padding is
        /// stripped before and re-inserted after, and the PDO is marked Virtual when no entries
        /// remain.
        /// </summary>
        public void DeleteVariable(EcEniSlavePdo.Pdo pdo, EcEniSlavePdo.PdoEntry pdoEntry)
        {
            var newPdoEntries = pdo.PdoEntries.ToList();
            newPdoEntries.Remove(pdoEntry);

            // Remove all entries with same rootVarName
            var pdoEntries = pdo.PdoEntries.ToList();

            foreach (var newPdoEntry in pdoEntries.Where(newPdoEntry => newPdoEntry.RootVarName != null && newPdoEntry.RootVarName == pdoEntry.RootVarName))
            {
                newPdoEntries.Remove(newPdoEntry);
            }

            RemoveAlignmentPDOs(newPdoEntries);

            if (newPdoEntries.Count == 0)
                pdo.Virtual = true;
            pdo.Mandatory = false;

            InsertAlignmentPDOs(newPdoEntries);
            Slave.PdosData.Write(pdo, null, newPdoEntries, false);
        }

        /// <summary>
        /// False when Variables holds nothing for this PDO or the entry is not among them.
        /// Otherwise returns the same MoveItem check, with true as its last argument, that
        /// MoveVariable's fallback path makes first.
        /// </summary>
        public bool CanMoveVariable(EcEniSlavePdo.Pdo pdo, EcEniSlavePdo.PdoEntry pdoEntry, int step)
        {
            var pdoVariables = Variables.Where(v => v.Pdo == pdo).ToList();
            if (pdoVariables.Count == 0)
                return false;   // No variables

            var curVar = Variables.FirstOrDefault(v => v.Pdo == pdo && v.PdoEntry == pdoEntry);
            if (curVar == null)
                return false;   // No selection

            return EcEniSlavePdo.MoveItem(pdoVariables, curVar, step, true);
        }

        /// <summary>
        /// Two paths. With module sort order support, the variable swaps sorting order with the
        /// variable at SortingOrder + step, and both PDOs are rewritten. Without it, the PDO's
        /// entries are reordered by the moved variable list.
        /// </summary>
        public void MoveVariable(EcEniSlavePdo.Pdo pdo, EcEniSlavePdo.PdoEntry pdoEntry, int step)
        {
            if (EcEniEngineDefaults.EnableXmlSlaveSupport && // Temporary
                Slave.XmlSlaveData.IsSupported && Slave.XmlSlaveData.IsFeatureSupported(EcEniSlaveXml.EFeature.EModuleSortOrder))
            {
                // Fist calculate MaxSortingOrder
                uint maxSortingOrder = 0;
                foreach (var v in Slave.VariablesData.Variables)
                {
                    if (v.SortingOrder > maxSortingOrder) maxSortingOrder = v.SortingOrder;
                }

                // Check value
                if ((((long)pdoEntry.SortingOrder + step) <= 0) || (((long)pdoEntry.SortingOrder + step) > maxSortingOrder)) return;

                var orderSrc = pdoEntry.SortingOrder;
                var orderDst = (uint)(pdoEntry.SortingOrder + step);

                // Find src/dest Vars
                Variable vSrc = null, vDst = null;
                // Searches all variables of the slave, so source and destination may be in
                // different PDOs. When several share an order, the last one found wins.
                foreach (var v in Slave.VariablesData.Variables)
                {
                    if (v.SortingOrder == orderSrc) vSrc = v;
                    if (v.SortingOrder == orderDst) vDst = v;
                }

                // When either order has no variable, no orders are swapped and nothing is written.
                if ((vSrc != null) && (vDst != null))
                {
                    //Swap orders
                    vDst.SortingOrder = orderSrc;
                    vSrc.SortingOrder = orderDst;

                    // Move every padding PDO with sortingOrder up
                    var pdoEntryList = vSrc.Pdo.PdoEntries.ToList();

                    // --- Remove previous alignment padding
                    RemoveAlignmentPDOs(pdoEntryList);

                    // Every segment of the moved variable, found by its root name, takes the new
                    // order so that split variables stay together.
                    foreach (var e in pdoEntryList.Where(x => x.RootVarName == vSrc.PdoEntry.RootVarName))
                        e.SortingOrder = orderDst;

                    // --- Insert new alignment padding
                    InsertAlignmentPDOs(pdoEntryList);

                    // --- 16 bit alignment feature HACK ---
                    if (EcEniEngineDefaults.EnableXmlSlaveSupport && // Temporary
                        Slave.XmlSlaveData.IsSupported && Slave.XmlSlaveData.IsFeatureSupported(EcEniSlaveXml.EFeature.EVariablesAligment16Bit))
                    {
                        var bitLen = pdoEntryList.Aggregate<EcEniSlavePdo.PdoEntry, uint>(0, (current, pdoE) => current + pdoE.BitLen);
                        var bitForAlign = bitLen % 16;
                        if (bitForAlign != 0)
                        {
                            var entry = new EcEniSlavePdo.PdoEntry()
                            {
                                Index = 0,
                                Subindex = 0,

                                BitLen = bitForAlign,
                                Name = null,
                                Datatype = null,
                                SortingOrder = 0,
                            };

                            pdoEntryList.Add(entry);
                        }
                    }
                    // --- End HACK ---

                    // --- Write and store ---
                    Slave.PdosData.Write(vSrc.Pdo, null, pdoEntryList, false);

                    // Move down Destination copy

                    pdoEntryList = vDst.Pdo.PdoEntries.ToList();

                    // --- Remove previous alignment padding
                    RemoveAlignmentPDOs(pdoEntryList);

                    // The destination variable's segments take the source's old order, completing
                    // the swap in its PDO.
                    foreach (var e in pdoEntryList.Where(x => x.RootVarName == vDst.PdoEntry.RootVarName))
                        e.SortingOrder = orderSrc;

                    // --- Insert new alignment padding
                    InsertAlignmentPDOs(pdoEntryList);

                    // --- 16 bit alignment feature HACK ---
                    if (EcEniEngineDefaults.EnableXmlSlaveSupport && // Temporary
                        Slave.XmlSlaveData.IsSupported && Slave.XmlSlaveData.IsFeatureSupported(EcEniSlaveXml.EFeature.EVariablesAligment16Bit))
                    {
                        var bitLen = pdoEntryList.Aggregate<EcEniSlavePdo.PdoEntry, uint>(0, (current, pdoE) => current + pdoE.BitLen);
                        var bitForAlign = bitLen % 16;
                        if (bitForAlign != 0)
                        {
                            var entry = new EcEniSlavePdo.PdoEntry()
                            {
                                Index = 0,
                                Subindex = 0,

                                BitLen = bitForAlign,
                                Name = null,
                                Datatype = null,
                                SortingOrder = 0,
                            };

                            pdoEntryList.Add(entry);
                        }
                    }
                    // --- End HACK ---

                    // --- Write and store ---
                    Slave.PdosData.Write(vDst.Pdo, null, pdoEntryList, false);
                }
            }
            else
            {
                // Alignment entries are left out, so only real variables are reordered; the
                // padding is rebuilt afterwards.
                var pdoVariables = Variables.Where(v => v.Pdo == pdo && !v.IsAlignmentEntry).ToArray();
                var curVar = pdoVariables.FirstOrDefault(v => v.Pdo == pdo && v.PdoEntry == pdoEntry);
                if (curVar == null)
                    return; // No variable

                if (!EcEniSlavePdo.MoveItem(pdoVariables, curVar, step, true))
                    return; // No movement - at min/max list position

                // Variables are destroyed, we need to recompute all variables for POUs
                // For backward compatibility - only secure modules fixed during alignment 
                if (!EcEniSlavePdo.MoveItem(pdoVariables, curVar, step, false))
                    return; // No movement - at min/max list position

                // Remove alignment PDOs
                var pdoEntries = pdo.PdoEntries.ToList();
                RemoveAlignmentPDOs(pdoEntries);

                // Move with all aliases
                var pdoEntriesNew = new List<EcEniSlavePdo.PdoEntry>();
                // Entries are rebuilt following the order of pdoVariables after the MoveItem
                // calls. A variable with a root name brings all its segments, taken from the
                // padding-free list; one without a root name brings only its own entry.
                foreach (var entry in pdoVariables)
                {
                    if (entry.PdoEntry.RootVarName == null)
                    {
                        pdoEntriesNew.Add(entry.PdoEntry);
                    }
                    else
                    {
                        var moveEntry = pdoEntries.Where(e => e.RootVarName == entry.PdoEntry.RootVarName).ToList();
                        pdoEntriesNew.AddRange(moveEntry);
                    }
                }

                // Insert alignment PDOs
                InsertAlignmentPDOs(pdoEntriesNew);

                Slave.PdosData.Write(pdo, null, pdoEntriesNew, false);
            }
        }

        /// <summary>
        /// Returns the lowest bit offset among Variables in the given PDO index and direction.
        /// Example: offsets 48, 32 and 40 give 32. Returns 0 when none match, including before Read
        /// has run.
        /// </summary>
        public uint CalculatePdoOffset(uint pdoIndex, bool isOutput)
        {
            uint? pdoOffset = null;

            foreach (var variable in Variables)
            {
                if (variable.Pdo.Index != pdoIndex) continue;
                if (variable.Pdo.IsOutput != isOutput) continue;
                // Keeps the smallest offset seen so far; larger offsets are skipped.
                if (pdoOffset.HasValue && variable.Offset > pdoOffset.Value) continue;

                pdoOffset = variable.Offset;
            }

            return pdoOffset ?? 0;
        }
        #endregion Action

        /// <summary>
        /// Exposes an alias list to EcListHelper through index access and a count. It keeps the
        /// list reference passed in, so later changes to that list show through.
        /// </summary>
        public class ItemListAliasVariable : EcListHelper.IItemList
        {
            private readonly List<AliasVariable> _list;

            public ItemListAliasVariable(List<AliasVariable> list)
            {
                // Throws ArgumentNullException whenever the assertion helper flags the list
                // argument.
                if (InternalError.AssertListArgument(list, @"EcEniSlaveVariables.ItemListAliasVariable: list is null!")) throw new ArgumentNullException("list");
                _list = list;
            }

            public EcListHelper.IItem Get(int idx)
            {
                return _list[idx];
            }

            public int Size()
            {
                return _list.Count;
            }
        }

        /// <summary>
        /// One alias row as built by Read. AbsoluteOffset holds the relative BitOffset for relative
        /// aliases, as set in Read.
        /// </summary>
        public class AliasVariable : EcListHelper.IItem
        {
            public uint PdoIndex { get; set; }

            public uint PdoEntryIndex { get; set; }

            public uint PdoEntrySubIndex { get; set; }

            public string Name { get; set; }

            public string FullName { get; set; }

            public uint AbsoluteOffset { get; set; }

            public uint Size { get; set; }

            public string DataTypeName { get; set; }

            public bool IsOutput { get; set; }

            public bool IsRelativeOffset { get; set; }


            public string ToListItem()
            {
                // Identifies the alias by PDO, entry index, subindex, direction and offset; name
                // and size are not part of this text.
                return String.Format("Pdo=[{0}]-PdoEntryIndex[{1}]-PdoEntrySubIndex[{2}]-IsOutput[{3}]-OffSet[{4}]",
                    PdoIndex, PdoEntryIndex, PdoEntrySubIndex, IsOutput, AbsoluteOffset);
            }

            public int ToHashItem()
            {
                // Hashes the concatenated text of the key fields, name, data type, size, offset
                // and both flags, so a change to any of them gives a different input string.
                string pdoEntryHashString = "";
                pdoEntryHashString += PdoIndex;
                pdoEntryHashString += PdoEntryIndex;
                pdoEntryHashString += PdoEntrySubIndex;
                pdoEntryHashString += String.IsNullOrEmpty(Name) ? "" : Name;
                pdoEntryHashString += String.IsNullOrEmpty(DataTypeName) ? "" : DataTypeName;
                pdoEntryHashString += Size;
                pdoEntryHashString += AbsoluteOffset;
                pdoEntryHashString += IsOutput.ToString();
                pdoEntryHashString += IsRelativeOffset.ToString();
                return pdoEntryHashString.GetHashCode();
            }

            public override string ToString()
            {
                // Unnamed aliases display as "---", the same marker used for unnamed variables.
                return String.IsNullOrEmpty(Name) ? "---" : Name;
            }
        }

        /// <summary>
        /// Same adapter as ItemListAliasVariable, for Variable lists.
        /// </summary>
        public class ItemListVariable : EcListHelper.IItemList
        {
            private readonly List<Variable> _list;

            public ItemListVariable(List<Variable> list)
            {
                // Throws ArgumentNullException whenever the assertion helper flags the list
                // argument.
                if (InternalError.AssertListArgument(list, @"EcEniSlaveVariables.ItemListVariable: list is null!")) throw new ArgumentNullException("list");
                _list = list;
            }

            public EcListHelper.IItem Get(int idx)
            {
                return _list[idx];
            }

            public int Size()
            {
                return _list.Count;
            }
        }

        /// <summary>
        /// One process variable from Read: Offset is the bit offset of its first PDO entry and Size
        /// the summed bits of its joined segments.
        /// </summary>
        public class Variable : EcListHelper.IItem
        {
            /// <summary>
            /// Back-reference that GetMsuInfo follows to reach the slave; set by the constructor.
            /// </summary>
            public EcEniSlaveVariables Parent { get; set; }

            public string Path { get; set; }

            public string Name { get; set; }

            public string CustomName { get; set; }

            public uint Offset { get; set; }

            public uint Size { get; set; }

            public string DataType { get; set; }

            public bool IsInput { get; set; }

            public bool IsAlignmentEntry { get; set; }

            public string Comment { get; set; }

            public uint PdoIndex { get; set; }

            public uint PdoEntryIndex { get; set; }

            public uint PdoEntrySubIndex { get; set; }

            public EcEniSlavePdo.Pdo Pdo { get; set; }

            public EcEniSlavePdo.PdoEntry PdoEntry { get; set; }

            public uint SortingOrder { get; set; }

            /// <summary>
            /// CustomName wins when set. Otherwise the result is Path + Name, or Path + "---" when
            /// only the name is empty, or empty when both are empty. Example: Path "S1.Inputs." and
            /// Name "Status" give "S1.Inputs.Status".
            /// </summary>
            public string FullName
            {
                get
                {
                    if (!String.IsNullOrEmpty(CustomName)) return CustomName;

                    if (String.IsNullOrEmpty(Path) && String.IsNullOrEmpty(Name)) return String.Empty;
                    return (!String.IsNullOrEmpty(Name)) ? (Path + Name) : (Path + "---");
                }
            }


            public Variable(EcEniSlaveVariables parent)
            {
                Parent = parent;
            }

            public string ToListItem()
            {
                // Empty when either the PDO or the PDO entry was not found during Read.
                return Pdo == null || PdoEntry == null ? "" : String.Format("Pdo=[{0}]-PdoEnry[{1}]", Pdo.ToListItem(), PdoEntry.ToListItem());
            }

            public int ToHashItem()
            {
                // Includes size and sorting order, so joining more segments or a move in
                // sort-order mode changes the hash even when the names stay the same.
                string variableHashString = "";
                variableHashString += Pdo == null ? "" : Pdo.ToListItem();
                variableHashString += PdoEntry == null ? "" : PdoEntry.ToListItem();
                variableHashString += String.IsNullOrEmpty(Name) ? "" : Name;
                variableHashString += String.IsNullOrEmpty(Comment) ? "" : Comment;
                variableHashString += String.IsNullOrEmpty(DataType) ? "" : DataType;
                variableHashString += Size;
                variableHashString += SortingOrder;
                return variableHashString.GetHashCode();
            }

            public override string ToString()
            {
                // Shows indexes as four hex digits and the subindex as two decimal digits.
                // Example: PDO 0x1A00, entry 0x6000, subindex 1, name "Status" gives "0x1A00
                // 0x6000:01 Status".
                return String.IsNullOrEmpty(Name) ? "---" :
                    String.Format("0x{0:X4} 0x{1:X4}:{2:D2} {3}", PdoIndex, PdoEntryIndex, PdoEntrySubIndex, Name);
            }
        }
    }
}
