/*
 * Keeps project state and path helpers in static members shared by the whole program. Every
 * description-file path (EDS, DDF, icons, catalogs) hangs off a folder read from the registry App
 * Paths entry of EIPBuilder.exe. When the program is launched from hardware configuration, the
 * launcher sets IsOpenFromHw and stores rack and slot through SetStationRackSlot. GetSynchId then
 * reads that slot's SYNCH_ID from the ISP project's ini. A nonzero id makes IsOpenFromCpu false
 * and appends "_id" to ProjectPath, and so to the log folder. The file also holds ESI database
 * lookup, process checks and a directory access-rule builder.
 */
namespace EIPBuilder.Utility
{
    public static class ProjectInfo
    {
        public static readonly string ECAT_NETWORK = "ecat.nwk";
        public static readonly string ECAT_TAG = "ecat.tag";
        public static readonly string ECAT_UI_FILE_EXT = ".ecatproj";
        public static readonly string ECAT_ENI_EXT = ".ecateni";
        public static readonly string ECAT_IOMAPPING = "IOMapping.ini";
        public static readonly string ECAT_VERSION = "VersionInfo";
        /// <summary>
        /// Evaluated once, when the class is first used, so later changes to ECAT_PROGRAM_DATA are
        /// not picked up here.
        /// </summary>
        public static readonly string ECAT_MODULE_DB_PATH = Delta.ESIInstall.EsiInstallOperator.ECAT_PROGRAM_DATA + @"\ENIBuilder\ESIIni\ModuleType.db";
        /// <summary>
        /// Saved panel layouts (*.lau), per user, under the same vendor folder as the ECAT data.
        /// </summary>
        public static readonly string LAYOUT_PATH = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)
            + "\\" + Delta.ESIInstall.EsiInstallOperator.VENDOR_FOLDER + @"\EIPBuilder\Layout";

        /// <summary>
        /// Gates the rack/slot and BID/SID accessors and the hardware ini readers below; when it is
        /// false they show a message and fall back to -1, 0 or an empty string, or skip the store.
        /// </summary>
        public static bool IsOpenFromHw { get; set; }
        public static bool IsOperated { get; set; }
        /// <summary>
        /// Written only through SetStationRackSlot; until then both stay 0, so GetSynchId reads
        /// section SLOT00.
        /// </summary>
        private static int StationRackNo;   
        private static int StationSlotNo;
        /// <summary>
        /// Written only through SetStationBidSid and read back only through GetStationBidSid.
        /// </summary>
        private static int BID;
        private static int SID;

        private static string projectPath;
        /// <summary>
        /// Depends on the ISP ini and the stored rack/slot, so set IspProjectPath, IspProjectName
        /// and SetStationRackSlot before reading it; each read opens the ini file through
        /// GetSynchId.
        /// </summary>
        public static string ProjectPath
        {
            get
            {
                if (IsOpenFromCpu)
                {
                    return projectPath;
                }
                // Only nonzero ids reach this line, because id 0 returned the plain path above;
                // for example base "Proj" with SYNCH_ID 5 gives "Proj_5".
                int s = GetSynchId();
                return projectPath + "_" + s;
            }
            set { projectPath = value; }
        }
        public static string ProjectName { get; set; }

        public static string SkinName { get; set; }

        public static int AH_SLOTS_MAX = 12;
        public static int AH_RACKS_MAX = 8;

        public static int EDS_DELTA_VENDCODE = 0x31F;

        public static System.Windows.Forms.Form MainForm { get; set; }

