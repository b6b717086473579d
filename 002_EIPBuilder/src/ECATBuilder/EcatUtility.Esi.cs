using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Delta.ESIPaser;
using Delta.ESIPaser.EsiCache;
using EIPBuilder.NetworkNode;
using EIPBuilder.Utility;
using Ini = Delta.IO.Ini;
using ModuleType = Delta.ESIPaser.ModuleType;

namespace ECATBuilder
{
    /// <summary>
    /// ESI files, ESICache.xml and the per-slave ini copies ("~" + CreateTime + ".ini" in the
    /// project folder, laid out as ESI.WriteIni writes them).
    /// </summary>
    public static partial class EcatUtility
    {
        private static ESICache esiCache;
        private static string esiCachePath;
        private static DateTime esiCacheTime;

        /// <summary>
        /// ESICache.xml of the ECAT data folder, read again whenever the file changed.
        /// </summary>
        private static ESICache GetEsiCache()
        {
            string path = ProjectInfo.EcatProjectPath + "\\ESICache.xml";
            if (!File.Exists(path))
            {
                return new ESICache();
            }
            DateTime time = File.GetLastWriteTimeUtc(path);
            if (esiCache == null || esiCachePath != path || esiCacheTime != time)
            {
                ESICache cache = new ESICache();
                cache.Parse(path);
                esiCache = cache;
                esiCachePath = path;
                esiCacheTime = time;
            }
            return esiCache;
        }

        private static string GetTempIniPath(string createTime)
        {
            return ProjectInfo.ProjectPath + @"\~" + createTime + ".ini";
        }

        public static bool GetDeviceInfoFromEsiCache(uint vendorId, uint productCode, uint revisionNo, ref Device device)
        {
            Device found = GetEsiCache().Devices.FirstOrDefault(x => x.VendorID == vendorId && x.ProductCode == productCode && x.RevisionNo == revisionNo);
            if (found == null)
            {
                return false;
            }
            device = found;
            return true;
        }

        /// <summary>
        /// True when the device is in the ESI cache and its ini is installed; the names are filled
        /// from the cache.
        /// </summary>
        public static bool IsEsiFileExist(uint vendorId, uint productCode, uint revisionNo, ref string vendorName, ref string modelName)
        {
            Device device = null;
            if (!GetDeviceInfoFromEsiCache(vendorId, productCode, revisionNo, ref device))
            {
                return false;
            }
            Vendor vendor = GetEsiCache().Vendors.FirstOrDefault(x => x.VendorID == vendorId);
            if (vendor != null)
            {
                vendorName = vendor.VendorName;
            }
            modelName = device.Name;
            return File.Exists(ProjectInfo.EcatProjectPath + device.IniPath);
        }

        /// <summary>
        /// True when a module of the vendor with the ident is in the ESI cache; name gets its name.
        /// </summary>
        public static bool IsEsiFileExist(uint vendorId, uint moduleIdent, ref string name)
        {
            Module module = GetEsiCache().Modules.FirstOrDefault(x => x.VendorID == vendorId && x.ModuleIndent == moduleIdent);
            if (module == null)
            {
                return false;
            }
            name = module.Name;
            return true;
        }

        /// <summary>
        /// The ESI file of a slave module, found in the ESI cache by the vendor, product code and
        /// revision of its ini; empty for the master and for devices not installed.
        /// </summary>
        public static string GetEsiPath(ModuleInfo moduleInfo)
        {
            if (moduleInfo == null)
            {
                return string.Empty;
            }
            string iniPath = GetTempIniPath(moduleInfo.CreateTime);
            if (!File.Exists(iniPath))
            {
                iniPath = moduleInfo.DescFilePath;
                if (string.IsNullOrEmpty(iniPath) || !string.Equals(Path.GetExtension(iniPath), ".ini", StringComparison.OrdinalIgnoreCase) || !File.Exists(iniPath))
                {
                    return string.Empty;
                }
            }
            Ini ini = new Ini(iniPath);
            Device device = null;
            if (!GetDeviceInfoFromEsiCache((uint)ini.ReadInteger("Vendor", "Id", -1), (uint)ini.ReadInteger("Device", "ProductCode", 0),
                                           (uint)ini.ReadInteger("Device", "RevisionNo", 0), ref device))
            {
                return string.Empty;
            }
            return ProjectInfo.EcatProjectPath + device.XmlPath;
        }

