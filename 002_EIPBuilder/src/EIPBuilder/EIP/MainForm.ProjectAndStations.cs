/*
 * Saves, loads and packages the EtherCAT side of an EIP project, and adds or inserts stations in
 * its network. Saving writes the topology, tag and version files plus one ESI ini per module into
 * the project folder, then packs them with 7z and puts a header in front. Loading reverses this:
 * it restores a working "~" copy of each ini, attaches ESI files and checks that every filled
 * slot's module is known. Each station method runs the same steps: create the node through
 * Operator, name it, register Tx/Rx I/O mapping from the CPU module's working ini, set up its
 * slots, refresh the views, then call the operator's matching End method. ProjectInfo.IsOperated
 * acts as the unsaved-changes flag, and a list of observers can react before upload or download
 * and can stop monitoring.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Skins;
using DevExpress.UserSkins;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraBars.Docking2010.Views;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraTab;
using EIPBuilder.Forms;
using EIPBuilder.NetworkNode;
using EIPBuilder.Utility;
using ECATBuilder;
using ECATBuilder.Communication;
using Delta.ESIPaser;
using Delta.IO;
using DevExpress.XtraSplashScreen;
using Resource.Resx;
using File = System.IO.File;



namespace EIPBuilder.EIP
{
    public partial class MainForm : XtraForm, IMainForm_Subject
    {
        /// <summary>
        /// Builds the packed project file named ProjectName + ECAT_UI_FILE_EXT in the project
        /// folder. Returns false with a localized errorMsg at the first step that fails, so a
        /// failure can leave earlier files written.
        /// </summary>
        public bool CreateECATProject(ref string errorMsg)
        {
            // Lets an open slave editor push its pending edits into the model first, so the files
            // written next contain them.
            if (m_nwForm.EcatSlaveForm != null)
                m_nwForm.EcatSlaveForm.CallBeforeSave();
            // Writes the loose files (topology, per-module inis, tags, version) that
            // GetCompressFiles collects for the archive.
            if (!CreateSaveFiles(ref errorMsg))
                return false;
            //=== Compress File ==================================  
            string ecatUIFilePath = ProjectInfo.ProjectPath + @"\" + ProjectInfo.ProjectName + ProjectInfo.ECAT_UI_FILE_EXT;
            // The list matches what CreateSaveFiles just wrote, so the archive holds the current
            // state of each file.
            List<string> compressFilesList = GetCompressFiles();
            if (!Compression.Compress7z(ecatUIFilePath, compressFilesList.ToArray()))
            {
                // The error text is a localized "save failed" prefix, then ": ", then the specific
                // reason.
                errorMsg = MultiLanguage.GetString("ECATLang", "SaveFail") + ": "
                    + MultiLanguage.GetString("ECATLang", "CompressECATProjFail");
                return false;
            }
            //=== Add Header ==========================
            try
            {
                // The archive is read back whole so the header can be built from its bytes and
                // written in front of them.
                byte[] compressData = File.ReadAllBytes(ecatUIFilePath);
                // The output is [header][compressed archive], and the header is computed over the
                // compressed bytes it precedes. The file is then overwritten in place.
                byte[] data = ECATCommunication.FormatHeader("ECAT_PROJECT", compressData).Concat(compressData).ToArray();
                File.WriteAllBytes(ecatUIFilePath, data);
            }
            catch (Exception e)
            {
                // File read or write errors are turned into the same "save failed" message, using
                // the exception text as the reason.
                errorMsg = MultiLanguage.GetString("ECATLang", "SaveFail") + ": "
                     + e.Message;
                return false;
            }
            return true;
        }
        //--------------------------------------------
        private List<string> GetCompressFiles()
        {
            // Collects absolute paths in this order: topology file, tag file, one
            // "<CreateTime>.ini" per module except the root, and the version file.
            List<string> compressFilesList = new List<string>();
            string network = ProjectInfo.ProjectPath + @"\" + ProjectInfo.ECAT_NETWORK;
            string tag = ProjectInfo.ProjectPath + @"\" + ProjectInfo.ECAT_TAG;
            compressFilesList.Add(network);
            compressFilesList.Add(tag);
            // The root module is the one whose PreviousInfo is null. It gets no ini of its own and
            // is taken out of the list before the per-module paths are built.
            List<ModuleInfo> list = ProjectInfo.GetOperator().GetAllModuleInfoList(true);
            int itemIndex = list.FindIndex(x => (x.ModuleBase as ModuleECAT).PreviousInfo == null);
            list.RemoveAt(itemIndex);
            foreach (ModuleInfo module in list)
            {
                string createTime = module.CreateTime;
                // Each module's ini is named by its CreateTime, which serves as the module's file
                // key in the project folder. An example is "<ProjectPath>\<CreateTime>.ini".
                string esiIniPath = ProjectInfo.ProjectPath + @"\" + createTime + ".ini";
                compressFilesList.Add(esiIniPath);
            }
            string ecatVersion = ProjectInfo.ProjectPath + @"\" + ProjectInfo.ECAT_VERSION;
            compressFilesList.Add(ecatVersion);
            return compressFilesList;
        }
        //--------------------------------------------        
        public bool CreateEcatEni(ref string errorMsg)
        {            
            // Generates the ENI XML at a fixed place under EcatProjectPath. Any failure here stops
            // the method before compression.
            string eniOutputPath = ProjectInfo.EcatProjectPath + @"\ENIBuilder\ENI\eni.xml";
            if (!m_nwForm.GenerateEni(eniOutputPath))
            {
                errorMsg = MultiLanguage.GetString("ECATLang", "GenENIFail");
                return false;
            }
            // The compressed ENI goes to a fixed temp file, which is reused on every call and then
            // read back whole.
            string tempCompressFile = ProjectInfo.EcatProjectPath + @"\ECATTEMP\Temp_CompressFile";
            if (!Compression.Compress(eniOutputPath, tempCompressFile))
            {
                errorMsg = MultiLanguage.GetString("ECATLang", "CompressENIFail");
                return false;
            }
            byte[] compressData = File.ReadAllBytes(tempCompressFile);
            byte[] data = null;
            //=== Get ECAT Net Cycle Time --------------------------
            ushort cycleTime = 2000; 
            // Uses the cycle time of the first node flagged as master. If no node is the master,
            // the 2000 µs default stays. For example, a master with CycleTimeUs 1000 puts 1000
            // into the header.
            NetworkNode.BaseOperator Operator = ProjectInfo.GetOperator();
            foreach (int nodeID in Operator.GetAllNodeId())
            {
                NodeInfo node = Operator.GetNode(nodeID);
                if (node.IsMaster)
                {
                    // CycleTimeUs is cast to the ushort that FormatHeader takes here.
                    cycleTime = (ushort)((node.NodeBase as NodeECAT).CycleTimeUs);
                    break;
                }
            }
            //--------------------------------------------
            data = ECATCommunication.FormatHeader(cycleTime, compressData).Concat(compressData).ToArray();
            // Writes [header with cycle time][compressed ENI] to ProjectName + ECAT_ENI_EXT in the
            // project folder. Errors from this write are not caught and pass to the caller.
            File.WriteAllBytes(ProjectInfo.ProjectPath + @"\" + ProjectInfo.ProjectName + ProjectInfo.ECAT_ENI_EXT, data);
            return true;
        }
        //--------------------------------------------  
        private bool CreateSaveFiles(ref string errorMsg)
        {
            // Saves the topology first, then promotes the module inis, then the tags, then the
            // version info. The first failure returns with a localized reason.
            string networkFilePath = ProjectInfo.ProjectPath + @"\" + ProjectInfo.ECAT_NETWORK;
            if (!Operator.Save(networkFilePath, false))
            {
                errorMsg = MultiLanguage.GetString("ECATLang", "SaveFail") + ": "
                    +  MultiLanguage.GetString("ECATLang", "SaveTopologyFail");
                return false;
            }
            // SaveEsiIni copies each working "~" ini over its saved counterpart, so unsaved ini
            // edits only reach the saved files at this point.
            if (!SaveEsiIni())
            {
                errorMsg = MultiLanguage.GetString("ECATLang", "SaveFail") + ": "
                    + MultiLanguage.GetString("ECATLang", "SaveESIIniFail");
                return false;
            }
            if (!TagForIsp.Save(ProjectInfo.ProjectPath + @"\" + ProjectInfo.ECAT_TAG, false))
            {
                errorMsg = MultiLanguage.GetString("ECATLang", "SaveFail") + ": "
                     + MultiLanguage.GetString("ECATLang", "SaveECATTagFail");
                return false;
            }

            // The version file is written last and its result is not checked, so this step never
            // makes the method fail.
            ECATProjectInfo.WriteVersionInfo(ProjectInfo.ProjectPath + @"\" + ProjectInfo.ECAT_VERSION);
            return true;
        }
        //--------------------------------------------
        public bool LoadSaveFiles(ref string errorMsg)
        {
            // Loads in the reverse order of CreateSaveFiles: topology, then module inis and ESI
            // files, then module checks, then tags.
            string networkFilePath = ProjectInfo.ProjectPath + @"\" + ProjectInfo.ECAT_NETWORK;
            if (!File.Exists(networkFilePath))
            {
                errorMsg = "File not exists: " + networkFilePath;
                return false;
            }        
            if (!Operator.Load(networkFilePath, false))
            {
                errorMsg = MultiLanguage.GetString("ECATLang", "LoadTopologyFail");
                return false;
            }
            // Operator is read again from ProjectInfo after the load, and the ESI and module
            // checks that follow read modules through this field.
            Operator = ProjectInfo.GetOperator();
            // LoadEsiAndIni and IsModuleEsiExist each overwrite errorMsg with their own message,
            // so after a failure the caller sees only the reason from the step that failed.
            if (!LoadEsiAndIni(ref errorMsg))
                return false;
            if (!IsModuleEsiExist(out errorMsg))
                return false;
            if (!TagForIsp.Load(ProjectInfo.ProjectPath + @"\" + ProjectInfo.ECAT_TAG, false))
            {
                errorMsg = MultiLanguage.GetString("ECATLang", "LoadECATTagFail");
                return false;
            }
            return true;
        }
        //--------------------------------------------
        private bool ConvertProjectFileToData(ref string errorMsg, ref byte[] totalData)
        {
            // Packs the whole project into one buffer: a header, then [uint size of compressed
            // index][compressed index][compressed project].
            ECATProjectIndexInfo projIdx = ECATProjectIndexInfo.GetInstance();
            byte[] compressProjectData = null;
            // The project index instance produces the compressed project bytes first and is then
            // saved to ECATTEMP\project.index, which the next step compresses.
            if (!projIdx.CompressProject(ref compressProjectData))
            {
                errorMsg = MultiLanguage.GetString("ECATLang", "CompressECATProjFail");
                return false;
            }
            if (!projIdx.Save(ProjectInfo.EcatProjectPath + @"\ECATTEMP\project.index", true))
            {
                errorMsg = MultiLanguage.GetString("ECATLang", "SaveECATProjIdxFail");
                return false;
            }
            string tempCompressFile = ProjectInfo.EcatProjectPath + @"\ECATTEMP\Temp_CompressFile";
            if (!Compression.Compress(ProjectInfo.EcatProjectPath + @"\ECATTEMP\project.index", tempCompressFile))
            {
                errorMsg = MultiLanguage.GetString("ECATLang", "CompressECATProjIdxFail");
                return false;
            }

            byte[] projectIdxBytes = File.ReadAllBytes(tempCompressFile);
            // BinaryWriter writes this uint as 4 little-endian bytes. A compressed index of 300
            // bytes is written as 2C 01 00 00, which tells a reader where the index ends and the
            // project data begins.
            uint projectIdxSize = Convert.ToUInt32(projectIdxBytes.Length);
            MemoryStream datas = new MemoryStream();
            new BinaryWriter(datas).Write(projectIdxSize);

            // The length prefix, index and project bytes are joined in that order before the
            // header is computed.
            byte[] headData = datas.ToArray().Concat(projectIdxBytes).ToArray();
            headData = headData.Concat(compressProjectData).ToArray();
            // The header is built over the joined payload and placed in front of it, the same
            // layout CreateECATProject gives its file.
            byte[] attach = ECATCommunication.FormatHeader("ECAT_PROJECT", headData);
            totalData = attach.Concat(headData).ToArray();
            return true;
        }
        //--------------------------------------------
        private bool SaveEsiIni()
        {
            // Promotes each module's working copy "~<CreateTime>.ini" to "<CreateTime>.ini",
            // skipping the root module, which has no ini.
            List<ModuleInfo> list = Operator.GetAllModuleInfoList(true);
            int itemIndex = list.FindIndex(x => (x.ModuleBase  as ModuleECAT).PreviousInfo == null);
            // If no root module (PreviousInfo == null) is found, nothing is copied and saving
            // reports failure.
            if (itemIndex == -1)
                return false;
            list.RemoveAt(itemIndex);
            //===
            foreach (ModuleInfo module in list)
            {
                string createTime = module.CreateTime;
                string tempIni = ProjectInfo.ProjectPath + @"\~" + createTime + ".ini";
                // A missing working copy stops the loop with false. Copies already made by earlier
                // iterations stay in place.
                if (!File.Exists(tempIni))
                    return false;
                string esiIni = ProjectInfo.ProjectPath + @"\" + createTime + ".ini";
                // The saved ini is overwritten without asking; the working copy is left as is for
                // further editing.
                File.Copy(tempIni, esiIni, true);
            }
            return true;
        }
        //--------------------------------------------
        private bool LoadEsiAndIni(ref string errorMessage)
        {
            // The error text starts with a generic prefix. Names of modules whose ESI can't be
            // attached are added to it after the loop.
            errorMessage = "Some modules are not be installed, please install and open ECAT Builder again: " + Environment.NewLine;
            List<ModuleInfo> list = Operator.GetAllModuleInfoList(true);
            // The root module is located and skipped here as in SaveEsiIni, and a missing root
            // fails the load.
            int itemIndex = list.FindIndex(x => (x.ModuleBase as ModuleECAT).PreviousInfo == null);
            if (itemIndex == -1)
                return false;
            List<string> missingEsis = new List<string>();            
            list.RemoveAt(itemIndex);
            foreach (ModuleInfo module in list)
            {
                string createTime = module.CreateTime;
                ModuleECAT moduleEcat = module.ModuleBase as ModuleECAT;
                string esiIni = ProjectInfo.ProjectPath + @"\" + createTime + ".ini";
                // A module without its saved ini counts as damage. The whole load stops with its
                // own message in place of the prefix.
                if (!File.Exists(esiIni))
                {
                    errorMessage = "The project appears to damaged，it cannot be opened.";
                    return false;
                }
                // Fills the module's ECAT structure from the ESI database file for this CreateTime
                // and from the module's ini.
                ECATOperator.ESIDbToStruct(ProjectInfo.GetEcatDbPath(createTime), esiIni, moduleEcat);
                //=== Backup ESI-Ini for File-Save =======================
                string tempIni = ProjectInfo.ProjectPath + @"\~" + createTime + ".ini";
                // Creates the working "~" copy that later edits and SaveEsiIni use, so every
                // loaded module begins with an ini identical to the saved one.
                File.Copy(esiIni, tempIni, true);
                //=== Get ESI Path =======================================
                string esiPath = EcatUtility.GetEsiPath(module);
                // A failed ESI attach doesn't stop the loop. The device name from the ini's
                // [Device] Name key is added as a numbered line, e.g. two misses give "1. A" and
                // "2. B", so every missing device is reported at once.
                if (!moduleEcat.AttachEsi(esiPath))
                {
                    string name = new Ini(esiIni).ReadString("Device", "Name", "Unknown Deivce");
                    missingEsis.Add(string.Format("{0}. {1}", missingEsis.Count + 1, name));
                }
            }
            // On success the message is just the prefix, and callers only use it when false is
            // returned.
            errorMessage = errorMessage + string.Join(Environment.NewLine, missingEsis);            
            return !missingEsis.Any();
        }
        //--------------------------------------------
        private bool IsModuleEsiExist(out string errorMessage)
        {
            // For each non-root module, checks that every filled slot's ModuleIdent appears among
            // the modules of the module's attached ESI.
            errorMessage = "Some modules are not install, please install and open ECAT Builder again: \n";
            List<ModuleInfo> list = Operator.GetAllModuleInfoList(true);
            int itemIndex = list.FindIndex(x => (x.ModuleBase as ModuleECAT).PreviousInfo == null);
            if (itemIndex == -1)
                return false;
            list.RemoveAt(itemIndex);
            List<string> unInstalledModules = new List<string>();
            //=====
            foreach (ModuleInfo module in list)
            {
                ModuleECAT ecatModule = module.ModuleBase as ModuleECAT;
                // Empty slots are skipped, so a module with no filled slots always passes.
                foreach (SlotInfo moduleType in ecatModule.Slots.SlotList.Where(x => !x.Empty))
                {
                    // Each unknown ident is added once per slot, so the same ident can show up
                    // several times in the comma-separated list.
                    if (!ecatModule.Esi.Modules.Any(x => x.ModuleIdent == moduleType.ModuleIdent))
                        unInstalledModules.Add(moduleType.ModuleIdent.ToString());
                }
            }
            errorMessage = errorMessage + string.Join(",", unInstalledModules);
            return !unInstalledModules.Any();
        }
        //--------------------------------------------
        private void LoadProject()
        {
            // Only the dialog branch below sets networkPath. When opened from hardware it stays
            // null, and the method returns at the file check further down.
            string networkPath = null;
            if (ProjectInfo.IsOpenFromHw)
            {
                if (string.IsNullOrEmpty(ProjectInfo.ProjectPath) || string.IsNullOrEmpty(ProjectInfo.ProjectName))
                {
                    return;
                }
            }
            else
            {
                // With no usable earlier project the dialog opens in the executable folder with an
                // empty name; otherwise it opens on the current project.
                if (string.IsNullOrEmpty(ProjectInfo.ProjectPath) || string.IsNullOrEmpty(ProjectInfo.ProjectName) || !Directory.Exists(ProjectInfo.ProjectPath))
                {
                    openFileDialog.InitialDirectory = ProjectInfo.GetEipExePath();
                    openFileDialog.FileName = "";
                }
                else
                {
                    openFileDialog.InitialDirectory = ProjectInfo.ProjectPath;
                    openFileDialog.FileName = ProjectInfo.ProjectName;
                }
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // Unsaved changes are resolved before switching. Yes saves first, No throws
                    // the changes away, and Cancel leaves the current project open.
                    if (ProjectInfo.IsOperated)
                    {
                        string strQuery = MultiLanguage.GetString("Main", "SAVE_PROJECT_CONFIRM");
                        string strConfirm = MultiLanguage.GetString("Common", "CONFIRM");
                        DialogResult result = XtraMessageBox.Show(strQuery, strConfirm, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                        if (result == DialogResult.Yes)
                        { 
                            SaveProject();
                        }
                        else if (result == DialogResult.No)
                        {
                            // On No, the project folder is deleted with its contents only when it
                            // holds no "<ProjectName>.<DefaultExt>" file, which removes the folder
                            // of a project that was never saved.
                            string fileName = ProjectInfo.ProjectPath + @"\" + ProjectInfo.ProjectName + "." + saveFileDialog.DefaultExt;
                            if (Directory.Exists(ProjectInfo.ProjectPath) && !File.Exists(fileName))
                                Directory.Delete(ProjectInfo.ProjectPath, true);
                        }
                        else
                        {
                            return;
                        }
                    }
                    // The selected file decides the new project folder and name, and the file
                    // itself is the network file to load.
                    ProjectInfo.ProjectPath = Path.GetDirectoryName(openFileDialog.FileName);
                    ProjectInfo.ProjectName = Path.GetFileNameWithoutExtension(openFileDialog.FileName);
                    networkPath = openFileDialog.FileName;
                }
                else
                {
                    return;
                }
            }
            if (string.IsNullOrEmpty(networkPath) || !File.Exists(networkPath))
                return;

            // The load result is not checked. Forms are closed and rebuilt inside
            // BeginUpdate/EndUpdate on both the dock manager and the tabbed view, so layout
            // changes are applied in one batch.
            Operator.Load(networkPath, true);
            dockManager.BeginUpdate();
            tabbedView1.BeginUpdate();
            CloseForms();
            InitForms();
            dockManager.EndUpdate();
            tabbedView1.EndUpdate();
            m_nwForm.GetNetworkDiagram().Repaint_View();
            // A project that was just loaded counts as having no unsaved changes.
            ProjectInfo.IsOperated = false;
        }
        //--------------------------------------------
        private void InitEIP()
        {
            // Caches the operator and sets both file dialogs to ".eip" project files.
            Operator = ProjectInfo.GetOperator();
            saveFileDialog.DefaultExt = "eip";
            openFileDialog.DefaultExt = "eip";
            saveFileDialog.Filter = "EIP files (*.eip)|*.eip";
            openFileDialog.Filter = "EIP files (*.eip)|*.eip";
        }
        //--------------------------------------------
        private void InitEcatEniDialog()
        {
            saveENIFileDialog.DefaultExt = ".xml";
            saveENIFileDialog.Filter = "XML files (*.xml)|*.xml";
        }
        //--------------------------------------------
        public void NewProject()
        {
            // Clearing the network fails if coupler tabs can't be closed. In that case a message
            // is shown and nothing is reset.
            if (!ClearAllCouplerTab())
            {
                string msg = MultiLanguage.GetString("Main", "CLOSE_ALL_COUPLERTAB_ERROR");
                XtraMessageBox.Show(msg);
                return;
            }
            // The master's cycle time is reset to 2000 µs, the same default CreateEcatEni uses
            // when no master is found.
            NodeECAT masterNode = Operator.GetMasterNode().NodeBase as NodeECAT;
            masterNode.CycleTimeUs = 2000;
            if (m_nwForm != null)
                m_nwForm.GetNetworkDiagram().Repaint_View();
            // Remarks are cleared before the network itself, and the I/O mapping entries that the
            // station methods add are cleared after it.
            Operator.ClearNetworkRemark();
            Operator.ClearNetwork();
            TagForIsp.ClearIOMappingDic();
            // The project tree may not exist yet; when it does, focus moves to its root and then
            // to the master.
            GetProjTreeForm()?.FocusProjectTreeRoot();
            GetProjTreeForm()?.FocusProjectTreeMaster();
        }

        public void EnabledProjectUpDownloader(bool isEnable)
        {
            // Upload and download are enabled or disabled together; the station methods turn them
            // on once a node exists.
            Menu_Uploader.Enabled = isEnable;
            Menu_Downloader.Enabled = isEnable;
        }
        //--------------------------------------------
        public void ShowNwForm()
        {
            // Creates and docks the network form the first time. Afterwards it is only re-created
            // when no open tab has its caption.
            if (m_nwForm == null)
            {
                m_nwForm = new NWForm(this);
                DockAsDocumentTab(m_nwForm, m_nwForm.Text);
                return;
            }
            // Tabs are matched by caption text, so an existing tab with the same caption also
            // counts as the network form being open.
            foreach (BaseDocument document in tabbedView1.Documents)
            {
                if (document.Caption == m_nwForm.Text)
                {
                    return;
                }
            }
            // No tab matched, so a new form replaces the reference and is docked.
            m_nwForm = new NWForm(this);
            DockAsDocumentTab(m_nwForm, m_nwForm.Text);
        }
        //--------------------------------------------
        public ProdListForm GetProdListForm()
        {
            return m_prodListForm;
        }
        //--------------------------------------------
        public ProjTreeForm GetProjTreeForm()
        {
            return m_projTreeForm;
        }
        //--------------------------------------------
        private void UpdateSkinCheckStatus(BarCheckItem i)
        {
            // Unchecks every skin menu item except i, so only one skin is checked at a time.
            try
            {
                foreach (BarItemLink item in barSubItem_Skin.ItemLinks)
                {
                    BarCheckItem check = item.Item as BarCheckItem;
                    if (check != i)
                    {
                        // Each link must hold a BarCheckItem. Any other item makes check null, and
                        // the resulting exception is shown in a message box.
                        check.Checked = false;
                    }
                }
            }
            catch (Exception except)
            {
                XtraMessageBox.Show(except.ToString());
            }
        }
        //--------------------------------------------
        public string GetCommModuleID(string deltaModuleID)
        {
            // Maps an id to a value from section DELTATOMODULEID of DeviceMapping.ini in the
            // executable folder. A null or empty id, or no match, gives an empty string.
            if (string.IsNullOrEmpty(deltaModuleID))
                return string.Empty;
            IniHelper ini = new IniHelper(ProjectInfo.GetEipExePath() + "\\DeviceMapping.ini");
            string[] outKeys = null;
            string[] outValues = null;
            // ret is the number of key/value pairs read, and the loop only goes up to it.
            int ret = ini.ReadAllKeyValues("DELTATOMODULEID", out outKeys, out outValues);

            for (int i = 0; i < ret; i++)
            {
                // The match is by substring and the first hit wins. For example, id "A1" matches a
                // key "A10" if that key is listed before "A1", so key order in the file matters.
                if (outKeys[i].Contains(deltaModuleID))
                {
                    return outValues[i];
                }
            }
            return string.Empty;
        }
        //--------------------------------------------
        public int AddStation(TreeNode treeNode)
        {
            // The project is marked changed before any checks, so even a failed add sets the
            // unsaved flag.
            ProjectInfo.IsOperated = true;
            // Tree nodes from the product list carry a string dictionary in Tag. Without one, -1
            // is returned.
            Dictionary<string, string> tagMap = treeNode.Tag as Dictionary<string, string>;
            if (tagMap == null)
                return -1;
            string esiIniPath = string.Empty;
            // A missing ESI ini entry leaves an empty path, which the overload below rejects with
            // -1 through File.Exists.
            if (tagMap.ContainsKey(ProdListForm.TAGMAP_ESI_INI_FILE_PATH))
            {
                esiIniPath = tagMap[ProdListForm.TAGMAP_ESI_INI_FILE_PATH];
            }
            return AddStation(esiIniPath, treeNode.Text);
        }
        //-------------------------------------------- 
        public int AddStation(string iniPath, string stationName, object parameters = null)
        {
            ProjectInfo.IsOperated = true;
            if (!File.Exists(iniPath))
                return -1;
            // Adds a node from the ESI ini. A null node from GetNode means the add failed, and -1
            // is returned.
            int nodeId = Operator.AddNode(iniPath, parameters);
            NodeInfo node = Operator.GetNode(nodeId);
            if (node == null)
                return -1;
            Operator.SetNodeName(nodeId, stationName);
            // The CPU module starts with port count 1.
            Operator.SetCpuModulePortNum(nodeId, 1);
            //=== Set ECAT I/O Mapping ==============================
            //===== Add IOMAPPING DIC;            
            string CpuIni = ProjectInfo.ProjectPath + @"\~" + Operator.GetCpuModule(nodeId).CreateTime + ".ini";
            // CpuIni is the CPU module's working "~<CreateTime>.ini" path. The module is named
            // after its station address, e.g. a StationAddress of 1001 becomes the name "1001".
            uint stationAdd = (node.CpuModule.ModuleBase as ModuleECAT).StationAddress.Value;
            node.CpuModule.Name = (node.CpuModule.ModuleBase as ModuleECAT).StationAddress.ToString();

            // Both directions are registered with the I/O mapping, Tx then Rx, under the station
            // address, and both read their data from the working ini.
            TagForIsp.AddIOMappingDic(PdoType.TxPdo, CpuIni, stationAdd);
            TagForIsp.AddIOMappingDic(PdoType.RxPdo, CpuIni, stationAdd);
            string ecatDbPath = ProjectInfo.GetEcatDbPath(CpuIni);
            (node.CpuModule.ModuleBase as ModuleECAT).InitialSlotInfo(CpuIni, EcatUtility.GetEsiPath(node.CpuModule));
            //==        
            if (m_nwForm.EcatMasterForm != null && m_nwForm.GetIsShowMasterTab() &&
                m_nwForm.EcatMasterForm.GetTabSelectedIndex() == 1)
            {
                // The master's I/O mapping list is rebuilt only while the master tab is shown with
                // tab index 1 selected, so the view is refreshed just when it is on screen.
                m_nwForm.EcatMasterForm.MasterIOMappingTreeList();
            }
            // With at least one node, upload and download are turned on.
            if (Operator.GetNodeCount() > 0)
                EnabledProjectUpDownloader(true);
            else
                EnabledProjectUpDownloader(false);
            // The operator's AddNodeEnd runs only after naming, mapping and slot setup are done.
            Operator.AddNodeEnd(nodeId);
            return nodeId;
        }

        //-------------------------------------------- 
        public int AddStation(int beforeNodeId, Port beforePort, TreeNode treeNode)
        {
            // Same as the tree-node overload above, but the new station is attached after
            // beforeNodeId on beforePort.
            ProjectInfo.IsOperated = true;
            
            Dictionary<string, string> tagMap = treeNode.Tag as Dictionary<string, string>;
            if (tagMap == null)
                return -1;
            string esiIniPath = string.Empty;
            if (tagMap.ContainsKey(ProdListForm.TAGMAP_ESI_INI_FILE_PATH))
            {
                esiIniPath = tagMap[ProdListForm.TAGMAP_ESI_INI_FILE_PATH];
            }     
            return AddStation(beforeNodeId, beforePort, esiIniPath, treeNode.Text);
        }
        //-----------------------------------------------------------------------
        public int AddStation(int beforeNodeId, int beforeModuleId, Port beforePort, TreeNode treeNode)
        {
            // Same as the overload above, with a module id that picks the place inside the
            // preceding node.
            ProjectInfo.IsOperated = true;
            Dictionary<string, string> tagMap = treeNode.Tag as Dictionary<string, string>;
            if (tagMap == null)
                return -1;
            string esiIniPath = string.Empty;
            if (tagMap.ContainsKey(ProdListForm.TAGMAP_ESI_INI_FILE_PATH))
            {
                esiIniPath = tagMap[ProdListForm.TAGMAP_ESI_INI_FILE_PATH];
            }
            return AddStation(beforeNodeId, beforePort, esiIniPath, treeNode.Text, null, beforeModuleId); 
        }
        //---------------------------------------------------
        public int AddStation(int beforeNodeId, Port beforePort, string iniPath, string stationName, object parameters = null, int beforeModuleId = -1)   
        {
            ProjectInfo.IsOperated = true;
            if (!File.Exists(iniPath))
                return -1;
            // beforeModuleId stays -1 unless a caller gives a module. It is passed on to
            // AddSlaveNode together with the node and port.
            int nodeId = Operator.AddSlaveNode(iniPath, beforeNodeId, beforeModuleId, beforePort, parameters);
            NodeInfo node = Operator.GetNode(nodeId);            
            if (node == null)
                return -1;
            // From here the steps match the plain AddStation: name, port count, station address
            // name, Tx/Rx mapping, slot setup, view refresh, and the operator's End call.
            Operator.SetNodeName(nodeId, stationName);
            Operator.SetCpuModulePortNum(nodeId, 1);
            //=== Set ECAT I/O Mapping ==============================
            string CpuIni = ProjectInfo.ProjectPath + @"\~" + Operator.GetCpuModule(nodeId).CreateTime + ".ini";
            uint stationAdd = (node.CpuModule.ModuleBase as ModuleECAT).StationAddress.Value;
            node.CpuModule.Name = (node.CpuModule.ModuleBase as ModuleECAT).StationAddress.ToString();

            // The mapping is keyed by station address and reads the CPU module's working ini, as
            // in the plain add.
            TagForIsp.AddIOMappingDic(PdoType.TxPdo, CpuIni,stationAdd); 
            TagForIsp.AddIOMappingDic(PdoType.RxPdo, CpuIni, stationAdd);            
            string ecatDbPath = ProjectInfo.GetEcatDbPath(CpuIni);
            (node.CpuModule.ModuleBase as ModuleECAT).InitialSlotInfo(CpuIni, EcatUtility.GetEsiPath(node.CpuModule));
            //==
            //_Trigger Master Tab Refresh
            if (m_nwForm.EcatMasterForm != null && m_nwForm.GetIsShowMasterTab() &&
                m_nwForm.EcatMasterForm.GetTabSelectedIndex() == 1)
            {
                // Refreshes the master I/O mapping view only when that tab page is visible.
                m_nwForm.EcatMasterForm.MasterIOMappingTreeList();
            }
            if (Operator.GetNodeCount() > 0)
                EnabledProjectUpDownloader(true);
            else
                EnabledProjectUpDownloader(false);
            // AddNodeEnd closes the add only after the mapping and slots are set up.
            Operator.AddNodeEnd(nodeId);
            return nodeId;
        }
        //-------------------------------------------- 
        public int InsertStation(int beforeNodeId, Port beforePort, TreeNode treeNode, int beforeModuleId = -1)
        {
            // Tree-node entry point for insertion. It reads the ESI ini path the same way as the
            // AddStation overloads.
            ProjectInfo.IsOperated = true;
            Dictionary<string, string> tagMap = treeNode.Tag as Dictionary<string, string>;
            if (tagMap == null)
                return -1;
            string esiIniPath = string.Empty;
            if (tagMap.ContainsKey(ProdListForm.TAGMAP_ESI_INI_FILE_PATH))
            {
                esiIniPath = tagMap[ProdListForm.TAGMAP_ESI_INI_FILE_PATH];
            }
            return InsertStation(beforeNodeId, beforePort, esiIniPath, treeNode.Text, null, beforeModuleId);
        }   // InsertStation : 從前端插入 ECAT

        public int InsertStation(int beforeNodeId, Port beforePort, string iniPath, string stationName, object parameters = null, int beforeModuleId = -1)
        {
            ProjectInfo.IsOperated = true;            
            if (!File.Exists(iniPath))
                return -1;           
            // InsertSlaveNode reports failure as -1, which is passed straight back, so GetNode
            // below is only reached for a valid id.
            int nodeId = Operator.InsertSlaveNode(iniPath, beforeNodeId, beforeModuleId, beforePort, parameters);
            if (nodeId == -1)
                return -1;
            

            NodeInfo node = Operator.GetNode(nodeId);
            Operator.SetNodeName(nodeId, stationName);
            Operator.SetCpuModulePortNum(nodeId, 1);
            //=== Set ECAT I/O Mapping ==============================
            string CpuIni = ProjectInfo.ProjectPath + @"\~" + Operator.GetCpuModule(nodeId).CreateTime + ".ini";
            // The station address gives both the mapping key and the CPU module's name, as in
            // AddStation.
            uint stationAdd = (node.CpuModule.ModuleBase as ModuleECAT).StationAddress.Value;
            node.CpuModule.Name = (node.CpuModule.ModuleBase as ModuleECAT).StationAddress.ToString();

            TagForIsp.AddIOMappingDic(PdoType.TxPdo, CpuIni, stationAdd);
            TagForIsp.AddIOMappingDic(PdoType.RxPdo, CpuIni, stationAdd);
            string ecatDbPath = ProjectInfo.GetEcatDbPath(CpuIni);
            (node.CpuModule.ModuleBase as ModuleECAT).InitialSlotInfo(CpuIni, EcatUtility.GetEsiPath(node.CpuModule));
            //==
            //_Trigger Master Tab Refresh
            if (m_nwForm.EcatMasterForm != null && m_nwForm.GetIsShowMasterTab() &&
                m_nwForm.EcatMasterForm.GetTabSelectedIndex() == 1)
            {
                // The master I/O mapping view is refreshed under the same visibility condition as
                // in AddStation.
                m_nwForm.EcatMasterForm.MasterIOMappingTreeList();
            }            
            if (Operator.GetNodeCount() > 0)
                EnabledProjectUpDownloader(true);
            else
                EnabledProjectUpDownloader(false);            
            // Insertion is finished with InsertSlaveNodeEnd, which takes both the preceding node
            // and the new node, where AddStation uses AddNodeEnd.
            Operator.InsertSlaveNodeEnd(beforeNodeId, nodeId);            
            return nodeId;
        }
        //-----------------------------------------------------------------------


        #region IMainForm_Subject
        //=================================================
        // Observer 
        //=================================================      
        //--------------------------------------------
        public void RegisterObserver(IMainForm_Observer o)
        {
            // Null and duplicate registrations are ignored, so each observer is notified at most
            // once per event.
            if (o != null && !Observers.Contains(o))
            {
                Observers.Add(o);
            }
        }
        //--------------------------------------------
        public void RemoveObserver(IMainForm_Observer o)
        {
            if (o != null && Observers.Contains(o))
            {
                Observers.Remove(o);
            }
        }
        //--------------------------------------------
        public void NotifyObservers_BeforeLaunchUpDownForm(bool isupload)
        {
            // Observers are notified in registration order, and null entries are skipped.
            foreach (IMainForm_Observer o in Observers)
            {
                if (o != null)
                {
                    o.BeforeLaunchUpDownForm(isupload);
                }
            }
        }
        //--------------------------------------------
        public void NotifyObservers_BeforeMonitor(out bool cancel)
        {
            // Stops at the first observer that sets its flag to cancel. Later observers are not
            // asked, and cancel is only false when none of them cancels.
            bool tempC = false;
            foreach (IMainForm_Observer o in Observers)
            {
                if (o != null)
                {
                    o.BeforeMonitor(out tempC);
                    if (tempC == true)
                    {
                        cancel = true;
                        return;
                    }
                }
            }
            cancel = false;
            return;
        }
        //--------------------------------------------
        #endregion   
    }
}
