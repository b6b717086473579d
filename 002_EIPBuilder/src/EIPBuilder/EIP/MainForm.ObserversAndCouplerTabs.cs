/*
 * Part of the main window that broadcasts editing and lifecycle commands to the registered
 * observers and manages the EtherCAT coupler diagram tabs, which sit next to the network view in a
 * DevExpress tabbed view. Each coupler tab is a UserControl_Form that hosts an EcatCouplerForm,
 * and CouplerTabDictionary maps each ModuleECAT to its document so that later calls reuse the tab.
 * Any tab whose caption differs from the localized NWVIEW string is treated as a coupler tab. Undo
 * and redo restore whole NetworkState snapshots into the network, coupler, tree and bottom-tab
 * views. Projects are imported and exported as 7z archives, and the device catalog from the ESI
 * cache can be exported to an Excel sheet.
 */
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using Delta.ESIPaser;
using Delta.ESIPaser.EsiCache;
using ECATBuilder;
using EIPBuilder.EIP.About;
using EIPBuilder.NetworkNode;
using EIPBuilder.Utility;
using OfficeOpenXml;
using Resource.Resx;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Resx = Resource.Resx;


namespace EIPBuilder.EIP
{
    /// <summary>
    /// The Main Frame Class
    /// </summary>
    public partial class MainForm : XtraForm, IMainForm_Subject
    {
        #region Inherence

        /// <summary>
        /// Calls Monitor on each observer in the order of Observers. Null entries are skipped, not
        /// removed.
        /// </summary>
        public void NotifyObservers_Monitor()
        {
            foreach (var observer in this.Observers)
            {
                if (observer != null)
                    observer.Monitor();
            }
        }

        public void NotifyObservers_UnMonitor()
        {
            foreach (IMainForm_Observer observer in Observers)
            {
                if (observer != null)
                    observer.UnMonitor();
            }
        }

        public void NotifyObservers_SaveToFile()
        {
            foreach (var observer in Observers)
            {
                if (observer != null)
                    observer.SaveToFile();
            }
        }

        /// <summary>
        /// Asks each non-null observer in turn whether the close should be stopped. The first one
        /// that reports true sets cancel and ends the loop, so observers after it are never asked.
        /// cancel is false only when no observer objects, which includes an empty list.
        /// </summary>
        public void NotifyObservers_MainFormClosing(out bool cancel)
        {
            foreach (IMainForm_Observer observer in Observers)
            {
                if (observer != null)
                {
                    bool isCoverted;
                    observer.MainFormClosing(out isCoverted);
                    if (isCoverted)
                    {
                        cancel = true;
                        return;
                    }                    
                }
            }
            cancel = false;
        }

        public void NotifyObservers_MainFormClosed()
        {
        }

        public void NotifyObservers_Check()
        {
            foreach (var observer in this.Observers)
            {
                if (observer != null)
                    observer.Check();
            }
        }

        public void NotifyObservers_Delete()
        {
            foreach (var observer in this.Observers)
            {
                if (observer != null)
                    observer.Delete();
            }
        }

        public void NotifyObservers_Copy()
        {
            foreach (var observer in Observers)
            {
                if (observer != null)
                    observer.Copy();
            }
        }

        public void NotifyObservers_Paste()
        {
            foreach (var observer in Observers)
            {
                if (observer != null)
                    observer.Paste();
            }
        }

        public void NotifyObservers_Cut()
        {
            foreach (var observer in Observers)
            {
                if (observer != null)
                    observer.Cut();
            }
        }
        #endregion

