/*
 * Runs an EtherCAT project transfer between the editor and the controller, either upload or
 * download, behind a modal progress dialog. The constructor picks the direction and calls Start.
 * Start creates a ProgressBarForm, binds its text and close callbacks to SetText and
 * SetProgressClose, and runs the transfer on a background Task while the dialog is shown. Progress
 * is shared through the static PrograssBarVal, which the dialog reads through GetPrograssBarVal;
 * the dialog's finish callback can cancel the shared token, which each step checks. Download sends
 * the project files and then either the ENI file or a clear command; upload fetches the packed
 * project, unpacks it and reloads the editor.
 */
namespace ECATBuilder
{
    #region

    using System;
    using System.Globalization;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;

    using DevExpress.LookAndFeel;
    using DevExpress.XtraEditors;

    using Delta.PLC.Common.Logger;

    using EIPBuilder.EIP;
    using EIPBuilder.MessageWindow;
    using EIPBuilder.NetworkNode;
    using EIPBuilder.Utility;

    using Resource.Resx;

    #endregion

    /// <summary>
    /// Implements ICheckingMsg_Observer only with an empty handler; the class's real work is done
    /// from the constructor.
    /// </summary>
    public class ECATUploadDownload : ICheckingMsg_Observer
    {
        #region Fields

        /// <summary>
        /// All controller traffic goes through this instance, and its GetLastError text is appended
        /// to every transfer error message.
        /// </summary>
        private Communication.ECATCommunication ECATComm;

        private MainForm mainForm;

        /// <summary>
        /// Chooses the branch taken in Start: true for upload, false for download.
        /// </summary>
        private bool IsUpload = false;

        /// <summary>
        /// Taken from ProjectInfo at construction; its network's IsDisableAllStation flag steers
        /// the download path.
        /// </summary>
        private BaseOperator Operator = null;

        /// <summary>
        /// Static, so it is shared by every instance; it is passed by ref into the ECATComm calls
        /// so the communication layer can advance it between the fixed milestones set here (5, 50,
        /// 55, 90, 100).
        /// </summary>
        private static int PrograssBarVal;

        /// <summary>
        /// Created fresh in each Start branch before the task starts, and cancelled only by
        /// PrograssBarFinish.
        /// </summary>
        private CancellationTokenSource cts;

        /// <summary>
        /// Bound to the progress dialog in Start and null before that, which is why EniDownload,
        /// ProjectInfoDownload and ProjectInfoUpload return false at once when SetText is unset.
        /// </summary>
        Action<string> SetText;
        Action SetProgressClose;

        #endregion //Fields

        #region Constructor

        /// <summary>
        /// Does not call Start, so an instance built this way transfers nothing.
        /// </summary>
        public ECATUploadDownload()
        {
            this.ECATComm = new Communication.ECATCommunication();
        }
        /// <summary>
        /// callingForm is expected to be a MainForm, because the 'as' cast leaves mainForm null
        /// otherwise. The whole transfer, including the modal dialog, runs inside this constructor,
        /// so it returns only after the transfer has ended.
        /// </summary>
        public ECATUploadDownload(Form callingForm, bool isUpload) : this()
        {  
            mainForm = callingForm as MainForm;
            IsUpload = isUpload;
            Operator = ProjectInfo.GetOperator();
            Start();
        }
        #endregion //constructor