        private static List<string> GetEsiElementValues(string esiFilePath, string elementName)
        {
            List<string> values = new List<string>();
            try
            {
                XmlDocument document = new XmlDocument();
                document.XmlResolver = null;
                document.Load(esiFilePath);
                foreach (XmlNode node in document.SelectNodes("//*[local-name()='" + elementName + "']"))
                {
                    string value = node.InnerText.Trim();
                    if (!string.IsNullOrEmpty(value) && !values.Contains(value))
                    {
                        values.Add(value);
                    }
                }
            }
            catch (Exception)
            {
            }
            return values;
        }

        /// <summary>
        /// The dictionary files the ESI names, relative to its folder.
        /// </summary>
        public static List<string> GetEtherCatDictEsiPath(string esiFilePath)
        {
            return GetEsiElementValues(esiFilePath, "DictionaryFile");
        }

        /// <summary>
        /// The diagnosis message files the ESI names, relative to its folder.
        /// </summary>
        public static List<string> GetEtherCatDiagFileEsiPath(string esiFilePath)
        {
            return GetEsiElementValues(esiFilePath, "DiagFile");
        }

        /// <summary>
        /// The module file the ESI refers to (InfoReference), relative to its folder, or empty.
        /// </summary>
        public static string GetEtherCatModuleEsiPath(string esiFilePath)
        {
            return GetEsiElementValues(esiFilePath, "InfoReference").FirstOrDefault() ?? string.Empty;
        }

        /// <summary>
        /// Makes the working ini copy of a new module from its device ini.
        /// </summary>
        public static void CopyTempEsiIni(string descFilePath, string createTime)
        {
            if (!File.Exists(descFilePath))
            {
                return;
            }
            Directory.CreateDirectory(ProjectInfo.ProjectPath);
            File.Copy(descFilePath, GetTempIniPath(createTime), true);
        }

        /// <summary>
        /// For a module added or inserted on a slave's E-Bus: makes its working ini copy when
        /// missing, reads its device data, adds its I/O mapping and builds its slots, as AddStation
        /// does for a slave.
        /// </summary>
        public static void CopyIniAfterAddOrInsert(ModuleInfo moduleInfo)
        {
            ModuleECAT moduleECAT = moduleInfo == null ? null : moduleInfo.ModuleBase as ModuleECAT;
            if (moduleECAT == null)
            {
                return;
            }
            string iniPath = GetTempIniPath(moduleInfo.CreateTime);
            if (!File.Exists(iniPath))
            {
                string savedIni = ProjectInfo.ProjectPath + @"\" + moduleInfo.CreateTime + ".ini";
                CopyTempEsiIni(File.Exists(savedIni) ? savedIni : moduleInfo.DescFilePath, moduleInfo.CreateTime);
            }
            if (!File.Exists(iniPath))
            {
                return;
            }
            ECATOperator.ESIDbToStruct(ProjectInfo.GetEcatDbPath(iniPath), iniPath, moduleECAT);
            if (moduleECAT.StationAddress.HasValue)
            {
                TagForIsp.AddIOMappingDic(PdoType.TxPdo, iniPath, moduleECAT.StationAddress.Value);
                TagForIsp.AddIOMappingDic(PdoType.RxPdo, iniPath, moduleECAT.StationAddress.Value);
            }
            moduleECAT.InitialSlotInfo(iniPath, GetEsiPath(moduleInfo));
        }

        private static List<string> SplitSections(string sections)
        {
            return (sections ?? string.Empty).Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
        }