        #region Coupler Tab Control
        /// <summary>
        /// Uses the ECAT operator to find the CPU module of node nodeId, by
        /// ModuleInfo.CPU_MOUDLE_ID. It returns null when there is no such module or when its
        /// ModuleBase is not a ModuleECAT. Otherwise it opens that CPU's coupler tab as the active
        /// tab.
        /// </summary>
        public EcatCouplerForm OpenCouplerDiagram(int nodeId, int moduleId, bool isRight = true)
        {
            ModuleInfo cpuModuleInfo = (ProjectInfo.GetOperator() as ECATOperator).GetModuleInfo(nodeId, ModuleInfo.CPU_MOUDLE_ID, true);
            if (cpuModuleInfo == null)
                return null;
            if (!(cpuModuleInfo.ModuleBase is ModuleECAT cpu))
                return null;
            return OpenCouplerDiagram(cpu, true);
        }
        /// <summary>
        /// Hides the coupler host or hosts that may be showing, then reuses the tab stored for
        /// moduleEcat or builds a new one. A reused tab returns its form only when its host was
        /// hidden and is shown again here. If that host was already visible, openCoupler stays
        /// null.
        /// </summary>
        public EcatCouplerForm OpenCouplerDiagram(ModuleECAT moduleEcat, bool IsActive = true)
        {
            EcatCouplerForm openCoupler = null;

            // Every change up to EndUpdate is batched into one layout pass. There is no return in
            // between, so the two calls always pair up unless an exception is thrown.
            tabbedView1.BeginUpdate();

            //是否關閉原先選中的Tab
            if (IsCurrentTabCoupler())
            {
                if (this.tabbedView1.ActiveDocument.Control is UserControl_Form active_userControl_form && active_userControl_form.ChildForm is EcatCouplerForm)
                    active_userControl_form.Hide();
            }
            else
            {
                // The active tab is the network view (or no tab is active), so every coupler host
                // in the dictionary is hidden, not just one.
                foreach (var item in CouplerTabDictionary)
                {
                    if (item.Value.Control is UserControl_Form userControl_form && userControl_form.ChildForm is EcatCouplerForm)
                        userControl_form.Hide();
                }
            }

            if (this.CouplerTabDictionary.ContainsKey(moduleEcat))
            {
                DevExpress.XtraBars.Docking2010.Views.BaseDocument baseDocument = this.CouplerTabDictionary[moduleEcat];
                // Keeps the tab caption equal to the module's current StationAddress. For example,
                // a caption "1001" becomes "1002" after the address changes.
                if (baseDocument.Caption != moduleEcat.StationAddress.ToString())
                    baseDocument.Caption = moduleEcat.StationAddress.ToString();
                if (baseDocument.Control is UserControl_Form userControl_form)
                {
                    if (userControl_form.ChildForm is EcatCouplerForm && !userControl_form.Visible)
                    {
                        userControl_form.Show();
                        openCoupler = (EcatCouplerForm)userControl_form.ChildForm;
                    }
                }
                // With IsActive false the tab is made ready, but the current selection stays as it
                // is.
                if (IsActive)
                    this.tabbedView1.Controller.Activate(baseDocument);
            }
            else
            {
                // The form is titled with the station address, and the host control is added as a
                // document before the form is embedded, because EmbedForm needs the new document.
                EcatCouplerForm ecat_CouplerForm = new EcatCouplerForm(this, moduleEcat);
                ecat_CouplerForm.Text = moduleEcat.StationAddress.ToString();
                UserControl_Form newUserControl_Form = new UserControl_Form();
                DevExpress.XtraBars.Docking2010.Views.BaseDocument newDocument = tabbedView1.AddDocument(newUserControl_Form);
                newUserControl_Form.EmbedForm(ecat_CouplerForm, newDocument);

                if (IsActive)
                    this.tabbedView1.Controller.Activate(newDocument);
                // The document is registered only after it has been fully built. Later calls for
                // the same ModuleECAT then take the reuse branch above.
                this.CouplerTabDictionary.Add(moduleEcat, newDocument);

                openCoupler = ecat_CouplerForm;
            }

            tabbedView1.EndUpdate();

            return openCoupler;
        }

        /// <summary>
        /// Unregisters the diagram before the document is closed, then drops the dictionary entry.
        /// A module with no tab leaves everything unchanged.
        /// </summary>
        public void CloseCouplerDiagram(ModuleECAT moduleEcat)
        {
            tabbedView1.BeginUpdate();
            if (this.CouplerTabDictionary.ContainsKey(moduleEcat))
            {
                DevExpress.XtraBars.Docking2010.Views.BaseDocument baseDocument = this.CouplerTabDictionary[moduleEcat];
                ((EcatCouplerForm)(baseDocument.Control as UserControl_Form).ChildForm).EcatCouplerDiagram.UnRegister();
                this.tabbedView1.Controller.Close(baseDocument);
                this.CouplerTabDictionary.Remove(moduleEcat);
            }
            tabbedView1.EndUpdate();
        }

