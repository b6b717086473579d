namespace Delta.General
{
    using System;
    using System.Globalization;
    using System.Text;

    /// <summary>
    /// 數據轉換工具
    /// </summary>
    public static class DataHandling
    {
        /// <summary>
        /// Hex text of ASCII bytes to a string, e.g. "414243" gives "ABC". NUL padding is trimmed;
        /// text that is not hex bytes gives an empty string.
        /// </summary>
        public static string AsciiStringToString(string hex)
        {
            var bytes = StringToByteArray(hex);
            if (bytes == null)
                return string.Empty;
            return Encoding.ASCII.GetString(bytes).Trim('\0');
        }

        /// <summary>
        /// Reads "0x"-prefixed text as hex and anything else as decimal. On failure result is 0.
        /// </summary>
        public static bool UIntTryParse(string value, out uint result)
        {
            result = 0;
            if (value == null)
                return false;
            value = value.Trim();
            if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return uint.TryParse(value.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out result);
            return uint.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
        }

        public static ushort ReverseBytes(ushort value)
        {
            return (ushort)((value >> 8) | (value << 8));
        }

        public static uint ReverseBytes(uint value)
        {
            return (value >> 24) | ((value >> 8) & 0x0000FF00u) | ((value << 8) & 0x00FF0000u) | (value << 24);
        }

        public static ulong ReverseBytes(ulong value)
        {
            return ((ulong)ReverseBytes((uint)value) << 32) | ReverseBytes((uint)(value >> 32));
        }

        /// <summary>
        /// A reversed copy; the input array is left as it is.
        /// </summary>
        public static byte[] ReverseBytes(byte[] data)
        {
            var result = (byte[])data.Clone();
            Array.Reverse(result);
            return result;
        }

        /// <summary>
        /// Hex text to bytes in text order, e.g. "424D" gives { 0x42, 0x4D }. Null, an odd length
        /// or a non-hex digit gives null.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            if (hex == null || hex.Length % 2 != 0)
                return null;
            var bytes = new byte[hex.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                if (!byte.TryParse(hex.Substring(i * 2, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out bytes[i]))
                    return null;
            }
            return bytes;
        }
    }
}
