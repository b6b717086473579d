/*
 * Handles the main window's menu and toolbar commands and some window-level plumbing. Commands
 * that need the controller first call CommSetInfo.CheckCommgrStatus; on failure they show the
 * error and open the communication settings dialog instead of running. The tile and tab commands
 * rebuild the tabbedView1 layout by floating every document and docking it again. Three
 * message-window check items share SwitchShowHideBottomDock to show or hide a panel looked up by
 * its caption. On closing, the form can save or discard the project, then sends message 0x467 to
 * windows whose titles contain the HWCONFIG title. WndProc acts on messages 1225, 1229 and 1232.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.LookAndFeel;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraBars.Docking2010;
using DevExpress.XtraBars.Docking2010.Views;
using DevExpress.XtraBars.Docking2010.Views.Tabbed;
using DevExpress.XtraEditors;
using DevExpress.XtraSplashScreen;
using Microsoft.Win32;
using ECATBuilder;
using EIPBuilder.EIP.About;
using EIPBuilder.Layout;
using EIPBuilder.MessageWindow;
using EIPBuilder.NetworkNode;
using EIPBuilder.Utility;
using Resource.Resx;

namespace EIPBuilder.EIP
{
    public partial class MainForm : XtraForm, IMainForm_Subject
    {
        /// <summary>
        /// Call download form
        /// </summary>
        private void Menu_Downloader_ItemClick(object sender, ItemClickEventArgs e)
        {
            string strErrMsg;
            // The communication check comes first, so nothing is sent to the device when the
            // connection manager is not ready; strErrMsg carries the text that is shown.
            if (!CommSetInfo.CheckCommgrStatus(out strErrMsg))
            {
                string strMsg = strErrMsg;
                string strCaption = MultiLanguage.GetString("Common", "ERROR");
                XtraMessageBox.Show(strMsg, strCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);

                // After the error, the user goes straight to the communication settings so the
                // problem can be fixed before trying again.
                CommSetForm commSetForm = new CommSetForm();
                commSetForm.ShowDialog();
            }
            else
            {
                // Observers are told before the confirmation prompt, so they run even if the user
                // then answers No.
                NotifyObservers_BeforeLaunchUpDownForm(false);
                DialogResult result = XtraMessageBox.Show(MultiLanguage.GetString("Main", "CONFIRM_ECAT_DOWNLOAD"), "ECAT Builder", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (result == DialogResult.Yes)
                {
                    // If every station is disabled, the user is warned, and only OK goes on with
                    // the download; Cancel or closing the box returns without downloading.
                    if (ProjectInfo.GetOperator().GetNetwork().IsDisableAllStation)
                    {
                        //Cannot execute Download, because all slaves are disable.
                        DialogResult selection = DevExpress.XtraEditors.XtraMessageBox.Show(Resource.Resx.MultiLanguage.GetString("Main", "WarningForDisableSlaves"), "ECAT Builder", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                        if (selection != DialogResult.OK)
                            return;
                    }
                    // The new instance is not stored; only its construction is used here, with
                    // false as the second argument.
                    new ECATBuilder.ECATUploadDownload(this, false);
                }
            }
        }

        /// <summary>
        /// Call diagnostics form
        /// </summary>
        private void Menu_Diagnose_ItemClick(object sender, ItemClickEventArgs e)
        {
            string strErrMsg = "";
            // Same gate as the download command: a failed check opens the settings dialog, and the
            // diagnose form opens only when the check passes.
            if (!CommSetInfo.CheckCommgrStatus(out strErrMsg))
            {
                string strMsg = strErrMsg;
                string strCaption = MultiLanguage.GetString("Common", "ERROR");
                XtraMessageBox.Show(strMsg, strCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);

                CommSetForm commSetForm = new CommSetForm();
                commSetForm.ShowDialog();
            }
            else
            {
                ECATBuilder.ECATDiagnoseForm frmPlc = new ECATBuilder.ECATDiagnoseForm();
                frmPlc.ShowDialog();
            }
        }

        /// <summary>
        /// Call scan network form
        /// </summary>
        private void Menu_ScanNW_ItemClick(object sender, ItemClickEventArgs e)
        {
            string strErrMsg = "";
            // Same gate again; the scan form gets this form as its owner argument, which the
            // diagnose form does not.
            if (!CommSetInfo.CheckCommgrStatus(out strErrMsg))
            {
                string strMsg = strErrMsg;
                string strCaption = MultiLanguage.GetString("Common", "ERROR");
                XtraMessageBox.Show(strMsg, strCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);

                CommSetForm commSetForm = new CommSetForm();
                commSetForm.ShowDialog();
            }
            else
            {
                ECATBuilder.ECATScanForm frmScan = new ECATBuilder.ECATScanForm(this);
                frmScan.ShowDialog();
            }
        }

        /// <summary>
        /// Create vertical sorted document windows.
        /// </summary>
        private void Menu_TileVert_ItemClick(object sender, ItemClickEventArgs e)
        {
            // BeginUpdate and EndUpdate bracket the rebuild so the view is not redrawn after each
            // float and dock step.
            tabbedView1.BeginUpdate();
            List<BaseDocument> allDocuments = new List<BaseDocument>();
            // The documents are copied into a list first because floating and docking change
            // tabbedView1.Documents while the loops run.
            allDocuments.AddRange(tabbedView1.Documents);
            // Floating runs in reverse order; the list is reversed back at the later step so
            // docking uses the original order.
            allDocuments.Reverse();
            foreach (var order in allDocuments)
            {
                tabbedView1.Controller.Float(order);
            }
            // Documents are added to a group when docked, so an empty group is created if none is
            // left.
            if (tabbedView1.DocumentGroups.Count == 0)
            {
                DocumentGroup documentGroup = new DocumentGroup();
                tabbedView1.DocumentGroups.Add(documentGroup);
            }
            this.BringToFront();
            tabbedView1.Controller.DockAll();
            allDocuments.Reverse();
            int index = 0;
            foreach (var order in allDocuments)
            {
                tabbedView1.Controller.Dock(order);
                // Each document gets its own vertical group at the next index; for three documents
                // the indexes are 0, 1 and 2, giving three side-by-side columns in the original
                // order.
                tabbedView1.Controller.CreateNewDocumentGroup(order as Document, Orientation.Vertical, index);
                index++;
            }
            tabbedView1.EndUpdate();
        }

        /// <summary>
        /// Create horizontal sorted document windows.
        /// </summary>
        private void Menu_TileHori_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Same steps as the vertical tile, except the groups are created with
            // Orientation.Horizontal.
            tabbedView1.BeginUpdate();
            List<BaseDocument> allDocuments = new List<BaseDocument>();
            allDocuments.AddRange(tabbedView1.Documents);
            allDocuments.Reverse();
            foreach (var order in allDocuments)
            {
                tabbedView1.Controller.Float(order);
            }
            if (tabbedView1.DocumentGroups.Count == 0)
            {
                DocumentGroup documentGroup = new DocumentGroup();
                tabbedView1.DocumentGroups.Add(documentGroup);
            }
            this.BringToFront();
            tabbedView1.Controller.DockAll();
            allDocuments.Reverse();
            int index = 0;
            foreach (var order in allDocuments)
            {
                tabbedView1.Controller.Dock(order);
                // With three documents, indexes 0, 1 and 2 stack the groups as rows in the
                // original order.
                tabbedView1.Controller.CreateNewDocumentGroup(order as Document, Orientation.Horizontal, index);
                index++;
            }
            tabbedView1.EndUpdate();
        }

        /// <summary>
        /// Create tab sorted document windows.
        /// </summary>
        private void Menu_TabSwitch_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Same float-then-DockAll steps as the tile commands, but with no per-document groups,
            // so DockAll leaves the documents as tabs.
            tabbedView1.BeginUpdate();
            List<BaseDocument> allDocuments = new List<BaseDocument>();
            allDocuments.AddRange(tabbedView1.Documents);
            allDocuments.Reverse();
            foreach (var order in allDocuments)
            {
                tabbedView1.Controller.Float(order);
            }
            if (tabbedView1.DocumentGroups.Count == 0)
            {
                DocumentGroup documentGroup = new DocumentGroup();
                tabbedView1.DocumentGroups.Add(documentGroup);
            }
            this.BringToFront();
            tabbedView1.Controller.DockAll();
            tabbedView1.EndUpdate();
        }

        /// <summary>
        /// Open modal window about information.
        /// </summary>
        private void Menu_About_ItemClick(object sender, ItemClickEventArgs e)
        {
            AboutForm menuAbout = new AboutForm();
            menuAbout.ShowDialog();
        }

        /// <summary>
        /// Print helper function.
        /// </summary>
        private void Menu_PrintScreen_ItemClick(object sender, ItemClickEventArgs e)
        {
            // The print form gets the network form and this form.
            PrintForm menuPrint = new PrintForm(m_nwForm, this);
            menuPrint.ShowDialog();
        }

        /// <summary>
        /// Main form closed action
        /// </summary>
        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Any splash or wait form still open is closed before the manager is disposed.
            SplashScreenManager.CloseForm(false);
            splashScreenManager.Dispose();
        }

        /// <summary>
        /// Control show or hide the stand toolbar.
        /// </summary>
        private void Menu_StandToolbar_ItemClick(object sender, ItemClickEventArgs e)
        {
            // The menu check mark is set together with visibility so the two always agree; the
            // same pattern is used for the other toolbar toggles.
            if (standToolbar.Visible == false)
            {
                Menu_StandToolbar.Checked = true;
                standToolbar.Visible = true;
            }
            else
            {
                Menu_StandToolbar.Checked = false;
                standToolbar.Visible = false;
            }
        }

        /// <summary>
        /// Control show or hide the edit toolbar.
        /// </summary>
        private void Menu_EditToolbar_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (editToolbar.Visible == false)
            {
                Menu_EditToolbar.Checked = true;
                editToolbar.Visible = true;
            }
            else
            {
                Menu_EditToolbar.Checked = false;
                editToolbar.Visible = false;
            }
        }

        /// <summary>
        /// Control show or hide the development tool bar.
        /// </summary>
        private void Menu_DevToolbar_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (devToolbar.Visible == false)
            {
                Menu_DevToolbar.Checked = true;
                devToolbar.Visible = true;
            }
            else
            {
                Menu_DevToolbar.Checked = false;
                devToolbar.Visible = false;
            }
        }

        /// <summary>
        /// Control shoe or hide output message form.
        /// </summary>
        private void Menu_OutputWindow_CheckedChanged(object sender, ItemClickEventArgs e)
        {
            BarCheckItem item = sender as BarCheckItem;
            // isHide is the opposite of the item's Checked state: a checked item shows the output
            // panel, an unchecked one closes it. The panel is found by the form's Text, so that
            // caption must match the dock panel's Text.
            SwitchShowHideBottomDock(m_outputForm.Text, !item.Checked);
        }

        /// <summary>
        /// Control show or hide connection message form.
        /// </summary>
        private void barButtonItem_ConnectionWindow_CheckedChanged(object sender, ItemClickEventArgs e)
        {
            BarCheckItem item = sender as BarCheckItem;
            // Same as the output window: the connection message panel is found by
            // m_connMsgForm.Text.
            SwitchShowHideBottomDock(m_connMsgForm.Text, !item.Checked);
        }

        /// <summary>
        /// Control show or hide checking message form.
        /// </summary>
        private void barButtonItem_CheckingWindow_CheckedChanged(object sender, ItemClickEventArgs e)
        {
            BarCheckItem item = sender as BarCheckItem;
            // Same as the output window: the checking message panel is found by
            // m_checkingMsgForm.Text.
            SwitchShowHideBottomDock(m_checkingMsgForm.Text, !item.Checked);
        }

        /// <summary>
        /// Control show or hide the communication tool bar.
        /// </summary>
        private void Menu_CommToolbar_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (commToolbar.Visible == false)
            {
                Menu_CommToolbar.Checked = true;
                commToolbar.Visible = true;
            }
            else
            {
                Menu_CommToolbar.Checked = false;
                commToolbar.Visible = false;
            }
        }

        /// <summary>
        /// Set communication parameter.
        /// </summary>
        private void Menu_CommSetting_ItemClick(object sender, ItemClickEventArgs e)
        {
            CommSetForm frmSet = new CommSetForm();
            frmSet.ShowDialog();
        }

        /// <summary>
        /// Call IP manager tool.
        /// </summary>
        private void Menu_IPSetting_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                string cultureName = Thread.CurrentThread.CurrentUICulture.Name;
                // The current UI culture name, such as "en-US", is the only argument, so the tool
                // can match the builder's language. Any start failure is caught and ignored with
                // no message.
                Process.Start(ProjectInfo.GetEipExePath() + "\\Tools\\IPManager\\IPManager.exe", cultureName);
            }
            catch
            { }
        }

        /// <summary>
        /// Call Performance Test tool
        /// </summary>
        private void Menu_PerformTest_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                string cultureName = Thread.CurrentThread.CurrentUICulture.Name;
                // Same launch pattern as the IP manager: the culture name is the argument and
                // failures are ignored.
                Process.Start(ProjectInfo.GetEipExePath() + "\\Tools\\PerformanceTest\\PerformanceTest.exe", cultureName);
            }
            catch
            { }
        }

        /// <summary>
        /// Call EDS Importer tool
        /// </summary>
        private void Menu_EDSImporter_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                // Builds the argument "LangCode,ECAT,'ProjectPath'," with the path in single
                // quotes. For example, code 1033 and path C:\P gives 1033,ECAT,'C:\P',.
                string arg = ProjectInfo.LangCode + ",ECAT,\'" + ProjectInfo.EcatProjectPath + "\',";
                // WaitForExit blocks this handler, and so the UI thread, until FileManager exits.
                // Backslashes are replaced with the platform separator before the path is started.
                Process.Start((ProjectInfo.GetEipExePath() + "\\Tools\\FileManager\\FileManager.exe").Replace('\\', Path.DirectorySeparatorChar), arg).WaitForExit();
            }
            catch
            { }
        }

        /// <summary>
        /// Call Ping Test tool
        /// </summary>
        private void Menu_PingTest_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                string cultureName = Thread.CurrentThread.CurrentUICulture.Name;
                // Same launch pattern as the IP manager: the culture name is the argument and
                // failures are ignored.
                Process.Start(ProjectInfo.GetEipExePath() + "\\Tools\\PingTest\\PingTest.exe", cultureName);

            }
            catch
            { }
        }

        /// <summary>
        /// Build Eni File.
        /// </summary>
        private void barBtn_ExportENI_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Nothing happens unless the user confirms a file name in the save dialog.
            if (saveENIFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // A wait form that is already visible is closed first, so ShowWaitForm starts from
                // a closed state.
                if (splashScreenManager.IsSplashFormVisible)
                    splashScreenManager.CloseWaitForm();

                splashScreenManager.ShowWaitForm();
                splashScreenManager.SetWaitFormDescription(MultiLanguage.GetString("ECATLang", "GenerateENIFile") + "...");

                string eniFilePath = this.saveENIFileDialog.FileName;
                // GenerateEni returns false on failure. The wait form is closed before the error
                // box so it does not sit over the message.
                if (!m_nwForm.GenerateEni(eniFilePath))
                {
                    splashScreenManager.CloseWaitForm();
                    XtraMessageBox.Show("Export ENI file fail", "ECAT Builder", System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                splashScreenManager.CloseWaitForm();
            }
        }

        /// <summary>
        /// Main form closing action.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            //If no project is operated, don't ask and saving again.
            if (ProjectInfo.IsOperated)
            {
                // This prompt only appears when ProjectInfo.IsOperated is true.
                string msg, caption;
                msg = MultiLanguage.GetString("Main", "SAVE_PROJECT_CONFIRM");
                caption = MultiLanguage.GetString("Common", "CONFIRM");
                DialogResult result = XtraMessageBox.Show(msg, caption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                // Yes saves the project, No discards it, and Cancel keeps the form open.
                if (result == DialogResult.Yes)
                {
                    SaveProject();
                }
                else if (result == DialogResult.No)
                {
                    // The UI file path is ProjectPath\ProjectName plus ECAT_UI_FILE_EXT. If that
                    // file is missing, the whole project folder is deleted recursively, so a
                    // project that was never saved leaves no folder behind.
                    string aszUiPath = ProjectInfo.ProjectPath + "\\" + ProjectInfo.ProjectName + ProjectInfo.ECAT_UI_FILE_EXT;
                    //delete project folder if no ui file exists.
                    if (Directory.Exists(ProjectInfo.ProjectPath) && !File.Exists(aszUiPath))
                        Directory.Delete(ProjectInfo.ProjectPath, true);
                }
                else if (result == DialogResult.Cancel)
                {
                    // Setting e.Cancel stops the close. The return also skips the cleanup and the
                    // HWCONFIG notice below, since the application keeps running.
                    e.Cancel = true;
                    return;
                }
            }
            // Cleanup and the notice run both when no project was operated and after a Yes or No
            // answer.
            DeleteUnUsedFiles();
            // Sends message 0x467 to every top-level window whose title contains the ISP project
            // name followed by " - HWCONFIG".
            FindWindowsWithText(ProjectInfo.IspProjectName + " - HWCONFIG", 0x467);
        }
        private void cultureManager1_UICultureChanged(CultureInfo newCulture)
        {
        }

        /// <summary>
        /// Set the foreground color of windows form.
        /// </summary>
        private void barCheckItem_CheckedChanged(object sender, ItemClickEventArgs e)
        {
            // Clicking a skin item also raises this event for the item being unchecked. Returning
            // on unchecked items means only the newly checked skin is applied.
            BarCheckItem checkItem = (BarCheckItem)e.Item;
            if (checkItem.Checked == false)
                return;
            // The skin name is the item's caption; it is stored in ProjectInfo and applied as the
            // default look and feel for every DevExpress control.
            ProjectInfo.SkinName = checkItem.Caption;
            UserLookAndFeel.Default.SkinName = ProjectInfo.SkinName;
            UpdateSkinCheckStatus((BarCheckItem)e.Item);
        }

        private void Menu_EDSBuilder_ItemClick(object sender, ItemClickEventArgs e)
        {
            // The install folder is read through RegeditHelper. An empty result means EDS Builder
            // is not installed, so a warning is shown and nothing is started.
            RegeditHelper regedit = new RegeditHelper();
            string AppName = "EDS Builder";
            string szAppPath = regedit.GetSoftwarePath("EDSBuilder");

            //如不存在，则直接返回
            if (szAppPath == "")
            {
                XtraMessageBox.Show(AppName + Resource.Resx.MultiLanguage.GetString("Main", "NOT_INSTALL"), Resource.Resx.MultiLanguage.GetString("Common", "WARNING"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // If the key exists, the current UI culture's LCID is written as LanguageId before
            // launch. The key is opened writable, and a missing key is skipped.
            RegistryKey rk = Registry.CurrentUser.OpenSubKey("Software\\Local AppWizard-Generated Applications\\EDS Builder", true);
            if (rk != null)
            {
                rk.SetValue("LanguageId", Thread.CurrentThread.CurrentUICulture.LCID);
                rk.Close();
            }

            //启动应用程序
            try
            {
                string argument = "";

                // The executable path is the folder plus "EDS Builder.exe", so szAppPath must end
                // with a directory separator. Any start failure shows the same not-installed
                // warning.
                Process.Start(szAppPath + AppName + ".exe", argument);
            }
            catch (System.Exception)
            {
                XtraMessageBox.Show(AppName + Resource.Resx.MultiLanguage.GetString("Main", "NOT_INSTALL"), Resource.Resx.MultiLanguage.GetString("Common", "WARNING"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

        }


        private void Menu_Help1_ItemClick(object sender, ItemClickEventArgs e)
        {
            string szString = "ECAT Builder_Manual";
            string szExt = "_ENG.chm";
            string szFile = "";

            // LangCode chooses the manual suffix: 1028 gives _CHT.pdf, 2052 gives _CHS.pdf, and
            // 1033 or any other code gives _ENG.pdf, so the file is e.g. "ECAT
            // Builder_Manual_CHS.pdf".
            switch (ProjectInfo.LangCode)
            {
                case 1033:
                    szExt = "_ENG.pdf";
                    break;
                case 1028:
                    szExt = "_CHT.pdf";
                    break;
                case 2052:
                    szExt = "_CHS.pdf";
                    break;
                default:
                    szExt = "_ENG.pdf";
                    break;
            }


            szFile = szString + szExt;

            try
            {
                string strManualFile = Path.Combine(ProjectInfo.GetEipExePath(), @"Help\UserManual", szFile);
                // The path is quoted because the file name contains a space. A
                // FileNotFoundException shows the localized not-found message; any other exception
                // shows its own message.
                Process.Start("\"" + strManualFile + "\"", "");
            }
            catch (FileNotFoundException)
            {
                //Can't find Help File
                DevExpress.XtraEditors.XtraMessageBox.Show(Resource.Resx.MultiLanguage.GetString("Main", "MANUAL_NOT_FOUND"), Resource.Resx.MultiLanguage.GetString("Common", "WARNING"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception ex)
            {
                string strMsg = ex.Message;
                string strCaption = Resource.Resx.MultiLanguage.GetString("Common", "WARNING");
                DevExpress.XtraEditors.XtraMessageBox.Show(strMsg, strCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

        }

        private void Menu_RevHist_ItemClick(object sender, ItemClickEventArgs e)
        {
            string szString = "ECAT Builder Revision History";
            string szExt = "-EN.pdf";
            string szFile = "";

            // Same selection as the manual with different suffixes: 1028 gives -TC.pdf, 2052 gives
            // -SC.pdf, and other codes give -EN.pdf.
            switch (ProjectInfo.LangCode)
            {
                case 1033:
                    szExt = "-EN.pdf";
                    break;
                case 1028:
                    szExt = "-TC.pdf";
                    break;
                case 2052:
                    szExt = "-SC.pdf";
                    break;
                default:
                    szExt = "-EN.pdf";
                    break;
            }


            szFile = szString + szExt;

            try
            {
                // Looks under Help\Revision in the exe folder; the error handling matches the
                // manual command.
                string strManualFile = Path.Combine(ProjectInfo.GetEipExePath(), @"Help\Revision", szFile);
                Process.Start("\"" + strManualFile + "\"", "");
            }
            catch (FileNotFoundException)
            {
                //Can't find Help File
                DevExpress.XtraEditors.XtraMessageBox.Show(Resource.Resx.MultiLanguage.GetString("Main", "MANUAL_NOT_FOUND"), Resource.Resx.MultiLanguage.GetString("Common", "WARNING"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception ex)
            {
                string strMsg = ex.Message;
                string strCaption = Resource.Resx.MultiLanguage.GetString("Common", "WARNING");
                DevExpress.XtraEditors.XtraMessageBox.Show(strMsg, strCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }




        //helper functions
        /// <summary>
        /// Read data of window hwnd.
        /// </summary>
        public static string GetWindowText(IntPtr hWnd)
        {
            // GetWindowTextLength returns the title length without the terminating null.
            int len = GetWindowTextLength(hWnd);
            // The comparison uses the length before the increment, and the increment adds room for
            // the null. For the title "Abc", 3 > 0 passes and the buffer capacity becomes 4. A
            // window with no title returns an empty string.
            if (len++ > 0)
            {
                StringBuilder stringBuilder = new StringBuilder(len);
                GetWindowText(hWnd, stringBuilder, stringBuilder.Capacity);
                return stringBuilder.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Find windows.
        /// </summary>
        public void FindWindowsWithText(string titleText, uint message)
        {
            // This form's handle is read once outside the callback and sent as wParam, so the
            // receiving window knows which window sent the notice.
            IntPtr serverHandle = this.Handle;

            //give each window to EnumWindowsProc
            EnumWindows((wnd, param) =>
            {
                if (GetWindowText(wnd).Contains(titleText))
                {
                    // The match is a substring test, so every window whose title contains
                    // titleText gets the message, with lParam 1.
                    SendMessage(wnd, message, serverHandle, 1);
                }
                // Returning true keeps the enumeration going, so every matching window is reached
                // rather than just the first.
                return true; //go to next item
            }, IntPtr.Zero);
        }

        /// <summary>
        /// Set commgr port and handle HWCONFIG messages.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            try
            {
                if (m.Msg == 1225)
                {
                    // Message 1225 carries a port number in WParam, which is stored in
                    // m_commgrPort.
                    m_commgrPort = (int)m.WParam;
                }
                else if (m.Msg == 1229)
                {
                    // Message 1229 clears both device-description caches first, so the later
                    // reload and repaint read fresh data.
                    Delta.General.IO.EdsParser.GetInstance().ClearCache();
                    ECATBuilder.ModuleECAT.ClearCache();

                    // The product list and network forms are null-checked because this message can
                    // arrive when they do not exist; only the product list is reloaded, and the
                    // diagram is only repainted.
                    if (m_prodListForm != null)
                    {
                        m_prodListForm.ReloadEsiCacheAndRefreshProductList();
                    }

                    if (m_nwForm != null)
                    {
                        m_nwForm.GetNetworkDiagram().Repaint_View();
                    }

                    m_projTreeForm.FocusProjectTreeMaster();
                }
                else if (m.Msg == 1232)
                {
                    // Message 1232 is only acted on when the project was opened from hardware
                    // configuration; the node id comes from LParam.
                    if (ProjectInfo.IsOpenFromHw)
                    {
                        int nodeId = m.LParam.ToInt32();
                        List<ConnectionInfo> lstConnection = ProjectInfo.GetOperator().GetAllConnectionFromNode(nodeId);
                        foreach (var order in lstConnection)
                        {
                            int id = order.NodeId;
                            
                        }
                    }
                }
                // base.WndProc runs inside the try, so an exception from default handling is also
                // caught and shown in full.
                base.WndProc(ref m);
            }
            catch (System.Exception ex)
            {
                XtraMessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Let form window as tab window.
        /// </summary>
        private void DockAsDocumentTab(Form frm, string formName)
        {
            // The form is wrapped in a UserControl_Form host and added as a document while updates
            // are suspended; it is activated only after EndUpdate.
            tabbedView1.BeginUpdate();
            UserControl_Form userCtrl = new UserControl_Form();
            BaseDocument doc = tabbedView1.AddDocument(userCtrl);
            userCtrl.EmbedForm(frm, doc);
            tabbedView1.EndUpdate();
            tabbedView1.Controller.Activate(doc);
        }

        /// <summary>
        /// Let form window as single window.
        /// </summary>
        private DockPanel DockAsSplit(Form frm, string formName, DockingStyle style, bool isHide)
        {
            // The host control is embedded into a panel that is created floating and then docked
            // by style.
            UserControl_Form userCtrl = new UserControl_Form();

            //Add user control container to dock panel container
            DockPanel panel = dockManager.AddPanel(DockingStyle.Float);
            userCtrl.EmbedForm(frm, panel);
            panel.Text = formName;

            //Control the panel attributes
            panel.DockedAsTabbedDocument = false;
            // These options lock the panel in place: no top docking, no tabbed-document docking,
            // no close button and no floating.
            panel.Options.AllowDockTop = false;
            panel.Options.AllowDockAsTabbedDocument = false;
            panel.Options.ShowCloseButton = false;
            panel.Options.AllowFloating = false;
            panel.Options.FloatOnDblClick = false;

            // The dock style is applied after the options are set. When isHide is true, the panel
            // is set to auto-hide instead of staying open.
            panel.Dock = style;
            if (isHide == true)
                panel.Visibility = DockVisibility.AutoHide;

            panel.Controls.Add(userCtrl);
            return panel;
        }
        private void SwitchShowHideBottomDock(string panelText, bool isHide)
        {
            // The panel is found by exact caption match, so callers must pass the same Text that
            // was given to the panel.
            var panel = dockManager.Panels.FirstOrDefault(p => p.Text == panelText);

            // A call from another thread is sent back to the UI thread through Invoke with the
            // same arguments, then returns.
            if (panel.InvokeRequired)
            {
                Action<string, bool> act = SwitchShowHideBottomDock;

                this.Invoke(act, new object[] { panelText, isHide });
                return;
            }

            if (!isHide)
            {
                // Another visible bottom-docked panel, if any, becomes the target, so the shown
                // panel joins it as a tab instead of taking up a separate strip.
                var leftPanel = dockManager.Panels.FirstOrDefault(p => p.Dock == DockingStyle.Bottom && p.Visibility != DockVisibility.Hidden && p != panel);
                if (leftPanel != null)
                {
                    // If the target's caption contains "panelContainer" and it has children, the
                    // panel is tabbed into the first child panel rather than into the container
                    // itself.
                    if (leftPanel.Text.Contains("panelContainer") && leftPanel.Controls.Count > 0)
                    {
                        panel.Show();
                        panel.DockAsTab((DockPanel)leftPanel.Controls[0]);
                    }
                    else
                    {
                        panel.Show();
                        panel.DockAsTab(leftPanel);
                    }
                }
                else
                {
                    panel.Show();
                }
            }
            else
            {
                // Hiding closes the panel; it is not disposed, because later calls still find it
                // in dockManager.Panels by caption.
                panel.Close();
            }
        }

        //1.[Menu] Layout-->Save layout
        private void Menu_SaveLayout_ItemClick(object sender, ItemClickEventArgs e)
        {
            // The save dialog gets both the bar manager and the dock manager.
            SaveLayout saveLayout = new SaveLayout(barManager, dockManager);
            saveLayout.ShowDialog();
        }
        private void Menu_Layout_Popup(object sender, EventArgs e)
        {
            // Links are removed from position Count - 2 until three remain, so the first two links
            // and the last one stay fixed. With five links, index 3 is removed, then index 2.
            while (Menu_Layout.ItemLinks.Count > 3)
            {
                Menu_Layout.ItemLinks.RemoveAt(Menu_Layout.ItemLinks.Count - 2);
            }

            string strFolderPath = ProjectInfo.LAYOUT_PATH;
            if (Directory.Exists(strFolderPath))
            {
                // Only top-level *.lau files in LAYOUT_PATH become menu items, each captioned with
                // the file name without extension.
                string[] fileNames = Directory.GetFiles(strFolderPath + @"\", "*.lau", SearchOption.TopDirectoryOnly);
                int nCount = 0;
                foreach (var order in fileNames)
                {
                    BarItem btn = new DevExpress.XtraBars.BarButtonItem(barManager, Path.GetFileNameWithoutExtension(order));
                    btn.ItemClick += new ItemClickEventHandler(CustomLayout_ItemClick);
                    if (nCount == 0)
                    {
                        // Items are inserted from index 2 onward, which places them before the
                        // fixed last link. Only the first one starts a new group, so a separator
                        // sets the layout list apart.
                        Menu_Layout.ItemLinks.Insert(2 + nCount, btn).BeginGroup = true;
                    }
                    else
                    {
                        Menu_Layout.ItemLinks.Insert(2 + nCount, btn);
                    }
                    nCount++;
                }
            }
        }
    }
}
