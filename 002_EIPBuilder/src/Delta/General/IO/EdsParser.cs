using System;
using System.Collections.Generic;
using System.Text;

namespace Delta.General.IO
{
    /// <summary>
    /// Reads EtherNet/IP EDS files: [Section] headers and "Key = value;" entries, where a value
    /// may span lines and hold comma-separated fields, "$" starts a comment outside quotes, and
    /// adjacent quoted strings are joined. Sections and keys are matched ignoring case. Each file
    /// is parsed once and kept until ClearCache, which the program calls when the installed
    /// description files change.
    /// </summary>
    public class EdsParser
    {
        private static readonly EdsParser instance = new EdsParser();

        private readonly Dictionary<string, Dictionary<string, List<KeyValuePair<string, string>>>> cache =
            new Dictionary<string, Dictionary<string, List<KeyValuePair<string, string>>>>(StringComparer.OrdinalIgnoreCase);

        public static EdsParser GetInstance()
        {
            return instance;
        }

        public void ClearCache()
        {
            lock (cache)
            {
                cache.Clear();
            }
        }

        /// <summary>
        /// The entry's value with quotes removed; defaultValue when the file, section or key is
        /// missing, and then false is returned.
        /// </summary>
        public bool ReadString(string file, string section, string key, string defaultValue, out string value)
        {
            string raw = Find(file, section, key);
            value = raw == null ? defaultValue : Unquote(raw);
            return raw != null;
        }

        /// <summary>
        /// Adds the entry's comma-separated fields, unquoted, to values; empty fields stay as "".
        /// </summary>
        public bool ReadStringList(string file, string section, string key, ref List<string> values)
        {
            string raw = Find(file, section, key);
            if (raw == null)
            {
                return false;
            }
            foreach (string field in Split(raw, ','))
            {
                values.Add(Unquote(field));
            }
            return true;
        }

        /// <summary>
        /// Adds the section's keys in file order to keys.
        /// </summary>
        public bool ReadAllKeys(string file, string section, ref List<string> keys)
        {
            List<KeyValuePair<string, string>> entries;
            if (!GetFile(file).TryGetValue(section, out entries))
            {
                return false;
            }
            foreach (KeyValuePair<string, string> entry in entries)
            {
                keys.Add(entry.Key);
            }
            return true;
        }

        private string Find(string file, string section, string key)
        {
            List<KeyValuePair<string, string>> entries;
            if (!GetFile(file).TryGetValue(section, out entries))
            {
                return null;
            }
            foreach (KeyValuePair<string, string> entry in entries)
            {
                if (string.Equals(entry.Key, key, StringComparison.OrdinalIgnoreCase))
                {
                    return entry.Value;
                }
            }
            return null;
        }

        private Dictionary<string, List<KeyValuePair<string, string>>> GetFile(string file)
        {
            lock (cache)
            {
                Dictionary<string, List<KeyValuePair<string, string>>> sections;
                if (!cache.TryGetValue(file, out sections))
                {
                    sections = System.IO.File.Exists(file)
                        ? Parse(System.IO.File.ReadAllText(file, Encoding.Default))
                        : new Dictionary<string, List<KeyValuePair<string, string>>>(StringComparer.OrdinalIgnoreCase);
                    cache[file] = sections;
                }
                return sections;
            }
        }

        private static Dictionary<string, List<KeyValuePair<string, string>>> Parse(string text)
        {
            var sections = new Dictionary<string, List<KeyValuePair<string, string>>>(StringComparer.OrdinalIgnoreCase);
            List<KeyValuePair<string, string>> current = null;
            StringBuilder entry = new StringBuilder();
            bool inQuote = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (!inQuote && c == '$')
                {
                    while (i < text.Length && text[i] != '\n')
                    {
                        i++;
                    }
                    entry.Append('\n');
                    continue;
                }
                if (!inQuote && c == '[' && entry.ToString().Trim().Length == 0)
                {
                    int end = text.IndexOf(']', i);
                    if (end < 0)
                    {
                        break;
                    }
                    string name = text.Substring(i + 1, end - i - 1).Trim();
                    if (!sections.TryGetValue(name, out current))
                    {
                        current = new List<KeyValuePair<string, string>>();
                        sections.Add(name, current);
                    }
                    entry.Clear();
                    i = end;
                    continue;
                }
                if (c == '"')
                {
                    inQuote = !inQuote;
                }
                if (!inQuote && c == ';')
                {
                    string statement = entry.ToString();
                    int equal = statement.IndexOf('=');
                    if (current != null && equal > 0)
                    {
                        current.Add(new KeyValuePair<string, string>(statement.Substring(0, equal).Trim(), statement.Substring(equal + 1).Trim()));
                    }
                    entry.Clear();
                    continue;
                }
                entry.Append(c);
            }
            return sections;
        }

        private static List<string> Split(string value, char separator)
        {
            List<string> fields = new List<string>();
            StringBuilder field = new StringBuilder();
            bool inQuote = false;
            foreach (char c in value)
            {
                if (c == '"')
                {
                    inQuote = !inQuote;
                }
                if (!inQuote && c == separator)
                {
                    fields.Add(field.ToString().Trim());
                    field.Clear();
                    continue;
                }
                field.Append(c);
            }
            fields.Add(field.ToString().Trim());
            return fields;
        }

        /// <summary>
        /// "a" "b" gives ab; text without quotes is returned trimmed.
        /// </summary>
        private static string Unquote(string value)
        {
            value = value.Trim();
            if (!value.StartsWith("\""))
            {
                return value;
            }
            StringBuilder text = new StringBuilder();
            bool inQuote = false;
            foreach (char c in value)
            {
                if (c == '"')
                {
                    inQuote = !inQuote;
                }
                else if (inQuote)
                {
                    text.Append(c);
                }
            }
            return text.ToString();
        }
    }
}
