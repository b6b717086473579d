using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Delta.ESIPaser;
using EIPBuilder.NetworkNode;
using EIPBuilder.Utility;
using Ini = Delta.IO.Ini;

namespace ECATBuilder
{
    /// <summary>
    /// The I/O mapping table: one row per process data entry of every slave, keyed
    /// "station address.PDO index.entry index.subindex" (decimal), with the symbol the PLC program
    /// uses for it. Rows follow the PDOs of the slaves' ini copies; the symbols live only here and
    /// in ecat.tag, and go to the PLC programming tool in IOMapping.ini.
    /// </summary>
    public static class TagForIsp
    {
        private static Dictionary<string, IOMappingInfo> ioMappingDic = new Dictionary<string, IOMappingInfo>();

        /// <summary>
        /// Rows taken out by RemoveIOMappingDic, so a PDO selected again gets its symbols back.
        /// </summary>
        private static Dictionary<string, IOMappingInfo> deleteDic = new Dictionary<string, IOMappingInfo>();

        public static Dictionary<string, IOMappingInfo> IoMappingDic
        {
            get { return ioMappingDic; }
            set { ioMappingDic = value ?? new Dictionary<string, IOMappingInfo>(); }
        }

        private static string GetKey(uint stationAddress, int pdoIndex, int entryIndex, int subIndex)
        {
            return stationAddress + "." + pdoIndex + "." + entryIndex + "." + subIndex;
        }

        private static IEnumerable<string> Split(string sections)
        {
            return (sections ?? string.Empty).Split(',').Select(x => x.Trim()).Where(x => x.Length > 0);
        }

        /// <summary>
        /// Adds a row for each entry of the ini's PDOs of the type that is in the process data
        /// (PDO on the Inputs or Outputs sync manager, not marked Remove, entry index and bit
        /// length not 0). Rows already there keep their symbol and comment.
        /// </summary>
        public static void AddIOMappingDic(PdoType pdoType, string iniPath, uint stationAddress)
        {
            if (!File.Exists(iniPath))
            {
                return;
            }
            Ini ini = new Ini(iniPath);
            string deviceName = ini.ReadString("Device", "Type", "");
            string sectionsKey = pdoType == PdoType.TxPdo ? "TxPdoSections" : "RxPdoSections";
            foreach (string pdo in Split(ini.ReadString("Device", sectionsKey, "")))
            {
                string sm = ini.ReadString(pdo, "Sm", "-1");
                if ((sm != SlaveConfigForm.SM_INPUT && sm != SlaveConfigForm.SM_OUTPUT) || ini.ReadString(pdo, "Symbol", "").Contains("Remove"))
                {
                    continue;
                }
                string pdoName = ini.ReadString(pdo, "Name", "");
                int pdoIndex = ini.ReadInteger(pdo, "Index", -1);
                foreach (string entry in Split(ini.ReadString(pdo, "EntrySections", "")))
                {
                    int entryIndex = ini.ReadInteger(entry, "Index", -1);
                    int bitLen = ini.ReadInteger(entry, "BitLen", 0);
                    if (ini.ReadString(entry, "Symbol", "").Contains("Remove") || entryIndex == 0 || bitLen == 0)
                    {
                        continue;
                    }
                    int subIndex = ini.ReadInteger(entry, "SubIndex", -1);
                    string key = GetKey(stationAddress, pdoIndex, entryIndex, subIndex);
                    IOMappingInfo info;
                    if (!ioMappingDic.TryGetValue(key, out info))
                    {
                        info = new IOMappingInfo();
                        info.Comment = ini.ReadString(entry, "Comment", "");
                        IOMappingInfo deleted;
                        if (deleteDic.TryGetValue(key, out deleted))
                        {
                            deleteDic.Remove(key);
                            info.Comment = deleted.Comment;
                            if (!IsSymbolUsed(deleted.Symbol, key))
                            {
                                info.Symbol = deleted.Symbol;
                            }
                        }
                        ioMappingDic.Add(key, info);
                    }
                    info.DeviceName = deviceName;
                    info.StationAddress = stationAddress;
                    info.Name = pdoName + "." + ini.ReadString(entry, "Name", "");
                    info.BitLen = bitLen;
                    info.DataType = ini.ReadString(entry, "DataType", "");
                    info.Type = pdoType;
                    info.PdoIndex = pdoIndex;
                    info.EntryIndex = entryIndex;
                    info.EntrySubIndex = subIndex;
                }
            }
        }

        /// <summary>
        /// Removes the station's rows of the type; -1 for an index matches any.
        /// </summary>
        public static void RemoveIOMappingDic(uint stationAddress, PdoType pdoType, int pdoIndex, int entryIndex, int subIndex)
        {
            foreach (var pair in ioMappingDic.Where(x => x.Value.StationAddress == stationAddress && x.Value.Type == pdoType
                                                         && (pdoIndex == -1 || x.Value.PdoIndex == pdoIndex)
                                                         && (entryIndex == -1 || x.Value.EntryIndex == entryIndex)
                                                         && (subIndex == -1 || x.Value.EntrySubIndex == subIndex)).ToList())
            {
                deleteDic[pair.Key] = pair.Value;
                ioMappingDic.Remove(pair.Key);
            }
        }

        public static void ClearIOMappingDic()
        {
            ioMappingDic.Clear();
            deleteDic.Clear();
        }

        /// <summary>
        /// The rows removed from the mapping since it was loaded or cleared, by key.
        /// </summary>
        public static Dictionary<string, IOMappingInfo> GetDeleteEsi()
        {
            return deleteDic;
        }

