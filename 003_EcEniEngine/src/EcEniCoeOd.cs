/*
 * Describes a slave's CoE object dictionary in memory: objects keyed by index hold entries keyed
 * by sub index, and each entry carries a typed value, access flags and optional unit and
 * enumeration data. EcEniCoeOdDataTypeHelper converts between the data type enum and ESI type
 * names: GetName builds names such as "ARRAY [0..3] OF INT" and Parse reads them back through the
 * same name table. EcEniCoeOdValue uses its Type to pick which typed view of the inherited value
 * its Value property returns. EcEniCoeOdFlags renders its per-state access in the short ESI
 * notation.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace EcEniEngine
{
    /// <summary>
    /// The CoE data types (CiA 301 / ETG.1000.6). The order is used in range tests: EByte..EReal64
    /// are numbers, EBit1..EBit8 bit fields, EUnsigned8..ETimeDifference unsigned.
    /// </summary>
    public enum EcEniCoeOdDataType
    {
        EBoolean,
        EBit,
        EByte,
        EWord,
        EDword,
        EBit1,
        EBit2,
        EBit3,
        EBit4,
        EBit5,
        EBit6,
        EBit7,
        EBit8,
        EBitArr8,
        EBitArr16,
        EBitArr32,
        EInteger8,
        EInteger16,
        EInteger24,
        EInteger32,
        EInteger40,
        EInteger48,
        EInteger56,
        EInteger64,
        EUnsigned8,
        EUnsigned16,
        EUnsigned24,
        EUnsigned32,
        EUnsigned40,
        EUnsigned48,
        EUnsigned56,
        EUnsigned64,
        ETimeOfDay,
        ETimeDifference,
        EReal32,
        EReal64,
        EVisibleString,
        EOctetString,
        EUnicodeString,
        EArrayOfInteger8,
        EArrayOfInteger16,
        EArrayOfInteger32,
        EArrayOfUnsigned32
    }

    public static class EcEniCoeOdDataTypeHelper
    {
        /// <summary>
        /// Names repeat in this table: EOctetString shares "BYTE" with EByte, and each array type
        /// shares its element's name. Parse skips the array entries, and the names left are unique,
        /// so its reverse lookup does not depend on enumeration order.
        /// </summary>
        private static readonly Dictionary<EcEniCoeOdDataType, string> Names = new Dictionary<EcEniCoeOdDataType, string>
        {
            { EcEniCoeOdDataType.EBoolean, "BOOL" }, { EcEniCoeOdDataType.EBit, "BIT" },
            { EcEniCoeOdDataType.EByte, "BYTE" }, { EcEniCoeOdDataType.EWord, "WORD" }, { EcEniCoeOdDataType.EDword, "DWORD" },
            { EcEniCoeOdDataType.EBit1, "BIT1" }, { EcEniCoeOdDataType.EBit2, "BIT2" }, { EcEniCoeOdDataType.EBit3, "BIT3" },
            { EcEniCoeOdDataType.EBit4, "BIT4" }, { EcEniCoeOdDataType.EBit5, "BIT5" }, { EcEniCoeOdDataType.EBit6, "BIT6" },
            { EcEniCoeOdDataType.EBit7, "BIT7" }, { EcEniCoeOdDataType.EBit8, "BIT8" },
            { EcEniCoeOdDataType.EBitArr8, "BITARR8" }, { EcEniCoeOdDataType.EBitArr16, "BITARR16" }, { EcEniCoeOdDataType.EBitArr32, "BITARR32" },
            { EcEniCoeOdDataType.EInteger8, "SINT" }, { EcEniCoeOdDataType.EInteger16, "INT" }, { EcEniCoeOdDataType.EInteger24, "INT24" },
            { EcEniCoeOdDataType.EInteger32, "DINT" }, { EcEniCoeOdDataType.EInteger40, "INT40" }, { EcEniCoeOdDataType.EInteger48, "INT48" },
            { EcEniCoeOdDataType.EInteger56, "INT56" }, { EcEniCoeOdDataType.EInteger64, "LINT" },
            { EcEniCoeOdDataType.EUnsigned8, "USINT" }, { EcEniCoeOdDataType.EUnsigned16, "UINT" }, { EcEniCoeOdDataType.EUnsigned24, "UINT24" },
            { EcEniCoeOdDataType.EUnsigned32, "UDINT" }, { EcEniCoeOdDataType.EUnsigned40, "UINT40" }, { EcEniCoeOdDataType.EUnsigned48, "UINT48" },
            { EcEniCoeOdDataType.EUnsigned56, "UINT56" }, { EcEniCoeOdDataType.EUnsigned64, "ULINT" },
            { EcEniCoeOdDataType.ETimeOfDay, "TIME_OF_DAY" }, { EcEniCoeOdDataType.ETimeDifference, "TIME_DIFFERENCE" },
            { EcEniCoeOdDataType.EReal32, "REAL" }, { EcEniCoeOdDataType.EReal64, "LREAL" },
            { EcEniCoeOdDataType.EVisibleString, "STRING" }, { EcEniCoeOdDataType.EOctetString, "BYTE" },
            { EcEniCoeOdDataType.EUnicodeString, "UNICODE_STRING" },
            { EcEniCoeOdDataType.EArrayOfInteger8, "SINT" }, { EcEniCoeOdDataType.EArrayOfInteger16, "INT" },
            { EcEniCoeOdDataType.EArrayOfInteger32, "DINT" }, { EcEniCoeOdDataType.EArrayOfUnsigned32, "UDINT" }
        };

        private static bool IsArray(EcEniCoeOdDataType type)
        {
            // The test relies on the element array types being the last enum members; the octet
            // string sits before them and is tested by hand.
            return type == EcEniCoeOdDataType.EOctetString || type >= EcEniCoeOdDataType.EArrayOfInteger8;
        }

        /// <summary>
        /// The ESI name of a type: "UINT", "STRING(10)" for a string of 10 bytes, "ARRAY [0..3] OF INT"
        /// for an array of 4 elements (an octet string is an array of BYTE); <paramref name="len"/> 0
        /// gives the bare name.
        /// </summary>
        public static string GetName(EcEniCoeOdDataType type, int len)
        {
            string name;
            // Every enum member is in the table, so "Unknown" comes only from an integer cast to
            // the enum that has no member.
            if (!Names.TryGetValue(type, out name)) return "Unknown";
            // Without a length, the element arrays give "ARRAY OF INT" and the like, the octet
            // string gives "OCTET_STRING", and every other type gives its bare name.
            if (len <= 0) return IsArray(type) && type != EcEniCoeOdDataType.EOctetString ? "ARRAY OF " + name : (type == EcEniCoeOdDataType.EOctetString ? "OCTET_STRING" : name);
            // The octet string also reaches this line, so len 4 gives "ARRAY [0..3] OF BYTE", with
            // len - 1 as the upper bound.
            if (IsArray(type)) return string.Format("ARRAY [0..{0}] OF {1}", len - 1, name);
            // Only the two string types carry the length; any other scalar ignores len, so
            // EUnsigned16 with len 2 is still "UINT".
            if (type == EcEniCoeOdDataType.EVisibleString || type == EcEniCoeOdDataType.EUnicodeString) return string.Format("{0}({1})", name, len);
            return name;
        }

        /// <summary>
        /// Accepts only the bracketed form, with free spacing; the bounds are matched but not read,
        /// and group 1 is the element type name.
        /// </summary>
        private static readonly Regex ArrayName = new Regex(@"^ARRAY\s*\[\s*\d+\s*\.\.\s*\d+\s*\]\s*OF\s+(\w+)$");

        /// <summary>The type of an ESI type name; null for a name that is no CoE base type.</summary>
        public static EcEniCoeOdDataType? Parse(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            name = name.Trim();
            var array = ArrayName.Match(name);
            if (array.Success)
            {
                // Byte elements, named BYTE or USINT, give the octet string; an element type not
                // listed here, such as UINT, gives null.
                switch (array.Groups[1].Value)
                {
                    case "BYTE": case "USINT": return EcEniCoeOdDataType.EOctetString;
                    case "SINT": return EcEniCoeOdDataType.EArrayOfInteger8;
                    case "INT": return EcEniCoeOdDataType.EArrayOfInteger16;
                    case "DINT": return EcEniCoeOdDataType.EArrayOfInteger32;
                    case "UDINT": return EcEniCoeOdDataType.EArrayOfUnsigned32;
                    default: return null;
                }
            }
            // These prefix tests let a length suffix through, so "STRING(10)" is a visible string;
            // "UNICODE_STRING" does not start with "STRING" and reaches its own test.
            if (name.StartsWith("STRING")) return EcEniCoeOdDataType.EVisibleString;
            if (name.StartsWith("UNICODE_STRING")) return EcEniCoeOdDataType.EUnicodeString;
            if (name.StartsWith("OCTET_STRING")) return EcEniCoeOdDataType.EOctetString;
            // This is an exact, case-sensitive match against the non-array names, so "UINT" gives
            // EUnsigned16 and "BYTE" gives EByte, never the octet string.
            foreach (var kvp in Names)
            {
                if (!IsArray(kvp.Key) && kvp.Value == name) return kvp.Key;
            }
            return null;
        }
    }

    public enum EcEniCoeOdAccessFlags
    {
        EReadOnly,
        EReadWrite,
        EWriteOnly
    }

    /// <summary>Access per state, PDO mapping and the backup/setting marks of an object entry.</summary>
    public class EcEniCoeOdFlags
    {
        public EcEniCoeOdAccessFlags PreOpAccess { get; set; }
        public EcEniCoeOdAccessFlags SafeOpAccess { get; set; }
        public EcEniCoeOdAccessFlags OpAccess { get; set; }
        public bool RxPdoMapping { get; set; }
        public bool TxPdoMapping { get; set; }
        public bool? Backup { get; set; }
        public bool? Setting { get; set; }

        /// <summary>The ESI's notation: access per state (PreOp, SafeOp, Op) and the PDO mapping, e.g. "rw,ro,ro T".</summary>
        public override string ToString()
        {
            // Positions follow the states PreOp, SafeOp, Op; for example, read-write in PreOp and
            // read-only afterwards gives "rw,ro,ro".
            var text = string.Format("{0},{1},{2}", Short(PreOpAccess), Short(SafeOpAccess), Short(OpAccess));
            // The mapping suffix is " RT" for both directions, " R" or " T" for one, and nothing
            // when the entry cannot be mapped.
            if (RxPdoMapping && TxPdoMapping) text += " RT";
            else if (RxPdoMapping) text += " R";
            else if (TxPdoMapping) text += " T";
            return text;
        }

        private static string Short(EcEniCoeOdAccessFlags access)
        {
            // Any value other than read-write or write-only is shown as "ro".
            return access == EcEniCoeOdAccessFlags.EReadWrite ? "rw" : access == EcEniCoeOdAccessFlags.EWriteOnly ? "wo" : "ro";
        }
    }

    public class EcEniCoeOdEnumConstant
    {
        public string Name { get; set; }
        public int Value { get; set; }
    }

    public class EcEniCoeOdValue : EcEniOdValue
    {
        public EcEniCoeOdDataType Type { get; set; }

        /// <summary>
        /// Selects from Type which inherited typed view to return. Odd widths use the next wider
        /// view: INT24 and UINT24 use the 32-bit views, and 40 to 56 bits use the 64-bit ones. Bit
        /// fields of one to eight bits use the 8-bit unsigned view, and both time types use the
        /// 64-bit unsigned view.
        /// </summary>
        public override object Value
        {
            get
            {
                switch (Type)
                {
                    case EcEniCoeOdDataType.EBoolean:
                    case EcEniCoeOdDataType.EBit:
                        return BooleanValue;
                    case EcEniCoeOdDataType.EByte:
                    case EcEniCoeOdDataType.EUnsigned8:
                    case EcEniCoeOdDataType.EBitArr8:
                    case EcEniCoeOdDataType.EBit1:
                    case EcEniCoeOdDataType.EBit2:
                    case EcEniCoeOdDataType.EBit3:
                    case EcEniCoeOdDataType.EBit4:
                    case EcEniCoeOdDataType.EBit5:
                    case EcEniCoeOdDataType.EBit6:
                    case EcEniCoeOdDataType.EBit7:
                    case EcEniCoeOdDataType.EBit8:
                        return Uint8Value;
                    case EcEniCoeOdDataType.EWord:
                    case EcEniCoeOdDataType.EUnsigned16:
                    case EcEniCoeOdDataType.EBitArr16:
                        return Uint16Value;
                    case EcEniCoeOdDataType.EDword:
                    case EcEniCoeOdDataType.EUnsigned24:
                    case EcEniCoeOdDataType.EUnsigned32:
                    case EcEniCoeOdDataType.EBitArr32:
                        return Uint32Value;
                    case EcEniCoeOdDataType.EUnsigned40:
                    case EcEniCoeOdDataType.EUnsigned48:
                    case EcEniCoeOdDataType.EUnsigned56:
                    case EcEniCoeOdDataType.EUnsigned64:
                    case EcEniCoeOdDataType.ETimeOfDay:
                    case EcEniCoeOdDataType.ETimeDifference:
                        return Uint64Value;
                    case EcEniCoeOdDataType.EInteger8:
                        return Int8Value;
                    case EcEniCoeOdDataType.EInteger16:
                        return Int16Value;
                    case EcEniCoeOdDataType.EInteger24:
                    case EcEniCoeOdDataType.EInteger32:
                        return Int32Value;
                    case EcEniCoeOdDataType.EInteger40:
                    case EcEniCoeOdDataType.EInteger48:
                    case EcEniCoeOdDataType.EInteger56:
                    case EcEniCoeOdDataType.EInteger64:
                        return Int64Value;
                    case EcEniCoeOdDataType.EReal32:
                        return Real32Value;
                    case EcEniCoeOdDataType.EReal64:
                        return Real64Value;
                    case EcEniCoeOdDataType.EVisibleString:
                        return AsciiStringValue;
                    case EcEniCoeOdDataType.EUnicodeString:
                        return UnicodeStringValue;
                    // Only the octet string and the four element array types get here, and they
                    // come back as the raw bytes.
                    default:
                        return RawValue;
                }
            }
        }
    }

    /// <summary>One sub index of a CoE object.</summary>
    public class EcEniCoeOdEntry
    {
        /// <summary>The named values of an enumeration type.</summary>
        public class EnumDescription
        {
            public string Name { get; set; }
            public List<EcEniCoeOdEnumConstant> Constants { get; set; }
        }

        public EcEniCoeOdEntry()
        {
            // A new entry always has a value object and a flags object, so code that fills them in
            // place needs no null check unless the properties are set to null later.
            Value = new EcEniCoeOdValue();
            Flags = new EcEniCoeOdFlags();
        }

        public uint SubIndex { get; set; }
        public string Name { get; set; }
        public uint BitSize { get; set; }
        /// <summary>The unit code (CiA 301 / ETG.1004: prefix, numerator, denominator), if any.</summary>
        public uint? Unit { get; set; }
        public EcEniCoeOdValue Value { get; set; }
        public EcEniCoeOdFlags Flags { get; set; }
        /// <summary>Set when the entry's type is an enumeration.</summary>
        public EnumDescription CoeOdEnumDescription { get; set; }

        /// <summary>The text of a string value as the slave sends it: up to the terminating zero.</summary>
        public string ConvertMasterString(byte[] data, bool unicode)
        {
            return EcEniOdValue.MasterString(data, unicode);
        }
    }

    /// <summary>A CoE object: its index, name and entries by sub index.</summary>
    public class EcEniCoeOdObject
    {
        public EcEniCoeOdObject()
        {
            // Entries are sorted by sub index, so walking them gives sub index 0 first and then
            // ascending order.
            Entries = new SortedDictionary<uint, EcEniCoeOdEntry>();
        }

        public uint Index { get; set; }
        public string Name { get; set; }
        public uint BitSize { get; set; }
        /// <summary>The index moves with the slot of a modular device (per slot / per slot group).</summary>
        public bool DependOnSlot { get; set; }
        public bool DependOnSlotGroup { get; set; }
        public SortedDictionary<uint, EcEniCoeOdEntry> Entries { get; private set; }
    }
}
