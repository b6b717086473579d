/*
 * Holds text fields describing one device entry, plus its image and a change flag, and offers a
 * static helper that turns hex text into bytes, two characters per byte.
 */
using System;
using System.Drawing;

namespace FileManager.Ecat
{
    class ECATInfo
    {
        public string VendorId { get; set; }
        public string Name { get; set; }
        public string ImageData16x14 { get; set; }
        public string VendorName { get; set; }
        public string ESIFileName { get; set; }
        public string Description { get; set; }
        public string RevisionNo { get; set; }
        public string ProductCode { get; set; }
        public string IniPath { get; set; }
        public System.Drawing.Image DeviceImage { get; set; }
        public bool ImgChanged { get; set; }

        public static byte[] StringToByteArray(String hexStr)
        {
            // An odd length gets a leading zero, so "ABC" becomes "0ABC" and yields {0x0A, 0xBC};
            // an empty string yields an empty array.
            if (hexStr.Length % 2 != 0)
            {
                hexStr = "0" + hexStr;
            }

            int HexS_Len = hexStr.Length;

            // create a byte array to store the converted bytes
            byte[] resultB = new byte[HexS_Len / 2];
            for (int i = 0; i < HexS_Len; i += 2)
            {
                // Any non-hex pair makes Convert.ToByte throw a FormatException.
                resultB[i / 2] = Convert.ToByte(hexStr.Substring(i, 2), 16);
            }
            return resultB;
        }
    }
}
