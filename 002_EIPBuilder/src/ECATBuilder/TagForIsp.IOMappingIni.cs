using System;
using System.IO;
using System.Linq;
using Delta.ESIPaser;
using EIPBuilder.Utility;
using Ini = Delta.IO.Ini;

namespace ECATBuilder
{
    /// <summary>
    /// The export of the I/O mapping for the PLC programming tool.
    /// </summary>
    public static partial class TagForIsp
    {
        /// <summary>
        /// Writes IOMapping.ini for the PLC programming tool: [IOMapping] with the counts, then a
        /// section per entry, TxPdo_n for the inputs and RxPdo_n for the outputs, each side in the
        /// master tab's order (by station address) with its running bit offset.
        /// </summary>
        public static bool WriteIOMappingIniEx(EIPBuilder.NWForm nwForm)
        {
            if (nwForm == null)
            {
                return false;
            }
            try
            {
                string path = ProjectInfo.ProjectPath + @"\" + ProjectInfo.ECAT_IOMAPPING;
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                Ini ini = new Ini(path, null, true);
                foreach (PdoType pdoType in new[] { PdoType.TxPdo, PdoType.RxPdo })
                {
                    string prefix = pdoType == PdoType.TxPdo ? "TxPdo" : "RxPdo";
                    int count = 0;
                    int offset = 0;
                    foreach (var pair in ioMappingDic.Where(x => x.Value.Type == pdoType && x.Value.BitLen > 0).OrderBy(x => x.Value.StationAddress))
                    {
                        string section = prefix + "_" + count++;
                        IOMappingInfo info = pair.Value;
                        ini.WriteString(section, "Key", pair.Key);
                        ini.WriteString(section, "Name", info.DeviceName + "[" + info.StationAddress + "]." + info.Name);
                        ini.WriteString(section, "Symbol", info.Symbol);
                        ini.WriteString(section, "DataType", info.DataType);
                        ini.WriteString(section, "BitLen", info.BitLen.ToString());
                        ini.WriteString(section, "BitOffset", offset.ToString());
                        ini.WriteString(section, "Comment", info.Comment);
                        offset += info.BitLen;
                    }
                    ini.WriteString("IOMapping", prefix + "Count", count.ToString());
                }
                ini.SaveToFile();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
