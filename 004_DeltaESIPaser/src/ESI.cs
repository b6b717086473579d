/*
 * Reads an EtherCAT device description XML file into in-memory vendor, group, device and module
 * lists, then turns that data into INI sections and into ESI cache entries. The constructor runs
 * Parse at once. Parse streams the file with XmlTextReader, copies each Vendor, Group, Device,
 * Module or InfoReference element into its own XPathDocument, and hands it to a matching Parse*
 * method that fills the shared lists. ParseModuleInfoReferenceXML can then append modules from the
 * referenced module file. WriteIni and the UpdateCache overloads work from whatever those lists
 * and Vendor hold, so they depend on what parsing put there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using Delta.ESIPaser.EsiCache;
using Delta.General;
using Delta.IO;
using File = System.IO.File;
using IniParser;
using IniParser.Model;

namespace Delta.ESIPaser
{
    /// <summary>
    /// Every Parse* step either fills Vendor in place or appends to one of the public lists; when a
    /// step fails, Parse stops, and whatever earlier steps added stays in the lists.
    /// </summary>
    public class ESI
    {
        /// <summary>
        /// Holds the text of each InfoReference element in document order; only the first entry is
        /// used, both to locate the extra module file and to build module XmlPath values in the
        /// cache.
        /// </summary>
        public List<string> InfoReference { get; set; }

        /// <summary>
        /// Filled in place by ParseVendor; its Id, and for vendor records also its Name, act as the
        /// key when this parser's devices and vendor are matched against an ESI cache.
        /// </summary>
        public VendorInfo Vendor { get; set; }

        public List<GroupInfo> Groups { get; set; }

        /// <summary>
        /// Receives one DeviceInfo per Device element that parsed fully; devices whose Invisible
        /// attribute is "1" are never added.
        /// </summary>
        public List<DeviceInfo> Devices { get; set; }

        /// <summary>
        /// Holds modules from the main file first, then those appended by
        /// ParseModuleInfoReferenceXML, each group in the order its file lists them.
        /// </summary>
        public List<ModuleType> Modules { get; set; }

        /// <summary>
        /// Set once by the constructor from Parse: false when the file is absent, the root is not
        /// EtherCATInfo, a required element is missing, or any exception was thrown while reading.
        /// </summary>
        public bool ParseResult { get; private set; }

        public string EsiFilePath { get; private set; }

        /// <summary>
        /// The lists are created before Parse runs because every parse step adds to them; parsing
        /// happens here, so the file is read during construction and a failed read shows only in
        /// ParseResult, not as an exception.
        /// </summary>
        public ESI(string esiFilePath)
        {
            this.EsiFilePath = esiFilePath;
            this.InfoReference = new List<string>();
            this.Vendor = new VendorInfo();
            this.Groups = new List<GroupInfo>();
            this.Devices = new List<DeviceInfo>();
            this.Modules = new List<ModuleType>();
            this.ParseResult = this.Parse();
        }

        /// <summary>
        /// Walks the whole document in one forward pass, dispatches by element name, and returns
        /// false at the first part that cannot be parsed.
        /// </summary>
        private bool Parse()
        {
            /*
                *  ESI Xml Format
                *  EtherCATInfo
                *  --Vendor 廠商資訊
                *  --Group  Group資訊
                *  --Device 裝置資訊
                *  --Module 模組資訊
                */
            if (!File.Exists(EsiFilePath))
                return false;

            try
            {
                using (XmlTextReader reader = new XmlTextReader(this.EsiFilePath))
                {
                    // Clearing the resolver stops the reader from fetching external DTDs or
                    // entities the file refers to.
                    reader.XmlResolver = null;
                    // MoveToContent skips the XML declaration, comments and whitespace, so
                    // reader.Name is now the root element's name.
                    reader.MoveToContent();

                    // The root name check ignores case, while the element names in the switch
                    // below must match exactly.
                    if (!string.Equals(reader.Name, "EtherCATInfo", StringComparison.InvariantCultureIgnoreCase))
                        return false;

                    // Elements are matched by name at any depth. A wrapper element that matches no
                    // case is simply stepped into by Read, so Device or Module elements nested
                    // inside container elements are still found. The contents of an element
                    // already consumed through ReadSubtree are not visited again.
                    do
                    {
                        //跳過節點不為Element的節點
                        if (reader.NodeType != XmlNodeType.Element)
                            continue;

                        switch (reader.Name)
                        {
                            case "InfoReference":
                                // ReadSubtree copies just this element and its descendants into a
                                // standalone XPathDocument and leaves the outer reader at the
                                // element's end, so the following Read continues after it.
                                XPathNavigator infoReferenceNodeTemp = new XPathDocument(reader.ReadSubtree())
                                    .CreateNavigator();
                                // The copied document's root holds this one element, so selecting
                                // by its own name yields the element itself; its full text value
                                // is what gets stored.
                                var infoReferenceNode =
                                    (XPathNavigator) infoReferenceNodeTemp.SelectSingleNode("InfoReference");

                                this.InfoReference.Add(infoReferenceNode.Value);
                                break;
                            case "Vendor":
                                XPathNavigator vendorNodeTemp = new XPathDocument(reader.ReadSubtree()).CreateNavigator();
                                var vendorNode = (XPathNavigator) vendorNodeTemp.SelectSingleNode("Vendor");
                                // A false result from any of the element parsers aborts the whole
                                // parse with false.
                                if (!this.ParseVendor(vendorNode))
                                    return false;
                                break;
                            case "Group":
                                XPathNavigator groupNodeTemp = new XPathDocument(reader.ReadSubtree()).CreateNavigator();
                                var groupNode = (XPathNavigator) groupNodeTemp.SelectSingleNode("Group");
                                if (!this.ParseGroup(groupNode))
                                    return false;
                                break;
                            case "Device":
                                XPathNavigator deviceNodeTemp =
                                    new XPathDocument(reader.ReadSubtree()).CreateNavigator();
                                var deviceNode = (XPathNavigator) deviceNodeTemp.SelectSingleNode("Device");
                                if (!this.ParseDevice(deviceNode))
                                    return false;
                                break;
                            case "Module":
                                XPathNavigator moduleNodeTemp = new XPathDocument(reader.ReadSubtree()).CreateNavigator();
                                var moduleNode = (XPathNavigator) moduleNodeTemp.SelectSingleNode("Module");
                                if (!this.ParseModule(moduleNode))
                                    return false;
                                break;
                        }
                    } while (reader.Read());
                }
                // Reached when the reader runs out of nodes; every matched element has been parsed
                // by then.
                return true;
            }
            catch (Exception)
            {
                // Any exception, such as malformed XML or a failed int.Parse or Enum.Parse inside
                // a parse step, becomes a false ParseResult.
                return false;
            }
        }

        /// <summary>
        /// 額外解析,解析其他包含在InfoReference中的固定格式模組xml,並把內容追加到ModuleTypes中
        /// </summary>
        /// <returns></returns>
        public bool ParseModuleInfoReferenceXML()
        {
            // Returns true when there is nothing to add: no InfoReference, or a blank first entry.
            // Only the first InfoReference is followed; later ones are kept but never opened here.
            if (!this.InfoReference.Any() ||
                string.IsNullOrWhiteSpace(this.InfoReference.FirstOrDefault()))
                return true;

            // The reference is resolved against the folder of the main file, and a missing module
            // file is not treated as an error.
            var moduleXmlFilePath = Path.Combine(Path.GetDirectoryName(this.EsiFilePath), this.InfoReference.First());
            if (!File.Exists(moduleXmlFilePath))
                return true;


            // Unlike Parse, this method has no exception handler, so malformed XML or an exception
            // thrown inside ParseModule reaches the caller.
            using (XmlTextReader reader = new XmlTextReader(moduleXmlFilePath))
            {
                reader.XmlResolver = null;
                reader.MoveToContent();

                // The module file must have an EtherCATModule root, case ignored; any other root
                // returns false before anything is appended.
                if (!string.Equals(reader.Name, "EtherCATModule", StringComparison.InvariantCultureIgnoreCase))
                    return false;

                do
                {
                    //跳過節點不為Element的節點
                    if (reader.NodeType != XmlNodeType.Element)
                        continue;

                    // Only Module elements are taken, at any depth, through the same ParseModule
                    // used for the main file, so each one is appended after the modules already
                    // held; a failed module stops the read but keeps the ones appended before it.
                    if (reader.Name == "Module")
                    {
                        XPathNavigator moduleNodeTemp = new XPathDocument(reader.ReadSubtree()).CreateNavigator();
                        var moduleNode = (XPathNavigator)moduleNodeTemp.SelectSingleNode("Module");
                        if (!this.ParseModule(moduleNode))
                            return false;
                    }


                } while (reader.Read());
            }
            return true;
        }

        //產生ini
        public bool WriteIni(string fileName, DeviceInfo device)
        {
            // Builds the whole INI for one device in memory and writes it at the end, deleting any
            // existing file first so nothing from a previous run survives. The Vendor section
            // always uses this instance's Vendor, whatever device is passed.
            if (File.Exists(fileName))
                File.Delete(fileName);

            var parser = new FileIniDataParser();
            var iniData = new IniData();
            iniData["Vendor"]["Id"] = Vendor.Id.ToString();
            iniData["Vendor"]["Name"] = Vendor.Name;
            // Physics, ProductCode and RevisionNo are written as plain ToString text, so the
            // numbers come out in decimal; Type holds the Type element text and Name holds the
            // device's Name element text.
            iniData["Device"]["Physics"] = device.Physics.ToString();
            iniData["Device"]["ProductCode"] = device.ProductCode.ToString();
            iniData["Device"]["RevisionNo"] = device.RevisionNo.ToString();
            iniData["Device"]["Type"] = device.Name.ToString();
            iniData["Device"]["Name"] = device.DetailName.ToString();
            iniData["Device"]["GroupType"] = device.GroupType.ToString();
            // OpMode keys are written only when the device had a Dc element; without one this
            // method writes no OpMode section at all.
            if (device.Dc != null)
            { 
                WriteDcIni(iniData, device.Dc.OpModes); 
            }
            // The two calls use distinct section prefixes and distinct list keys in the Device
            // section, so neither overwrites what the other wrote.
            WritePdoIni(iniData, device.SmList, device.TxPdos, PdoType.TxPdo);
            WritePdoIni(iniData, device.SmList, device.RxPdos, PdoType.RxPdo);
            // Init commands look up their Type in the device's parsed Profile, not in this INI, so
            // they do not depend on any section written above.
            WriteInitCmd(iniData, device);
            // Encoding.Unicode is UTF-16, so whatever reads this INI back has to accept that
            // encoding.
            parser.WriteFile(fileName, iniData, Encoding.Unicode);
            return true;
        }

        /// <summary>
        /// Writes the OpMode section from the Dc op modes. The three keys are first set to empty
        /// strings, so they exist even when the list is empty and the method returns early.
        /// </summary>
        private void WriteDcIni(IniData ini, List<OpModeInfo> opModeList)
        {
            ini["OpMode"]["NameList"] = "";
            ini["OpMode"]["DescList"] = "";
            ini["OpMode"]["SelectDesc"] = "";
            if (!opModeList.Any())
                return;

            string descList = string.Empty;
            string nameList = string.Empty;
            foreach (var opMode in opModeList)
            {
                // The last item is the only one written without a trailing comma. Example: op
                // modes named DC and SM with descriptions DC-Synchron and FreeRun give NameList
                // "DC,SM" and DescList "DC-Synchron,FreeRun"; a missing Desc contributes an empty
                // item.
                if (opMode == opModeList.Last())
                {
                    descList += opMode.Description;
                    nameList += opMode.Name;
                }
                else
                {
                    descList += opMode.Description + ",";
                    nameList += opMode.Name + ",";
                }
            }
            // The first op mode's description becomes SelectDesc, so the order of OpMode elements
            // in the file decides the default.
            ini["OpMode"]["SelectDesc"] = opModeList.First().Description;
            ini["OpMode"]["NameList"] = nameList;
            ini["OpMode"]["DescList"] = descList;
        }

        /// <summary>
        /// Writes one section per init command and records the section names in
        /// Device/InitCmdSections, in the order ParseInitCmd collected them.
        /// </summary>
        private void WriteInitCmd(IniData ini, DeviceInfo device)
        {
            var initCmdLists = device.InitCmd;
            var IniCmdSections = new List<string>();
            for (var i = 0; i < initCmdLists.Count; i++)
            {
                var initCmd = initCmdLists.ToArray()[i];
                // Index and SubIndex are printed in decimal. Example: Index 0x1C12 with SubIndex 1
                // gives section InitCmd_7186_1. Two commands with the same pair share that
                // section, with the later values replacing the earlier ones, and the name is
                // listed twice.
                var sectionName = "InitCmd_" + initCmd.Index + "_" + initCmd.SubIndex;
                ini[sectionName]["Symbol"] = "";
                ini[sectionName]["Transition"] = initCmd.InitCmdTrans.ToString();
                ini[sectionName]["Index"] = initCmd.Index.ToString();
                ini[sectionName]["SubIndex"] = initCmd.SubIndex.ToString();
                // The Type comes from the device's object dictionary; it is an empty string when
                // the device has no Profile or no object with this index.
                ini[sectionName]["Type"] = FindInitCmdType(device, initCmd.Index, initCmd.SubIndex);
                ini[sectionName]["Data"] = initCmd.Data.ToString();
                //舊工具多個MyNativeInitCmd屬性似乎無作用
                ini[sectionName]["MyNativeInitCmd"] = "T";
                //點值輸入一定要帶入,但此屬性在enicmdtable.cs未使用
                ini[sectionName]["Ccs"] = "1";
                // Comment and CompleteAccess keys are written only when the ESI supplied them, so
                // readers must treat them as optional.
                if (initCmd.Comment != null)
                    ini[sectionName]["Comment"] = initCmd.Comment;
                if (initCmd.CompleteAccess != null)
                    ini[sectionName]["CompleteAccess"] = initCmd.CompleteAccess.ToString();

                IniCmdSections.Add(sectionName);
            }

            // Joins the section names with commas and trims the trailing one; with no init
            // commands the key holds an empty string.
            string iniCmdSectionStr = string.Empty;
            foreach (var iniCmdSection in IniCmdSections)
            {
                iniCmdSectionStr = iniCmdSectionStr + iniCmdSection + ",";
            }
            iniCmdSectionStr = iniCmdSectionStr.TrimEnd(',');

            ini["Device"]["InitCmdSections"] = iniCmdSectionStr;
            // MyObjectCheck/ObjectExist is set to Y for every device, whether or not it has init
            // commands.
            ini["MyObjectCheck"]["ObjectExist"] = "Y";
        }

        /// <summary>
        /// Finds an init command's data type by searching an already written INI instead of the
        /// parsed objects. It reads Object_0, Object_1 and so on in turn and stops at the first
        /// section without an Index, so the object sections must be numbered without gaps, as
        /// WriteObject numbers them.
        /// </summary>
        private string FindInitCmdType(Delta.IO.Ini DeviceIni, string index, string subIdx)
        {
            string DataType = "";
            string TmpSec = "Object_";
            string TmpIdx = "";
            int i = 0;
            while (true)
            {
                // The index is compared as text, so it must use the same format WriteObject wrote,
                // which is decimal; an index that never matches returns an empty string.
                TmpIdx = DeviceIni.ReadString(TmpSec + i, "Index", "", 1000);
                if (string.IsNullOrWhiteSpace(TmpIdx)) break;
                if (TmpIdx == index)
                {
                    DataType = DeviceIni.ReadString(TmpSec + i, "Type", "", 1000);
                    string TmpItemSec = DeviceIni.ReadString("DataType_" + DataType, "SubItemSections", "", 1000);
                    // When the object's type has no sub-item list, the object's own Type is the
                    // answer. Otherwise the first sub-item whose SubIdx text equals subIdx
                    // supplies its Type, and if no sub-item matches, the object's Type stands.
                    if (string.IsNullOrWhiteSpace(TmpItemSec)) break;
                    string[] TmpSecAry = TmpItemSec.Split(',');
                    foreach (string TmpCurSec in TmpSecAry)
                    {
                        if (subIdx == DeviceIni.ReadString(TmpCurSec, "SubIdx", "", 1000))
                        {
                            DataType = DeviceIni.ReadString(TmpCurSec, "Type", "", 1000);
                            break;
                        }
                    }
                    break;
                }
                i = i + 1;
            }
            return DataType;
        }

        /// <summary>
        /// Resolves an init command's data type from the parsed Profile. Example: Index 0x1C12
        /// finds the object with that index; if its Type names a data type whose sub-items include
        /// SubIdx 1 with Type UINT, the result is UINT, otherwise it is the object's Type. Without
        /// a Profile, or with no object at that index, the result is an empty string.
        /// </summary>
        private string FindInitCmdType(DeviceInfo device, uint index, uint subIdx)
        {
            var type = string.Empty;
            if (device.Profile != null)
            {
                var dicObject = device.Profile.Objects.Find(x => x.Index == index);
                if (dicObject == null)
                    return type;
                type = dicObject.Type;

                // Looks up the DataType whose Name equals the object Type.
                var dicDataType = device.Profile.DataTypes.Find(y => y.Name == type);

                // If the object's Type names no entry in DataTypes, or that entry has no
                // sub-items, the object's own Type is returned unchanged.
                if (dicDataType == null || dicDataType.SubItems.Count == 0)
                    return type;
                var subItem = dicDataType.SubItems.Find(z => z.SubIdx == subIdx);
                if (subItem != null)
                    type = subItem.Type;
            }
            return type;
        }

        /// <summary>
        /// Writes each dictionary object as an Object_{position} section through Delta.IO.Ini. The
        /// position in Profile.Objects, not the object index, names the section, and objects
        /// skipped during parsing are absent from that list, so the numbering has no gaps.
        /// </summary>
        private bool WriteObject(Delta.IO.Ini ini, DeviceInfo device)
        {
            if (device.Profile == null)
                return true;

            var objects = device.Profile.Objects;

            for (var i = 0; i < objects.Count; i++)
            {
                var obj = objects[i];
                var sectionName = "Object_" + i;

                // Index is written in decimal, which is the form FindInitCmdType(Ini, ...)
                // compares against.
                ini.Write(sectionName, "Index", obj.Index.ToString());
                ini.Write(sectionName, "Name", obj.Name);
                ini.Write(sectionName, "Type", obj.Type);
                ini.Write(sectionName, "BitSize", obj.BitSize.ToString());

                if (obj.ObjectInfoTypeInfo != null)
                {
                    if (obj.ObjectInfoTypeInfo.DefaultData != null)
                        ini.Write(sectionName, "Info_DefaultData", obj.ObjectInfoTypeInfo.DefaultData.ToString());
                    if (obj.ObjectInfoTypeInfo.DefaultString != null)
                        ini.Write(sectionName, "Info_DefaultString", obj.ObjectInfoTypeInfo.DefaultString);
                    if (obj.ObjectInfoTypeInfo.DefaultValue != null)
                        ini.Write(sectionName, "Info_DefaultValus", obj.ObjectInfoTypeInfo.DefaultValue.ToString());
                }

                // Utility.CreateFlagsAccess and Utility.CreateFlagsMapping turn the parsed enum
                // values back into INI text.
                ini.Write(sectionName, "Flag_Access", Utility.CreateFlagsAccess(obj.FlagsAccess));

                ini.Write(sectionName, "Flag_PdoMapping", Utility.CreateFlagsMapping(obj.FlagsPdoMapping));

                // WriteMyFlagPdoMapping reads the object's DataType_ section, so WriteDataTypeIni
                // must already have run on the same INI. When that section has no sub-item list,
                // the object's own flag, Type and BitSize fill the My* keys instead.
                if (!WriteMyFlagPdoMapping(ini, sectionName, obj.Type))
                {
                    ini.Write(sectionName, "MyFlagPdoMapping", Utility.CreateFlagsMapping(obj.FlagsPdoMapping));
                    ini.Write(sectionName, "MyType", obj.Type);
                    ini.Write(sectionName, "MyBitSize", obj.BitSize.ToString());
                }
            }
            return true;
        }

        /// <summary>
        /// Adds one device record and its vendor to an in-memory ESI cache. Nothing is written to
        /// disk here, and the result is always true.
        /// </summary>
        public bool UpdateCache(EsiCache.ESICache esiCache, DeviceInfo deviceInfo)
        {
            uint idx = 0;
            Device Esiinfo = new Device
            {
                Physics = deviceInfo.Physics,
                VendorID = this.Vendor.Id,
                ProductCode = deviceInfo.ProductCode,
                RevisionNo = deviceInfo.RevisionNo,
                Name = deviceInfo.Name,
                DeviceIdx = idx++,
                Description = deviceInfo.DetailName,
                GroupID = this.GetGroupNameFromGroupType(deviceInfo.GroupType),
                SupportMdp = deviceInfo.Slots.SlotList.Any()
            };

            // The group image comes from the Group whose Type equals the device's GroupType,
            // falling back to the first group.
            var temp = GetImageDataFromGroupType(deviceInfo.GroupType);
            Esiinfo.GroupImage = temp;

            Esiinfo.DeviceImage = deviceInfo.DeviceImageData16x14;

            // Cache paths are fixed relative paths built from decimal IDs. Example: vendor 2,
            // product code 4096 and revision 1 give \ENIBuilder\ESIIni\2.4096.1.ini. XmlPath keeps
            // only the ESI file name.
            var iniPath = "\\ENIBuilder\\ESIIni\\" + this.Vendor.Id + "." + deviceInfo.ProductCode + "." +
                          deviceInfo.RevisionNo + ".ini";
            Esiinfo.IniPath = iniPath;

            Esiinfo.XmlPath = "\\ENIBuilder\\EtherCAT\\" + Path.GetFileName(this.EsiFilePath);

            // A device already cached with the same vendor, product code and revision is left as
            // it is; its images and paths are not refreshed.
            if (!esiCache.Devices.Any(
                    x =>
                        x.VendorID == Esiinfo.VendorID &&
                        x.ProductCode == Esiinfo.ProductCode &&
                        x.RevisionNo == Esiinfo.RevisionNo))
                esiCache.Devices.Add(Esiinfo);
            EsiCache.Vendor Vendorinfo = new EsiCache.Vendor
            {
                VendorID = Vendor.Id,
                VendorName = Vendor.Name,
                CompanyImage = Vendor.ImageData16x14
            };
            // Vendors are keyed by both ID and name, so the same ID under a different name is
            // added as a second record.
            if (!esiCache.Vendors.Any(X => (X.VendorID == Vendorinfo.VendorID) && (X.VendorName == Vendorinfo.VendorName)))
                esiCache.Vendors.Add(Vendorinfo);
            return true;
        }

        /// <summary>
        /// Adds one module record and its vendor to the cache, keyed by vendor ID and module ident;
        /// an existing record with that key is kept unchanged.
        /// </summary>
        public bool UpdateCache(EsiCache.ESICache esiCache, ModuleType moduleType)
        {
            Module moduleinfo = new Module
            {
                Name = moduleType.Name,
                ModuleIndent = moduleType.ModuleIdent,
                ModuleClass = moduleType.ModuleClass,
                ModulePDOGroup = moduleType.ModulePdoGroup,
                VendorID = this.Vendor.Id
            };
            // XmlPath is set only when a non-blank first InfoReference exists, and it points at
            // that referenced file rather than the main ESI. DBPath is the same fixed path for
            // every module.
            if (InfoReference.Any() && !string.IsNullOrWhiteSpace(InfoReference.First()))
                moduleinfo.XmlPath = Path.Combine(@"\ENIBuilder\EtherCAT\", this.InfoReference.FirstOrDefault());
            moduleinfo.DBPath = "\\ENIBuilder\\ESIIni\\ModuleType.db";
            moduleinfo.ModuleImage = moduleType.ModuleImageData16x14;
            if (!esiCache.Modules.Any(x => x.VendorID == moduleinfo.VendorID && x.ModuleIndent == moduleinfo.ModuleIndent))
                esiCache.Modules.Add(moduleinfo);

            EsiCache.Vendor Vendorinfo = new EsiCache.Vendor
            {
                VendorID = Vendor.Id,
                VendorName = Vendor.Name,
                CompanyImage = Vendor.ImageData16x14
            };
            if (!esiCache.Vendors.Any(y => y.VendorID == Vendorinfo.VendorID && y.VendorName == Vendorinfo.VendorName))
                esiCache.Vendors.Add(Vendorinfo);
            return true;
        }

        //Remove VendorInfo
        private bool DeleteExistVendorInESICache(string descrFilePath)
        {
            // Removes this vendor's records from the ESICache.xml file in the given folder and
            // saves the file back. A record matches when both its VendorID and VendorName text
            // equal this Vendor's values as strings, so the cached ID must be stored in decimal to
            // match. Only a missing file returns false; other failures throw.
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(descrFilePath + @"\ESICache.xml");

                var x = xmlDoc.SelectSingleNode("ESICache/Vendors");

                foreach (XmlNode xn in x.ChildNodes)
                {
                    var xmlelement = (XmlElement)xn;
                    var esiCacheVendorId = Utility.GetInnerTextByTagName(xmlelement, "VendorID", "");
                    var esiCacheVendorName = Utility.GetInnerTextByTagName(xmlelement, "VendorName", "");
                    if (esiCacheVendorId.ToString() == Vendor.Id.ToString() &&
                        esiCacheVendorName.ToString() == Vendor.Name.ToString())
                    {
                        xn.ParentNode.RemoveChild(xn);
                    }
                }
                xmlDoc.Save(descrFilePath + @"\ESICache.xml");
                return true;
            }
            catch (System.IO.FileNotFoundException)
            {
                return false;
            }
        }

        //Remove Device Info
        private bool DeleteExistDeviceInDevices(string descrFilePath)
        {
            // Drops from Devices every device already present in ESICache.xml, matching on this
            // Vendor's ID plus the device's product code and revision, all compared as decimal
            // text. The cache file is only read, and the removal affects just this instance's
            // list. A missing file returns false and leaves Devices untouched.
            try
            {
                List<DeviceInfo> targetDevice = new List<DeviceInfo>();
                //Parse ESICache.xml
                using (XmlTextReader reader = new XmlTextReader(descrFilePath + @"\ESICache.xml"))
                {
                    reader.XmlResolver = null;
                    reader.MoveToContent();
                    XPathNavigator fileTemp = new XPathDocument(reader.ReadSubtree()).CreateNavigator();
                    XPathNodeIterator deviceNode = fileTemp.Select("ESICache/Devices/Device");
                    while (deviceNode.MoveNext())
                    {
                        if (deviceNode.Current != null)
                        {
                            XPathNavigator curDevice = deviceNode.Current;
                            var esiCacheDeviceVendorID = curDevice.SelectSingleNode("VendorID");
                            var esiCacheDeviceProductCode = curDevice.SelectSingleNode("ProductCode");
                            var esiCacheDeviceRevisionNo = curDevice.SelectSingleNode("RevisionNo");

                            foreach (var device in Devices)
                            {
                                // XPathNavigator.ToString returns the node's text value, and that
                                // text is what gets compared here.
                                if (esiCacheDeviceVendorID.ToString() == Vendor.Id.ToString())
                                {
                                    if (esiCacheDeviceProductCode.ToString() == device.ProductCode.ToString())
                                    {
                                        if (esiCacheDeviceRevisionNo.ToString() == device.RevisionNo.ToString())
                                        {
                                            targetDevice.Add(device);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Removal happens after the scan, so the Devices list is not changed while the
                // loop above iterates it; a device matched more than once is simply not found by
                // the later Remove calls.
                foreach (var device in targetDevice)
                {
                    Devices.Remove(device);
                }
                return true;
            }
            catch (System.IO.FileNotFoundException)
            {
                return false;
            }
        }

        //If Device Exist In ESICache
        public bool IsDeviceExistInEsiCache(string esiCachePath, DeviceInfo deviceInfo)
        {
            // Checks the ESICache.xml file in the given folder for an entry with this Vendor's ID
            // and the device's product code and revision, all compared as text; the first match
            // returns true, and a missing file counts as not present.
            try
            {
                List<DeviceInfo> targetDevice = new List<DeviceInfo>();
                //Parse ESICache.xml
                using (XmlTextReader reader = new XmlTextReader(esiCachePath + @"\ESICache.xml"))
                {
                    reader.XmlResolver = null;
                    reader.MoveToContent();
                    XPathNavigator fileTemp = new XPathDocument(reader.ReadSubtree()).CreateNavigator();
                    XPathNodeIterator deviceNode = fileTemp.Select("ESICache/Devices/Device");
                    while (deviceNode.MoveNext())
                    {
                        if (deviceNode.Current != null)
                        {
                            XPathNavigator curXmlDevice = deviceNode.Current;
                            var esiCacheDeviceVendorID = curXmlDevice.SelectSingleNode("VendorID");
                            var esiCacheDeviceProductCode = curXmlDevice.SelectSingleNode("ProductCode");
                            var esiCacheDeviceRevisionNo = curXmlDevice.SelectSingleNode("RevisionNo");

                            if (esiCacheDeviceVendorID.ToString() == this.Vendor.Id.ToString())
                            {
                                if (esiCacheDeviceProductCode.ToString() == deviceInfo.ProductCode.ToString())
                                {
                                    if (esiCacheDeviceRevisionNo.ToString() == deviceInfo.RevisionNo.ToString())
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
                return false;
            }
            catch (System.IO.FileNotFoundException)
            {
                return false;
            }
        }

        //If Device Exist In ESICache
        public bool IsDeviceExistInEsiCache(ESICache eSICache, DeviceInfo deviceInfo)
        {
            // Runs the same check against an already loaded cache, comparing the numeric fields
            // directly instead of their text.
            return eSICache.Devices.Any(x => x.VendorID == this.Vendor.Id
                                             && x.ProductCode == deviceInfo.ProductCode
                                             && x.RevisionNo == deviceInfo.RevisionNo);
        }

        /// <summary>
        /// Derives an object's My* keys from its data type's sub-items as already written to this
        /// INI. Returns false without writing anything when DataType_{dataTypeName} has no
        /// SubItemSections value. That also covers a type with zero sub-items, because
        /// WriteDataTypeIni then writes an empty list.
        /// </summary>
        private bool WriteMyFlagPdoMapping(Ini ini, string ObjSec, string dataTypeName)
        {
            var DataType = "DataType_" + dataTypeName;
            var TmpSubSec = ini.ReadString(DataType, "SubItemSections", "", 500);
            if (string.IsNullOrWhiteSpace(TmpSubSec)) return false;
            var TmpSubSecAry = TmpSubSec.Split(',');
            var TmpPdoMap = "";
            for (var i = 0; i < TmpSubSecAry.Length; i++)
            {
                // MyType and MyBitSize come from the first sub-item only.
                if (i == 0)
                {
                    var TmpType = ini.ReadString(TmpSubSecAry[i], "Type", "", 500);
                    ini.Write(ObjSec, "MyType", TmpType);
                    TmpType = ini.ReadString(TmpSubSecAry[i], "BitSize", "", 500);
                    ini.Write(ObjSec, "MyBitSize", TmpType);
                }
                var CurPdoMap = ini.ReadString(TmpSubSecAry[i], "Flag_PdoMapping", "", 500);
                // All sub-item mapping flags are concatenated before the choice is made, so one T
                // anywhere and one R anywhere give TR. Example: flags "", "T", "T" concatenate to
                // "TT", giving T; flags "T" and "R" give TR; no flags at all give N.
                TmpPdoMap += CurPdoMap;
            }

            if (TmpPdoMap.Contains("T") && !TmpPdoMap.Contains("R"))
                ini.Write(ObjSec, "MyFlagPdoMapping", "T");
            else if (TmpPdoMap.Contains("R") && !TmpPdoMap.Contains("T"))
                ini.Write(ObjSec, "MyFlagPdoMapping", "R");
            else if (TmpPdoMap.Contains("T") && TmpPdoMap.Contains("R"))
                ini.Write(ObjSec, "MyFlagPdoMapping", "TR");
            else
                ini.Write(ObjSec, "MyFlagPdoMapping", "N");
            return true;
        }

        /// <summary>
        /// Writes one DataType_{Name} section per parsed data type, plus one section per sub-item,
        /// and always returns true.
        /// </summary>
        private bool WriteDataTypeIni(Delta.IO.Ini ini, List<DicDataTypeInfo> dataTypelist)
        {
            for (var i = 0; i < dataTypelist.Count; i++)
            {
                var datatype = dataTypelist[i];
                var sectionName = "DataType_" + datatype.Name;

                ini.Write(sectionName, "Name", datatype.Name);
                ini.Write(sectionName, "BitSize", datatype.BitSize.ToString());
                if (datatype.BaseType != null)
                    ini.Write(sectionName, "BaseType", datatype.BaseType);
                if (datatype.LBound != null)
                    ini.Write(sectionName, "LBound", datatype.LBound.ToString());
                if (datatype.Elements != null)
                    ini.Write(sectionName, "Elements", datatype.Elements.ToString());
                // Enum entries are written with the enum number as key and its text as value, and
                // the Enum key lists those numbers. Example: entries 0 Off and 1 On write 0=Off,
                // 1=On and Enum=0,1.
                if (datatype.enumInfo != null && datatype.enumInfo.Count != 0)
                {
                    var MagiBoxManualInitCmdTrans = string.Empty;
                    foreach (var enumInfo in datatype.enumInfo)
                    {
                        ini.Write(sectionName, enumInfo.Key, enumInfo.Value);
                        MagiBoxManualInitCmdTrans += enumInfo.Key + ",";
                    }
                    MagiBoxManualInitCmdTrans = MagiBoxManualInitCmdTrans.TrimEnd(',');
                    ini.Write(sectionName, "Enum", MagiBoxManualInitCmdTrans);
                }

                var itemSection = string.Empty;

                for (var subItemIndex = 0; subItemIndex < datatype.SubItems.Count; subItemIndex++)
                {
                    // Sub-item sections are named by position, for example
                    // DataType_DT1018_SubItem_0, and each name is added to a comma list whose
                    // trailing comma is removed below; SubIdx is written only when the ESI gave
                    // one.
                    string subItemSection = sectionName + "_SubItem_" + subItemIndex;
                    itemSection = itemSection + subItemSection + ",";

                    if (datatype.SubItems[subItemIndex].SubIdx != null)
                        ini.Write(subItemSection, "SubIdx", datatype.SubItems[subItemIndex].SubIdx.ToString());
                    ini.Write(subItemSection, "Name", datatype.SubItems[subItemIndex].Name);
                    ini.Write(subItemSection, "Type", datatype.SubItems[subItemIndex].Type);
                    ini.Write(subItemSection, "BitSize", datatype.SubItems[subItemIndex].BitSize.ToString());
                    ini.Write(subItemSection, "BitOffs", datatype.SubItems[subItemIndex].BitOffs.ToString());

                    //flags splitting
                    ini.Write(subItemSection, "Flag_Access",
                        Utility.CreateFlagsAccess(datatype.SubItems[subItemIndex].FlagsAccess));

                    ini.Write(subItemSection, "Flag_PdoMapping",
                        Utility.CreateFlagsMapping(datatype.SubItems[subItemIndex].FlagsPdoMapping));
                }

                if (!string.IsNullOrWhiteSpace(itemSection))
                    itemSection = itemSection.Remove(itemSection.Length - 1);
                // SubItemSections is always written, and it is empty when the type has no
                // sub-items, which is the case WriteMyFlagPdoMapping checks for.
                ini.Write(sectionName, "SubItemSections", itemSection);
            }
            return true;
        }

        /// <summary>
        /// Writes one section per PDO, named TxPdo_{i} or RxPdo_{i} by position in the list, plus
        /// one section per entry named {pdo}_Entry_{j}, then lists the PDO sections in
        /// Device/TxPdoSections or Device/RxPdoSections.
        /// </summary>
        private void WritePdoIni(IniData ini, List<string> smList, List<PdoInfo> pdos, PdoType pdoType)
        {
            var IniCmdSections = new List<string>();
            for (var i = 0; i < pdos.Count; i++)
            {
                var pdo = pdos[i];
                var pdoName = (pdoType == PdoType.RxPdo) ? "RxPdo_" + i : "TxPdo_" + i;

                IniCmdSections.Add(pdoName);
                ini[pdoName]["Symbol"] = "";
                ini[pdoName]["Fixed"] = pdo.Fixed.ToString();
                ini[pdoName]["Mandatory"] = pdo.Mandatory.ToString();

                // Sm holds an index into smList, the Sm element texts collected by ParseSm in file
                // order, so the INI receives that element's text rather than the number; an index
                // past the end of the list throws ArgumentOutOfRangeException.
                if (pdo.Sm == null)
                    ini[pdoName]["Sm"] = "";
                else
                    ini[pdoName]["Sm"] = smList[(int) pdo.Sm];
                //舊工具多個MyNativePdo屬性似乎無作用
                ini[pdoName]["MyNativePdo"] = "T";

                ini[pdoName]["Index"] = pdo.Index.ToString();
                ini[pdoName]["Name"] = pdo.Name;

                // Excluded PDO indices are joined with commas in decimal; a PDO with no excludes
                // gets an empty string.
                var pdoExcludes = string.Empty;
                foreach (var exclude in pdo.Excludes)
                {
                    pdoExcludes += exclude + ",";
                }
                if (!string.IsNullOrWhiteSpace(pdoExcludes))
                    pdoExcludes = pdoExcludes.Remove(pdoExcludes.Length - 1);
                ini[pdoName]["Exclude"] = pdoExcludes;

                var entryNames = new List<string>();
                var pdoEntryNameSeqNumberDict = new Dictionary<string, uint>();
                for (var j = 0; j < pdo.PdoEntries.Count; j++)
                {
                    var entry = pdo.PdoEntries[j];
                    var entryName = pdoName + "_Entry_" + j;

                    entryNames.Add(entryName);
                    // A missing entry name is replaced by an empty string on the parsed entry
                    // itself, so an empty name also counts as a name in the duplicate numbering
                    // below.
                    if (string.IsNullOrEmpty(entry.Name))
                        entry.Name = string.Empty;
                    var key = entry.Name;
                    // Repeated names within one PDO get a numeric suffix. Example: three entries
                    // named Status become Status, Status_1 and Status_2, because the first sets
                    // the counter to 1 and each repeat uses the counter and then increments it.
                    // The counter starts fresh for every PDO.
                    if (pdoEntryNameSeqNumberDict.ContainsKey(entry.Name))
                        key = string.Format("{0}_{1}", key, pdoEntryNameSeqNumberDict[key]++);
                    else
                        pdoEntryNameSeqNumberDict[key] = 1;
                    ini[entryName]["Index"] = entry.Index.ToString();
                    ini[entryName]["SubIndex"] = entry.Subindex.ToString();
                    //舊工具多個MyNativePdo屬性似乎無作用
                    ini[entryName]["MyNativePdo"] = "T";
                    ini[entryName]["BitLen"] = entry.BitLen.ToString();
                    ini[entryName]["Name"] = key;
                    ini[entryName]["DataType"] = entry.Datatype;
                    ini[entryName]["Symbol"] = "";
                    ini[entryName]["Comment"] = entry.Comment;
                }

                var entrySections = string.Empty;

                foreach (var entryName in entryNames)
                {
                    entrySections = entrySections + entryName + ",";
                }

                if (!string.IsNullOrWhiteSpace(entrySections))
                    entrySections = entrySections.Remove(entrySections.Length - 1);

                ini[pdoName]["EntrySections"] = entrySections;
            }

            // Joins the PDO section names; an empty PDO list still writes the Device key, with an
            // empty value.
            var pdosSections = string.Empty;
            foreach (var pdoName in IniCmdSections)
            {
                pdosSections = pdosSections + pdoName + ",";
            }

            if (!string.IsNullOrWhiteSpace(pdosSections))
                pdosSections = pdosSections.Remove(pdosSections.Length - 1);

            if (pdoType == PdoType.RxPdo)
                ini["Device"]["RxPdoSections"] = pdosSections;
            else
                ini["Device"]["TxPdoSections"] = pdosSections;
        }

        #region Parser

        /// <summary>
        /// 解析VendorNode
        /// </summary>
        /// <param name="vendorNode"></param>
        /// <returns></returns>
        private bool ParseVendor(XPathNavigator vendorNode)
        {
            // Vendor Id and Name are required, and a missing one makes the whole parse fail; the
            // image is optional. Values go into the shared Vendor object, so a second Vendor
            // element would overwrite the first.
            XPathNavigator node = vendorNode.SelectSingleNode("Id");
            if (node == null)
                return false;
            this.Vendor.Id = (uint) Utility.ParseHexDecValue(node.Value);

            node = vendorNode.SelectSingleNode("Name");
            if (node == null)
                return false;
            this.Vendor.Name = node.Value;

            node = vendorNode.SelectSingleNode("ImageData16x14");
            if (node != null)
                this.Vendor.ImageData16x14 = node.Value;

            return true;
        }

        /// <summary>
        /// 解析Group
        /// </summary>
        /// <param name="groupNode"></param>
        /// <returns></returns>
        private bool ParseGroup(XPathNavigator groupNode)
        {
            // Only the group Type is required. Each parsed group is appended even if another group
            // has the same Type, and later lookups by GroupType take the first match.
            GroupInfo groupInfo = new GroupInfo();
            XPathNavigator node = groupNode.SelectSingleNode("Type");
            if (node == null)
                return false;
            groupInfo.Type = node.Value;

            groupInfo.NameList = this.ParseNameType(groupNode, "Name");
            groupInfo.CommentList = this.ParseNameType(groupNode, "Comment");
            node = groupNode.SelectSingleNode("Image16x14");
            if (node != null)
                groupInfo.Image16x14 = node.Value;
            node = groupNode.SelectSingleNode("ImageFile16x14");
            if (node != null)
                groupInfo.ImageFile16x14 = node.Value;
            node = groupNode.SelectSingleNode("ImageData16x14");
            if (node != null)
                groupInfo.ImageData16x14 = node.Value;
            this.Groups.Add(groupInfo);
            return true;
        }

        /// <summary>
        /// 解析nameType容器(Name,Comment)
        /// </summary>
        /// <param name="node"></param>
        /// <param name="tag"></param>
        /// <returns></returns>
        private List<NameTypeInfo> ParseNameType(XPathNavigator node, string tag)
        {
            // Collects every child named tag together with its optional LcId attribute, and uses
            // the element's full string value as the text. A non-numeric LcId makes int.Parse
            // throw, which ends the parse.
            List<NameTypeInfo> nameList = new List<NameTypeInfo>();
            XPathNodeIterator nodes = node.Select(tag);
            while (nodes.MoveNext())
            {
                if (nodes.Current != null)
                {
                    XPathNavigator curNode = nodes.Current;
                    NameTypeInfo nameInfo = new NameTypeInfo();

                    var tempLcId = curNode.GetAttribute("LcId", "");
                    //CCApp中的屬性型態是int?,可不填
                    if (!string.IsNullOrEmpty(tempLcId))
                        nameInfo.LcId = int.Parse(tempLcId);
                    nameInfo.Name = curNode.Value;
                    nameList.Add(nameInfo);
                }
            }
            return nameList;
        }

        /// <summary>
        /// 解析DeviceNode
        /// </summary>
        /// <param name="deviceNode"></param>
        /// <returns></returns>
        private bool ParseDevice(XPathNavigator deviceNode)
        {
            // A Device needs a Physics attribute and Type, Name and GroupType children. Info,
            // Profile, image, Slots, Mailbox/CoE and Dc are optional, but when present they must
            // parse, or the whole device fails and the parse fails with it.
            DeviceInfo device = new DeviceInfo();

            // Only an Invisible value of exactly "1" skips the device; the skip still reports
            // success, so hidden devices never reach Devices, while other values such as "true"
            // are not treated as hidden.
            var tempInvisible = deviceNode.GetAttribute("Invisible", "");
            if (tempInvisible == "1")
                return true; //跳過該Device

            var physics = deviceNode.GetAttribute("Physics", "");
            if (string.IsNullOrEmpty(physics))
                return false;
            device.Physics = physics;

            XPathNavigator node = deviceNode.SelectSingleNode("Type");
            if (node == null)
                return false;
            if (!this.ParseType(device, node))
                return false;

            node = deviceNode.SelectSingleNode("Name");
            if (node == null)
                return false;
            // DetailName holds the Name element text, while device.Name is the Type element text
            // set by ParseType.
            device.DetailName = node.Value;

            node = deviceNode.SelectSingleNode("Info");
            if (node != null)
            {
                InfoTypeInfo infoType = new InfoTypeInfo();
                if (!this.ParseInfoType(infoType, node))
                    return false;
                device.InfoType = infoType;
            }

            node = deviceNode.SelectSingleNode("GroupType");
            if (node == null)
                return false;
            device.GroupType = node.Value;

            node = deviceNode.SelectSingleNode("Profile");
            if (node != null)
            {
                ProfileInfo profile = new ProfileInfo();
                if (!this.ParseProfile(profile, node))
                    return false;
                device.Profile = profile;
            }

            node = deviceNode.SelectSingleNode("ImageData16x14");
            if (node != null)
                device.DeviceImageData16x14 = node.Value;

            node = deviceNode.SelectSingleNode("Slots");
            if (node != null)
            {
                Slots slots = new Slots();
                if (!this.ParseSlots(slots, node))
                    return false;
                device.Slots = slots;
            }


            // The Sm list collected here is what each PDO's Sm attribute indexes into when
            // WritePdoIni runs.
            if (!this.ParseSm(device.SmList, deviceNode, "Sm"))
                return false;
            if (!this.ParsePdos(device.RxPdos, deviceNode, "RxPdo"))
                return false;
            if (!this.ParsePdos(device.TxPdos, deviceNode, "TxPdo"))
                return false;

            // Init commands are read only from Mailbox/CoE; a device without that element keeps an
            // empty InitCmd list.
            node = deviceNode.SelectSingleNode("Mailbox/CoE");
            if (node != null)
            {
                if (!this.ParseInitCmd(device.InitCmd, node))
                    return false;
            }

            node = deviceNode.SelectSingleNode("Dc");
            if (node != null)
            {
                DCInfo dc = new DCInfo();
                if (!this.ParseDcInfo(dc, node))
                    return false;
                device.Dc = dc;
            }
            // The device is appended only after every part parsed, so Devices never holds a
            // half-filled entry.
            this.Devices.Add(device);
            return true;
        }

        /// <summary>
        /// 解析MoudleNode
        /// </summary>
        /// <param name="moduleNode"></param>
        /// <returns></returns>
        private bool ParseModule(XPathNavigator moduleNode)
        {
            // A Module needs a Type with a ModuleIdent attribute. Names, RxPdo, TxPdo,
            // SafetyParaMapping, CoE init commands, Profile, DcOpModeName and image follow the
            // same required-or-optional pattern as devices, and the module is appended only after
            // all of them succeed.
            ModuleType module = new ModuleType();
            var node = moduleNode.SelectSingleNode("Type");
            if (node == null)
                return false;
            if (!this.ParseType(module, node))
                return false;

            module.DetailNameList = this.ParseNameType(moduleNode, "Name");

            if (!this.ParsePdos(module.RxPdos, moduleNode, "RxPdo"))
                return false;
            if (!this.ParsePdos(module.TxPdos, moduleNode, "TxPdo"))
                return false;
            // SafetyParaMapping elements go through ParsePdos; because that name is not RxPdo,
            // they are built as TxPdo-typed entries.
            if (!this.ParsePdos(module.SafetyParaMapping, moduleNode, "SafetyParaMapping"))
                return false;

            node = moduleNode.SelectSingleNode("Mailbox/CoE");
            if (node != null)
            {
                if (!this.ParseInitCmd(module.InitCmd, node))
                    return false;
            }

            node = moduleNode.SelectSingleNode("Profile");
            if (node != null)
            {
                ProfileInfo profile = new ProfileInfo();
                if (!this.ParseProfile(profile, node))
                    return false;
                module.Profile = profile;
            }

            node = moduleNode.SelectSingleNode("DcOpModeName");
            if (node != null)
            {
                module.DcOpModeName = node.Value;
            }

            node = moduleNode.SelectSingleNode("ImageData16x14");
            if (node != null)
            {
                module.ModuleImageData16x14 = node.Value;
            }

            this.Modules.Add(module);
            return true;
        }

        //只解析標頭,讓外面的主程式完成後再開啟其他固定的Xml檔來解析完剩下的東西
        //新解析出來的Modules會按照讀入的順序加入Modules這個List中
        private bool ParseModuleHeaderOnly(XPathNavigator moduleNode)
        {
            // Of ParseModule's steps, only Type, names and image run here; the PDO,
            // SafetyParaMapping, init command and profile parts stay as the new ModuleType left
            // them.
            ModuleType module = new ModuleType();
            var node = moduleNode.SelectSingleNode("Type");
            if (node == null)
                return false;
            if (!this.ParseType(module, node))
                return false;

            module.DetailNameList = this.ParseNameType(moduleNode, "Name");

            node = moduleNode.SelectSingleNode("ImageData16x14");
            if (node != null)
            {
                module.ModuleImageData16x14 = node.Value;
            }

            this.Modules.Add(module);
            return true;
        }


        /// <summary>
        /// 解析DeviceType
        /// </summary>
        /// <param name="device"></param>
        /// <param name="typeNode"></param>
        /// <returns></returns>
        private bool ParseType(DeviceInfo device, XPathNavigator typeNode)
        {
            // ProductCode and RevisionNo are optional attributes and keep their defaults when
            // absent. The method never fails, and the element text becomes the device's Name.
            var str = typeNode.GetAttribute("ProductCode", "");
            if (!string.IsNullOrEmpty(str))
                device.ProductCode = (uint) Utility.ParseHexDecValue(str);
            str = typeNode.GetAttribute("RevisionNo", "");
            if (!string.IsNullOrEmpty(str))
                device.RevisionNo = (uint) Utility.ParseHexDecValue(str);
            device.Name = typeNode.Value;
            return true;
        }

        /// <summary>
        /// 解析ModuleType
        /// </summary>
        /// <param name="module"></param>
        /// <param name="typeNode"></param>
        /// <returns></returns>
        private bool ParseType(ModuleType module, XPathNavigator typeNode)
        {
            // ModuleIdent is mandatory for modules, while ModuleClass and ModulePdoGroup are
            // optional; the element text becomes the module's Name.
            var str = typeNode.GetAttribute("ModuleIdent", "");
            if (string.IsNullOrEmpty(str))
                return false;
            module.ModuleIdent = (uint) Utility.ParseHexDecValue(str);
            str = typeNode.GetAttribute("ModuleClass", "");
            if (!string.IsNullOrEmpty(str))
                module.ModuleClass = str;
            str = typeNode.GetAttribute("ModulePdoGroup", "");
            if (!string.IsNullOrEmpty(str))
                module.ModulePdoGroup = (int) Utility.ParseHexDecValue(str);
            module.Name = typeNode.Value;
            return true;
        }

        /// <summary>
        /// 解析DeviceInfoType(新版)
        /// </summary>
        /// <param name="infoType"></param>
        /// <param name="infoTypeNode"></param>
        /// <returns></returns>
        private bool ParseInfoType(InfoTypeInfo infoType, XPathNavigator infoTypeNode)
        {
            // Ports are assigned to A, B, C and D by their order in the file; a fifth or later
            // Port is parsed but not stored.
            XPathNodeIterator ports = infoTypeNode.Select("Port");
            List<InfoTypePortInfo> infoTypePortList = new List<InfoTypePortInfo>();
            while (ports.MoveNext())
            {
                if (ports.Current != null)
                {
                    InfoTypePortInfo port = new InfoTypePortInfo();
                    XPathNavigator curPort = ports.Current;
                    XPathNavigator node = curPort.SelectSingleNode("Type");
                    if (node == null)
                        return false;
                    // Enum.Parse needs the text to name a PortType member exactly, case included;
                    // anything else throws, which ends the parse.
                    port.Type = (PortType) Enum.Parse(typeof (PortType), node.Value);
                    node = curPort.SelectSingleNode("Connector");
                    if (node != null)
                        port.Connector = node.Value;
                    node = curPort.SelectSingleNode("Label");
                    if (node != null)
                        port.Label = node.Value;
                    node = curPort.SelectSingleNode("RxDelay");
                    // RxDelay and TxDelay must be plain integers for int.Parse.
                    if (node != null)
                        port.RxDelay = int.Parse(node.Value);
                    node = curPort.SelectSingleNode("TxDelay");
                    if (node != null)
                        port.TxDelay = int.Parse(node.Value);
                    infoTypePortList.Add(port);
                }
            }

            if (infoTypePortList.Count > 0 && infoTypePortList[0] != null)
                infoType.PortA = infoTypePortList[0];
            if (infoTypePortList.Count > 1 && infoTypePortList[1] != null)
                infoType.PortB = infoTypePortList[1];
            if (infoTypePortList.Count > 2 && infoTypePortList[2] != null)
                infoType.PortC = infoTypePortList[2];
            if (infoTypePortList.Count > 3 && infoTypePortList[3] != null)
                infoType.PortD = infoTypePortList[3];

            return true;
        }

        /// <summary>
        /// 解析ProfileNode
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="profileNode"></param>
        /// <returns></returns>
        private bool ParseProfile(ProfileInfo profile, XPathNavigator profileNode)
        {
            // A profile may carry an inline Dictionary, a DictionaryFile reference, or both. Both
            // are parsed into the same profile lists, and when both exist the returned result is
            // the one from the file.
            XPathNavigator dictionaryFileNode = profileNode.SelectSingleNode("DictionaryFile");
            XPathNavigator dictionaryNode = profileNode.SelectSingleNode("Dictionary");

            XPathNavigator diagFileNode = profileNode.SelectSingleNode("DiagFile");
            if (diagFileNode != null)
                profile.DiagFile = diagFileNode.Value;

            var result = true;
            if (dictionaryNode != null)
                result = this.ParseDictionary(profile, dictionaryNode);
            if (dictionaryFileNode != null)
                result = this.ParseDictionaryFile(profile, dictionaryFileNode);

            return result;
        }

        /// <summary>
        /// Loads a separate dictionary file named relative to the main ESI's folder. A missing
        /// file, a root other than EtherCATDict, a failing Dictionary, or any exception all give
        /// false.
        /// </summary>
        private bool ParseDictionaryFile(ProfileInfo profile, XPathNavigator dictionaryFileNode)
        {
            if (dictionaryFileNode != null)
            {
                profile.DictionaryFile = dictionaryFileNode.Value;
                var directoryName = Path.GetDirectoryName(this.EsiFilePath);
                if (!File.Exists(Path.Combine(directoryName, profile.DictionaryFile)))
                    return false;

                try
                {
                    using (
                        XmlTextReader reader =
                            new XmlTextReader(Path.Combine(directoryName, profile.DictionaryFile)))
                    {
                        reader.XmlResolver = null;
                        reader.MoveToContent();

                        if (!string.Equals(reader.Name, "EtherCATDict", StringComparison.InvariantCultureIgnoreCase))
                            return false;

                        do
                        {
                            //跳過節點不為Element的節點
                            if (reader.NodeType != XmlNodeType.Element)
                                continue;

                            // Every Dictionary element in the file, at any depth, is parsed into
                            // the same profile, so several of them append to the same DataTypes
                            // and Objects lists.
                            if (reader.Name == "Dictionary")
                            {
                                XPathNavigator dictionaryNodeTemp =
                                    new XPathDocument(reader.ReadSubtree()).CreateNavigator();
                                var dictionaryNode = (XPathNavigator) dictionaryNodeTemp.SelectSingleNode("Dictionary");
                                if (!this.ParseDictionary(profile, dictionaryNode))
                                    return false;
                            }


                        } while (reader.Read());
                    }
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 解析DictionaryNode
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="dictionaryNode"></param>
        /// <returns></returns>
        private bool ParseDictionary(ProfileInfo profile, XPathNavigator dictionaryNode)
        {
            // DataTypes are parsed before Objects because ParserObjSubItem looks up each object's
            // data type in profile.DataTypes while the objects are read.
            if (dictionaryNode != null)
            {
                XPathNavigator dataTypesNode = dictionaryNode.SelectSingleNode("DataTypes");
                if (dataTypesNode != null)
                {
                    if (!this.ParseDataTypes(profile.DataTypes, dataTypesNode))
                        return false;
                }

                XPathNavigator objectsNode = dictionaryNode.SelectSingleNode("Objects");
                if (!this.ParseObjects(profile, objectsNode))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// 解析ObjectInfoTypeInfo
        /// </summary>
        /// <param name="dataType"></param>
        /// <param name="objectInfoTypeInfo"></param>
        /// <param name="objectInfoTypeNode"></param>
        /// <returns></returns>
        private bool ParseObjectInfoTypeInfo(string dataType, ObjectInfoTypeInfo objectInfoTypeInfo,
            XPathNavigator objectInfoTypeNode)
        {
            // Fills the Info values of one object or sub-item. Data elements go through
            // ParseDefaultData, which handles them by data type and length, and Value elements go
            // through Utility.ParseHexDecValue with the data type. Only present elements are set,
            // and the method always returns true.
            XPathNavigator defaultStringNode = objectInfoTypeNode.SelectSingleNode("DefaultString");
            if (defaultStringNode != null)
                objectInfoTypeInfo.DefaultString = defaultStringNode.Value;
            XPathNavigator minDataNode = objectInfoTypeNode.SelectSingleNode("MinData");
            if (minDataNode != null)
                objectInfoTypeInfo.MinData = this.ParseDefaultData(dataType, minDataNode.Value);
            XPathNavigator maxDataNode = objectInfoTypeNode.SelectSingleNode("MaxData");
            if (maxDataNode != null)
                objectInfoTypeInfo.MaxData = this.ParseDefaultData(dataType, maxDataNode.Value);
            XPathNavigator defaultDataNode = objectInfoTypeNode.SelectSingleNode("DefaultData");
            if (defaultDataNode != null)
                objectInfoTypeInfo.DefaultData = this.ParseDefaultData(dataType, defaultDataNode.Value);
            XPathNavigator minValueNode = objectInfoTypeNode.SelectSingleNode("MinValue");
            if (minValueNode != null)
                objectInfoTypeInfo.MinValue = Utility.ParseHexDecValue(minValueNode.Value, dataType);
            XPathNavigator maxValueNode = objectInfoTypeNode.SelectSingleNode("MaxValue");
            if (maxValueNode != null)
                objectInfoTypeInfo.MaxValue = Utility.ParseHexDecValue(maxValueNode.Value, dataType);
            XPathNavigator defaultValueNode = objectInfoTypeNode.SelectSingleNode("DefaultValue");
            if (defaultValueNode != null)
                objectInfoTypeInfo.DefaultValue = Utility.ParseHexDecValue(defaultValueNode.Value, dataType);
            return true;
        }

        /// <summary>
        /// 解析InitCmdNode
        /// </summary>
        /// <param name="Initlist"></param>
        /// <param name="deviceNode"></param>
        /// <returns></returns>
        private bool ParseInitCmd(List<InitCmdInfo> Initlist, XPathNavigator deviceNode)
        {
            //以InitCmd進行迭代
            XPathNodeIterator initCmd = deviceNode.Select("InitCmd");
            //每次迭代取出的初始化指令都取出其子節點
            while (initCmd.MoveNext())
            {
                // Init commands whose OverwrittenByModule attribute parses to 1 are skipped. For
                // the rest, Transition, Index, SubIndex and Data are required, and Comment and
                // CompleteAccess are optional.
                InitCmdInfo _initCmd = new InitCmdInfo();
                if (initCmd.Current != null)
                {
                    XPathNavigator curInitCmd = initCmd.Current;
                    var OverwrittenByModule = curInitCmd.GetAttribute("OverwrittenByModule", "");
                    if (!string.IsNullOrEmpty(OverwrittenByModule))
                        _initCmd.OverwrittenByModule = Utility.ParseBoolean(OverwrittenByModule);
                    if (_initCmd.OverwrittenByModule == 1)
                        continue;

                    // Only the first Transition child is read, so a command that lists several
                    // transitions keeps just the first.
                    XPathNavigator node = curInitCmd.SelectSingleNode("Transition");
                    if (node == null)
                        return false;
                    //字串轉Enum
                    _initCmd.InitCmdTrans = this.ParseInitCmdTransition(node.Value);

                    node = curInitCmd.SelectSingleNode("Index");
                    if (node == null)
                        return false;
                    _initCmd.Index = (uint) Utility.ParseHexDecValue(node.Value);

                    node = curInitCmd.SelectSingleNode("SubIndex");
                    if (node == null)
                        return false;
                    _initCmd.SubIndex = (uint) Utility.ParseHexDecValue(node.Value);

                    node = curInitCmd.SelectSingleNode("Data");
                    if (node == null)
                        return false;
                    // Data keeps the raw element text with no conversion.
                    _initCmd.Data = node.Value;

                    node = curInitCmd.SelectSingleNode("Comment");
                    if (node != null)
                        _initCmd.Comment = node.Value;

                    var complete = curInitCmd.GetAttribute("CompleteAccess", "");
                    if (!string.IsNullOrWhiteSpace(complete))
                        _initCmd.CompleteAccess = Utility.ParseBoolean(complete);

                    Initlist.Add(_initCmd);
                }
            }
            return true;
        }

        /// <summary>
        /// Collects every OpMode under Dc in file order; Name and AssignActivate are required and
        /// Desc is optional. The order matters later, since WriteDcIni takes the first op mode's
        /// description as the selected one.
        /// </summary>
        private bool ParseDcInfo(DCInfo dc, XPathNavigator dcNode)
        {
            XPathNodeIterator opModeNodes = dcNode.Select("OpMode");
            while (opModeNodes.MoveNext())
            {
                OpModeInfo opModeInfo = new OpModeInfo();
                if (opModeNodes.Current != null)
                {
                    XPathNavigator curOpMode = opModeNodes.Current;
                    var node = curOpMode.SelectSingleNode("Name");
                    if (node == null)
                        return false;
                    opModeInfo.Name = node.Value;
                    node = curOpMode.SelectSingleNode("AssignActivate");
                    if (node == null)
                        return false;
                    opModeInfo.AssignActivate = (uint) Utility.ParseHexDecValue(node.Value);
                    node = curOpMode.SelectSingleNode("Desc");
                    if (node != null)
                        opModeInfo.Description = node.Value;
                    //有<CycleTimeSync0>存在,Latch0Enabled=true;
                    node = curOpMode.SelectSingleNode("CycleTimeSync0");
                    if (node != null)
                        opModeInfo.Latch0Enabled = true;

                    //有<CycleTimeSync1>存在,Latch1Enabled=true;
                    node = curOpMode.SelectSingleNode("CycleTimeSync1");
                    if (node != null)
                        opModeInfo.Latch1Enabled = true;
                    dc.OpModes.Add(opModeInfo);
                }
            }

            return true;
        }

        /// <summary>
        /// 解析dataTypesNode
        /// </summary>
        /// <param name="dataTypes"></param>
        /// <param name="dataTypesNode"></param>
        /// <returns></returns>
        private bool ParseDataTypes(List<DicDataTypeInfo> dataTypes, XPathNavigator dataTypesNode)
        {
            // Name and BitSize are required. BitSize, LBound and Elements go through int.Parse, so
            // non-integer text throws and ends the parse.
            XPathNodeIterator dataTypeNodes = dataTypesNode.Select("DataType");
            while (dataTypeNodes.MoveNext())
            {
                DicDataTypeInfo datatype = new DicDataTypeInfo();
                datatype.enumInfo = new Dictionary<string, string>();
                if (dataTypeNodes.Current != null)
                {
                    XPathNavigator curDataType = dataTypeNodes.Current;
                    var node = curDataType.SelectSingleNode("Name");
                    if (node == null)
                        return false;
                    datatype.Name = node.Value;
                    node = curDataType.SelectSingleNode("BitSize");
                    if (node == null)
                        return false;
                    datatype.BitSize = int.Parse(node.Value);
                    // The data type is added whatever the enum and sub-item parsers return, so an
                    // EnumInfo or SubItem lacking a required child ends that list early while the
                    // type keeps what was gathered.
                    this.PasrserEnumInfo(datatype.enumInfo, curDataType);
                    node = curDataType.SelectSingleNode("BaseType");
                    if (node != null)
                        datatype.BaseType = node.Value;
                    node = curDataType.SelectSingleNode("ArrayInfo/LBound");
                    if (node != null)
                        datatype.LBound = int.Parse(node.Value);
                    node = curDataType.SelectSingleNode("ArrayInfo/Elements");
                    if (node != null)
                        datatype.Elements = int.Parse(node.Value);

                    this.ParseSubItem(datatype.SubItems, curDataType);
                    dataTypes.Add(datatype);
                }
            }
            return true;
        }

        /// <summary>
        /// Maps each EnumInfo's number, as decimal text, to its Text. Example: Enum 01 with Text On
        /// is stored under key 1, and a non-integer Enum becomes key 0. A repeated number makes
        /// Dictionary.Add throw.
        /// </summary>
        private bool PasrserEnumInfo(Dictionary<string, string> enumInfo, XPathNavigator dataTypeNode)
        {
            XPathNodeIterator enumInfoSectionNodes = dataTypeNode.Select("EnumInfo");
            while (enumInfoSectionNodes.MoveNext())
            {
                if (enumInfoSectionNodes.Current != null)
                {
                    XPathNavigator curEnumInfoNode = enumInfoSectionNodes.Current;
                    string text = string.Empty;
                    string enumNode = string.Empty;
                    var node = curEnumInfoNode.SelectSingleNode("Text");
                    if (node == null)
                        return false;
                    text = node.Value;
                    node = curEnumInfoNode.SelectSingleNode("Enum");
                    if (node == null)
                        return false;
                    int result;
                    enumNode = int.TryParse(node.Value, out result) ? result.ToString() : "0";

                    enumInfo.Add(enumNode, text);
                }
            }

            return true;
        }

        /// <summary>
        /// SubIdx is optional, while Name, Type, BitSize and BitOffs are required; Flags/Access and
        /// Flags/PdoMapping are decoded only when present.
        /// </summary>
        private bool ParseSubItem(List<SubItemInfo> subItemlist, XPathNavigator dataTypeNode)
        {
            XPathNodeIterator SubItemNodes = dataTypeNode.Select("SubItem");
            while (SubItemNodes.MoveNext())
            {
                SubItemInfo subItemInfo = new SubItemInfo();
                if (SubItemNodes.Current != null)
                {
                    XPathNavigator curSubItemNode = SubItemNodes.Current;
                    var node = curSubItemNode.SelectSingleNode("SubIdx");
                    if (node != null)
                        subItemInfo.SubIdx = (uint) Utility.ParseHexDecValue(node.Value);

                    node = curSubItemNode.SelectSingleNode("Name");
                    if (node == null)
                        return false;
                    subItemInfo.Name = node.Value;

                    node = curSubItemNode.SelectSingleNode("Type");
                    if (node == null)
                        return false;
                    subItemInfo.Type = node.Value;

                    node = curSubItemNode.SelectSingleNode("BitSize");
                    if (node == null)
                        return false;
                    subItemInfo.BitSize = int.Parse(node.Value);

                    node = curSubItemNode.SelectSingleNode("BitOffs");
                    if (node == null)
                        return false;
                    subItemInfo.BitOffs = int.Parse(node.Value);

                    node = curSubItemNode.SelectSingleNode("Flags/Access");
                    if (node != null)
                        subItemInfo.FlagsAccess = this.ParseFlagsAccess(node.Value);
                    node = curSubItemNode.SelectSingleNode("Flags/PdoMapping");
                    if (node != null)
                        subItemInfo.FlagsPdoMapping = this.ParseFlagsPdoMapping(node.Value);

                    subItemlist.Add(subItemInfo);
                }
            }
            return true;
        }

        /// <summary>
        /// 解析ObjectsNode
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="objectsNode"></param>
        /// <returns></returns>
        private bool ParseObjects(ProfileInfo profile, XPathNavigator objectsNode)
        {
            // Objects whose OverwrittenByModule parses to 1 are skipped, so they never enter
            // profile.Objects or the Object_ numbering written from it.
            XPathNodeIterator objects = objectsNode.Select("Object");
            while (objects.MoveNext())
            {
                DicObjectInfo obj = new DicObjectInfo();
                if (objects.Current != null)
                {
                    XPathNavigator curObject = objects.Current;

                    var node = curObject.SelectSingleNode("Index");
                    if (node == null)
                        return false;
                    obj.Index = (uint) Utility.ParseHexDecValue(node.Value);
                    // OverwrittenByModule, DependOnSlot and DependOnSlotGroup are read as
                    // attributes of the Index child, not of the Object element.
                    var OverwrittenByModule = node.GetAttribute("OverwrittenByModule", "");
                    if (!string.IsNullOrEmpty(OverwrittenByModule))
                        obj.OverwrittenByModule = Utility.ParseBoolean(OverwrittenByModule);
                    if (obj.OverwrittenByModule == 1)
                        continue;
                    // An absent attribute is passed to ParseBoolean as an empty string, and the
                    // flag is true only when that call returns 1.
                    obj.DependOnSlot = Utility.ParseBoolean(node.GetAttribute("DependOnSlot", "")) == 1;
                    obj.DependOnSlotGroup = Utility.ParseBoolean(node.GetAttribute("DependOnSlotGroup", "")) == 1;

                    node = curObject.SelectSingleNode("Name");
                    if (node == null)
                        return false;
                    obj.Name = node.Value;

                    node = curObject.SelectSingleNode("Type");
                    if (node == null)
                        return false;
                    obj.Type = node.Value;

                    node = curObject.SelectSingleNode("BitSize");
                    if (node == null)
                        return false;
                    // BitSize must be an integer for int.Parse.
                    obj.BitSize = int.Parse(node.Value);

                    node = curObject.SelectSingleNode("Info");
                    if (node != null)
                    {
                        obj.ObjectInfoTypeInfo = new ObjectInfoTypeInfo();
                        // Info default values are parsed using the object's Type, and its SubItem
                        // entries then need profile.DataTypes to be filled already.
                        if (!this.ParseObjectInfoTypeInfo(obj.Type, obj.ObjectInfoTypeInfo, node))
                            return false;
                        if (!this.ParserObjSubItem(profile, obj.Type, obj.SubItemInfoList, node))
                            return false;
                    }

                    node = curObject.SelectSingleNode("Flags/Access");
                    if (node != null)
                        obj.FlagsAccess = this.ParseFlagsAccess(node.Value);
                    node = curObject.SelectSingleNode("Flags/PdoMapping");
                    if (node != null)
                        obj.FlagsPdoMapping = this.ParseFlagsPdoMapping(node.Value);

                    profile.Objects.Add(obj);
                }
            }
            return true;
        }

        //CCIniApp專用
        private List<string[]> ParserObjSubItem(XPathNavigator objNode)
        {
            // Returns one two-element array per SubItem, holding its Name and the text of its
            // Info/DefaultValue. A missing DefaultValue leaves the nullable without a value, and
            // its ToString gives an empty string.
            List<string[]> listValue = new List<string[]>();
            // 以 ObjectInfoTypeInfo 的 SubItemInfoList 進行迭代
            XPathNodeIterator subItemList = objNode.Select("SubItem");
            while (subItemList.MoveNext())
            {
                if (subItemList.Current != null)
                {
                    string[] itemValueArray = new string[2];
                    // 取出 ObjectInfoTypeInfo 的 SubItemInfoList 子節點 : Name
                    string itemName = string.Empty;
                    // 取出 ObjectInfoTypeInfo 的 SubItemInfoList 子節點 : Value
                    ulong? itemValue = null;

                    var subItemInfoMemberNode = subItemList.Current;
                    var node = subItemInfoMemberNode.SelectSingleNode("Name");
                    itemName = node.Value;
                    // <!--New for version 1.6-->
                    node = subItemInfoMemberNode.SelectSingleNode("Info/DefaultValue");
                    if (node != null)
                        itemValue = Utility.ParseHexDecValue(node.Value);
                    itemValueArray[0] = itemName;
                    itemValueArray[1] = itemValue.ToString();
                    listValue.Add(itemValueArray);
                }
            }
            return listValue;
        }

        //EniBuilder專用
        private bool ParserObjSubItem(ProfileInfo profile, string dataType, List<ObjectInfoTypeSubItemInfo> subItemList,
            XPathNavigator objNode)
        {
            //以 ObjectInfoTypeInfo 的 SubItemInfoList 進行迭代
            XPathNodeIterator subItemNodeList = objNode.Select("SubItem");
            // For each SubItem under an object's Info, stores its Name and, when the sub-item has
            // its own Info, its parsed defaults. The object's data type must be present in
            // profile.DataTypes, otherwise the method returns false.
            while (subItemNodeList.MoveNext())
            {
                ObjectInfoTypeSubItemInfo objSubItemInfo;
                if (subItemNodeList.Current != null)
                {
                    objSubItemInfo = new ObjectInfoTypeSubItemInfo();
                    var curSubItem = subItemNodeList.Current;
                    var node = curSubItem.SelectSingleNode("Name");
                    objSubItemInfo.Name = node.Value;
                    node = curSubItem.SelectSingleNode("Info");
                    if (node != null)
                    {
                        objSubItemInfo.ObjectInfoTypeInfo = new ObjectInfoTypeInfo();
                        // The data type lookup is by exact name and runs only for sub-items that
                        // carry Info; sub-items without Info are added without it.
                        var datatype = profile.DataTypes.Find(x => x.Name == dataType);
                        if (datatype == null)
                            return false;
                        // The sub-item is matched by name, ignoring case. Example: a SubItem named
                        // SubIndex 001 in data type DT1A00 with Type UDINT parses its defaults as
                        // UDINT. With no same-named sub-item, the type passed is an empty string,
                        // which ParseDefaultData treats as non-string.
                        var subItem = datatype.SubItems.Find(x => x.Name.ToUpper() == objSubItemInfo.Name.ToUpper());
                        if (subItem == null)
                        {
                            if (!this.ParseObjectInfoTypeInfo("", objSubItemInfo.ObjectInfoTypeInfo, node))
                                return false;
                        }
                        else
                        {
                            if (!this.ParseObjectInfoTypeInfo(subItem.Type, objSubItemInfo.ObjectInfoTypeInfo, node))
                                return false;
                        }
                    }

                    subItemList.Add(objSubItemInfo);
                }
            }
            return true;
        }

        /// <summary>
        /// 解析SmNode
        /// </summary>
        /// <param name="smList"></param>
        /// <param name="deviceNode"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        private bool ParseSm(List<string> smList, XPathNavigator deviceNode, string nodeName)
        {
            // Collects the text of every matching child in file order; a text's position in the
            // list is the number that PDO Sm attributes refer to. Always returns true.
            XPathNodeIterator syncManagerNodes = deviceNode.Select(nodeName);
            while (syncManagerNodes.MoveNext())
            {
                if (syncManagerNodes.Current != null)
                {
                    XPathNavigator curSyncManager = syncManagerNodes.Current;
                    smList.Add(curSyncManager.Value);
                }
            }

            return true;
        }

        /// <summary>
        /// 解析PdosNode
        /// </summary>
        /// <param name="pdos"></param>
        /// <param name="deviceNode"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        private bool ParsePdos(List<PdoInfo> pdos, XPathNavigator deviceNode, string nodeName)
        {
            // Reads every child named nodeName. Only RxPdo yields RxPdo-typed entries; any other
            // name, including SafetyParaMapping, yields TxPdo-typed ones. Fixed, Mandatory and Sm
            // attributes are optional, and Index and Name are required.
            XPathNodeIterator pdoNodes = deviceNode.Select(nodeName);
            while (pdoNodes.MoveNext())
            {
                PdoInfo pdo;
                if (pdoNodes.Current != null)
                {
                    XPathNavigator curPdoNode = pdoNodes.Current;
                    if (nodeName == "RxPdo")
                        pdo = new PdoInfo(PdoType.RxPdo);
                    else
                       pdo = new PdoInfo(PdoType.TxPdo);

                    var fix = curPdoNode.GetAttribute("Fixed", "");
                    if (!string.IsNullOrEmpty(fix))
                        pdo.Fixed = Utility.ParseBoolean(fix);
                    var mandatory = curPdoNode.GetAttribute("Mandatory", "");
                    if (!string.IsNullOrEmpty(mandatory))
                        pdo.Mandatory = Utility.ParseBoolean(mandatory);
                    var syncMNumber = curPdoNode.GetAttribute("Sm", "");
                    if (!string.IsNullOrEmpty(syncMNumber))
                        pdo.Sm = (uint) Utility.ParseHexDecValue(syncMNumber);
                    var overide = curPdoNode.GetAttribute("OverwrittenByModule", "");
                    if (!string.IsNullOrEmpty(overide))
                        pdo.OverwrittenByModule = Utility.ParseBoolean(overide);
                    // A PDO marked OverwrittenByModule is skipped, because a module supplies it
                    // instead.
                    if (pdo.OverwrittenByModule == 1)
                        continue;

                    XPathNavigator node = curPdoNode.SelectSingleNode("Index");
                    if (node == null)
                        return false;
                    pdo.Index = (uint) Utility.ParseHexDecValue(node.Value);
                    // DependOnSlot and DependOnSlotGroup are attributes of the Index child. Absent
                    // ones are passed as empty strings and count only when ParseBoolean returns 1.
                    pdo.DependOnSlot = Utility.ParseBoolean(node.GetAttribute("DependOnSlot", "")) == 1;
                    pdo.DependOnSlotGroup = Utility.ParseBoolean(node.GetAttribute("DependOnSlotGroup", "")) == 1;

                    node = curPdoNode.SelectSingleNode("Name");
                    if (node == null)
                        return false;
                    pdo.Name = node.Value;

                    // Excludes are read before the entries, and every Exclude element is kept.
                    ParsePdoExclude(pdo, curPdoNode);

                    if (!this.ParsePdoEntry(pdo, curPdoNode))
                        return false;
                    pdos.Add(pdo);
                }
            }
            return true;
        }

        /// <summary>
        /// Each Exclude element's text is converted to a PDO index and kept in file order.
        /// </summary>
        private void ParsePdoExclude(PdoInfo pdo, XPathNavigator pdoNode)
        {
            XPathNodeIterator excludes = pdoNode.Select("Exclude");
            while (excludes.MoveNext())
            {
                if (excludes.Current != null)
                {
                    var exclude = (uint) Utility.ParseHexDecValue(excludes.Current.Value);
                    pdo.Excludes.Add(exclude);
                }
            }
        }

        /// <summary>
        /// 解析PdoNode
        /// </summary>
        /// <param name="pdo"></param>
        /// <param name="pdoNode"></param>
        /// <returns></returns>
        private bool ParsePdoEntry(PdoInfo pdo, XPathNavigator pdoNode)
        {
            // Index and BitLen are required, while SubIndex, Name, Comment and DataType stay unset
            // when absent; WritePdoIni substitutes an empty string for a missing name.
            XPathNodeIterator entrys = pdoNode.Select("Entry");
            while (entrys.MoveNext())
            {
                if (entrys.Current != null)
                {
                    PdoEntryInfo pdoEntry = new PdoEntryInfo();
                    XPathNavigator curPdoEntryNode = entrys.Current;

                    XPathNavigator node = curPdoEntryNode.SelectSingleNode("Index");
                    if (node == null)
                        return false;
                    pdoEntry.Index = (uint) Utility.ParseHexDecValue(node.Value);

                    node = curPdoEntryNode.SelectSingleNode("BitLen");
                    if (node == null)
                        return false;
                    pdoEntry.BitLen = (uint) Utility.ParseHexDecValue(node.Value);

                    node = curPdoEntryNode.SelectSingleNode("SubIndex");
                    if (node != null)
                        pdoEntry.Subindex = (uint) Utility.ParseHexDecValue(node.Value);

                    node = curPdoEntryNode.SelectSingleNode("Name");
                    if (node != null)
                        pdoEntry.Name = node.Value;

                    //增加Comment屬性解析
                    node = curPdoEntryNode.SelectSingleNode("Comment");
                    if (node != null)
                        pdoEntry.Comment = node.Value;

                    //增加Datatype屬性解析
                    node = curPdoEntryNode.SelectSingleNode("DataType");
                    if (node != null)
                        pdoEntry.Datatype = node.Value;

                    pdo.PdoEntries.Add(pdoEntry);
                }
            }
            return true;
        }

        #region 其他解析轉換Function

        /// <summary>
        /// Converts a Data-style value. Types containing STRING go through
        /// DataHandling.AsciiStringToString. Other values of 2, 4 or 8 characters are prefixed with
        /// 0x and given to DataHandling.UIntTryParse, and 4- and 8-character results then pass
        /// through DataHandling.ReverseBytes. Example: 1027 becomes 0x1027, whose parsed value is
        /// cast to ushort for ReverseBytes. Odd lengths and lengths above 8 yield 0.
        /// </summary>
        private string ParseDefaultData(string dataType, string value)
        {
            string result = string.Empty;
            if (dataType.Contains("STRING"))
            {
                result = DataHandling.AsciiStringToString(value);
            }
            else
            {
                uint defalutValue = 0;
                int length = value.Length;
                // The length test counts characters, so lengths 0 and 6 pass it but match no case
                // and also give 0.
                if (length <= 8 && length%2 == 0)
                {
                    value = "0x" + value;
                    uint tempValue;
                    DataHandling.UIntTryParse(value, out tempValue);

                    switch (length)
                    {
                        case 2:
                            defalutValue = tempValue;
                            break;
                        case 4:
                            defalutValue = DataHandling.ReverseBytes((ushort) tempValue);
                            break;
                        case 8:
                            defalutValue = DataHandling.ReverseBytes(tempValue);
                            break;
                    }
                }
                result = defalutValue.ToString();
            }
            return result;
        }

        /// <summary>
        /// Matching is case-sensitive: IP, PS, SO and SP map to their members, and every other
        /// text, OS included, maps to Trans.OS.
        /// </summary>
        private Trans ParseInitCmdTransition(string trans)
        {
            if (trans == "IP")
                return Trans.IP;
            if (trans == "PS")
                return Trans.PS;
            if (trans == "SO")
                return Trans.SO;
            if (trans == "SP")
                return Trans.SP;
            return Trans.OS;
        }

        /// <summary>
        /// Matching is case-sensitive: ro, rw and wo map to their members, and any other text falls
        /// back to Access.Ro.
        /// </summary>
        private Access ParseFlagsAccess(string str)
        {
            if (str == "ro")
                return Access.Ro;
            if (str == "rw")
                return Access.Rw;
            if (str == "wo")
                return Access.Wo;
            return Access.Ro;
        }

        /// <summary>
        /// Matching ignores case: t maps to TxPdo, r to RxPdo, tr or rt to TxOrRxPdo, and anything
        /// else to None.
        /// </summary>
        private PdoMapping ParseFlagsPdoMapping(string str)
        {
            if (str.ToLower() == "t")
                return PdoMapping.TxPdo;
            if (str.ToLower() == "r")
                return PdoMapping.RxPdo;
            if (str.ToLower() == "tr" || str.ToLower() == "rt")
                return PdoMapping.TxOrRxPdo;
            return PdoMapping.None;
        }

        #endregion

        #region ESICache.xml

        /// <summary>
        /// 解析DeviceSlots
        /// </summary>
        /// <param name="slots"></param>
        /// <param name="slotsNode"></param>
        /// <returns></returns>
        private bool ParseSlots(Slots slots, XPathNavigator slotsNode)
        {
            // Slot-level increment attributes are optional. Each Slot must parse, and one failing
            // Slot fails the whole device.
            string tempAttribute = slotsNode.GetAttribute("MaxSlotCount", "");
            if (!string.IsNullOrEmpty(tempAttribute))
                slots.MaxSlotCount = (uint) Utility.ParseHexDecValue(tempAttribute);

            tempAttribute = slotsNode.GetAttribute("MaxSlotGroupCount", "");
            if (!string.IsNullOrEmpty(tempAttribute))
                slots.MaxSlotGroupCount = (uint) Utility.ParseHexDecValue(tempAttribute);

            tempAttribute = slotsNode.GetAttribute("SlotPdoIncrement", "");
            if (!string.IsNullOrEmpty(tempAttribute))
                slots.SlotPdoIncrement = (uint) Utility.ParseHexDecValue(tempAttribute);

            tempAttribute = slotsNode.GetAttribute("SlotGroupPdoIncrement", "");
            if (!string.IsNullOrEmpty(tempAttribute))
                slots.SlotGroupPdoIncrement = (uint) Utility.ParseHexDecValue(tempAttribute);

            tempAttribute = slotsNode.GetAttribute("SlotIndexIncrement", "");
            if (!string.IsNullOrEmpty(tempAttribute))
                slots.SlotIndexIncrement = (uint) Utility.ParseHexDecValue(tempAttribute);

            tempAttribute = slotsNode.GetAttribute("SlotGroupIndexIncrement", "");
            if (!string.IsNullOrEmpty(tempAttribute))
                slots.SlotGroupIndexIncrement = (uint) Utility.ParseHexDecValue(tempAttribute);

            XPathNodeIterator slotNodes = slotsNode.Select("Slot");
            while (slotNodes.MoveNext())
            {
                if (slotNodes.Current != null)
                {
                    XPathNavigator curSlotNode = slotNodes.Current;
                    Slot tempSlot = new Slot();

                    if (!this.ParseSlot(tempSlot, curSlotNode))
                        return false;

                    slots.SlotList.Add(tempSlot);
                }
            }

            return true;
        }

        /// <summary>
        /// 解析SlotNode
        /// </summary>
        /// <param name="slot"></param>
        /// <param name="slotNode"></param>
        /// <returns></returns>
        private bool ParseSlot(Slot slot, XPathNavigator slotNode)
        {
            // MinInstances and MaxInstances are required attributes, while SlotGroup and the
            // increments are optional. ModuleClass and ModuleIdent children are gathered into
            // separate lists, and any failing entry fails the slot.
            slot.NameList = this.ParseNameType(slotNode, "Name");

            string tempAttribute = slotNode.GetAttribute("SlotGroup", "");
            if (!string.IsNullOrEmpty(tempAttribute))
                slot.SlotGroup = (uint) Utility.ParseHexDecValue(tempAttribute);

            tempAttribute = slotNode.GetAttribute("MinInstances", "");
            if (string.IsNullOrEmpty(tempAttribute))
                return false;

            slot.MinInstances = (uint) Utility.ParseHexDecValue(tempAttribute);

            tempAttribute = slotNode.GetAttribute("MaxInstances", "");
            if (string.IsNullOrEmpty(tempAttribute))
                return false;

            slot.MaxInstances = (uint) Utility.ParseHexDecValue(tempAttribute);

            tempAttribute = slotNode.GetAttribute("SlotPdoIncrement", "");
            if (!string.IsNullOrEmpty(tempAttribute))
                slot.SlotPdoIncrement = (uint) Utility.ParseHexDecValue(tempAttribute);

            tempAttribute = slotNode.GetAttribute("SlotGroupPdoIncrement", "");
            if (!string.IsNullOrEmpty(tempAttribute))
                slot.SlotGroupPdoIncrement = (uint) Utility.ParseHexDecValue(tempAttribute);

            tempAttribute = slotNode.GetAttribute("SlotIndexIncrement", "");
            if (!string.IsNullOrEmpty(tempAttribute))
                slot.SlotIndexIncrement = (uint) Utility.ParseHexDecValue(tempAttribute);

            tempAttribute = slotNode.GetAttribute("SlotGroupIndexIncrement", "");
            if (!string.IsNullOrEmpty(tempAttribute))
                slot.SlotGroupIndexIncrement = (uint) Utility.ParseHexDecValue(tempAttribute);

            XPathNavigator node = slotNode.SelectSingleNode("ImageData16x14");
            if (node != null)
                slot.SlotImageData16x14 = node.Value;


            XPathNodeIterator moduleClassNodes = slotNode.Select("ModuleClass");
            while (moduleClassNodes.MoveNext())
            {
                if (moduleClassNodes.Current != null)
                {
                    XPathNavigator curModuleClassNode = moduleClassNodes.Current;
                    ModuleClass tempModuleClass = new ModuleClass();

                    if (!this.ParseModuleClass(tempModuleClass, curModuleClassNode))
                        return false;

                    slot.ModuleClassList.Add(tempModuleClass);
                }
            }

            moduleClassNodes = slotNode.Select("ModuleIdent");
            while (moduleClassNodes.MoveNext())
            {
                if (moduleClassNodes.Current != null)
                {
                    XPathNavigator curModuleClassNode = moduleClassNodes.Current;
                    ModuleIdent tempModuleIdent = new ModuleIdent();

                    if (!this.ParseModuleIndent(tempModuleIdent, curModuleClassNode))
                        return false;

                    slot.ModuleIdentList.Add(tempModuleIdent);
                }
            }


            return true;
        }

        /// <summary>
        /// 解析slotModuleClass
        /// </summary>
        /// <param name="moduleClass"></param>
        /// <param name="moduleNode"></param>
        /// <returns></returns>
        private bool ParseModuleClass(ModuleClass moduleClass, XPathNavigator moduleNode)
        {
            // Class is required; VendorId and the image are optional.
            moduleClass.NameList = this.ParseNameType(moduleNode, "Name");

            XPathNavigator node = moduleNode.SelectSingleNode("Class");
            if (node == null)
                return false;
            moduleClass.Class = node.Value;

            node = moduleNode.SelectSingleNode("VendorId");
            if (node != null)
                moduleClass.VendorId = (uint) Utility.ParseHexDecValue(node.Value);

            node = moduleNode.SelectSingleNode("ImageData16x14");
            if (node != null)
                moduleClass.ImageData16x14 = node.Value;

            return true;
        }

        /// <summary>
        /// 解析slotModuleIndent
        /// </summary>
        /// <param name="moduleIdent"></param>
        /// <param name="moduleIndentNode"></param>
        /// <returns></returns>
        private bool ParseModuleIndent(ModuleIdent moduleIdent, XPathNavigator moduleIndentNode)
        {
            // Default counts as true for any nonzero value. The element text, which holds the
            // ident itself, is required.
            string tempAttribute = moduleIndentNode.GetAttribute("Default", "");
            if (!string.IsNullOrEmpty(tempAttribute))
                moduleIdent.Default = (uint) Utility.ParseHexDecValue(tempAttribute) != 0 ? true : false;

            if (string.IsNullOrWhiteSpace(moduleIndentNode.Value))
                return false;

            moduleIdent.Ident = (uint) Utility.ParseHexDecValue(moduleIndentNode.Value);

            return true;
        }

        #endregion

        #endregion

        #region 測試用Function

        /// <summary>
        /// 測試解析InfoType函數
        /// </summary>
        /// <param name="infoType"></param>
        /// <param name="infoTypeNode"></param>
        /// <returns></returns>
        public bool TestParseInfoType(InfoTypeInfo infoType, XPathNavigator infoTypeNode)
        {
            // Calls the private ParseInfoType unchanged, so callers can drive the port parser with
            // a navigator of their own.
            return this.ParseInfoType(infoType, infoTypeNode);
        }

        /// <summary>
        /// 解析Group
        /// </summary>
        /// <param name="groupNode"></param>
        /// <returns></returns>
        public bool TestParseGroup(XPathNavigator groupNode)
        {
            // Passes straight to ParseGroup, so a successful call also appends the group to
            // Groups.
            return this.ParseGroup(groupNode);
        }

        #endregion

        /// <summary>
        /// 查詢對應GroupType的圖片
        /// </summary>
        /// <param name="groupType"></param>
        /// <returns></returns>
        private string GetImageDataFromGroupType(string groupType)
        {
            // Falls back to the first group when no Type matches; with no groups at all, First
            // throws InvalidOperationException.
            GroupInfo groupInfo = Groups.Find(x => x.Type == groupType);
            if (groupInfo == null)
                groupInfo = Groups.First();

            // Image16x14 is preferred, then ImageData16x14, then ImageFile16x14; an empty result
            // means none of them was set.
            if (!string.IsNullOrEmpty(groupInfo.Image16x14))
                return groupInfo.Image16x14;
            if (!string.IsNullOrEmpty(groupInfo.ImageData16x14))
                return groupInfo.ImageData16x14;
            if (!string.IsNullOrEmpty(groupInfo.ImageFile16x14))
                return groupInfo.ImageFile16x14;
            return string.Empty;
        }

        /// <summary>
        /// Returns the display name of the group whose Type equals groupType. That is the name with
        /// LcId 1033 if there is one, else the first name, else an empty string; an unknown
        /// GroupType also gives an empty string.
        /// </summary>
        private string GetGroupNameFromGroupType(string groupType)
        {
            GroupInfo groupInfo = Groups.Find(x => x.Type == groupType);
            if (groupInfo == null)
                return string.Empty;


            if (!groupInfo.NameList.Any())
                return string.Empty;

            NameTypeInfo myName = groupInfo.NameList.Find(y => y.LcId == 1033);
            if (myName != null)
                return myName.Name;

            return groupInfo.NameList.First().Name;
        }
    }
}
