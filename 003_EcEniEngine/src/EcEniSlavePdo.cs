/*
 * Wraps one EtherCAT slave's PDO configuration in editable objects and writes edits back into the
 * slave's configuration lists. Create copies the sync managers and FMMUs from the slave
 * information, and Read then builds the input and output PDO wrappers from the settings lists and
 * the sync units from the information list. The edit methods (Add, Delete, Write, WritePdos,
 * ClearPdos, ChangeAssignment, MovePdos, MovePdo, MovePdoEntry, Sort) change the underlying
 * EcInfo* lists and objects rather than the wrapper collections. Most of them end with
 * Slave.Device.UpdateDependencies, and some let the caller skip that call to batch edits. Within
 * this class, the InputPdos and OutputPdos snapshots are rebuilt only by Read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace EcEniEngine
{
    // EtherCAT slave PDO data
    public class EcEniSlavePdo
    {
        // Enums
        public enum EFmmuType
        {
            /// <summary>
            /// Create casts EcInfoFmmu.Type straight to this enum, so these numbers must keep
            /// matching that source's numbering.
            /// </summary>
            EUndefined = 0,
            EOutputs = 1,
            EInputs = 2,
            EMboxstate = 3
        };

        /// <summary>
        /// Write and ConvertPdo cast between this enum and EcPdoEntrySwapDataType by number, so
        /// both enums must keep the same values.
        /// </summary>
        public enum ESwapDataType
        {
            ENoSwap = 0,
            ESwapHbLb = 1,
            ESwapHwLw = 2,
            ESwapBoth = 3
        };

        /// <summary>
        /// Create casts EcInfoSyncManager.Type to this enum, and GetSyncManagersOfPdo compares
        /// against EOutputs and EInputs, so the numbering must match the source type.
        /// </summary>
        public enum ESyncManagerType
        {
            EUndefined = 0,
            EMboxOut = 1,
            EMboxIn = 2,
            EOutputs = 3,
            EInputs = 4
        };

        // Properties
        public EcEniSlave Slave { get; private set; }

        /// <summary>
        /// Each get builds a new list with the inputs first and the outputs after them. A
        /// collection obtained earlier does not see a later reassignment of InputPdos or
        /// OutputPdos.
        /// </summary>
        public ReadOnlyCollection<Pdo> Pdos
        {
            get
            {
                var rtn = new List<Pdo>();
                rtn.AddRange(InputPdos);
                rtn.AddRange(OutputPdos);
                return rtn.AsReadOnly();
            }
        }
        /// <summary>
        /// These are wrapper snapshots built by Read. Add, Delete, ClearPdos and the move methods
        /// change the slave configuration lists, not these collections.
        /// </summary>
        public ReadOnlyCollection<Pdo> InputPdos { get; set; }
        public ReadOnlyCollection<Pdo> OutputPdos { get; set; }
        public ReadOnlyCollection<SyncManager> SyncManagers { get; set; }
        public ReadOnlyCollection<SyncUnit> SyncUnits { get; set; }
        public ReadOnlyCollection<Fmmu> Fmmus { get; set; }

        // Constructor
        EcEniSlavePdo(EcEniSlave slave)
        {
            // The constructor is private, so Create is the only way to build an instance. Every
            // collection starts empty, so the getters return empty lists instead of null before
            // Read has run.
            Slave = slave;

            // Both read-only wrappers view one empty list. Nothing can be added through them, and
            // Read replaces both.
            var empty = new List<Pdo>();
            InputPdos = empty.AsReadOnly();
            OutputPdos = empty.AsReadOnly();
            SyncManagers = new List<SyncManager>().AsReadOnly();
            SyncUnits = new List<SyncUnit>().AsReadOnly();
            Fmmus = new List<Fmmu>().AsReadOnly();
        }

        // Create
        public static EcEniSlavePdo Create(EcEniSlave slave)
        {
            // Create returns null when this assertion call reports true, so callers must handle a
            // null result.
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, "EcSlavePdo: slave is null!")) return null;

            // Create object
            EcEniSlavePdo rtn = new EcEniSlavePdo(slave);

            // Set sync managers
            if (slave.SlaveConfig.Information.SyncManagers != null)
            {
                // Sync managers are copied in source order. A sync manager's position in this list
                // is the number used by GetSyncManagersOfPdo and EnableUsedSyncManager. When the
                // source list is null, SyncManagers stays empty.
                var syncManagers = new List<SyncManager>();
                foreach (EcInfoSyncManager ecSm in slave.SlaveConfig.Information.SyncManagers)
                {
                    // This is a plain copy. The Enable flag is not taken over, and no method in
                    // this class writes these objects back.
                    var sm = new EcEniSlavePdo.SyncManager()
                    {
                        Type = (ESyncManagerType)ecSm.Type,
                        DefaultSize = ecSm.DefaultSize,
                        MinSize = ecSm.MinSize,
                        MaxSize = ecSm.MaxSize,
                        Virtual = ecSm.Virtual,
                        StartAddress = ecSm.StartAddress
                    };
                    syncManagers.Add(sm);
                }
                rtn.SyncManagers = syncManagers.AsReadOnly();
            }

            // Set FMMU
            if (slave.SlaveConfig.Information.Fmmus != null)
            {
                // FMMUs are copied the same way. A null source list leaves Fmmus empty.
                var fmmus = new List<Fmmu>();
                foreach (EcInfoFmmu ecFmmu in slave.SlaveConfig.Information.Fmmus)
                {
                    var fmmu = new EcEniSlavePdo.Fmmu()
                    {
                        Type = (EFmmuType)ecFmmu.Type,
                        Sm = ecFmmu.Sm,
                        Su = ecFmmu.Su
                    };
                    fmmus.Add(fmmu);
                }
                rtn.Fmmus = fmmus.AsReadOnly();
            }

            // Return
            return rtn;
        }

        // Read
        public void Read()
        {
            // Load PDOs
            InputPdos = ReadPdos(false);
            // Read must run after Create to fill the PDOs and sync units. The isOutput argument,
            // not the source PDO's Type, sets each wrapper's IsOutput flag.
            OutputPdos = ReadPdos(true);

            // Load sync units
            if (Slave.SlaveConfig.Information.SyncUnits != null)
            {
                // Idx is the source sync unit's position, found with IndexOf. If two entries
                // compare equal, both get the first position. A null source list leaves SyncUnits
                // as it was.
                var syncUnits = new List<SyncUnit>();
                foreach (EcInfoSyncUnit der in Slave.SlaveConfig.Information.SyncUnits)
                {
                    var su = new EcEniSlavePdo.SyncUnit()
                    {
                        Idx = Slave.SlaveConfig.Information.SyncUnits.IndexOf(der),
                        EcSyncUnit = der,
                        Content = der.Content,
                        CyclicTaskIdx = der.CyclicTaskIdx
                    };
                    syncUnits.Add(su);
                }
                SyncUnits = syncUnits.AsReadOnly();
            }
        }

        // Lookup pdo
        public Pdo FindPdo(UInt32 pdoIndex, bool isOutput)
        {
            // Get PDO
            var pdoList = isOutput ? OutputPdos : InputPdos;
            // Returns the first wrapper in the chosen snapshot that has the given index, or null
            // when there is none. PDOs added since the last Read are not searched.
            foreach (var pdo in pdoList)
            {
                if(pdo.Index != pdoIndex) continue;
                return pdo;
            }
            return null;
        }

        /// <summary>
        /// Matches on the wrapped EcInfoPdo object instead of the index, and searches only the
        /// chosen snapshot.
        /// </summary>
        internal Pdo FindPdo(EcInfoPdo infoPdo, bool isOutput)
        {
            // Get PDO
            var pdoList = isOutput ? OutputPdos : InputPdos;
            foreach (var pdo in pdoList)
            {
                if (pdo.EcPdo != infoPdo) continue;
                return pdo;
            }
            return null;
        }

        /// <summary>
        /// Returns null when the PDO itself is not found. It first looks for the wrapper that holds
        /// this exact EcInfoPdoEntry, and only then falls back to comparing Index and Subindex.
        /// </summary>
        internal PdoEntry FindPdoEntry(EcInfoPdo infoPdo, EcInfoPdoEntry infoPdoEntry, bool isOutput)
        {
            // Get PDO
            var pdo = FindPdo(infoPdo,isOutput);
            if (pdo == null) return null;

            // Loop PDO entries
            foreach (var pe in pdo.PdoEntries)
            {
                if (pe.EcPdoEntry != infoPdoEntry) continue;
                return pe;
            }

            // Loop PDO entries (not preferred)
            foreach (var pe in pdo.PdoEntries)
            {
                // Fallback example: a wrapper holding a different EcInfoPdoEntry object but with
                // Index 0x6000 and Subindex 1 still matches an info entry 0x6000:01.
                if (pe.Index != infoPdoEntry.Index) continue;
                if (pe.Subindex != infoPdoEntry.Subindex) continue;
                return pe;
            }
            return null;
        }

        // Check if PDO is output
        public bool IsOutputPdo(Pdo pdo)
        {
            // When the wrapper has an underlying EcInfoPdo, that object's Type decides the result.
            // Otherwise the result is whether the wrapper is in the OutputPdos snapshot. A new
            // wrapper that is in neither snapshot counts as an input, and the wrapper's IsOutput
            // flag is not consulted.
            if (pdo.EcPdo != null) return pdo.EcPdo.Type == EcPdoType.EOutput;
            foreach (var opdo in OutputPdos)
            {
                if (opdo == pdo) return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the sync manager numbers (positions in SyncManagers) whose type matches the
        /// PDO's direction, minus those in pdo.ExcludedSm. Example: types [MboxOut, MboxIn,
        /// Outputs, Inputs] give [2] for an output PDO with no exclusions, and give [] when
        /// ExcludedSm contains 2.
        /// </summary>
        public List<uint> GetSyncManagersOfPdo(Pdo pdo)
        {
            // Get PDO sync manager type
            var smType = IsOutputPdo(pdo) ? ESyncManagerType.EOutputs : ESyncManagerType.EInputs;

            // Loop over sync managers
            uint smIdx = 0;
            var rtn = new List<uint>();
            foreach (var sm in SyncManagers)
            {
                if (sm != null && sm.Type == smType)
                {
                    // All on an empty ExcludedSm is true, so every matching sync manager is kept.
                    if(pdo.ExcludedSm.All(excludedSm => smIdx != excludedSm)) rtn.Add(smIdx);
                }
                // The counter advances for every entry, including null and non-matching ones, so
                // the numbers stay positions in the list.
                ++smIdx;
            }
            return rtn;
        }

        // Read Pdos
        ReadOnlyCollection<Pdo> ReadPdos(bool isOutput)
        {
            // Create list
            var rtn = new List<EcEniSlavePdo.Pdo>();
            // PDOs are read from the settings lists. A null list gives an empty collection.
            var ecPdos = isOutput ? Slave.SlaveConfig.Settings.OutputPdos : Slave.SlaveConfig.Settings.InputPdos;
            if (ecPdos == null) return rtn.AsReadOnly();

            // Loop pdos
            foreach (var ecPdo in ecPdos)
            {
                // Convert
                var pdo = ConvertPdo(ecPdo, isOutput);

                // Add PDO
                rtn.Add(pdo);
            }

            // Return list
            return rtn.AsReadOnly();
        }

        // Add PDO
        public bool Add(Pdo pdo, List<uint> excluded, List<PdoEntry> pdoEntries, bool isOutput, bool skipUpdateDependencies = false)
        {
            // Create PDO
            var infoPdo = new EcInfoPdo(isOutput ? EcPdoType.EOutput : EcPdoType.EInput);

            // Add default /Su
            if(pdo.Sm != null)
            {
                // Looks up the sync unit tied to the PDO's sync manager and stores it on the new
                // EcInfoPdo when one is found.
                var su = Slave.SlaveConfig.Information.GetSyncUnitForSm(pdo.Sm.Value);
                if (su != null) infoPdo.Su = su;
            }

            // Save EC pdo as meta property
            pdo.EcPdoObject = infoPdo;

            // Add pdo
            var pdoList = isOutput ? Slave.SlaveConfig.Settings.OutputPdos : Slave.SlaveConfig.Settings.InputPdos;
            // Imported safety slaves and slaves with the MDP feature keep their PDOs in the
            // information lists. All other slaves keep them in the settings lists. Delete uses the
            // same choice.
            if (Slave.SlaveConfig.Settings.IsImportedSafetySlave || Slave.IsSupported(EcEniSlave.EFeature.EMdp))
            {
                pdoList = isOutput ? Slave.SlaveConfig.Information.OutputPdos : Slave.SlaveConfig.Information.InputPdos;
            }
            // The still-empty EcInfoPdo is added first. Write then fills this same object through
            // pdo.EcPdo.
            pdoList.Add(pdo.EcPdo);

            // Write PDO
            if (Write(pdo, excluded, pdoEntries, skipUpdateDependencies)) return true;

            // Done
            return false;
        }

        // Delete PDO
        public bool Delete(Pdo pdo)
        {
            // Find PDO in existing list
            var pdoList = IsOutputPdo(pdo) ? Slave.SlaveConfig.Settings.OutputPdos : Slave.SlaveConfig.Settings.InputPdos;
            // This picks the same list that Add used for this kind of slave.
            if (Slave.SlaveConfig.Settings.IsImportedSafetySlave || Slave.IsSupported(EcEniSlave.EFeature.EMdp))
            {
                pdoList = IsOutputPdo(pdo) ? Slave.SlaveConfig.Information.OutputPdos : Slave.SlaveConfig.Information.InputPdos;
            }

            // Removes the first stored PDO with the same Index, which may be a different object
            // from the wrapper's own. When none matches, it returns false and dependencies are not
            // updated. On success, UpdateDependencies always runs, because there is no skip flag.
            var ecPdo = pdoList.FirstOrDefault(p => p.Index == pdo.Index);
            if (ecPdo == null) return false;

            // Remove PDO
            pdoList.Remove(ecPdo);

            // Update dependencies
            Slave.Device.UpdateDependencies();

            // Done
            return true;
        }

        // Write PDO
        public bool Write(Pdo pdo, List<uint> excluded, List<PdoEntry> pdoEntries, bool skipUpdateDependencies = false)
        {
            // Check EC PDO
            if (pdo.EcPdo == null) return false;

            // Edit PDO
            EcInfoPdo ePdo = pdo.EcPdo;
            // A wrapper without an underlying EcInfoPdo was already rejected above. From here
            // every wrapper field is copied onto the stored object.
            ePdo.Fixed = pdo.Fixed;
            ePdo.Mandatory = pdo.Mandatory;
            ePdo.Virtual = pdo.Virtual;
            ePdo.Index = pdo.Index;
            ePdo.Name = pdo.Name;
            ePdo.Sm = pdo.Sm;
            ePdo.Su = pdo.Su;
            // A null excluded list keeps the stored exclusions unchanged. A non-null list, even an
            // empty one, replaces them.
            if (excluded != null && ePdo.Exclude != null)
            {
                ePdo.Exclude.Clear();
                foreach (var exIndex in excluded)
                {
                    ePdo.Exclude.Add(new EcInfoPdoExclude() { Index = exIndex });
                }
            }
            // Entries are replaced only when a new list is given and the stored list exists. A
            // null pdoEntries leaves the stored entries and the Virtual flag as they are.
            if (ePdo.PdoEntries != null && pdoEntries != null)
            {
                ePdo.PdoEntries.Clear();
                foreach (var entry in pdoEntries)
                {
                    // An existing EcInfoPdoEntry is reused and updated in place. Its object
                    // identity is kept, which the first search in FindPdoEntry relies on.
                    EcInfoPdoEntry pdoEntry = entry.EcPdoEntry ?? new EcInfoPdoEntry();
                    pdoEntry.Name = entry.Name;
                    pdoEntry.CustomProcessVariableName = entry.CustomProcessVariableName;
                    pdoEntry.Index = entry.Index;
                    // A new subindex of 0 becomes null only when the stored entry had no subindex
                    // and the entry has no Datatype. Otherwise the new value is stored. Example:
                    // stored null, new 0, Datatype null gives null. Stored null, new 0, Datatype
                    // set gives 0. Stored 3, new 0 gives 0.
                    pdoEntry.Subindex = (pdoEntry.Subindex == null && entry.Subindex == 0) ? (entry.Datatype == null ? (uint?)null : entry.Subindex) : entry.Subindex;
                    pdoEntry.BitLen = entry.BitLen;
                    pdoEntry.Datatype = entry.Datatype;
                    pdoEntry.SwapData = (EcPdoEntrySwapDataType)entry.SwapData;
                    // An empty comment is stored as null.
                    pdoEntry.Comment = String.IsNullOrEmpty(entry.Comment) ? null : entry.Comment;
                    pdoEntry.RootVarName = entry.RootVarName;
                    pdoEntry.SortingOrder = entry.SortingOrder;

                    ePdo.PdoEntries.Add(pdoEntry);
                }

                // Virtual attribute follows the number of PDO entries
                if (pdo.PdoEntries.Count != pdoEntries.Count)
                {
                    // Remove virtual attribute for a virtual PDO if it has PDO entries
                    if (pdoEntries.Count == 0)
                    {
                        // No PDO entries: mark PDO as virtual
                        if (ePdo.Virtual == null || ePdo.Virtual == false) ePdo.Virtual = true;
                    }
                    else
                    {
                        if (ePdo.Virtual == true) ePdo.Virtual = null;
                    }                    
                }
            }

            // Calc bit len
            ePdo.CalcBitLen();

            // Check sync manager
            EnableUsedSyncManager(ePdo);

            // Update dependencies
            if (!skipUpdateDependencies)
            {
                // Callers that write several PDOs can pass skipUpdateDependencies and update once
                // at the end.
                Slave.Device.UpdateDependencies();
            }

            // Done
            return true;
        }

        // Write list of Pdos
        public bool WritePdos(List<Pdo> pdoList, Dictionary<Pdo, List<uint>> pdoExcluded, Dictionary<Pdo, List<PdoEntry>> pdoEntries, bool isOutput)
        {
            // Delete previous PDOs
            var newPdos = pdoList.Where(p => p.EcPdo == null).ToList();
            // A wrapper without an underlying EcInfoPdo is new and goes through Add. A wrapper
            // with one is updated in place through Write.
            var updatePdos = pdoList.Where(p => p.EcPdo != null).ToList();
            ReadOnlyCollection<Pdo> pdos = isOutput ? OutputPdos : InputPdos;
            var deletedPdos = new List<Pdo>();
            foreach (var ePdo in pdos)
            {
                // An existing PDO is kept only if a non-new PDO with its index is in pdoList. The
                // match also requires both sides to have the same IsOutput value, so every other
                // existing PDO in this list is deleted.
                if (!newPdos.Any(p => p.Index == ePdo.Index && p.IsOutput == ePdo.IsOutput) && pdoList.Any(p => p.Index == ePdo.Index && p.IsOutput == ePdo.IsOutput)) continue;

                // Delete PDO
                if (!Delete(ePdo)) return false;
                // Deleted wrappers are recorded so the duplicate check during adding ignores them.
                // If a Delete fails, the method returns false with earlier deletions already
                // applied.
                deletedPdos.Add(ePdo);
            }

            // Dependencies are verified after each of the three phases: delete, add and update.
            Slave.Device.VerifyUpdateDependencies(false);

            // Add new PDOs
            foreach (var pdo in newPdos)
            {
                // No action required?
                if (Pdos.Any(p => p.Index == pdo.Index && p.IsOutput && pdo.IsOutput && !deletedPdos.Contains(p))) return false;

                // Get excluded pdos
                List<uint> excluded = null;
                // A PDO missing from either dictionary gets null here. Write then leaves the new
                // PDO's stored exclusions or entries as they were created.
                if(pdoExcluded != null && pdoExcluded.ContainsKey(pdo)) excluded = pdoExcluded[pdo];

                // Get PDO entries
                List<PdoEntry> entryList = null;
                if(pdoEntries != null && pdoEntries.ContainsKey(pdo)) entryList = pdoEntries[pdo];

                // Add PDO
                if(!Add(pdo, excluded, entryList, isOutput)) return false;
            }

            Slave.Device.VerifyUpdateDependencies(false);

            // Update PDOs
            foreach (var pdo in updatePdos)
            {
                // Get excluded pdos
                List<uint> excluded = null;
                if (pdoExcluded != null && pdoExcluded.ContainsKey(pdo)) excluded = pdoExcluded[pdo];

                // Get PDO entries
                List<PdoEntry> entryList = null;
                if (pdoEntries != null && pdoEntries.ContainsKey(pdo)) entryList = pdoEntries[pdo];

                // Write PDO
                if (!Write(pdo, excluded, entryList, false)) return false;
            }

            Slave.Device.VerifyUpdateDependencies(false);

            // Done
            return true;
        }

        public void ClearPdos(bool isOutput, bool skipUpdateDependencies = false)
        {
            // Clear the PDO list
            var pdoList = isOutput ? Slave.SlaveConfig.Information.OutputPdos : Slave.SlaveConfig.Information.InputPdos;
            // This always clears the information lists, whatever kind of slave it is, and leaves
            // the wrapper snapshots untouched.
            pdoList.Clear();

            // Update dependencies
            if (!skipUpdateDependencies) Slave.Device.UpdateDependencies();
        }

        // Change Pdo sync manager assignment
        public bool ChangeAssignment(Pdo pdo, uint? syncManager, bool tryOnly = false)
        {
            // tryOnly reports whether a change would happen, without changing anything. Example:
            // current Sm 2 and target 2 give false, target 3 gives true, and a null target with Sm
            // 2 gives true.
            if (tryOnly)
            {
                if (syncManager != null) return pdo.EcPdo.Sm != syncManager.Value;
                return pdo.EcPdo.Sm != null;
            }
            // Outside tryOnly the result is always true, also when nothing changed, so it does not
            // tell whether an edit took place.
            if (syncManager != null)
            {
                // Redundant?
                if (pdo.EcPdo.Sm != null && pdo.EcPdo.Sm.Value == syncManager.Value) return true;

                // Verify type
                bool isOutput = IsOutputPdo(pdo);

                // Set assignment
                pdo.EcPdo.Sm = syncManager.Value;

                // Exclude other Pdos
                foreach (var exclude in pdo.Excluded)
                {
                    var pdos = isOutput ? OutputPdos : InputPdos;
                    var expdo = pdos.FirstOrDefault(p => p.Index == exclude);
                    // Every PDO in this PDO's Excluded list, looked up by index in the same
                    // direction's snapshot, loses its own assignment through the bool overload.
                    // Each of those calls runs UpdateDependencies itself, before the final call
                    // below.
                    if (expdo != null) ChangeAssignment(expdo, false);
                }
                Slave.Device.UpdateDependencies();
                return true;
            }
            else
            {
                // Redundant?
                if (pdo.EcPdo.Sm == null) return true;

                // Clear assignment
                pdo.EcPdo.Sm = null;
                Slave.Device.UpdateDependencies();
                return true;
            }
        }

        /// <summary>
        /// With isAssigned false, this passes a null sync manager and so clears the assignment.
        /// With isAssigned true, it assigns the first sync manager of the matching type. It returns
        /// false when the wrapper's Sm is already set, even on tryOnly, when there are no sync
        /// managers, or when the lookup gives 0 or less. Example: a lookup result of 2 assigns sync
        /// manager 2, and 0 gives false.
        /// </summary>
        public bool ChangeAssignment(Pdo pdo, bool isAssigned, bool tryOnly = false)
        {
            // Get sync manager number
            uint? syncManager = null;
            if (isAssigned)
            {
                // Already in assigned state
                if (pdo.Sm != null) return false;

                // Get sync manager
                bool isOutput = IsOutputPdo(pdo);
                var sms = Slave.SlaveConfig.Information.SyncManagers;
                if (sms == null) return false;
                int sm = EcInfoSyncManager.LookupFirstOf(sms, isOutput ? EcSyncManagerType.EOutputs : EcSyncManagerType.EInputs);
                if (sm <= 0) return false;

                // Assign to sync manager
                syncManager = (uint)sm;
            }
            return ChangeAssignment(pdo, syncManager, tryOnly);
        }

        // Move PDOs
        public bool MovePdos(IEnumerable<Pdo> pdos, bool isOutput)
        {
            // Get list
            var pdoList = isOutput ? Slave.SlaveConfig.Information.OutputPdos : Slave.SlaveConfig.Information.InputPdos;

            // Loop
            var newList = new List<EcInfoPdo>();
            // Rebuilds the information list in the order of pdos, matching by Index. Example: a
            // list [0x1A00, 0x1A01, 0x1A02] and pdos [0x1A02, 0x1A00] become [0x1A02, 0x1A00], so
            // 0x1A01 is dropped. Indexes that are not in the list are skipped.
            foreach (var pdo in pdos)
            {
                // Find
                var item = pdoList.FirstOrDefault(p => p.Index == pdo.Index);
                if (item == null) continue;

                // Add
                newList.Add(item);
            }

            // Assign new list
            pdoList.Clear();
            // The same EcInfoPdo objects are put back, so existing wrappers still point at them.
            pdoList.AddRange(newList);

            // Update dependency
            Slave.SlaveConfig.UpdateDependency();
            // The slave configuration is updated first, then the device dependencies.
            Slave.Device.UpdateDependencies();

            // Done
            return true;
        }
        /// <summary>
        /// Moves the wrapper's EcInfoPdo by step in the information list. With tryOnly it only
        /// checks that the move is possible and updates nothing.
        /// </summary>
        public bool MovePdo(Pdo pdo, int step, bool tryOnly = false)
        {
            // Move item
            if (!MoveItem(IsOutputPdo(pdo) ? Slave.SlaveConfig.Information.OutputPdos : Slave.SlaveConfig.Information.InputPdos, pdo.EcPdo, step, tryOnly)) return false;

            // Update dependencies
            if (!tryOnly)
            {
                Slave.SlaveConfig.UpdateDependency();
                Slave.Device.UpdateDependencies();
            }

            // Done
            return true;
        }
        public bool MovePdoEntry(Pdo pdo, PdoEntry pdoEntry, int step, bool tryOnly = false)
        {
            // A copy of the wrapper's entries is reordered, and Write then replaces the stored
            // entries in the new order. The entry count does not change, so Virtual stays as it
            // is. A null excluded list keeps the stored exclusions.
            List<PdoEntry> pdoEntries = pdo.PdoEntries.ToList();
            if (MoveItem(pdoEntries,pdoEntry,step,tryOnly))
            {
                if (!tryOnly) return Write(pdo, null, pdoEntries, false);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Reorders only the caller's list. Nothing is written to the configuration.
        /// </summary>
        public bool MovePdoEntry(List<PdoEntry> pdoEntries, PdoEntry pdoEntry, int step, bool tryOnly = false)
        {
            return MoveItem(pdoEntries, pdoEntry, step, tryOnly);
        }

        /// <summary>
        /// With tryOnly the list is left alone and only the check result is returned.
        /// </summary>
        public static bool MoveItem(IList items, object item, int step, bool tryOnly = false)
        {
            if (tryOnly) return EcListHelper.CanMoveItem(items, item, step);
            return EcListHelper.MoveItem(items, item, step);
        }

        // List wrappers
        public class ItemListPdo : EcListHelper.IItemList
        {
            /// <summary>
            /// Gives EcListHelper index-based read access to a PDO wrapper collection.
            /// </summary>
            readonly ReadOnlyCollection<Pdo> _list;

            public ItemListPdo(ReadOnlyCollection<Pdo> list)
            {
                // The constructor throws ArgumentNullException when this assertion call reports
                // true.
                if (EcResources.Logger.InternalError.AssertListArgument(list, "EcEniSlavePdo.ItemListPdo: list is null!")) throw new ArgumentNullException("list");
                _list = list;
            }

            public EcListHelper.IItem Get(int idx)
            {
                // An index outside 0..Size()-1 throws from the ReadOnlyCollection indexer.
                return _list[idx];
            }

            public int Size()
            {
                return _list.Count;
            }
        }

        /// <summary>
        /// The same adapter as ItemListPdo, for sync unit wrappers.
        /// </summary>
        public class ItemListSyncUnit : EcListHelper.IItemList
        {
            readonly ReadOnlyCollection<SyncUnit> _list;

            public ItemListSyncUnit(ReadOnlyCollection<SyncUnit> list)
            {
                // The constructor throws ArgumentNullException when this assertion call reports
                // true.
                if (EcResources.Logger.InternalError.AssertListArgument(list, "EcEniSlavePdo.ItemListSyncUnit: list is null!")) throw new ArgumentNullException("list");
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


        // Update sync unit
        public bool UpdateSyncUnit(SyncUnit su, bool skipUpdateDependencies = false)
        {
            // Change cyclic task index
            su.EcSyncUnit.CyclicTaskIdx = su.CyclicTaskIdx;

            // Update
            if (!skipUpdateDependencies) Slave.Device.UpdateDependencies();
            // Only CyclicTaskIdx is written back to the stored sync unit. A changed Content is not
            // stored. The result is always true.
            return true;
        }

        // Compare routine
        static int ComparePdo(EcInfoPdo p1, EcInfoPdo p2)
        {
            // Index is unsigned, so it is compared with < and > to give -1, 0 or 1. Example:
            // 0x1600 against 0x1A00 gives -1.
            if(p1.Index > p2.Index) return 1;
            if(p1.Index < p2.Index) return -1;
            return 0;
        }

        // Sort PDO list
        public void Sort(bool isOutput)
        {
            var pdoList = isOutput ? Slave.SlaveConfig.Settings.OutputPdos : Slave.SlaveConfig.Settings.InputPdos;
            // Sorts the settings list in ascending Index order without updating dependencies.
            // List.Sort is not stable, so PDOs with equal indexes may swap places.
            pdoList.Sort(ComparePdo);
        }

        /// <summary>
        /// Wrappers with no underlying EcInfoPdo are ignored.
        /// </summary>
        public void EnableUsedSyncManager(Pdo pdo)
        {
            // Not applicable?
            if (pdo.EcPdo == null) return;

            // Delegate
            EnableUsedSyncManager(pdo.EcPdo);
        }

        private void EnableUsedSyncManager(EcInfoPdo pdo)
        {
            // This acts only for slaves without MDP that support CoE PDO assignment, and only for
            // PDOs with a nonzero BitLen and an assigned sync manager.
            if (Slave.IsSupported(EcEniSlave.EFeature.EMdp)) return;
            if (!Slave.IsSupported(EcEniSlave.EFeature.ECoePdoAssign)) return;
            if (pdo.BitLen == 0 || pdo.Sm == null) return;

            // Check sync managers
            int sm = (int)pdo.Sm.Value;
            var sms = Slave.SlaveConfig.Information.SyncManagers;
            // Turns on the assigned sync manager only when its Enable flag is explicitly false. A
            // null flag, or a number at or beyond the list count, is left alone. Dependencies are
            // updated only when the flag changed.
            if (sm < sms.Count && sms[sm].Enable != null && sms[sm].Enable == false)
            {
                sms[sm].Enable = true;
                Slave.Device.UpdateDependencies();
            }
        }

        // Convert EcInfoPdo into
        internal static Pdo ConvertPdo(EcInfoPdo ecInfoPdo, bool? isOutput = null)
        {
            // Create
            var pdo = new EcEniSlavePdo.Pdo()
            {
                EcPdoObject = ecInfoPdo,
                ExcludedSm = ecInfoPdo.ExcludedSm,
                Fixed = ecInfoPdo.Fixed,
                Mandatory = ecInfoPdo.Mandatory,
                Virtual = ecInfoPdo.Virtual,
                Sm = ecInfoPdo.Sm,
                Su = ecInfoPdo.Su,
                Index = ecInfoPdo.Index,
                Name = ecInfoPdo.Name,
                Excluded = ecInfoPdo.Exclude.Select(ex => ex.Index).ToList(),
                BitLen = ecInfoPdo.BitLen,
                IsOutput = isOutput ?? ecInfoPdo.Type == EcPdoType.EOutput,
                MdpGenerated = ecInfoPdo.MdpGenerated,
                DependOnSlot = ecInfoPdo.DependOnSlot,
                DependOnSlotGroup = ecInfoPdo.DependOnSlotGroup,
                Oversampling = ecInfoPdo.OsFac != null && ecInfoPdo.OsIndexInc != null
            };

            // Loop Pdo entries
            pdo.PdoEntries = new List<EcEniSlavePdo.PdoEntry>();
            // Each entry wrapper keeps a reference to its source EcInfoPdoEntry in
            // EcPdoEntryObject, so Write can update that object in place. In the initializer, a
            // null isOutput takes the direction from the PDO's Type, and Oversampling is set only
            // when both OsFac and OsIndexInc are present.
            foreach (EcInfoPdoEntry entry in ecInfoPdo.PdoEntries)
            {
                // Create
                var pdoEntry = new EcEniSlavePdo.PdoEntry()
                {
                    EcPdoEntryObject = entry,
                    Name = entry.Name,
                    CustomProcessVariableName = entry.CustomProcessVariableName,
                    Index = entry.Index,
                    Subindex = entry.Subindex,
                    BitLen = entry.BitLen,
                    Comment = entry.Comment,
                    Datatype = entry.Datatype,
                    RootVarName = entry.RootVarName,
                    SwapData = (EcEniSlavePdo.ESwapDataType)entry.SwapData,
                    SortingOrder = entry.SortingOrder,
                    DependOnSlot = entry.DependOnSlot,
                    DependOnSlotGroup = entry.DependOnSlotGroup
                };

                // Add
                pdo.PdoEntries.Add(pdoEntry);
            }

            // Done
            return pdo;
        }

        // PDO Wrapper
        public class Pdo : EcListHelper.IItem
        {
            // Properties
            internal EcInfoPdo EcPdo => (EcInfoPdo)EcPdoObject;
            /// <summary>
            /// Holds the stored EcInfoPdo, which the internal EcPdo casts back. It is null for
            /// wrappers not yet added, and WritePdos treats those as new.
            /// </summary>
            public object EcPdoObject { get; set; }
            public List<PdoEntry> PdoEntries { get; set; }
            public List<uint> ExcludedSm { get; set; }
            public bool Fixed { get; set; }
            public bool? Mandatory { get; set; }
            public bool? Virtual { get; set; }
            public uint? Sm { get; set; }
            public uint? Su { get; set; }
            public uint Index { get; set; }
            public string Name { get; set; }
            public List<uint> Excluded { get; set; }
            public uint BitLen { get; set; }
            public bool IsOutput { get; set; }
            public bool MdpGenerated { get; set; }
            public bool DependOnSlot { get; set; }
            public bool DependOnSlotGroup { get; set; }
            public bool Oversampling { get; set; }

            /// <summary>
            /// New wrappers start with empty lists instead of null.
            /// </summary>
            public Pdo()
            {
                PdoEntries = new List<EcEniSlavePdo.PdoEntry>();
                Excluded = new List<UInt32>();
                ExcludedSm = new List<UInt32>();
            }

            public Pdo Clone()
            {
                // MemberwiseClone is shallow. Entries are cloned and Excluded is copied, but
                // ExcludedSm and EcPdoObject are shared, so Write on a clone edits the same stored
                // PDO.
                var rtn = (Pdo)MemberwiseClone();
                rtn.PdoEntries = PdoEntries.Select(pdoEntry => pdoEntry.Clone()).ToList();
                rtn.Excluded = new List<uint>(Excluded);
                return rtn;
            }

            // Hashing / comparison
            public string ToListItem()
            {
                // Example: an output PDO with Index 0x1A00 gives "0x1A00 [OUT]".
                return string.Format("0x{0:X4} [{1}]", Index, IsOutput ? "OUT" : "IN");
            }

            public Int32 ToHashItem()
            {
                // Concatenates the fields into a string and hashes it. DependOnSlot,
                // DependOnSlotGroup, Oversampling and EcPdoObject are not included, so changes to
                // them leave the value unchanged.
                string crx = "";
                crx += PdoEntries.Aggregate("", (c, e) => c + e.ToHashItem());
                crx += (ExcludedSm == null) ? "" : ExcludedSm.Aggregate("", (c, e) => c + e);
                crx += Fixed;
                crx += (Mandatory == null) ? "" : Mandatory.ToString();
                crx += (Virtual == null) ? "" : Virtual.ToString();
                crx += (Sm == null) ? "" : Sm.ToString();
                crx += (Su == null) ? "" : Su.ToString();
                crx += Index;
                crx += string.IsNullOrEmpty(Name) ? "" : Name;
                crx += (Excluded == null) ? "" : Excluded.Aggregate("", (c, e) => c + e);
                crx += BitLen;
                crx += IsOutput;
                crx += MdpGenerated;
                return crx.GetHashCode();
            }

            /// <summary>
            /// Example: Index 0x1600 with no name gives "0x1600: ---".
            /// </summary>
            public override string ToString()
            {
                // Done
                return string.Format("0x{0:X4}: {1}", Index, Name ?? "---");
            }
        }

        public class PdoEntry : EcListHelper.IItem
        {
            // Properties
            internal EcInfoPdoEntry EcPdoEntry => (EcInfoPdoEntry)EcPdoEntryObject;
            /// <summary>
            /// Holds the stored EcInfoPdoEntry, which EcPdoEntry casts back. When it is null, Write
            /// creates a new stored entry.
            /// </summary>
            public object EcPdoEntryObject { get; set; }
            public string Name { get; set; }
            public string CustomProcessVariableName { get; set; }
            public uint Index { get; set; }
            public uint? Subindex { get; set; }
            public uint BitLen { get; set; }
            public string Comment { get; set; }
            public String Datatype { get; set; }
            public ESwapDataType SwapData { get; set; }
            public string RootVarName { get; set; }
            public uint SortingOrder { get; set; }
            public bool DependOnSlot { get; set; }
            public bool DependOnSlotGroup { get; set; }

            // Clone
            public PdoEntry Clone()
            {
                // The copy is shallow, so a clone shares EcPdoEntryObject, and Write updates that
                // same stored entry.
                return (PdoEntry)MemberwiseClone();
            }

            // Hashing / comparison
            public string ToListItem()
            {
                // Subindex uses decimal D4 formatting and a null Subindex shows as 0. Example:
                // Index 0x6000 with Subindex 1 gives "0x6000-0x0001".
                return string.Format("0x{0:X4}-0x{1:D4}", Index, Subindex ?? 0);
            }

            public Int32 ToHashItem()
            {
                string crx = "";
                crx += string.IsNullOrEmpty(Name) ? "" : Name;
                crx += string.IsNullOrEmpty(CustomProcessVariableName) ? "" : CustomProcessVariableName;
                crx += Index;
                // A null subindex contributes uint.MaxValue, so it hashes differently from a
                // subindex of 0.
                crx += Subindex ?? uint.MaxValue;
                crx += BitLen;
                crx += string.IsNullOrEmpty(Comment) ? "" : Comment;
                crx += Datatype;
                crx += SwapData;
                crx += string.IsNullOrEmpty(RootVarName) ? "" : RootVarName;
                crx += SortingOrder;
                return crx.GetHashCode();
            }

            public override string ToString()
            {
                // Done
                return string.Format("0x{0:X4}:{1:D2}: {2}", Index, Subindex ?? 0, Name ?? "---");
            }
        }

        /// <summary>
        /// A read-only copy made by Create. Changing it does not change the slave configuration.
        /// </summary>
        public class SyncManager
        {
            public ESyncManagerType Type { get; set; }
            public UInt32? DefaultSize { get; set; }
            public UInt32? MinSize { get; set; }
            public UInt32? MaxSize { get; set; }
            public bool? Virtual { get; set; }
            public UInt32 StartAddress { get; set; }
        }

        public class SyncUnit : EcListHelper.IItem
        {
            /// <summary>
            /// Idx is the position in the slave information's sync unit list, set by Read.
            /// </summary>
            public int Idx { get; set; }
            internal EcInfoSyncUnit EcSyncUnit { get; set; }
            public string Content { get; set; }
            public UInt32 CyclicTaskIdx { get; set; }

            // Hashing / comparison
            public string ToListItem()
            {
                // Example: Idx 2 gives "0x0002".
                return string.Format("0x{0:X4}", Idx);
            }

            public Int32 ToHashItem()
            {
                string crx = "";
                crx += Idx;
                crx += CyclicTaskIdx;
                crx += string.IsNullOrEmpty(Content) ? "" : Content;
                return crx.GetHashCode();
            }
        }

        /// <summary>
        /// A copy made by Create. Sm and Su are kept as they were in the source FMMU.
        /// </summary>
        public class Fmmu
        {
            public EFmmuType Type { get; set; }
            public uint? Sm { get; set; }
            public uint? Su { get; set; }
        }
    }
}