        public void CloseVisibleCouplerDiagram()
        {
            tabbedView1.BeginUpdate();
            // Closes the first visible non-network document, in the order of the view's Documents.
            DevExpress.XtraBars.Docking2010.Views.BaseDocument baseDocument = GetVisibleCouplerDocument();
            if (baseDocument != null)
            {
                this.tabbedView1.Controller.Close(baseDocument);
            }
            tabbedView1.EndUpdate();
        }

        /// <summary>
        /// Uses the same hiding rule as OpenCouplerDiagram. Only the active coupler host is hidden
        /// when a coupler tab is active; otherwise every stored host is hidden.
        /// </summary>
        public void HideAllCouplerDiagram()
        {
            tabbedView1.BeginUpdate();
            //是否關閉原先選中的Tab
            if (IsCurrentTabCoupler())
            {
                if (this.tabbedView1.ActiveDocument.Control is UserControl_Form active_userControl_form && active_userControl_form.ChildForm is EcatCouplerForm)
                    active_userControl_form.Hide();
            }
            else
            {
                foreach (var item in CouplerTabDictionary)
                {
                    if (item.Value.Control is UserControl_Form userControl_form && userControl_form.ChildForm is EcatCouplerForm)
                        userControl_form.Hide();
                }
            }
            tabbedView1.EndUpdate();
        }

        /// <summary>
        /// Unregisters, closes and disposes every stored coupler document. The dictionary is
        /// cleared only after the loop, because changing it while enumerating would throw. The
        /// method always returns true.
        /// </summary>
        public bool ClearAllCouplerTab()
        {
            foreach (var item in CouplerTabDictionary)
            {
                var baseDocument = item.Value;
                ((EcatCouplerForm)((baseDocument.Control as UserControl_Form).ChildForm)).EcatCouplerDiagram.UnRegister();
                this.tabbedView1.Controller.Close(baseDocument);
                baseDocument?.Dispose();
            }

            CouplerTabDictionary.Clear();
            return true;
        }
        #endregion

        #region Event Hanlder
        public void ActiveNetworkView()
        {
            // The network view is found by its localized caption, compared without regard to case.
            // If no document matches, nothing is activated.
            var netWorkString = Resx.MultiLanguage.GetString("ProjTree", "NWVIEW");
            var networkBaseDocument = this.tabbedView1.Documents.FirstOrDefault(x => string.Equals(x.Caption, netWorkString, StringComparison.InvariantCultureIgnoreCase));
            if (networkBaseDocument != null)
                this.tabbedView1.ActivateDocument(networkBaseDocument.Control);
        }

        /// <summary>
        /// Returns the caption of the active coupler tab. Otherwise it returns the caption of the
        /// first visible coupler host found while enumerating the dictionary. With neither, it
        /// returns an empty string.
        /// </summary>
        public string GetCurrentTabCouplerTitle()
        {
            if (IsCurrentTabCoupler())
            {
                return this.tabbedView1.ActiveDocument.Caption;
            }
            else
            {
                foreach (var item in CouplerTabDictionary)
                {
                    if (item.Value.Control is UserControl_Form userControl_form)
                    {
                        if (userControl_form.ChildForm is EcatCouplerForm && userControl_form.Visible)
                            return item.Value.Caption;
                    }
                }
            }
            return string.Empty;
        }

        //目前選中的Tab是CPU coupler
        public bool IsCurrentTabCoupler()
        {
            // With no active document the answer is false. Otherwise any caption other than the
            // localized network-view string counts as a coupler tab. Unlike ActiveNetworkView,
            // this comparison is case-sensitive.
            DevExpress.XtraBars.Docking2010.Views.BaseDocument activeDocument = this.tabbedView1.ActiveDocument;
            if (activeDocument == null)
                return false;
            var netWorkString = Resx.MultiLanguage.GetString("ProjTree", "NWVIEW");
            return activeDocument.Caption != netWorkString;
        }

        public EcatCouplerForm GetCurrentTabCoupler()
        {
            if (!IsCurrentTabCoupler())
                return null;
            // IsCurrentTabCoupler has already checked that an active document exists, so this
            // check only guards against the active document changing in between.
            DevExpress.XtraBars.Docking2010.Views.BaseDocument baseDocument = this.tabbedView1.ActiveDocument;
            if (baseDocument == null)
                return null;
            return ((baseDocument.Control as UserControl_Form).ChildForm as EcatCouplerForm);
        }

