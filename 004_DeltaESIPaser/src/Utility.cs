/*
 * Static helpers that turn data type names and raw values into typed numbers and text.
 * GetValueFromDataType converts a byte string to a boxed integer of the named type, using the
 * private BeforeConnvertData to size and sign-extend the bytes. GetReverseFromDataType and
 * ParseHexDecValue work from text instead, and ParseHexDecValue relies on the private
 * HexStringtoDecString. Two lookup methods map the same numeric type codes to a type name and to a
 * byte length. Other helpers read XML child text, give short codes for access and mapping flags,
 * and parse booleans. Unknown type names give a neutral result, such as the input, an empty
 * string, 0 or false, rather than an exception.
 */
namespace Delta.ESIPaser
{
    using System;
    using System.Text.RegularExpressions;
    using System.Xml;
    using Delta.General;

    /// <summary>
    /// 工具公用方法
    /// </summary>
    public class Utility
    {
        /// <summary>
        /// 根据标签取值（选择子节点）
        /// </summary>
        /// <param name="xn">指定节点</param>
        /// <param name="tag">标签类型</param>
        /// <param name="defaultString">为空时的默认值</param>
        public static string GetInnerTextByTagName(XmlElement xn, string tag, string defaultString)
        {
            // SelectSingleNode takes an XPath relative to xn, so tag can be a child name or a
            // path, and only the first match is used.
            var innerText = xn.SelectSingleNode(tag);

            // Only a missing node gives defaultString; a node that exists but is empty returns "".
            if (innerText == null)
            {
                return defaultString;
            }
            else
            {
                return innerText.InnerText;
            }
        }

        /// <summary>
        /// 回傳物件型態
        /// </summary>
        /// <param name="Flag"></param>
        /// <returns></returns>
        public static string CreateFlagsAccess(Access Flag)
        {
            // Access values other than Ro, Rw and Wo map to an empty string.
            string sFlag = "";
            switch (Flag)
            {
                case Access.Ro:
                    sFlag = "Ro";
                    break;
                case Access.Rw:
                    sFlag = "Rw";
                    break;
                case Access.Wo:
                    sFlag = "Wo";
                    break;
            }

            return sFlag;
        }

        /// <summary>
        /// 回傳對映型態
        /// </summary>
        /// <param name="Flag"></param>
        /// <returns></returns>
        public static string CreateFlagsMapping(PdoMapping Flag)
        {
            // Only the four listed mapping values get a code; any other value maps to an empty
            // string.
            string sFlag = "";
            switch (Flag)
            {
                case PdoMapping.None:
                    sFlag = "N";
                    break;
                case PdoMapping.TxPdo:
                    sFlag = "T";
                    break;
                case PdoMapping.RxPdo:
                    sFlag = "R";
                    break;
                case PdoMapping.TxOrRxPdo:
                    sFlag = "TR";
                    break;
            }

            return sFlag;
        }

