using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using EcResources.Logger;

namespace EcEniEngine
{
    /// <summary>
    /// Reading and writing the value formats of ESI and ENI files. Numbers are decimal or, with a
    /// "#x" (ESI) or "0x" prefix, hexadecimal. The parsers return uint.MaxValue (ParseHexIntB:
    /// null) when the text is no such number; the forms taking a node report it as an ESI error.
    /// </summary>
    public static class EcXmlUtility
    {
        private static bool TryParseHexDec(string text, out ulong value)
        {
            value = 0;
            if (text == null) return false;
            var s = text.Trim();
            if (s.StartsWith("#x", StringComparison.OrdinalIgnoreCase) || s.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return ulong.TryParse(s.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value);
            return ulong.TryParse(s, NumberStyles.None, CultureInfo.InvariantCulture, out value);
        }

        private static bool TryParseUInt32(string text, out uint value)
        {
            ulong v;
            value = uint.MaxValue;
            if (!TryParseHexDec(text, out v) || v > uint.MaxValue) return false;
            value = (uint)v;
            return true;
        }

        private static uint ParseUInt32(string text, EcSerializationInfo serInfo, XPathNavigator node)
        {
            uint value;
            if (!TryParseUInt32(text, out value) && node != null)
                ReportEsiError(serInfo, node, string.Format("Invalid number '{0}'", text));
            return value;
        }

        // ..........................................................

        public static uint ParseHexInt(string text)
        {
            return ParseUInt32(text, null, null);
        }

        public static uint ParseHexInt(EcSerializationInfo serInfo, XPathNavigator node)
        {
            return ParseUInt32(node.Value, serInfo, node);
        }

        public static uint ParseHexInt(string text, EcSerializationInfo serInfo, XPathNavigator node)
        {
            return ParseUInt32(text, serInfo, node);
        }

        public static uint? ParseHexIntB(string text)
        {
            uint value;
            return TryParseUInt32(text, out value) ? value : (uint?)null;
        }

        public static uint ParseHexUInt32(string text)
        {
            return ParseUInt32(text, null, null);
        }

        public static uint ParseHexUInt32(EcSerializationInfo serInfo, XPathNavigator node)
        {
            return ParseUInt32(node.Value, serInfo, node);
        }

        public static uint ParseUint(string text)
        {
            return ParseUInt32(text, null, null);
        }

        public static uint ParseUint(EcSerializationInfo serInfo, XPathNavigator node)
        {
            return ParseUInt32(node.Value, serInfo, node);
        }

        public static uint ParseUint(string text, EcSerializationInfo serInfo, XPathNavigator node)
        {
            return ParseUInt32(text, serInfo, node);
        }

        public static ulong ParseHexUInt64(string text, EcSerializationInfo serInfo, XPathNavigator node)
        {
            ulong value;
            if (TryParseHexDec(text, out value)) return value;
            ReportEsiError(serInfo, node, string.Format("Invalid number '{0}'", text));
            return ulong.MaxValue;
        }

        /// <summary>
        /// A signed number: a leading "-" negates; a hexadecimal value is taken as 64 bits of two's
        /// complement.
        /// </summary>
        public static long ParseHexInt64(string text, EcSerializationInfo serInfo, XPathNavigator node)
        {
            ulong value;
            var s = text == null ? null : text.Trim();
            var negative = s != null && s.StartsWith("-");
            if (TryParseHexDec(negative ? s.Substring(1) : s, out value))
                return negative ? -(long)value : (long)value;
            ReportEsiError(serInfo, node, string.Format("Invalid number '{0}'", text));
            return long.MaxValue;
        }

        public static int ParseInt(EcSerializationInfo serInfo, XPathNavigator node)
        {
            return (int)ParseHexInt64(node.Value, serInfo, node);
        }

        /// <summary>
        /// xs:boolean: "true" or "1" is true; "false", "0" and anything else is false.
        /// </summary>
        public static bool ParseBoolean(string text)
        {
            var s = text == null ? "" : text.Trim();
            return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public static bool ParseBoolean(EcSerializationInfo serInfo, string text)
        {
            return ParseBoolean(text);
        }

        /// <summary>
        /// Hex text (whitespace allowed) to bytes; null when the text is no hex byte string.
        /// </summary>
        public static byte[] ParseHexBinary(string text)
        {
            if (text == null) return null;
            var sb = new StringBuilder();
            foreach (var c in text)
                if (!char.IsWhiteSpace(c)) sb.Append(c);
            var s = sb.ToString();
            if (s.Length % 2 != 0) return null;
            var result = new byte[s.Length / 2];
            for (var i = 0; i < result.Length; i++)
            {
                if (!byte.TryParse(s.Substring(2 * i, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out result[i]))
                    return null;
            }
            return result;
        }

        public static string ToHexBinary(byte[] data)
        {
            if (data == null) return "";
            var sb = new StringBuilder(data.Length * 2);
            foreach (var b in data) sb.Append(b.ToString("X2"));
            return sb.ToString();
        }

        /// <summary>The ESI form of a number, e.g. "#x1A00".</summary>
        public static string ToHexDec(uint value)
        {
            return "#x" + value.ToString("X");
        }

        /// <summary>
        /// The text of the child element name whose LcId is the language tag of serInfo, else of
        /// the first such child; null when there is none.
        /// </summary>
        public static string ParseMultiLangText(EcSerializationInfo serInfo, XPathNavigator node, string name)
        {
            string first = null;
            var it = node.Select(name);
            while (it.MoveNext())
            {
                if (first == null) first = it.Current.Value;
                if (serInfo != null && it.Current.GetAttribute("LcId", "") == serInfo.LanguageTag)
                    return it.Current.Value;
            }
            return first;
        }

        /// <summary>ImageData16x14 (hex text) to image bytes; null when it cannot be decoded.</summary>
        public static byte[] EncodeImage(string hexText)
        {
            return ParseHexBinary(hexText);
        }

        /// <summary>A path as written in an ESI (with '\' or '/') in the form of this platform.</summary>
        public static string FixPlatformPath(string path)
        {
            if (path == null) return null;
            return path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }

        public static void CopyStream(Stream source, Stream destination)
        {
            source.CopyTo(destination);
        }

        /// <summary>Writes the attribute only when it is true.</summary>
        public static void WriteOptionalBoolAttr(XmlWriter writer, string name, bool value)
        {
            if (value) writer.WriteAttributeString(name, "true");
        }

        /// <summary>
        /// Logs an error in the data being read, with the file (serInfo.CurrentXmlSource) and the
        /// line of node where known.
        /// </summary>
        public static void ReportEsiError(EcSerializationInfo serInfo, XPathNavigator node, string message)
        {
            var where = serInfo != null && !string.IsNullOrEmpty(serInfo.CurrentXmlSource) ? serInfo.CurrentXmlSource : "";
            var lineInfo = node as IXmlLineInfo;
            if (lineInfo != null && lineInfo.HasLineInfo())
                where += string.Format("({0},{1})", lineInfo.LineNumber, lineInfo.LinePosition);
            LogManager.GlobalLogger.LogWarn(where.Length > 0 ? where + ": " + message : message);
        }
    }
}
