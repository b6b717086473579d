using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace EIPBuilder.Utility
{
    /// <summary>
    /// Number, byte and address conversions shared by the operators, forms and the PLC
    /// communication, plus the copy of the ECAT data shipped with the program.
    /// </summary>
    public static class DataHandling
    {
        /// <summary>
        /// The ECAT data shipped beside the exe (the ENIBuilder folder with EniBuilder.exe and its
        /// data) is copied into ProjectInfo.EcatProjectPath. A file is copied when the ECAT folder
        /// lacks it or holds an older one, so files added there (installed ESI files) stay. The
        /// ECATTEMP work folder and the ENIBuilder\ENI folder the save writes eni.xml into are created as well.
        /// </summary>
        public static void CopyEcatDataToProgramData()
        {
            string source = Path.Combine(ProjectInfo.GetEipExePath(), "ENIBuilder");
            string target = Path.Combine(ProjectInfo.EcatProjectPath, "ENIBuilder");
            if (Directory.Exists(source))
            {
                foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
                {
                    string targetFile = Path.Combine(target, file.Substring(source.Length + 1));
                    if (!File.Exists(targetFile) || File.GetLastWriteTimeUtc(targetFile) < File.GetLastWriteTimeUtc(file))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(targetFile));
                        File.Copy(file, targetFile, true);
                    }
                }
            }
            Directory.CreateDirectory(Path.Combine(ProjectInfo.EcatProjectPath, "ECATTEMP"));
            Directory.CreateDirectory(Path.Combine(target, "ENI"));
        }

        /// <summary>
        /// "192.168.1.1" gives 0xC0A80101; text that is not four numbers 0-255 throws a FormatException.
        /// </summary>
        public static uint IpStrToUint(string ip)
        {
            string[] parts = (ip ?? string.Empty).Split('.');
            if (parts.Length != 4)
            {
                throw new FormatException("An invalid IP address was specified: " + ip);
            }
            uint value = 0;
            foreach (string part in parts)
            {
                byte b;
                if (!byte.TryParse(part, NumberStyles.None, CultureInfo.InvariantCulture, out b))
                {
                    throw new FormatException("An invalid IP address was specified: " + ip);
                }
                value = (value << 8) | b;
            }
            return value;
        }

        /// <summary>
        /// 0xC0A80101 gives "192.168.1.1".
        /// </summary>
        public static string IpUintToStr(uint ip)
        {
            return string.Format("{0}.{1}.{2}.{3}", ip >> 24, (ip >> 16) & 0xFF, (ip >> 8) & 0xFF, ip & 0xFF);
        }

        /// <summary>
        /// Text starting with "0x" is read as hexadecimal, any other as decimal.
        /// </summary>
        public static bool IntTryParse(string text, out int value)
        {
            text = (text ?? string.Empty).Trim();
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return int.TryParse(text.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value);
            }
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Text starting with "0x" is read as hexadecimal, any other as decimal.
        /// </summary>
        public static bool UIntTryParse(string text, out uint value)
        {
            text = (text ?? string.Empty).Trim();
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return uint.TryParse(text.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value);
            }
            return uint.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Swaps the byte order (the PLC packets are big-endian).
        /// </summary>
        public static ushort ReverseBytes(ushort value)
        {
            return (ushort)((value >> 8) | (value << 8));
        }

        public static uint ReverseBytes(uint value)
        {
            return (value >> 24) | ((value >> 8) & 0xFF00) | ((value << 8) & 0xFF0000) | (value << 24);
        }

        public static ulong ReverseBytes(ulong value)
        {
            return ((ulong)ReverseBytes((uint)value) << 32) | ReverseBytes((uint)(value >> 32));
        }

        /// <summary>
        /// Sum of all bytes.
        /// </summary>
        public static uint GetChecksum(byte[] data)
        {
            uint sum = 0;
            foreach (byte b in data)
            {
                sum += b;
            }
            return sum;
        }

        /// <summary>
        /// Cuts data into packets of size bytes; only the last one may be shorter.
        /// </summary>
        public static List<byte[]> FragmentPacket(byte[] data, int size)
        {
            List<byte[]> packets = new List<byte[]>();
            for (int offset = 0; offset < data.Length; offset += size)
            {
                byte[] packet = new byte[Math.Min(size, data.Length - offset)];
                Array.Copy(data, offset, packet, 0, packet.Length);
                packets.Add(packet);
            }
            return packets;
        }

        /// <summary>
        /// The PLC's rule for a tag variable: at most 40 characters, letters, digits and "_", not
        /// starting with a digit, no "__" and no "_" at the end (e.g. "_1001_Axis_Pos_1").
        /// </summary>
        public static bool CheckTagVariableRule(string name)
        {
            return name != null && name.Length <= 40
                && Regex.IsMatch(name, "^[A-Za-z_][A-Za-z0-9_]*$")
                && !name.Contains("__") && !(name.Length > 1 && name.EndsWith("_"));
        }
    }
}