        public static string GetHwPlcLabelName()
        {
            if (!IsOpenFromHw)
            {
                DevExpress.XtraEditors.XtraMessageBox.Show("The project doesn't open from hwconfig");
                return "";
            }
            // Reads DEVICE_LABEL from section PRJ_DATA of <IspProjectPath>\<IspProjectName>.ini;
            // an absent key yields an empty string.
            Delta.IO.Ini ini = new Delta.IO.Ini(IspProjectPath + "\\" + IspProjectName + ".ini");
            return ini.ReadString("PRJ_DATA", "DEVICE_LABEL", "");
        }
        public static int GetHwPlcId()
        {
            if (!IsOpenFromHw)
            {
                DevExpress.XtraEditors.XtraMessageBox.Show("Bug The project doesn't open from hwconfig.");
                return 0;
            }
            Delta.IO.Ini ini = new Delta.IO.Ini(IspProjectPath + "\\" + IspProjectName + ".ini");

            int id;
            // "0x" is prefixed before the CPU value goes to DataHandling.IntTryParse, so a missing
            // key becomes "0x0"; a failed parse shows a message and returns 0, the same value as
            // the not-from-hardware case.
            if (DataHandling.IntTryParse("0x" + ini.ReadString("PRJ_DATA", "CPU", "0"), out id))
            {
                return id;
            }
            else
            {
                DevExpress.XtraEditors.XtraMessageBox.Show("CPU id error.");
                return 0;
            }
        }

        public static int LangCode { get; set; }

        public static string EcatProjectPath { get; set; }

        public static string EIP_TAG = ".etg";

        public static int MonitorNetworkId = -1;

        public static string DEFAULT_START_IP = "192.168.1.1";

        public static string IspProjectPath { get; set; }
        public static string IspProjectName { get; set; }

        /// <summary>
        /// True whenever GetSynchId returns 0, which includes a missing ini file, a missing SLOT
        /// section or key, and an unparsable value, not only an explicit id of 0.
        /// </summary>
        public static bool IsOpenFromCpu
        {
            get
            {
                return (0 == GetSynchId());
            }
        }
        /// <summary>
        /// The folder of EIPBuilder.exe (Application.StartupPath when it is the program started; also
        /// when MainForm runs inside another host, as in the tests).
        /// </summary>
        public static string GetEipExePath()
        {
            return System.IO.Path.GetDirectoryName(typeof(ProjectInfo).Assembly.Location);
        }
     

        public static string GetEdsPath()
        {
            // The description-file paths are plain concatenations onto GetDescrFilePath, so the
            // registry value must end with a backslash; when the value is absent they become
            // relative paths such as EIP_EDS\.
            return GetDescrFilePath() + @"EIP_EDS\";
        }

        public static string GetDdfPath()
        {
            return GetDescrFilePath() + @"DDF\";
        }

        public static string GetDdfXmlListPath()
        {
            return GetDescrFilePath() + @"DDF\Index_Table\ProdCatalog.ddfit";
        }
        public static string GetDescrFilePath()
        {
            try
            {
                string keyPath = @"HKEY_LOCAL_MACHINE\Software\MicroSoft\Windows\CurrentVersion\App Paths\EIPBuilder.exe";
                string valueName = "EDSPath";
                // Tries the native App Paths key first, then the Wow6432Node copy where 32-bit
                // registrations are redirected.
                string strEDSPath = (string)Microsoft.Win32.Registry.GetValue(keyPath, valueName, null);
                if (null == strEDSPath)
                {
                    strEDSPath = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Wow6432Node\Microsoft\Windows\CurrentVersion\APP Paths\EIPBuilder.exe", valueName, null);
                }
                if (null != strEDSPath)
                {
                    return strEDSPath;
                }
            }
            catch { }
            // Any registry exception is swallowed, so callers cannot tell a missing entry from a
            // failed read; both give an empty string.
            return "";
        }

        public static string GetEdsXmlListPath()
        {
            return GetDescrFilePath() + @"EIP_EDS\Index_Table\ProdCatalog.edsit";
        }
        public static string GetProdNetIconPath()
        {
            return GetDescrFilePath() + @"EIP_EDS\Image\ProdNetIcon\";
        }
        public static string GetProdIconPath()
        {
            return GetDescrFilePath() + @"EIP_EDS\Image\ProdIcon\";
        }

