/*
 * Serializable profile record with two file-name strings and lists of data types and objects.
 */
namespace Delta.ESIPaser
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Profile節點資訊
    /// </summary>
    [Serializable]
    public class ProfileInfo
    {
        public string DictionaryFile { get; set; }

        public string DiagFile { get; set; }

        public List<DicDataTypeInfo> DataTypes;

        public List<DicObjectInfo> Objects;

        /// <summary>
        /// The constructor creates both lists empty, so callers can add to them at once; the two
        /// file names still start null.
        /// </summary>
        public ProfileInfo()
        {
            this.DataTypes = new List<DicDataTypeInfo>();
            this.Objects = new List<DicObjectInfo>();
        }
    }
}