        public EcatCouplerForm GetVisibleCoupler()
        {
            // Looks up by visibility instead of activation, so a coupler can be found while
            // another tab has focus.
            DevExpress.XtraBars.Docking2010.Views.BaseDocument baseDocument = GetVisibleCouplerDocument();
            if(baseDocument == null)
            {
                return null;
            }
            return ((baseDocument.Control as UserControl_Form).ChildForm as EcatCouplerForm);
        }

        public DevExpress.XtraBars.Docking2010.Views.BaseDocument GetVisibleCouplerDocument()
        {
            var netWorkString = Resx.MultiLanguage.GetString("ProjTree", "NWVIEW");
            // Picks the first document in view order that is both visible and not captioned as the
            // network view.
            return this.tabbedView1.Documents.FirstOrDefault(x => !string.Equals(x.Caption, netWorkString, StringComparison.InvariantCultureIgnoreCase) && x.IsVisible);
        }

        /// <summary>
        /// Creates the coupler tab hidden when none exists, so the diagram can be reached without
        /// showing it. The early returns come before BeginUpdate, which EndUpdate then always matches.
        /// </summary>
        public EcatCouplerDiagram GetEcatCouplerDiagram(int nodeId)
        {
            ModuleInfo cpuModuleInfo = (ProjectInfo.GetOperator() as ECATOperator).GetModuleInfo(nodeId, ModuleInfo.CPU_MOUDLE_ID, true);
            if (cpuModuleInfo == null)
                return null;
            if (!(cpuModuleInfo.ModuleBase is ModuleECAT cpu))
                return null;
            tabbedView1.BeginUpdate();

            EcatCouplerForm openCoupler = null;
            // An existing tab is returned as it is. Its visibility and activation are left alone,
            // unlike in OpenCouplerDiagram.
            if (!this.CouplerTabDictionary.ContainsKey(cpu))
            {
                EcatCouplerForm ecat_CouplerForm = new EcatCouplerForm(this, cpu);
                ecat_CouplerForm.Text = cpu.StationAddress.ToString();
                UserControl_Form newUserControl_Form = new UserControl_Form();
                DevExpress.XtraBars.Docking2010.Views.BaseDocument newDocument = tabbedView1.AddDocument(newUserControl_Form);
                newUserControl_Form.EmbedForm(ecat_CouplerForm, newDocument);

                this.CouplerTabDictionary.Add(cpu, newDocument);
                openCoupler = newUserControl_Form.ChildForm as EcatCouplerForm;

                newUserControl_Form.Hide();
            }
            else
            {
                openCoupler = (this.CouplerTabDictionary[cpu].Control as UserControl_Form).ChildForm as EcatCouplerForm;
            }
            tabbedView1.EndUpdate();
            if (openCoupler != null)
                return openCoupler.EcatCouplerDiagram;
            return null;
        }

        public void Menu_Undo_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Undo returns the previous snapshot, or null when there is nothing to undo, in which
            // case nothing changes.
            NetworkState networkState = EcatUtility.UndoRedoMemonto.Undo();
            if (networkState != null)
            {
                GetNWForm().EcatSlaveForm.SetNodeIdFirstAssign(true);
                GetNWForm().ClearTabPages();
                // The restored network is installed before the repaint, the coupler reopen and the
                // tree rebuild, so that each of them reads the snapshot and not the state being
                // replaced.
                ProjectInfo.GetOperator().SetNetwork(networkState.Network);
                GetNWForm().GetNetworkDiagram().Repaint_View();
                // The coupler diagram is reopened only if one was visible, so an undo made from
                // the network view does not bring up a coupler tab.
                if(GetVisibleCoupler() != null)
                    OpenCouplerDiagram(networkState.NodeId, networkState.ModuleId);
                TagForIsp.IoMappingDic = networkState.IoMappingDic;
                GetProjTreeForm().InitForm();
                // The tree is rebuilt first and then selects the snapshot's node and module, so
                // that the selection refers to nodes of the restored network.
                GetProjTreeForm().ClickedSelectedNode(networkState.NodeId, networkState.ModuleId);
                // Writes the saved device INI text back to its path so the file on disk matches
                // the restored state, before the tab shows it.
                if (!String.IsNullOrWhiteSpace(networkState.SlaveSettingTabState.DeviceIniPath))
                    File.WriteAllText(networkState.SlaveSettingTabState.DeviceIniPath, networkState.SlaveSettingTabState.DeviceIni);
                GetNWForm().ShowBottomTab_Ecat(networkState.NodeId, true, networkState.ModuleId);
                // The operation mode is applied after the bottom tab has been shown for the node.
                // An empty or whitespace mode keeps whatever the tab loaded.
                if (!String.IsNullOrWhiteSpace(networkState.SlaveSettingTabState.OperationMode))
                    GetNWForm().EcatSlaveForm.SetOperationMode(networkState.SlaveSettingTabState.OperationMode);
            }
        }

