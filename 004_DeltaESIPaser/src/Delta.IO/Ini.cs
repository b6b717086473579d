namespace Delta.IO
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Ini檔讀寫。The whole file is read into memory by the constructor; WriteString and
    /// RemoveSection change only that copy until SaveToFile writes it back. Section and key names
    /// are matched ignoring case, and the first of two equal keys is the one read.
    /// </summary>
    public class Ini
    {
        private readonly List<KeyValuePair<string, List<KeyValuePair<string, string>>>> sections =
            new List<KeyValuePair<string, List<KeyValuePair<string, string>>>>();

        private Encoding encoding;

        /// <summary>
        /// Without an encoding the file's byte order mark decides (the ESI ini files are UTF-16
        /// with one), else the system default; a new file is saved as UTF-16. The last argument is
        /// one callers pass for project copies; as the file is always held in memory here, it
        /// changes nothing.
        /// </summary>
        public Ini(string path, Encoding encoding = null, bool flag = false)
        {
            this.IniPath = path;
            this.encoding = encoding;
            if (System.IO.File.Exists(path))
            {
                string text;
                using (var reader = new System.IO.StreamReader(path, encoding ?? Encoding.Default, encoding == null))
                {
                    text = reader.ReadToEnd();
                    if (this.encoding == null)
                        this.encoding = reader.CurrentEncoding;
                }
                this.Parse(text);
            }
            if (this.encoding == null)
                this.encoding = Encoding.Unicode;
        }

        public string IniPath { get; private set; }

        /// <summary>
        /// The size is the buffer length of the Win32 call callers were written against; the whole
        /// value is returned here.
        /// </summary>
        public string ReadString(string section, string key, string defaultValue = "", int size = 0)
        {
            var keys = this.FindSection(section);
            if (keys == null)
                return defaultValue;
            var index = keys.FindIndex(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase));
            return index < 0 ? defaultValue : keys[index].Value;
        }

        /// <summary>
        /// Decimal text; a value past int (e.g. a product code above 0x7FFFFFFF) keeps its bits, so
        /// a cast to uint gives it back. A missing or non-numeric value gives the default.
        /// </summary>
        public int ReadInteger(string section, string key, int defaultValue)
        {
            long value;
            if (long.TryParse(this.ReadString(section, key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                return unchecked((int)value);
            return defaultValue;
        }

        public void WriteString(string section, string key, string value)
        {
            var keys = this.FindSection(section);
            if (keys == null)
            {
                keys = new List<KeyValuePair<string, string>>();
                this.sections.Add(new KeyValuePair<string, List<KeyValuePair<string, string>>>(section, keys));
            }
            var index = keys.FindIndex(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase));
            var pair = new KeyValuePair<string, string>(key, value ?? string.Empty);
            if (index < 0)
                keys.Add(pair);
            else
                keys[index] = pair;
        }

        public void Write(string section, string key, string value)
        {
            this.WriteString(section, key, value);
        }

        public void RemoveSection(string section)
        {
            this.sections.RemoveAll(x => string.Equals(x.Key, section, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Writes to IniPath when no path (or null) is given.
        /// </summary>
        public void SaveToFile(string path = null)
        {
            var text = new StringBuilder();
            foreach (var section in this.sections)
            {
                text.Append('[').Append(section.Key).Append("]\r\n");
                foreach (var pair in section.Value)
                    text.Append(pair.Key).Append(" = ").Append(pair.Value).Append("\r\n");
                text.Append("\r\n");
            }
            System.IO.File.WriteAllText(path ?? this.IniPath, text.ToString(), this.encoding);
        }

        private List<KeyValuePair<string, string>> FindSection(string section)
        {
            return this.sections.FirstOrDefault(x => string.Equals(x.Key, section, StringComparison.OrdinalIgnoreCase)).Value;
        }

        /// <summary>
        /// "[name]" opens a section, "key = value" (spaces trimmed) adds to it; comments (';' or
        /// '#') and other lines are skipped. A section named twice is read as one.
        /// </summary>
        private void Parse(string text)
        {
            List<KeyValuePair<string, string>> keys = null;
            foreach (var rawLine in text.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None))
            {
                var line = rawLine.Trim();
                if (line.Length == 0 || line[0] == ';' || line[0] == '#')
                    continue;
                if (line[0] == '[' && line.EndsWith("]"))
                {
                    var name = line.Substring(1, line.Length - 2).Trim();
                    keys = this.FindSection(name);
                    if (keys == null)
                    {
                        keys = new List<KeyValuePair<string, string>>();
                        this.sections.Add(new KeyValuePair<string, List<KeyValuePair<string, string>>>(name, keys));
                    }
                    continue;
                }
                var equals = line.IndexOf('=');
                if (keys == null || equals <= 0)
                    continue;
                keys.Add(new KeyValuePair<string, string>(line.Substring(0, equals).Trim(), line.Substring(equals + 1).Trim()));
            }
        }
    }
}