        /// <summary>
        /// 回傳轉換型態後的值
        /// </summary>
        /// <param name="dataType"></param>
        /// <param name="data"></param>
        /// <returns>回傳ulong為mask或address，數字內容依設定。ushort為datatype，string為dataname</returns>
        public static object GetValueFromDataType(string dataType, string data)
        {
            // The bytes are converted before the type check, so every branch works from the same
            // array, and an unknown type name returns data unchanged at the end.
            var bytedata = DataHandling.StringToByteArray(data);
            // Type names are compared exactly and case-sensitively, so "uint" or "UINT " matches
            // nothing and falls through to returning the input.
            if (dataType.Equals("USINT") || dataType.Equals("BYTE"))
            {
                // Only the first byte is used; any extra bytes are ignored.
                if ((bytedata != null) && (bytedata.Length >= 1))
                {
                    return bytedata[0];
                }
                else
                {
                    // With no bytes, the unsigned types return their MaxValue and SINT returns
                    // sbyte.MaxValue (127), while the other signed branches return -1 of their
                    // width.
                    return byte.MaxValue;
                }
            }
            else if (dataType.Equals("UINT") || dataType.Equals("WORD"))
            {
                // BeforeConnvertData widens or cuts the bytes to the target width, so UINT from
                // the single byte 0x05 becomes 05 00, which converts to 5 on a little-endian host.
                byte[] inputData = BeforeConnvertData(2, false, bytedata);
                return inputData != null ? BitConverter.ToUInt16(inputData, 0) : ushort.MaxValue;
            }
            else if (dataType.Equals("UINT24") || dataType.Equals("UDINT") || dataType.Equals("DWORD"))
            {
                // UINT24 shares the 4-byte path: its three bytes are copied and the fourth stays
                // 0, giving a uint.
                var inputData = BeforeConnvertData(4, false, bytedata);
                return inputData != null ? BitConverter.ToUInt32(inputData, 0) : uint.MaxValue;
            }
            else if (dataType.Equals("UINT40") || dataType.Equals("UINT48") || dataType.Equals("UINT56") || dataType.Equals("ULINT"))
            {
                // The 40-, 48- and 56-bit types are read as 8-byte ulong values, with the missing
                // bytes left at 0.
                var inputData = BeforeConnvertData(8, false, bytedata);
                return inputData != null ? BitConverter.ToUInt64(inputData, 0) : ulong.MaxValue;
            }
            else if (dataType.Equals("SINT"))
            {
                if ((bytedata != null) && (bytedata.Length >= 1))
                {
                    // The byte is reinterpreted as signed, so 0xFF gives -1.
                    return (sbyte)bytedata[0];
                }

                return sbyte.MaxValue;
            }
            else if (dataType.Equals("INT"))
            {
                // Signed reads sign-extend: if the last input byte has its top bit set, the
                // missing bytes are filled with 0xFF. INT from the single byte 0x80 becomes 80 FF,
                // which is -128 on a little-endian host.
                var inputData = BeforeConnvertData(2, true, bytedata);
                if (inputData != null)
                {
                    return BitConverter.ToInt16(inputData, 0);
                }

                return (short)-1;
            }
            else if (dataType.Equals("INT24") || dataType.Equals("DINT"))
            {
                // INT24 uses the 4-byte path, so the three bytes 00 00 80 become 00 00 80 FF and
                // read as -8388608 on a little-endian host.
                var inputData = BeforeConnvertData(4, true, bytedata);
                return inputData != null ? BitConverter.ToInt32(inputData, 0) : -1;
            }
            else if (dataType.Equals("INT40") || dataType.Equals("INT48") || dataType.Equals("INT56") || dataType.Equals("LINT"))
            {
                var inputData = BeforeConnvertData(8, true, bytedata);
                if (inputData != null)
                {
                    return BitConverter.ToInt64(inputData, 0);
                }

                return (long)-1;
            }

            // Unrecognized type names, including STRING and REAL, return the original data string
            // rather than a number.
            return data;
        }

        /// <summary>
        /// Turns a value into hex text in the byte order produced by DataHandling.ReverseBytes,
        /// padded to two digits per byte of the type. Unsigned names read data as hex, while signed
        /// names read it as decimal. Unknown names give "". Format errors are not caught and reach
        /// the caller.
        /// </summary>
        public static string GetReverseFromDataType(string data, string dataType)
        {
            if (dataType.Equals("USINT") || dataType.Equals("BYTE"))
            {
                byte tmp = 0;
                try
                {
                    // A hex value too large for the type, such as "1FF" for USINT, throws
                    // OverflowException and is replaced by 0, which formats as "00".
                    tmp = Convert.ToByte(data, 16);
                }
                catch (OverflowException)
                {
                    tmp = 0;
                }

                // USINT is a single byte, so no reversal is applied; "A" gives "0A".
                return tmp.ToString("X").PadLeft(2, '0');
            }

            if (dataType.Equals("UINT") || dataType.Equals("WORD"))
            {
                ushort tmp = 0;
                try
                {
                    tmp = Convert.ToUInt16(data, 16);
                }
                catch (OverflowException)
                {
                    tmp = 0;
                }

                // The ushort from ReverseBytes is formatted as upper-case hex and left-padded to 4
                // digits, so leading zero bytes are kept.
                return DataHandling.ReverseBytes(tmp).ToString("X").PadLeft(4, '0');
            }

            if (dataType.Equals("UINT24") || dataType.Equals("UDINT") || dataType.Equals("DWORD"))
            {
                uint tmp = 0;
                try
                {
                    tmp = Convert.ToUInt32(data, 16);
                }
                catch (OverflowException)
                {
                    tmp = 0;
                }

                // UINT24 is handled as a full 32-bit value and padded to 8 digits, not 6.
                return DataHandling.ReverseBytes(tmp).ToString("X").PadLeft(8, '0');
            }

            if (dataType.Equals("UINT40") || dataType.Equals("UINT48") || dataType.Equals("UINT56") || dataType.Equals("ULINT"))
            {
                ulong tmp = 0;
                try
                {
                    tmp = Convert.ToUInt64(data, 16);
                }
                catch (OverflowException)
                {
                    tmp = 0;
                }

                return DataHandling.ReverseBytes(tmp).ToString("X").PadLeft(16, '0');
            }

            if (dataType.Equals("SINT"))
            {
                sbyte tmp = 0;
                try
                {
                    // Signed types parse decimal text, so "-1" becomes sbyte -1, whose "X" format
                    // is its two's-complement "FF".
                    tmp = Convert.ToSByte(data);
                }
                catch (OverflowException)
                {
                    // Out-of-range signed input returns the unpadded "0" rather than a zero of
                    // full width.
                    return "0";
                }

                return tmp.ToString("X").PadLeft(2, '0');
            }

            if (dataType.Equals("INT"))
            {
                short tmp = 0;
                try
                {
                    tmp = Convert.ToInt16(data);
                }
                catch (OverflowException)
                {
                    return "0";
                }

                // The short is cast to ushort to keep its bit pattern before the bytes are
                // reversed, so -1 passes in as 0xFFFF.
                return DataHandling.ReverseBytes((ushort)tmp).ToString("X").PadLeft(4, '0');
            }

            if (dataType.Equals("INT24") || dataType.Equals("DINT"))
            {
                int tmp = 0;
                try
                {
                    tmp = Convert.ToInt32(data);
                }
                catch (OverflowException)
                {
                    return "0";
                }

                return DataHandling.ReverseBytes((uint)tmp).ToString("X").PadLeft(8, '0');
            }

            if (dataType.Equals("INT40") || dataType.Equals("INT48") || dataType.Equals("INT56") || dataType.Equals("LINT"))
            {
                long tmp = 0;
                try
                {
                    tmp = Convert.ToInt64(data);
                }
                catch (OverflowException)
                {
                    return "0";
                }

                return DataHandling.ReverseBytes((ulong)tmp).ToString("X").PadLeft(16, '0');
            }

            // Unknown type names return an empty string.
            return "";
        }

