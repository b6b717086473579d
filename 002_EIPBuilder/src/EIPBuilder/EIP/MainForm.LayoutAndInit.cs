/*
 * Manages the main window's docking layout, tool windows, menu states and project saving.
 * InitForms creates the output, connection and checking message windows, the project tree and the
 * product list as dock panels, plus the network form as a document tab, and gives each dock panel
 * a fixed key in its Tag ("OUTPUT", "PJTREE", "PDLIST", "CONNMSG", "CHECKMSG"). LoadLayout,
 * ChangeDockPanelName and dockManager_ClosedPanel find panels by those keys. InitToolbar puts the
 * menus into the no-project state, and CloseForms returns to that state; it sets CloseNWFormFlag
 * so that the network document, which otherwise refuses to close, can be closed. SaveProject
 * writes the UI file, the ENI file and the I/O mapping ini in that order, then optionally copies
 * every referenced ESI file, with its dictionary, diagnostic and module files, into the project's
 * ESI folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Resource.Resx;
using EIPBuilder.Forms;
using EIPBuilder.Language;
using ECATBuilder;
using ECATBuilder.EIP;
using DevExpress.XtraEditors;

namespace EIPBuilder.EIP
{
    public partial class MainForm : DevExpress.XtraEditors.XtraForm, IMainForm_Subject
    {
        #region Customer Layout
        /// <summary>
        /// Restores the bar layout from the given .lau file, then puts each application window back
        /// into the dock panel whose caption contains that window's key. A panel holds that key in
        /// its caption after ChangeDockPanelName has appended it. Any exception is shown in a
        /// message box instead of being thrown.
        /// </summary>
        private void LoadLayout(string path)
        {
            try
            {
                // BeginUpdate is paired with the EndUpdate in the finally block, so the dock
                // manager leaves update mode even when the restore throws.
                this.dockManager.BeginUpdate();
                this.barManager.RestoreFromXml(path);

                // The keys are tested in else-if order, so a caption that contains more than one
                // key is matched by the first one only. Matching panels get the hosted form's
                // container, the localized form text in place of the key, and the key stored again
                // in Tag.
                foreach (DevExpress.XtraBars.Docking.DockPanel panel in this.dockManager.Panels)
                {
                    if (panel.Text.Contains("OUTPUT"))
                    {
                        panel.Controls.Add(this.m_outputForm.Parent);
                        panel.Text = this.m_outputForm.Text;
                        panel.Tag = "OUTPUT";
                    }
                    else if (panel.Text.Contains("PJTREE"))
                    {
                        panel.Controls.Add(this.m_projTreeForm.Parent);
                        panel.Text = this.m_projTreeForm.Text;
                        panel.Tag = "PJTREE";
                    }
                    else if (panel.Text.Contains("PDLIST"))
                    {
                        panel.Controls.Add(this.m_prodListForm.Parent);
                        panel.Text = this.m_prodListForm.Text;
                        panel.Tag = "PDLIST";
                    }
                    else if (panel.Text.Contains("CONNMSG"))
                    {
                        panel.Controls.Add(this.m_connMsgForm.Parent);
                        panel.Text = this.m_connMsgForm.Text;
                        panel.Tag = "CONNMSG";
                    }
                    else if (panel.Text.Contains("CHECKMSG"))
                    {
                        panel.Controls.Add(this.m_checkingMsgForm.Parent);
                        panel.Text = this.m_checkingMsgForm.Text;
                        panel.Tag = "CHECKMSG";
                    }
                }

            } 
            catch(Exception ex)
            {
                DevExpress.XtraEditors.XtraMessageBox.Show(ex.ToString());
            }
            finally
            {
                this.dockManager.EndUpdate();
            }
            
        }

        /// <summary>
        /// The clicked menu item's caption is the layout name. For example, the caption "Debug"
        /// loads LAYOUT_PATH\Debug.lau.
        /// </summary>
        private void CustomLayout_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            try
            {
                string path = Utility.ProjectInfo.LAYOUT_PATH + "\\" + e.Item.Caption + ".lau";
                LoadLayout(path);

            }
            catch (Exception ex)
            {
                DevExpress.XtraEditors.XtraMessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Opens the delete-layout dialog modally. The layout menu is not refreshed here after the
        /// dialog closes.
        /// </summary>
        private void Menu_DeleteLayout_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            Layout.DeleteLayout dlgDeleteLayout = new Layout.DeleteLayout();
            dlgDeleteLayout.ShowDialog();
        }

        
        #endregion
        #region 關閉DevExpress子視窗到重現的方式，將舊的子視窗清除制接開啟
        /// <summary>
        /// Runs when a document tab is about to close. A network form document is kept open unless
        /// CloseNWFormFlag is set, and the flag allows only one close. A coupler form document is
        /// never closed: it is hidden, and the network document becomes the active one. Documents
        /// of any other kind close normally.
        /// </summary>
        private void tabbedView1_DocumentClosing(object sender, DevExpress.XtraBars.Docking2010.Views.DocumentCancelEventArgs e)
        {
            UserControl_Form userControl = (e.Document.Control as UserControl_Form);
            if (userControl.ChildForm is NWForm)
            {
                if (CloseNWFormFlag == false)
                {
                    // Blocks a user-initiated close of the network view. Only CloseForms sets the
                    // flag that lets it through.
                    e.Cancel = true;
                }
                else
                {
                    // Resetting the flag means any later close of a new network document is
                    // blocked again.
                    CloseNWFormFlag = false;
                }
            }
            else
            {
                if (userControl.ChildForm is ECATBuilder.EcatCouplerForm) 
                {
                    // Cancelling the close keeps the coupler form instance alive so it can be
                    // shown again. Only its container is hidden.
                    e.Cancel = true;
                    if (userControl.Visible)
                    {
                        userControl.Hide();

                        // Brings a network form document to the front after the coupler tab
                        // disappears, so a visible document stays in front.
                        foreach (DevExpress.XtraBars.Docking2010.Views.BaseDocument doc in tabbedView1.Documents)
                        {
                            if((doc.Control as UserControl_Form).ChildForm is NWForm)
                            {
                                tabbedView1.Controller.Activate(doc);
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Default Layout

        /// <summary>
        /// Loads DefLayout.lau from the executable's folder. LoadLayout catches and shows its own
        /// errors.
        /// </summary>
        private void Menu_DefaultLayout_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
        {
            string path = Utility.ProjectInfo.GetEipExePath() + "\\DefLayout.lau";

            LoadLayout(path);

        }
        #endregion
        #region Tab Display On/OFF
        /// <summary>
        /// Replaces the English captions of the tab context menu with strings from the "Layout"
        /// resource group. The match is on the exact English text.
        /// </summary>
        private void tabbedView1_PopupMenuShowing(object sender, DevExpress.XtraBars.Docking2010.Views.PopupMenuShowingEventArgs e)
        {
            for(int y = 0; y < e.Menu.Items.Count; y++)
            {
                if(e.Menu.Items[y].Caption == "Close")
                {
                    e.Menu.Items[y].Caption = Resource.Resx.MultiLanguage.GetString("Layout", "CLOSE");
                }
                else if(e.Menu.Items[y].Caption == "Pin Tab")
                {
                    e.Menu.Items[y].Caption = Resource.Resx.MultiLanguage.GetString("Layout", "PIN_TAB");
                }
                else if(e.Menu.Items[y].Caption == "Float")
                {
                    e.Menu.Items[y].Caption = Resource.Resx.MultiLanguage.GetString("Layout", "FLOAT");
                }
                else if(e.Menu.Items[y].Caption == "Close All But This")
                {
                    e.Menu.Items[y].Caption = Resource.Resx.MultiLanguage.GetString("Layout", "CLOSE_ALL_BUT_THIS");
                }
                else if(e.Menu.Items[y].Caption == "New Vertical Tab Group")
                {
                    e.Menu.Items[y].Caption = Resource.Resx.MultiLanguage.GetString("Layout", "NEWV");
                }
                else if(e.Menu.Items[y].Caption == "New Horizontal Tab Group")
                {
                    e.Menu.Items[y].Caption = Resource.Resx.MultiLanguage.GetString("Layout", "NEWH");
                }
                else if(e.Menu.Items[y].Caption == "Move to Next Tab Group")
                {
                    e.Menu.Items[y].Caption = Resource.Resx.MultiLanguage.GetString("Layout", "MOVEN");
                }
                else if(e.Menu.Items[y].Caption == "Move to Previous Tab Group")
                {
                    e.Menu.Items[y].Caption = Resource.Resx.MultiLanguage.GetString("Layout", "MOVEP");
                }
                else if(e.Menu.Items[y].Caption == "Dock as Tabbed Document")
                {
                    e.Menu.Items[y].Caption = Resource.Resx.MultiLanguage.GetString("Layout", "DOCK_AS_DOC");
                }
                else if(e.Menu.Items[y].Caption == "Unpin Tab")
                {
                    e.Menu.Items[y].Caption = Resource.Resx.MultiLanguage.GetString("Layout", "UNPIN");
                }
                else if(e.Menu.Items[y].Caption == "Close All But Pinned")
                {
                    e.Menu.Items[y].Caption = Resource.Resx.MultiLanguage.GetString("Layout", "CLOSE_ALL_BUT_PINNED");
                }
                else
                {
                    // A single caption not in the list sets Cancel for the whole menu event, not
                    // just for that item. The loop still goes on and translates the remaining
                    // items.
                    e.Cancel = true;
                }
            }
        }
        /// <summary>
        /// Translates the dock panel context menu in the same way. Unknown captions are left as
        /// they are, and this menu is never cancelled.
        /// </summary>
        private void dockManager_PopupMenuShowing(object sender, DevExpress.XtraBars.Docking.PopupMenuShowingEventArgs e)
        {
            for(int y = 0; y < e.Menu.Items.Count; y++)
            {
                if(e.Menu.Items[y].Caption == "Close")
                {
                    e.Menu.Items[y].Caption = Resource.Resx.MultiLanguage.GetString("Layout", "CLOSE");
                }
                else if(e.Menu.Items[y].Caption == "Dock")
                {
                    e.Menu.Items[y].Caption = Resource.Resx.MultiLanguage.GetString("Layout", "DOCK");
                }
                else if(e.Menu.Items[y].Caption == "Float")
                {
                    e.Menu.Items[y].Caption = Resource.Resx.MultiLanguage.GetString("Layout", "FLOAT");
                }
                else if(e.Menu.Items[y].Caption == "Auto Hide")
                {
                    e.Menu.Items[y].Caption = Resource.Resx.MultiLanguage.GetString("Layout", "AUTOHIDE");
                }
            }
        }
        /// <summary>
        /// Add the Tag value to dock panel as name
        /// </summary>
        private void ChangeDockPanelName()
        {
            // Toggles the key on and off. If the caption lacks its Tag, the Tag is appended (for
            // example "Output" becomes "OutputOUTPUT"); otherwise every occurrence is removed, so
            // two calls give back the original caption. Panels with no Tag are skipped.
            foreach (DevExpress.XtraBars.Docking.DockPanel panel in this.dockManager.Panels)
            {
               if(panel.Tag != null)
                {
                    if(!panel.Text.Contains((string)panel.Tag))
                    {
                        panel.Text +=  panel.Tag;
                    }                    
                    else
                    {
                        string strPanelName = panel.Text.Replace(panel.Tag as string, "");
                        panel.Text = strPanelName;
                    }
                }
            }
        }
        #endregion

        #region Init Toolbar & Menu 

        /// <summary>
        /// Sets the no-project menu state. All four toolbars are marked visible, project and device
        /// commands are disabled, and Copy and Paste stay enabled. CloseForms calls this when a
        /// project closes.
        /// </summary>
        private void InitToolbar()
        {
            Menu_StandToolbar.Checked = true;
            Menu_EditToolbar.Checked = true;
            Menu_DevToolbar.Checked = true;
            Menu_CommToolbar.Checked = true;
            Menu_Save.Enabled = false;
            Menu_SaveAs.Enabled = false;
            Menu_Close.Enabled = false;
            Menu_Cut.Enabled = false;
            Menu_Copy.Enabled = true;
            Menu_Paste.Enabled = true;
            Menu_Delete.Enabled = false;
            Menu_Uploader.Enabled = false;
            Menu_Downloader.Enabled = false;
            Menu_OnlineMode.Enabled = false;
            Menu_Workspace.Enabled = false;
            Menu_Edit.Enabled = false;
            Menu_View.Enabled = false;
            Menu_Operate.Enabled = false;
            Menu_ScanNW.Enabled = false;
            Menu_Check.Enabled = false;
        }

        /// <summary>
        /// Builds the workspace for an opened project. It gets the operator first, because the node
        /// count decides whether upload and download are enabled. It then creates the docked
        /// windows and the network document inside one dock/tab update batch.
        /// </summary>
        private void InitForms()
        {
            Operator = Utility.ProjectInfo.GetOperator();
            Menu_Save.Enabled = true;
            Menu_Close.Enabled = true;
            Menu_Workspace.Enabled = true;
            Menu_Edit.Enabled = true;
            Menu_View.Enabled = true;
            Menu_Operate.Enabled = true;
            Menu_ScanNW.Enabled = true;
            Menu_Check.Enabled = true;
            

            // With zero nodes, the uploader and downloader stay disabled as InitToolbar left them.
            if(Operator.GetNodeCount() > 0)
            {
               EnabledProjectUpDownloader(true);
            }

            // Batches all panel and document creation so the layout is recalculated once, at the
            // EndUpdate calls at the end.
            dockManager.BeginUpdate();
            tabbedView1.BeginUpdate();

            m_outputForm = new MessageWindow.OutputMsgForm();
            DevExpress.XtraBars.Docking.DockPanel outputPanel = DockAsSplit(m_outputForm, m_outputForm.Text, DevExpress.XtraBars.Docking.DockingStyle.Bottom, true);
            outputPanel.Options.ShowCloseButton = true;
            outputPanel.Tag = "OUTPUT";
            // Each message panel is created, tagged and then closed at once. It exists for the
            // Show callbacks and for LoadLayout, but stays hidden until it is requested.
            outputPanel.Close();

            m_connMsgForm = new MessageWindow.ConnMsgForm();
            DevExpress.XtraBars.Docking.DockPanel connPanel = DockAsSplit(m_connMsgForm, m_connMsgForm.Text, DevExpress.XtraBars.Docking.DockingStyle.Bottom, true);
            connPanel.Options.ShowCloseButton = true;
            connPanel.Tag = "CONNMSG";
            connPanel.Close();

            m_checkingMsgForm = new MessageWindow.CheckingMsgForm();
            DevExpress.XtraBars.Docking.DockPanel checkingPanel = DockAsSplit(m_checkingMsgForm, m_checkingMsgForm.Text, DevExpress.XtraBars.Docking.DockingStyle.Bottom, true);
            checkingPanel.Options.ShowCloseButton = true;
            checkingPanel.Tag = "CHECKMSG";
            checkingPanel.Close();

             // The project tree and product list panels are not closed, so they appear right away.
             // No close-button option is set on them.
             m_projTreeForm = new ProjTreeForm(this);
            m_projTreeForm.InitForm();
            projTreePanel = DockAsSplit(m_projTreeForm, m_projTreeForm.Text, DevExpress.XtraBars.Docking.DockingStyle.Left, false);
            projTreePanel.Tag = "PJTREE";

            m_prodListForm = new ProdListForm(this);

            prodListPanel = DockAsSplit(m_prodListForm, m_prodListForm.Text, DevExpress.XtraBars.Docking.DockingStyle.Right, false);
            prodListPanel.Tag = "PDLIST";

            // The callbacks must be bound after the three message forms exist, because they take
            // those instances' methods. They run before the network form is built, so they are
            // already bound while it is constructed.
            InitCallBackFunc();
            m_nwForm = new NWForm(this);


            DockAsDocumentTab(m_nwForm, m_nwForm.Text);
                                               
            // Tab documents may not be floated, pinned or docked elsewhere. They can only be
            // switched between and closed.
            tabbedView1.DocumentProperties.AllowFloat = false;
            tabbedView1.DocumentProperties.AllowPin = false;
            tabbedView1.DocumentProperties.AllowDock = false;
            dockManager.EndUpdate();
            tabbedView1.EndUpdate();
            this.Focus();
        }

        /// <summary>
        /// Points the shared Callback delegates at the current message windows. AddMessages and
        /// ClearAllMessages are bound to the instances that exist at this moment, while the Show
        /// lambdas read the form fields each time they run. Each new set of forms from InitForms
        /// therefore needs this call again.
        /// </summary>
        private void InitCallBackFunc()
        {
            Callback.CheckingMsgWindow.AddMessages = m_checkingMsgForm.AddMessages;
            Callback.CheckingMsgWindow.ClearAllMessages = m_checkingMsgForm.ClearAllMessages;
            Callback.CheckingMsgWindow.Show = ()=>{ SwitchShowHideBottomDock(m_checkingMsgForm.Text, false); };

            Callback.ConnectionMsgWindow.AddMessages = m_connMsgForm.AddMessages;
            Callback.ConnectionMsgWindow.ClearAllMessages = m_connMsgForm.ClearAllMessages;
            Callback.ConnectionMsgWindow.Show = ()=>{ SwitchShowHideBottomDock(m_connMsgForm.Text, false); };

            Callback.OutputMsgWindow.AddMessages = m_outputForm.AddMessages;
            Callback.OutputMsgWindow.ClearAllMessages = m_outputForm.ClearAllMessages;
            Callback.OutputMsgWindow.Show = () => { SwitchShowHideBottomDock(m_outputForm.Text, false); };
        }
        #endregion
        #region Close Forms
        /// <summary>
        /// Tears down the open project. It restores the menu state first, closes each form that
        /// exists, removes every dock panel, closes all tab documents and clears the operated flag.
        /// </summary>
        private void CloseForms()
        {
            InitToolbar();

            if (m_projTreeForm != null)
            {
                m_projTreeForm.Close();
            }

            if (m_prodListForm != null)
            {
                m_prodListForm.Close();
            }
            
            if (m_nwForm != null)
            {
                m_nwForm.Close();
                // This must be set before the CloseAll call below. Otherwise
                // tabbedView1_DocumentClosing would cancel the network document's close.
                CloseNWFormFlag = true;
            }

            if (m_outputForm != null)
            {
                m_outputForm.Close();
            }

            if (m_connMsgForm != null)
            {
                m_connMsgForm.Close();
            }

            if (m_checkingMsgForm != null)
            {
                m_checkingMsgForm.Close();
            }
            // Removes every dock panel, including the tagged message, tree and product panels.
            // InitForms creates them again for the next project.
            dockManager.Clear();
            tabbedView1.Controller.CloseAll();
            Utility.ProjectInfo.IsOperated = false;
        }

        #endregion

        /// <summary>
        /// Unchecks the View menu entry that belongs to a closed message panel. PJTREE and PDLIST
        /// panels have no entry here, and untagged panels are ignored.
        /// </summary>
        private  void dockManager_ClosedPanel(object sender, DevExpress.XtraBars.Docking.DockPanelEventArgs e)
        {
            if (e.Panel.Tag == null)
            {
                return;
            }

            String panelTag = (string)e.Panel.Tag;

            if (panelTag == "OUTPUT")
            {
                Menu_OutputWindow.Checked = false;
            }

            else if (panelTag == "CONNMSG")
            {
                barButtonItem_ConnectionWindow.Checked = false;
            }

            else if (panelTag == "CHECKMSG")
            {
                barButtonItem_CheckingWindow.Checked = false;
            }
        }

        /// <summary>
        /// Merges nodeB's child elements into nodeA. For each child of B, the first child of A with
        /// the same name is looked up. Matching EdsName elements are replaced, other matches are
        /// merged recursively, and unmatched children are appended. For example, A
        /// &lt;Dev&gt;&lt;EdsName&gt;old&lt;/EdsName&gt;&lt;Cfg&gt;&lt;X/&gt;&lt;/Cfg&gt;&lt;/Dev&gt;
        /// merged with B
        /// &lt;Dev&gt;&lt;EdsName&gt;new&lt;/EdsName&gt;&lt;Cfg&gt;&lt;Y/&gt;&lt;/Cfg&gt;&lt;/Dev&gt;
        /// gives Cfg with X and Y, followed by the new EdsName at the end.
        /// </summary>
        private void RecursiveMerge(ref System.Xml.Linq.XElement nodeA, System.Xml.Linq.XElement nodeB)
        {
            if (nodeB == null)
            {
                return;
            }

            foreach (var nodeBEle in nodeB.Elements())
            {
                string name = nodeBEle.Name.ToString();

                // Only the first A child with that name takes part. Text-only elements that match
                // are recursed into without copying B's text, so A <Ver>1</Ver> keeps 1 when B has
                // <Ver>2</Ver>.
                var nodeAName = nodeA.Elements().FirstOrDefault(x => x.Name.ToString() == name);
                if (nodeAName != null)
                {
                    //進來這裡代表設備已經是舊版本需要換成新的ESI
                    //刪掉A節點在最後方加上B設備
                    if (name.Contains("EdsName"))
                    {
                        // Replacing means deleting and appending, so the new EdsName element moves
                        // to the end of A's children.
                        nodeAName.Remove();
                        nodeA.Add(nodeBEle);
                    }
                    else
                    {
                        RecursiveMerge(ref nodeAName, nodeBEle);
                    }

                }
                else
                {
                    // A child whose name is new to A is appended at the end.
                    nodeA.Add(nodeBEle);
                }
            }
         }

        /// <summary>
        /// Returns the current network form. This is null before the first InitForms call.
        /// </summary>
        public NWForm GetNWForm()
        {
            return this.m_nwForm;
        }

        /// <summary>
        /// Left-pads a "0x" hex ID to eight digits. For example, "0x1A2B" becomes "1A2B", then
        /// "00001A2B", then "0x00001A2B". IDs already 10 characters long, IDs without the lowercase
        /// "0x" prefix, and longer IDs (PadLeft never truncates) come back unchanged.
        /// </summary>
        public static string PadDeltaModuleID(string deviceId)
        {
            if(deviceId.StartsWith("0x") && deviceId.Length != 10)
            {
                deviceId = deviceId.Substring(2, deviceId.Length - 2);
                deviceId = deviceId.PadLeft(8, '0');
                deviceId = deviceId.Insert(0, "0x");
            }
            return deviceId;
        }

        private void InitUICulture()
        {
            try
            {
                // An unknown or null language code makes the CultureInfo constructor throw, so the
                // UI falls back to en-US.
                Infralution.Localization.CultureManager.ApplicationUICulture = new CultureInfo(Utility.ProjectInfo.LangCode);
            }
            catch (Exception)
            {
                Infralution.Localization.CultureManager.ApplicationUICulture = new CultureInfo("en-US");
            }

            // Installs the custom DevExpress localizer after the culture is set.
            DevExpress.XtraEditors.Controls.Localizer.Active = new LocalizerDX();
        }
        
        //刪掉除了Ini的檔案，此裡為暫存檔，關IDE刪除用
        private void DeleteUnUsedFiles()
        {
            // Cleans the project folder first, then deletes every file directly inside ECATTEMP.
            // Subfolders and their files are not touched.
            DeleteUnUsedProjFiles();
            //ECAT暫存資料夾路徑
            string ecatTempPath = Utility.ProjectInfo.EcatProjectPath + "\\ECATTEMP";
            string[] allFiles = Directory.GetFiles(ecatTempPath);
            foreach (var file in allFiles)
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Deletes top-level files in the project folder except UI files, ENI files and the I/O
        /// mapping file, which is matched by exact name. A missing folder makes this a no-op.
        /// </summary>
        private void DeleteUnUsedProjFiles()
        {
            string projectPath = Utility.ProjectInfo.ProjectPath;
            if (!Directory.Exists(projectPath))
                return;
            string[] allFiles = Directory.GetFiles(projectPath);
            foreach (var file in allFiles)
            {
                string fileName = Path.GetFileName(file);
                if (!fileName.EndsWith(Utility.ProjectInfo.ECAT_UI_FILE_EXT) &&
                    !fileName.EndsWith(Utility.ProjectInfo.ECAT_ENI_EXT) &&
                    !fileName.Equals(Utility.ProjectInfo.ECAT_IOMAPPING))
                {
                    File.Delete(file);
                }
            }
        }

        /// <summary>
        /// Keeps only top-level files whose name ends with the version-info suffix. All other
        /// project files are deleted.
        /// </summary>
        private void DeleteUnUsedFilesExcludeVersonInfo()
        {
            string projectPath = Utility.ProjectInfo.ProjectPath;
            if (!Directory.Exists(projectPath))
                return;
            string[] allFiles = Directory.GetFiles(projectPath);
            foreach (var file in allFiles)
            {
                if (!Path.GetFileName(file).EndsWith(Utility.ProjectInfo.ECAT_VERSION))
                {
                    File.Delete(file);
                }
            }
        }

        /// <summary>
        /// Saves the project and returns whether it succeeded. It returns false at once, with no
        /// UI, when the project path or name is empty.
        /// </summary>
        public bool SaveProject()
        {
            if (string.IsNullOrEmpty(Utility.ProjectInfo.ProjectPath) || string.IsNullOrEmpty(Utility.ProjectInfo.ProjectName))
                return false;
            // Closes any wait form left open, so only one is visible during the save.
            if (splashScreenManager.IsSplashFormVisible)
                splashScreenManager.CloseWaitForm();

            //顯示等待視窗
            splashScreenManager.ShowWaitForm();
            splashScreenManager.SetWaitFormDescription(Resource.Resx.MultiLanguage.GetString("ECATLang", "SaveECATProj") + "...");

            // The first generation step that fails fills strException, closes the wait form, shows
            // the error and returns false. The later steps are skipped.
            string strException = "";
            //產生 UI file
            if (!CreateECATProject(ref strException))
            {
                splashScreenManager.CloseWaitForm();
                XtraMessageBox.Show(strException, "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            //產生ENI檔
            if (!CreateEcatEni(ref strException))
            {
                splashScreenManager.CloseWaitForm();
                XtraMessageBox.Show(strException, "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // The I/O mapping ini is built from the network form, so this step needs the form that
            // InitForms created.
            if (!TagForIsp.WriteIOMappingIniEx(this.m_nwForm))
            {
                splashScreenManager.CloseWaitForm();
                XtraMessageBox.Show("Save fail!\nGererate I/O mapping ini file failure", "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            //先移除ESI Folder
            if (Directory.Exists(Path.Combine(Utility.ProjectInfo.ProjectPath, "ESI")))
                Directory.Delete(Path.Combine(Utility.ProjectInfo.ProjectPath, "ESI"), true);
            //判斷是否有ESI
            if (ECATBuilder.EIP.EnviromentSetting.Instance.ProjectSetting.IsAttachESIFile)
            {
                // The ESI folder was removed just above, so it is rebuilt from scratch on every
                // save. When attaching is turned off, any earlier copy simply disappears.
                List<EIPBuilder.NetworkNode.ModuleInfo> arrModuleList = Operator.GetAllModuleInfoList(true);
                HashSet<string> ESIPath = new HashSet<string>();
                HashSet<string> DictPath = new HashSet<string>();
                HashSet<string> DiagPath = new HashSet<string>();
                //複製ESI至專案
                foreach (EIPBuilder.NetworkNode.ModuleInfo moduleInfo in arrModuleList)
                {
                    string esiFilePath = ECATBuilder.EcatUtility.GetEsiPath(moduleInfo);
                    // Modules with no ESI path are skipped, and so are modules whose ESI file
                    // already sits directly in the project folder.
                    if (!string.IsNullOrWhiteSpace(esiFilePath) && !string.Equals(Path.GetDirectoryName(esiFilePath), Utility.ProjectInfo.ProjectPath))
                    {
                        try
                        {
                            // Modules that share one ESI file copy it only once. The continue
                            // moves on to the next module.
                            if (ESIPath.Contains(esiFilePath))
                            {
                                continue;
                            }
                            string esiFileName = Path.GetFileName(esiFilePath);
                            string esiFileDir = Path.GetDirectoryName(esiFilePath);
                            
                            // CreateDirectory does nothing when the folder already exists.
                            Directory.CreateDirectory(Path.Combine(Utility.ProjectInfo.ProjectPath, "ESI"));
                            File.Copy(esiFilePath, Path.Combine(Utility.ProjectInfo.ProjectPath, "ESI", esiFileName), true);
                            ESIPath.Add(esiFilePath);

                            //要複製的EtherCATDictFile，可能有subEtherCatDict，要一併複製
                            List<string> dictList = ECATBuilder.EcatUtility.GetEtherCatDictEsiPath(esiFilePath);
                            foreach (string dictPath in dictList)
                            {
                                // Dictionary paths are relative to the ESI file's folder and keep
                                // their subfolders. For example, "Dict\A.xml" next to
                                // C:\esi\dev.xml is copied to Project\ESI\Dict\A.xml. The set key
                                // is the relative path, so the same relative name from another ESI
                                // folder is copied only once.
                                if (!DictPath.Contains(dictPath) && !string.IsNullOrWhiteSpace(dictPath) && File.Exists(Path.Combine(esiFileDir, dictPath)))
                                {
                                    string dictDir = Path.GetDirectoryName(dictPath);
                                    Directory.CreateDirectory(Path.Combine(Utility.ProjectInfo.ProjectPath, "ESI", dictDir));
                                    File.Copy(Path.Combine(esiFileDir, dictPath), Path.Combine(Utility.ProjectInfo.ProjectPath, "ESI", dictPath), true);
                                    DictPath.Add(dictPath);
                                }
                            }
                            //要複製的DiagMessageFile，可能有subDiagFile，要一併複製
                            List<string> diagList = ECATBuilder.EcatUtility.GetEtherCatDiagFileEsiPath(esiFilePath);
                            foreach (string diagPath in diagList)
                            {
                                // Diagnostic files follow the same relative-path copy and the same
                                // first-wins rule as the dictionaries.
                                if (!DiagPath.Contains(diagPath) && !string.IsNullOrWhiteSpace(diagPath) && File.Exists(Path.Combine(esiFileDir, diagPath)))
                                {
                                    string diagDir = Path.GetDirectoryName(diagPath);
                                    Directory.CreateDirectory(Path.Combine(Utility.ProjectInfo.ProjectPath, "ESI", diagDir));
                                    File.Copy(Path.Combine(esiFileDir, diagPath), Path.Combine(Utility.ProjectInfo.ProjectPath, "ESI", diagPath), true);
                                    DiagPath.Add(diagPath);
                                }
                            }

                            //判斷Ether CAT Module File是否有放在不同路徑
                            string esiModulePath = ECATBuilder.EcatUtility.GetEtherCatModuleEsiPath(esiFilePath);
                            // An ESI file with no separate module file needs nothing more, so the
                            // next module begins.
                            if (string.IsNullOrWhiteSpace(esiModulePath))
                            {
                                continue;
                            }

                            // The module file path is resolved against the ESI file's folder.
                            string modulePath = Path.Combine(esiFileDir, esiModulePath);
                            if (File.Exists(modulePath))
                            {
                                //找到路徑存在
                                if (DictPath.Contains(modulePath))
                                {
                                    // Module files are recorded in DictPath by their full path, so
                                    // a module file shared by several ESI files is copied only
                                    // once.
                                    continue;
                                }

                                // Copying keeps the module file's relative folder structure under
                                // the project's ESI folder.
                                string directoryName = Path.GetDirectoryName(esiModulePath);
                                Directory.CreateDirectory(Path.Combine(Utility.ProjectInfo.ProjectPath, "ESI", directoryName));
                                File.Copy(modulePath, Path.Combine(Utility.ProjectInfo.ProjectPath, "ESI", esiModulePath), true);
                                DictPath.Add(modulePath);

                                //要複製的EtherCATDictFile，可能有subEtherCatDict，要一併複製
                                List<string> moduleDictList = ECATBuilder.EcatUtility.GetEtherCatDictEsiPath(modulePath);
                                // The module file's own dictionary references are also resolved
                                // against the ESI file's folder, not against the module file's
                                // folder.
                                foreach (string dictPath in moduleDictList)
                                {
                                    if (!DictPath.Contains(dictPath) && !string.IsNullOrWhiteSpace(dictPath) && File.Exists(Path.Combine(esiFileDir, dictPath)))
                                    {
                                        string dictDir = Path.GetDirectoryName(dictPath);
                                        Directory.CreateDirectory(Path.Combine(Utility.ProjectInfo.ProjectPath, "ESI", dictDir));
                                        File.Copy(Path.Combine(esiFileDir, dictPath), Path.Combine(Utility.ProjectInfo.ProjectPath, "ESI", dictPath), true);
                                        DictPath.Add(dictPath);
                                    }
                                }
                                //要複製的DiagMessageFile，可能有subDiagFile，要一併複製
                                List<string> moduleDiagList = ECATBuilder.EcatUtility.GetEtherCatDiagFileEsiPath(modulePath);
                                // The module file's diagnostic files are copied with the same
                                // rules.
                                foreach (string diagPath in moduleDiagList)
                                {
                                    if (!DiagPath.Contains(diagPath) && !string.IsNullOrWhiteSpace(diagPath) && File.Exists(Path.Combine(esiFileDir, diagPath)))
                                    {
                                        string diagDir = Path.GetDirectoryName(diagPath);
                                        Directory.CreateDirectory(Path.Combine(Utility.ProjectInfo.ProjectPath, "ESI", diagDir));
                                        File.Copy(Path.Combine(esiFileDir, diagPath), Path.Combine(Utility.ProjectInfo.ProjectPath, "ESI", diagPath), true);
                                        DiagPath.Add(diagPath);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A copy failure is only logged. The remaining modules are still
                            // processed, and the save still returns true.
                            Delta.PLC.Common.Logger.Log.Write(Delta.PLC.Common.Logger.Level.ERROR, ex.ToString());
                        }
                    }
                }
            }
            //關閉等待視窗
            splashScreenManager.CloseWaitForm();

            // Clearing the operated flag marks the project as saved, and the undo/redo history is
            // cleared.
            Utility.ProjectInfo.IsOperated = false;
            ECATBuilder.EcatUtility.UndoRedoMemontoClear();
            return true;
        }
    }
}
