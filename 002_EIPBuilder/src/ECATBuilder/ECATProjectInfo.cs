/*
 * Holds the ESI INI format version as a static value and writes it to an INI file, under section
 * VERSION and key ESIINI, so the file records which format produced it; a block of release notes
 * is kept alongside as a string constant.
 */
using System;
using System.IO;
using Delta.IO;
using File = System.IO.File;

namespace ECATBuilder
{
    public class ECATProjectInfo
    {
        private static Version _currentEsiIniVersion = new Version("1.0.0.1");
        public static Version CurrentEsiIniVersion
        {
            get { return _currentEsiIniVersion; }
            // The setter body is empty, so assigning the property has no effect and the value
            // stays the one set in the field initializer.
            private set { }
        }

        public static readonly string VERSION_HISTORY =
 "\r\n" +
 "*****************************************************************************\r\n" +
 "\r\n" +
 "* Date: 2016-09-30\r\n" +
 "* Version:\r\n" +
 "    ESIINI=1.0.0.1\r\n" +
 "    ESIDB=1.0.0.1\r\n" +
 "\r\n" +
 "* Notes:\r\n" +
 "    Modify Ini \"Sm\" to MBoxOut/MBoxIn/Outputs/Inputs\r\n" +
 "    Add parse \"Mandatory\"\r\n" +
 "*****************************************************************************\r\n" +
 "\r\n" +
 "* Date: 2016-08-22\r\n" +
 "* Version:\r\n" +
 "    ESIINI=1.0.0.0\r\n" +
 "    ESIDB=1.0.0.1\r\n" +
 "\r\n" +
 "* Notes:\r\n" +
 "    Add \"InfoType\" related schema.\r\n" +
 "\r\n" +
 "*****************************************************************************\r\n" +
 "\r\n" +
 "* Date: 2016-07-15\r\n" +
 "* Version:\r\n" +
 "    ESIINI=1.0.0.0\r\n" +
 "    ESIDB=1.0.0.0\r\n" +
 "\r\n" +
 "* Notes:\r\n" +
 "    Release ECAT Builder v1.00\r\n" +
 "    Add \"DataTypeType\" and \"ObjectType\" related schema.\r\n" +
 "\r\n" +
 "*****************************************************************************\r\n";

        public static void WriteVersionInfo(string path)
        {
            // Deleting any existing file first means the written file holds only the version
            // entry, with nothing left over from an earlier file at the same path.
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            var ini = new Ini(path, null, true);
            ini.WriteString("VERSION", "ESIINI", ECATProjectInfo.CurrentEsiIniVersion.ToString());
            ini.SaveToFile(null);
        }
    }
}
