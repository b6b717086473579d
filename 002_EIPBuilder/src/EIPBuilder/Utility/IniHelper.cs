using IniParser;
using IniParser.Model;

namespace EIPBuilder.Utility
{
    /// <summary>
    /// Reads whole sections of an ini file the program ships (DeviceMapping.ini).
    /// </summary>
    public class IniHelper
    {
        private readonly string path;

        public IniHelper(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Keys and values of the section in file order; returns their count, 0 when the file or
        /// the section is missing.
        /// </summary>
        public int ReadAllKeyValues(string section, out string[] keys, out string[] values)
        {
            keys = new string[0];
            values = new string[0];
            if (!System.IO.File.Exists(path))
            {
                return 0;
            }
            FileIniDataParser parser = new FileIniDataParser();
            parser.Parser.Configuration.AllowDuplicateKeys = true;
            parser.Parser.Configuration.AllowDuplicateSections = true;
            parser.Parser.Configuration.SkipInvalidLines = true;
            IniData data = parser.ReadFile(path);
            if (!data.Sections.ContainsSection(section))
            {
                return 0;
            }
            KeyDataCollection sectionData = data.Sections[section];
            keys = new string[sectionData.Count];
            values = new string[sectionData.Count];
            int i = 0;
            foreach (KeyData key in sectionData)
            {
                keys[i] = key.KeyName;
                values[i] = key.Value;
                i++;
            }
            return i;
        }
    }
}
