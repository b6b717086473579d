/*
 * Serializable model of a slot layout. Slots carries optional limits and increment values plus a
 * list of Slot entries. Each Slot carries its names, an optional group, minimum and maximum
 * instance counts, its own optional increment values, and the ModuleClass and ModuleIdent entries
 * it lists. Every constructor creates its lists empty, so none starts null. The nullable uint
 * members keep a missing value apart from zero.
 */
namespace Delta.ESIPaser
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Slots節點資訊
    /// </summary>
    [Serializable]
    public class Slots
    {
        public Slots()
        {
            this.SlotList = new List<Slot>();
        }

        public uint? MaxSlotCount { get; set; }
        public uint? MaxSlotGroupCount { get; set; }
        public uint? SlotPdoIncrement { get; set; }
        public uint? SlotGroupPdoIncrement { get; set; }
        public uint? SlotIndexIncrement { get; set; }
        public uint? SlotGroupIndexIncrement { get; set; }
        public List<Slot> SlotList { get; set; }
    }

    /// <summary>
    /// Slot節點資訊
    /// </summary>
    [Serializable]
    public class Slot
    {
        public Slot()
        {
            this.NameList = new List<NameTypeInfo>();
            this.ModuleClassList = new List<ModuleClass>();
            this.ModuleIdentList = new List<ModuleIdent>();
        }

        public List<NameTypeInfo> NameList { get; set; }
        public uint? SlotGroup { get; set; }
        /// <summary>
        /// MinInstances and MaxInstances are plain uint, so unlike the nullable members they read
        /// as 0 when never set.
        /// </summary>
        public uint MinInstances { get; set; }
        public uint MaxInstances { get; set; }
        public uint? SlotPdoIncrement { get; set; }
        public uint? SlotGroupPdoIncrement { get; set; }
        public uint? SlotIndexIncrement { get; set; }
        public uint? SlotGroupIndexIncrement { get; set; }
        public List<ModuleClass> ModuleClassList { get; set; }
        public List<ModuleIdent> ModuleIdentList { get; set; }
        public string SlotImageData16x14 { get; set; }
    }

    /// <summary>
    /// ModuleClass節點資訊
    /// </summary>
    [Serializable]
    public class ModuleClass
    {
        public ModuleClass()
        {
            this.NameList = new List<NameTypeInfo>();
        }

        public string Class { get; set; }
        public uint? VendorId { get; set; }
        public List<NameTypeInfo> NameList { get; set; }
        public string ImageData16x14 { get; set; }
    }

    /// <summary>
    /// ModuleIdent節點資訊
    /// </summary>
    [Serializable]
    public class ModuleIdent
    {
        public ModuleIdent()
        {
            // Default is set to false explicitly, the same value a bool gets by default, so an
            // ident counts as non-default unless a caller sets it.
            this.Default = false;
        }

        public bool Default { get; set; }
        public uint Ident { get; set; }
    }
}
