/*
 * Looks up an installed program's folder by reading the Path value of its App Paths key under
 * HKEY_LOCAL_MACHINE, trying the native view first and then the Wow6432Node view.
 */
using Microsoft.Win32;

namespace EIPBuilder.Utility
{
    class RegeditHelper
    {
        /// <summary>
        /// softwareName is given without ".exe", which is appended here; the method returns an
        /// empty string when neither key has the value or when a registry read throws.
        /// </summary>
        public string GetSoftwarePath(string softwareName)
        {
            string strPath = "";
            try
            {
                string keyPath = "HKEY_LOCAL_MACHINE\\Software\\MicroSoft\\Windows\\CurrentVersion\\App Paths\\" + softwareName + ".exe";
                string valueName = "Path";
                string s = (string)Registry.GetValue(keyPath, valueName, null);
                if (null == s)
                {
                    s = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\APP Paths\\" + softwareName + ".exe", valueName, null);

                }
                if (null != s)
                {
                    strPath = s;
                }
                else
                {
                    strPath = "";
                }
            }
            catch { }
            return strPath;
        }
    }
}