        public void Menu_Redo_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Mirrors Menu_Undo_ItemClick step for step, using the snapshot returned by Redo. Null
            // means there is nothing to redo.
            NetworkState networkState = EcatUtility.UndoRedoMemonto.Redo();
            if (networkState != null)
            {
                GetNWForm().EcatSlaveForm.SetNodeIdFirstAssign(true);
                GetNWForm().ClearTabPages();
                ProjectInfo.GetOperator().SetNetwork(networkState.Network);
                GetNWForm().GetNetworkDiagram().Repaint_View();
                if (GetVisibleCoupler() != null)
                    OpenCouplerDiagram(networkState.NodeId, networkState.ModuleId);
                TagForIsp.IoMappingDic = networkState.IoMappingDic;
                GetProjTreeForm().InitForm();
                GetProjTreeForm().ClickedSelectedNode(networkState.NodeId, networkState.ModuleId);
                // Writes the saved device INI text back to its path before the bottom tab is
                // shown, as in undo.
                if (!String.IsNullOrWhiteSpace(networkState.SlaveSettingTabState.DeviceIniPath))
                    File.WriteAllText(networkState.SlaveSettingTabState.DeviceIniPath, networkState.SlaveSettingTabState.DeviceIni);
                GetNWForm().ShowBottomTab_Ecat(networkState.NodeId, true, networkState.ModuleId);

                if (!String.IsNullOrWhiteSpace(networkState.SlaveSettingTabState.OperationMode))
                    GetNWForm().EcatSlaveForm.SetOperationMode(networkState.SlaveSettingTabState.OperationMode);
            }
        }

        private void UndoRedoNotify(EventArgs args)
        {
            // Any argument that is not a MemotoEventArgs is ignored, so the menu states change
            // only when both flags are supplied.
            MemotoEventArgs memonto = args as MemotoEventArgs;
            if (memonto == null)
                return;

            this.Menu_Undo.Enabled = memonto.IsUndoEnable;
            this.Menu_Redo.Enabled = memonto.IsRedoEnable;
        }

        private void Menu_ResetSymbol_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Cancel leaves every symbol and the undo history untouched.
            if (XtraMessageBox.Show(MultiLanguage.GetString("Main", "CONFIRM_RESET_ALL_SYMBOL"), MultiLanguage.GetString("Common", "CONFIRM"), MessageBoxButtons.OKCancel,
                MessageBoxIcon.Question) == DialogResult.Cancel)
            {
                return;
            }
            //clone node backup
            BaseOperator networkBase = EIPBuilder.Utility.ProjectInfo.GetOperator();
            int selectedNodeId = -1;
            int selectedModuleId = -1;
            bool IsMasterSelected = true;
            // Reads the current selection so that both snapshots below record the node and module
            // to return to.
            GetProdListForm().GetCurrectInfo(out selectedNodeId, out IsMasterSelected, out selectedModuleId);
            // Pushes the network once before the renaming and once after it; the two pushes differ
            // only in the last argument.
            EcatUtility.UndoRedoMemonto.Push(networkBase.GetNetwork(), selectedNodeId, selectedModuleId, IsMasterSelected, true);

            int cntLenSymbolExceed = 0;
            foreach (var eachIoMappingInfo in TagForIsp.IoMappingDic.Values)
            {
                // Builds the symbol from the station address and the name. For example, address
                // 1001 and name "Status Word" give "_1001_Status Word", and the steps below turn
                // it into "_1001_Status_Word".
                string symbolName = "_" + eachIoMappingInfo.StationAddress.ToString() + "_" + eachIoMappingInfo.Name.ToString();
                // Replace all symbols to underline 
                symbolName = Regex.Replace(symbolName, "[^A-Z,a-z,0-9]", "_", RegexOptions.IgnoreCase);
                // Remove duplicated underline 
                while (symbolName.Contains("__"))
                {
                    // Repeats until no pair is left, because a single Replace turns "___" into
                    // "__".
                    symbolName = symbolName.Replace("__", "_");
                }
                // Remove latter underline 
                while (symbolName.Length > 1 && symbolName.Right(1).Equals("_"))
                {
                    symbolName = symbolName.Substring(0, symbolName.Length - 1);
                }
                // Names over 40 characters keep their first 37 characters plus a three-digit
                // counter, giving exactly 40 characters. For example, the first long name ends in
                // "000" and the next one in "001". The counter is shared by all entries, so
                // truncated names stay distinct in the dictionary's order. From 1000 on the suffix
                // has four digits.
                if (symbolName.Length > 40)
                {
                    symbolName = symbolName.Substring(0, 37) + cntLenSymbolExceed.ToString().PadLeft(3, '0');
                    cntLenSymbolExceed++;
                    symbolName = symbolName.TrimEnd('_');
                }
                eachIoMappingInfo.Symbol = symbolName;
            }
            EcatUtility.UndoRedoMemonto.Push(networkBase.GetNetwork(), selectedNodeId, selectedModuleId, IsMasterSelected, false);

            // Refreshes the master view so that it shows the new symbols, and marks the project as
            // changed.
            GetProjTreeForm().FocusProjectTreeMaster();
            GetNWForm().EcatMasterForm.Reload();
            ProjectInfo.IsOperated = true;
        }
        private void tabbedView1_DocumentActivated(object sender, DevExpress.XtraBars.Docking2010.Views.DocumentEventArgs e)
        {
            // A coupler tab reloads only its own slave form. The network view reloads the network
            // form's slave and master forms, each only if it exists.
            if (IsCurrentTabCoupler())
            {
                GetCurrentTabCoupler().EcatSlaveForm?.Reload();
            }
            else
            {
                GetNWForm().EcatSlaveForm?.Reload();
                GetNWForm().EcatMasterForm?.Reload();
            }
        }
        #endregion
        protected override void Dispose(bool disposing)
        {
            // Releases the designer components only on an explicit dispose, then lets the base
            // form release the rest.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Private Method
        private void Menu_Import_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Any exception on the way lands in the catch below, which only closes the wait form
            // and shows no message.
            try
            {
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.Filter = "EtherCAT Project|*.proj";
                ofd.Title = Resx.Main.IMPORT_PROJECT_FILE;
                ofd.Multiselect = false;

                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    if (DevExpress.XtraEditors.XtraMessageBox.Show(Resx.Main.OPEN_PROJECT_MESSAGE, "ECAT Builder", MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question) == DialogResult.No)
                    {
                        return;
                    }
                    // A wait form that is already open is closed first, so ShowWaitForm starts
                    // from a closed state.
                    if (this.splashScreenManager.IsSplashFormVisible)
                        splashScreenManager.CloseWaitForm();
                    splashScreenManager.ShowWaitForm();
                    // The current project is reset to a fresh one, with the undo history and tab
                    // state cleared, before the archive is unpacked into the same ProjectPath.
                    DeleteUnUsedFilesExcludeVersonInfo();
                    NewProject();
                    EcatUtility.UndoRedoMemontoClear();
                    ECATBuilder.EcatUtility.SlaveSettingTabState = new SlaveSettingTabState();
                    ProjectInfo.IsOperated = false;

                    bool isDecompressSuccess = EIPBuilder.Utility.Compression.Decompress7z(ofd.FileName, ProjectInfo.ProjectPath);
                    string errorMessage = "";
                    if (!isDecompressSuccess)
                    {
                        errorMessage = MultiLanguage.GetString("ECATUpDown", "Decompress");
                        XtraMessageBox.Show(MultiLanguage.GetString("ECATUpDown", "ConvertErr") + ": " + errorMessage, "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        // When the archive's files carry another project's name, the first
                        // *.ecateni and *.ecatproj found are renamed to this project's name. If no
                        // such file exists, First throws and the catch below handles it.
                        if (!Delta.IO.File.IsExist_File(Path.Combine(ProjectInfo.ProjectPath, ProjectInfo.IspProjectName + ".ecateni")))
                        {
                            File.Move(Directory.GetFiles(ProjectInfo.ProjectPath, "*.ecateni").First(), Path.Combine(ProjectInfo.ProjectPath, ProjectInfo.IspProjectName + ".ecateni"));
                        }
                        if (!Delta.IO.File.IsExist_File(Path.Combine(ProjectInfo.ProjectPath, ProjectInfo.IspProjectName + ".ecatproj")))
                        {
                            File.Move(Directory.GetFiles(ProjectInfo.ProjectPath, "*.ecatproj").First(), Path.Combine(ProjectInfo.ProjectPath, ProjectInfo.IspProjectName + ".ecatproj"));
                        }
                        // The UI file is built from ProjectName, while the renamed files use
                        // IspProjectName.
                        var file_fullname = ProjectInfo.ProjectPath + "\\" + ProjectInfo.ProjectName + ProjectInfo.ECAT_UI_FILE_EXT;
                        byte[] data = File.ReadAllBytes(file_fullname);
                        // The archive is accepted in stages: data conversion, version check, ESI
                        // install, then loading the saved files. Each failure closes the wait form
                        // before its message box so the box is not covered.
                        if (!ECATUploadDownload.ConvertProjectDataToFile(ref errorMessage, data, true))
                        {
                            if (this.splashScreenManager.IsSplashFormVisible)
                                splashScreenManager.CloseWaitForm();
                            XtraMessageBox.Show("Convert project data to file failure: \n" + errorMessage, "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else if (!EcatUtility.isProjectVersionCompatibility(ref errorMessage))
                        {
                            if (this.splashScreenManager.IsSplashFormVisible)
                                splashScreenManager.CloseWaitForm();
                            XtraMessageBox.Show("Check project version failure: \n" + errorMessage, "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        else
                        {
                            InstallAttachESI();
                            if (!LoadSaveFiles(ref errorMessage))
                            {
                                if (this.splashScreenManager.IsSplashFormVisible)
                                    splashScreenManager.CloseWaitForm();                                
                                XtraMessageBox.Show("Load saved file failure: \n" + errorMessage, "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);

                                // Open project failure , do new project
                                DeleteUnUsedFilesExcludeVersonInfo();
                                NewProject();
                                EcatUtility.UndoRedoMemontoClear();
                                ECATBuilder.EcatUtility.SlaveSettingTabState = new SlaveSettingTabState();
                                ProjectInfo.IsOperated = false;
                            }
                            else
                            {
                                // On success the tree, network and product list are rebuilt, then
                                // focus moves from the root to the master node.
                                GetProjTreeForm().InitForm();
                                GetNWForm().InitForm();
                                GetProdListForm().ReloadEsiCacheAndRefreshProductList();
                                GetProjTreeForm()?.FocusProjectTreeRoot();
                                GetProjTreeForm()?.FocusProjectTreeMaster();
                            }
                        }                        
                    }
                }
                // Closes the wait form on every path that does not throw, including a cancelled
                // dialog or a "No" answer.
                if (this.splashScreenManager.IsSplashFormVisible)
                    splashScreenManager.CloseWaitForm();
            }
            catch (Exception)
            {
                if (this.splashScreenManager.IsSplashFormVisible)
                    splashScreenManager.CloseWaitForm();
            }
        }
        private void Menu_Export_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Observers write their pending edits first, and SaveProject must succeed, so the
            // archive always holds what was last saved. A failed save stops the export before the
            // dialog opens.
            NotifyObservers_SaveToFile();
            if (!SaveProject())
                return;
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "EtherCAT Project|*.proj";
            sfd.Title = Resx.Main.EXPORT_PROJECT_FILE;

            if (sfd.ShowDialog() == DialogResult.OK)
            {
                // The archive holds the version info, the ENI and project files and the IO mapping
                // file. The ESI folder is added only when it exists.
                List<string> fileAndDicrectory = new List<string>()
                {
                    Path.Combine(ProjectInfo.ProjectPath , "VersionInfo"),
                    Path.Combine(ProjectInfo.ProjectPath , ProjectInfo.IspProjectName + ".ecateni"),
                    Path.Combine(ProjectInfo.ProjectPath , ProjectInfo.IspProjectName + ".ecatproj"),
                    Path.Combine(ProjectInfo.ProjectPath , "IOMapping.ini")
                };
                if (Directory.Exists(Path.Combine(ProjectInfo.ProjectPath, "ESI")))
                    fileAndDicrectory.Add(Path.Combine(ProjectInfo.ProjectPath, "ESI"));
                EIPBuilder.Utility.Compression.Compress7z(sfd.FileName, fileAndDicrectory.ToArray());

                string argument = "/select, \"" + sfd.FileName + "\"";
                // Opens Explorer with the new archive selected.
                Process.Start("explorer.exe", argument);
            }
        }
        private void barManager_ShortcutItemClick(object sender, ShortcutItemClickEventArgs e)
        {
            // Marks these key combinations as cancelled for the bar manager, so its items do not
            // act on them. Every other shortcut goes ahead as usual.
            List<Keys> nwViewShortCut = new List<Keys>()
            {
                Keys.Delete,
                Keys.Z | Keys.Control,
                Keys.Y | Keys.Control,
                Keys.C | Keys.Control,
                Keys.X | Keys.Control,
                Keys.V| Keys.Control,
                Keys.Back | Keys.Control,
            };
            bool cancel = nwViewShortCut.Contains(e.Shortcut.Key);
            e.Cancel = cancel;
        }
        private void Menu_Option_ItemClick(object sender, ItemClickEventArgs e)
        {
            ECATBuilder.EIP.OptionForm optionForm = new ECATBuilder.EIP.OptionForm();
            optionForm.ShowDialog();
        }
        private void barButtonItem3_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Both side panels are reset to a width of 200 before the network form resets its own
            // layout.
            this.prodListPanel.Width = 200;
            this.projTreePanel.Width = 200;
            this.m_nwForm.ResetLayout();
         
        }
        private void barButtonItem4_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {

                SaveFileDialog sfd = new SaveFileDialog();
                sfd.Filter = "EtherCAT Product Catalog|*.xlsx";
                sfd.Title = Resx.Main.EXPORT_IO_MAPPING_FILE;

                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    ESICache esiCache = new ESICache();
                    // The catalog is read from ESICache.xml under EcatProjectPath.
                    esiCache.Parse(EIPBuilder.Utility.ProjectInfo.EcatProjectPath + @"\ESICache.xml");

                    FileInfo excelFile = new FileInfo(sfd.FileName);
                    // An existing file is deleted so the package starts empty and the sheet named
                    // "catalog" does not clash with an old one.
                    if (File.Exists(sfd.FileName))
                    {
                        File.Delete(sfd.FileName);
                    }
                    using (ExcelPackage p = new ExcelPackage(excelFile))
                    {
                        //create a WorkSheet
                        p.Workbook.Worksheets.Add("catalog");
                        ExcelWorksheet ws = p.Workbook.Worksheets["catalog"];

                        //Add the headers
                        ws.Cells["A1"].Value = "Product Name";

                        //Add some items...
                        int i = 2;
                        // Writes one product per row, starting at row 2 under the header in A1, in
                        // the order of the cache.
                        foreach (var device in esiCache.Devices)
                        {
                            // RevisionNo is parsed as a base-10 integer and written in
                            // hexadecimal. For example, 65536 becomes "0x10000", so the cell reads
                            // "Name (0x10000)".
                            string revNo = "0x" + string.Format("{0:X}", Convert.ToInt32(device.RevisionNo.ToString(), 10));
                            string productName = device.Name + " (" + revNo + ")";
                            ws.Cells[i, 1].Value = productName;
                            i++;
                        }

                        //Save your file
                        p.Save();
                        string argument = "/select, \"" + sfd.FileName + "\"";
                        Process.Start("explorer.exe", argument);
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure, including parse, delete or save, is shown as the full exception
                // text.
                DevExpress.XtraEditors.XtraMessageBox.Show(ex.ToString());
            }
        }
        #endregion

    }
}