        private static DeviceInfo GetEsiDevice(ModuleECAT moduleECAT)
        {
            ESI esi = moduleECAT.Esi;
            if (esi == null)
            {
                return null;
            }
            return esi.Devices.FirstOrDefault(x => x.ProductCode == moduleECAT.Device.ProductCode && x.RevisionNo == moduleECAT.Device.RevisionNo);
        }

        /// <summary>
        /// Writes the PDOs of the module plugged into the slot into the slave's ini, as ESI.WriteIni
        /// writes the device's own: sections "TxPdo_Slot&lt;n&gt;_&lt;i&gt;" (RxPdo alike) with a Slot key,
        /// the PDO index moved by the slot's PDO offset and the entry indexes by its index offset.
        /// The I/O mapping gets the new entries.
        /// </summary>
        public static void WritePdoToIni(ModuleECAT moduleECAT, SlotInfo slotInfo, ModuleType moduleType, PdoType pdoType, string iniPath)
        {
            if (moduleECAT == null || slotInfo == null || moduleType == null || !File.Exists(iniPath))
            {
                return;
            }
            Ini ini = new Ini(iniPath);
            string prefix = pdoType == PdoType.TxPdo ? "TxPdo" : "RxPdo";
            List<string> pdoSections = SplitSections(ini.ReadString("Device", prefix + "Sections", ""));
            DeviceInfo device = GetEsiDevice(moduleECAT);
            List<PdoInfo> pdos = pdoType == PdoType.TxPdo ? moduleType.TxPdos : moduleType.RxPdos;
            Slot spec = slotInfo.SlotSpec ?? new Slot();
            for (int i = 0; i < pdos.Count; i++)
            {
                PdoInfo pdo = pdos[i];
                string pdoName = prefix + "_Slot" + slotInfo.SlotIndex + "_" + i;
                uint pdoOffset = GetSlotPdoOffset(slotInfo.SlotIndex, moduleECAT.Slots.SlotPdoIncrement, spec.SlotPdoIncrement,
                    moduleECAT.Slots.SlotGroupPdoIncrement, spec.SlotGroupPdoIncrement, pdo.DependOnSlot, pdo.DependOnSlotGroup);
                // The parsed ESI keeps no slot flags for entries, so they follow their PDO's.
                uint indexOffset = GetSlotPdoIndexOffset(slotInfo.SlotIndex, moduleECAT.Slots.SlotIndexIncrement, spec.SlotIndexIncrement,
                    moduleECAT.Slots.SlotGroupIndexIncrement, spec.SlotGroupIndexIncrement, pdo.DependOnSlot, pdo.DependOnSlotGroup);

                string sm = string.Empty;
                if (pdo.Sm.HasValue)
                {
                    if (device != null && pdo.Sm.Value < device.SmList.Count)
                        sm = device.SmList[(int)pdo.Sm.Value];
                    else
                        sm = pdoType == PdoType.TxPdo ? SlaveConfigForm.SM_INPUT : SlaveConfigForm.SM_OUTPUT;
                }
                ini.WriteString(pdoName, "Symbol", "");
                ini.WriteString(pdoName, "Fixed", pdo.Fixed.ToString());
                ini.WriteString(pdoName, "Mandatory", pdo.Mandatory.ToString());
                ini.WriteString(pdoName, "Sm", sm);
                ini.WriteString(pdoName, "MyNativePdo", "T");
                ini.WriteString(pdoName, "Index", (pdo.Index + pdoOffset).ToString());
                ini.WriteString(pdoName, "Name", pdo.Name);
                ini.WriteString(pdoName, "Exclude", string.Join(",", pdo.Excludes.Select(x => (x + pdoOffset).ToString())));
                ini.WriteString(pdoName, "Slot", slotInfo.SlotIndex.ToString());

                List<string> entrySections = new List<string>();
                Dictionary<string, uint> nameCount = new Dictionary<string, uint>();
                for (int j = 0; j < pdo.PdoEntries.Count; j++)
                {
                    PdoEntryInfo entry = pdo.PdoEntries[j];
                    string entryName = pdoName + "_Entry_" + j;
                    string name = entry.Name ?? string.Empty;
                    // Repeated names get a sequence suffix, as in ESI.WriteIni.
                    if (nameCount.ContainsKey(name))
                        name = string.Format("{0}_{1}", name, nameCount[name]++);
                    else
                        nameCount[name] = 1;
                    ini.WriteString(entryName, "Index", (entry.Index == 0 ? 0 : entry.Index + indexOffset).ToString());
                    ini.WriteString(entryName, "SubIndex", entry.Subindex.ToString());
                    ini.WriteString(entryName, "MyNativePdo", "T");
                    ini.WriteString(entryName, "BitLen", entry.BitLen.ToString());
                    ini.WriteString(entryName, "Name", name);
                    ini.WriteString(entryName, "DataType", entry.Datatype);
                    ini.WriteString(entryName, "Symbol", "");
                    ini.WriteString(entryName, "Comment", entry.Comment);
                    entrySections.Add(entryName);
                }
                ini.WriteString(pdoName, "EntrySections", string.Join(",", entrySections));
                if (!pdoSections.Contains(pdoName))
                {
                    pdoSections.Add(pdoName);
                }
            }
            ini.WriteString("Device", prefix + "Sections", string.Join(",", pdoSections));
            ini.SaveToFile();

            if (moduleECAT.StationAddress.HasValue)
            {
                TagForIsp.AddIOMappingDic(pdoType, iniPath, moduleECAT.StationAddress.Value);
            }
        }