        private static bool IsSymbolUsed(string symbol, string exceptKey)
        {
            return !string.IsNullOrEmpty(symbol)
                && ioMappingDic.Any(x => x.Key != exceptKey && string.Equals(x.Value.Symbol, symbol, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Sets a row's symbol. An empty symbol clears it; otherwise it must follow the tag naming
        /// rule and no other row may have it (ignoring case). False leaves the row unchanged.
        /// </summary>
        public static bool UpdateSymbolIOMappingDic(string key, string symbol)
        {
            IOMappingInfo info;
            if (key == null || !ioMappingDic.TryGetValue(key, out info))
            {
                return false;
            }
            symbol = (symbol ?? string.Empty).Trim();
            if (symbol.Length > 0 && (!DataHandling.CheckTagVariableRule(symbol) || IsSymbolUsed(symbol, key)))
            {
                return false;
            }
            info.Symbol = symbol;
            return true;
        }

        public static void UpdateEntryNameIOMappingDic(string key, string entryName, string pdoName)
        {
            IOMappingInfo info;
            if (ioMappingDic.TryGetValue(key, out info))
            {
                info.Name = pdoName + "." + entryName;
            }
        }

        /// <summary>
        /// Moves the rows of a slave whose station address changed to the new address.
        /// </summary>
        public static void UpdateNodeIdIOMappingDic(uint newStationAddress, uint oldStationAddress)
        {
            if (newStationAddress == oldStationAddress)
            {
                return;
            }
            foreach (var pair in ioMappingDic.Where(x => x.Value.StationAddress == oldStationAddress).ToList())
            {
                ioMappingDic.Remove(pair.Key);
                pair.Value.StationAddress = newStationAddress;
                ioMappingDic[newStationAddress + pair.Key.Substring(pair.Key.IndexOf('.'))] = pair.Value;
            }
        }

        /// <summary>
        /// After a paste: each row of the target slave takes the comment and symbol of the same
        /// row of the source slave. The symbol has the source address replaced by the target's, and
        /// gets a "_n" suffix while it would clash with another row or break the naming rule.
        /// </summary>
        public static void UpdateConflictSymbolForDic(uint sourceStationAddress, uint targetStationAddress)
        {
            foreach (var pair in ioMappingDic.Where(x => x.Value.StationAddress == targetStationAddress).ToList())
            {
                IOMappingInfo source;
                string sourceKey = sourceStationAddress + pair.Key.Substring(pair.Key.IndexOf('.'));
                if (!ioMappingDic.TryGetValue(sourceKey, out source) || ReferenceEquals(source, pair.Value))
                {
                    continue;
                }
                pair.Value.Comment = source.Comment;
                if (string.IsNullOrEmpty(source.Symbol))
                {
                    continue;
                }
                string baseSymbol = source.Symbol.Replace(sourceStationAddress.ToString(), targetStationAddress.ToString());
                string symbol = baseSymbol;
                for (int n = 1; !DataHandling.CheckTagVariableRule(symbol) || IsSymbolUsed(symbol, pair.Key); n++)
                {
                    string suffix = "_" + n;
                    symbol = baseSymbol.Substring(0, Math.Min(baseSymbol.Length, 40 - suffix.Length)) + suffix;
                    if (n > 999)
                    {
                        symbol = string.Empty;
                        break;
                    }
                }
                pair.Value.Symbol = symbol;
            }
        }

        /// <summary>
        /// Removes the rows of a module, or of every module of the node for the CPU module (-1).
        /// </summary>
        public static void RemoveTag(int nodeId, bool isRight, int moduleId)
        {
            BaseOperator op = ProjectInfo.GetOperator();
            NodeInfo node = op.GetNode(nodeId);
            if (node == null)
            {
                return;
            }
            IEnumerable<ModuleInfo> modules = moduleId == ModuleInfo.CPU_MOUDLE_ID
                ? node.GetAllModuleList(true)
                : new[] { op.GetModuleInfo(nodeId, moduleId, isRight) };
            foreach (ModuleInfo module in modules.Where(x => x != null))
            {
                ModuleECAT moduleECAT = module.ModuleBase as ModuleECAT;
                if (moduleECAT == null || !moduleECAT.StationAddress.HasValue)
                {
                    continue;
                }
                foreach (string key in ioMappingDic.Where(x => x.Value.StationAddress == moduleECAT.StationAddress.Value).Select(x => x.Key).ToList())
                {
                    ioMappingDic.Remove(key);
                }
            }
        }

        /// <summary>
        /// Reads ecat.tag (written by Save); false when it is missing or unreadable.
        /// </summary>
        public static bool Load(string path, bool isSecurity)
        {
            try
            {
                using (Delta.IO.XmlDeserializer deserializer = new Delta.IO.XmlDeserializer())
                {
                    object obj = isSecurity ? deserializer.DeserializeFromSecurityFile(path) : deserializer.Deserialize(path);
                    Dictionary<string, IOMappingInfo> dic = obj as Dictionary<string, IOMappingInfo>;
                    if (dic == null)
                    {
                        return false;
                    }
                    ioMappingDic = dic;
                    deleteDic.Clear();
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public static bool Save(string path, bool isSecurity)
        {
            try
            {
                using (Delta.IO.XmlSerializer serializer = new Delta.IO.XmlSerializer())
                {
                    if (isSecurity)
                        serializer.SerializeToSecurityFile(ioMappingDic, path);
                    else
                        serializer.Serialize(ioMappingDic, path);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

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
