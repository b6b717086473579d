/*
 * Serializable record of one I/O mapping entry: device name and station address, the variable's
 * name, bit length, data type and PDO type, PDO and entry indices, symbol and comment.
 */
using System;

namespace ECATBuilder
{
    [Serializable]
    public class IOMappingInfo
    {
        public String DeviceName { get; set; }
        public UInt32 StationAddress { get; set; }

        public String Name { get; set; }
        public int BitLen { get; set; }
        public String DataType { get; set; }
        public Delta.ESIPaser.PdoType Type { get; set; }
        public int PdoIndex { get; set; }
        public int EntryIndex { get; set; }
        public int EntrySubIndex { get; set; }

        public String Symbol { get; set; }
        public String Comment { get; set; }

        /// <summary>
        /// Strings start empty rather than null, and numeric properties start at zero.
        /// </summary>
        public IOMappingInfo()
        {
            this.DeviceName = String.Empty;
            this.Name = String.Empty;
            this.DataType = String.Empty;
            this.Symbol = String.Empty;
            this.Comment = String.Empty;
        }
    }
}
