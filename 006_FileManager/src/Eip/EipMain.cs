/*
 * Manages a catalog of EDS files for a file-manager wizard, with three flows that share the
 * EipList of EipInfo records. To install, paths gather in ImportFiles. Predecessor then reads each
 * file's Device section into an EipInfo, keeping entries with errors marked rather than dropped.
 * CreatReviewTreeList shows them, and InstallAsync copies error-free files under a 20-hex-digit
 * name, records vendor, class, revisions, rack slots and parameters in the ProdCatalog.edsit XML
 * index, and writes their images. To uninstall or change images, LoadFileListFromXml rebuilds
 * EipList from that index and keeps each entry's XML element, so Uninstall can detach it and save
 * the loaded tree back. The three column enums give cell indexes in the trees built here, so they
 * must follow the order in which columns are appended.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Delta.ESIPaser;
using Delta.General.IO;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;


namespace FileManager.Eip
{
    public class EipMain : Base, IInstall, IUninstall, IImgChange
    {
        /// <summary>
        /// Shared working set for all three flows: Predecessor appends parsed import entries,
        /// LoadFileListFromXml clears and refills it from the catalog, and OnWizardPageBrosweShow
        /// empties it. Every tree builder and both SetImage methods look rows up here by
        /// EdsFileName.
        /// </summary>
        private List<EipInfo> EipList = new List<EipInfo>();
        /// <summary>
        /// Paths chosen by the user, appended by both SetFilePaths and BrowseBtnClick. Nothing
        /// removes duplicates, so a file added twice is parsed twice and the second copy is flagged
        /// SameEDS in Predecessor.
        /// </summary>
        private List<string> ImportFiles = new List<string>();
        /// <summary>
        /// Catalog root loaded by LoadFileListFromXml. Uninstall detaches elements that belong to
        /// this same tree and then saves it, so LoadFileList must run before Uninstall.
        /// </summary>
        private XElement ProdListFile;
	/// <summary>
	/// Written into the Version attribute of the ProdCatalog root when InstallAsync starts a new
	/// catalog.
	/// </summary>
	private string ProdCatalogVer_EIPEDS = "1.0";
        /// <summary>
        /// Cell indexes of the install review tree, following the append order in
        /// CreatReviewTreeList; BTN is the change-image button column, which gets no value in the
        /// appended rows.
        /// </summary>
        private enum TreeColumInstall
        {
            FILENAME,
            EDSNAME,
            VENDOR,
            PRODTYPE,
            PRODNAME,
            MAJ,
            MIN,
            ERR,
            IMAGE,
            BTN
        }

        /// <summary>
        /// Cell indexes of the tree built by CreatUninstallTreeList; CHECKBOX holds the bool that
        /// Uninstall reads for each row.
        /// </summary>
        private enum TreeColumUninstall
        {
            CHECKBOX,
            EDSNAME,
            VENDOR,
            PRODTYPE,
            PRODNAME,
            MAJ,
            MIN,
            IMAGE
        }

        /// <summary>
        /// Cell indexes of the tree built by CreatImgChangeTreeList, with the button column last.
        /// </summary>
        private enum TreeColumChangeImage
        {
            EDSNAME,
            VENDOR,
            PRODTYPE,
            PRODNAME,
            MAJ,
            MIN,
            IMAGE,
            BTN
        }

        #region  IInstall
        #region  Labels
        /// <summary>
        /// Label texts are localized strings from the FileManager table with punctuation appended.
        /// </summary>
        string IInstall.GetLabelPreImportText()
        {
            return Resource.Resx.MultiLanguage.GetString("FileManager", "EDSPreImport") + ".";
        }

        string IInstall.GetLabelImportText()
        {
            return Resource.Resx.MultiLanguage.GetString("FileManager", "EDSImport") + "...";
        }

        string IInstall.GetLabelPreimportNoticeText()
        {
            return Resource.Resx.MultiLanguage.GetString("FileManager", "EDSImage") + ".";
        }
        #endregion

        #region Install Options
        /// <summary>
        /// Returns the two localized install option texts in a fixed order.
        /// </summary>
        string[] IInstall.GetInstallOption()
        {
            string[] options = { Resource.Resx.MultiLanguage.GetString("FileManager", "EDS_Install_Option1"),
                               Resource.Resx.MultiLanguage.GetString("FileManager", "EDS_Install_Option2")};
            return options;
        }
        #endregion
        /// <summary>
        /// Returned without the leading dot; Predecessor itself compares file extensions against
        /// ".eds" with the dot.
        /// </summary>
        string IInstall.GetExtensionName()
        {
            return "eds";
        }

        /// <summary>
        /// Appends rather than replaces, so repeated calls accumulate paths until CleanFilePaths or
        /// OnWizardPageBrosweShow clears them.
        /// </summary>
        void IInstall.SetFilePaths(string[] paths)
        {
            ImportFiles.AddRange(paths);
        }

        int IInstall.GetFilePathsCount()
        {
            return ImportFiles.Count;
        }

        void IInstall.CleanFilePaths()
        {
            ImportFiles.Clear();
        }

        /// <summary>
        /// Creates only the Index_Table folder and its parents; the image folders that InstallAsync
        /// writes into are created by IImgChange.InitialFolder.
        /// </summary>
        void IInstall.InitialFolder()
        {
            string descrFolder = Utility.DescrFilePath["EIP"];
            if (!Directory.Exists(descrFolder + "\\EIP_EDS\\Index_Table"))
            {
                Directory.CreateDirectory(descrFolder + "\\EIP_EDS\\Index_Table");
            }
        }

        /// <summary>
        /// Resets both lists whenever the browse page shows, so paths and entries from an earlier
        /// pass don't reach Predecessor or InstallAsync.
        /// </summary>
        void IInstall.OnWizardPageBrosweShow()
        {
            ImportFiles.Clear();
            EipList.Clear();
        }

        /// <summary>
        /// Runs the whole install on a worker task and awaits it. Entries come from EipList as
        /// filled by Predecessor; entries carrying an ErrorMessage are only counted on the progress
        /// bar. Any exception stops the remaining entries, shows the exception text and restores
        /// the catalog from the backup taken at the start.
        /// </summary>
        async Task IInstall.InstallAsync()
        {
            var task = TaskEx.Run(() =>
            {
                try
                {
                    // Backs up the current catalog before any change so the catch block can copy
                    // it back. Since the catalog is rewritten after each entry, a restore also
                    // drops entries already written in this run, while their copied EDS files and
                    // images stay in place.
                    if (File.Exists(Utility.DescrFilePath["EIP"] + "\\EIP_EDS\\Index_Table\\ProdCatalog.edsit"))
                    {
                        File.Copy(Utility.DescrFilePath["EIP"] + "\\EIP_EDS\\Index_Table\\ProdCatalog.edsit", Utility.DescrFilePath["EIP"] + "\\ProdCatalog_temp.edsit", true);
                    }
                    XmlDocument xmlDoc = new XmlDocument();
                    // A missing or empty catalog starts a fresh document holding just a
                    // ProdCatalog root. The empty file created here is only filled at the first
                    // per-entry save, so if no entry gets written it stays empty and the next run
                    // starts fresh again.
                    if (File.Exists(Utility.DescrFilePath["EIP"] + "\\EIP_EDS\\Index_Table\\ProdCatalog.edsit") && File.ReadAllText(Utility.DescrFilePath["EIP"] + "\\EIP_EDS\\Index_Table\\ProdCatalog.edsit") != "")
                    {
                        xmlDoc.Load(Utility.DescrFilePath["EIP"] + "\\EIP_EDS\\Index_Table\\ProdCatalog.edsit");
                    }
                    else
                    {
                        File.Create(Utility.DescrFilePath["EIP"] + "\\EIP_EDS\\Index_Table\\ProdCatalog.edsit").Close();
                        XmlElement rootNode = xmlDoc.CreateElement("ProdCatalog");
                        XmlAttribute rootVerAttr = xmlDoc.CreateAttribute("Version");
                        rootVerAttr.Value = ProdCatalogVer_EIPEDS;
                        rootNode.Attributes.Append(rootVerAttr);
                        xmlDoc.AppendChild(rootNode);
                    }
                    // This body runs on a worker thread, so progress bar changes go through
                    // OnInstallingBarThread. The bar steps once per entry, skipped ones included,
                    // so it always reaches its maximum.
                    OnInstallingBarThread(() => GetInstallingProgressBar().Properties.Maximum = EipList.Count);
                    foreach (EipInfo eipItem in EipList)
                    {
                        OnInstallingBarThread(() =>
                        {
                            GetInstallingProgressBar().PerformStep();
                            GetInstallingProgressBar().Update();
                        });
                        if (!string.IsNullOrEmpty(eipItem.ErrorMessage))
                        {
                            continue;
                        }
                        // The destination name is the 20-hex-digit EdsFileName built in
                        // Predecessor. An entry whose source already is that path is skipped
                        // entirely, leaving its catalog entry and images as they are.
                        string destFilePath = Utility.DescrFilePath["EIP"] + "\\EIP_EDS\\" + eipItem.EdsFileName + ".eds";
                        if (eipItem.SourceFilePath != destFilePath)
                        {
                            File.Copy(eipItem.SourceFilePath, destFilePath, true);
                            EdsParser parser = EdsParser.GetInstance();
                            string description;
                            // Reads these keys from the copied file. A non-empty Width marks a
                            // chassis EDS, whose Rack1, Rack2, ... keys are read below.
                            parser.ReadString(destFilePath, "Modular", "DefineSlotsInRack", "", out description);
                            string width;
                            parser.ReadString(destFilePath, "Modular", "Width", "", out width);
                            string icon;
                            parser.ReadString(destFilePath, "Device", "IconContents", "", out icon);
                            eipItem.DefineSlotsInRack = description;
                            eipItem.SlotWidth = width;
                            eipItem.IconContent = icon;
                            int rackNum = 1;
                            if (width != "")//add a chassis's eds information. This eds need to write with RackXXXXXXXX
                            {
                                if (eipItem.ChassisList == null)
                                {
                                    eipItem.ChassisList = new List<EipChassisInfo>();
                                }
                                // Reads Rack1, Rack2, ... until a key yields fewer than five
                                // values. The first five values, four hex digits each, form an EDS
                                // name in the EdsFileName format; values from index 8 on are
                                // joined as the slot list, and those at 5 to 7 are not read. For
                                // example 1,12,5,1,2,a,b,c,3,4 gives the name 0001000C000500010002
                                // and slots "3,4".
                                while (true)
                                {
                                    List<string> rackData = new List<string>();
                                    parser.ReadStringList(destFilePath, "Modular", "Rack" + rackNum, ref rackData);
                                    if (rackData.Count < 5)//reading is done. nothing to add
                                    {
                                        break;
                                    }
                                    string edsName = "";
                                    for (int i = 0; i < 5; i++)
                                    {
                                        int temp;
                                        Utility.IntTryParse(rackData[i], out temp);
                                        edsName += temp.ToString("X4");
                                    }
                                    string slotNo = "";
                                    for (int i = 8; i < rackData.Count; i++)
                                    {
                                        int temp;
                                        Utility.IntTryParse(rackData[i], out temp);
                                        slotNo += temp.ToString() + ",";
                                    }
                                    // Trim drops the trailing comma; a rack with only five to
                                    // eight values gets an empty slot list.
                                    slotNo = slotNo.Trim(',');
                                    EipChassisInfo chassisInfo = new EipChassisInfo()
                                    {
                                        SlotNo = slotNo,
                                        EdsFileName = edsName
                                    };
                                    eipItem.ChassisList.Add(chassisInfo);
                                    rackNum++;
                                }
                            }
                            // EdsParamList is created only when the Params section has at least
                            // one key, so it stays null for an EDS without parameters.
                            List<string> section = new List<string>();
                            parser.ReadAllKeys(destFilePath, "Params", ref section);
                            if (section.Count != 0)
                            {
                                eipItem.EdsParamList = new List<EdsParam>();
                            }
                            // Keeps a ParamN key only when N parses, the key starts with Param,
                            // the third value is non-empty and the second value parses to
                            // non-zero. For "Param12" the number is 12. Both tests are needed:
                            // "Enum12" passes the number test as 2 but fails the prefix test.
                            foreach (string key in section)
                            {
                                uint num;
                                if (!Utility.UIntTryParse(key.Substring(5), out num))
                                    continue;
                                if (key.Substring(0, 5) != "Param")
                                    continue;
                                List<string> paramValueList = new List<string>();
                                parser.ReadStringList(destFilePath, "Params", key, ref paramValueList);
                                uint dataType;
                                Utility.UIntTryParse(paramValueList[1], out dataType);
                                if (paramValueList[2] == "") continue;
                                if (dataType == 0) continue;
                                EdsParam eipParam = new EdsParam();
                                eipParam.No = num;
                                eipItem.EdsParamList.Add(eipParam);
                            }
                            // Second pass over the same keys marks a parameter as a combo box when
                            // an EnumN key names it, e.g. Enum12 flags parameter 12. "Param12" cut
                            // after four characters gives "m12", which fails the number test. If
                            // the section was empty, EdsParamList is null, but then this loop has
                            // no iterations.
                            foreach (string key in section)
                            {
                                uint num;
                                if (!Utility.UIntTryParse(key.Substring(4), out num))
                                    continue;
                                if (key.Substring(0, 4) != "Enum")
                                    continue;
                                if (eipItem.EdsParamList.Any(x => x.No == num))
                                {
                                    eipItem.EdsParamList.FirstOrDefault(x => x.No == num).IsCombox = true;
                                }
                            }

                            //******************************Create Prod Data********************************************
                            XmlNode root = xmlDoc.DocumentElement;
                            // Removes an existing EdsName node of the same name under the matching
                            // vendor and class, so reinstalling an EDS replaces its entry instead
                            // of adding a second one. The loops break right after the removal so
                            // the changed child list isn't walked further.
                            XmlNodeList vendorList = root.ChildNodes;
                            bool isMatch = false;
                            foreach (XmlNode vendorNode in vendorList)
                            {
                                if (((XmlElement)vendorNode).Name == "ProdVendor" + eipItem.VendorCode)
                                {
                                    foreach (XmlNode prodTypeNode in vendorNode.ChildNodes)
                                    {
                                        if (((XmlElement)prodTypeNode).Name == "ProdClass" + eipItem.ProductTypeCode)
                                        {
                                            XmlNodeList edsNodeList = prodTypeNode.ChildNodes;
                                            foreach (XmlNode edsNode in edsNodeList)
                                            {
                                                if (((XmlElement)edsNode).Name == "EdsName" + eipItem.EdsFileName)//remove same eds info before create new one
                                                {
                                                    prodTypeNode.RemoveChild(edsNode);
                                                    // The child list is live, so after the removal Count
                                                    // shows whether the class node is now empty; an
                                                    // empty class node is removed and gets recreated
                                                    // below.
                                                    if (edsNodeList.Count == 0)
                                                    {
                                                        vendorNode.RemoveChild(prodTypeNode);
                                                    }
                                                    isMatch = true;
                                                    break;
                                                }
                                            }
                                            if (isMatch) break;
                                        }
                                    }
                                    if (isMatch) break;
                                }
                            }
                            XmlElement itemNode;
                            XmlAttribute itemAttr;
                            // Ensures the ProdVendor node for this vendor code exists, creating it
                            // with the vendor name, then selects it again so newNode is set in
                            // both cases.
                            XmlNode newNode = xmlDoc.SelectSingleNode("ProdCatalog/ProdVendor" + eipItem.VendorCode);
                            if (newNode == null)
                            {
                                itemNode = xmlDoc.CreateElement("ProdVendor" + eipItem.VendorCode);
                                itemAttr = xmlDoc.CreateAttribute("VendorName");
                                itemAttr.Value = eipItem.VendorName;
                                itemNode.Attributes.Append(itemAttr);
                                root.AppendChild(itemNode);
                            }
                            newNode = xmlDoc.SelectSingleNode("ProdCatalog/ProdVendor" + eipItem.VendorCode);
                            XmlNodeList nodeList = newNode.ChildNodes;
                            bool isMatchNode = false;
                            // isMatchNode turns true only when the vendor has at least one child
                            // and the ProdClass path exists, and then newNode is that class node.
                            // For a vendor with no children the loop doesn't run, so a class node
                            // is created and newNode becomes that appended last child.
                            foreach (XmlNode child in nodeList)
                            {
                                newNode = xmlDoc.SelectSingleNode("ProdCatalog/ProdVendor" + eipItem.VendorCode + "/ProdClass" + eipItem.ProductTypeCode);
                                if (newNode != null)
                                {
                                    isMatchNode = true;
                                }
                            }
                            if (!isMatchNode)
                            {
                                itemNode = xmlDoc.CreateElement("ProdClass" + eipItem.ProductTypeCode);
                                itemAttr = xmlDoc.CreateAttribute("ClassName");
                                itemAttr.Value = eipItem.ProductType;
                                itemNode.Attributes.Append(itemAttr);
                                xmlDoc.SelectSingleNode("ProdCatalog/ProdVendor" + eipItem.VendorCode).AppendChild(itemNode);
                                newNode = xmlDoc.SelectSingleNode("ProdCatalog/ProdVendor" + eipItem.VendorCode).LastChild;
                            }
                            // Adds the EdsName element with product name, code, revisions and the
                            // raw rack strings read above. DefineSlotsInRack and Width are written
                            // even when empty, and LoadFileListFromXml relies on DefineSlotsInRack
                            // being present.
                            itemNode = xmlDoc.CreateElement("EdsName" + eipItem.EdsFileName);
                            newNode.AppendChild(itemNode);
                            itemNode = (XmlElement)newNode.LastChild;
                            itemAttr = xmlDoc.CreateAttribute("ProdName");
                            itemAttr.Value = eipItem.ProductName;
                            itemNode.Attributes.Append(itemAttr);

                            itemAttr = xmlDoc.CreateAttribute("ProdCode");
                            itemAttr.Value = eipItem.ProductCode.ToString();
                            itemNode.Attributes.Append(itemAttr);

                            itemAttr = xmlDoc.CreateAttribute("MajRev");
                            itemAttr.Value = eipItem.MajRev.ToString();
                            itemNode.Attributes.Append(itemAttr);

                            itemAttr = xmlDoc.CreateAttribute("MinRev");
                            itemAttr.Value = eipItem.MinRev.ToString();
                            itemNode.Attributes.Append(itemAttr);

                            itemAttr = xmlDoc.CreateAttribute("DefineSlotsInRack");
                            itemAttr.Value = eipItem.DefineSlotsInRack;
                            itemNode.Attributes.Append(itemAttr);

                            itemAttr = xmlDoc.CreateAttribute("Width");
                            itemAttr.Value = eipItem.SlotWidth;
                            itemNode.Attributes.Append(itemAttr);

                            // One RackEds child per rack read above, each holding its slot list.
                            if (eipItem.ChassisList != null)
                            {
                                foreach (EipChassisInfo chassisInfo in eipItem.ChassisList)
                                {
                                    itemNode = xmlDoc.CreateElement("RackEds" + chassisInfo.EdsFileName);
                                    itemAttr = xmlDoc.CreateAttribute("SlotNo");
                                    itemAttr.Value = chassisInfo.SlotNo;
                                    itemNode.Attributes.Append(itemAttr);
                                    xmlDoc.SelectSingleNode("ProdCatalog/ProdVendor" + eipItem.VendorCode + "/ProdClass" + eipItem.ProductTypeCode + "/EdsName" + eipItem.EdsFileName).AppendChild(itemNode);
                                }
                            }
                            // Writes the kept parameter numbers and their combo flags as two
                            // parallel comma lists with the trailing comma cut off; the Count
                            // check keeps Substring away from an empty string. For parameters 3
                            // and 7 where only 7 has an Enum key: No="3,7" and IsCombobox="0,1".
                            if (eipItem.EdsParamList != null && eipItem.EdsParamList.Count != 0)
                            {
                                string paramNoStr = "";
                                string isComboboxStr = "";
                                foreach (EdsParam eipParam in eipItem.EdsParamList)
                                {
                                    paramNoStr += eipParam.No.ToString() + ",";
                                    if (eipParam.IsCombox == true)
                                    {
                                        isComboboxStr += "1,";
                                    }
                                    else
                                    {
                                        isComboboxStr += "0,";
                                    }
                                }
                                paramNoStr = paramNoStr.Substring(0, paramNoStr.Length - 1);
                                isComboboxStr = isComboboxStr.Substring(0, isComboboxStr.Length - 1);
                                itemNode = xmlDoc.CreateElement("EDSParam");
                                itemAttr = xmlDoc.CreateAttribute("No");
                                itemAttr.Value = paramNoStr;
                                itemNode.Attributes.Append(itemAttr);
                                itemAttr = xmlDoc.CreateAttribute("IsCombobox");
                                itemAttr.Value = isComboboxStr;
                                itemNode.Attributes.Append(itemAttr);
                                xmlDoc.SelectSingleNode("ProdCatalog/ProdVendor" + eipItem.VendorCode + "/ProdClass" + eipItem.ProductTypeCode + "/EdsName" + eipItem.EdsFileName).AppendChild(itemNode);
                            }

                            // The whole catalog is written after each entry, overwriting the file
                            // in UTF-8.
                            using (TextWriter writer = new StreamWriter(Utility.DescrFilePath["EIP"] + "\\EIP_EDS\\Index_Table\\ProdCatalog.edsit", false, System.Text.Encoding.UTF8))
                            {
                                xmlDoc.Save(writer);
                            }

                            //	Save Net Image and Icon Image
                            if (File.Exists(Utility.DescrFilePath["EIP"] + "\\EIP_EDS\\Image\\ProdNetIcon\\" + eipItem.EdsFileName + ".png"))
                            {
                                File.Delete(Utility.DescrFilePath["EIP"] + "\\EIP_EDS\\Image\\ProdNetIcon\\" + eipItem.EdsFileName + ".png");
                            }
                            // NWimage was made by CreateNwImage in Predecessor or replaced by
                            // SetImage. Backslashes in the path become the platform separator
                            // before saving.
                            eipItem.NWimage.Save((Utility.DescrFilePath["EIP"] + "\\EIP_EDS\\Image\\ProdNetIcon\\" + eipItem.EdsFileName + ".png").Replace('\\', Path.DirectorySeparatorChar));

                            // A non-empty IconContents value is decoded from Base64 and saved as
                            // the product icon, after deleting any existing one. Otherwise the
                            // icon from CreateIconImage is saved under the same name.
                            if (icon != "")//EDS has icon file
                            {
                                if (File.Exists(Utility.DescrFilePath["EIP"] + "\\EIP_EDS\\Image\\ProdIcon\\" + eipItem.EdsFileName + ".ico"))
                                {
                                    File.Delete(Utility.DescrFilePath["EIP"] + "\\EIP_EDS\\Image\\ProdIcon\\" + eipItem.EdsFileName + ".ico");
                                }
                                MemoryStream stream = new MemoryStream(Convert.FromBase64String(icon));
                                Image.FromStream(stream).Save((Utility.DescrFilePath["EIP"] + "\\EIP_EDS\\Image\\ProdIcon\\" + eipItem.EdsFileName + ".ico").Replace('\\', Path.DirectorySeparatorChar));
                            }
                            else//EDS has no icon file, use net icon image
                            {
                                eipItem.CreateIconImage().Save((Utility.DescrFilePath["EIP"] + "\\EIP_EDS\\Image\\ProdIcon\\" + eipItem.EdsFileName + ".ico").Replace('\\', Path.DirectorySeparatorChar));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Shows the full exception text, then copies the backup taken at the start
                    // back over the catalog if a backup exists.
                    MessageBox.Show(ex.ToString());
                    if (File.Exists(Utility.DescrFilePath["EIP"] + "\\ProdCatalog_temp.edsit"))
                    {
                        File.Copy(Utility.DescrFilePath["EIP"] + "\\ProdCatalog_temp.edsit", Utility.DescrFilePath["EIP"] + "\\EIP_EDS\\Index_Table\\ProdCatalog.edsit", true);
                    }
                }
            });
            await task;
        }
        /// <summary>
        /// Parses each imported path into an EipInfo and appends it to EipList. Files without a
        /// .eds extension are skipped and never listed. Every other file is added, with
        /// ErrorMessage set when a field is missing or not a number, when the file isn't recognized
        /// as EtherNetIP, or when its name repeats one already listed. EipList is not cleared here,
        /// so entries from earlier calls stay.
        /// </summary>
        void IInstall.Predecessor()
        {
            // The bar steps once per path, skipped files included.
            GetInstallPredecessingProgressBar().Properties.Maximum = ImportFiles.Count;
            // Resource table of product type display names, keyed as built below.
            ResourceManager pic = new ResourceManager("FileManager.Eip.ProdType", Assembly.GetExecutingAssembly());
            foreach (string file in ImportFiles)
            {
                EipInfo eipItem;
                GetInstallPredecessingProgressBar().PerformStep();
                ((Control)GetInstallPredecessingProgressBar()).Update();
                if (Path.GetExtension(file).ToLower() != ".eds")//source file is not a *.eds file, skip it
                {
                    continue;
                }
                eipItem = new EipInfo();

                EdsParser parser;
                parser = EdsParser.GetInstance();

                string vendCode;
                parser.ReadString(file, "Device", "VendCode", "", out vendCode);
                string vendName;
                parser.ReadString(file, "Device", "VendName", "", out vendName);
                string prodType;
                parser.ReadString(file, "Device", "ProdType", "", out prodType);
                string prodTypeStr;
                parser.ReadString(file, "Device", "ProdTypeStr", "", out prodTypeStr);
                string prodCode;
                parser.ReadString(file, "Device", "ProdCode", "", out prodCode);
                string prodName;
                parser.ReadString(file, "Device", "ProdName", "", out prodName);
                string majRev;
                parser.ReadString(file, "Device", "MajRev", "", out majRev);
                string minRev;
                parser.ReadString(file, "Device", "MinRev", "", out minRev);

                eipItem.VendorName = vendName;
                eipItem.ProductType = prodTypeStr;
                eipItem.ProductName = prodName;
                eipItem.SourceFilePath = file;

                // Empty required fields give a fixed English message rather than a localized one.
                // An empty VendCode is not part of this test, but it fails the number check that
                // follows.
                if (prodType == "" || vendName == "" || prodCode == "" || prodName == "" || majRev == "" || minRev == "")//errors
                {
                    eipItem.ErrorMessage = "VendName or ProdName or ProdCode or ProdTypeStr is empty in the source file.";
                    EipList.Add(eipItem);
                    continue;
                }

                // Each numeric field must parse. The first failure stores the localized
                // ImportError text and moves on to the next file.
                int vendCodeValue;
                if (!Utility.IntTryParse(vendCode, out vendCodeValue))
                {
                    eipItem.ErrorMessage = Resource.Resx.MultiLanguage.GetString("FileManager", "ImportError") + ".";
                    EipList.Add(eipItem);
                    continue;
                }
                int prodTypeValue;
                if (!Utility.IntTryParse(prodType, out prodTypeValue))
                {
                    eipItem.ErrorMessage = Resource.Resx.MultiLanguage.GetString("FileManager", "ImportError") + ".";
                    EipList.Add(eipItem);
                    continue;
                }
                else
                {
                    try
                    {
                        // Looks up a display name by product type in two hex digits, e.g. type 12
                        // gives key hex0x0C. A missing key returns null and falls back to
                        // ProdTypeStr, and if the lookup throws, the ProdTypeStr set earlier
                        // stays.
                        eipItem.ProductType = pic.GetString("hex0x" + prodTypeValue.ToString("X2"));
                        if (string.IsNullOrEmpty(eipItem.ProductType))
                        {
                            eipItem.ProductType = prodTypeStr;
                        }
                    }
                    catch
                    {

                    }
                }
                int prodCodeValue;
                if (!Utility.IntTryParse(prodCode, out prodCodeValue))
                {
                    eipItem.ErrorMessage = Resource.Resx.MultiLanguage.GetString("FileManager", "ImportError") + ".";
                    EipList.Add(eipItem);
                    continue;
                }
                int majRevValue;
                if (!Utility.IntTryParse(majRev, out majRevValue))
                {
                    eipItem.ErrorMessage = Resource.Resx.MultiLanguage.GetString("FileManager", "ImportError") + ".";
                    EipList.Add(eipItem);
                    continue;
                }
                int minRevValue;
                if (!Utility.IntTryParse(minRev, out minRevValue))
                {
                    eipItem.ErrorMessage = Resource.Resx.MultiLanguage.GetString("FileManager", "ImportError");
                    EipList.Add(eipItem);
                    continue;
                }

                string edsFileName;
                // Five values, each as at least four upper-case hex digits, joined into the
                // catalog name; vendor 1, type 12, code 5 and revisions 1.2 give
                // 0001000C000500010002. Install, uninstall and image lookups all match entries by
                // this name.
                edsFileName = vendCodeValue.ToString("X4") + prodTypeValue.ToString("X4") + prodCodeValue.ToString("X4") + majRevValue.ToString("X4") + minRevValue.ToString("X4");
                eipItem.VendorCode = vendCodeValue;
                eipItem.ProductTypeCode = prodTypeValue;
                eipItem.ProductCode = prodCodeValue;
                eipItem.MajRev = majRevValue;
                eipItem.MinRev = minRevValue;
                eipItem.EdsFileName = edsFileName;
                List<string> modularSectionKeys = new List<string>();
                // A file with any key in a Modular section is accepted as it is. Otherwise some
                // Device Classification value must equal EtherNetIP, or the entry gets the NotEDS
                // error.
                parser.ReadAllKeys(file, "Modular", ref modularSectionKeys);
                if (modularSectionKeys.Count == 0)
                {
                    List<string> classificatoinSectionKeys = new List<string>();
                    parser.ReadAllKeys(file, "Device Classification", ref classificatoinSectionKeys);
                    bool isMatchEIP = false;
                    foreach (string key in classificatoinSectionKeys)
                    {
                        string value;
                        parser.ReadString(file, "Device Classification", key, "", out value);
                        if (value == "EtherNetIP")
                        {
                            isMatchEIP = true;
                            break;
                        }
                    }
                    if (!isMatchEIP)
                    {
                        eipItem.ErrorMessage = Resource.Resx.MultiLanguage.GetString("FileManager", "NotEDS");
                        EipList.Add(eipItem);
                        continue;
                    }
                }
                eipItem.CreateNwImage();//set and create a default image
                // The first entry with a given name keeps no error, and each later one is still
                // added but with SameEDS. That makes InstallAsync skip it and disables its image
                // button in the review tree.
                if (EipList.Find(x => x.EdsFileName == eipItem.EdsFileName) != null)//Check duplicate file
                {
                    eipItem.ErrorMessage = Resource.Resx.MultiLanguage.GetString("FileManager", "SameEDS");
                }
                EipList.Add(eipItem);
            }
        }

        /// <summary>
        /// Rebuilds the review tree from EipList. Columns are appended in TreeColumInstall order,
        /// so the enum indexes used by SetImage and the custom cell editor point at the right
        /// cells. The first cell holds the source file name without its extension.
        /// </summary>
        void IInstall.CreatReviewTreeList()
        {
            TreeList treeList = GetInstallReviewTree();

            treeList.Nodes.Clear();
            treeList.Columns.Clear();

            Utility.AddTreeColumn(treeList, Resource.Resx.MultiLanguage.GetString("FileManager", "Vendor"));
            Utility.AddTreeColumn(treeList, Resource.Resx.MultiLanguage.GetString("FileManager", "EDSFileName"));
            Utility.AddTreeColumn(treeList, Resource.Resx.MultiLanguage.GetString("FileManager", "VendorName"));
            Utility.AddTreeColumn(treeList, Resource.Resx.MultiLanguage.GetString("FileManager", "ProType"));
            Utility.AddTreeColumn(treeList, Resource.Resx.MultiLanguage.GetString("FileManager", "ProName"));
            Utility.AddTreeColumn(treeList, Resource.Resx.MultiLanguage.GetString("FileManager", "MajRev"));
            Utility.AddTreeColumn(treeList, Resource.Resx.MultiLanguage.GetString("FileManager", "MinRev"));
            Utility.AddTreeColumn(treeList, Resource.Resx.MultiLanguage.GetString("FileManager", "ErrorMessage"));
            Utility.AddTreeColumn(treeList, Resource.Resx.MultiLanguage.GetString("FileManager", "SoftImage")).ColumnEdit = GetPictureColumnEdit();

            TreeListColumn columnChange = Utility.AddTreeColumn(treeList, Resource.Resx.MultiLanguage.GetString("FileManager", "ChangeImage"));
            columnChange.ColumnEdit = GetPictureBtnColumnEdit();
            columnChange.OptionsColumn.AllowEdit = true;

            treeList.BeginUpdate();
            foreach (EipInfo eipItem in EipList)
            {
                treeList.AppendNode(new object[] { Path.GetFileNameWithoutExtension(eipItem.SourceFilePath),  eipItem.EdsFileName, eipItem.VendorName, eipItem.ProductType, eipItem.ProductName, eipItem.MajRev, eipItem.MinRev, eipItem.ErrorMessage, eipItem.NWimage }, null);
            }
            treeList.BestFitColumns();
            treeList.EndUpdate();
        }

        void IInstall.SetImage(TreeListNode node, Image img)
        {
            // Finds the entry by the value in the EDS name cell; if nothing matches, the row is
            // left as it is.
            EipInfo eipInfo = EipList.Find(i => i.EdsFileName == (string)node.GetValue((int)TreeColumInstall.EDSNAME));
            if (eipInfo == null)
            {
                return;
            }
            // Scales the picture to a height of 99 pixels, keeping the aspect ratio: 150 x 198
            // gives a factor of 2 and a 75 x 99 bitmap. ImgChanged records the replacement, though
            // InstallAsync saves NWimage either way.
            double temp = (double)img.Size.Height / 99;
            eipInfo.NWimage = new Bitmap(img, new Size((int)(img.Size.Width / temp), (int)(img.Size.Height / temp)));
            eipInfo.ImgChanged = true;
            node.SetValue((int)TreeColumInstall.IMAGE, eipInfo.NWimage);
        }

        /// <summary>
        /// Swaps in a disabled button editor on rows whose error cell is non-empty, so entries
        /// InstallAsync will skip can't get a new image.
        /// </summary>
        void IInstall.treeList_ImportView_CustomNodeCellEdit(object sender, GetCustomNodeCellEditEventArgs e)
        {
            if (e.Column.AbsoluteIndex == (int)TreeColumInstall.BTN)
            {
                object message = e.Node.GetValue((int)TreeColumInstall.ERR);
                if (message != null && (string)message != "")//exist message
                {
                    e.RepositoryItem = GetDisablePictureBtnColumnEdit();
                }
                else
                {
                    e.RepositoryItem = GetPictureBtnColumnEdit();
                }
            }
        }

        /// <summary>
        /// Adds the selected files to ImportFiles only when the dialog returns OK; cancelling
        /// leaves the list unchanged.
        /// </summary>
        void IInstall.BrowseBtnClick(OpenFileDialog openFileDialog)
        {
            openFileDialog.Filter = "EDS File (.eds)|*.eds";
            openFileDialog.Multiselect = true;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                ImportFiles.AddRange(openFileDialog.FileNames);
            }
        }
        #endregion

        #region IUninstall
        string IUninstall.GetLabelUninstallText()
        {
            return Resource.Resx.MultiLanguage.GetString("FileManager", "EDSUninstalling") + ".";
        }

        /// <summary>
        /// Replaces EipList with the catalog's entries, which CreatUninstallTreeList and Uninstall
        /// rely on.
        /// </summary>
        void IUninstall.LoadFileList()
        {
            LoadFileListFromXml();
        }

        /// <summary>
        /// Lists every catalog entry with its box unchecked; Uninstall later reads the box and the
        /// EDS name cell of each row.
        /// </summary>
        void IUninstall.CreatUninstallTreeList()
        {
            TreeList treeList = GetUninstallReviewTree();

            treeList.Nodes.Clear();
            treeList.Columns.Clear();

            TreeListColumn checkColumn = Utility.AddTreeColumn(treeList, "Uninstall");
            checkColumn.ColumnEdit = GetUninstallCheckColumnEdit();
            checkColumn.OptionsColumn.AllowEdit = true;

            Utility.AddTreeColumn(treeList, Resource.Resx.MultiLanguage.GetString("FileManager", "EDSFileName"));
            Utility.AddTreeColumn(treeList, Resource.Resx.MultiLanguage.GetString("FileManager", "VendorName"));
            Utility.AddTreeColumn(treeList, Resource.Resx.MultiLanguage.GetString("FileManager", "ProType"));
            Utility.AddTreeColumn(treeList, Resource.Resx.MultiLanguage.GetString("FileManager", "ProName"));
            Utility.AddTreeColumn(treeList, Resource.Resx.MultiLanguage.GetString("FileManager", "MajRev"));
            Utility.AddTreeColumn(treeList, Resource.Resx.MultiLanguage.GetString("FileManager", "MinRev"));
            Utility.AddTreeColumn(treeList, Resource.Resx.MultiLanguage.GetString("FileManager", "SoftImage")).ColumnEdit = GetPictureColumnEdit();

            treeList.BeginUpdate();
            foreach (EipInfo eipItem in EipList)
            {
                treeList.AppendNode(new object[] { false, eipItem.EdsFileName, eipItem.VendorName, eipItem.ProductType, eipItem.ProductName, eipItem.MajRev, eipItem.MinRev, eipItem.NWimage }, null);
            }
            treeList.BestFitColumns();
            treeList.EndUpdate();
        }

        /// <summary>
        /// For each checked row, detaches its element from the loaded catalog tree and deletes the
        /// EDS file and both images, then saves that tree over the catalog once at the end. Parent
        /// ProdClass and ProdVendor elements stay even when they become empty. Deletion errors are
        /// ignored, so files can remain while the catalog element is still removed.
        /// </summary>
        void IUninstall.Uninstall()
        {
            // The bar counts every row, checked or not.
            GetUninstallingProgressBar().Properties.Maximum = GetUninstallReviewTree().Nodes.Count;

            string ProdCatalogPath = Utility.DescrFilePath["EIP"] + "\\EIP_EDS\\Index_Table\\ProdCatalog.edsit";
            foreach (TreeListNode node in GetUninstallReviewTree().Nodes)
            {

                GetUninstallingProgressBar().PerformStep();
                ((Control)GetUninstallingProgressBar()).Update();

                if ((bool)node.GetValue((int)TreeColumUninstall.CHECKBOX))
                {
                    EipInfo eipInfo = EipList.Find(i => i.EdsFileName == (string)node.GetValue((int)TreeColumUninstall.EDSNAME));
                    if (eipInfo != null)
                    {
                        string edsFilePath = Utility.DescrFilePath["EIP"] + "\\EIP_EDS\\" + eipInfo.EdsFileName + ".eds";

                        // XmlElement was set by LoadFileListFromXml to an element of ProdListFile,
                        // so removing it changes what gets saved at the end.
                        eipInfo.XmlElement.Remove();

                        //	remove EDS file, nwimage and iconfile
                        try
                        {
                            if (File.Exists(edsFilePath))
                            {
                                File.Delete(edsFilePath);
                            }

                            string icoFilePath = Utility.DescrFilePath["EIP"] + "\\EIP_EDS\\Image\\ProdIcon\\" + eipInfo.EdsFileName + ".ico";
                            if (File.Exists(icoFilePath))
                            {
                                File.Delete(icoFilePath);
                            }
                            string pngFilePath = Utility.DescrFilePath["EIP"] + "\\EIP_EDS\\Image\\ProdNetIcon\\" + eipInfo.EdsFileName + ".png";
                            if (File.Exists(pngFilePath))
                            {
                                File.Delete(pngFilePath);
                            }
                        }
                        catch
                        {
                        }

                    }
                }
            }

            ProdListFile.Save(ProdCatalogPath);
        }
        #endregion

        #region IImgChange
        /// <summary>
        /// Creates the two image folders that InstallAsync, ChangeImage and LoadFileListFromXml
        /// use.
        /// </summary>
        void IImgChange.InitialFolder()
        {
            string descrFolder = Utility.DescrFilePath["EIP"];
            if (!Directory.Exists(descrFolder + "\\EIP_EDS\\Image\\ProdIcon"))
            {
                Directory.CreateDirectory(descrFolder + "\\EIP_EDS\\Image\\ProdIcon");
            }
            if (!Directory.Exists(descrFolder + "\\EIP_EDS\\Image\\ProdNetIcon"))
            {
                Directory.CreateDirectory(descrFolder + "\\EIP_EDS\\Image\\ProdNetIcon");
            }
        }

        void IImgChange.LoadFileList()
        {
            LoadFileListFromXml();
        }

        /// <summary>
        /// Columns follow TreeColumChangeImage, and each row starts with an empty string in the
        /// button column.
        /// </summary>
        void IImgChange.CreatImgChangeTreeList()
        {
            TreeList treeList = GetImgChangeTree();

            treeList.Nodes.Clear();
            treeList.Columns.Clear();

            Utility.AddTreeColumn(treeList, Resource.Resx.MultiLanguage.GetString("FileManager", "EDSFileName"));
            Utility.AddTreeColumn(treeList, Resource.Resx.MultiLanguage.GetString("FileManager", "VendorName"));
            Utility.AddTreeColumn(treeList, Resource.Resx.MultiLanguage.GetString("FileManager", "ProType"));
            Utility.AddTreeColumn(treeList, Resource.Resx.MultiLanguage.GetString("FileManager", "ProName"));
            Utility.AddTreeColumn(treeList, Resource.Resx.MultiLanguage.GetString("FileManager", "MajRev"));
            Utility.AddTreeColumn(treeList, Resource.Resx.MultiLanguage.GetString("FileManager", "MinRev"));
            Utility.AddTreeColumn(treeList, Resource.Resx.MultiLanguage.GetString("FileManager", "SoftImage")).ColumnEdit = GetPictureColumnEdit();
            TreeListColumn columnChange = Utility.AddTreeColumn(treeList, Resource.Resx.MultiLanguage.GetString("FileManager", "ChangeImage"));
            columnChange.ColumnEdit = GetLoadImgColumnEdit();
            columnChange.OptionsColumn.AllowEdit = true;

            treeList.BeginUpdate();
            foreach (EipInfo eipItem in EipList)
            {
                treeList.AppendNode(new object[] { eipItem.EdsFileName, eipItem.VendorName, eipItem.ProductType, eipItem.ProductName, eipItem.MajRev, eipItem.MinRev, eipItem.NWimage, "" }, null);
            }
            treeList.BestFitColumns();
            treeList.EndUpdate();
        }

        /// <summary>
        /// Writes the network image only for entries whose image was replaced through SetImage,
        /// deleting the old file first; other files are left untouched.
        /// </summary>
        void IImgChange.ChangeImage()
        {
            foreach (EipInfo eipItem in EipList)
            {
                if (eipItem.NWimage != null && eipItem.ImgChanged)
                {
                    if (File.Exists(Utility.DescrFilePath["EIP"] + "\\EIP_EDS\\Image\\ProdNetIcon\\" + eipItem.EdsFileName + ".png"))
                    {
                        File.Delete(Utility.DescrFilePath["EIP"] + "\\EIP_EDS\\Image\\ProdNetIcon\\" + eipItem.EdsFileName + ".png");
                    }

                    eipItem.NWimage.Save((Utility.DescrFilePath["EIP"] + "\\EIP_EDS\\Image\\ProdNetIcon\\" + eipItem.EdsFileName + ".png").Replace('\\', Path.DirectorySeparatorChar));
                }
            }
        }

        /// <summary>
        /// Uses the same 99-pixel-height scaling as the install SetImage, so 150 x 198 becomes 75 x
        /// 99. ImgChanged makes ChangeImage write the result.
        /// </summary>
        void IImgChange.SetImage(TreeListNode node, Image img)
        {
            EipInfo eipInfo = EipList.Find(i => i.EdsFileName == (string)node.GetValue((int)TreeColumChangeImage.EDSNAME));
            if (eipInfo == null)
            {
                return;
            }

            double temp = (double)img.Size.Height / 99;
            eipInfo.NWimage = new Bitmap(img, new Size((int)((double)img.Size.Width / temp), (int)((double)img.Size.Height / temp)));
            node.SetValue((int)TreeColumChangeImage.IMAGE, eipInfo.NWimage);
            eipInfo.ImgChanged = true;
        }

        #endregion

        #region	Private function

        /// <summary>
        /// Walks the three catalog levels of vendor, class and EdsName elements and builds one
        /// EipInfo per EdsName element. The file must exist and hold XML, and each element must
        /// carry the attributes read here, which InstallAsync always writes; otherwise loading
        /// throws. RackEds and EDSParam children are not read, and vendor, class and product codes
        /// are not set on these entries.
        /// </summary>
        private void LoadFileListFromXml()
        {
            EipList.Clear();
            string ProdCatalogPath = Utility.DescrFilePath["EIP"] + "\\EIP_EDS\\Index_Table\\ProdCatalog.edsit";
            ProdListFile = XElement.Load(ProdCatalogPath);
            //***********************************************************
            //                Create Loading Process                   *
            //***********************************************************
            foreach (XElement vendorNode in ProdListFile.Elements())
            {
                string vendName = vendorNode.Attribute("VendorName").Value;
                foreach (XElement prodTypeNode in vendorNode.Elements())//Prod Type
                {
                    string prodTypeName = prodTypeNode.Attribute("ClassName").Value;
                    foreach (XElement edsNode in prodTypeNode.Elements())//eds
                    {
                        string prodName = edsNode.Attribute("ProdName").Value;
                        string majRev = edsNode.Attribute("MajRev").Value;
                        string minRev = edsNode.Attribute("MinRev").Value;
                        string DefineSlotsInRack = edsNode.Attribute("DefineSlotsInRack").Value;
                        // Without a namespace the name string is just the local name, so dropping
                        // the seven characters of "EdsName" leaves the EDS file name.
                        string EdsVersion = edsNode.Name.ToString();
                        EdsVersion = EdsVersion.Substring(7);//Get Eds version (EdsName1234567890AB1234567890AB => 1234567890AB1234567890AB)
                        EipInfo eipItem = new EipInfo();
                        // An entry with no network image file keeps NWimage unset.
                        if (File.Exists(Utility.DescrFilePath["EIP"] + "\\EIP_EDS\\Image\\ProdNetIcon\\" + EdsVersion + ".png"))
                        {
                            using (var stream = new FileStream(Utility.DescrFilePath["EIP"] + "\\EIP_EDS\\Image\\ProdNetIcon\\" + EdsVersion + ".png", FileMode.Open, FileAccess.Read))
                            {
                                eipItem.NWimage = Image.FromStream(stream);
                            }
                        }
                        eipItem.VendorName = vendName;
                        eipItem.ProductType = prodTypeName;
                        eipItem.ProductName = prodName;
                        eipItem.MajRev = Int32.Parse(majRev);
                        eipItem.MinRev = Int32.Parse(minRev);
                        eipItem.EdsFileName = EdsVersion;
                        // Kept so Uninstall can remove exactly this element from ProdListFile.
                        eipItem.XmlElement = edsNode;
                        eipItem.ImgChanged = false;
                        EipList.Add(eipItem);
                    }
                }
            }
            //***********************************************************
            //                End of Create Loading Process            *
            //***********************************************************
        }
        #endregion


        #region info options
        /// <summary>
        /// Returns the three localized action texts in a fixed order.
        /// </summary>
        public override string[] GetActionOption()
        {
            string[] options = { Resource.Resx.MultiLanguage.GetString("FileManager", "EDS_Action1"),
                Resource.Resx.MultiLanguage.GetString("FileManager", "EDS_Action2"),
                Resource.Resx.MultiLanguage.GetString("FileManager", "EDS_Action3")
            };
            return options;
        }
        #endregion

        /// <summary>
        /// Once the wizard finishes, calls the base FindWindowsWithText with a window title and a
        /// number.
        /// </summary>
        public override void OnWizardComplete()
        {
            FindWindowsWithText("EIP Builder", 1229);
        }

        public override void OnFormClosing()
        {

        }
        public override void backgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {

        }
    }
}