        #region Method
        private int GetPrograssBarVal()
        {
            return PrograssBarVal;
        }
        /// <summary>
        /// A status of 0 is ignored. Any other value cancels the token, which the transfer sees at
        /// its next cancellation check.
        /// </summary>
        private void PrograssBarFinish(int status)
        {
            if (status == 0)
                return;

            cts.Cancel();
        }
        /// <summary>
        /// Runs on the worker thread, so it sets the skin and UI culture for that thread before
        /// showing any message box. Every failure closes the dialog through SetProgressClose, while
        /// success leaves the dialog open.
        /// </summary>
        private bool Download(CancellationToken token)
        {
            UserLookAndFeel.Default.SkinName = ProjectInfo.SkinName;
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(ProjectInfo.LangCode);

            // An empty project can only be downloaded as a clear command, and only if the
            // controller supports clearing.
            if (!EcatUtility.AnySlaveExist())
            {
                if (!this.ECATComm.IsSupportClearEniSetting())
                {
                    XtraMessageBox.Show(MultiLanguage.GetString("ECATUpDown", "NotSupportDownloadEmptyProject"), "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    SetProgressClose?.Invoke();
                    return false;
                }
                else
                {
                    bool ret = ClearEniSetting(token);
                    SetProgressClose?.Invoke();
                    return ret;
                }
            }
            // Checked before ProjectInfoDownload so that nothing is sent when the controller
            // cannot clear its ENI settings.
            if (Operator.GetNetwork().IsDisableAllStation)
            {
                if(!this.ECATComm.IsSupportClearEniSetting())
                {
                    XtraMessageBox.Show(MultiLanguage.GetString("ECATUpDown", "NotSupportDisableSlaves"), "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    SetProgressClose?.Invoke();
                    return false;
                }
            }

            if(!ProjectInfoDownload(token))
            {
                SetProgressClose?.Invoke();
                return false;
            }
            // With every station disabled, the ENI settings are cleared instead of sending an ENI
            // file; the project files have already been sent in either case.
            if (Operator.GetNetwork().IsDisableAllStation)
            {
                if (!ClearEniSetting(token))
                {
                    SetProgressClose?.Invoke();
                    return false;
                }
            }
            else
            {
                if (!EniDownload(token))
                {
                    SetProgressClose?.Invoke();
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the ENI file through mainForm if it is not on disk. It then reads the whole file
        /// and sends it, with progress starting at 55 and ending at 100.
        /// </summary>
        private bool EniDownload(CancellationToken token)
        {
            if (SetText == null)
                return false;

            if (token.IsCancellationRequested)
            {
                XtraMessageBox.Show(MultiLanguage.GetString("ECATCom", "UserStop"), "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            if (!File.Exists(ProjectInfo.ProjectPath + "\\" + ProjectInfo.ProjectName + ProjectInfo.ECAT_ENI_EXT))
            {
                if (SetText != null)
                    SetText("Generating ENI file...");
                string errorMsg = string.Empty;
                if (mainForm.CreateEcatEni(ref errorMsg) == false)
                {
                    XtraMessageBox.Show(errorMsg, "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }
            }
            if (SetText != null)
                SetText("ENI file convent to data");
            byte[] projectData = File.ReadAllBytes(ProjectInfo.ProjectPath + "\\" + ProjectInfo.ProjectName + ProjectInfo.ECAT_ENI_EXT);

            // Starts at 55 because the project-file stage ends at 50.
            PrograssBarVal = 55;
            if (!ECATComm.DownloadEni(projectData, ref PrograssBarVal, token, SetText))
            {
                XtraMessageBox.Show(MultiLanguage.GetString("ECATUpDown", "DownloadErr") + ": " + ECATComm.GetLastError(), "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            PrograssBarVal = 100;
            return true;
        }

        /// <summary>
        /// Does not reset the progress value. It continues from 0 for an empty project, or from 50
        /// after the project files were sent.
        /// </summary>
        private bool ClearEniSetting(CancellationToken token)
        {
            if(token.IsCancellationRequested)
            {
                XtraMessageBox.Show(MultiLanguage.GetString("ECATCom", "UserStop"), "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            if (!ECATComm.ClearEniSetting(ref PrograssBarVal, token, SetText))
            {
                XtraMessageBox.Show(MultiLanguage.GetString("ECATUpDown", "DownloadErr") + ": " + ECATComm.GetLastError(), "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            PrograssBarVal = 100;
            return true;
        }

        /// <summary>
        /// Sends the project UI file, generating it first through mainForm if it is missing.
        /// Progress moves from 5 to 50.
        /// </summary>
        private bool ProjectInfoDownload(CancellationToken token)
        {
            if (SetText == null)
                return false;

            if (token.IsCancellationRequested)
            {
                XtraMessageBox.Show(MultiLanguage.GetString("ECATCom", "UserStop"), "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            if (!File.Exists(ProjectInfo.ProjectPath + "\\" + ProjectInfo.ProjectName + ProjectInfo.ECAT_UI_FILE_EXT))
            {
                if (SetText != null)
                    SetText("Generating project files...");

                string errorMsg = string.Empty;
                if (mainForm.CreateECATProject(ref errorMsg) == false)
                {
                    XtraMessageBox.Show(errorMsg, "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }
            }
            // No null check is needed here, because the early return above already guarantees that
            // SetText is bound.
            SetText(MultiLanguage.GetString("ECATUpDown", "Convert") + "...");
            byte[] projectData = File.ReadAllBytes(ProjectInfo.ProjectPath + "\\" + ProjectInfo.ProjectName + ProjectInfo.ECAT_UI_FILE_EXT);

            PrograssBarVal = 5;
            if (!ECATComm.DownloadProject(projectData, ref PrograssBarVal, token, SetText))
            {

                XtraMessageBox.Show(MultiLanguage.GetString("ECATUpDown", "DownProjectErr") + ": " + ECATComm.GetLastError(), "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            PrograssBarVal = 50;
            return true;
        }

        /// <summary>
        /// Runs in this order: upload, cancellation check, unpack (progress 90), cancellation
        /// check, reload the editor files (progress 100). Each failure closes the dialog, and all
        /// of them except empty data also show a message.
        /// </summary>
        private bool ProjectInfoUpload(CancellationToken token)
        {
            Log.Write(Level.TRACE, "");
            UserLookAndFeel.Default.SkinName = ProjectInfo.SkinName;
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(ProjectInfo.LangCode);

            if (SetText == null)
                return false;

            SetText(MultiLanguage.GetString("ECATUpDown", "Ready") + "...");
            PrograssBarVal = 0;
            
            byte[] projectData;
            if (!ECATComm.UploadProject(out projectData, ref PrograssBarVal, token, SetText))
            {
                XtraMessageBox.Show(MultiLanguage.GetString("ECATUpDown", "UpProjectErr") + ": " + ECATComm.GetLastError(), "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                SetProgressClose?.Invoke();
                return false;
            }
            // Empty or missing data fails without a message.
            if (projectData == null || projectData.Length == 0)
            {
                SetProgressClose?.Invoke();
                return false;
            }

            if (token.IsCancellationRequested)
            {
                XtraMessageBox.Show(MultiLanguage.GetString("ECATCom", "UserStop"), "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                SetProgressClose?.Invoke();
                return false;
            }

            SetText(MultiLanguage.GetString("ECATUpDown", "ConvertData") + "...");
            string errorMsg = string.Empty;
            // Passes false so the raw uploaded bytes are also written to disk as the project UI
            // file.
            if (!ConvertProjectDataToFile(ref errorMsg, projectData, false))
            {
                XtraMessageBox.Show(MultiLanguage.GetString("ECATUpDown", "ConvertErr") + ": " + errorMsg, "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                SetProgressClose?.Invoke();
                return false;
            }
            PrograssBarVal = 90;
            if (token.IsCancellationRequested)
            {
                XtraMessageBox.Show(MultiLanguage.GetString("ECATCom", "UserStop"), "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                SetProgressClose?.Invoke();
                return false;
            }

            SetText(MultiLanguage.GetString("ECATUpDown", "Load") + "...");
            if (!mainForm.LoadSaveFiles(ref errorMsg))
            {
                XtraMessageBox.Show(MultiLanguage.GetString("ECATUpDown", "LoadErr") + ": " + errorMsg, "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                SetProgressClose?.Invoke();
                return false;
            }

            PrograssBarVal = 100;

            return true;
        }

        /// <summary>
        /// The data is a 32-byte header followed by a 7z archive. The archive part is written to
        /// ECATTEMP\Temp_CompressFile under EcatProjectPath and extracted into ProjectPath. For
        /// example, a 1000-byte blob yields a 968-byte archive. Input shorter than 32 bytes gives a
        /// negative array length, and the array creation throws.
        /// </summary>
        public static bool ConvertProjectDataToFile(ref string errorMsg, byte[] projectData, bool existProjFile = true)
        {
            string projectPath = ProjectInfo.ProjectPath + "\\" + ProjectInfo.ProjectName + ProjectInfo.ECAT_UI_FILE_EXT;
            if (!existProjFile)
                File.WriteAllBytes(projectPath, projectData);
            byte[] compressionData = new byte[projectData.Length - 32];
            Array.Copy(projectData, 32, compressionData, 0, projectData.Length - 32);

            string saveFilePath = ProjectInfo.EcatProjectPath + "\\ECATTEMP\\Temp_CompressFile";
            File.WriteAllBytes(saveFilePath, compressionData);

            if (!Compression.Decompress7z(saveFilePath, ProjectInfo.ProjectPath))
            {
                errorMsg = MultiLanguage.GetString("ECATUpDown", "Decompress");
                return false;
            }
            return true;
        }

        private void Start()
        {
            if (IsUpload)
            {
                Log.Write(Level.TRACE, "Upload");
                PrograssBarVal = 0;
                var form = new ProgressBarForm(MultiLanguage.GetString("ECATUpDown", "Uploading") + "...", GetPrograssBarVal, PrograssBarFinish);
                SetText = form.SetTxet;
                SetProgressClose = form.SetProgressClose;
                cts = new CancellationTokenSource();
                // The task starts before ShowDialog. ShowDialog blocks until the dialog closes,
                // and task.Result then waits for the task to finish.
                Task<bool> task = Task<bool>.Factory.StartNew(() => {
                    try
                    {
                        return ProjectInfoUpload(cts.Token);
                    }
                    catch (Exception)
                    {
                        SetProgressClose?.Invoke();
                        return false;
                    }
                    });
                form.ShowDialog();
                // On success the views are rebuilt from the uploaded project. On any failure,
                // including a user cancel, the current network is cleared and the views are reset.
                if (task.Result == true)
                {
                    this.mainForm.ClearAllCouplerTab();
                    this.mainForm.GetNWForm().GetNetworkDiagram().Repaint_View();
                    XtraMessageBox.Show(MultiLanguage.GetString("ECATUpDown", "CompleteUp"), "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    this.mainForm.GetProjTreeForm().InitForm();
                    if (this.mainForm.GetNWForm().EcatMasterForm != null)
                    {
                        this.mainForm.GetNWForm().EcatMasterForm.UpdateFocus(this.mainForm.GetNWForm(), Operator.GetMasterNode().NodeBase as NodeECAT);
                        this.mainForm.GetNWForm().EcatMasterForm.Reload();
                    }
                }
                else
                {
                    this.mainForm.ClearAllCouplerTab();
                    ProjectInfo.GetOperator().ClearNetwork();
                    this.mainForm.GetNWForm().GetNetworkDiagram().Repaint_View();
                    this.mainForm.GetProjTreeForm().InitForm();
                    if (this.mainForm.GetNWForm().EcatMasterForm != null)
                    {
                        this.mainForm.GetNWForm().ShowBottomTab_Ecat(0, true, ModuleInfo.CPU_MOUDLE_ID);
                        this.mainForm.GetNWForm().EcatMasterForm.Reload();
                    }
                }
            }
            else
            {
                Log.Write(Level.TRACE, "Download");
                //Check saveflag
                if (ProjectInfo.IsOperated == true || !EcatUtility.UndoRedoMemonto.IsUndoRedoStackEmpty())
                {
                    if (this.mainForm.SaveProject() == false)
                        return;
                }

                PrograssBarVal = 0;
                var form = new ProgressBarForm(MultiLanguage.GetString("ECATUpDown", "Downloading") + "...", GetPrograssBarVal, PrograssBarFinish);
                SetText = form.SetTxet;
                SetProgressClose = form.SetProgressClose;
                cts = new CancellationTokenSource();
                Task<bool> task = null;
                // The worker starts only once the dialog has been shown.
                form.Shown += (s, e) => task = Task<bool>.Factory.StartNew(() => {
                    try
                    {
                        return Download(cts.Token);
                    }
                    catch (Exception)
                    {
                        SetProgressClose?.Invoke();
                        return false;
                    }
                });
                form.ShowDialog();
                // Only success is reported here, because each failure path has already shown its
                // own message.
                if (task.Result == true)
                    XtraMessageBox.Show(MultiLanguage.GetString("ECATUpDown", "DownENI"), "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        #endregion

        private void cultureManager1_UICultureChanged(System.Globalization.CultureInfo newCulture)
        {
        }

        #region ICheckingMessage Implement
        /// <summary>
        /// Required by ICheckingMsg_Observer and intentionally does nothing.
        /// </summary>
        public void CheckingMessageDoubleClick(CheckingMessage message)
        {
        }
        #endregion ICheckingMessage Implement
    }
}
