/*
 * Serializable record for one sub-item: a nullable sub-index, name, type, bit size and offset, and
 * its access and PDO mapping flags.
 */
namespace Delta.ESIPaser
{
    using System;

    /// <summary>
    /// SubItem節點資訊
    /// </summary>
    [Serializable]
    public class SubItemInfo
    {
        public uint? SubIdx { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public int BitSize { get; set; }
        public int BitOffs { get; set; }
        public Access FlagsAccess { get; set; }
        public PdoMapping FlagsPdoMapping { get; set; }
    }
}