        /// <summary>
        /// Takes the PDOs WritePdoToIni wrote for the slot out of the slave's ini, and their
        /// entries out of the I/O mapping.
        /// </summary>
        public static void RemovePdoToIni(ModuleECAT moduleECAT, SlotInfo slotInfo, ModuleType moduleType, PdoType pdoType, string iniPath)
        {
            if (moduleECAT == null || slotInfo == null || !File.Exists(iniPath))
            {
                return;
            }
            Ini ini = new Ini(iniPath);
            string prefix = pdoType == PdoType.TxPdo ? "TxPdo" : "RxPdo";
            List<string> pdoSections = SplitSections(ini.ReadString("Device", prefix + "Sections", ""));
            List<int> removedIndexes = new List<int>();
            foreach (string section in pdoSections.ToList())
            {
                if (ini.ReadInteger(section, "Slot", -1) != (int)slotInfo.SlotIndex)
                {
                    continue;
                }
                removedIndexes.Add(ini.ReadInteger(section, "Index", -1));
                foreach (string entry in SplitSections(ini.ReadString(section, "EntrySections", "")))
                {
                    ini.RemoveSection(entry);
                }
                ini.RemoveSection(section);
                pdoSections.Remove(section);
            }
            ini.WriteString("Device", prefix + "Sections", string.Join(",", pdoSections));
            ini.SaveToFile();

            if (moduleECAT.StationAddress.HasValue)
            {
                foreach (int index in removedIndexes)
                {
                    TagForIsp.RemoveIOMappingDic(moduleECAT.StationAddress.Value, pdoType, index, -1, -1);
                }
            }
        }

