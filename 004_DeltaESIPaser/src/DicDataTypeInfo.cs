/*
 * Holds one data type of a device's object dictionary as plain serializable data. Array bounds
 * stay null for a type without array info, and sub items start as an empty list.
 */
namespace Delta.ESIPaser
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Dictionary DataType節點資訊
    /// </summary>
    [Serializable]
    public class DicDataTypeInfo
    {
        public DicDataTypeInfo()
        {
            this.SubItems = new List<SubItemInfo>();
        }

        public string Name { get; set; }

        public int BitSize { get; set; }

        public string BaseType { get; set; }

        /// <summary>
        /// ArrayInfo,沒有時為null
        /// </summary>
        public int? LBound { get; set; }

        /// <summary>
        /// Element count of the array; like LBound, it is null when the type has no array info.
        /// </summary>
        public int? Elements { get; set; }

        /// <summary>
        /// EnumInfo: key為Enum值(十進位文字), value為Text
        /// </summary>
        public Dictionary<string, string> enumInfo;

        public List<SubItemInfo> SubItems { get; set; }
    }
}
