using System.IO;

namespace ECATBuilder.Communication
{
    /// <summary>
    /// One slave of the PLC's scan records (scan area from byte 8 on), little-endian as the PLC writes its scan area:
    /// slave id u32, vendor id u32, product code u32, revision u32, alias u16, reserved u16, then the slave id on each
    /// port u32 (A is the way to the master, whose id is 0x10000; B, C, D lead on; 0 when nothing is connected).
    /// </summary>
    public class ScanInfo
    {
        public const int SCAN_NODE_INFO_LENGTH = 36;

        public uint SlaveId { get; set; }
        public uint VendorId { get; set; }
        public uint ProductCode { get; set; }
        public uint RevisionNo { get; set; }
        public ushort AliasAddr { get; set; }
        public uint PortSlave_A { get; set; }
        public uint PortSlave_B { get; set; }
        public uint PortSlave_C { get; set; }
        public uint PortSlave_D { get; set; }

        /// <summary>
        /// False when the record is shorter than SCAN_NODE_INFO_LENGTH.
        /// </summary>
        public bool Parse(byte[] data)
        {
            if (data == null || data.Length < SCAN_NODE_INFO_LENGTH)
                return false;

            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            {
                SlaveId = reader.ReadUInt32();
                VendorId = reader.ReadUInt32();
                ProductCode = reader.ReadUInt32();
                RevisionNo = reader.ReadUInt32();
                AliasAddr = reader.ReadUInt16();
                reader.ReadUInt16();
                PortSlave_A = reader.ReadUInt32();
                PortSlave_B = reader.ReadUInt32();
                PortSlave_C = reader.ReadUInt32();
                PortSlave_D = reader.ReadUInt32();
            }
            return true;
        }
    }
}