        /// <summary>
        /// Writes the init commands of the module plugged into the slot into the slave's ini as the
        /// ESI gives them, in sections "InitCmd_Slot&lt;n&gt;_&lt;index&gt;_&lt;subindex&gt;" with a Slot key.
        /// </summary>
        public static void WriteInitCmdToIniByOriginal(SlotInfo slotInfo, ModuleECAT moduleECAT, ModuleType moduleType, string iniPath)
        {
            if (slotInfo == null || moduleType == null || !File.Exists(iniPath))
            {
                return;
            }
            Ini ini = new Ini(iniPath);
            List<string> sections = SplitSections(ini.ReadString("Device", "InitCmdSections", ""));
            foreach (InitCmdInfo initCmd in moduleType.InitCmd)
            {
                string section = "InitCmd_Slot" + slotInfo.SlotIndex + "_" + initCmd.Index + "_" + initCmd.SubIndex;
                ini.WriteString(section, "Symbol", "");
                ini.WriteString(section, "Transition", initCmd.InitCmdTrans.ToString());
                ini.WriteString(section, "Index", initCmd.Index.ToString());
                ini.WriteString(section, "SubIndex", initCmd.SubIndex.ToString());
                ini.WriteString(section, "Type", FindObjectType(moduleType.Profile, initCmd.Index, initCmd.SubIndex));
                ini.WriteString(section, "Data", initCmd.Data);
                ini.WriteString(section, "MyNativeInitCmd", "T");
                ini.WriteString(section, "Ccs", "1");
                if (initCmd.Comment != null)
                    ini.WriteString(section, "Comment", initCmd.Comment);
                if (initCmd.CompleteAccess != null)
                    ini.WriteString(section, "CompleteAccess", initCmd.CompleteAccess.ToString());
                ini.WriteString(section, "Slot", slotInfo.SlotIndex.ToString());
                if (!sections.Contains(section))
                {
                    sections.Add(section);
                }
            }
            ini.WriteString("Device", "InitCmdSections", string.Join(",", sections));
            ini.SaveToFile();
        }

        /// <summary>
        /// The picture of a module: "&lt;ini name&gt;.png" in the EtherCAT image folder, else unknown.png.
        /// </summary>
        public static string GetImagePath(ModuleInfo moduleInfo)
        {
            string imageFolder = ProjectInfo.EcatProjectPath + @"\ENIBuilder\EtherCATImage\";
            if (moduleInfo == null || string.IsNullOrEmpty(moduleInfo.DescFilePath))
            {
                return ProjectInfo.GetProdNetIconPath() + "unknown.png";
            }
            string imagePath = imageFolder + Path.GetFileNameWithoutExtension(moduleInfo.DescFilePath) + ".png";
            return File.Exists(imagePath) ? imagePath : imageFolder + "unknown.png";
        }

        /// <summary>
        /// The model of the PLC the project belongs to (DEVICE_LABEL of the host project's ini);
        /// empty when not started from the host.
        /// </summary>
        public static string GetEcatMasterNameFromHwconfig()
        {
            if (!ProjectInfo.IsOpenFromHw || !File.Exists(ProjectInfo.IspProjectPath + "\\" + ProjectInfo.IspProjectName + ".ini"))
            {
                return string.Empty;
            }
            return ProjectInfo.GetHwPlcLabelName();
        }

        /// <summary>
        /// "&lt;master name&gt;.png" when the EtherCAT image folder has it, else "unknown.png".
        /// </summary>
        public static string GetEcatMasterPictureFileNameFromHwconfig(string masterName)
        {
            string fileName = masterName + ".png";
            if (!string.IsNullOrWhiteSpace(masterName) && File.Exists(ProjectInfo.EcatProjectPath + @"\ENIBuilder\EtherCATImage\" + fileName))
            {
                return fileName;
            }
            return "unknown.png";
        }

        /// <summary>
        /// A project can be opened when its VersionInfo names the ini version this program writes.
        /// </summary>
        public static bool isProjectVersionCompatibility(ref string errMessage)
        {
            string path = ProjectInfo.ProjectPath + @"\" + ProjectInfo.ECAT_VERSION;
            if (!File.Exists(path))
            {
                errMessage = "Version information not found: " + path;
                return false;
            }
            Version version;
            string text = new Ini(path).ReadString("VERSION", "ESIINI", "");
            if (!Version.TryParse(text, out version))
            {
                errMessage = "Unknown ESI ini version: " + text;
                return false;
            }
            if (version != ECATProjectInfo.CurrentEsiIniVersion)
            {
                errMessage = string.Format("The project's ESI ini version {0} differs from {1} of this program.", version, ECATProjectInfo.CurrentEsiIniVersion);
                return false;
            }
            return true;
        }
    }
}
