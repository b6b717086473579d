/*
 * Holds shared communication settings (driver ID, driver name, target IP and station number) used
 * to talk to the COMMGR communication manager, and looks up driver data in COMMGR's DriverInfo.dri
 * XML file. Every lookup reads COMMGR's install folder from the registry, lets GetDriverInfoPath
 * switch to a per-user copy of the file, and parses it through LoadDriverInfoXml. InitCommSetting
 * fills the settings once from the ISP project's .ini file, and SetDriverName keeps the driver ID
 * in step with the name. Most failures show a DevExpress message box and return false, so these
 * lookups are meant to be called from the UI.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using Delta.IO;
using Resource.Resx;
using System.Security.Principal;
using System.Windows.Forms;

namespace EIPBuilder.Utility
{
    public static class CommSetInfo
    {
        /// <summary>
        /// -1 means no driver is resolved yet; InitCommSetting only does work while it stays -1.
        /// </summary>
        private static int DriverId = -1;
        private static string DriverName = "";
        private static string IpAddr = "0.0.0.0";        
        /// <summary>
        /// Fallback port for COMMGR, used when the main form has not reported one.
        /// </summary>
        private static int CommgrPort = 8895;
        private static int StationNo = 0;
        private static DriverType Type;

        /// <summary>
        /// The integer values match the CommInterface attribute that GetDriverType casts, e.g. "3"
        /// becomes ETHERNET_PORT.
        /// </summary>
        public enum DriverType
        {
            INTERFACE_ERROR = 0,
            COM_PORT,
            USB_PORT,
            ETHERNET_PORT,
            UNKNOW
        }

        public static void InitCommSetting()
        {

            if (DriverId == -1)
            {
                if (ProjectInfo.IsOpenFromHw == true)
                {
                    // ReadInteger falls back to 0, not -1, when the key is missing, so that case
                    // goes on to the name lookup.
                    GetIspDriverId(out DriverId);
                    if(DriverId == -1)
                    {
                        return;
                    }
                    // Station and IP are read only once the ID maps to a known driver name;
                    // otherwise the ID is reset to -1 so a later call tries again.
                    if (GetDriverName(DriverId, ref DriverName) == true)
                    {
                        GetIspStationNo(out StationNo);
                        GetIspIpAddress(out IpAddr);
                    }
                    else
                    {
                        DriverId = -1;
                    }
                }                
            }
        }

        public static string GetIpAddress()
        {
            return IpAddr;
        }

        public static UInt32 GetUIntIpAddress()
        {
            // IpStrToUint may throw on a bad address; CheckCommgrStatus treats that exception as
            // an invalid IP.
            return DataHandling.IpStrToUint(IpAddr);
        }

        public static void SetIpAddress(string ipAddress)
        {
            IpAddr = ipAddress;
        }

        public static void SetDriverType(DriverType type)
        {
            Type = type;
        }

        public static int GetStationNo()
        {
            return StationNo;
        }

        public static void SetStationNo(int stationNo)
        {
            StationNo = stationNo;
        }

        public static int GetDriverId()
        {
            return DriverId;
        }

        public static string GetDriverName()
        {
            return DriverName;
        }

        public static void SetDriverName(string driverName)
        {
            DriverName = driverName;
            // GetDriverId assigns only when it finds a match, so an unknown name keeps the
            // previous ID while the name changes.
            GetDriverId(DriverName, ref DriverId);
        }

        public static bool GetCommgrPath(ref string path)
        {
            try
            {
                // The native registry view is tried first, then the Wow6432Node key for a 32-bit
                // registration; GetValue gives null when either the key or the value is missing.
                string strPath = @"HKEY_LOCAL_MACHINE\Software\MicroSoft\Windows\CurrentVersion\App Paths\COMMGR.exe";
                string name = @"Path";
                string value = Microsoft.Win32.Registry.GetValue(strPath, name, null) as string;
                if (value == null)
                {
                    value = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Wow6432Node\Microsoft\Windows\CurrentVersion\APP Paths\COMMGR.exe", name, null) as string;
                }
                if (value != null)
                {
                    path = value;
                    return (true);
                }
                else
                {
                    // The path is emptied and the user is warned that COMMGR is not installed.
                    path = "";
                    DevExpress.XtraEditors.XtraMessageBox.Show(Resource.Resx.MultiLanguage.GetString("Main", "NOT_INSTALL_COMMGR"), Resource.Resx.MultiLanguage.GetString("Common", "WARNING"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return (false);
                }
            }
            catch
            {
                DevExpress.XtraEditors.XtraMessageBox.Show(Resource.Resx.MultiLanguage.GetString("Main", "NOT_INSTALL_COMMGR"), Resource.Resx.MultiLanguage.GetString("Common", "WARNING"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return (false);
            }

        }
        public static bool GetDriverNameList(ref List<string> driverNameList)
        {
            try
            {
                string path = "";
                if (!GetCommgrPath(ref path)) return (false);

                // May replace the registry path with a per-user folder that holds a copy of
                // DriverInfo.dri.
                GetDriverInfoPath(ref path);

                // The file name is appended directly, so the folder path must end with a
                // separator.
                XElement xele = LoadDriverInfoXml(path + @"DriverInfo.dri");
                // Names are appended to whatever the list already holds, unlike GetIpList, which
                // clears first.
                if (driverNameList == null) driverNameList = new List<string>();
                foreach (XElement node in xele.Elements())
                {
                    // A driver element without DriverName throws here and ends in the error box.
                    var value = node.Attribute("DriverName").Value;
                    driverNameList.Add(value);
                }
                return (true);
            }
            catch
            {
                DevExpress.XtraEditors.XtraMessageBox.Show(Resource.Resx.MultiLanguage.GetString("Main", "DRIVER_ERR"), Resource.Resx.MultiLanguage.GetString("Common", "ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return (false);
            }
        }

        /// <summary>
        /// XML檔位置從C槽移到Users/AppData，避免無法寫入
        /// </summary>
        private static void GetDriverInfoPath(ref string path)
        {
            // A copy under the roaming AppData COMMGR folder takes priority over everything else.
            var newpath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            newpath += @"\Delta Industrial Automation\COMMGR\";
            if (File.IsExist_File(newpath + @"DriverInfo.dri"))
            {
                path = newpath;
                return;
            }

            if(!CheckIsAdmin())
            {
                // Cuts off the drive to form the VirtualStore mirror path, e.g. C:\Program
                // Files\COMMGR\ becomes \Program Files\COMMGR\, then checks
                // %LOCALAPPDATA%\VirtualStore\Program Files\COMMGR\DriverInfo.dri.
                var idx = path.IndexOf(@"\");
                var subPath = path.Substring(idx);

                newpath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                newpath += @"\VirtualStore";
                if (File.IsExist_File(newpath + subPath + @"DriverInfo.dri"))
                {
                    path = newpath + subPath;
                    return;
                }
                // No copy found keeps the install folder path, so the load reads DriverInfo.dri
                // from there.
            }
        }

        public static bool GetDriverId(string driverName, ref int driverId)
        {
            try
            {
                string path = "";
                if (!GetCommgrPath(ref path)) return (false);
                GetDriverInfoPath(ref path);
                XElement xele = LoadDriverInfoXml(path + @"DriverInfo.dri");
                // Every driver whose name matches is selected, but the loop returns the first ID.
                IEnumerable<XAttribute> c = xele.Elements().Where(drivers => (string)drivers.Attribute("DriverName") == driverName).Select(drivers => drivers.Attribute("DriverID"));
                if (c.Any())
                {
                    foreach (XAttribute element in c)
                    {
                        // A non-numeric DriverID throws and ends in the error box.
                        driverId = int.Parse((string)element);
                        return (true);
                    }
                    return (false);
                }
                else
                {
                    DevExpress.XtraEditors.XtraMessageBox.Show(Resource.Resx.MultiLanguage.GetString("Main", "DRIVER_ERR"), Resource.Resx.MultiLanguage.GetString("Common", "ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return (false);
                }
            }
            catch
            {
                DevExpress.XtraEditors.XtraMessageBox.Show(Resource.Resx.MultiLanguage.GetString("Main", "DRIVER_ERR"), Resource.Resx.MultiLanguage.GetString("Common", "ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return (false);
            }
        }

        public static bool GetIpList(int driverId, ref List<string> ipList)
        {
            try
            {
                // The list is cleared up front, so a failed lookup leaves it empty rather than
                // stale.
                ipList?.Clear();
                string path = "";
                if (!GetCommgrPath(ref path)) return (false);
                GetDriverInfoPath(ref path);

                XElement xele = LoadDriverInfoXml(path + @"DriverInfo.dri");
                if (ipList == null) ipList = new List<string>();
                // Each matching driver contributes its NetInfo element; every child of NetInfo
                // adds its RemoteIPAddr.
                var info = xele.Elements().Where(drivers => (string)drivers.Attribute("DriverID") == driverId.ToString()).Select(drivers => drivers.Element("NetInfo"));
                if (info.Any())
                {
                    foreach (XElement element in info.Elements())
                    {
                        ipList.Add(element.Attribute("RemoteIPAddr").Value);
                    }
                    // True means the driver was found, even if it lists no addresses.
                    return (true);
                }
                else
                {
                    DevExpress.XtraEditors.XtraMessageBox.Show(Resource.Resx.MultiLanguage.GetString("Main", "DRIVER_ERR"), Resource.Resx.MultiLanguage.GetString("Common", "ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return (false);
                }
            }
            catch (Exception exc)
            {
                exc.ToString();
                DevExpress.XtraEditors.XtraMessageBox.Show(Resource.Resx.MultiLanguage.GetString("Main", "DRIVER_ERR"), Resource.Resx.MultiLanguage.GetString("Common", "ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return (false);
            }
        }

        public static bool GetDriverType(int driverId, out DriverType driverType)
        {
            driverType = DriverType.UNKNOW;
            try
            {
                string path = "";
                if (!GetCommgrPath(ref path)) return (false);
                GetDriverInfoPath(ref path);
                XElement xele = LoadDriverInfoXml(path + @"DriverInfo.dri");
                IEnumerable<XAttribute> e = xele.Elements().Where(drivers => (string)drivers.Attribute("DriverID") == driverId.ToString()).Select(drivers => drivers.Attribute("CommInterface"));
                if (e.Any())
                {
                    foreach (XAttribute element in e)
                    {
                        // Any integer is cast, so values outside the enum pass through unchecked.
                        driverType = (DriverType)int.Parse((string)element);
                        return (true);
                    }
                    return (false);
                }
                else
                {
                    DevExpress.XtraEditors.XtraMessageBox.Show(Resource.Resx.MultiLanguage.GetString("Main", "DRIVER_ERR"), Resource.Resx.MultiLanguage.GetString("Common", "ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return (false);
                }
            }
            catch
            {
                DevExpress.XtraEditors.XtraMessageBox.Show(Resource.Resx.MultiLanguage.GetString("Main", "DRIVER_ERR"), Resource.Resx.MultiLanguage.GetString("Common", "ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return (false);
            }
        }

        private static bool GetDriverName(int driverId, ref string driverName)
        {
            try
            {
                string path = "";
                if (!GetCommgrPath(ref path)) return (false);
                GetDriverInfoPath(ref path);
                XElement xele = LoadDriverInfoXml(path + @"DriverInfo.dri");
                IEnumerable<XAttribute> e = xele.Elements().Where(drivers => (string)drivers.Attribute("DriverID") == driverId.ToString()).Select(drivers => drivers.Attribute("DriverName"));
                if (e.Any())
                {
                    foreach (XAttribute element in e)
                    {
                        driverName = (string)element;
                        return (true);
                    }
                    return (false);
                }
                // An unknown ID returns false without a message box; only exceptions show one.
                return (false);
            }
            catch
            {
                DevExpress.XtraEditors.XtraMessageBox.Show(Resource.Resx.MultiLanguage.GetString("Main", "DRIVER_ERR"), Resource.Resx.MultiLanguage.GetString("Common", "WARNING"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return (false);
            }
        }

        public static bool GetIspDriverId(out int driverId)
        {
            // The .ini sits in the ISP project folder and is named after the project; a missing
            // key yields 0.
            Ini ini = new Ini(ProjectInfo.IspProjectPath + @"\" + ProjectInfo.IspProjectName + ".ini", null, true);
            driverId = ini.ReadInteger("COM_MAN", "DRIVER_ID", 0);

            return (true);
        }

        public static bool GetIspStationNo(out int stationNo)
        {
            Ini ini = new Ini(ProjectInfo.IspProjectPath + @"\" + ProjectInfo.IspProjectName + ".ini", null, true);
            stationNo = ini.ReadInteger("COM_MAN", "TARGET_STATION", 0);

            return (true);
        }

        public static bool GetIspIpAddress(out string ipAddress)
        {
            Ini ini = new Ini(ProjectInfo.IspProjectPath + @"\" + ProjectInfo.IspProjectName + ".ini", null, true);
            ipAddress = ini.ReadString("COM_MAN", "TARGET_IP","0.0.0.0");

            return (true);
        }

        public static bool CheckCommgrStatus(out string errorMsg)
        {
            errorMsg = "";

            // A driver must be chosen before COMMGR is probed.
            if (GetDriverName() == null || GetDriverName() == "")
            {
                errorMsg = Resource.Resx.MultiLanguage.GetString("Main", "CHOOSE_DRIVER");
                return (false);
            }

            try
            {
                TcpClientConnctor tcpClientConnector = new TcpClientConnctor();
                // COMMGR counts as running when a TCP connection to its port on localhost
                // succeeds; the connection is closed straight away.
                tcpClientConnector.Open("127.0.0.1", GetCommgrPort());
                tcpClientConnector.Close();
            }
            catch
            {
                errorMsg = Resource.Resx.MultiLanguage.GetString("Main", "LAUNCH_COMMGR");
                return (false);
            }

            //For commcheck Function
            // Judge the IP is Legal or not

            try
            {
                // The parsed value is unused; the call only checks that the stored IP string can
                // be converted.
                UInt32 ipAddr = GetUIntIpAddress();
            }
            catch(Exception e)
            {
                errorMsg = e.Message;
                return (false);
            }

            return (true);
        }

        public static int GetCommgrPort()
        {
            // The port COMMGR reports to the main form (message 1225) wins over the default.
            if (EIP.MainForm.m_commgrPort != 0)
                return EIP.MainForm.m_commgrPort;
            return (CommgrPort);
        }

        private static bool CheckIsAdmin()
        {
            // Decides whether the VirtualStore copy is looked for, since that copy is only checked
            // for non-admin users.
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }
        private static XElement LoadDriverInfoXml(string path, bool retryOnce = true)
        {
            try
            {
                // Stray control characters are replaced before parsing so that they do not make
                // XElement.Parse reject the file.
                return XElement.Parse(System.IO.File.ReadAllText(path).RemoveNonPrintableCharacterWithoutNewLine("?"));
            }
            catch (Exception)
            {
                // One retry with retryOnce false; if that also fails, the exception goes to the
                // caller's catch.
                if (retryOnce)
                {
                    return LoadDriverInfoXml(path, false);
                }
                throw;
            }
        }
        private static string RemoveNonPrintableCharacterWithoutNewLine(this string text, string newCharacter = null)
        {
            if (newCharacter == null)
                newCharacter = string.Empty;

            return System.Text.RegularExpressions.Regex.Replace(text, @"[^\P{Cc}\t\r\n]+", newCharacter);
        }
    }
}
