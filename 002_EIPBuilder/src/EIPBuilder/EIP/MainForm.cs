using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Globalization;
using System.Threading;
using Infralution.Localization;
using DevExpress.Skins;
using DevExpress.LookAndFeel;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraEditors;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using DevExpress.XtraTreeList;
using EIPBuilder.EIP;
using EIPBuilder.MessageWindow;
using EIPBuilder.NetworkNode;
using Resource.Resx;
using EIPBuilder.Utility;
using Delta.General.IO;
using ECATBuilder;
using System.Drawing.Imaging;
using Delta.PLC.Common.Logger;
using Delta.ESIPaser.EsiCache;
using Delta.ESIInstall;
using DevExpress.XtraBars.Docking2010.Views;
using static ECATBuilder.EcatUtility;

namespace EIPBuilder.EIP
{
    public partial class MainForm : DevExpress.XtraEditors.XtraForm, IMainForm_Subject
    {
        #region Members
        public const int WM_USER = 0x400;
        public const int WM_COMM_WITH_EIP = WM_USER + 103;
        public static int m_commgrPort = 0;

        private ProjTreeForm m_projTreeForm = null;
        private NWForm m_nwForm = null;
        private ProdListForm m_prodListForm = null;
        private OutputMsgForm m_outputForm = null;
        private ConnMsgForm m_connMsgForm = null;
        private CheckingMsgForm m_checkingMsgForm = null;
        private List<IMainForm_Observer> Observers = new List<IMainForm_Observer>();
        private BaseOperator Operator = null;
        private bool CloseNWFormFlag = false;

        private DockPanel prodListPanel;
        private DockPanel projTreePanel;
        private System.ComponentModel.IContainer components;
        private ToolStripPanel BottomToolStripPanel;
        private ToolStripPanel TopToolStripPanel;
        private ToolStripPanel RightToolStripPanel;
        private ToolStripPanel LeftToolStripPanel;
        private ToolStripContentPanel ContentPanel;
        private CultureManager cultureManager;
        private SaveFileDialog saveFileDialog;
        private OpenFileDialog openFileDialog;
        private DevExpress.XtraBars.Docking2010.DocumentManager documentManager;
        private DevExpress.XtraBars.Docking2010.Views.Tabbed.TabbedView tabbedView1;
        private DockManager dockManager;
        private BarAndDockingController barAndDockingController;
        private BarDockControl barDockControlLeft;
        private BarDockControl barDockControlRight;
        private BarDockControl barDockControlBottom;
        private BarDockControl barDockControlTop;
        private BarManager barManager;
        private Bar standToolbar;
        private Bar bar_Main;
        private BarSubItem Menu_File;
        private BarButtonItem Menu_New;
        private BarSubItem Menu_Edit;
        private BarSubItem Menu_View;
        private BarSubItem Menu_Operate;
        private BarSubItem Menu_Tool;
        private BarSubItem Menu_Workspace;
        private BarSubItem Menu_Help;
        private Bar bar_Status;
        private ImageList imageList_Menu1;
        private BarButtonItem Menu_Open;
        private BarButtonItem Menu_Close;
        private BarButtonItem Menu_Save;
        private BarButtonItem Menu_SaveAs;
        private BarButtonItem Menu_Exit;
        private BarButtonItem Menu_Cut;
        private BarButtonItem Menu_Copy;
        private BarButtonItem Menu_Paste;
        private BarButtonItem Menu_Delete;
        private BarCheckItem Menu_StandToolbar;
        private BarCheckItem Menu_EditToolbar;
        private BarCheckItem Menu_DevToolbar;
        private BarCheckItem Menu_CommToolbar;
        private BarCheckItem Menu_OutputWindow;
        private BarButtonItem Menu_ScanNW;
        private BarButtonItem Menu_Check;
        private BarButtonItem Menu_Uploader;
        private BarButtonItem Menu_Downloader;
        private BarCheckItem Menu_OnlineMode;
        private BarButtonItem Menu_CommSetting;
        private BarButtonItem Menu_IPSetting;
        private BarButtonItem Menu_PingTest;
        private BarButtonItem Menu_PerformTest;
        private BarButtonItem Menu_EDSBuilder;
        private BarButtonItem Menu_EDSImporter;
        private BarSubItem Menu_Language;
        private BarButtonItem Menu_zhCN;
        private BarButtonItem Menu_zhTW;
        private BarButtonItem Menu_enUS;
        private BarButtonItem Menu_NWList;
        private BarButtonItem Menu_TabSwitch;
        private BarButtonItem Menu_TileVert;
        private BarButtonItem Menu_TileHori;
        private BarButtonItem Menu_About;
        private BarButtonItem Menu_Help1;
        private Bar editToolbar;
        private Bar devToolbar;
        private Bar commToolbar;
        private BarSubItem iPaintStyle;
        private BarSubItem Menu_Layout;
        private BarButtonItem Menu_SaveLayout;
        private BarButtonItem Menu_DefaultLayout;
        private BarButtonItem Menu_DeleteLayout;
        private DevExpress.XtraSplashScreen.SplashScreenManager splashScreenManager;
        private BarSubItem barSubItem_Skin;
        private BarCheckItem barButtonItem_ConnectionWindow;
        private BarCheckItem barButtonItem_CheckingWindow;
        private BarButtonItem Menu_RevHist;
        private BarButtonItem Menu_ExportENI;
        private SaveFileDialog saveENIFileDialog;
        private BarButtonItem Menu_PrintScreen;
        private BarCheckItem Menu_OnlineModeEdit;
        private BarButtonItem Menu_OnlineDownload;
        private BarButtonItem Menu_Diagnose;
        private BarDockingMenuItem barDockingMenuItem1;
        private BarButtonItem Menu_Undo;
        private BarButtonItem barButtonItem1;
        private BarButtonItem Menu_Redo;
        private BarCheckItem barCheckItem1;
        private BarButtonItem Menu_ResetSymbol;
        private BarButtonItem Menu_Import;
        private BarButtonItem Menu_Export;
        private BarButtonItem barButtonItem2;
        private BarButtonItem Menu_ImportIoMapping;
        private BarButtonItem Menu_ExportIoMapping;
        private BarButtonItem Menu_Option;
        private BarButtonItem barButtonItem3;
        private BarButtonItem barButtonItem4;

