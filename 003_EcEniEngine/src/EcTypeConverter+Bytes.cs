using System;

namespace EcEniEngine
{
    /// <summary>
    /// Byte array text of EcTypeConverter (moved from EcTypeConverter.cs, so the ESI cache can hash
    /// the ESI folder without the CoE/SoE dictionary types).
    /// </summary>
    public partial class EcTypeConverter
    {
        /// <summary>
        /// Converts a byte array into a string representing a list of hex numbers divided by space (i.e. "FF 12 DE AD")
        /// </summary>
        /// <param name="data">An byte array to convert</param>
        /// <returns>The string representing the converted array (or an empty string, i.e. "")</returns>
        public static string ConvertByteArrayToString(byte[] data)
        {
            if (null == data)
            {
                return "";
            }
            // BitConverter writes "DE-AD-BE-EF", and the dashes are changed to spaces. An empty
            // array gives "".
            return BitConverter.ToString(data).Replace("-", " ");
        }
    }
}
