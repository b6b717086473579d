using System.Collections.Generic;
using System.IO;

namespace ECATBuilder.Communication
{
    /// <summary>
    /// The PLC's module scan record of one MDP slave (read from the module area, 0x183C + 6), little-endian: slave id
    /// u32, byte length of the module records u16, then per slot: slot index u16, reserved u16, module ident u32.
    /// </summary>
    public class ScanModuleInfo
    {
        private const int HEADER_LENGTH = 6;
        private const int MODULE_INFO_LENGTH = 8;

        public List<Module> Modules { get; } = new List<Module>();

        /// <summary>
        /// False when the record is shorter than its header or than the length the header gives; no module is kept then.
        /// </summary>
        public bool Parse(byte[] data)
        {
            Modules.Clear();
            if (data == null || data.Length < HEADER_LENGTH)
                return false;

            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            {
                reader.ReadUInt32();
                int length = reader.ReadUInt16();
                if (HEADER_LENGTH + length > data.Length)
                    return false;

                for (int i = 0; i < length / MODULE_INFO_LENGTH; i++)
                {
                    Module module = new Module();
                    module.SlotIndex = reader.ReadUInt16();
                    reader.ReadUInt16();
                    module.ModuleIdent = reader.ReadUInt32();
                    Modules.Add(module);
                }
            }
            return true;
        }
    }
}
