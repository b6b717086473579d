/*
 * Builds one PDF report of the EtherCAT network configuration from the sections the user ticks. On
 * Print, Word templates are copied into the project folder and their placeholders are filled. The
 * master copy is filled once and each non-master node gets its own copy, and every copy is saved
 * as a temporary ~*.pdf. The temporary PDFs are merged into Report.pdf, the temporaries are
 * deleted and a preview is shown. DocumentHelper calls take no document argument, so each fill
 * must run after its own LoadDocx. Slave values come from a per-device INI file and the I/O symbol
 * table in TagForIsp.IoMappingDic, while the check-box handlers keep the group boxes and the Print
 * button in step with the section boxes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using EIPBuilder.Utility;
using EIPBuilder.EIP;
using EIPBuilder;
using Delta.ESIPaser;
using EIPBuilder.ECAT;
using EIPBuilder.NetworkNode;

namespace ECATBuilder
{
    public partial class PrintForm : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// Network form whose diagram is captured as the master topology picture.
        /// </summary>
        private NWForm m_nwForm;
        /// <summary>
        /// Main form that supplies each slave's coupler diagram by node id.
        /// </summary>
        private MainForm mainForm;
        public PrintForm(NWForm m_nwform, MainForm mainform)
        {
            // The window icon is read from a resource embedded in the running assembly, before the
            // designer controls are created.
            this.Icon = new System.Drawing.Icon(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("ECATBuilder.Resources.ECAT Builder.ico"));
            this.m_nwForm = m_nwform;
            this.mainForm = mainform;
            InitializeComponent();
        }

        /// <summary>
        /// Topology alone produces only the master report, holding just the picture. Slave reports
        /// need at least one of the four slave section boxes. The wait form stays up through
        /// copying, filling, converting and merging.
        /// </summary>
        private void simpleButton_Print_Click(object sender, EventArgs e)
        {
            this.splashScreenManager.ShowWaitForm();
            //创建工程目录
            if (!Directory.Exists(ProjectInfo.ProjectPath))
            {
                Directory.CreateDirectory(ProjectInfo.ProjectPath);
            }
            if (!Directory.Exists(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName));
            }
            // Templates are read from the program folder, while the working copies go to the
            // project folder. The copies start with "~" so the "~*.tmp" and "~*.pdf" patterns
            // below can find and remove them.
            string masterTemplet = ProjectInfo.GetEipExePath()
                                     + "\\ReportTemplet\\Master.templet";
            string slaveTemplet = ProjectInfo.GetEipExePath()
                                     + "\\ReportTemplet\\Slave.templet";
            // Every slave reuses this one target path, so each slave's template copy overwrites
            // the previous ~Slave.tmp before its own PDF is saved.
            string masterTarget = ProjectInfo.ProjectPath + @"\~Master.tmp";
            string slaveTarget = ProjectInfo.ProjectPath + @"\~Slave.tmp";

            //删除报表相关的PDF文件
            DocumentHelper.DeleteDocument(ProjectInfo.ProjectPath + "\\", "*.pdf");

            //生成主报表，有一个选中就生成
            if (checkEdit_Topology.Checked || checkEdit_MasterConfiguration.Checked
                    || checkEdit_Master_General.Checked || checkEdit_IOMapping.Checked)
            {
                //主报表的内容来自Word模板文件。模板包括多个位置标记，根据位置标记用其中的内容替换
                MakeDocMaster(masterTemplet, masterTarget, PrintScreenHelper.CaptureDiagram(m_nwForm.GetNetworkDiagram()));
                //转成PDF
                DocumentHelper.SaveAsPdf(ProjectInfo.ProjectPath + @"\~Master.pdf");
            }

            //生成子报表，有一个选中就生成
            if (checkEdit_Slave_General.Checked || checkEdit_Slave_IOMapping.Checked || checkEdit_DistributedClock.Checked || checkEdit_InitCommands.Checked)
            {
                // One PDF is produced per non-master node and named by station address. For
                // example, station 1002 gives ~Slave_1002.pdf.
                BaseOperator baseOperator = ProjectInfo.GetOperator();
                List<int> nodeids = baseOperator.GetAllNodeId();
                foreach (var nodeid in nodeids)
                {
                    NodeInfo nodeInfo = baseOperator.GetNode(nodeid);

                    if (nodeInfo.IsMaster == false)
                    {
                        // The cast requires each slave's CPU module to be a ModuleECAT; any other
                        // type throws InvalidCastException.
                        string strNodeId = ((ModuleECAT)nodeInfo.CpuModule.ModuleBase).StationAddress.ToString();
                        Image imageTopology = mainForm.GetEcatCouplerDiagram(nodeid).CaptureDiagram();
                        // MakeDocSlave looks the node up again by this address text. If two slaves
                        // share an address, both reports describe the first of them in node order.
                        MakeDocSlave(strNodeId, slaveTemplet, slaveTarget, imageTopology);
                        //转成PDF
                        DocumentHelper.SaveAsPdf(ProjectInfo.ProjectPath + @"\~Slave_" + strNodeId.ToString() + ".pdf");
                    }
                }
            }

            //合并报表
            string targetDocument = ProjectInfo.ProjectPath + @"\Report.pdf";
            // Gathers the master and slave PDFs by their "~" prefix. The "*.pdf" deletion at the
            // start of the click removed leftovers from earlier runs, including an old Report.pdf.
            string[] files = Directory.GetFiles(ProjectInfo.ProjectPath + "\\", "~*.pdf",
                        SearchOption.TopDirectoryOnly);
            // Report.pdf has no "~" prefix, so the cleanup that follows keeps it.
            DocumentHelper.Merger(files, targetDocument);

            //删除临时报表文件
            DocumentHelper.DeleteDocument(ProjectInfo.ProjectPath + "\\", "~*.pdf");
            DocumentHelper.DeleteDocument(ProjectInfo.ProjectPath + "\\", "~*.tmp");
            
            // The wait form is closed before the preview, because ShowDialog blocks until the
            // preview window is closed.
            if (this.splashScreenManager.IsSplashFormVisible)
            {
                this.splashScreenManager.CloseWaitForm();
            }

            //打开报表
            PrintPreviewForm printPreviewForm = new PrintPreviewForm();
            printPreviewForm.ShowDialog();
        }

        /// <summary>
        /// Fills the slave template for the one slave whose station address text equals strNodeId.
        /// The steps are: copy, load, remove the rows of unticked sections, write the row labels,
        /// then find the node and write its values. Rows are found by their placeholder text, so
        /// the deletions run before InsertValue replaces those placeholders.
        /// </summary>
        private void MakeDocSlave(string strNodeId, string templetDoc, string targetDoc, Image imageTopology)
        {
            //копируем шаблон документа в рабочую папку
            DocumentHelper.CopyFile(templetDoc, targetDoc);
            //Delete residual so as pdf no plaint txt when document print
            DocumentHelper.DeleteWordTempFile(templetDoc);
            //Load document which maked by copy
            DocumentHelper.LoadDocx(targetDoc);

            //Init Commands, delete row                
            if (!checkEdit_InitCommands.Checked)
                DocumentHelper.DeleteTableRow("{@key_9}");

            //I/O Mapping, delete row                   
            if (!checkEdit_Slave_IOMapping.Checked)
                DocumentHelper.DeleteTableRow("{@key_7}");

            //Distributed Clock, delete row                
            if (!checkEdit_DistributedClock.Checked)
                DocumentHelper.DeleteTableRow("{@key_8}");

            //Grid, delete rows                
            if (!checkEdit_Slave_General.Checked)
                DocumentHelper.DeleteTableRow("{@key_1}", 6);

            //Grid是否空表
            if (checkEdit_Slave_General.Checked)
            {
                // Labels for the six general rows. These are the same six rows that the count of 6
                // above removes when General is unticked.
                DocumentHelper.InsertValue("{@key_1}", "Unit Name");
                DocumentHelper.InsertValue("{@key_2}", "Description");
                DocumentHelper.InsertValue("{@key_3}", "Vendor");
                DocumentHelper.InsertValue("{@key_4}", "Product Code");
                DocumentHelper.InsertValue("{@key_5}", "Revision Number");
                DocumentHelper.InsertValue("{@key_6}", "Node ID");
            }

            //I/O Mapping is not empty
            if (checkEdit_Slave_IOMapping.Checked)
            {
                DocumentHelper.InsertValue("{@key_7}", "I/O Mapping");
            }

            //Distributed Clock is not empty
            if (checkEdit_DistributedClock.Checked)
            {
                DocumentHelper.InsertValue("{@key_8}", "Distributed Clock");
            }

            //Init Commands is not empty
            if (checkEdit_InitCommands.Checked)
            {
                DocumentHelper.InsertValue("{@key_9}", "Init Commands");
            }

            //遍历节点，找到指定的Slave节点，从节点信息中提取需要的内容
            BaseOperator baseOperator = ProjectInfo.GetOperator();
            // Node ids are searched for the slave with this address. The string comparison matches
            // "1001" to "1001", and the break at the end stops at the first match.
            List<int> nodeids = baseOperator.GetAllNodeId();
            foreach (var nodeid in nodeids)
            {
                NodeInfo nodeInfo = baseOperator.GetNode(nodeid);

                if (nodeInfo.IsMaster == false)
                {
                    string strStationAddress = ((ModuleECAT)nodeInfo.CpuModule.ModuleBase).StationAddress.ToString();
                    if (strStationAddress == strNodeId)
                    {
                        // The INI name is "~" plus the module's CreateTime in the project folder.
                        // GetEcatDbPath is given this path before the INI is opened on it.
                        string path = ProjectInfo.ProjectPath + "\\" + '~' + nodeInfo.CpuModule.CreateTime + ".ini";
                        ProjectInfo.GetEcatDbPath(path);
                        Delta.IO.Ini ini = new Delta.IO.Ini(path, (Encoding)null, true);

                        // Missing keys fall back to an empty string, or to 0 for the numbers.
                        string strUnitName = ini.ReadString("Device", "Type", "", 1024);
                        string strDescription = ini.ReadString("Device", "Name", "", 1024);
                        string strVendor = ini.ReadString("Vendor", "Name", "");
                        int valueProductCode = ini.ReadInteger("Device", "ProductCode", 0);
                        int valueRevisionNumber = ini.ReadInteger("Device", "RevisionNo", 0);

                        // With Topology unticked, both the picture placeholder and its title are
                        // blanked rather than removed.
                        if (!checkEdit_Topology.Checked)
                        {
                            DocumentHelper.InsertValue("{@Picture1}", "");
                            DocumentHelper.InsertValue("{@title_Picture}", "");
                        }
                        else
                        {
                            DocumentHelper.InsertValue("{@title_Picture}", "EtherCAT Configuration Diagram");
                            DocumentHelper.InsertPicture("{@Picture1}", imageTopology, 1);
                        }

                        // For example, a device type "XY" at station 1001 gives the title "Slave -
                        // XY[1001]" and the unit name "XY[1001]".
                        DocumentHelper.InsertValue("{@title_Grid}", "Slave - " + strUnitName + "[" + strNodeId + "]");
                        DocumentHelper.InsertValue("{@value_1}", strUnitName + "[" + strNodeId + "]");
                        DocumentHelper.InsertValue("{@value_2}", strDescription);
                        DocumentHelper.InsertValue("{@value_3}", strVendor);
                        // Shows the number in hex and decimal, for example 4660 becomes "0x1234
                        // (4660)". A missing key prints "0x0 (0)".
                        DocumentHelper.InsertValue("{@value_4}", "0x" + valueProductCode.ToString("X") + " (" + valueProductCode.ToString() + ")");
                        DocumentHelper.InsertValue("{@value_5}", "0x" + valueRevisionNumber.ToString("X") + " (" + valueRevisionNumber.ToString() + ")");
                        DocumentHelper.InsertValue("{@value_6}", strNodeId);


                        // TxPdo (IN) lines come first, then RxPdo (OUT). Each call restarts its
                        // offset at 0, so inputs and outputs are counted separately.
                        string strIOMapping = string.Empty;
                        strIOMapping = GetSlaveIOMapping(PdoType.TxPdo, ini, strNodeId);
                        strIOMapping += GetSlaveIOMapping(PdoType.RxPdo, ini, strNodeId);
                        DocumentHelper.InsertValue("{@value_7}", strIOMapping);

                        // The Distributed Clock value is the first master's cycle time, not a
                        // slave setting. If no master node exists, {@value_8} is left as it is.
                        BaseOperator baseOperator2 = ProjectInfo.GetOperator();
                        List<int> nodeids2 = baseOperator2.GetAllNodeId();
                        foreach (var nodeid2 in nodeids2)
                        {
                            NodeInfo nodeInfo2 = baseOperator2.GetNode(nodeid2);
                            if (nodeInfo2.IsMaster == true)
                            {
                                string DistributedClock = ((NodeECAT)nodeInfo2.NodeBase).CycleTimeUs.ToString() + " us";
                                DocumentHelper.InsertValue("{@value_8}", DistributedClock);
                                break;
                            }
                        }

                        DocumentHelper.InsertValue("{@value_9}", GetSlaveInitCmd((ModuleECAT)nodeInfo.CpuModule.ModuleBase, ini));

                        break;
                    }
                }
            }

        }



        /// <summary>
        /// Fills the master template in the same copy-then-load order as the slave report. It sets
        /// the title, then the topology picture, then the general rows, then the I/O mapping row.
        /// </summary>
        private void MakeDocMaster(string templetDoc, string targetDoc, Image imageTopology)
        {
            //copy document file template to folder of project
            DocumentHelper.CopyFile(templetDoc, targetDoc);
            //Delete residual so as pdf no plaint txt when document print
            DocumentHelper.DeleteWordTempFile(templetDoc);
            //Load document which maked by copy
            DocumentHelper.LoadDocx(targetDoc);

            ////title of grid
            DocumentHelper.InsertValue("{@title_Grid}", "Master");

            // As in the slave report, an unticked Topology blanks the picture placeholder and its
            // title instead of deleting them.
            if (!checkEdit_Topology.Checked)
            {
                DocumentHelper.InsertValue("{@Picture1}", "");
                DocumentHelper.InsertValue("{@title_Picture}", "");
            }
            else
            {
                DocumentHelper.InsertValue("{@title_Picture}", "Topology");
                DocumentHelper.InsertPicture("{@Picture1}", imageTopology);
            }

            //tile of content
            if (!checkEdit_Master_General.Checked && !checkEdit_IOMapping.Checked)
            {
                // The grid title set above is itself the text "Master", so this replacement clears
                // it when neither master section is ticked.
                DocumentHelper.InsertValue("Master", "");
            }

            //grid, 若数据都未选中，则删除该行
            if (!checkEdit_Master_General.Checked)
            {
                // Runs three times with the same arguments, once for each general row key_1 to
                // key_3 that would otherwise be labelled below.
                for (int i = 3; i > 0 ; i--)
                {
                    DocumentHelper.DeleteTableRow(0, 0);
                }
            }  
            else
            {
                DocumentHelper.InsertValue("{@key_1}", "Unit Name");
                DocumentHelper.InsertValue("{@key_2}", "Cycle Time");
                DocumentHelper.InsertValue("{@key_3}", "Model Name");

                BaseOperator baseOperator = ProjectInfo.GetOperator();
                List<int> nodeids = baseOperator.GetAllNodeId();
                foreach (var nodeid in nodeids)
                {
                    NodeInfo nodeInfo = baseOperator.GetNode(nodeid);
                    if (nodeInfo.IsMaster == true)
                    {
                        // Cycle time is taken from the first master node found, for example 1000
                        // gives "1000 us". With no master node, {@value_2} is left unfilled.
                        string strCycleTime = ((NodeECAT)nodeInfo.NodeBase).CycleTimeUs.ToString() + " us";
                        DocumentHelper.InsertValue("{@value_2}", strCycleTime);
                        break;
                    }
                }
                DocumentHelper.InsertValue("{@value_1}", "CONTOSO_ECAT_Master");
                // The model name comes from the master node's CPU module.
                DocumentHelper.InsertValue("{@value_3}", baseOperator.GetMasterNode().CpuModule.Name);
            }
    
            //I/O Mapping
            if (!checkEdit_IOMapping.Checked)
            {
                // The I/O row is found by its placeholder, so this deletion must run while
                // "{@key_4}" is still in the document.
                DocumentHelper.DeleteTableRow("{@key_4}");
            }  
            else
            {
                DocumentHelper.InsertValue("{@key_4}", "I/O Mapping");
                DocumentHelper.InsertValue("{@value_4}", GetMasterIOMapping());
            }
        }

        /// <summary>
        /// Writes one text line per entry in the I/O symbol table, with all inputs (TxPdo) first
        /// and then all outputs (RxPdo). Entries of any other type are left out. The order within
        /// each group follows the dictionary's enumeration. Fields are joined by spaces: hardware,
        /// data type, direction with offset, byte size, symbol, comment.
        /// </summary>
        private string GetMasterIOMapping()
        {
            List<IOMappingInfo> LstAllIoMapping = new List<IOMappingInfo>();
            //取出idsp中所有的ECAT类型主站下的IO映射
            LstAllIoMapping = TagForIsp.IoMappingDic.Values.ToList();
            List<IOMappingInfo> LstMasterInput = LstAllIoMapping.Where(x => x.Type == PdoType.TxPdo).ToList();
            List<IOMappingInfo> LstMasterOutput = LstAllIoMapping.Where(x => x.Type == PdoType.RxPdo).ToList();
            string strinput = string.Empty;
            // Offset is a running byte count within one direction. Sizes of 16, 8 and 32 bits give
            // offsets 0, 2 and 3. BitLen / 8 is integer division, so a 4-bit entry adds 0.
            int offset = 0;
            foreach (var item in LstMasterInput)
            {
                string strHardware = item.DeviceName + "[" + item.StationAddress.ToString() + "]" + "." + item.Name;
                string strDataType = item.DataType;
                string strDirection = item.Type == PdoType.TxPdo ? "IN" : "OUT";
                int valueOffset = item.BitLen / 8;
                string strSymbol = item.Symbol;
                string strComment = item.Comment;
                strinput = strinput + strHardware + " ";
                strinput = strinput + strDataType + " ";
                strinput = strinput + strDirection + ": " + offset.ToString() + " ";
                strinput = strinput + valueOffset.ToString() + " ";
                strinput = strinput + strSymbol + " ";
                strinput = strinput + strComment + " ";
                strinput = strinput + "\n";
                offset = offset + valueOffset;
            }
            // Reset so output offsets count from 0 independently of the inputs.
            offset = 0;
            foreach (var item in LstMasterOutput)
            {
                string strHardware = item.DeviceName + "[" + item.StationAddress.ToString() + "]" + "." + item.Name;
                string strDataType = item.DataType;
                string strDirection = item.Type == PdoType.TxPdo ? "IN" : "OUT";
                int valueOffset = item.BitLen / 8;
                string strSymbol = item.Symbol;
                string strComment = item.Comment;
                strinput = strinput + strHardware + " ";
                strinput = strinput + strDataType + " ";
                strinput = strinput + strDirection + ": " + offset.ToString() + " ";
                strinput = strinput + valueOffset.ToString() + " ";
                strinput = strinput + strSymbol + " ";
                strinput = strinput + strComment + " ";
                strinput = strinput + "\n";
                offset = offset + valueOffset;
            }
            return strinput;
        }

        /// <summary>
        /// Lists the entries of every PDO of one direction for one slave, read from the device INI.
        /// Section names in Device/TxPdoSections or Device/RxPdoSections are comma-separated. An
        /// empty list splits into a single empty name.
        /// </summary>
        private string GetSlaveIOMapping(PdoType type, Delta.IO.Ini ini, string strNodeId)
        {
            string strResult = string.Empty;
            string strPdoSections = type == PdoType.TxPdo ? "TxPdoSections" : "RxPdoSections";
            string m_strPdoSections = ini.ReadString("Device", strPdoSections, "", 1024);
            string[] pdoSectionPaths = m_strPdoSections.Split(',');
            // Running byte offset across all PDOs of this direction. Entries of 16 and 32 bits
            // give offsets 0 and 2 with sizes 2 and 4.
            float offset = 0;
            string strDeviceType = ini.ReadString("Device", "Type", "", 1024);
            foreach (string pdoPath in pdoSectionPaths)
            {
                // A PDO with no "Sm" key reads the default "-1", meaning it is not assigned to a
                // sync manager, and is skipped.
                string smIndex = ini.ReadString(pdoPath, "Sm", "-1");
                if (smIndex == "-1")
                    continue;
                // Only PDOs on the SM_INPUT or SM_OUTPUT sync managers are listed, and either one
                // is accepted for either direction.
                if (smIndex == SlaveConfigForm.SM_INPUT || smIndex == SlaveConfigForm.SM_OUTPUT)
                {
                    // Any symbol containing "Remove" anywhere hides that PDO. The same check is
                    // made below for each entry.
                    if (ini.ReadString(pdoPath, "Symbol", "").Contains("Remove"))
                        continue;
                    string m_strPdoName = ini.ReadString(pdoPath, "Name", "");
                    int pdoIndex = ini.ReadInteger(pdoPath, "Index", -1);
                    string[] entryPaths = ini.ReadString(pdoPath, "EntrySections", "", 1024).Split(',');
                    foreach (var entryPath in entryPaths)
                    {
                        if (ini.ReadString(entryPath, "Symbol", "").Contains("Remove"))
                            continue;
                        int m_entryIndex = ini.ReadInteger(entryPath, "Index", -1);
                        int m_entrySubIndex = ini.ReadInteger(entryPath, "SubIndex", -1);
                        // The division is done on ints before the result becomes a float, so 12
                        // bits gives 1 and 16 bits gives 2.
                        float flBitLen = ini.ReadInteger(entryPath, "BitLen", 0) / 8;
                        string strDataType = ini.ReadString(entryPath, "DataType", "");
                        string strL2Name = ini.ReadString(entryPath, "name", "");
                        //Grid Hardware
                        string strHardware = strDeviceType + "[" + strNodeId + "]" + "." + m_strPdoName + "." + strL2Name;
                        //比较是输入还是输出
                        string strDirection = type == PdoType.TxPdo ? "IN" + ": " : "OUT" + ": ";
                        //绑定变量 symbol
                        string key = strNodeId.ToString() + '.' + pdoIndex.ToString() + '.' + m_entryIndex.ToString() + '.' + m_entrySubIndex.ToString();
                        // A gap entry (index 0) has no row in the I/O mapping table: its symbol and comment stay empty.
                        TagForIsp.IoMappingDic.TryGetValue(key, out IOMappingInfo ioMappingInfo);
                        // Any key missing from the table leaves the symbol and comment null.
                        // String concatenation writes null as empty text.
                        string strSymbol = ioMappingInfo?.Symbol;
                        //comment
                        string strComment = ioMappingInfo?.Comment;

                        strResult = strResult + strHardware + " ";
                        strResult = strResult + strDataType + " ";
                        strResult = strResult + strDirection + offset.ToString() + " ";
                        strResult = strResult + flBitLen.ToString() + " ";
                        strResult = strResult + strSymbol + " ";
                        strResult = strResult + strComment + " ";
                        strResult = strResult + "\n";

                        offset = offset + flBitLen;
                    }

                }
            }
            return strResult;
        }

        /// <summary>
        /// Writes one text line per init command of a slave. Each line holds the transition, "CoE",
        /// the index and subindex, the value, the comment, "RW" and the section name. Commands come
        /// from the comma-separated Device/InitCmdSections list, and a blank list returns an empty
        /// string at once.
        /// </summary>
        private string GetSlaveInitCmd(ModuleECAT moduleECAT, Delta.IO.Ini DeviceIni)
        {
            string strInitCmdTemp = string.Empty;
            string strInitCmdSections = DeviceIni.ReadString("Device", "InitCmdSections", "", 1000);
            //檢查InitCmdSections 是否有內容
            if (string.IsNullOrWhiteSpace(strInitCmdSections))
            {
                return "";
            }
            string[] initCmdSection = strInitCmdSections.Split(',');
            for (int i = 0; i < initCmdSection.Length; i++)
            {
                // Commands whose symbol contains "Remove" are left out.
                if (DeviceIni.ReadString(initCmdSection[i], "Symbol", "", 1000).Contains("Remove"))
                    continue;
                int index = DeviceIni.ReadInteger(initCmdSection[i], "Index", -1);
                int subindex = DeviceIni.ReadInteger(initCmdSection[i], "SubIndex", -1);
                String transition = DeviceIni.ReadString(initCmdSection[i], "Transition", "", 1000);
                // Transition codes are replaced in the order PS, SO, IP, SP, OS within the same
                // string. For example, "IP, PS" becomes "Init->Pre-Op, Pre-Op->Safe-Op".
                if (transition.Contains("PS"))
                {
                    transition = transition.Replace("PS", "Pre-Op->Safe-Op");
                }
                if (transition.Contains("SO"))
                {
                    transition = transition.Replace("SO", "Safe-Op->Op");
                }
                if (transition.Contains("IP"))
                {
                    transition = transition.Replace("IP", "Init->Pre-Op");
                }
                if (transition.Contains("SP"))
                {
                    transition = transition.Replace("SP", "Safe-Op->Pre-Op");
                }
                if (transition.Contains("OS"))
                {
                    transition = transition.Replace("OS", "Op->Safe-Op");
                }
                // Trailing spaces are trimmed first, then trailing commas. So a list ending in ",
                // " loses both the space and the comma.
                transition = transition.TrimEnd(' ');
                transition = transition.TrimEnd(',');
                string strValue = DeviceIni.ReadString(initCmdSection[i], "Data", "", 1000);
                string dataType = DeviceIni.ReadString(initCmdSection[i], "Type", "", 1000);
                int slotIndex = DeviceIni.ReadInteger(initCmdSection[i], "Slot", -1);
                Dictionary<string, string> enumDestInfoList = new Dictionary<string, string>();
                // An enum table is only looked up when the command names a data type. Slot -1
                // means the device itself, which is found in the ESI by matching revision and
                // product code. Any other slot uses that slot's module, but only if the slot
                // exists and is not empty. Any failed step leaves the table empty, and the value
                // is then printed as converted.
                if (!string.IsNullOrWhiteSpace(dataType))
                {
                    if (slotIndex == -1)
                    {
                        enumDestInfoList =
                                    moduleECAT.Esi.Devices
                                    .FirstOrDefault(x => x.RevisionNo == moduleECAT.Device.RevisionNo && x.ProductCode == moduleECAT.Device.ProductCode)
                                    ?.Profile.DataTypes.FirstOrDefault(x => x.Name == dataType)?.enumInfo
                                    ?? new Dictionary<string, string>();
                    }
                    else
                    {
                        SlotInfo slotInfo = moduleECAT.Slots.SlotList.FirstOrDefault(x => x.SlotIndex == slotIndex);
                        if (slotInfo != null && slotInfo.Empty == false)
                        {
                            enumDestInfoList =
                                        moduleECAT.GetModuleType(slotInfo)
                                        ?.Profile.DataTypes.FirstOrDefault(x => x.Name == dataType)?.enumInfo
                                        ?? new Dictionary<string, string>();
                        }
                    }
                }

                if (!string.IsNullOrWhiteSpace(strValue))
                {
                    // The raw data text is converted according to the data type, then turned back
                    // into text for printing.
                    strValue = Delta.ESIPaser.Utility.GetValueFromDataType(dataType, strValue).ToString();
                }
                else
                {
                    strValue = string.Empty;
                }
                // For enum types the numeric value selects the display text by its Enum number;
                // a number not in the enum is printed as is. Leading zeros are stripped first,
                // e.g. "002" becomes "2"; "000" becomes "0".
                if (enumDestInfoList.Any())//為不為0
                {
                    strValue = strValue.TrimStart('0');//移除0
                    if (strValue == string.Empty)//for unsigned
                    {
                        strValue = "0";
                    }
                    int number;
                    // If parsing fails, number stays 0 and the text of Enum 0 is used.
                    int.TryParse(strValue, out number);
                    // Keys are compared as decimal text. With a table {"0":"Off","1":"On"}, the
                    // value "001" becomes "1" and prints "On".
                    strValue = enumDestInfoList.TryGetValue(number.ToString(), out string text) ? text : strValue;
                }
                string strComment = DeviceIni.ReadString(initCmdSection[i], "Comment", "", 1000);
                strInitCmdTemp = strInitCmdTemp + transition + " ";
                strInitCmdTemp = strInitCmdTemp + "CoE" + " ";
                // Index is printed in upper-case hex, and subindex in hex padded to three digits.
                // For example, index 24672 with subindex 16 gives "0x6060:010".
                strInitCmdTemp = strInitCmdTemp + "0x" + Convert.ToString(index, 16).ToUpper() + ":" + Convert.ToString(subindex, 16).ToUpper().PadLeft(3, '0') + " ";
                strInitCmdTemp = strInitCmdTemp + strValue + " ";
                strInitCmdTemp = strInitCmdTemp + strComment + " ";
                // Every command is printed with the fixed access "RW" and the fixed service "CoE".
                strInitCmdTemp = strInitCmdTemp + "RW" + " ";
                strInitCmdTemp = strInitCmdTemp + initCmdSection[i] + " ";
                strInitCmdTemp = strInitCmdTemp + "\n";
            }
            return strInitCmdTemp;
        }

        private void simpleButton_Cancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Sets both master section boxes to the group state. Their own handlers then see both
        /// boxes agree and set the group to the value it already has.
        /// </summary>
        private void checkEdit_MasterConfiguration_CheckedChanged(object sender, EventArgs e)
        {
            if (this.checkEdit_MasterConfiguration.Checked)
            {
                checkEdit_Master_General.Checked = true;
                checkEdit_IOMapping.Checked = true;
            }
            else
            {
                checkEdit_Master_General.Checked = false;
                checkEdit_IOMapping.Checked = false;
            }
            FoolproofPrintButton();
        }

        /// <summary>
        /// Sets all four slave section boxes to the group state, in the same way as the master
        /// group.
        /// </summary>
        private void checkEdit_SlaveConfiguration_CheckedChanged(object sender, EventArgs e)
        {
            if (this.checkEdit_SlaveConfiguration.Checked)
            {
                checkEdit_Slave_General.Checked = true;
                checkEdit_Slave_IOMapping.Checked = true;
                checkEdit_DistributedClock.Checked = true;
                checkEdit_InitCommands.Checked = true;
            }
            else
            {
                checkEdit_Slave_General.Checked = false;
                checkEdit_Slave_IOMapping.Checked = false;
                checkEdit_DistributedClock.Checked = false;
                checkEdit_InitCommands.Checked = false;
            }
            FoolproofPrintButton();
            
        }

        /// <summary>
        /// The group box follows its children. If both are ticked the group is ticked, and if both
        /// are clear it is cleared. A mix leaves the group as it was, so unticking one of two
        /// ticked boxes keeps the group ticked.
        /// </summary>
        private void checkEdit_Master_General_CheckedChanged(object sender, EventArgs e)
        {
            if (this.checkEdit_Master_General.Checked && this.checkEdit_IOMapping.Checked)
            {
                this.checkEdit_MasterConfiguration.Checked = true;
            }
            else if (!this.checkEdit_Master_General.Checked && !this.checkEdit_IOMapping.Checked)
            {
                this.checkEdit_MasterConfiguration.Checked = false;
            }
            FoolproofPrintButton();
        }

        private void checkEdit_IOMapping_CheckedChanged(object sender, EventArgs e)
        {
            if (this.checkEdit_Master_General.Checked && this.checkEdit_IOMapping.Checked)
            {
                this.checkEdit_MasterConfiguration.Checked = true;
            }
            else if (!this.checkEdit_Master_General.Checked && !this.checkEdit_IOMapping.Checked)
            {
                this.checkEdit_MasterConfiguration.Checked = false;
            }
            FoolproofPrintButton();
        }

        /// <summary>
        /// The same rule applies to the four slave boxes: all ticked sets the group, none ticked
        /// clears it, and any mix leaves it unchanged.
        /// </summary>
        private void checkEdit_Slave_General_CheckedChanged(object sender, EventArgs e)
        {
            if (this.checkEdit_Slave_General.Checked && this.checkEdit_Slave_IOMapping.Checked && this.checkEdit_DistributedClock.Checked && this.checkEdit_InitCommands.Checked)
            {
                this.checkEdit_SlaveConfiguration.Checked = true;
            }
            else if (!this.checkEdit_Slave_General.Checked && !this.checkEdit_Slave_IOMapping.Checked && !this.checkEdit_DistributedClock.Checked && !this.checkEdit_InitCommands.Checked)
            {
                this.checkEdit_SlaveConfiguration.Checked = false;
            }
            FoolproofPrintButton();
        }

        private void checkEdit_Slave_IOMapping_CheckedChanged(object sender, EventArgs e)
        {
            if (this.checkEdit_Slave_General.Checked && this.checkEdit_Slave_IOMapping.Checked && this.checkEdit_DistributedClock.Checked && this.checkEdit_InitCommands.Checked)
            {
                this.checkEdit_SlaveConfiguration.Checked = true;
            }
            else if (!this.checkEdit_Slave_General.Checked && !this.checkEdit_Slave_IOMapping.Checked && !this.checkEdit_DistributedClock.Checked && !this.checkEdit_InitCommands.Checked)
            {
                this.checkEdit_SlaveConfiguration.Checked = false;
            }
            FoolproofPrintButton();
        }

        private void checkEdit_DistributedClock_CheckedChanged(object sender, EventArgs e)
        {
            if (this.checkEdit_Slave_General.Checked && this.checkEdit_Slave_IOMapping.Checked && this.checkEdit_DistributedClock.Checked && this.checkEdit_InitCommands.Checked)
            {
                this.checkEdit_SlaveConfiguration.Checked = true;
            }
            else if (!this.checkEdit_Slave_General.Checked && !this.checkEdit_Slave_IOMapping.Checked && !this.checkEdit_DistributedClock.Checked && !this.checkEdit_InitCommands.Checked)
            {
                this.checkEdit_SlaveConfiguration.Checked = false;
            }
            FoolproofPrintButton();
        }

        private void checkEdit_InitCommands_CheckedChanged(object sender, EventArgs e)
        {
            if (this.checkEdit_Slave_General.Checked && this.checkEdit_Slave_IOMapping.Checked && this.checkEdit_DistributedClock.Checked && this.checkEdit_InitCommands.Checked)
            {
                this.checkEdit_SlaveConfiguration.Checked = true;
            }
            else if (!this.checkEdit_Slave_General.Checked && !this.checkEdit_Slave_IOMapping.Checked && !this.checkEdit_DistributedClock.Checked && !this.checkEdit_InitCommands.Checked)
            {
                this.checkEdit_SlaveConfiguration.Checked = false;
            }
            FoolproofPrintButton();
        }


        /// <summary>
        /// Topology has no group box, so its change only affects whether Print is enabled.
        /// </summary>
        private void checkEdit_Topology_CheckedChanged(object sender, EventArgs e)
        {
            FoolproofPrintButton();
        }

        /// <summary>
        /// Print is enabled when any of the nine boxes is ticked. A group box can only be ticked
        /// while all its children are, so the children alone decide the result.
        /// </summary>
        private void FoolproofPrintButton()
        {
            if (checkEdit_Topology.Checked || checkEdit_MasterConfiguration.Checked || checkEdit_SlaveConfiguration.Checked
                    || checkEdit_Master_General.Checked || checkEdit_IOMapping.Checked 
                    || checkEdit_Slave_General.Checked || checkEdit_Slave_IOMapping.Checked || checkEdit_DistributedClock.Checked || checkEdit_InitCommands.Checked)
            {
                this.btnPrint.Enabled = true;
            }
            else
            {
                this.btnPrint.Enabled = false;
            }
        }

        /// <summary>
        /// Escape closes the form, just as Cancel does.
        /// </summary>
        private void PrintForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Escape)
                this.Close();
        }

    }
}