        /// <summary>
        /// The result comes back through the ref argument: if neither key has the value, path is
        /// set to empty and a message is shown; if an exception is thrown, path keeps whatever the
        /// caller passed in.
        /// </summary>
        public static bool GetISPSoftPath(ref string path)
        {
            try
            {
                string keyPath = @"HKEY_LOCAL_MACHINE\Software\MicroSoft\Windows\CurrentVersion\App Paths\NewISPSoft.exe";
                string valueName = "Path";
                string strISPPath = (string)Microsoft.Win32.Registry.GetValue(keyPath, valueName, null);
                if (null == strISPPath)
                {
                    strISPPath = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Wow6432Node\Microsoft\Windows\CurrentVersion\APP Paths\NewISPSoft.exe", valueName, null);
                }
                if (null != strISPPath)
                {
                    path = strISPPath;
                    return true;
                }
                else
                {
                    path = "";
                    DevExpress.XtraEditors.XtraMessageBox.Show("Bug Call GetISPSoftPath() Error");
                    return false;
                }
            }
            catch
            {
                DevExpress.XtraEditors.XtraMessageBox.Show("Bug Call GetISPSoftPath() Error");
                return false;
            }
        }

        /// <summary>
        /// After showing a message, returns -1 for both values when not launched from hardware.
        /// </summary>
        public static void GetStationRackSlot(out int rackNo, out int slotNo)
        {
            if (!IsOpenFromHw)
            {
                DevExpress.XtraEditors.XtraMessageBox.Show("Bug It isn't launch from hw");
                rackNo = -1;
                slotNo = -1;
                return;
            }
            rackNo = StationRackNo;
            slotNo = StationSlotNo;
        }

        /// <summary>
        /// When not launched from hardware this only shows a message; otherwise the stored pair
        /// selects the SLOT section that GetSynchId reads, and so the ProjectPath suffix.
        /// </summary>
        public static void SetStationRackSlot(int rackNo, int slotNo)
        {
            if (!IsOpenFromHw)
            {
                DevExpress.XtraEditors.XtraMessageBox.Show("Bug It isn't launch from hw");
                return;
            }
            StationRackNo = rackNo;
            StationSlotNo = slotNo; 
        }

        public static void GetStationBidSid(out int bid, out int sid)
        {
            if (!IsOpenFromHw)
            {
                DevExpress.XtraEditors.XtraMessageBox.Show("Bug It isn't launch from hw");
                bid = -1;
                sid = -1;
                return;
            }
            bid = BID;
            sid = SID;
        }

        /// <summary>
        /// Position (0,0) is a special case giving BID 1, SID 0; anything else keeps the rack as
        /// BID and shifts the slot up by one, so (2,3) gives BID 2, SID 4 and (0,5) gives BID 0,
        /// SID 6.
        /// </summary>
        public static void SetStationBidSid(int rackNo, int slotNo)
        {
            if (!IsOpenFromHw)
            {
                DevExpress.XtraEditors.XtraMessageBox.Show("Bug It isn't launch from hw");
                return;
            }
            if (rackNo == 0 && slotNo == 0)
            {
                BID = 1;
                SID = 0;
                return;
            }

            BID = rackNo;
            SID = slotNo + 1;
        }

        /// <summary>
        /// Creates a new ECATOperator on every call, so callers never share an operator instance
        /// through this method.
        /// </summary>
        public static NetworkNode.BaseOperator GetOperator()
        {
            return new NetworkNode.ECATOperator();
        }

        /// <summary>
        /// Keeps only the file name and re-roots it under the current EDS folder, so old\x.eds
        /// becomes GetDescrFilePath() + EIP_EDS\x.eds.
        /// </summary>
        public static string UpdateDescFilePath(string oldPath)
        {
            string name = System.IO.Path.GetFileName(oldPath);
            return ProjectInfo.GetEdsPath() + name;
        }