        /// <summary>
        /// Maps a numeric type code to its type name, using the same codes as
        /// GetByteDataLengthByDataType; for example, code 3 gives "INT" and code 16 gives "INT24".
        /// Unlisted codes give an empty string.
        /// </summary>
        public static string ConvertDatatypeFromUshortToString(ushort dataType)
        {
            try
            {
                switch (dataType)
                {
                    case 1:
                        return "BOOL";
                    case 30:
                        return "BYTE";
                    case 31:
                        return "WORD";
                    case 32:
                        return "DWORD";
                    case 48:
                        return "BIT1";
                    case 49:
                        return "BIT2";
                    case 50:
                        return "BIT3";
                    case 54:
                        return "BIT7";
                    case 55:
                        return "BIT8";
                    case 53:
                        return "BIT6";
                    case 51:
                        return "BIT4";
                    case 52:
                        return "BIT5";
                    case 45:
                        return "BITARR8";
                    case 46:
                        return "BITARR16";
                    case 47:
                        return "BITARR32";
                    case 2:
                        return "SINT";
                    case 3:
                        return "INT";
                    case 16:
                        return "INT24";
                    case 4:
                        return "DINT";
                    case 18:
                        return "INT40";
                    case 19:
                        return "INT48";
                    case 20:
                        return "INT56";
                    case 21:
                        return "LINT";
                    case 5:
                        return "USINT";
                    case 6:
                        return "UINT";
                    case 22:
                        return "UINT24";
                    case 7:
                        return "UDINT";
                    case 24:
                        return "UINT40";
                    case 25:
                        return "UINT48";
                    case 26:
                        return "UINT56";
                    case 27:
                        return "ULINT";
                    case 8:
                        return "REAL";
                    case 17:
                        return "LREAL";
                    case 29:
                        return "GUID";
                    case 9:
                        return "STRING";
                    default:
                        return "";
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 反序数组
        /// </summary>
        public static byte[] ReverseByteArray(int length, byte[] data)
        {
            // Only the first length bytes of data are taken, and a length larger than data throws
            // ArgumentException from Array.Copy. DataHandling.ReverseBytes receives only the copy,
            // never the caller's array.
            byte[] newData = new byte[length];
            Array.Copy(data, 0, newData, 0, length);
            newData = DataHandling.ReverseBytes(newData);
            return newData;
        }

        /// <summary>
        /// 轉換byte[] 前的資料處理
        /// </summary>
        private static byte[] BeforeConnvertData(uint byteLen, bool signed, byte[] rawValue)
        {
            // Empty input or a width above 8 bytes gives null, which GetValueFromDataType turns
            // into its fallback value.
            if ((rawValue == null) || (rawValue.Length < 1) || (byteLen > 8))
            {
                return null;
            }

            byte[] data = new byte[byteLen];
            // The sign is read from the last input byte, which is the most significant one when
            // BitConverter reads in little-endian order.
            if (signed && ((rawValue[rawValue.Length - 1] & 0x80) != 0))
            {
                // if negative number, then positive fill to fill 0xFF
                for (int i = 0; (i < byteLen); ++i)
                {
                    data[i] = 0xFF;
                }
            }

            // At most byteLen bytes are copied, so longer input is cut to its first byteLen bytes,
            // and shorter input keeps the 0x00 or 0xFF fill in the remaining bytes.
            Buffer.BlockCopy(rawValue, 0, data, 0, Math.Min(rawValue.Length, (int)byteLen));
            return data;
        }

        /// <summary>
        /// 回傳ushort相對應之實際字節長度
        /// </summary>
        public static int GetByteDataLengthByDataType(ushort dataType)
        {
            // Byte length per numeric type code: the BIT and BOOL codes take 1 byte, code 16
            // (INT24) takes 3, codes 9 and 29 take 16, and unlisted codes give 0.
            switch (dataType)
            {
                case 1:
                    return 1;
                case 30:
                    return 1;
                case 31:
                    return 2;
                case 32:
                    return 4;
                case 48:
                    return 1;
                case 49:
                    return 1;
                case 50:
                    return 1;
                case 51:
                    return 1;
                case 52:
                    return 1;
                case 53:
                    return 1;
                case 54:
                    return 1;
                case 55:
                    return 1;
                case 45:
                    return 1;
                case 46:
                    return 2;
                case 47:
                    return 4;
                case 2:
                    return 1;
                case 3:
                    return 2;
                case 16:
                    return 3;
                case 4:
                    return 4;
                case 18:
                    return 5;
                case 19:
                    return 6;
                case 20:
                    return 7;
                case 21:
                    return 8;
                case 5:
                    return 1;
                case 6:
                    return 2;
                case 22:
                    return 3;
                case 7:
                    return 4;
                case 24:
                    return 5;
                case 25:
                    return 6;
                case 26:
                    return 7;
                case 27:
                    return 8;
                case 8:
                    return 4;
                case 17:
                    return 8;
                case 29:
                    return 16;
                case 9:
                    return 16;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// 判斷是否為有號整數型態
        /// </summary>
        /// <param name="dataType"></param>
        public static bool IsDataType(string dataType)
        {
            // The method answers whether dataType is one of the eight signed integer names; the
            // switch below compares exactly and case-sensitively. This pattern matches STRING
            // followed by any text, such as "STRING(10)", in any letter case.
            if (Regex.Match(dataType, @"^STRING((.+))$", RegexOptions.IgnoreCase).Success)
            {
                return false;
            }

            switch (dataType)
            {
                case "SINT":
                case "INT":
                case "INT24":
                case "DINT":
                case "INT40":
                case "INT48":
                case "INT56":
                case "LINT":
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Maps a type name to a code by substring tests, so the order matters because names
        /// contain one another. "UDINT" is tested before "DINT" and "INT", and "DINT" and "SINT"
        /// are tested before "INT". For example, "USINT" contains no "UINT" and gives 609, "LINT"
        /// falls through to 608, and text with none of these gives 0.
        /// </summary>
        public static ushort IsARRAYBaceType(string dataType)
        {
            // Any name containing BYTE is matched first, so an array description mentioning BYTE
            // returns 10 even if it also names an INT type.
            if (dataType.Contains("BYTE"))
            {
                return 10;
            }

            if (dataType.Contains("UDINT"))
            {
                return 611;
            }

            if (dataType.Contains("UINT"))
            {
                return 11;
            }

            if (dataType.Contains("DINT"))
            {
                return 610;
            }

            if (dataType.Contains("SINT"))
            {
                return 609;
            }

            if (dataType.Contains("INT"))
            {
                return 608;
            }

            return 0;
        }

        /// <summary>
        /// 處理HEX
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static ulong ParseHexDecValue(string str)
        {
            // After trimming, an empty string throws IndexOutOfRangeException at str[0].
            str = str.Trim();
            if (str[0] == '#')
            {
                str = str.Replace("#", "");
                str = "0" + str;
                // Every '#' is removed and a "0" is prepended, so "#x1A" becomes "0x1A", which
                // Convert.ToUInt64 accepts as hex and returns 26.
                return System.Convert.ToUInt64(str, 16);
            }
            else
            {
                // Text without a leading '#' is parsed as a decimal ulong, which throws on
                // anything else.
                return ulong.Parse(str);
            }
        }

        /// <summary>
        /// 處理HEX
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string ParseHexDecValue(string str, string dataType)
        {
            // Same '#' convention as the overload above, but the value is turned into decimal text
            // for the given type, or into ASCII text for STRING types.
            str = str.Trim();
            if (str[0] == '#')
            {
                str = str.Replace("#", "");
                // ESI hex is "#x...": a number type parses "0x...", a STRING takes the bare digits.
                if (dataType.Contains("STRING"))
                    str = str.TrimStart('x');
                // Number types always get the "0" that completes the "0x" prefix. STRING digits
                // get a "0" only when their count is odd, so "#x414" becomes "0414" and splits
                // into whole bytes.
                if (!dataType.Contains("STRING") || (str.Length % 2) != 0)
                {
                    str = "0" + str;
                }

                // A null result from the conversion means the value did not fit the type or was
                // not valid hex, and it is passed back as null.
                str = HexStringtoDecString(str, dataType);
                return str;
            }
            else
            {
                // Input without '#' is returned trimmed but otherwise unchanged, whatever the
                // type.
                return str;
            }
        }

        /// <summary>
        /// 轉換型態Hex值成Dec值
        /// </summary>
        /// <param name="data"></param>
        /// <param name="dataType"></param>
        /// <returns></returns>
        private static string HexStringtoDecString(string data, string dataType)
        {
            // Type names not listed below leave result as "", so REAL or BOOL values, for example,
            // come back as an empty string.
            string result = "";
            try
            {
                if (dataType.Equals("USINT") || dataType.Equals("BYTE"))
                {
                    result = System.Convert.ToByte(data, 16).ToString();
                }
                else if (dataType.Equals("UINT") || dataType.Equals("WORD"))
                {
                    result = System.Convert.ToUInt16(data, 16).ToString();
                }
                else if (dataType.Equals("UINT24") || dataType.Equals("UDINT") || dataType.Equals("DWORD"))
                {
                    result = System.Convert.ToUInt32(data, 16).ToString();
                }
                else if (dataType.Equals("UINT40") || dataType.Equals("UINT48") || dataType.Equals("UINT56") || dataType.Equals("ULINT"))
                {
                    result = System.Convert.ToUInt64(data, 16).ToString();
                }
                // The signed types start a second if chain; since no type name appears in both
                // chains, at most one branch sets result.
                if (dataType.Equals("SINT"))
                {
                    // With base 16, the signed conversions read the hex digits as two's
                    // complement, so "0xFF" for SINT gives "-1".
                    result = System.Convert.ToSByte(data, 16).ToString();
                }
                else if (dataType.Equals("INT"))
                {
                    result = System.Convert.ToInt16(data, 16).ToString();
                }
                else if (dataType.Equals("INT24") || dataType.Equals("DINT"))
                {
                    result = System.Convert.ToInt32(data, 16).ToString();
                }
                else if (dataType.Equals("INT40") || dataType.Equals("INT48") || dataType.Equals("INT56") || dataType.Equals("LINT"))
                {
                    result = System.Convert.ToInt64(data, 16).ToString();
                }

                // Contains rather than Equals lets sized names such as "STRING(10)" take this
                // path.
                if (dataType.Contains("STRING"))
                {
                    var indata = DataHandling.StringToByteArray(data);
                    // The bytes from DataHandling.StringToByteArray are decoded as ASCII, and NUL
                    // characters are trimmed from both ends.
                    result = System.Text.Encoding.ASCII.GetString(indata).Trim('\0');
                }
                return result;
            }
            catch (OverflowException)
            {
                // Not in appropriate data type.
                return null;
            }
            catch (FormatException)
            {
                // Overflow and bad hex digits both yield null instead of throwing.
                return null;
            }
        }

        /// <summary>
        /// 以boolean的文字，轉換為 1 或 0
        /// </summary>
        /// <param name="str"></param>
        /// <returns>回傳1或0 byte條件與TWINCAT相同。true或1即回傳1</returns>
        public static uint ParseBoolean(string str)
        {
            // Only "true" in any letter case or "1" counts as true. Every other string, including
            // "yes" or "2", gives 0, and null throws.
            if (str.ToUpper() == "TRUE" || str == "1")
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }
    }
}
