/*
 * Static extension helpers for converting between hex text and two's-complement negatives,
 * reshaping strings (reversing, grouping digits with spaces, taking prefixes and suffixes),
 * reading enum descriptions and character codes, and decoding strings into bitmaps. The methods
 * share no state and do not call one another, so they can be used in any order. Only the ToImage
 * overloads depend on another type, DataHandling.StringToByteArray, which turns the text into
 * image bytes.
 */
namespace Delta.ESIPaser
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using Delta.General;

    /// <summary>
    /// 數據處理工具類
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Int(16/8)位補碼
        /// </summary>
        /// <param name="strNumber">Hex格式</param>
        /// <returns></returns>
        public static int HexStringToNegative(this string strNumber)
        {
            int result = 0;
            int inputNum = Convert.ToInt32(strNumber, 16);
            // Only values above 0x7F are decoded; any input from 0 to 0x7F leaves result at 0. The
            // sign is recovered by subtracting 1, inverting every bit, and negating. For example,
            // "FF" is 255, then 254 = 11111110, which inverts to 00000001 = 1, giving -1. Wider
            // inputs keep all their digits, so "FFFF" also gives -1.
            if (inputNum > 0x7F)
            {
                var tmpNum = inputNum - 1;
                var sb = string.Empty;
                foreach (var c in Convert.ToString(tmpNum, 2).PadLeft(8, '0').ToArray())
                {
                    // 48 is the code of '0', so each binary digit is flipped.
                    if (Convert.ToInt32(c) == 48)
                    {
                        sb += "1";
                        continue;
                    }

                    sb += "0";
                }

                result = -Convert.ToInt32(sb, 2);
            }

            return result;
        }

        /// <summary>
        /// UInt(16/8)位補碼
        /// </summary>
        /// <param name="iNumber">負數值</param>
        /// <returns>Hex格式</returns>
        public static string NegativeToHexString(this int iNumber)
        {
            var s = string.Empty;
            // Non-negative input returns an empty string.
            if (iNumber < 0)
            {
                iNumber = -iNumber;
                var sb = string.Empty;
                // The width is 8 bits for magnitudes up to 0x80 and 16 bits above that. The bits
                // are inverted and 1 is added. For example, -1 gives 00000001, then 11111110 =
                // 254, then 255 = "FF". A value of -200 is padded to 16 bits and gives 65336 =
                // "FF38".
                foreach (var c in Convert.ToString(iNumber, 2).PadLeft(iNumber > 0x80 ? 16 : 8, '0').ToArray())
                {
                    if (Convert.ToInt32(c) == 48)
                    {
                        sb = sb + "1";
                        continue;
                    }

                    sb = sb + "0";
                }

                // The hex result has no leading-zero padding and uses upper-case letters.
                s = Convert.ToString(Convert.ToInt32(sb, 2) + 1, 16).ToUpper();
            }

            return s;
        }

        /// <summary>
        /// UInt(64位)位補碼
        /// </summary>
        /// <param name="iNumber">負數值</param>
        /// <returns>Hex格式</returns>
        public static string NegativeToHexString(this long iNumber)
        {
            var s = string.Empty;
            // Non-negative input returns an empty string. Otherwise the same invert-and-add-one
            // steps run on 64-bit values.
            if (iNumber < 0)
            {
                iNumber = -iNumber;
                var sb = string.Empty;
                // The padding is 16 bits for magnitudes up to 0x8000, so -1 gives "FFFF", not a full
                // 64-bit pattern; larger magnitudes are padded to 64 bits.
                foreach (var c in Convert.ToString(iNumber, 2).PadLeft(iNumber > 0x8000L ? 64 : 16, '0').ToArray())
                {
                    if (Convert.ToInt64(c) == 48L)
                    {
                        sb += "1";
                        continue;
                    }

                    sb += "0";
                }

                s = Convert.ToString(Convert.ToInt64(sb, 2) + 1, 16).ToUpper();
            }

            return s;
        }

        /// <summary>
        /// 字符反轉
        /// </summary>
        /// <param name="s">string對象</param>
        /// <returns></returns>
        public static string Reverse(this string s)
        {
            // Both null and empty input give an empty string rather than an exception.
            if (string.IsNullOrEmpty(s))
            {
                return "";
            }

            char[] charArray = new char[s.Length];

            int len = s.Length - 1;
            // Characters are copied one UTF-16 unit at a time from the end, so "abc" becomes
            // "cba".
            for (int i = 0; i <= len; i++)
            {
                charArray[i] = s[len - i];
            }

            return new string(charArray);
        }

        /// <summary>
        /// 字節反轉
        /// </summary>
        /// <param name="s">string對象</param>
        /// <returns></returns>
        public static string ReverseByte(this string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return "";
            }

            string reverseStr = "";
            // Space-separated tokens are reversed; a single token with no space comes back
            // unchanged.
            string[] strTmp = s.Split(' ');
            if (strTmp.Length > 0)
            {
                for (int i = strTmp.Length - 1; i >= 0; i--)
                {
                    // Empty tokens from repeated or edge spaces are dropped. For example, " 01 02
                    // 03" becomes "03 02 01", joined by single spaces.
                    if (!string.IsNullOrEmpty(strTmp[i]))
                    {
                        reverseStr = reverseStr + strTmp[i] + " ";
                    }
                }
            }

            return reverseStr.Trim();
        }

        /// <summary>
        /// String轉十進制數字
        /// </summary>
        public static int ToInt32(this string s)
        {
            // Any parse failure returns 0, whether the input is null, non-numeric or out of range.
            // Because of this, a failed parse cannot be told apart from a real "0".
            try
            {
                return int.Parse(s);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// String轉十六進制數字
        /// </summary>
        public static int ToHexInt(this string s)
        {
            // Unlike ToInt32, this throws on malformed input. Eight-digit values above 7FFFFFFF
            // come back negative, so "FFFFFFFF" gives -1.
            return Convert.ToInt32(s, 16);
        }

        /// <summary>
        /// 數字格式化成固定位數
        /// </summary>
        /// <param name="result"></param>
        /// <param name="everLength">每幾個退一位</param>
        /// <returns></returns>
        public static string AddSpaceFromRight(this string result, int everLength)
        {
            string str = "";
            // Characters are taken from the right end, with a space placed before every
            // everLength-th character counted from the right.
            for (int i = 0; i < result.Length; i++)
            {
                if (((i % everLength) == 0) && (i != 0))
                {
                    str = result.Substring(result.Length - 1 - i, 1) + " " + str;
                }
                else
                {
                    str = result.Substring(result.Length - 1 - i, 1) + str;
                }
            }

            // The leftmost group is padded with zeros to a full group. For example, "12345" with 2
            // becomes "1 23 45" in the loop and then "01 23 45" here.
            if ((result.Length % everLength) > 0)
            {
                for (int i = everLength - (result.Length % everLength); i > 0; i--)
                {
                    str = "0" + str.Trim();
                }
            }

            return str.Trim();
        }

        /// <summary>
        /// 數字格式化成固定位數
        /// </summary>
        /// <param name="result"></param>
        /// <param name="everLength">每幾個退一位</param>
        /// <returns></returns>
        public static string AddSpaceFromLeft(this string result, int everLength)
        {
            string str = "";
            // Groups are counted from the left and are not padded, so "12345" with 2 gives "12 34
            // 5", with a short last group.
            for (int i = 0; i < result.Length; i++)
            {
                if (((i % everLength) == 0) && (i != 0))
                {
                    str = str + " " + result.Substring(i, 1);
                }
                else
                {
                    str = str + result.Substring(i, 1);
                }
            }

            return str.Trim();
        }

        /// <summary>
        /// 換行
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string NewLine(this string s)
        {
            // A Windows-style CRLF is appended whatever the current platform's Environment.NewLine
            // is.
            s = s + "\r\n";
            return s;
        }

        /// <summary>
        /// 輸出字符尾部N個字符
        /// </summary>
        public static string Right(this string s, int length)
        {
            // A negative length is treated as 0, giving an empty string. A length at or beyond the
            // string's size returns the whole string.
            length = Math.Max(length, 0);

            if (s.Length > length)
                return s.Substring(s.Length - length, length);
            else
                return s;
        }

        /// <summary>
        /// 輸出字符頭部N個字符
        /// </summary>
        public static string Left(this string s, int length)
        {
            // Uses the same clamping as Right: a negative length gives an empty string, and an
            // oversize length returns s unchanged.
            length = Math.Max(length, 0);

            if (s.Length > length)
                return s.Substring(0, length);
            else
                return s;
        }

        /// <summary>
        /// 字符串標記介面
        /// </summary>
        /// <param name="value">枚舉值</param>
        /// <returns>字符串標記文本</returns>
        public static string ToDescriptionString(this Enum value)
        {
            // The attribute is looked up on the enum field named by value.ToString(). If the field
            // has no DescriptionAttribute, the member name itself is returned.
            var attribute = value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false) as System.ComponentModel.DescriptionAttribute[];
            return (attribute != null) && (attribute.Length > 0) ? attribute[0].Description : value.ToString();
        }

        /// <summary>
        /// 將ASCII碼數值轉為文字
        /// </summary>
        /// <param name="Num">數值</param>
        /// <returns></returns>
        public static char Chr(this int Num)
        {
            // Convert.ToChar throws an OverflowException for values outside 0 to 65535.
            return Convert.ToChar(Num);
        }

        /// <summary>
        /// 將ASCII文字轉為數值
        /// </summary>
        /// <param name="S">文字(取第一個)</param>
        /// <returns></returns>
        public static int ASC(this string S)
        {
            // Only the first UTF-16 unit is read, and an empty string throws an
            // IndexOutOfRangeException.
            return Convert.ToInt32(S[0]);
        }

        /// <summary>
        /// 將ASCII文字轉為數值
        /// </summary>
        /// <param name="C">文字</param>
        /// <returns></returns>
        public static int ASC(this char C)
        {
            return Convert.ToInt32(C);
        }

        /// <summary>
        /// String轉Image
        /// </summary>
        public static Image ToImage(this string inputString)
        {
            // 驗證输入
            if (string.IsNullOrWhiteSpace(inputString))
            {
                return null;
            }

            // 将 string 轉換為 byte 數組
            byte[] imageBuffer = DataHandling.StringToByteArray(inputString.Replace(Environment.NewLine, string.Empty));
            if ((imageBuffer != null) && imageBuffer.Any())
            {
                // The decoded image is copied into a new Bitmap. Image.FromStream needs its stream
                // for the image's lifetime, and the copy no longer depends on that stream.
                var image = new Bitmap(Image.FromStream(new MemoryStream(imageBuffer), true));
                // The overload without arguments makes the bitmap's default transparent color
                // transparent.
                image.MakeTransparent();
                return image;
            }

            return null;
        }

        /// <summary>
        /// String轉Image
        /// </summary>
        public static Image ToImage(this string inputString, Color transparentColor)
        {
            // 验证输入
            if (string.IsNullOrWhiteSpace(inputString))
            {
                return null;
            }

            // 将字符串转换为字节数组
            var imageBuffer = DataHandling.StringToByteArray(inputString.ToString());

            if ((imageBuffer != null) && imageBuffer.Any())
            {
                var image = new Bitmap(Image.FromStream(new MemoryStream(imageBuffer), true));
                // Only pixels of exactly transparentColor become transparent.
                image.MakeTransparent(transparentColor);
                return image;
            }

            return null;
        }
    }
}