        public static string GetEcatDbPath(string iniPath)
        {
            if (!System.IO.File.Exists(iniPath))
            {
                return string.Empty;
            }

            Delta.IO.Ini ini = new Delta.IO.Ini(iniPath);
            string vendorId = ini.ReadString("Vendor", "Id", "");

            string name = ini.ReadString("MyObjectCheck", "ObjectExist", "");
            string product = ini.ReadString("Device", "ProductCode", "");
            string revision = ini.ReadString("Device", "RevisionNo", "");

            // Reads Vendor/Id, Device/ProductCode and Device/RevisionNo; Id 2, ProductCode 10 and
            // RevisionNo 1 give 2.10.1.db under EcatProjectPath\ENIBuilder\ESIIni, and an empty
            // string is returned if that file or the ini is absent.
            string dbFile = EcatProjectPath + "\\ENIBuilder\\ESIIni\\" + vendorId + "." + product + "." + revision + ".db";
            if (!System.IO.File.Exists(dbFile))
            {
                return string.Empty;
            }
            return dbFile;
        }
        public static string GetEcatEsiIniFolder()
        {
            // Path.Combine inserts the separators itself, unlike the string concatenation in
            // GetEcatDbPath.
            return System.IO.Path.Combine(EcatProjectPath, "ENIBuilder", "ESIIni");
        }
        public static string GetLogFolder()
        {
            // Built on ProjectPath, so it carries the _<synch id> suffix and re-reads the ISP ini
            // on each call.
            return ProjectPath + "\\Log\\";
        }
        public static bool IsProcessOpen(string name)
        {
            //here we're going to get a list of all running processes on
            //the computer
            foreach (System.Diagnostics.Process clsProcess in System.Diagnostics.Process.GetProcesses())
            {
                // A case-sensitive substring match, so any process whose name merely contains the
                // text counts as found.
                if (clsProcess.ProcessName.Contains(name))
                {
                    //process found so return true
                    return true;
                }
            }
            //if we get here no process was found
            return false;
        }

        /**
         * @brief   Checks for a process named 'Hardware_Configuration_RIO'.
         *  Returned true if Hardware_Configuration_RIO is not running.\n
         *  Returned false if Hardware_Configuration_RIO is running.
         *
         * @param   name    The name.
         * @return  False if the process is running, true if not.
         */

        public static bool IsAnyProcessRunning(string name)
        {
            if (ProjectInfo.IsProcessOpen("Hardware_Configuration_RIO"))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Runs the same check as IsAnyProcessRunning, but first shows the localized CLOSE_RTU text
        /// from the Main resource group and then returns false.
        /// </summary>
        public static bool WarnIfAnyProcessRunning(string name)
        {
            if (ProjectInfo.IsProcessOpen("Hardware_Configuration_RIO"))
            {
                DevExpress.XtraEditors.XtraMessageBox.Show(Resource.Resx.MultiLanguage.GetString("Main", "CLOSE_RTU"));
                return false;
            }
            return true;
        }
        public static System.Security.AccessControl.DirectorySecurity GetAccessControl()
        {
            // Grants the world SID full control, inherited by subdirectories and files; the
            // returned object is not attached to any directory here, so a caller has to apply it.
            System.Security.AccessControl.FileSystemAccessRule fsa = new System.Security.AccessControl.FileSystemAccessRule(
                new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null), 
                System.Security.AccessControl.FileSystemRights.FullControl,
                System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit, System.Security.AccessControl.PropagationFlags.None,
                System.Security.AccessControl.AccessControlType.Allow);

            System.Security.AccessControl.DirectorySecurity DirSecurity = new System.Security.AccessControl.DirectorySecurity();
            DirSecurity.SetAccessRule(fsa);

            return DirSecurity;
        }

        /**
         * @brief   Gets synchronise identifier. 如果Hw Rack Slot改变，synch資訊就要重來。
         * @return  The synchronise identifier.
         */

        public static int GetSynchId()
        {
            string path=ProjectInfo.IspProjectPath + "\\" + ProjectInfo.IspProjectName + ".ini";
            // A missing ini gives id 0, which IsOpenFromCpu treats as opened from the CPU, so
            // ProjectPath gets no suffix.
            if (!System.IO.File.Exists(path))
                return 0;
            Delta.IO.Ini ini = new Delta.IO.Ini(path);
            // Concatenates the rack and slot numbers into the section name, so rack 2, slot 3
            // reads SYNCH_ID from section SLOT23.
            string slotTitle = "SLOT" + StationRackNo.ToString() + StationSlotNo.ToString();
            int id = 0;
            // int.TryParse leaves id at 0 when the text does not parse, so bad values also read as
            // 0.
            int.TryParse(ini.ReadString(slotTitle, "SYNCH_ID", "0"), out id);
            return id;
        }
    }
}