        public Dictionary<ModuleECAT, DevExpress.XtraBars.Docking2010.Views.BaseDocument> CouplerTabDictionary { get;set;}
        #endregion

        #region Win32
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, int lParam);

        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", EntryPoint = "GetWindowText", CharSet = CharSet.Unicode)]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder strText, int maxCount);

        [DllImport("user32.dll", EntryPoint = "GetWindowTextLength", CharSet = CharSet.Unicode)]
        private static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "EnumWindows")]
        private static extern bool EnumWindows(EnumWindowsProc enumProc, IntPtr lParam);
        #endregion

        #region Initialization
            public MainForm()
            {
                try
                {
                    InitializeComponent();
                    this.splashScreenManager = new DevExpress.XtraSplashScreen.SplashScreenManager((Form)null, typeof(MyWaitForm), true, true);
                    CouplerTabDictionary = new Dictionary<ModuleECAT, DevExpress.XtraBars.Docking2010.Views.BaseDocument>();
                }
                catch (Exception ex)
                {
                    DevExpress.XtraEditors.XtraMessageBox.Show(ex.Message);
                }
            }

            private void MainForm_Load(object sender, EventArgs e)
            {
                try
                {
                    //Copy ecat information from EIP builder folder to ECAT builder folder
                    DataHandling.CopyEcatDataToProgramData();
                    ProjectInfo.MainForm = this;

                    // Search skin
                    DevExpress.Skins.SkinManager.EnableFormSkins();
                    DevExpress.UserSkins.BonusSkins.Register();
                    SkinContainerCollection skinList = DevExpress.Skins.SkinManager.Default.Skins;
                    // One check item is added per registered skin, including the bonus skins
                    // registered just above, so the list must be built after Register.
                    for (int i = 0; i < skinList.Count; i++)
                    {
                        BarCheckItem chkitem = new BarCheckItem();
                        chkitem.Caption = skinList[i].SkinName;
                        barSubItem_Skin.ItemLinks.Add(chkitem);
                        chkitem.CheckedChanged += new ItemClickEventHandler(barCheckItem_CheckedChanged);
                    }

                    // The default skin is applied after the skin menu is filled; its name must
                    // match a registered skin name exactly.
                    ProjectInfo.SkinName = "Office 2010 Blue";
                    UserLookAndFeel.Default.SkinName = ProjectInfo.SkinName;
                    DevExpress.Utils.AppearanceObject.DefaultFont = new System.Drawing.Font("Tahoma", 9);

                    // Initialize UI culture
                    this.InitUICulture();

                    //Must call before open project
                    InitEcatUi();

                    // A wait form still visible from startup is closed first so ShowWaitForm below
                    // does not open a second one.
                    if (this.splashScreenManager.IsSplashFormVisible)
                    {
                        this.splashScreenManager.CloseWaitForm();
                    }
                    this.splashScreenManager.ShowWaitForm();
                    // Initialize toolbar and menu status
                    this.InitToolbar();
                    // Open and Save As start disabled and the project is marked unmodified; only
                    // New is offered until a project is present.
                    ProjectInfo.IsOperated = false;
                    this.Menu_New.Enabled = true;
                    this.Menu_Open.Enabled = false;
                    this.Menu_SaveAs.Enabled = false;


                    this.InitEcatEniDialog();

                    Operator = ProjectInfo.GetOperator();

                    // Open project
                    if (ProjectInfo.IsOpenFromCpu)
                    {
                        ProjectInfo.ProjectPath = ProjectInfo.IspProjectPath + @"\" + ProjectInfo.IspProjectName+ "_ECAT";
                    }
                    else
                    {
                        ProjectInfo.ProjectPath = ProjectInfo.IspProjectPath + @"\ECAT Modules\" + ProjectInfo.IspProjectName+ "_ECAT";
                    }
                    ProjectInfo.ProjectName = ProjectInfo.IspProjectName;

                    // The project folder is created when absent, so later saves and the ESI lookup
                    // have a directory to work in even for a new project.
                    if (!Directory.Exists(ProjectInfo.ProjectPath))
                    {
                        Directory.CreateDirectory(ProjectInfo.ProjectPath);
                     }

                    string errMessage = "";
                    // The saved UI file is processed in a fixed chain: convert its bytes back to
                    // project files, check the project version, install attached ESI files, then
                    // load. Any failure stops the chain at that step, and only a load failure
                    // falls back to a fresh project.
                    if (File.Exists(ProjectInfo.ProjectPath + "\\" + ProjectInfo.ProjectName + ProjectInfo.ECAT_UI_FILE_EXT))
                    {
                        byte[] byteData = File.ReadAllBytes(ProjectInfo.ProjectPath + "\\" + ProjectInfo.ProjectName + ProjectInfo.ECAT_UI_FILE_EXT);
                        if (!ECATUploadDownload.ConvertProjectDataToFile(ref errMessage, byteData, true))
                        {
                            if (this.splashScreenManager.IsSplashFormVisible)
                            {
                                this.splashScreenManager.CloseWaitForm();
                            }
                            DevExpress.XtraEditors.XtraMessageBox.Show("Convert project data to file failure: \n" + errMessage, "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else if (!EcatUtility.isProjectVersionCompatibility(ref errMessage))
                        {
                            if (this.splashScreenManager.IsSplashFormVisible)
                            {
                                this.splashScreenManager.CloseWaitForm();
                            }
                            DevExpress.XtraEditors.XtraMessageBox.Show("Check project version failure: \n" + errMessage, "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        else
                        {
                            // ESI files stored with the project are installed before the saved
                            // files are loaded, so devices those files reference are already in
                            // the cache when the project is read.
                            InstallAttachESI();

                            if (!LoadSaveFiles(ref errMessage))
                            {
                                if (this.splashScreenManager.IsSplashFormVisible)
                                {
                                    this.splashScreenManager.CloseWaitForm();
                                }
                                DevExpress.XtraEditors.XtraMessageBox.Show("Load saved file failure: \n" + errMessage, "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                // After a failed load the form is reset to a new project and the
                                // undo history and slave tab state are cleared, so nothing from
                                // the half-loaded project can be undone into or shown.
                                NewProject();
                                EcatUtility.UndoRedoMemontoClear();
                                EcatUtility.SlaveSettingTabState = new ECATBuilder.SlaveSettingTabState();
                                ProjectInfo.IsOperated = false;
                            }
                        }
                    }

                    // Forms are created after the project data is loaded, so they are built from
                    // the loaded project or from the new one made after a failed load.
                    InitForms();

                    FindWindowsWithText("COMMGR", 1224);

                    // Every path through the load ends here with the wait form closed; the error
                    // branches above also close it before showing their message box so the box is
                    // not hidden behind it.
                    if (this.splashScreenManager.IsSplashFormVisible)
                    {
                        splashScreenManager.CloseWaitForm();
                    }

                    if (ProjectInfo.IsOpenFromHw)
                    {
                        CommSetInfo.InitCommSetting();
                    }
                    // The undo/redo listener is registered only after loading, so the load itself
                    // raises no change notifications through it.
                    EcatUtility.UndoRedoMemonto.RegisterNotifyChangeEvent(UndoRedoNotify);
                    GetProjTreeForm().FocusProjectTreeMaster();

                }
                catch (Exception ex)
                {
                    DevExpress.XtraEditors.XtraMessageBox.Show(ex.ToString());
                }
            }

            /// <summary>
            /// Sets the icon and title, and shows or hides menu items so only the ECAT commands
            /// appear.
            /// </summary>
            private void InitEcatUi()
            {
                // The icon is read from an embedded resource; a changed resource name makes the
                // stream null and the Icon constructor throws, which the Load handler catches and
                // reports.
                this.Icon = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("ECATBuilder.Resources.ECAT Builder.ico"));
                this.Text = "ECAT Builder";

                this.Menu_ExportENI.Visibility = BarItemVisibility.Always;
                this.Menu_Check.Visibility = BarItemVisibility.Never;
                this.Menu_Diagnose.Visibility = BarItemVisibility.Always;
                this.Menu_OnlineMode.Visibility = BarItemVisibility.Never;
                this.Menu_PrintScreen.Visibility = BarItemVisibility.Always;
                this.Menu_IPSetting.Visibility = BarItemVisibility.Never;
                this.editToolbar.Visible = true;
                this.Menu_Edit.Visibility = BarItemVisibility.Never;
                this.Menu_Workspace.Visibility = BarItemVisibility.Never;
                this.Menu_PingTest.Visibility = BarItemVisibility.Never;
                this.Menu_PerformTest.Visibility = BarItemVisibility.Never;
                this.Menu_EDSBuilder.Visibility = BarItemVisibility.Never;
            }

            /// <summary>
            /// Installs every parseable ESI xml file found under the project's ESI folder into the
            /// shared cache and saves the cache. Files that fail to parse are skipped silently.
            /// </summary>
            private void InstallAttachESI()
            {
                HashSet<string> ESIName = new HashSet<string>();
                // With no ESI folder under the project, nothing is installed and the cache file is
                // left untouched.
                if (Directory.Exists(ProjectInfo.ProjectPath + "\\ESI"))
                {
                    // Only the extensions ".xml" and ".XML" are matched; a mixed-case extension
                    // such as ".Xml" is skipped. Subfolders of ESI are searched as well.
                    IEnumerable<string> xmlFiles = Directory.EnumerateFiles(ProjectInfo.ProjectPath + "\\ESI", "*.*", SearchOption.AllDirectories)
                        .Where(s => s.EndsWith(".xml") || s.EndsWith(".XML"));
                    bool anyXmlInstalled = false;
                    // prepare
                    ESICache cache = new ESICache();
                    // The existing cache is parsed first so newly installed ESI entries are added
                    // to it rather than replacing it; the whole cache is written back after the
                    // loop.
                    cache.Parse(ProjectInfo.EcatProjectPath + "\\" + "ESICache.xml");

                    foreach (string fileName in xmlFiles)
                    {
                        Delta.ESIPaser.ESI esi = new Delta.ESIPaser.ESI(fileName);
                        if (esi.ParseResult)
                        {
                            // Get data for referece xml usage
                            esi.ParseModuleInfoReferenceXML();
                            // A failed install returns at once, so the cache file is not rewritten
                            // and any entries added to the in-memory cache before the failure are
                            // discarded.
                            if (!EsiInstallOperator.InstallEsi(esi, cache, ESIName, ref anyXmlInstalled, splashScreenManager))
                            {
                                return;
                            }
                        }
                    }

                    string cacheString = XmlObjectSerializer.Serialize(cache);
                    // A failure writing the cache is swallowed; the installed ESI files stay in
                    // place but the cache on disk keeps its previous contents.
                    try
                    {
                        File.WriteAllText(ProjectInfo.EcatProjectPath + "\\ESICache.xml", cacheString);
                    }
                    catch (Exception)
                    {
                        //ignore
                    }
                }
            }

            /// <summary>
            /// CopyReferenceFile
            /// </summary>
            private string CopyReferenceFile(string path, string referenceFilePath)
            {
                string fileName = Path.GetFileName(path);
                string refFilePath = ProjectInfo.EcatProjectPath + "\\ENIBuilder\\EtherCAT\\" + referenceFilePath;
                if (path == refFilePath)
                {
                    return refFilePath;
                }
                else
                {
                    if (File.Exists(path))
                    {
                        // The destination folder is created if needed, the copy overwrites any
                        // existing file, and the attributes are reset to Normal so a read-only
                        // source does not leave a read-only copy that a later overwrite would fail
                        // on.
                        Directory.CreateDirectory(Path.GetDirectoryName(refFilePath));
                        File.Copy(path, refFilePath, true);
                        File.SetAttributes(refFilePath, FileAttributes.Normal);
                        return refFilePath;
                    }
                    else
                    {
                        return string.Empty;
                    }
                }

            }
        #endregion

        #region System Menu Functions

            private void Menu_zhCN_ItemClick(object sender, ItemClickEventArgs e)
            {
                this.splashScreenManager.ShowWaitForm();
                // The thread culture and the CultureManager culture are both set, so localized
                // resources and the forms managed by CultureManager switch together; the language
                // code stored in the project is taken from the thread culture.
                Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("zh-CN");
                CultureManager.ApplicationUICulture = new System.Globalization.CultureInfo("zh-CN");
                ProjectInfo.LangCode = Thread.CurrentThread.CurrentUICulture.LCID;

                // Dock panel captions are not refreshed by the culture change itself, so each
                // tagged panel copies the caption of the form it hosts. Panels without a tag or
                // with other tags are left as they are.
                foreach (DockPanel dockPanel in dockManager.Panels)
                {
                    if (dockPanel.Tag != null)
                    {
                        if ((string)dockPanel.Tag == "PJTREE")
                        {
                            dockPanel.Text = m_projTreeForm.Text;
                        }
                        else if ((string)dockPanel.Tag == "PDLIST")
                        {
                            dockPanel.Text = m_prodListForm.Text;
                        }
                        else if ((string)dockPanel.Tag == "OUTPUT")
                        {
                            dockPanel.Text = m_outputForm.Text;
                        }
                        else if ((string)dockPanel.Tag == "CONNMSG")
                        {
                            dockPanel.Text = m_connMsgForm.Text;
                        }
                        else if ((string)dockPanel.Tag == "CHECKMSG")
                        {
                            dockPanel.Text = m_checkingMsgForm.Text;
                        }
                    }
                }

                // Coupler tabs are closed and the master node reselected so the open views are
                // rebuilt in the new language.
                ClearAllCouplerTab();
                GetProjTreeForm().ClickedMaster();

                if (this.splashScreenManager.IsSplashFormVisible)
                {
                    splashScreenManager.CloseWaitForm();
                }
            }

            private void Menu_zhTW_ItemClick(object sender, ItemClickEventArgs e)
            {
                this.splashScreenManager.ShowWaitForm();
                // Same steps as the zh-CN handler with the zh-TW culture.
                Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("zh-TW");
                CultureManager.ApplicationUICulture = new System.Globalization.CultureInfo("zh-TW");
                ProjectInfo.LangCode = Thread.CurrentThread.CurrentUICulture.LCID;

                foreach (DockPanel dockPanel in dockManager.Panels)
                {
                    if (dockPanel.Tag != null)
                    {
                        if ((string)dockPanel.Tag == "PJTREE")
                        {
                            dockPanel.Text = m_projTreeForm.Text;
                        }
                        else if ((string)dockPanel.Tag == "PDLIST")
                        {
                            dockPanel.Text = m_prodListForm.Text;
                        }
                        else if ((string)dockPanel.Tag == "OUTPUT")
                        {
                            dockPanel.Text = m_outputForm.Text;
                        }
                        else if ((string)dockPanel.Tag == "CONNMSG")
                        {
                            dockPanel.Text = m_connMsgForm.Text;
                        }
                        else if ((string)dockPanel.Tag == "CHECKMSG")
                        {
                            dockPanel.Text = m_checkingMsgForm.Text;
                        }
                    }
                }

                ClearAllCouplerTab();
                GetProjTreeForm().ClickedMaster();

                if (this.splashScreenManager.IsSplashFormVisible)
                {
                    splashScreenManager.CloseWaitForm();
                }
            }

            private void Menu_enUS_ItemClick(object sender, ItemClickEventArgs e)
            {
                this.splashScreenManager.ShowWaitForm();
                // Same steps as the zh-CN handler with the en-US culture.
                Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
                CultureManager.ApplicationUICulture = new System.Globalization.CultureInfo("en-US"); ;
                ProjectInfo.LangCode = Thread.CurrentThread.CurrentUICulture.LCID;

                foreach (DockPanel dockPanel in dockManager.Panels)
                {
                    if (dockPanel.Tag != null)
                    {
                        if ((string)dockPanel.Tag == "PJTREE")
                        {
                            dockPanel.Text = m_projTreeForm.Text;
                        }
                        else if ((string)dockPanel.Tag == "PDLIST")
                        {
                            dockPanel.Text = m_prodListForm.Text;
                        }
                        else if ((string)dockPanel.Tag == "OUTPUT")
                        {
                            dockPanel.Text = m_outputForm.Text;
                        }
                        else if ((string)dockPanel.Tag == "CONNMSG")
                        {
                            dockPanel.Text = m_connMsgForm.Text;
                        }
                        else if ((string)dockPanel.Tag == "CHECKMSG")
                        {
                            dockPanel.Text = m_checkingMsgForm.Text;
                        }
                    }
                }

                ClearAllCouplerTab();
                GetProjTreeForm().ClickedMaster();

                if (this.splashScreenManager.IsSplashFormVisible)
                {
                    splashScreenManager.CloseWaitForm();
                }
            }

            private void Menu_New_ItemClick(object sender, ItemClickEventArgs e)
            {
                // Answering No leaves the current project untouched; Yes discards it without
                // saving.
                if (DevExpress.XtraEditors.XtraMessageBox.Show(MultiLanguage.GetString("Main", "NEW_PROJECT_MESSAGE"), "ECAT Builder", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                {
                    return;
                }

                if (this.splashScreenManager.IsSplashFormVisible)
                {
                    this.splashScreenManager.CloseWaitForm();
                }
                this.splashScreenManager.ShowWaitForm();

                // Files left from the old project are deleted before the new one is created,
                // keeping the version info.
                DeleteUnUsedFilesExcludeVersonInfo();

                NewProject();

                // The undo history and slave tab state are reset so the new project does not
                // inherit them, and it starts unmodified.
                EcatUtility.UndoRedoMemontoClear();
                EcatUtility.SlaveSettingTabState = new ECATBuilder.SlaveSettingTabState();
                ProjectInfo.IsOperated = false;

                if (this.splashScreenManager.IsSplashFormVisible)
                {
                    splashScreenManager.CloseWaitForm();
                }
            }

            private void Menu_Open_ItemClick(object sender, ItemClickEventArgs e)
            {
                LoadProject();
            }

            private void Menu_Close_ItemClick(object sender, ItemClickEventArgs e)
            {
                Application.Exit();
            }

            private void Menu_Save_ItemClick(object sender, ItemClickEventArgs e)
            {
                // Observers write their pending edits to the project data first, so the save
                // includes them.
                this.NotifyObservers_SaveToFile();
                this.SaveProject();
            }

            private void Menu_SaveAs_ItemClick(object sender, ItemClickEventArgs e)
            {
                // Without a usable project folder the dialog starts in the application folder with
                // no file name; otherwise it offers the current project.
                if (string.IsNullOrEmpty(ProjectInfo.ProjectPath) ||
                    string.IsNullOrEmpty(ProjectInfo.ProjectName) ||
                    !Directory.Exists(ProjectInfo.ProjectPath))
                {
                    this.saveFileDialog.InitialDirectory = ProjectInfo.GetEipExePath();
                    this.saveFileDialog.FileName = "";
                }
                else
                {
                    this.saveFileDialog.InitialDirectory = ProjectInfo.ProjectPath;
                    this.saveFileDialog.FileName = ProjectInfo.ProjectName;
                }
                if (this.saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    Operator.Save(saveFileDialog.FileName, true);
                }
            }

            private void Menu_Exit_ItemClick(object sender, ItemClickEventArgs e)
            {
                this.Close();
            }

            private void Menu_Cut_ItemClick(object sender, ItemClickEventArgs e)
            {
                this.NotifyObservers_Cut();
            }

            private void Menu_Copy_ItemClick(object sender, ItemClickEventArgs e)
            {
                GetProjTreeForm().CopySlave();
            }

            private void Menu_Paste_ItemClick(object sender, ItemClickEventArgs e)
            {
                GetProjTreeForm().PasteSlave();
            }

            private void Menu_Delete_ItemClick(object sender, ItemClickEventArgs e)
            {
                this.NotifyObservers_Delete();
            }

            private void Menu_Uploader_ItemClick(object sender, ItemClickEventArgs e)
            {
                string errMessage;
                // Uploading needs the communication manager; if it is not ready, the error is
                // shown and the settings dialog opened, and the upload is not started even after
                // the dialog closes.
                if (!CommSetInfo.CheckCommgrStatus(out errMessage))
                {
                    string message = errMessage;
                    string title = MultiLanguage.GetString("Common", "ERROR");
                    XtraMessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    CommSetForm commsetDlg = new CommSetForm();
                    commsetDlg.ShowDialog();
                    return;
                }

                // Observers are notified before the confirmation, so they are told even when the
                // user then declines.
                this.NotifyObservers_BeforeLaunchUpDownForm(true);

                if (DevExpress.XtraEditors.XtraMessageBox.Show(MultiLanguage.GetString("Main", "CONFIRM_ECAT_UPLOAD"), "ECAT Builder", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    // The undo history is cleared before uploading because the uploaded
                    // configuration replaces the project, and the project is then marked modified
                    // so it will be saved.
                    EcatUtility.UndoRedoMemontoClear();
                    new ECATUploadDownload(this, true);
                    ProjectInfo.IsOperated = true;
                }
            }
        #endregion
    }
}
