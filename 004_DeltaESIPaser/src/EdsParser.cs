/*
 * Reads EDS files into a per-file table of sections, keys and value fields, and one shared
 * instance holds the cache. Each public read goes through Load, which parses a file on its first
 * request and keeps the result, so later edits to the file are seen only after ClearCache. Parse
 * walks the text by index and hands each value to ReadFields, which stops after the entry's ';'.
 * Lookups by path, section and key ignore case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Delta.General.IO
{
    /// <summary>
    /// Reads EDS files: [Section] headers, entries "Key = value, value;" that may span lines,
    /// quoted strings (adjacent ones are joined) and "$" comments. Each file is read once and kept
    /// until ClearCache.
    /// </summary>
    public class EdsParser
    {
        /// <summary>
        /// The only instance, returned by GetInstance, so all callers share one cache.
        /// </summary>
        private static readonly EdsParser instance = new EdsParser();
        /// <summary>
        /// Maps file path, then section name, then key, to the key's fields; every level ignores
        /// case.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, Dictionary<string, List<string>>>> cache =
            new Dictionary<string, Dictionary<string, Dictionary<string, List<string>>>>(StringComparer.OrdinalIgnoreCase);

        public static EdsParser GetInstance()
        {
            return instance;
        }

        public void ClearCache()
        {
            // Locks the same object as Load, so a clear never runs during a parse and store.
            lock (cache)
            {
                cache.Clear();
            }
        }

        /// <summary>The whole value of a key, its fields joined by commas; def when there is none.</summary>
        public void ReadString(string file, string section, string key, string def, out string value)
        {
            List<string> fields = Find(file, section, key);
            // For Key = 1, "a b", 3; the fields are 1, a b and 3, so value is "1,a b,3".
            value = fields == null ? def : string.Join(",", fields);
        }

        /// <summary>The comma-separated fields of a key's value.</summary>
        public void ReadStringList(string file, string section, string key, ref List<string> values)
        {
            List<string> fields = Find(file, section, key);
            if (fields != null)
            {
                // Appends to the caller's list without clearing it.
                values.AddRange(fields);
            }
        }

        public void ReadAllKeys(string file, string section, ref List<string> keys)
        {
            Dictionary<string, List<string>> entries;
            if (Load(file).TryGetValue(section, out entries))
            {
                keys.AddRange(entries.Keys);
            }
        }

        private List<string> Find(string file, string section, string key)
        {
            Dictionary<string, List<string>> entries;
            List<string> fields;
            if (Load(file).TryGetValue(section, out entries) && entries.TryGetValue(key, out fields))
            {
                return fields;
            }
            return null;
        }

        private Dictionary<string, Dictionary<string, List<string>>> Load(string file)
        {
            lock (cache)
            {
                Dictionary<string, Dictionary<string, List<string>>> sections;
                if (!cache.TryGetValue(file, out sections))
                {
                    // The file is read and parsed while the lock is held, so other readers wait; a
                    // read error propagates and nothing is cached.
                    sections = Parse(File.ReadAllText(file));
                    cache[file] = sections;
                }
                return sections;
            }
        }

        private static Dictionary<string, Dictionary<string, List<string>>> Parse(string text)
        {
            var sections = new Dictionary<string, Dictionary<string, List<string>>>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, List<string>> current = null;
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                // Whitespace and stray ';' between entries are skipped.
                if (char.IsWhiteSpace(c) || c == ';')
                {
                    i++;
                }
                else if (c == '$')
                {
                    SkipComment(text, ref i);
                }
                else if (c == '[')
                {
                    int end = text.IndexOf(']', i);
                    if (end < 0)
                    {
                        // A '[' with no ']' after it ends parsing; the entries read so far are
                        // kept.
                        break;
                    }
                    string name = text.Substring(i + 1, end - i - 1).Trim();
                    // A section named twice is merged into one table.
                    if (!sections.TryGetValue(name, out current))
                    {
                        current = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
                        sections[name] = current;
                    }
                    i = end + 1;
                }
                else
                {
                    int eq = text.IndexOf('=', i);
                    if (eq < 0)
                    {
                        break;
                    }
                    string key = text.Substring(i, eq - i).Trim();
                    i = eq + 1;
                    List<string> fields = ReadFields(text, ref i);
                    // ReadFields moves i past the value's ';', so the loop resumes at the next
                    // entry.
                    if (current != null)
                    {
                        // A key before any section header is dropped; a repeated key keeps its
                        // last value.
                        current[key] = fields;
                    }
                }
            }
            return sections;
        }

        /// <summary>Reads the fields up to the closing ';', unquoting strings and dropping comments.</summary>
        private static List<string> ReadFields(string text, ref int i)
        {
            List<string> fields = new List<string>();
            StringBuilder field = new StringBuilder();
            while (i < text.Length)
            {
                char c = text[i];
                if (c == '"')
                {
                    int end = text.IndexOf('"', i + 1);
                    if (end < 0)
                    {
                        // An unclosed quote takes the rest of the text.
                        end = text.Length;
                    }
                    // Quoted text keeps its inner spaces; whitespace between two quoted parts is
                    // skipped below, so "ab" "cd" gives abcd.
                    field.Append(text, i + 1, end - i - 1);
                    i = end + 1;
                }
                else if (c == '$')
                {
                    SkipComment(text, ref i);
                }
                else if (c == ',' || c == ';')
                {
                    fields.Add(field.ToString().Trim());
                    field.Clear();
                    i++;
                    if (c == ';')
                    {
                        return fields;
                    }
                }
                else
                {
                    // Unquoted whitespace is dropped, so 1 2 inside a field reads as 12.
                    if (!char.IsWhiteSpace(c))
                    {
                        field.Append(c);
                    }
                    i++;
                }
            }
            // Text that ends without ';' still yields its last field, which may be empty.
            fields.Add(field.ToString().Trim());
            return fields;
        }

        private static void SkipComment(string text, ref int i)
        {
            int end = text.IndexOf('\n', i);
            // A comment runs to the end of its line; with no newline it consumes the rest of the
            // text.
            i = end < 0 ? text.Length : end + 1;
        }
    }
}
