/*
 * Wraps a modular slave's slot and module description in editable objects and applies slot edits
 * back to the slave configuration. Create builds the Module/ModuleEntry catalogue and the Slot
 * list from the slave's module and slot lists, and Read then pairs slots with modules from the
 * configured slot–module pairs. The edit methods (ApplySlot, ClearSlot, MoveModule, CopyModule,
 * SetCustomModuleName) go through the slave's slot list, then call Update to rewrite the
 * configured pairs, then ask the device to update dependencies. The static Relocate methods and
 * the Get…Increment methods shift object, PDO and init-command indices by slot-instance and
 * slot-group offsets.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace EcEniEngine
{
    //=== EcEniSlaveMdp =====================================
    //! ENI-Datenhaltungsklasse: Modular Slave
    /*!
        Diese Klasse enthält alle Daten und Methoden, die sich auf die ENI für modulare Slaves beziehen.
        Sie wird zum EcEniSlave als Wertebereich des Attributes MdpData vom Typ EcEniSlaveMdp hinzugefügt.
     
        \image html ModularDevice_EcEniSlaveMdp_Image.jpg
     
    /********************************************************************/
    public class EcEniSlaveMdp
    {
        #region Nested types

        //=== Slot =============================================
        public class Slot
        {
            /// <summary>
            /// Owner that holds the slot–module pairs; set by Create, and ModuleEntry returns null
            /// while it is unset.
            /// </summary>
            internal EcEniSlaveMdp Parent { get; set; }
            /// <summary>
            /// Underlying slot-list entry; the edit methods use its SlotNr, and the relocation
            /// methods use its SlotNr and slot increments.
            /// </summary>
            internal EcEniMdpSlotEntry EcSlot { get; set; }

            public UInt32 Nr { get; set; }
            public string Name { get; set; }
            public byte[] ImageData { get; set; }
            /// <summary>
            /// Derived on each access through ModuleEntry, so it reflects the owner's current
            /// SlotModulePairs and is never stored.
            /// </summary>
            public bool IsModuleAssigned { get { return ModuleEntry != null; } }
            public ModuleEntry ModuleEntry
            {
                get
                {
                    if (Parent == null)
                        return null;

                    // Matches by reference, so only Slot instances taken from the owner's Slots
                    // list find their pair.
                    return Parent.GetAssignedModuleOfSlot(this);
                }
            }
        }

        //=== Module ===========================================
        public class Module
        {
            /// <summary>
            /// Owning slave data, set by Create.
            /// </summary>
            internal EcEniSlaveMdp Parent { get; set; }

            public string Name { get; set; }
            public byte[] ImageData { get; set; }
            /// <summary>
            /// Starts as an empty read-only list so enumerating a fresh Module never meets null;
            /// Create replaces it with the filled list.
            /// </summary>
            public ReadOnlyCollection<ModuleEntry> ModuleEntries { get; set; }

            public Module()
            {
                ModuleEntries = new List<ModuleEntry>().AsReadOnly();
            }
        }

        //=== ModuleEntry ======================================
        public class ModuleEntry
        {
            /// <summary>
            /// Owning Module, set by Create.
            /// </summary>
            internal Module Parent { get; set; }
            /// <summary>
            /// Source entry; FindModuleEntry compares through its ModuleType, and the relocation
            /// methods read its PDO and init-command lists, so it must be set before any of these
            /// are used.
            /// </summary>
            internal EcEniModuleEntry EcEniModuleEntry { get; set; }

            public string Name { get; set; }
            public uint ModuleIdent { get; set; }
            public string ModuleName { get; set; }
            public string ModuleType { get; set; }
            public string ModuleClass { get; set; }
            public string Description { get; set; }
            public byte[] ImageData { get; set; }
            public byte[] ModuleClassImageData { get; set; }
            /// <summary>
            /// Filled by Create with each safety parameter PDO of the module type, converted
            /// through EcEniSlavePdo.ConvertPdo.
            /// </summary>
            public List<EcEniSlavePdo.Pdo> SafetyParaMapping { get; set; }

            public ModuleEntry()
            {
                SafetyParaMapping = new List<EcEniSlavePdo.Pdo>();
            }
        }

        //=== ItemListSlotModule ===============================
        public class ItemListSlotModule : EcListHelper.IItemList
        {
            /// <summary>
            /// Read-only adapter that exposes the slot–module pairs to EcListHelper through index
            /// access and a count.
            /// </summary>
            private readonly ReadOnlyCollection<SlotModule> _list;
            public ItemListSlotModule(ReadOnlyCollection<SlotModule> list)
            {
                // The constructor throws ArgumentNullException when the logger's list check
                // reports a failure, so no adapter exists with an unchecked list.
                if (EcResources.Logger.InternalError.AssertListArgument(list, "EcEniSlaveMdp.ItemListSlotModule: list is null!"))
                    throw new ArgumentNullException("list");

                _list = list;
            }
            /// <summary>
            /// Passes the index straight to the list, so an index outside 0..Size()-1 throws as the
            /// collection does.
            /// </summary>
            public EcListHelper.IItem Get(int idx)
            {
                return _list[idx];
            }
            public int Size()
            {
                return _list.Count;
            }
        }

        //=== SlotModule =======================================
        public class SlotModule : EcListHelper.IItem
        {
            #region Public properties

            /// <summary>
            /// Configured pair this view was built from in Read; GetSlotNumberForPdoIndex and
            /// GetSlotNumberForCoeIndex read its Data and UsedSlotNumber.
            /// </summary>
            internal EcConfigSlotModulePair EcSlotModulePair { get; set; }

            public string Name { get; set; }
            public Slot Slot { get; set; }
            public ModuleEntry ModuleEntry { get; set; }
            /// <summary>
            /// Object dictionary indices of the module already shifted for this pair's slot, as
            /// computed by GetRelatedOdEntries.
            /// </summary>
            public List<UInt32> RelatedOdEntries { get; set; }

            #endregion

            #region Public methods

            //=== ToListItem ===========================================
            public string ToListItem()
            {
                // The "0x" prefixes are literal text: the slot number is written in decimal padded
                // to four digits and the ident in eight hex digits, so slot 5 with ident 0x1234
                // gives "0x0005-0x00001234", and an empty slot gives ident 0x00000000.
                return string.Format("0x{0:D4}-0x{1:X8}",
                    Slot.Nr,
                    ModuleEntry != null ? ModuleEntry.ModuleIdent : 0);
            }

            //=== ToHashItem ===========================================
            public int ToHashItem()
            {
                // Hashes the custom name, slot number and module ident joined as text; name
                // "Axis", slot 2 and ident 0x1234 give the string "Axis24660".
                string str = "";

                // add customized name
                str += string.IsNullOrEmpty(Name) ? "" : Name;

                // concatenation
                str += Slot.Nr;
                // A slot without a module contributes "0", so only the name and slot number vary
                // for empty pairs.
                str += ModuleEntry != null ? ModuleEntry.ModuleIdent : 0;

                // return total hash code
                return str.GetHashCode();
            }

            #endregion
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Slave this data belongs to; all edits and lookups go through its slot list, module list
        /// and configuration.
        /// </summary>
        public EcEniSlave Slave { get; private set; }

        public ReadOnlyCollection<Slot> Slots { get; set; }
        public ReadOnlyCollection<Module> Modules { get; set; }
        /// <summary>
        /// Within this class the list is only replaced by Read; Update rewrites the configured
        /// pairs but not this list.
        /// </summary>
        public ReadOnlyCollection<SlotModule> SlotModulePairs { get; set; }

        /// <summary>
        /// Copied from the configuration in Read; SetDownloadSlotConfiguration writes the
        /// configuration but not this property.
        /// </summary>
        public bool DownloadSlotConfiguration { get; set; }

        #endregion
        
        #region Construction, destruction
        
        //=== Constructor ==========================================
        private EcEniSlaveMdp(EcEniSlave slave)
        {
            // Starts with empty read-only lists, so a slave without modular support still gets an
            // object whose lists can be enumerated.
            Slave = slave;
            Slots = new List<Slot>().AsReadOnly();
            Modules = new List<Module>().AsReadOnly();
            SlotModulePairs = new List<SlotModule>().AsReadOnly();
        }

        //=== Create ===========================================
        public static EcEniSlaveMdp Create(EcEniSlave slave)
        {
            // Returns null when the logger's argument check reports a failure, so callers must
            // handle a null result.
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, "EcSlaveMdp: slave is null!"))
                return null;

            var slaveMdp = new EcEniSlaveMdp(slave);

            // A slave without modular support keeps the empty lists set by the constructor.
            if (!slave.SlaveConfig.Information.MdpSupported)
                return slaveMdp;

            var modules = new List<Module>();

            foreach (var curMdpModule in slave.MdpModulesList)
            {
                // Each module keeps a link to this object, and each of its entries links back to
                // the module, so lookups can walk from an entry to its slot data.
                var module = new Module()
                {
                    Parent = slaveMdp,
                    ImageData = curMdpModule.ImageData,
                    Name = curMdpModule.Name,
                };

                var moduleEntries = new List<ModuleEntry>();

                // Iterates the module itself, which yields its module entries in their source
                // order.
                foreach (var curEcModuleEntry in curMdpModule)
                {
                    var moduleEntry = new ModuleEntry()
                    {
                        Parent = module,
                        ImageData = curEcModuleEntry.ImageData,
                        ModuleClassImageData = curEcModuleEntry.ModuleClassImageData,
                        Name = curEcModuleEntry.Name,
                        ModuleIdent = curEcModuleEntry.ModuleType.ModuleIdent,
                        ModuleName = curEcModuleEntry.ModuleType.Name,
                        ModuleType = curEcModuleEntry.ModuleType.Type,
                        ModuleClass = curEcModuleEntry.ModuleType.ModuleClass,
                        Description = curEcModuleEntry.Description,
                        EcEniModuleEntry = curEcModuleEntry,
                        SafetyParaMapping = curEcModuleEntry.ModuleType.SafetyParaMapping.Select(ecInfoPdo =>
                            EcEniSlavePdo.ConvertPdo(ecInfoPdo)).ToList(),
                    };

                    moduleEntries.Add(moduleEntry);
                }

                module.ModuleEntries = moduleEntries.AsReadOnly();
                modules.Add(module);
            }

            // Modules are set before slots are built; the pairs that link them come only from
            // Read.
            slaveMdp.Modules = modules.AsReadOnly();

            var slots = new List<Slot>();

            foreach (var ecMdpSlotEntry in slave.MdpSlotList)
            {
                // Slot number and name are copied from the slot entry; whether a module is
                // assigned is worked out later from the pairs.
                var slot = new Slot()
                {
                    Parent = slaveMdp,
                    ImageData = ecMdpSlotEntry.ImageData,
                    Nr = ecMdpSlotEntry.SlotNr,
                    Name = ecMdpSlotEntry.SlotName,
                    EcSlot = ecMdpSlotEntry,
                };

                slots.Add(slot);
            }

            slaveMdp.Slots = slots.AsReadOnly();

            // SlotModulePairs is still empty here, so every slot reports no module until Read has
            // run.
            return slaveMdp;
        }

        //=== Read =================================================
        public void Read()
        {
            // Rebuilds the pair view from the configured pairs; the slot-to-index list is built
            // once and shared by all GetRelatedOdEntries calls.
            var slotModulePairs = new List<SlotModule>();
            var slotToIndexList = Slave.SlaveConfig.Settings.SlotModulePairs.CreateSlotToIndexList();

            foreach (var ecSlotModulePair in Slave.SlaveConfig.Settings.SlotModulePairs)
            {
                // find slot with slot number
                var slot = FindSlot(ecSlotModulePair.UsedSlotNumber);

                // Pairs whose slot number is not in Slots are left out, not reported.
                if (slot == null)
                    continue;

                // find module with module ident
                var moduleEntry = FindModuleEntry(ecSlotModulePair.Module.ModuleIdent);

                // Pairs whose module ident matches no catalogue entry are also left out, so the
                // view can hold fewer pairs than the configuration.
                if (moduleEntry == null)
                    continue;

                List<uint> relatedOdEntries = GetRelatedOdEntries(slotToIndexList, ecSlotModulePair, slot.Nr);

                var slotModulePair = new SlotModule()
                {
                    EcSlotModulePair = ecSlotModulePair,
                    Slot = slot,
                    ModuleEntry = moduleEntry,
                    Name = ecSlotModulePair.CustomModuleName,
                    RelatedOdEntries = relatedOdEntries,
                };

                slotModulePairs.Add(slotModulePair);
            }

            // Replaced as a whole so readers of the old list never see a half-built one.
            SlotModulePairs = slotModulePairs.AsReadOnly();
            DownloadSlotConfiguration = Slave.SlaveConfig.Information.Slots.DownloadModuleIdentList;
        }

        /// <summary>
        /// Shifts every object of the pair's profile dictionary by the increment listed for this
        /// slot and for the object's dependency kind.
        /// </summary>
        private List<uint> GetRelatedOdEntries(List<EcConfigSlotModulePairList.SlotToIndex> slotToIndexList, EcConfigSlotModulePair slotModulePair, uint slotNr)
        {
            var relatedOdIndices = new List<UInt32>();
            // No profile or no dictionary gives an empty list, not null.
            EcInfoProfile profile = slotModulePair.Data.OrgData.Profile;

            if (profile == null || profile.ObjectDictionary == null)
                return relatedOdIndices;

            List<KeyValuePair<UInt32, EcInfoOdObject>> kvpList = profile.ObjectDictionary.Objects.ToList();
            foreach (KeyValuePair<UInt32, EcInfoOdObject> kvp in kvpList)
            {
                // Objects whose DependOnSlot is false are matched against Group entries, so
                // objects tied to neither a slot nor a group are still shifted when a Group entry
                // exists for this slot.
                EcConfigSlotModulePairList.SlotToIndex slotToIndex = slotToIndexList.FirstOrDefault(m =>
                                                    (m.SlotNr == slotNr) &&
                                                    (m.DependOn == (kvp.Value.DependOnSlot ? EcInfoOdObject.EDependOnSlot.Slot : EcInfoOdObject.EDependOnSlot.Group)));

                // Objects with no matching slot-to-index entry are left out of the result.
                if (slotToIndex == null)
                    continue;

                // Object 0x6000 with increment 0x20 yields 0x6020.
                var curIndex = kvp.Value.Index + slotToIndex.Increment;
                relatedOdIndices.Add(curIndex);
            }

            return relatedOdIndices;
        }

        #endregion

        #region Public methods

        //=== FindModuleEntry ======================================
        public ModuleEntry FindModuleEntry(uint moduleIdent)
        {
            // Returns the first entry whose module ident matches, going through modules and then
            // entries in catalogue order, so a later entry with the same ident is never returned.
            foreach (var module in Modules)
            {
                foreach (var moduleEntry in module.ModuleEntries)
                {
                    if (moduleEntry.EcEniModuleEntry.ModuleType.ModuleIdent == moduleIdent)
                    {
                        return moduleEntry;
                    }
                }
            }

            return null;
        }

        //=== FindModuleEntry ======================================
        public ModuleEntry FindModuleEntry(string moduleType)
        {
            foreach (var module in Modules)
            {
                foreach (var moduleEntry in module.ModuleEntries)
                {
                    // Type comparison uses string Equals, which is case-sensitive and ordinal; the
                    // first match in catalogue order wins.
                    if (moduleEntry.EcEniModuleEntry.ModuleType.Type.Equals(moduleType))
                    {
                        return moduleEntry;
                    }
                }
            }

            return null;
        }

        //=== FindSlot =============================================
        public Slot FindSlot(uint slotNr)
        {
            // First slot with that number, or null when none exists.
            return Slots.FirstOrDefault(slot => slot.Nr == slotNr);
        }

        //=== GetAssignedModuleOfSlot ==============================
        public ModuleEntry GetAssignedModuleOfSlot(Slot slot)
        {
            // Slots are compared by reference against the pairs built in Read.
            foreach (var slotModulePair in SlotModulePairs)
            {
                if (slotModulePair.Slot == slot)
                {
                    return slotModulePair.ModuleEntry;
                }
            }

            return null;
        }

        //=== GetCustomModuleNameOfSlot ============================
        public string GetCustomModuleNameOfSlot(Slot slot)
        {
            // Returns the pair's Name as stored, which can be null; "" is returned only when the
            // slot has no pair.
            foreach (var slotModulePair in SlotModulePairs)
            {
                if (slotModulePair.Slot == slot)
                {
                    return slotModulePair.Name;
                }
            }

            return "";
        }

        //=== GetLastUsedSlotIdx ===================================
        public int GetLastUsedSlotIdx()
        {
            // Counts positions in Slots, not slot numbers: with modules at positions 0 and 2 of
            // four slots the result is 2, and with no module assigned it is -1.
            int slotIdx = 0;
            int lastUsedSlotIdx = -1;

            foreach (var slot in Slots)
            {
                if (slot.IsModuleAssigned)
                    lastUsedSlotIdx = slotIdx;

                slotIdx++;
            }

            return lastUsedSlotIdx;
        }

        //=== ApplySlotAndMoveSubsequentAssignments ==============================
        public bool ApplySlotAndMoveSubsequentAssignments(Slot slot, ModuleEntry moduleEntry, Dictionary<UInt32, UInt32> movedAssignments = null)
        {
            // The slot's current assignment state is passed on, so an occupied slot is assigned
            // differently from an empty one; movedAssignments is handed through for the slot list
            // to fill.
            if (!Slave.MdpSlotList.AssignSlot(slot.EcSlot.SlotNr, moduleEntry.EcEniModuleEntry, null, slot.IsModuleAssigned, movedAssignments))
                return false;

            // Update runs only after a successful assignment, so a rejected call leaves the
            // configured pairs and dependencies untouched.
            Update();
            Slave.Device.UpdateDependencies();

            return true;
        }

        //=== ApplySlot ============================================
        public bool ApplySlot(Slot slot, ModuleEntry moduleEntry, string name)
        {
            // Assigns with a custom name and without moving other assignments, even if the slot is
            // occupied.
            if (!Slave.MdpSlotList.AssignSlot(slot.EcSlot.SlotNr, moduleEntry.EcEniModuleEntry, name, false, null))
                return false;

            Update();
            Slave.Device.UpdateDependencies();

            return true;
        }

        //=== ClearSlot ============================================
        public bool ClearSlot(Slot slot, Dictionary<UInt32, UInt32> movedAssignments = null, bool moveSubsequentAssignments = false)
        {
            // When moveSubsequentAssignments is true the slot list may shift later modules; any
            // moves go into movedAssignments when a dictionary is given.
            if (!Slave.MdpSlotList.ClearSlot(slot.EcSlot.SlotNr, moveSubsequentAssignments, movedAssignments))
                return false;

            Update();
            Slave.Device.UpdateDependencies();

            return true;
        }

        //=== MoveModule ===========================================
        public bool MoveModule(Slot src, Slot dst)
        {
            // Both checks use the pair view from Read, so a source without a module or an occupied
            // target returns false before anything changes.
            if (!src.IsModuleAssigned)
                return false;

            if (dst.IsModuleAssigned)
                return false;

            // The moves the slot list reports are collected here and not returned to the caller.
            var movedAssignments = new Dictionary<UInt32, UInt32>();

            if (!Slave.MdpSlotList.MoveModule(src.EcSlot, dst.EcSlot, movedAssignments))
                return false;

            Update();
            Slave.Device.UpdateDependencies();

            return true;
        }

        //=== CopyModule ===========================================
        public bool CopyModule(Slot src, Slot dst)
        {
            if (!src.IsModuleAssigned)
                return false;
            
            // Looks the module up again by the source's ident, so the target gets the first
            // catalogue entry with that ident.
            var moduleEntry = FindModuleEntry(src.ModuleEntry.EcEniModuleEntry.ModuleType.ModuleIdent);

            if (moduleEntry == null)
                return false;
            
            var movedAssignments = new Dictionary<UInt32, UInt32>();

            // Assigns by slot number with the fourth argument set to true, unlike ApplySlot.
            if (!Slave.MdpSlotList.AssignSlot(dst.Nr, moduleEntry.EcEniModuleEntry, null, true, movedAssignments))
                return false;

            // Update must come before CopyAssignment, because CopyAssignment builds the target's
            // slot-to-index list from the configured pairs that Update has just rewritten.
            Update();
            CopyAssignment(src, dst);
            Slave.Device.UpdateDependencies();                        

            return true;
        }

        /// <summary>
        /// Carries the source slot's custom name and its slot-dependent CoE init commands over to
        /// the target slot.
        /// </summary>
        private void CopyAssignment(Slot src, Slot dst)
        {
            //--- Copy customized name if it doesn't exist in dst yet -------
            string customName = src.Parent.Slave.MdpData.GetCustomModuleNameOfSlot(src);

            if (!string.IsNullOrEmpty(customName))
            {
                // The name is copied only when no slot with a module already reports that same
                // custom name.
                if (!Slots.Where(slot => slot.IsModuleAssigned).Any(slot => (customName.Equals(GetCustomModuleNameOfSlot(slot)))))
                {                        
                    SetCustomModuleName(dst, customName);                        
                }                    
            }

           //---- Copy Init Commands --------------------------
            EcConfigSlotModulePairList srcSlotModulePairList = src.Parent.Slave.SlaveConfig.Settings.SlotModulePairs;
            // Source and target lists are read through each slot's own owner, so the two slots may
            // belong to different slave objects.
            EcConfigSlotModulePairList dstSlotModulePairList = dst.Parent.Slave.SlaveConfig.Settings.SlotModulePairs;
            List<EcConfigSlotModulePairList.SlotToIndex> srcSlotToIndexList = srcSlotModulePairList.CreateSlotToIndexList();
            List<EcConfigSlotModulePairList.SlotToIndex> dstSlotToIndexList = dstSlotModulePairList.CreateSlotToIndexList();

            foreach (EcConfigSlotModulePair slotModulePair in srcSlotModulePairList)
            {                
                // Only the configured pair placed in the source slot supplies objects to copy.
                if (slotModulePair.UsedSlotNumber != src.Nr)
                    continue;

                // A missing profile or dictionary ends the whole copy of init commands, not only
                // this pair.
                EcInfoProfile profile = slotModulePair.Data.Profile;
                if (profile == null || profile.ObjectDictionary == null)
                    return;

                List<KeyValuePair<UInt32, EcInfoOdObject>> kvpList = profile.ObjectDictionary.Objects.ToList();
                foreach (KeyValuePair<UInt32, EcInfoOdObject> kvp in kvpList)
                {                    
                    //--- Index des anzupassenden Slots holen ----------------
                    EcConfigSlotModulePairList.SlotToIndex srcSlotToIndex = srcSlotToIndexList.FirstOrDefault(m =>
                                                        (m.SlotNr == src.Nr) &&
                                                        (m.DependOn == (kvp.Value.DependOnSlot ? EcInfoOdObject.EDependOnSlot.Slot : EcInfoOdObject.EDependOnSlot.Group)));

                    // Both the source and target increments must exist for the object's dependency
                    // kind, or the object is skipped.
                    EcConfigSlotModulePairList.SlotToIndex dstSlotToIndex = dstSlotToIndexList.FirstOrDefault(m =>
                                                        (m.SlotNr == dst.Nr) &&
                                                        (m.DependOn == (kvp.Value.DependOnSlot ? EcInfoOdObject.EDependOnSlot.Slot : EcInfoOdObject.EDependOnSlot.Group)));

                    if ((srcSlotToIndex == null) || (dstSlotToIndex == null))
                        continue;

                    // Copied to an array first, so commands added to the target's list in this
                    // loop are not visited again when both slots share one slave.
                    EcInfoCoEInitCommand[] initCmdArray = src.Parent.Slave.SlaveConfig.Information.Mailbox.CoE.CoEInitCommands.ToArray();
                    foreach (EcInfoCoEInitCommand cmd in initCmdArray)
                    {
                        //--- If init command belongs to the slot -----                                
                        if (cmd.Fixed)
                            continue;

                        // Only commands whose index equals this dictionary object's index are
                        // copied.
                        if (cmd.Index != kvp.Value.Index)
                            continue;

                        // A fresh command is built and its transitions copied item by item, so the
                        // copy does not share the source's transition list.
                        EcInfoCoEInitCommand copyCmd = new EcInfoCoEInitCommand();
                        copyCmd.Index = cmd.Index;
                        copyCmd.SubIndex = cmd.SubIndex;
                        copyCmd.Data = cmd.Data;
                        copyCmd.Comment = cmd.Comment;
                        copyCmd.CompleteAccess = cmd.CompleteAccess;
                        foreach (EcTransitionType transition in cmd.Transition)
                        {
                            copyCmd.Transition.Add(transition);
                        }

                        //--- Convert index from src slot to this slot --
                        copyCmd.Index -= srcSlotToIndex.Increment;
                        copyCmd.Index += dstSlotToIndex.Increment;

                        dst.Parent.Slave.SlaveConfig.Information.Mailbox.CoE.CoEInitCommands.Add(copyCmd);
                    }
                }
            }
        }

        //=== IsModuleAllowed ======================================
        public bool IsModuleAllowed(Slot slot, ModuleEntry moduleEntry)
        {
            // Leaves the check to the slot entry, which is given the module entry's type.
            return slot.EcSlot.ModuleAllowed(moduleEntry.EcEniModuleEntry.ModuleType);
        }

        //=== SetCustomModuleName ==================================
        public void SetCustomModuleName(Slot slot, string name)
        {
            // Renames only a used slot entry with the same number; if none matches, the name is
            // dropped but Update and the dependency refresh still run.
            foreach (var curSlot in Slave.MdpSlotList)
            {
                if (!curSlot.SlotUsed)
                    continue;

                if (curSlot.SlotNr != slot.Nr)
                    continue;

                curSlot.SlotData.Name = name;
                break;
            }

            Update();
            Slave.Device.UpdateDependencies();
        }

        //=== SetDownloadSlotConfiguration =========================
        public void SetDownloadSlotConfiguration(bool value)
        {
            // Writes the configuration only; the DownloadSlotConfiguration property keeps its old
            // value until Read runs again.
            Slave.SlaveConfig.Information.Slots.DownloadModuleIdentList = value;
            Slave.Device.UpdateDependencies();
        }

        //=== Update ===============================================
        private void Update()
        {
            //--- Update data in slave config -----------
            Slave.SlaveConfig.Settings.SlotModulePairs.Clear();
            // The configured pairs are cleared and refilled from the slot list, so the slot list's
            // state is what counts after an edit.
            Slave.MdpSlotList.GetSlotModulePairs(Slave.SlaveConfig.Settings.SlotModulePairs);

            if (Slave.SlaveConfig != null)
            {
                if (Slave.SlaveConfig.Dependency.ModularDeviceConfig != null)
                {
                    // The modular device configuration is refreshed between writing the pairs and
                    // handing them back to the slot list.
                    Slave.SlaveConfig.Dependency.ModularDeviceConfig.Update();
                }
            }
            
            // Pushes the refreshed pairs back into the slot list together with the module list.
            Slave.MdpSlotList.SetSlotModulePairs(Slave.SlaveConfig.Settings.SlotModulePairs, Slave.MdpModulesList);            
        }

        //=== CreatePdoIndexList ===================================
        public static List<uint> CreatePdoIndexList(Slot slot, ModuleEntry module)
        {
            // Returns null, not an empty list, when the slot or module check reports a failure.
            if (EcResources.Logger.InternalError.Assert(slot != null, "EcEniSlaveMdp.CreatePdoIndexList: slot is null!"))
                return null;

            if (EcResources.Logger.InternalError.Assert((module != null) && (module.EcEniModuleEntry != null),
                                      "EcEniSlaveMdp.CreatePdoIndexList: module is null!"))
                return null;

            var pdoIndexList = new List<uint>();
            // Rx PDOs come first, then Tx PDOs, which sets the order of the result.
            var pdoListList = new List<List<EcInfoPdo>>()
            {
                module.EcEniModuleEntry.ModuleType.RxPdo, 
                module.EcEniModuleEntry.ModuleType.TxPdo
            };

            foreach (var pdoList in pdoListList)
            {
                foreach (var pdo in pdoList)
                {
                    // relocate PDO index to the chosen slot-instance
                    uint index = RelocatePdoIndex(slot, pdo);

                    // Results equal to 0 are left out of the list.
                    if (index != 0)
                        pdoIndexList.Add(index);
                }
            }

            return pdoIndexList;
        }

        //=== RelocatePdoEntryIndex ================================
        public static uint RelocatePdoEntryIndex(Slot slot, ModuleEntry module, uint pdoIndex, uint pdoEntryIndex)
        {
            // Returns 0 when the slot or module check fails, and also when the PDO or entry is not
            // found, so 0 cannot be told apart from a real index of 0.
            if (EcResources.Logger.InternalError.AssertArgument(slot != null, 
                "EcEniSlaveMdp:RelocatePdoEntryIndex(): slot is null!"))
                return 0;

            if (EcResources.Logger.InternalError.AssertArgument((module != null) && (module.EcEniModuleEntry != null),
                "EcEniSlaveMdp:RelocatePdoEntryIndex(): module is null!"))
                return 0;

            var pdoList = new List<EcInfoPdo>();

            pdoList.AddRange(module.EcEniModuleEntry.ModuleType.RxPdo);
            pdoList.AddRange(module.EcEniModuleEntry.ModuleType.TxPdo);

            // Searches Rx PDOs before Tx PDOs and takes the first PDO with that index.
            EcInfoPdo pdo = pdoList.FirstOrDefault(p => p.Index == pdoIndex);
            if (pdo == null)
                return 0;

            EcInfoPdoEntry pdoEntry = pdo.PdoEntries.FirstOrDefault(p => p.Index == pdoEntryIndex);
            if (pdoEntry == null)
                return 0;            

            return RelocatePdoEntryIndex(slot, module, pdoEntry);
        }

        //=== RelocatePdoEntryIndex ================================
        internal static uint RelocatePdoEntryIndex(Slot slot, ModuleEntry module, EcInfoPdoEntry pdoEntry)
        {
            // Slot numbers are expected to start at 1, so slot 1 gets no offset.
            uint slotIdx = slot.EcSlot.SlotNr - 1;
            uint slotGroup = slot.EcSlot.Slot.SlotGroup;

            if (pdoEntry.DependOnSlot)
            {
                // Slot dependence wins over group dependence; entry 0x7000 in slot 3 with
                // SlotIndexIncrement 0x10 gives 0x7000 + 2 × 0x10 = 0x7020.
                return pdoEntry.Index + ((uint)slotIdx * (uint)slot.EcSlot.Slot.SlotIndexIncrement);
            }
            else if (pdoEntry.DependOnSlotGroup)
            {
                // Group offsets use the slot's group number times the group index increment, not
                // the slot's position.
                return pdoEntry.Index + ((uint)slotGroup * (uint)slot.EcSlot.Slot.SlotGroupIndexIncrement);
            }

            // Entries tied to neither a slot nor a group keep their index.
            return pdoEntry.Index;
        }

        //=== RelocatePdoIndex =====================================
        public static uint RelocatePdoIndex(Slot slot, ModuleEntry module, uint pdoIndex)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slot != null,
                "EcEniSlaveMdp:RelocatePdoIndex(): slot is null!"))
                return 0;

            if (EcResources.Logger.InternalError.AssertArgument((module != null) && (module.EcEniModuleEntry != null),
                "EcEniSlaveMdp:RelocatePdoIndex(): module is null!"))
                return 0;
           
            var pdoList = new List<EcInfoPdo>();
       
            pdoList.AddRange(module.EcEniModuleEntry.ModuleType.RxPdo);
            pdoList.AddRange(module.EcEniModuleEntry.ModuleType.TxPdo);

            // Rx PDOs are searched before Tx PDOs, and 0 is returned when neither holds the index.
            EcInfoPdo pdo = pdoList.FirstOrDefault(p => p.Index == pdoIndex);
            if (pdo == null)
                return 0;

            return RelocatePdoIndex(slot, pdo);
        }

        //=== RelocatePdoIndex =====================================
        internal static uint RelocatePdoIndex(Slot slot, EcInfoPdo pdo)
        {
            // Zero-based slot position taken from the 1-based slot number.
            uint slotIdx = slot.EcSlot.SlotNr - 1;
            uint slotGroup = slot.EcSlot.Slot.SlotGroup;

            if (pdo.DependOnSlot)
            {
                // Uses the PDO increments, not the index increments used for entries and init
                // commands; PDO 0x1600 in slot 3 with SlotPdoIncrement 0x10 gives 0x1620.
                return pdo.Index + ((uint)slotIdx * (uint)slot.EcSlot.Slot.SlotPdoIncrement);
            }
            else if (pdo.DependOnSlotGroup)
            {
                return pdo.Index + ((uint)slotGroup * (uint)slot.EcSlot.Slot.SlotGroupPdoIncrement);
            }

            return pdo.Index;
        }

        //=== RelocateInitCmdIndex =================================
        public static uint RelocateInitCmdIndex(Slot slot, ModuleEntry module, uint initCmdIndex)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slot != null,
                "EcEniSlaveMdp:RelocateInitCmdIndex(): slot is null!"))
                return 0;

            if (EcResources.Logger.InternalError.AssertArgument((module != null) && (module.EcEniModuleEntry != null),
                "EcEniSlaveMdp:RelocateInitCmdIndex(): module is null!"))
                return 0;

            // Takes the module type's first init command with that index; if none exists the
            // result is 0.
            EcInfoCoEInitCommand cmd = module.EcEniModuleEntry.ModuleType.CoEInitCommands.FirstOrDefault(p => p.Index == initCmdIndex);
            if (cmd == null)
                return 0;

            return RelocateInitCmdIndex(slot, cmd);
        }

        //=== RelocateInitCmdIndex =================================
        internal static uint RelocateInitCmdIndex(Slot slot, EcInfoCoEInitCommand cmd)
        {
            // Same offsets as PDO entries: the slot or group index increments, with slot
            // dependence taking precedence.
            uint slotIdx = slot.EcSlot.SlotNr - 1;
            uint slotGroup = slot.EcSlot.Slot.SlotGroup;

            if (cmd.DependOnSlot)
            {
                return cmd.Index + ((uint)slotIdx * (uint)slot.EcSlot.Slot.SlotIndexIncrement);
            }
            else if (cmd.DependOnSlotGroup)
            {
                return cmd.Index + ((uint)slotGroup * (uint)slot.EcSlot.Slot.SlotGroupIndexIncrement);
            }

            return cmd.Index;
        }

        //=== GetSlotNumberForPdoIndex =============================
        public uint? GetSlotNumberForPdoIndex(UInt32 pdoIndex, bool isInput)
        {
            foreach (SlotModule slotModulePair in SlotModulePairs)
            {
                // Each pair's input or output PDOs are searched, in the order of SlotModulePairs.
                List<EcInfoPdo> pdos = isInput ? slotModulePair.EcSlotModulePair.Data.InputPdos : slotModulePair.EcSlotModulePair.Data.OutputPdos;
                foreach (EcInfoPdo pdo in pdos)
                {
                    if (pdo != null)
                    {
                        if (pdoIndex == pdo.Index)
                        {
                            // A matching PDO that depends on neither a slot nor a group does not
                            // end the search; the loop goes on to later pairs.
                            if (pdo.DependOnSlot || pdo.DependOnSlotGroup)
                            {
                                return slotModulePair.EcSlotModulePair.UsedSlotNumber;
                            }
                        }
                    }
                }
            }

            return null;
        }

        //=== GetSlotNumberForCoeIndex =============================
        public uint? GetSlotNumberForCoeIndex(UInt32 coeObjectIndex)
        {
            foreach (SlotModule slotModulePair in SlotModulePairs)
            {
                EcInfoProfile profile = slotModulePair.EcSlotModulePair.Data.Profile;
                // Pairs without a profile, dictionary or object map are skipped.
                if ((profile != null) && (profile.ObjectDictionary != null) && (profile.ObjectDictionary.Objects != null))
                {
                    if (profile.ObjectDictionary.Objects.ContainsKey(coeObjectIndex))
                    {
                        EcInfoOdObject objectEntry = profile.ObjectDictionary.Objects[coeObjectIndex];

                        // Only slot- or group-dependent objects count; the first such pair gives
                        // its configured slot number.
                        if (objectEntry.DependOnSlot || objectEntry.DependOnSlotGroup)
                        {
                            return slotModulePair.EcSlotModulePair.UsedSlotNumber;
                        }
                    }
                }
            }

            return null;
        }

        //=== GetPdoIndexIncrement ================================= 
        public uint? GetPdoIndexIncrement(UInt32 pdoIndex, UInt16 slotNb, bool isInput)
        {
            EcConfigSlave slaveConfig = Slave.SlaveConfig;
            // Looks the PDO up in the slave's configured PDO lists, not in a single pair.
            List<EcInfoPdo> pdos = isInput ? slaveConfig.Settings.InputPdos : slaveConfig.Settings.OutputPdos;
            EcInfoPdo pdo = pdos.FirstOrDefault(p => p.Index == pdoIndex);
            if (pdo == null)
                return null;

            bool dependOnSlotOrGroup = pdo.DependOnSlot || pdo.DependOnSlotGroup;
            if (dependOnSlotOrGroup)
            {
                if ((slaveConfig.Information != null) && (slaveConfig.Information.Slots != null))
                {
                    // Default used when no slot description covers the given slot number.
                    uint pdoIndexInc = slaveConfig.Information.Slots.SlotPdoIncrement;
                    uint curInstance = 1;

                    foreach (EcInfoSlot slot in slaveConfig.Information.Slots)
                    {
                        // Each slot description covers MaxInstances consecutive slot numbers
                        // starting at 1; with MaxInstances 2 and 3, slot 2 falls in the first
                        // description (1 + 2 > 2) and slot 3 in the second (3 + 3 > 3).
                        if ((curInstance + slot.MaxInstances) > slotNb)
                        {
                            // Slot dependence wins; a group-dependent PDO takes the group PDO
                            // increment instead.
                            if (pdo.DependOnSlot)
                            {
                                pdoIndexInc = slot.SlotPdoIncrement;
                            }
                            else if (pdo.DependOnSlotGroup)
                            {
                                pdoIndexInc = slot.SlotGroupPdoIncrement;
                            }
                            break;
                        }
                        curInstance += slot.MaxInstances;
                    }

                    return pdoIndexInc;
                }
            }

            // Null when the PDO is missing, depends on neither a slot nor a group, or the slot
            // descriptions are absent.
            return null;
        }

        //=== GetCoeIndexIncrement ================================= 
        public uint? GetCoeIndexIncrement(UInt32 coeIndex, UInt16 slotNb)
        {
            EcConfigSlave slaveConfig = Slave.SlaveConfig;

            // Check mandatory config elements
            if (!((slaveConfig != null) && (slaveConfig.Settings != null) && (slaveConfig.Settings.Profile != null) && (slaveConfig.Information != null)))
                return null;

            // Each check returns null, so a null result does not tell which element was missing.
            if (slaveConfig.Information.Slots == null)
                return null;

            EcInfoProfile profile = slaveConfig.Settings.Profile;
            EcInfoOd od = profile.ObjectDictionary;
            if (od == null)
                return null;

            // Check if object is available in OD
            if (!od.Objects.ContainsKey(coeIndex))
                return null;

            // Check if object should be relocated at all
            EcInfoOdObject coeIndexInfo = od.Objects[coeIndex];
            bool dependOnSlot = coeIndexInfo.DependOnSlot;
            bool dependOnSlotGroup = coeIndexInfo.DependOnSlotGroup;
            // Objects tied to neither a slot nor a group are not shifted, and null is returned.
            if (!(dependOnSlot || dependOnSlotGroup))
                return null;

            // Default increment, used when no slot description covers slotNb.
            UInt32 coeIndexInc = dependOnSlot ? slaveConfig.Information.Slots.SlotIndexIncrement : slaveConfig.Information.Slots.SlotGroupIndexIncrement;

            // Check if it is used as Rx or Tx PDO (==> relocate only index for PDOs!)
            var pdoList = new List<EcInfoPdo>();
            var slotModulePairs = Slave.SlaveConfig.Settings.SlotModulePairs;
            foreach (var slotModulePair in slotModulePairs)
            {
                pdoList.AddRange(slotModulePair.Data.InputPdos);
                pdoList.AddRange(slotModulePair.Data.OutputPdos);
            }
            // An object index that appears as a PDO index in any configured pair uses the PDO
            // increments, otherwise the object index increments.
            bool isPdo = pdoList.Any(p => p.Index == coeIndex);

            // Determine slot instance
            uint curInstance = 1;
            foreach (EcInfoSlot slot in slaveConfig.Information.Slots)
            {
                // Same instance counting as GetPdoIndexIncrement: descriptions with MaxInstances 2
                // and 3 cover slot numbers 1–2 and 3–5.
                if ((curInstance + slot.MaxInstances) > slotNb)
                {
                    if (dependOnSlot)
                    {
                        coeIndexInc = isPdo ? slot.SlotPdoIncrement : slot.SlotIndexIncrement;
                    }
                    else
                    {
                        coeIndexInc = isPdo ? slot.SlotGroupPdoIncrement : slot.SlotGroupIndexIncrement;
                    }
                    break;
                }
                curInstance += slot.MaxInstances;
            }

            // Either the matched description's increment or the default from above.
            return coeIndexInc;
        }

       //=== GetModuleDefaultInitCommands ===================
        public List<EcEniSlaveCoe.InitCmd> GetModuleDefaultInitCommands()
        {
            EcConfigSlave slaveConfig = Slave.SlaveConfig;
            List<EcEniSlaveCoe.InitCmd> initCmdList = new List<EcEniSlaveCoe.InitCmd>();
            // Reads the modular device configuration directly, so it must exist when this runs.
            foreach (EcInfoCoEInitCommand moduleDefaultInitCmd in slaveConfig.Dependency.ModularDeviceConfig.CoEInitCommands)
            {
                // Each command is copied field by field into the engine's init-command form.
                EcEniSlaveCoe.InitCmd initCmd = new EcEniSlaveCoe.InitCmd();
                initCmd.Index = moduleDefaultInitCmd.Index;
                initCmd.SubIndex = moduleDefaultInitCmd.SubIndex;
                initCmd.Data = moduleDefaultInitCmd.Data;
                initCmd.Fixed = moduleDefaultInitCmd.Fixed;
                initCmd.CompleteAccess = moduleDefaultInitCmd.CompleteAccess;
                initCmd.Comment = moduleDefaultInitCmd.Comment;
                initCmd.Ccs = moduleDefaultInitCmd.Ccs;
                foreach (EcTransitionType item in moduleDefaultInitCmd.Transition)
                {
                    // Transitions are converted by a numeric cast between the two enums, so both
                    // must use the same values.
                    initCmd.Transition.Add((EcEniSlaveInitCmd.ETransition)item);
                }
                initCmdList.Add(initCmd);
            }
            return initCmdList;
        }
        #endregion
    }
}
