/*
 * Holds one object of a device's object dictionary as serializable data: its index, type and size,
 * its access and PDO mapping flags, and whether its index moves with a slot or slot group. The
 * Info element is optional and stays null without one, and the sub item list starts empty.
 */
namespace Delta.ESIPaser
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Dictionary Object節點資訊
    /// </summary>
    [Serializable]
    public class DicObjectInfo
    {
        public DicObjectInfo()
        {
            this.SubItemInfoList = new List<ObjectInfoTypeSubItemInfo>();
        }

        public uint Index { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public int BitSize { get; set; }

        /// <summary>
        /// Info節點,沒有時為null
        /// </summary>
        public ObjectInfoTypeInfo ObjectInfoTypeInfo { get; set; }

        public List<ObjectInfoTypeSubItemInfo> SubItemInfoList { get; set; }

        public Access FlagsAccess { get; set; }

        public PdoMapping FlagsPdoMapping { get; set; }

        /// <summary>
        /// 該Object是否由模塊提供
        /// </summary>
        public uint OverwrittenByModule { get; set; }

        /// <summary>
        /// Index依Slot位移
        /// </summary>
        public bool DependOnSlot { get; set; }

        /// <summary>
        /// Index依SlotGroup位移
        /// </summary>
        public bool DependOnSlotGroup { get; set; }
    }
}
