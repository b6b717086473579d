/*
 * Starts the builder only when launched with a command-line argument. GetArguments splits that
 * argument into an ISP path, a language code, a station and bid, and a project name, and stores
 * them in ProjectInfo. It also creates the ECAT folder chain and gives Everyone full control over
 * it. Main then installs exception handlers and runs MainForm. With no argument, defaults are set
 * and Main returns without showing any window.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using EIPBuilder.Utility;
using System.Reflection;
using System.Threading;


namespace EIPBuilder
{
    static class Program
    {
        static Assembly currentAssemblyCore;

        [STAThread]
        static void Main()
        {
            // Returns false when no argument is given, so the form never opens in that case.
            if (!GetArguments())
                return;
            // CatchException sends UI-thread exceptions to ThreadException instead of ending the
            // process; it has to be set before any window is created.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            AppDomain.CurrentDomain.UnhandledException += UnhandledException;
            Application.ThreadException += ThreadException;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new EIP.MainForm());
        }

        static Assembly CurrentAssembly
        {
            get
            {
                if (currentAssemblyCore == null)
                {
                    currentAssemblyCore = Assembly.GetExecutingAssembly();
                }
                return currentAssemblyCore;
            }
        }

        /// <summary>
        /// Adds an Everyone full-control rule to the directory's existing ACL, inherited by files
        /// and subfolders, but NoPropagateInherit limits it to direct children.
        /// </summary>
        static void GrantAccess(string fullPath)
        {
            DirectoryInfo dInfo = new DirectoryInfo(fullPath);
            DirectorySecurity dSecurity = dInfo.GetAccessControl();
            dSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.FullControl, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.NoPropagateInherit, AccessControlType.Allow));
            dInfo.SetAccessControl(dSecurity);
        }

        static bool GetArguments()
        {
            string[] arguments = Environment.GetCommandLineArgs();

            // Index 0 is the executable path, so a length of 1 means no user argument was passed.
            if (arguments.Length <= 1)
            {
                ProjectInfo.IsOpenFromHw = false;
                ProjectInfo.LangCode = 1033;
                return false;
            }

            // This rule has no inheritance flags, so when applied at folder creation it covers
            // only the folder itself.
            DirectorySecurity dSecurity = new DirectorySecurity();
            SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            dSecurity.AddAccessRule(new FileSystemAccessRule(sid, FileSystemRights.FullControl, AccessControlType.Allow));

            ProjectInfo.IsOpenFromHw = true;

            var tempPath = arguments[1];
            // Splits on single quotes, e.g. "1033 a b 12 My Proj'C:\isp'" gives properties[0] =
            // "1033 a b 12 My Proj" and properties[1] = "C:\isp". An argument without a quote
            // throws here.
            var properties = tempPath.Split('\'');
            // first: language and station type, second: ISP path
            EIPBuilder.Utility.ProjectInfo.IspProjectPath = properties[1];
            EIPBuilder.Utility.ProjectInfo.EcatProjectPath = Delta.ESIInstall.EsiInstallOperator.ECAT_PROGRAM_DATA;

            // Removing the vendor folder and its Communication\ECAT Builder tail gives the
            // outermost ancestor; each later Replace cuts a shorter tail, so the folders are
            // created from the outside in, ending at EcatProjectPath.
            var ecatPath = ProjectInfo.EcatProjectPath.Replace(Delta.ESIInstall.EsiInstallOperator.VENDOR_FOLDER + @"\Communication\ECAT Builder", "");
            var communicationName = @"Communication\ECAT Builder";
            var ecatName = "ECAT Builder";
            if (!Directory.Exists(ecatPath))
            {
                Directory.CreateDirectory(ecatPath, dSecurity);
                GrantAccess(ecatPath);
            }

            ecatPath = EIPBuilder.Utility.ProjectInfo.EcatProjectPath.Replace(communicationName, "");
            if (!Directory.Exists(ecatPath))
                Directory.CreateDirectory(ecatPath, dSecurity);
            SetFileRole(ecatPath);

            ecatPath = EIPBuilder.Utility.ProjectInfo.EcatProjectPath.Replace(ecatName, "");
            if (!Directory.Exists(ecatPath))
                Directory.CreateDirectory(ecatPath, dSecurity);
            SetFileRole(ecatPath);

            if (!Directory.Exists(EIPBuilder.Utility.ProjectInfo.EcatProjectPath))
                Directory.CreateDirectory(EIPBuilder.Utility.ProjectInfo.EcatProjectPath, dSecurity);
            SetFileRole(EIPBuilder.Utility.ProjectInfo.EcatProjectPath);

            var LangAndStationType = properties[0].Split(' ');
            EIPBuilder.Utility.ProjectInfo.LangCode = Convert.ToInt32(LangAndStationType[0]);
            // The fourth token's first digit is the station and the rest is the bid, e.g. "12"
            // gives station 1, bid 2, and "305" gives station 3, bid 5.
            int station = Convert.ToInt32(LangAndStationType[3].Substring(0, 1));
            int bid = Convert.ToInt32(LangAndStationType[3].Substring(1));
            EIPBuilder.Utility.ProjectInfo.SetStationRackSlot(station, bid);
            EIPBuilder.Utility.ProjectInfo.SetStationBidSid(station, bid);

            // Tokens from index 4 are rejoined with spaces. An empty token comes from a double
            // space, so "My  Proj" splits into "My", "", "Proj" and rebuilds as "My  Proj " before
            // the trailing space is trimmed.
            for (int i = 4; i < LangAndStationType.Length; i++)
            {
                if (LangAndStationType[i] == "")
                {
                    // 讀的時候把空白去掉了,修正回去,把 bug 修正成沒有空白字串就可以
                    EIPBuilder.Utility.ProjectInfo.IspProjectName += " ";
                }
                else
                {
                    EIPBuilder.Utility.ProjectInfo.IspProjectName += LangAndStationType[i];
                    EIPBuilder.Utility.ProjectInfo.IspProjectName += " ";
                }
            }
            // 清除最後一個 ' '
            EIPBuilder.Utility.ProjectInfo.IspProjectName = ProjectInfo.IspProjectName.TrimEnd(' ');

            return true;
        }

        /// <summary>
        /// Replaces the folder's ACL with a single Everyone full-control rule inherited by all
        /// descendants; any failure, such as missing rights, is silently ignored.
        /// </summary>
        public static void SetFileRole(string folderPath)
        {
            try
            {
                DirectorySecurity dSecurity = new DirectorySecurity();
                SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                dSecurity.AddAccessRule(new FileSystemAccessRule(sid, FileSystemRights.FullControl, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));
                Directory.SetAccessControl(folderPath, dSecurity);

            }
            catch (Exception)
            {

            }

        }
        /// <summary>
        /// ExceptionObject is typed as object, so Convert.ToString is used rather than a cast to
        /// Exception.
        /// </summary>
        static void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            DevExpress.XtraEditors.XtraMessageBox.Show(Convert.ToString(e.ExceptionObject));
        }
        static void ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            DevExpress.XtraEditors.XtraMessageBox.Show(e.Exception.ToString());
        }
    }
}
