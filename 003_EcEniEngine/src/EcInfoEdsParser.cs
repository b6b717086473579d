/*
 * Turns the text of an EDS file into an EcInfoOd object dictionary. The path overload of
 * ReadEdsFile opens the file through the global IO manager. ReadSections splits the text into
 * case-insensitive sections of key/value pairs, and the stream overload walks those sections,
 * building one object per four-digit hex section. Array and record objects gather their XXXXsubY
 * sections into a complex data type laid out bit by bit. Plain objects take a simple type from
 * LookupType, and each type used is registered under its name unless one of that name is already
 * there. A missing file or unreadable text is reported through Notify and gives null instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace EcEniEngine
{
    /// <summary>
    /// Reads the object dictionary of a CiA 306 EDS file (named by an ESI Mailbox/CoE@EdsFile) into
    /// an EcInfoOd: one object per [XXXX] section, the [XXXXsubY] sections of arrays and records as
    /// the sub items of a complex data type named DTXXXX.
    /// </summary>
    internal static class EcInfoEdsParser
    {
        /// <summary>
        /// ObjectType codes for arrays and records. An object whose ObjectType is missing or
        /// unparsable defaults to 7, and any value other than these two takes the plain variable
        /// path.
        /// </summary>
        private const uint ObjectTypeArray = 0x8;
        private const uint ObjectTypeRecord = 0x9;

        /// <summary>
        /// CoE data type codes (CiA 301 / ETG.1000.6) with their ESI names and bit sizes
        /// </summary>
        private static readonly Dictionary<uint, KeyValuePair<string, uint>> DataTypes = new Dictionary<uint, KeyValuePair<string, uint>>
        {
            { 0x01, new KeyValuePair<string, uint>("BOOL", 1) },
            { 0x02, new KeyValuePair<string, uint>("SINT", 8) },
            { 0x03, new KeyValuePair<string, uint>("INT", 16) },
            { 0x04, new KeyValuePair<string, uint>("DINT", 32) },
            { 0x05, new KeyValuePair<string, uint>("USINT", 8) },
            { 0x06, new KeyValuePair<string, uint>("UINT", 16) },
            { 0x07, new KeyValuePair<string, uint>("UDINT", 32) },
            { 0x08, new KeyValuePair<string, uint>("REAL", 32) },
            { 0x09, new KeyValuePair<string, uint>("STRING", 0) },
            { 0x0A, new KeyValuePair<string, uint>("OCTET_STRING", 0) },
            { 0x0B, new KeyValuePair<string, uint>("UNICODE_STRING", 0) },
            { 0x11, new KeyValuePair<string, uint>("LREAL", 64) },
            { 0x15, new KeyValuePair<string, uint>("LINT", 64) },
            { 0x1B, new KeyValuePair<string, uint>("ULINT", 64) },
        };

        /// <summary>
        /// Opens the file relative to the referring ESI; a missing or unreadable file is reported and
        /// gives null.
        /// </summary>
        public static EcInfoOd ReadEdsFile(EcEniEngineApp eniEngine, string reference, string referer)
        {
            // Declared outside the try so the finally block can release it whether parsing
            // returned or threw.
            Stream stream = null;
            try
            {
                stream = EcEniFile.GlobalIoManager.GetReadRelativeFileStream(reference, referer);
                if (stream == null)
                    throw new FileNotFoundException("EDS file '" + reference + "' not found");
                // The stream overload reports its own read failures and returns null. Exceptions
                // thrown while building the dictionary still reach the catch below.
                return ReadEdsFile(eniEngine, stream, reference);
            }
            catch (Exception e)
            {
                // With no engine the failure is silent, and the caller only sees null.
                if (eniEngine != null)
                    eniEngine.Notify(EcEniEngineCode.EWrnProcessingExtModuleFailed, reference, e.Message);
            }
            finally
            {
                // Runs after the inner call's result is computed, so the stream is released on
                // success as well as on failure.
                if (stream != null)
                    EcEniFile.GlobalIoManager.ReleaseStream(stream);
            }
            return null;
        }

        /// <summary>
        /// Parses an already open stream without releasing it, so the caller keeps ownership.
        /// Returns null after notifying when the text cannot be read. Otherwise it returns a
        /// dictionary, which is empty when no section name is four hex digits.
        /// </summary>
        public static EcInfoOd ReadEdsFile(EcEniEngineApp eniEngine, Stream stream, string reference)
        {
            Dictionary<string, Dictionary<string, string>> sections;
            try
            {
                sections = ReadSections(stream);
            }
            catch (Exception e)
            {
                if (eniEngine != null)
                    eniEngine.Notify(EcEniEngineCode.EWrnProcessingExtModuleFailed, reference, e.Message);
                return null;
            }

            var od = new EcInfoOd();
            foreach (var section in sections)
            {
                uint index;
                // Object sections are named by the 4-digit hex index alone
                if (section.Key.Length != 4 || !uint.TryParse(section.Key, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out index))
                    continue;

                var obj = new EcInfoOdObject(od) { Index = index, Name = Get(section.Value, "ParameterName") };
                // ObjectType may be decimal or 0x-prefixed, so both "8" and "0x8" select the array
                // path.
                uint objectType = ParseNumber(Get(section.Value, "ObjectType"), 7);

                if (objectType == ObjectTypeArray || objectType == ObjectTypeRecord)
                {
                    // Each array or record gets its own complex type; index 0x1018, for example,
                    // gives DT1018.
                    var complex = new EcInfoOdDataTypeComplex(od) { Name = string.Format("DT{0:X4}", index) };
                    obj.Info = new EcInfoOdObjectInfo();
                    // bitOffs accumulates the layout in sub index order. pos numbers the SubItems
                    // keys 0, 1, 2 and so on regardless of the sub index values, so gaps in the
                    // EDS sub indices leave no gaps in the keys.
                    uint bitOffs = 0;
                    uint pos = 0;
                    // Substring(7) skips the four index digits and "sub". Sub indices are taken as
                    // hex, so "1018sub1A" sorts as 0x1A = 26 rather than by string order.
                    foreach (var sub in sections.Where(s => s.Key.StartsWith(section.Key + "sub", StringComparison.OrdinalIgnoreCase))
                                                .OrderBy(s => ParseNumber("0x" + s.Key.Substring(7), 0)))
                    {
                        uint subIndex = ParseNumber("0x" + sub.Key.Substring(7), 0);
                        var type = LookupType(Get(sub.Value, "DataType"), Get(sub.Value, "DefaultValue"));
                        var subItem = new EcInfoOdDataTypeSubItem(complex)
                        {
                            SubIndex = subIndex,
                            Name = Get(sub.Value, "ParameterName"),
                            TypeName = type.Key,
                            BitSize = type.Value,
                            BitOffs = bitOffs,
                            Flags = CreateFlags(sub.Value)
                        };
                        complex.SubItems.Add(pos++, subItem);
                        AddSimpleType(od, type);
                        // Sub index 0 is followed by 8 bits of padding, as in ESI dictionaries
                        bitOffs += subIndex == 0 ? 16 : type.Value;
                        // The object info keeps a parallel list of sub items in the same order,
                        // carrying names and default values but no types.
                        obj.Info.SubItems.Add(new EcInfoOdSubItem(obj.Info) { Name = subItem.Name, Info = CreateInfo(sub.Value) });
                    }
                    // For a record with sub 0 USINT, sub 1 UDINT and sub 2 UINT, the offsets are
                    // 0, 16 and 48 and the total is 64 bits. A record with no sub sections ends
                    // with BitSize 0.
                    complex.BitSize = bitOffs;
                    // When a type of this name is already registered, the first one is kept and
                    // the object still refers to it by name.
                    if (!od.DataTypes.ContainsKey(complex.Name))
                        od.DataTypes.Add(complex.Name, complex);
                    obj.TypeName = complex.Name;
                    obj.BitSize = complex.BitSize;
                }
                else
                {
                    // A plain variable takes its type and size straight from DataType;
                    // DefaultValue matters only for sizing strings.
                    var type = LookupType(Get(section.Value, "DataType"), Get(section.Value, "DefaultValue"));
                    obj.TypeName = type.Key;
                    obj.BitSize = type.Value;
                    obj.Info = CreateInfo(section.Value);
                    AddSimpleType(od, type);
                }
                // An array or record takes its flags from its main section, while each sub item
                // took its own from its sub section above.
                obj.Flags = CreateFlags(section.Value);

                // Sections are keyed case-insensitively, so an index cannot appear twice here, and
                // an object once added is never replaced.
                if (!od.Objects.ContainsKey(index))
                    od.Objects.Add(index, obj);
            }
            return od;
        }

        /// <summary>
        /// Registers a simple type once per name. Sized strings such as STRING(3) and STRING(5)
        /// become separate types.
        /// </summary>
        private static void AddSimpleType(EcInfoOd od, KeyValuePair<string, uint> type)
        {
            if (!od.DataTypes.ContainsKey(type.Key))
                od.DataTypes.Add(type.Key, new EcInfoOdDataTypeSimple(od) { Name = type.Key, BitSize = type.Value });
        }

        /// <summary>
        /// Splits INI-style EDS text into sections. A repeated section header continues the earlier
        /// section, and a repeated key keeps its last value. Blank lines, ';' comments, lines
        /// before the first header and lines with nothing before '=' are skipped.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> ReadSections(Stream stream)
        {
            var sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, string> current = null;
            // The reader is not disposed here, which leaves closing the stream to whoever opened
            // it.
            var reader = new StreamReader(stream);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith(";"))
                    continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    var name = line.Substring(1, line.Length - 2).Trim();
                    if (!sections.TryGetValue(name, out current))
                    {
                        current = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        sections.Add(name, current);
                    }
                    continue;
                }
                int eq = line.IndexOf('=');
                if (current == null || eq <= 0)
                    continue;
                // Only the first '=' splits the line, so "ParameterName=a=b" stores "a=b".
                current[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            return sections;
        }

        private static string Get(Dictionary<string, string> section, string key)
        {
            string value;
            return section.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>
        /// EDS numbers are decimal, or hex with a 0x prefix
        /// </summary>
        private static uint ParseNumber(string value, uint defaultValue)
        {
            // "0x1A" and "26" both give 26. Null, empty or unparsable text gives defaultValue.
            if (string.IsNullOrEmpty(value))
                return defaultValue;
            uint result;
            if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return uint.TryParse(value.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
            return uint.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        /// <summary>
        /// Strings take their size from the default value; unknown codes become USINT-sized "DTxxxx".
        /// </summary>
        private static KeyValuePair<string, uint> LookupType(string dataType, string defaultValue)
        {
            // A missing DataType parses as 0, which is not in the table, so it becomes DT0000 with
            // 8 bits.
            uint code = ParseNumber(dataType, 0);
            KeyValuePair<string, uint> type;
            if (!DataTypes.TryGetValue(code, out type))
                return new KeyValuePair<string, uint>(string.Format("DT{0:X4}", code), 8);
            // Size 0 marks the string types. A default of "abcd" gives STRING(4) with 32 bits, or
            // 64 bits as UNICODE_STRING (0x0B). An empty or missing default still counts as one
            // character.
            if (type.Value == 0)
            {
                uint len = (uint)(defaultValue ?? "").Length;
                uint bits = (code == 0x0B ? 16u : 8u) * Math.Max(len, 1);
                return new KeyValuePair<string, uint>(string.Format("{0}({1})", type.Key, Math.Max(len, 1)), bits);
            }
            return type;
        }

        /// <summary>
        /// Builds the info of a single entry from its DefaultValue. With no default, the info is
        /// returned empty.
        /// </summary>
        private static EcInfoOdObjectInfo CreateInfo(Dictionary<string, string> section)
        {
            var info = new EcInfoOdObjectInfo();
            var def = Get(section, "DefaultValue");
            if (string.IsNullOrEmpty(def))
                return info;
            // Numeric defaults are kept as values, anything else as a string (e.g. a device name)
            if (def.StartsWith("0x", StringComparison.OrdinalIgnoreCase) || char.IsDigit(def[0]))
                info.DefaultValue = ParseNumber(def, 0);
            else
                info.DefaultString = def;
            // For example, "0x10" is stored as the value 16, while "Drive" is stored as a string.
            return info;
        }

        /// <summary>
        /// Maps AccessType (ro when absent) and PDOMapping onto flags that start from InitDefaults.
        /// A PDOMapping of 0, or none at all, leaves the default PDO mapping.
        /// </summary>
        private static EcInfoOdFlags CreateFlags(Dictionary<string, string> section)
        {
            var flags = new EcInfoOdFlags();
            flags.InitDefaults();
            var access = (Get(section, "AccessType") ?? "ro").ToLowerInvariant();
            // EDS "const" is read-only, "rww"/"rwr" are read-write
            flags.Access.AccessFlags = access == "wo" ? EcInfoOdAccessFlags.EWo
                                     : access.StartsWith("rw") ? EcInfoOdAccessFlags.ERw
                                     : EcInfoOdAccessFlags.ERo;
            // The direction follows from the access type: "ro" and "rwr" give TxPdo, "wo" and
            // "rww" give RxPdo, and anything else, such as "rw" or "const", gives TxOrRxPdo.
            if (ParseNumber(Get(section, "PDOMapping"), 0) != 0)
                flags.PdoMapping = access == "ro" || access == "rwr" ? EcInfoOdPdoMapping.ETxPdo
                                 : access == "wo" || access == "rww" ? EcInfoOdPdoMapping.ERxPdo
                                 : EcInfoOdPdoMapping.ETxOrRxPdo;
            return flags;
        }
    }
}
