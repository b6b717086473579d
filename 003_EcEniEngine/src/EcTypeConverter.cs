using System;
using System.Collections.Generic;
using System.Linq;
using EcResources;

namespace EcEniEngine
{
    /// <summary>
    /// Contains methods for conversion
    /// </summary>
    public partial class EcTypeConverter
    {
        /// <summary>
        /// Constant for BOOL enum values
        /// </summary>
        public static readonly List<EcEniCoeOdEnumConstant> BoolConstants = new List<EcEniCoeOdEnumConstant>
        {
            new EcEniCoeOdEnumConstant
            {
                // The order of this list matters. True sits at index 0 and False at index 1. This
                // matches the inverted bool in ConvertCoeOdEntry and the test "index == 0 → true"
                // in UpdateEnumValue, so a list index maps to the right boolean.
                Name = "True",
                Value = 1
            },
            new EcEniCoeOdEnumConstant
            {
                Name = "False",
                Value = 0
            }
        };

        /// <summary>
        /// Constant for BOOL enum values
        /// </summary>
        public static readonly List<EcEniSoeOdEnumConstant> BoolConstantsSoe = new List<EcEniSoeOdEnumConstant>
        {
            new EcEniSoeOdEnumConstant
            {
                // Uses the same order as BoolConstants, True at index 0, for the same
                // index-to-bool mapping on the SoE side.
                Name = "True",
                Value = 1
            },
            new EcEniSoeOdEnumConstant
            {
                Name = "False",
                Value = 0
            }
        };

        #region Enum Constants

        /// <summary>
        /// Conver.
        /// </summary>
        /// <param name="coeEntry"></param>
        /// <returns></returns>
        public static IEnumerable<EcEniCoeOdEnumConstant> ConvertEnumConstants(EcEniCoeOdEntry coeEntry)
        {
            // Stays null when the entry has neither an enum description nor a boolean type.
            // Callers get null, not an empty list.
            List<EcEniCoeOdEnumConstant> enumConstants = null;

            if (coeEntry == null)
            {
                return null;
            }

            if (coeEntry.CoeOdEnumDescription != null)
            {
                enumConstants = coeEntry.CoeOdEnumDescription.Constants;
            }
            else if (coeEntry.Value.Type == EcEniCoeOdDataType.EBoolean || coeEntry.Value.Type == EcEniCoeOdDataType.EBit)
            {
                enumConstants = BoolConstants;
            }

            // Returns copies of the constants, so callers can edit names or values without
            // changing the shared BoolConstants or the entry's own list.
            return enumConstants == null ? null : enumConstants.Select(val => new EcEniCoeOdEnumConstant { Name = val.Name, Value = val.Value }).ToList();
        }

        /// <summary>
        /// Converter.
        /// </summary>
        /// <param name="soeEntry"></param>
        /// <returns></returns>
        public static IEnumerable<EcEniSoeOdEnumConstant> ConvertEnumConstants(EcEniSoeOdObject soeEntry)
        {
            List<EcEniSoeOdEnumConstant> enumConstants = null;

            if (soeEntry == null)
            {
                return null;
            }

            if (soeEntry.SoeOdEnumDescription != null)
            {
                enumConstants = soeEntry.SoeOdEnumDescription.Constants;
            }
            else if (soeEntry.Value.Type == EcEniSoeOdDataType.EBoolean || soeEntry.Value.Type == EcEniSoeOdDataType.EBit)
            {
                enumConstants = BoolConstantsSoe;
            }

            // Returns copies, so the shared BoolConstantsSoe list is never changed through a
            // caller.
            return enumConstants == null ? null : enumConstants.Select(val => new EcEniSoeOdEnumConstant { Name = val.Name, Value = val.Value }).ToList();
        }
        #endregion

        #region ConvertEntry

        /// <summary>
        /// Converts <see cref="EcEniCoeOdEntry"/> entry into proper data
        /// </summary>
        /// <param name="coeEntry"><see cref="EcEniCoeOdEntry"/></param>
        /// <returns>Converted data.</returns>
        public static object ConvertCoeOdEntry(EcEniCoeOdEntry coeEntry)
        {
            if (coeEntry == null)
            {
                return null;
            }

            if (coeEntry.Value.Type == EcEniCoeOdDataType.EBoolean || coeEntry.Value.Type == EcEniCoeOdDataType.EBit)
            {
                // the EC-Engine has inverted the bool value!
                return coeEntry.Value.BooleanValue ? 0 : 1;
            }

            if (coeEntry.CoeOdEnumDescription != null)
            {
                var value = coeEntry.Value;
                var coeOdEnumConstants = coeEntry.CoeOdEnumDescription.Constants;
                long coeValue;

                // The width of the stored enum value is inferred from the number of constants, not
                // from the entry's bit size. Up to 255 constants read 8 bits, up to 65535 read 16
                // bits, and more read 32 bits.
                if (coeOdEnumConstants.Count <= 0xFF)
                {
                    coeValue = value.Uint8Value;
                }
                else if (coeOdEnumConstants.Count <= 0xFFFF)
                {
                    coeValue = value.Uint16Value;
                }
                else
                {
                    coeValue = value.Uint32Value;
                }

                // If no constant matches the stored value, the result stays 0. An unknown raw
                // value then shows up as the first constant, not as an error.
                var result = 0;
                var searchIndex = 0;

                foreach (EcEniCoeOdEnumConstant constant in coeOdEnumConstants)
                {
                    if (constant.Value == coeValue)
                    {
                        result = searchIndex;
                        break;
                    }
                    searchIndex++;
                }
                return result;
            }

            // RawValue is null if group search only
            if (coeEntry.Value.RawValue == null)
            {
                // bit, integer, real, unsigned -> return 0
                if (coeEntry.Value.Type >= EcEniCoeOdDataType.EBit1 && coeEntry.Value.Type <= EcEniCoeOdDataType.EReal64)
                {
                    // return 0 as default value
                    var defaultValue = CreateNewCoeOdValue(coeEntry, 0);
                    if (defaultValue != null)
                    {
                        return defaultValue.Value;
                    }
                }

                // string -> return ""
                if (coeEntry.Value.Type == EcEniCoeOdDataType.EVisibleString || coeEntry.Value.Type == EcEniCoeOdDataType.EOctetString || coeEntry.Value.Type == EcEniCoeOdDataType.EUnicodeString)
                {
                    return "";
                }
            }
            else
            {
                // With raw bytes present, numeric types return the typed value as stored by
                // EcEniCoeOdValue.
                if (coeEntry.Value.Type >= EcEniCoeOdDataType.EByte && coeEntry.Value.Type <= EcEniCoeOdDataType.EReal64)
                    return coeEntry.Value.Value;

                if (coeEntry.Value.Type == EcEniCoeOdDataType.EVisibleString || coeEntry.Value.Type == EcEniCoeOdDataType.EUnicodeString)
                    return coeEntry.ConvertMasterString(coeEntry.Value.RawValue, coeEntry.Value.Type == EcEniCoeOdDataType.EUnicodeString);
            }
            // Any other type, including an octet string with data, falls back to the raw byte
            // array.
            return coeEntry.Value.RawValue;
        }

        /// <summary>
        /// Converts <see cref="EcEniSoeOdObject"/> entry into proper data
        /// </summary>
        /// <param name="soeEntry"><see cref="EcEniSoeOdObject"/></param>
        /// <returns>Converted data.</returns>
        public static object ConvertSoeOdEntry(EcEniSoeOdObject soeEntry)
        {
            if (soeEntry == null)
            {
                return null;
            }

            if (soeEntry.Value.Type == EcEniSoeOdDataType.EBoolean || soeEntry.Value.Type == EcEniSoeOdDataType.EBit)
            {
                // the EC-Engine has inverted the bool value!
                return soeEntry.Value.BooleanValue ? 0 : 1;
            }

            if (soeEntry.SoeOdEnumDescription != null)
            {
                var value = soeEntry.Value;
                var soeOdEnumConstants = soeEntry.SoeOdEnumDescription.Constants;
                long soeValue;

                if (soeOdEnumConstants.Count <= 0xFF)
                {
                    soeValue = value.Uint8Value;
                }
                else if (soeOdEnumConstants.Count <= 0xFFFF)
                {
                    soeValue = value.Uint16Value;
                }
                else
                {
                    soeValue = value.Uint32Value;
                }

                // As in the CoE version, an unmatched raw value falls back to index 0.
                var result = 0;
                var searchIndex = 0;

                foreach (EcEniSoeOdEnumConstant constant in soeOdEnumConstants)
                {
                    if (constant.Value == soeValue)
                    {
                        result = searchIndex;
                        break;
                    }
                    searchIndex++;
                }
                return result;
            }

            // RawValue is null if group search only
            if (soeEntry.Value.RawValue == null)
            {
                // bit, integer, real, unsigned -> return 0
                if (soeEntry.Value.Type >= EcEniSoeOdDataType.EBit1 && soeEntry.Value.Type <= EcEniSoeOdDataType.EReal64)
                {
                    // return 0 as default value
                    var defaultValue = CreateNewSoeOdValue(soeEntry, 0);
                    if (defaultValue != null)
                    {
                        return defaultValue.Value;
                    }
                }

                // string -> return ""
                if (soeEntry.Value.Type == EcEniSoeOdDataType.EVisibleString || soeEntry.Value.Type == EcEniSoeOdDataType.EOctetString || soeEntry.Value.Type == EcEniSoeOdDataType.EUnicodeString)
                {
                    return "";
                }
            }
            else
            {
                if (soeEntry.Value.Type >= EcEniSoeOdDataType.EByte && soeEntry.Value.Type <= EcEniSoeOdDataType.EReal64)
                    return soeEntry.Value.Value;

                if (soeEntry.Value.Type == EcEniSoeOdDataType.EVisibleString || soeEntry.Value.Type == EcEniSoeOdDataType.EUnicodeString)
                    return soeEntry.ConvertMasterString(soeEntry.Value.RawValue, soeEntry.Value.Type == EcEniSoeOdDataType.EUnicodeString);
            }

            return soeEntry.Value.RawValue;
        }

        #endregion

        #region ConvertEntryToString

        /// <summary>
        /// Converts the specified CoE OD object value to a string representation
        /// </summary>
        /// <param name="num">Any numeric value</param>
        /// <returns>The string representation of the value</returns>
        private static string ConvertNumberToString(object num)
        {
            // With the smart-conversion switch on, the decimal is followed by its hex form. For
            // example, 10 becomes "10 (0x0A)". X2 is a minimum width, so 300 becomes "300
            // (0x12C)".
            return EcEniEngineDefaults.EnableSmartNumberToStringConversion ? String.Format("{0} (0x{0:X2})", num) : String.Format("{0}", num);
        }

        /// <summary>
        /// Converts the specified CoE OD object value to a string representation
        /// </summary>
        /// <param name="coeEntry">The entry to convert</param>
        /// <returns>The string representation of the value</returns>
        public static string ConvertCoeOdEntryToString(EcEniCoeOdEntry coeEntry)
        {
            if (coeEntry == null || coeEntry.Value == null || coeEntry.Value.RawValue == null)
            { // accept RawValue == null when group search is used
                // With the smart-conversion switch on, a missing value shows "-" so it stands out
                // from an empty string. With the switch off, it shows "".
                return EcEniEngineDefaults.EnableSmartNumberToStringConversion ? "-" : "";
            }

            if (coeEntry.CoeOdEnumDescription != null)
            {
                // The unboxing cast to int relies on the enum branch of ConvertCoeOdEntry
                // returning an int index. A boolean entry with an enum description also returns an
                // int, from the bool branch.
                var listIndex = (int)ConvertCoeOdEntry(coeEntry);
                // "?" appears only when the index is at or beyond the number of constants. This
                // shows the constant's numeric value, not its name.
                return listIndex < coeEntry.CoeOdEnumDescription.Constants.Count ? coeEntry.CoeOdEnumDescription.Constants[listIndex].Value.ToString() : "?";
            }

            if (coeEntry.Value.Type == EcEniCoeOdDataType.EInteger8
            || coeEntry.Value.Type == EcEniCoeOdDataType.EInteger16
            || coeEntry.Value.Type == EcEniCoeOdDataType.EInteger24
            || coeEntry.Value.Type == EcEniCoeOdDataType.EInteger32
            || coeEntry.Value.Type == EcEniCoeOdDataType.EInteger40
            || coeEntry.Value.Type == EcEniCoeOdDataType.EInteger48
            || coeEntry.Value.Type == EcEniCoeOdDataType.EInteger56
            || coeEntry.Value.Type == EcEniCoeOdDataType.EInteger64)
            {
                // Each width reads its own typed property so that the sign is kept. A one-byte
                // 0xFF shows as -1, not 255.
                if (coeEntry.Value.Type == EcEniCoeOdDataType.EInteger8) return ConvertNumberToString(coeEntry.Value.Int8Value);
                if (coeEntry.Value.Type == EcEniCoeOdDataType.EInteger16) return ConvertNumberToString(coeEntry.Value.Int16Value);
                if (coeEntry.Value.Type == EcEniCoeOdDataType.EInteger24 || coeEntry.Value.Type == EcEniCoeOdDataType.EInteger32) return ConvertNumberToString(coeEntry.Value.Int32Value);
                if (coeEntry.Value.Type == EcEniCoeOdDataType.EInteger40 || coeEntry.Value.Type == EcEniCoeOdDataType.EInteger48 ||
                    coeEntry.Value.Type == EcEniCoeOdDataType.EInteger56 || coeEntry.Value.Type == EcEniCoeOdDataType.EInteger64) return ConvertNumberToString(coeEntry.Value.Int64Value);

                // is this code ever used? EC-OD will return an integer value in any case
                string valueStr = coeEntry.Value.ToString();
                Int64 newValue = Int64.Parse(valueStr);
                return ConvertNumberToString(newValue);
            }

            // any unsigned data type
            if (coeEntry.Value.Type == EcEniCoeOdDataType.EUnsigned8
            || coeEntry.Value.Type == EcEniCoeOdDataType.EUnsigned16
            || coeEntry.Value.Type == EcEniCoeOdDataType.EUnsigned24
            || coeEntry.Value.Type == EcEniCoeOdDataType.EUnsigned32
            || coeEntry.Value.Type == EcEniCoeOdDataType.EUnsigned40
            || coeEntry.Value.Type == EcEniCoeOdDataType.EUnsigned48
            || coeEntry.Value.Type == EcEniCoeOdDataType.EUnsigned56
            || coeEntry.Value.Type == EcEniCoeOdDataType.EUnsigned64
            || coeEntry.Value.Type == EcEniCoeOdDataType.EByte
            || coeEntry.Value.Type == EcEniCoeOdDataType.EWord
            || coeEntry.Value.Type == EcEniCoeOdDataType.EDword
            || coeEntry.Value.Type == EcEniCoeOdDataType.EBitArr8
            || coeEntry.Value.Type == EcEniCoeOdDataType.EBitArr16
            || coeEntry.Value.Type == EcEniCoeOdDataType.EBitArr32
            || coeEntry.Value.Type == EcEniCoeOdDataType.ETimeOfDay
            || coeEntry.Value.Type == EcEniCoeOdDataType.ETimeDifference)
            {
                // is this code ever used? EC-OD will return an integer value in any case
                string valueStr = coeEntry.Value.ToString();
                UInt64 newValue = UInt64.Parse(valueStr);
                return ConvertNumberToString(newValue);
            }

            // floating point
            if (coeEntry.Value.Type == EcEniCoeOdDataType.EReal32 || coeEntry.Value.Type == EcEniCoeOdDataType.EReal64)
            {
                // The NaN check runs only with the smart switch on. Without it, the value's own
                // ToString decides the text.
                if (EcEniEngineDefaults.EnableSmartNumberToStringConversion)
                {
                    if (coeEntry.Value.Type == EcEniCoeOdDataType.EReal32 && Single.IsNaN(coeEntry.Value.Real32Value))
                    {
                        return "NaN";
                    }
                    if (coeEntry.Value.Type == EcEniCoeOdDataType.EReal64 && Double.IsNaN(coeEntry.Value.Real64Value))
                    {
                        return "NaN";
                    }
                }
                return coeEntry.Value.ToString();
            }

            if (coeEntry.Value.Type == EcEniCoeOdDataType.EVisibleString || coeEntry.Value.Type == EcEniCoeOdDataType.EUnicodeString)
            {
                // CoE OD already handles termination null -> no call of Replace() needed
                return coeEntry.ConvertMasterString(coeEntry.Value.RawValue, coeEntry.Value.Type == EcEniCoeOdDataType.EUnicodeString);
            }

            // This branch is reached only by types in this range that none of the earlier checks
            // took. It shows the first byte as a number.
            if (coeEntry.Value.Type >= EcEniCoeOdDataType.EByte && coeEntry.Value.Type <= EcEniCoeOdDataType.EBit8)
            {
                var bitValue = coeEntry.Value.Uint8Value;
                return ConvertNumberToString(bitValue);
            }

            if (coeEntry.Value.Type == EcEniCoeOdDataType.EOctetString || coeEntry.Value.Type == EcEniCoeOdDataType.EArrayOfInteger8
            || coeEntry.Value.Type == EcEniCoeOdDataType.EArrayOfInteger16 || coeEntry.Value.Type == EcEniCoeOdDataType.EArrayOfInteger32
            || coeEntry.Value.Type == EcEniCoeOdDataType.EArrayOfUnsigned32)
            {
                // Byte arrays are shown as space-separated two-digit hex bytes. For example,
                // {0x01, 0xAB} becomes "01 AB".
                var silBytes = coeEntry.Value.RawValue;
                string hexBytes = "";
                foreach (var hexByte in silBytes)
                {
                    hexBytes += hexByte.ToString("X2");
                    hexBytes += " ";
                }
                return hexBytes.Trim();
            }

            // convert other types with the default ToString() function
            return coeEntry.Value.ToString();
        }

        /// <summary>
        /// Converts the specified SoE OD object value to a string representation
        /// </summary>
        /// <param name="soeEntry">The entry to convert</param>
        /// <returns>The string representation of the value</returns>
        public static string ConvertSoeOdEntryToString(EcEniSoeOdObject soeEntry)
        {
            if (soeEntry == null || soeEntry.Value == null || soeEntry.Value.RawValue == null)
            { // accept RawValue == null when group search is used
                // The SoE side always uses "-" for a missing value, whatever the smart-conversion
                // switch says.
                return "-";
            }

            if (soeEntry.SoeOdEnumDescription != null)
            {
                var listIndex = (int)ConvertSoeOdEntry(soeEntry);
                // Shows the numeric value of the matched constant, not its name. "?" appears only
                // if the index is at or beyond the number of constants.
                return listIndex < soeEntry.SoeOdEnumDescription.Constants.Count ? soeEntry.SoeOdEnumDescription.Constants[listIndex].Value.ToString() : "?";
            }

            if (soeEntry.Value.Type == EcEniSoeOdDataType.EInteger8
            || soeEntry.Value.Type == EcEniSoeOdDataType.EInteger16
            || soeEntry.Value.Type == EcEniSoeOdDataType.EInteger24
            || soeEntry.Value.Type == EcEniSoeOdDataType.EInteger32
            || soeEntry.Value.Type == EcEniSoeOdDataType.EInteger40
            || soeEntry.Value.Type == EcEniSoeOdDataType.EInteger48
            || soeEntry.Value.Type == EcEniSoeOdDataType.EInteger56
            || soeEntry.Value.Type == EcEniSoeOdDataType.EInteger64)
            {
                // SoE integers always get the hex suffix, whatever the smart-conversion switch
                // says.
                if (soeEntry.Value.Type == EcEniSoeOdDataType.EInteger8) return String.Format("{0} (0x{1:X2})", soeEntry.Value.Int8Value, soeEntry.Value.Int8Value);
                if (soeEntry.Value.Type == EcEniSoeOdDataType.EInteger16) return String.Format("{0} (0x{1:X2})", soeEntry.Value.Int16Value, soeEntry.Value.Int16Value);
                if (soeEntry.Value.Type == EcEniSoeOdDataType.EInteger24 || soeEntry.Value.Type == EcEniSoeOdDataType.EInteger32) return String.Format("{0} (0x{1:X2})", soeEntry.Value.Int32Value, soeEntry.Value.Int32Value);
                if (soeEntry.Value.Type == EcEniSoeOdDataType.EInteger40 || soeEntry.Value.Type == EcEniSoeOdDataType.EInteger48 ||
                    soeEntry.Value.Type == EcEniSoeOdDataType.EInteger56 || soeEntry.Value.Type == EcEniSoeOdDataType.EInteger64) return String.Format("{0} (0x{1:X2})", soeEntry.Value.Int64Value, soeEntry.Value.Int64Value);

                // is this code ever used? EC-OD will return an integer value in any case
                string valueStr = soeEntry.Value.ToString();
                Int64 newValue = Int64.Parse(valueStr);
                return String.Format("{0} (0x{1:X2})", valueStr, newValue);
            }

            // any unsigned data type
            if (soeEntry.Value.Type == EcEniSoeOdDataType.EUnsigned8
            || soeEntry.Value.Type == EcEniSoeOdDataType.EUnsigned16
            || soeEntry.Value.Type == EcEniSoeOdDataType.EUnsigned24
            || soeEntry.Value.Type == EcEniSoeOdDataType.EUnsigned32
            || soeEntry.Value.Type == EcEniSoeOdDataType.EUnsigned40
            || soeEntry.Value.Type == EcEniSoeOdDataType.EUnsigned48
            || soeEntry.Value.Type == EcEniSoeOdDataType.EUnsigned56
            || soeEntry.Value.Type == EcEniSoeOdDataType.EUnsigned64
            || soeEntry.Value.Type == EcEniSoeOdDataType.EByte
            || soeEntry.Value.Type == EcEniSoeOdDataType.EWord
            || soeEntry.Value.Type == EcEniSoeOdDataType.EDword
            || soeEntry.Value.Type == EcEniSoeOdDataType.EBitArr8
            || soeEntry.Value.Type == EcEniSoeOdDataType.EBitArr16
            || soeEntry.Value.Type == EcEniSoeOdDataType.EBitArr32)
            {
                // is this code ever used? EC-OD will return an integer value in any case
                string valueStr = soeEntry.Value.ToString();
                UInt64 newValue = UInt64.Parse(valueStr);
                return String.Format("{0} (0x{1:X2})", valueStr, newValue);
            }

            if (soeEntry.Value.Type == EcEniSoeOdDataType.EVisibleString || soeEntry.Value.Type == EcEniSoeOdDataType.EUnicodeString)
            {
                // CoE OD already handles termination null -> no call of Replace() needed
                return soeEntry.ConvertMasterString(soeEntry.Value.RawValue, soeEntry.Value.Type == EcEniSoeOdDataType.EUnicodeString);
            }

            if (soeEntry.Value.Type >= EcEniSoeOdDataType.EByte && soeEntry.Value.Type <= EcEniSoeOdDataType.EBit8)
            {
                var bitValue = soeEntry.Value.Uint8Value;
                return String.Format("{0} (0x{1:X2})", bitValue, bitValue);
            }

            if (soeEntry.Value.Type == EcEniSoeOdDataType.EOctetString || soeEntry.Value.Type == EcEniSoeOdDataType.EArrayOfInteger8
            || soeEntry.Value.Type == EcEniSoeOdDataType.EArrayOfInteger16 || soeEntry.Value.Type == EcEniSoeOdDataType.EArrayOfInteger32
            || soeEntry.Value.Type == EcEniSoeOdDataType.EArrayOfUnsigned32)
            {
                var silBytes = soeEntry.Value.RawValue;
                string hexBytes = "";
                foreach (var hexByte in silBytes)
                {
                    hexBytes += hexByte.ToString("X2");
                    hexBytes += " ";
                }
                return hexBytes.Trim();
            }

            // convert any array/byte[] with the string representation of a byte and it's ASCII conversion(!?),
            // this is not expected by the user, so use a special conversion for this case...
            if (soeEntry.Value.ToString().StartsWith("System.Byte"))
            { // some "magic knowledge"...
                var silBytes = soeEntry.Value.RawValue;
                string hexBytes = "";
                foreach (var hexByte in silBytes)
                {
                    hexBytes += hexByte.ToString("X2");
                    hexBytes += " ";
                }
                return hexBytes.Trim();
            }

            // convert other types with the default ToString() function
            return soeEntry.Value.ToString();
        }

        /// <summary>
        /// Converts a CoE OD enum value data into a string representation.
        /// </summary>
        /// <param name="value">The data to convert</param>
        /// <param name="enumValues">the list of possible enum values</param>
        /// <returns>The string representation</returns>
        private static string ConvertEnumValueToString(int value, IEnumerable<EcEniCoeOdEnumConstant> enumValues)
        {
            // Matches on the stored numeric value and returns that constant's name. If nothing
            // matches, the number itself is shown as decimal text.
            foreach (var enumValue in enumValues)
            {
                if (enumValue.Value == value)
                {
                    return enumValue.Name;
                }
            }
            return value.ToString();
        }

        /// <summary>
        /// Converts a SoE OD enum value data into a string representation.
        /// </summary>
        /// <param name="value">The data to convert</param>
        /// <param name="enumValues">the list of possible enum values</param>
        /// <returns>The string representation</returns>
        private static string ConvertEnumValueToString(int value, IEnumerable<EcEniSoeOdEnumConstant> enumValues)
        {
            foreach (var enumValue in enumValues)
            {
                if (enumValue.Value == value)
                {
                    return enumValue.Name;
                }
            }
            return value.ToString();
        }

        #endregion

        #region Create New Values

        /// <summary>
        /// Convert new string or object value into EcEniCoeOdValue
        /// </summary>
        /// <param name="value">EcEniCoeOdValue</param>
        /// <returns>string</returns>
        public static string ConvertCoeOdEntryToStringForInitCmds(EcEniCoeOdEntry coeEntry, EcEniCoeOdValue coeOdValue)
        {
            if (Logger.InternalError.Assert(coeOdValue != null, "EcTypeConverter.ConvertCoeOdEntryToStringForInitCmds: coeOdValue is null!"))
                return null;

            if (coeEntry == null)
            {
                return null;
            }

            if (coeEntry.Value.Type == EcEniCoeOdDataType.EBoolean || coeEntry.Value.Type == EcEniCoeOdDataType.EBit)
            {
                // there are no enum constants for boolean values!
                return ConvertEnumValueToString(coeOdValue.BooleanValue ? 1 : 0, BoolConstants);
            }

            if (coeEntry.CoeOdEnumDescription != null)
            {
                var coeOdEnumConstants = coeEntry.CoeOdEnumDescription.Constants;
                long coeValue;

                if (coeOdEnumConstants.Count <= 0xFF)
                {
                    coeValue = coeOdValue.Uint8Value;
                }
                else if (coeOdEnumConstants.Count <= 0xFFFF)
                {
                    coeValue = coeOdValue.Uint16Value;
                }
                else
                {
                    coeValue = coeOdValue.Uint32Value;
                }

                // The 32-bit read is cast to int, so values above Int32.MaxValue wrap negative
                // before the match.
                return ConvertEnumValueToString((int)coeValue, coeOdEnumConstants);
            }

            if (coeEntry.Value.Type == EcEniCoeOdDataType.EOctetString || coeEntry.Value.Type == EcEniCoeOdDataType.EArrayOfInteger8
            || coeEntry.Value.Type == EcEniCoeOdDataType.EArrayOfInteger16 || coeEntry.Value.Type == EcEniCoeOdDataType.EArrayOfInteger32
            || coeEntry.Value.Type == EcEniCoeOdDataType.EArrayOfUnsigned32)
            {
                // convert byte array into string, used in timing editor
                return ConvertByteArrayToString(coeOdValue.RawValue);
            }

            if (coeEntry.Value.Type == EcEniCoeOdDataType.EVisibleString)
            {
                // Strips every embedded NUL, including the "\0" that UpdateStringValue stores for
                // an empty string. An empty string written there therefore shows as "".
                return coeOdValue.AsciiStringValue != null ? coeOdValue.AsciiStringValue.Replace("\0", string.Empty) : "";
            }

            // numeric values or anything else which is not further specified above:
            // here we should try the default conversion from EcEniCoeOdValue, works for most of the data types, other types could be added...
            return coeOdValue.ToString();
        }

        /// <summary>
        /// Convert new string or object value into EcEniSoeOdValue
        /// </summary>
        /// <param name="soeEntry">SOE OD entry</param>
        /// <returns>string</returns>
        public static string ConvertSoeOdEntryToStringForInitCmds(EcEniSoeOdObject soeEntry, EcEniSoeOdValue soeOdValue)
        {
            if (Logger.InternalError.Assert(soeOdValue != null, "EcTypeConverter.ConvertSoeOdEntryToStringForInitCmds: soeOdValue is null!"))
                return null;

            if (soeEntry == null)
            {
                return null;
            }

            if (soeEntry.Value.Type == EcEniSoeOdDataType.EBoolean || soeEntry.Value.Type == EcEniSoeOdDataType.EBit)
            {
                // there are no enum constants for boolean values!
                return ConvertEnumValueToString(soeOdValue.BooleanValue ? 1 : 0, BoolConstants);
            }

            if (soeEntry.SoeOdEnumDescription != null)
            {
                var soeOdEnumConstants = soeEntry.SoeOdEnumDescription.Constants;
                long soeValue;

                if (soeOdEnumConstants.Count <= 0xFF)
                {
                    soeValue = soeOdValue.Uint8Value;
                }
                else if (soeOdEnumConstants.Count <= 0xFFFF)
                {
                    soeValue = soeOdValue.Uint16Value;
                }
                else
                {
                    soeValue = soeOdValue.Uint32Value;
                }

                return ConvertEnumValueToString((int)soeValue, soeOdEnumConstants);
            }

            if (soeEntry.Value.Type == EcEniSoeOdDataType.EOctetString || soeEntry.Value.Type == EcEniSoeOdDataType.EArrayOfInteger8
            || soeEntry.Value.Type == EcEniSoeOdDataType.EArrayOfInteger16 || soeEntry.Value.Type == EcEniSoeOdDataType.EArrayOfInteger32
            || soeEntry.Value.Type == EcEniSoeOdDataType.EArrayOfUnsigned32)
            {
                // convert byte array into string, used in timing editor
                return ConvertByteArrayToString(soeOdValue.RawValue);
            }

            if (soeEntry.Value.Type == EcEniSoeOdDataType.EVisibleString)
            {
                // Removes NULs the same way as the CoE version, so an empty string written by
                // UpdateStringValue shows as "".
                return soeOdValue.AsciiStringValue != null ? soeOdValue.AsciiStringValue.Replace("\0", string.Empty) : "";
            }

            // numeric values or anything else which is not further specified above:
            // here we should try the default conversion from EcEniSoeOdValue, works for most of the data types, other types could be added...
            return soeOdValue.ToString();
        }

        /// <summary>
        /// Converts the specified CoE OD object value to data type string
        /// </summary>
        /// <param name="coeEntry">The entry to convert</param>
        /// <returns>The type string of the value</returns>
        public static string ConvertCoeOdEntryToType(EcEniCoeOdEntry coeEntry)
        {
            if (coeEntry == null)
            {
                return "";
            }

            if (coeEntry.CoeOdEnumDescription != null)
            {
                return "ENUM";
            }

            // Get a nice name in our terminology
            if (coeEntry.Value != null)
            {
                // Element counts come from BitSize. A 64-bit visible string gives length 8, a
                // 64-bit unicode string gives 4 characters (2 bytes each), and a 64-bit array of
                // 32-bit items gives 2.
                if (coeEntry.Value.Type == EcEniCoeOdDataType.EVisibleString || coeEntry.Value.Type == EcEniCoeOdDataType.EOctetString || coeEntry.Value.Type == EcEniCoeOdDataType.EArrayOfInteger8)
                {
                    // AoE octet / visible string
                    return EcEniCoeOdDataTypeHelper.GetName(coeEntry.Value.Type, (int)coeEntry.BitSize / 8);
                }
                if (coeEntry.Value.Type == EcEniCoeOdDataType.EUnicodeString || coeEntry.Value.Type == EcEniCoeOdDataType.EArrayOfInteger16)
                {
                    // AoE unicode / visible string
                    return EcEniCoeOdDataTypeHelper.GetName(coeEntry.Value.Type, (int)coeEntry.BitSize / 8 / 2);
                }
                if (coeEntry.Value.Type == EcEniCoeOdDataType.EArrayOfInteger32 || coeEntry.Value.Type == EcEniCoeOdDataType.EArrayOfUnsigned32)
                {
                    // AoE / UoE array of unsigned
                    return EcEniCoeOdDataTypeHelper.GetName(coeEntry.Value.Type, (int)coeEntry.BitSize / 8 / 4);
                }
            }

            // Oh, well, it doesn't fit, let's return the name of the master parameter
            return coeEntry.Value != null ? EcEniCoeOdDataTypeHelper.GetName(coeEntry.Value.Type, 0) : "";
        }

        /// <summary>
        /// Updates the given value of a CoE OD entry with the given raw value and throws an exception if it couldn't cast it into the
        /// data type of the entry
        /// </summary>
        /// <param name="coeOdEntry">The object that will receive the new value</param>
        /// <param name="valueToWrite">The value to write that will replace the object's value</param>
        /// <returns>A new EcEniCoeOdValue, null if failed</returns>
        private static EcEniCoeOdValue UpdateNumberValue(EcEniCoeOdEntry coeOdEntry, object valueToWrite)
        {
            // A fresh value with the entry's type. The entry itself is never changed here; the
            // caller decides whether to store the result.
            var result = new EcEniCoeOdValue
            {
                // same type as the entry
                Type = coeOdEntry.Value.Type
            };

            bool success = false;

            // byte, word, dword
            if (coeOdEntry.Value.Type >= EcEniCoeOdDataType.EByte && coeOdEntry.Value.Type <= EcEniCoeOdDataType.EDword)
            {
                if (coeOdEntry.Value.Type == EcEniCoeOdDataType.EByte)
                {
                    // Convert.ToByte and the other Convert calls throw FormatException on text
                    // that is not a number and OverflowException on out-of-range numbers.
                    // CreateNewCoeOdValue turns both into null.
                    success = result.SetUint(Convert.ToByte(valueToWrite), 1);
                }
                if (coeOdEntry.Value.Type == EcEniCoeOdDataType.EWord)
                {
                    success = result.SetUint(Convert.ToUInt16(valueToWrite), 2);
                }
                if (coeOdEntry.Value.Type == EcEniCoeOdDataType.EDword)
                {
                    success = result.SetUint(Convert.ToUInt32(valueToWrite), 4);
                }
            }

            // unsigned
            if (coeOdEntry.Value.Type >= EcEniCoeOdDataType.EUnsigned8 && coeOdEntry.Value.Type <= EcEniCoeOdDataType.ETimeDifference)
            {
                if (coeOdEntry.Value.Type == EcEniCoeOdDataType.EUnsigned8)
                {
                    success = result.SetUint(Convert.ToByte(valueToWrite), 1);
                }
                if (coeOdEntry.Value.Type == EcEniCoeOdDataType.EUnsigned16)
                {
                    success = result.SetUint(Convert.ToUInt16(valueToWrite), 2);
                }
                // 24-bit values are stored in 4 bytes and the 40- to 56-bit values in 8. The
                // storage width is the next native size, not the declared bit count.
                if (coeOdEntry.Value.Type == EcEniCoeOdDataType.EUnsigned24 || coeOdEntry.Value.Type == EcEniCoeOdDataType.EUnsigned32)
                {
                    success = result.SetUint(Convert.ToUInt32(valueToWrite), 4);
                }
                if (coeOdEntry.Value.Type == EcEniCoeOdDataType.EUnsigned40 || coeOdEntry.Value.Type == EcEniCoeOdDataType.EUnsigned48 || coeOdEntry.Value.Type == EcEniCoeOdDataType.EUnsigned56
                    || coeOdEntry.Value.Type == EcEniCoeOdDataType.EUnsigned64 || coeOdEntry.Value.Type == EcEniCoeOdDataType.ETimeOfDay || coeOdEntry.Value.Type == EcEniCoeOdDataType.ETimeDifference)
                {
                    success = result.SetUint(Convert.ToUInt64(valueToWrite), 8);
                }
            }

            if (coeOdEntry.Value.Type >= EcEniCoeOdDataType.EBitArr8 && coeOdEntry.Value.Type <= EcEniCoeOdDataType.EBitArr32)
            {
                if (coeOdEntry.Value.Type == EcEniCoeOdDataType.EBitArr8)
                {
                    success = result.SetUint(Convert.ToByte(valueToWrite), 1);
                }
                if (coeOdEntry.Value.Type == EcEniCoeOdDataType.EBitArr16)
                {
                    success = result.SetUint(Convert.ToUInt16(valueToWrite), 2);
                }
                if (coeOdEntry.Value.Type == EcEniCoeOdDataType.EBitArr32)
                {
                    success = result.SetUint(Convert.ToUInt32(valueToWrite), 4);
                }
            }

            if (coeOdEntry.Value.Type >= EcEniCoeOdDataType.EInteger8 && coeOdEntry.Value.Type <= EcEniCoeOdDataType.EInteger64)
            {
                if (coeOdEntry.Value.Type == EcEniCoeOdDataType.EInteger8)
                {
                    success = result.SetInt(Convert.ToSByte(valueToWrite), 1);
                }
                if (coeOdEntry.Value.Type == EcEniCoeOdDataType.EInteger16)
                {
                    success = result.SetInt(Convert.ToInt16(valueToWrite), 2);
                }
                if (coeOdEntry.Value.Type == EcEniCoeOdDataType.EInteger24 || coeOdEntry.Value.Type == EcEniCoeOdDataType.EInteger32)
                {
                    success = result.SetInt(Convert.ToInt32(valueToWrite), 4);
                }
                if (coeOdEntry.Value.Type == EcEniCoeOdDataType.EInteger40 || coeOdEntry.Value.Type == EcEniCoeOdDataType.EInteger48 ||
                    coeOdEntry.Value.Type == EcEniCoeOdDataType.EInteger56 || coeOdEntry.Value.Type == EcEniCoeOdDataType.EInteger64)
                {
                    success = result.SetInt(Convert.ToInt64(valueToWrite), 8);
                }
            }

            if (coeOdEntry.Value.Type == EcEniCoeOdDataType.EReal32 || coeOdEntry.Value.Type == EcEniCoeOdDataType.EReal64)
            {
                if (coeOdEntry.Value.Type == EcEniCoeOdDataType.EReal32)
                {
                    if (valueToWrite is Single)
                    {
                        result.Real32Value = (Single)valueToWrite;
                        success = true;
                    }
                    else
                    {
                        Single newVal;
                        // Text is parsed with the current culture. Whether "1.5" or "1,5" is
                        // accepted depends on the machine's settings.
                        if (Single.TryParse(valueToWrite.ToString(), out newVal))
                        {
                            result.Real32Value = newVal;
                            success = true;
                        }
                    }
                }
                if (coeOdEntry.Value.Type == EcEniCoeOdDataType.EReal64)
                {
                    if (valueToWrite is Double)
                    {
                        result.Real64Value = (Double)valueToWrite;
                        success = true;
                    }
                    else
                    {
                        Double newVal;
                        if (Double.TryParse(valueToWrite.ToString(), out newVal))
                        {
                            result.Real64Value = newVal;
                            success = true;
                        }
                    }
                }
            }

            if (coeOdEntry.Value.Type >= EcEniCoeOdDataType.EBit1 && coeOdEntry.Value.Type <= EcEniCoeOdDataType.EBit8)
            {
                byte wantedValue = Convert.ToByte(valueToWrite);
                bool valid = false;
                // Each bit-field width caps the value at 2^n - 1. For example, EBit3 accepts 0..7,
                // so a value of 8 gives null. EBit8's check of 255 always passes for a byte.
                if (coeOdEntry.Value.Type == EcEniCoeOdDataType.EBit1 && wantedValue <= 1) valid = true;
                else if (coeOdEntry.Value.Type == EcEniCoeOdDataType.EBit2 && wantedValue <= 3) valid = true;
                else if (coeOdEntry.Value.Type == EcEniCoeOdDataType.EBit3 && wantedValue <= 7) valid = true;
                else if (coeOdEntry.Value.Type == EcEniCoeOdDataType.EBit4 && wantedValue <= 15) valid = true;
                else if (coeOdEntry.Value.Type == EcEniCoeOdDataType.EBit5 && wantedValue <= 31) valid = true;
                else if (coeOdEntry.Value.Type == EcEniCoeOdDataType.EBit6 && wantedValue <= 63) valid = true;
                else if (coeOdEntry.Value.Type == EcEniCoeOdDataType.EBit7 && wantedValue <= 127) valid = true;
                else if (coeOdEntry.Value.Type == EcEniCoeOdDataType.EBit8 && wantedValue <= 255) valid = true;
                if (valid)
                    success = result.SetUint(wantedValue, 1);
            }

            // Null means no branch matched the type or the value did not fit. Callers treat null
            // as "conversion failed".
            return success ? result : null;
        }

        /// <summary>
        /// Updates the given value of a SoE OD entry with the given raw value and throws an exception if it couldn't cast it into the
        /// data type of the entry
        /// </summary>
        /// <param name="soeOdEntry">The object that will receive the new value</param>
        /// <param name="valueToWrite">The value to write that will replace the object's value</param>
        /// <returns>A new EcEniCoeOdValue, null if failed</returns>
        private static EcEniSoeOdValue UpdateNumberValue(EcEniSoeOdObject soeOdEntry, object valueToWrite)
        {
            var result = new EcEniSoeOdValue
            {
                // same type as the entry
                Type = soeOdEntry.Value.Type
            };

            bool success = false;

            // byte, word, dword
            if (soeOdEntry.Value.Type >= EcEniSoeOdDataType.EByte && soeOdEntry.Value.Type <= EcEniSoeOdDataType.EDword)
            {
                if (soeOdEntry.Value.Type == EcEniSoeOdDataType.EByte)
                {
                    success = result.SetUint(Convert.ToByte(valueToWrite), 1);
                }
                if (soeOdEntry.Value.Type == EcEniSoeOdDataType.EWord)
                {
                    success = result.SetUint(Convert.ToUInt16(valueToWrite), 2);
                }
                if (soeOdEntry.Value.Type == EcEniSoeOdDataType.EDword)
                {
                    success = result.SetUint(Convert.ToUInt32(valueToWrite), 4);
                }
            }

            // unsigned
            if (soeOdEntry.Value.Type >= EcEniSoeOdDataType.EUnsigned8 && soeOdEntry.Value.Type <= EcEniSoeOdDataType.EUnsigned64)
            {
                if (soeOdEntry.Value.Type == EcEniSoeOdDataType.EUnsigned8)
                {
                    success = result.SetUint(Convert.ToByte(valueToWrite), 1);
                }
                if (soeOdEntry.Value.Type == EcEniSoeOdDataType.EUnsigned16)
                {
                    success = result.SetUint(Convert.ToUInt16(valueToWrite), 2);
                }
                if (soeOdEntry.Value.Type == EcEniSoeOdDataType.EUnsigned24 || soeOdEntry.Value.Type == EcEniSoeOdDataType.EUnsigned32)
                {
                    success = result.SetUint(Convert.ToUInt32(valueToWrite), 4);
                }
                if (soeOdEntry.Value.Type == EcEniSoeOdDataType.EUnsigned40 || soeOdEntry.Value.Type == EcEniSoeOdDataType.EUnsigned48 || soeOdEntry.Value.Type == EcEniSoeOdDataType.EUnsigned56
                    || soeOdEntry.Value.Type == EcEniSoeOdDataType.EUnsigned64)
                {
                    success = result.SetUint(Convert.ToUInt64(valueToWrite), 8);
                }
            }

            if (soeOdEntry.Value.Type >= EcEniSoeOdDataType.EBitArr8 && soeOdEntry.Value.Type <= EcEniSoeOdDataType.EBitArr32)
            {
                if (soeOdEntry.Value.Type == EcEniSoeOdDataType.EBitArr8)
                {
                    success = result.SetUint(Convert.ToByte(valueToWrite), 1);
                }
                if (soeOdEntry.Value.Type == EcEniSoeOdDataType.EBitArr16)
                {
                    success = result.SetUint(Convert.ToUInt16(valueToWrite), 2);
                }
                if (soeOdEntry.Value.Type == EcEniSoeOdDataType.EBitArr32)
                {
                    success = result.SetUint(Convert.ToUInt32(valueToWrite), 4);
                }
            }

            if (soeOdEntry.Value.Type >= EcEniSoeOdDataType.EInteger8 && soeOdEntry.Value.Type <= EcEniSoeOdDataType.EInteger64)
            {
                if (soeOdEntry.Value.Type == EcEniSoeOdDataType.EInteger8)
                {
                    success = result.SetInt(Convert.ToSByte(valueToWrite), 1);
                }
                if (soeOdEntry.Value.Type == EcEniSoeOdDataType.EInteger16)
                {
                    success = result.SetInt(Convert.ToInt16(valueToWrite), 2);
                }
                if (soeOdEntry.Value.Type == EcEniSoeOdDataType.EInteger24 || soeOdEntry.Value.Type == EcEniSoeOdDataType.EInteger32)
                {
                    success = result.SetInt(Convert.ToInt32(valueToWrite), 4);
                }
                if (soeOdEntry.Value.Type == EcEniSoeOdDataType.EInteger40 || soeOdEntry.Value.Type == EcEniSoeOdDataType.EInteger48 ||
                    soeOdEntry.Value.Type == EcEniSoeOdDataType.EInteger56 || soeOdEntry.Value.Type == EcEniSoeOdDataType.EInteger64)
                {
                    success = result.SetInt(Convert.ToInt64(valueToWrite), 8);
                }
            }

            if (soeOdEntry.Value.Type == EcEniSoeOdDataType.EReal32 || soeOdEntry.Value.Type == EcEniSoeOdDataType.EReal64)
            {
                if (soeOdEntry.Value.Type == EcEniSoeOdDataType.EReal32)
                {
                    if (valueToWrite is Single)
                    {
                        result.Real32Value = (Single)valueToWrite;
                        success = true;
                    }
                    else
                    {
                        Single newVal;
                        if (Single.TryParse(valueToWrite.ToString(), out newVal))
                        {
                            result.Real32Value = newVal;
                            success = true;
                        }
                    }
                }
                if (soeOdEntry.Value.Type == EcEniSoeOdDataType.EReal64)
                {
                    if (valueToWrite is Double)
                    {
                        result.Real64Value = (Double)valueToWrite;
                        success = true;
                    }
                    else
                    {
                        Double newVal;
                        if (Double.TryParse(valueToWrite.ToString(), out newVal))
                        {
                            result.Real64Value = newVal;
                            success = true;
                        }
                    }
                }
            }

            if (soeOdEntry.Value.Type >= EcEniSoeOdDataType.EBit1 && soeOdEntry.Value.Type <= EcEniSoeOdDataType.EBit8)
            {
                byte wantedValue = Convert.ToByte(valueToWrite);
                bool valid = false;
                if (soeOdEntry.Value.Type == EcEniSoeOdDataType.EBit1 && wantedValue <= 1) valid = true;
                else if (soeOdEntry.Value.Type == EcEniSoeOdDataType.EBit2 && wantedValue <= 3) valid = true;
                else if (soeOdEntry.Value.Type == EcEniSoeOdDataType.EBit3 && wantedValue <= 7) valid = true;
                else if (soeOdEntry.Value.Type == EcEniSoeOdDataType.EBit4 && wantedValue <= 15) valid = true;
                else if (soeOdEntry.Value.Type == EcEniSoeOdDataType.EBit5 && wantedValue <= 31) valid = true;
                else if (soeOdEntry.Value.Type == EcEniSoeOdDataType.EBit6 && wantedValue <= 63) valid = true;
                else if (soeOdEntry.Value.Type == EcEniSoeOdDataType.EBit7 && wantedValue <= 127) valid = true;
                else if (soeOdEntry.Value.Type == EcEniSoeOdDataType.EBit8 && wantedValue <= 255) valid = true;
                if (valid)
                    success = result.SetUint(wantedValue, 1);
            }

            return success ? result : null;
        }

        /// <summary>
        /// Updates the given string value of a CoE OD entry
        /// </summary>
        /// <param name="coeOdEntry">The object that will receive the new value</param>
        /// <param name="valueToWrite">The value to write that will replace the object's value</param>
        /// <returns>A new EcEniCoeOdValue, null if failed</returns>
        private static EcEniCoeOdValue UpdateStringValue(EcEniCoeOdEntry coeOdEntry, object valueToWrite)
        {
            var result = new EcEniCoeOdValue();

            result.Type = coeOdEntry.Value.Type;
            var isSuccessful = false;

            // ASCII string
            if (coeOdEntry.Value.Type == EcEniCoeOdDataType.EVisibleString)
            {
                // The cast expects a string. Any other object type throws InvalidCastException
                // here rather than returning null.
                result.AsciiStringValue = (String)valueToWrite;
                // set default termination character if we get the empty string
                if (result.AsciiStringValue.Length == 0)
                    result.AsciiStringValue = "\0";
                isSuccessful = true;
            }

            // Unicode string
            if (coeOdEntry.Value.Type == EcEniCoeOdDataType.EUnicodeString)
            {
                result.UnicodeStringValue = (String)valueToWrite;
                isSuccessful = true;
            }

            // byte array
            if (coeOdEntry.Value.Type == EcEniCoeOdDataType.EOctetString || coeOdEntry.Value.Type == EcEniCoeOdDataType.EArrayOfInteger8
            || coeOdEntry.Value.Type == EcEniCoeOdDataType.EArrayOfInteger16 || coeOdEntry.Value.Type == EcEniCoeOdDataType.EArrayOfInteger32
            || coeOdEntry.Value.Type == EcEniCoeOdDataType.EArrayOfUnsigned32)
            {
                // Convert byte[] to hexstring
                var rawBytes = new byte[coeOdEntry.BitSize / 8];
                var noNumber = false;

                string strbytes = "";

                var byteCount = (uint)0;

                byte[] testbyte = valueToWrite as byte[];
                if (testbyte != null)
                {
                    strbytes = ConvertByteArrayToString(testbyte);
                }
                // Only one of the two casts can succeed. A byte[] is first turned into "AA BB"
                // text, so both input forms go through the same parsing.
                string teststr = valueToWrite as string;
                if (teststr != null)
                {
                    strbytes = teststr;
                }
                foreach (string s in strbytes.Trim().Split(' '))
                {
                    // Skips the empty tokens that Split makes from runs of spaces, so "12  34" is
                    // read as two bytes.
                    if (s.Length <= 0)
                    {
                        continue;
                    }
                    int value;
                    try
                    {
                        // Base 16 accepts an optional "0x" prefix. Eight-digit values such as
                        // "FFFFFFFF" come back negative, and the range check below rejects them.
                        value = Convert.ToInt32(s, 16);
                    }
                    catch (FormatException)
                    {
                        noNumber = true;
                        break;
                    }

                    if (value < 0 || value > 0xFF || byteCount >= rawBytes.Length)
                    {
                        noNumber = true;
                        break;
                    }
                    // Passes the value through its decimal text. For example, 0xAB is parsed from
                    // "171" into byte 171.
                    rawBytes[byteCount++] = byte.Parse(value.ToString());
                }
                // Any bad token drops the whole input, so nothing is half-written.
                if (!noNumber)
                {
                    result.RawValue = rawBytes;
                    isSuccessful = true;
                }
            }

            return isSuccessful ? result : null;
        }

        /// <summary>
        /// Updates the given string value of a SoE OD entry
        /// </summary>
        /// <param name="soeOdEntry">The object that will receive the new value</param>
        /// <param name="valueToWrite">The value to write that will replace the object's value</param>
        /// <returns>A new EcEniSoeOdValue, null if failed</returns>
        private static EcEniSoeOdValue UpdateStringValue(EcEniSoeOdObject soeOdEntry, object valueToWrite)
        {
            var result = new EcEniSoeOdValue();

            result.Type = soeOdEntry.Value.Type;
            var isSuccessful = false;

            // ASCII string
            if (soeOdEntry.Value.Type == EcEniSoeOdDataType.EVisibleString)
            {
                result.AsciiStringValue = (String)valueToWrite;
                // set default termination character if we get the empty string
                if (result.AsciiStringValue.Length == 0)
                    result.AsciiStringValue = "\0";
                isSuccessful = true;
            }

            // Unicode string
            if (soeOdEntry.Value.Type == EcEniSoeOdDataType.EUnicodeString)
            {
                result.UnicodeStringValue = (String)valueToWrite;
                isSuccessful = true;
            }

            // byte array
            if (soeOdEntry.Value.Type == EcEniSoeOdDataType.EOctetString || soeOdEntry.Value.Type == EcEniSoeOdDataType.EArrayOfInteger8
            || soeOdEntry.Value.Type == EcEniSoeOdDataType.EArrayOfInteger16 || soeOdEntry.Value.Type == EcEniSoeOdDataType.EArrayOfInteger32
            || soeOdEntry.Value.Type == EcEniSoeOdDataType.EArrayOfUnsigned32)
            {
                // Convert byte[] to hexstring
                var rawBytes = new byte[soeOdEntry.BitSize / 8];
                var noNumber = false;

                string strbytes = "";

                var byteCount = (uint)0;

                byte[] testbyte = valueToWrite as byte[];
                if (testbyte != null)
                {
                    strbytes = ConvertByteArrayToString(testbyte);
                }
                string teststr = valueToWrite as string;
                if (teststr != null)
                {
                    strbytes = teststr;
                }
                foreach (string s in strbytes.Trim().Split(' '))
                {
                    if (s.Length <= 0)
                    {
                        continue;
                    }
                    int value;
                    try
                    {
                        value = Convert.ToInt32(s, 16);
                    }
                    catch (FormatException)
                    {
                        noNumber = true;
                        break;
                    }

                    if (value < 0 || value > 0xFF || byteCount >= rawBytes.Length)
                    {
                        noNumber = true;
                        break;
                    }
                    rawBytes[byteCount++] = byte.Parse(value.ToString());
                }
                if (!noNumber)
                {
                    result.RawValue = rawBytes;
                    isSuccessful = true;
                }
            }

            return isSuccessful ? result : null;
        }

        /// <summary>
        /// Updates the given enum value of a CoE OD entry
        /// </summary>
        /// <param name="coeOdEntry">The object that will receive the new value</param>
        /// <param name="valueToWrite">The value to write that will replace the object's value</param>
        /// <param name="enumValues">List of enum constants</param>
        /// <returns>A new EcEniCoeOdValue, null if failed</returns>
        private static EcEniCoeOdValue UpdateEnumValue(EcEniCoeOdEntry coeOdEntry, List<EcEniCoeOdEnumConstant> enumValues, object valueToWrite)
        {
            var result = new EcEniCoeOdValue();

            result.Type = coeOdEntry.Value.Type;
            var isSuccessful = false;

            // Enum and boolean values must arrive as a boxed Int32 list index. Any other type
            // fails here.
            if (Logger.InternalError.AssertArgument(valueToWrite is Int32, "UpdateEnumValue: valueToWrite has invalid type!"))
                return null;

            // Bool enum
            if ((coeOdEntry.Value.Type == EcEniCoeOdDataType.EBoolean || coeOdEntry.Value.Type == EcEniCoeOdDataType.EBit))
            {
                // An index of 0 means "True" because of the list order. Any other int, including
                // out-of-range values, stores false.
                result.BooleanValue = (int)valueToWrite == 0;
                isSuccessful = true;
            }
            else
            {
                var index = (int)valueToWrite;

                // The index must point into the constant list. A negative or too-large index
                // returns null.
                if (index < 0 || index >= enumValues.Count)
                {
                    return null;
                }

                var enumValue = enumValues[index].Value;
                var needFurtherConversion = true;

                // Try to get the data type's length by the old value
                if (coeOdEntry.Value.RawValue != null && coeOdEntry.Value.RawValue.Length > 0)
                {
                    // The width of the existing raw value wins. A 1-byte value stays 1 byte and a
                    // 3-byte value is rewritten as 4 bytes. Values longer than 4 bytes fall
                    // through to the BitSize rule.
                    if (coeOdEntry.Value.RawValue.Length <= 1)
                    {
                        isSuccessful = result.SetUint(Convert.ToByte(enumValue), 1);
                        needFurtherConversion = false;
                    }
                    else if (coeOdEntry.Value.RawValue.Length <= 2)
                    {
                        isSuccessful = result.SetUint(Convert.ToUInt16(enumValue), 2);
                        needFurtherConversion = false;
                    }
                    else if (coeOdEntry.Value.RawValue.Length <= 4)
                    {
                        isSuccessful = result.SetUint(Convert.ToUInt32(enumValue), 4);
                        needFurtherConversion = false;
                    }
                }
                if (needFurtherConversion)
                {
                    // Try to get the data type's length by the passed bit size (should have the same result)
                    if (coeOdEntry.BitSize != 0)
                    {
                        needFurtherConversion = false;
                        // Widths come from BitSize: up to 8 bits gives 1 byte, up to 16 gives 2,
                        // and anything larger gives 4. For example, 12 bits gives 2 bytes.
                        if (coeOdEntry.BitSize <= 8)
                            isSuccessful = result.SetUint(Convert.ToByte(enumValue), 1);
                        else if (coeOdEntry.BitSize <= 16)
                            isSuccessful = result.SetUint(Convert.ToUInt16(enumValue), 2);
                        else
                            isSuccessful = result.SetUint(Convert.ToUInt32(enumValue), 4);
                    }
                    if (needFurtherConversion)
                    {
                        // Try to get the data type's length by the enum count (should have the same result as bit size)
                        if (enumValues.Count <= 0xFFFF)
                            isSuccessful = result.SetUint(Convert.ToUInt16(enumValue), 2);
                        else
                            isSuccessful = result.SetUint(Convert.ToUInt32(enumValue), 4);
                    }
                }
            }

            return isSuccessful ? result : null;
        }

        /// <summary>
        /// Updates the given enum value of an SoE OD entry
        /// </summary>
        /// <param name="soeOdEntry">The object that will receive the new value</param>
        /// <param name="valueToWrite">The value to write that will replace the object's value</param>
        /// <param name="enumValues">List of enum constants</param>
        /// <returns>A new EcEniCoeOdValue, null if failed</returns>
        private static EcEniSoeOdValue UpdateEnumValue(EcEniSoeOdObject soeOdEntry, List<EcEniSoeOdEnumConstant> enumValues, object valueToWrite)
        {
            var result = new EcEniSoeOdValue();

            result.Type = soeOdEntry.Value.Type;
            var isSuccessful = false;

            if (Logger.InternalError.AssertArgument(valueToWrite is Int32, "UpdateEnumValue: valueToWrite has invalid type!"))
                return null;

            // Bool enum
            if ((soeOdEntry.Value.Type == EcEniSoeOdDataType.EBoolean || soeOdEntry.Value.Type == EcEniSoeOdDataType.EBit))
            {
                result.BooleanValue = (int)valueToWrite == 0;
                isSuccessful = true;
            }
            else
            {
                var index = (int)valueToWrite;

                if (index < 0 || index >= enumValues.Count)
                {
                    return null;
                }

                var enumValue = enumValues[index].Value;
                var needFurtherConversion = true;

                // Try to get the data type's length by the old value
                if (soeOdEntry.Value.RawValue != null && soeOdEntry.Value.RawValue.Length > 0)
                {
                    if (soeOdEntry.Value.RawValue.Length <= 1)
                    {
                        isSuccessful = result.SetUint(Convert.ToByte(enumValue), 1);
                        needFurtherConversion = false;
                    }
                    else if (soeOdEntry.Value.RawValue.Length <= 2)
                    {
                        isSuccessful = result.SetUint(Convert.ToUInt16(enumValue), 2);
                        needFurtherConversion = false;
                    }
                    else if (soeOdEntry.Value.RawValue.Length <= 4)
                    {
                        isSuccessful = result.SetUint(Convert.ToUInt32(enumValue), 4);
                        needFurtherConversion = false;
                    }
                }
                if (needFurtherConversion)
                {
                    // Try to get the data type's length by the passed bit size (should have the same result)
                    if (soeOdEntry.BitSize != 0)
                    {
                        needFurtherConversion = false;
                        if (soeOdEntry.BitSize <= 8)
                            isSuccessful = result.SetUint(Convert.ToByte(enumValue), 1);
                        else if (soeOdEntry.BitSize <= 16)
                            isSuccessful = result.SetUint(Convert.ToUInt16(enumValue), 2);
                        else
                            isSuccessful = result.SetUint(Convert.ToUInt32(enumValue), 4);
                    }
                    if (needFurtherConversion)
                    {
                        // Try to get the data type's length by the enum count (should have the same result as bit size)
                        if (enumValues.Count <= 0xFFFF)
                            isSuccessful = result.SetUint(Convert.ToUInt16(enumValue), 2);
                        else
                            isSuccessful = result.SetUint(Convert.ToUInt32(enumValue), 4);
                    }
                }
            }

            return isSuccessful ? result : null;
        }

        /// <summary>
        /// Convert new string/object value into EcEniCoeOdValue
        /// </summary>
        /// <param name="coeOdEntry">CoE OD entry</param>
        /// <param name="valueToWrite">New value for target conversion</param>
        /// <returns>EcEniCoeOdValue</returns>
        public static EcEniCoeOdValue CreateNewCoeOdValue(EcEniCoeOdEntry coeOdEntry, object valueToWrite)
        {
            // Both arguments are required. The assert logs the problem and returns null instead of
            // throwing.
            if (Logger.InternalError.Assert(coeOdEntry != null, "EcTypeConverter.CreateNewCoeOdValue: coeOdEntry is null!"))
                return null;
            if (Logger.InternalError.Assert(valueToWrite != null, "EcTypeConverter.CreateNewCoeOdValue: valueToWrite is null!"))
                return null;

            List<EcEniCoeOdEnumConstant> enumValues = null;

            if (coeOdEntry.CoeOdEnumDescription != null)
            {
                enumValues = coeOdEntry.CoeOdEnumDescription.Constants;
            }

            // primitive data type
            if (coeOdEntry.Value.Type >= EcEniCoeOdDataType.EByte && coeOdEntry.Value.Type <= EcEniCoeOdDataType.EReal64)
            {
                try
                {
                    return UpdateNumberValue(coeOdEntry, valueToWrite);
                }
                catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                {
                    return null;
                }
            }

            // string data type
            if (coeOdEntry.Value.Type == EcEniCoeOdDataType.EVisibleString
            || coeOdEntry.Value.Type == EcEniCoeOdDataType.EUnicodeString
            || coeOdEntry.Value.Type >= EcEniCoeOdDataType.EBit1 && coeOdEntry.Value.Type <= EcEniCoeOdDataType.EBit8
            || coeOdEntry.Value.Type == EcEniCoeOdDataType.EOctetString || coeOdEntry.Value.Type == EcEniCoeOdDataType.EArrayOfInteger8
            || coeOdEntry.Value.Type == EcEniCoeOdDataType.EArrayOfInteger16 || coeOdEntry.Value.Type == EcEniCoeOdDataType.EArrayOfInteger32
            || coeOdEntry.Value.Type == EcEniCoeOdDataType.EArrayOfUnsigned32)
            {
                return UpdateStringValue(coeOdEntry, valueToWrite);
            }

            // enum values
            if (coeOdEntry.Value.Type == EcEniCoeOdDataType.EBoolean || coeOdEntry.Value.Type == EcEniCoeOdDataType.EBit
            || coeOdEntry.CoeOdEnumDescription != null)
            {
                return UpdateEnumValue(coeOdEntry, enumValues, valueToWrite);
            }

            // everything else is not yet handled
            return null;
        }

        /// <summary>
        /// Convert new string/object value into EcEniSoeOdValue
        /// </summary>
        /// <param name="soeOdEntry">SoE OD entry</param>
        /// <param name="valueToWrite">New value for target conversion</param>
        /// <returns>EcEniSoeOdValue</returns>
        public static EcEniSoeOdValue CreateNewSoeOdValue(EcEniSoeOdObject soeOdEntry, object valueToWrite)
        {
            if (Logger.InternalError.Assert(soeOdEntry != null, "EcTypeConverter.CreateNewSoeOdValue: soeOdEntry is null!"))
                return null;
            if (Logger.InternalError.Assert(valueToWrite != null, "EcTypeConverter.CreateNewSoeOdValue: valueToWrite is null!"))
                return null;

            List<EcEniSoeOdEnumConstant> enumValues = null;

            if (soeOdEntry.SoeOdEnumDescription != null)
            {
                enumValues = soeOdEntry.SoeOdEnumDescription.Constants;
            }

            // primitive data type
            if (soeOdEntry.Value.Type >= EcEniSoeOdDataType.EByte && soeOdEntry.Value.Type <= EcEniSoeOdDataType.EReal64)
            {
                try
                {
                    return UpdateNumberValue(soeOdEntry, valueToWrite);
                }
                catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                {
                    return null;
                }
            }

            // string data type
            if (soeOdEntry.Value.Type == EcEniSoeOdDataType.EVisibleString
            || soeOdEntry.Value.Type == EcEniSoeOdDataType.EUnicodeString
            || soeOdEntry.Value.Type >= EcEniSoeOdDataType.EBit1 && soeOdEntry.Value.Type <= EcEniSoeOdDataType.EBit8
            || soeOdEntry.Value.Type == EcEniSoeOdDataType.EOctetString || soeOdEntry.Value.Type == EcEniSoeOdDataType.EArrayOfInteger8
            || soeOdEntry.Value.Type == EcEniSoeOdDataType.EArrayOfInteger16 || soeOdEntry.Value.Type == EcEniSoeOdDataType.EArrayOfInteger32
            || soeOdEntry.Value.Type == EcEniSoeOdDataType.EArrayOfUnsigned32)
            {
                return UpdateStringValue(soeOdEntry, valueToWrite);
            }

            // enum values
            if (soeOdEntry.Value.Type == EcEniSoeOdDataType.EBoolean || soeOdEntry.Value.Type == EcEniSoeOdDataType.EBit
            || soeOdEntry.SoeOdEnumDescription != null)
            {
                return UpdateEnumValue(soeOdEntry, enumValues, valueToWrite);
            }

            // everything else is not yet handled
            return null;
        }
        #endregion

        #region Helper Functions

        /// <summary>
        /// Converts a string of hex numbers into a byte array.
        /// </summary>
        /// <param name="data">The string to converts (i.e. "DEADBEEF")</param>
        /// <returns>The byte array created by the string's data</returns>
        public static byte[] ConvertStringToByteArrayNoBlanks(string data)
        {
            if (Logger.InternalError.AssertArgument(data != null, "EcTypeConverter.ConvertStringToByteArrayNoBlanks(): data is null!"))
                return null;

            try
            {
                var newStr = "";
                // Splits the text into two-character pairs. For example, "DEADBEEF" becomes "DE AD
                // BE EF ". An odd length makes Substring throw, which returns null.
                for (int i = 0; i < data.Length; i += 2)
                {
                    newStr += data.Substring(i, 2);
                    newStr += " ";
                }
                return ConvertStringToByteArray(newStr);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Converts a string of hex numbers into a byte array.
        /// </summary>
        /// <param name="data">The string to converts (i.e. "DE AD BE EF")</param>
        /// <returns>The byte array created by the string's data</returns>
        public static byte[] ConvertStringToByteArray(string data)
        {
            if (string.IsNullOrEmpty(data))
                return null;

            string[] strings = data.Trim().Split(' ');
            // Split always gives at least one element, so this check never fails once the string
            // is non-empty.
            if (strings.Length > 0)
            {
                var result = new byte[strings.Length];
                for (var i = 0; i < strings.Length; i++)
                {
                    int value;
                    try
                    {
                        // Base 16 also accepts a "0x" prefix. Any token that cannot be parsed,
                        // including an empty one from a double space, makes the whole result null.
                        value = Convert.ToInt32(strings[i], 16);
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                    if (value < 0 || value > 0xFF)
                    {
                        return null;
                    }
                    // Goes through the decimal text of the value. For example, 0x0A is parsed from
                    // "10".
                    result[i] = byte.Parse(value.ToString());
                }
                return result;
            }
            return null;
        }

        /// <summary>
        /// Converts a string of hex numbers into a string of hex numbers (needed by CoE OD method UpdateVariable).
        /// </summary>
        /// <param name="data">The string to converts (i.e. "DE AD BE EF" or "DEADBEEF")</param>
        /// <returns>The converted string (i.e. "DE AD BE EF")</returns>
        public static string ConvertToByteArrayAsString(object data)
        {
            try
            {
                string str = data as string;

                if (str == null)
                    return "";
                if (str.Length > 0)
                {
                    // no-blank string (min string length: "DEAD") or string with blanks
                    byte[] bytes = (str.Length >= 4 && str.IndexOf(' ') == -1) ? ConvertStringToByteArrayNoBlanks(str) : ConvertStringToByteArray(str);

                    if (bytes != null)
                    {
                        return ConvertByteArrayToString(bytes);
                    }
                }
                return "";
            }
            catch (Exception)
            {
                // Every failure gives "", so callers cannot tell bad input from empty input.
                return "";
            }
        }

        #endregion

        #region Convert Values

        /// <summary>
        /// Converts the given string into the new value and create a byte-array-string for using with the CoE OD function UpdateVariable
        /// </summary>
        /// <param name="coeOdObject">The object that will receive the new value</param>
        /// <param name="newValue">The value (as a string!) to convert</param>
        /// <returns>The new raw value as a String, i.e. "DE AD BE EF" or "" if failed or null if a fatal error occurred</returns>
        public static string CoeOdEntryValueToByteArrayString(EcEniCoeOdEntry coeOdObject, object newValue)
        {
            // Null arguments give null. A value that does not convert gives "", matching the
            // return rules in the summary.
            if (Logger.InternalError.Assert(coeOdObject != null, "EcTypeConverter.CoeOdEntryValueToByteArrayString: coeOdObject is null!"))
                return null;
            if (Logger.InternalError.Assert(newValue != null, "EcTypeConverter.CoeOdEntryValueToByteArrayString: newValue is null!"))
                return null;

            EcEniCoeOdValue valueByteArray = CreateNewCoeOdValue(coeOdObject, newValue);
            if (valueByteArray == null)
                return "";
            else
                return ConvertByteArrayToString(valueByteArray.RawValue);
        }

        /// <summary>
        /// Converts the given string into the new value and create a byte-array-string for using with the CoE OD function UpdateVariable
        /// </summary>
        /// <param name="soeOdObject">The object that will receive the new value</param>
        /// <param name="newValue">The value (as a string!) to convert</param>
        /// <returns>The new raw value as a String, i.e. "DE AD BE EF" or "" if failed or null if a fatal error occurred</returns>
        public static string SoeOdEntryValueToByteArrayString(EcEniSoeOdObject soeOdObject, object newValue)
        {
            if (Logger.InternalError.Assert(soeOdObject != null, "EcTypeConverter.SoeOdEntryValueToByteArrayString: soeOdObject is null!"))
                return null;
            if (Logger.InternalError.Assert(newValue != null, "EcTypeConverter.SoeOdEntryValueToByteArrayString: newValue is null!"))
                return null;

            EcEniSoeOdValue valueByteArray = CreateNewSoeOdValue(soeOdObject, newValue);
            if (valueByteArray == null)
                return "";
            else
                return ConvertByteArrayToString(valueByteArray.RawValue);
        }

        /// <summary>
        /// Converts a string into the new value and create the value of a CoE OD entry, based on the value of a string.
        /// </summary>
        /// <param name="coeOdObject">The object that will receive the new value</param>
        /// <param name="newValue">The value (as a string!) to convert</param>
        /// <returns>The new value as an object or false if failed or null if a fatal error occurred</returns>
        public static object CoeOdEntryByteArrayStringToValue(EcEniCoeOdEntry coeOdObject, string newValue)
        {
            // Null arguments return the boxed value false, not null.
            if (Logger.InternalError.Assert(coeOdObject != null, "EcTypeConverter.CoeOdEntryByteArrayStringToValue: coeOdObject is null!"))
                return false;
            if (Logger.InternalError.Assert(newValue != null, "EcTypeConverter.CoeOdEntryByteArrayStringToValue: newValue is null!"))
                return false;

            // The raw bytes are swapped in only for the conversion and then put back, so the entry
            // keeps its old value. Calls on the same entry from other threads would see the
            // temporary bytes.
            byte[] oldValues = coeOdObject.Value.RawValue;

            // Text that is not hex gives a null RawValue, so ConvertCoeOdEntry takes its
            // group-search path and returns a default such as 0 or "".
            coeOdObject.Value.RawValue = ConvertStringToByteArray(newValue);

            object value = ConvertCoeOdEntry(coeOdObject);

            coeOdObject.Value.RawValue = oldValues;
            return value;
        }

        /// <summary>
        /// Converts a string into the new value and create the value of a SoE OD entry, based on the value of a string.
        /// </summary>
        /// <param name="soeOdObject">The object that will receive the new value</param>
        /// <param name="newValue">The value (as a string!) to convert</param>
        /// <returns>The new value as an object or false if failed or null if a fatal error occurred</returns>
        public static object SoeOdEntryByteArrayStringToValue(EcEniSoeOdObject soeOdObject, string newValue)
        {
            if (Logger.InternalError.Assert(soeOdObject != null, "EcTypeConverter.SoeOdEntryByteArrayStringToValue: soeOdObject is null!"))
                return false;
            if (Logger.InternalError.Assert(newValue != null, "EcTypeConverter.SoeOdEntryByteArrayStringToValue: newValue is null!"))
                return false;

            byte[] oldValues = soeOdObject.Value.RawValue;

            soeOdObject.Value.RawValue = ConvertStringToByteArray(newValue);

            object value = ConvertSoeOdEntry(soeOdObject);

            soeOdObject.Value.RawValue = oldValues;
            return value;
        }

        /// <summary>
        /// Converts the given string into the new value and create a new value and creates the new value as a string
        /// </summary>
        /// <param name="coeOdObject">The object that will receive the new value</param>
        /// <param name="newValue">The value (as a string!) to convert</param>
        /// <returns>The new value as a String or "" if failed or null if a fatal error occurred</returns>
        public static string CoeOdEntryValueToString(EcEniCoeOdEntry coeOdObject, object newValue)
        {
            if (Logger.InternalError.Assert(coeOdObject != null, "EcTypeConverter.CoeOdEntryValueToString: coeOdObject is null!"))
                return null;
            if (Logger.InternalError.Assert(newValue != null, "EcTypeConverter.CoeOdEntryValueToString: newValue is null!"))
                return null;

            var valueByteArray = CreateNewCoeOdValue(coeOdObject, newValue);
            if (valueByteArray == null)
                return "";
            else
                return ConvertCoeOdEntryToStringForInitCmds(coeEntry: coeOdObject, coeOdValue: valueByteArray);
        }

        /// <summary>
        /// Converts the given string into the new value and create a new value and creates the new value as a string
        /// </summary>
        /// <param name="soeOdObject">The object that will receive the new value</param>
        /// <param name="newValue">The value (as a string!) to convert</param>
        /// <returns>The new value as a String or "" if failed or null if a fatal error occurred</returns>
        public static string SoeOdEntryValueToString(EcEniSoeOdObject soeOdObject, object newValue)
        {
            if (Logger.InternalError.Assert(soeOdObject != null, "EcTypeConverter.SoeOdEntryValueToString: soeOdObject is null!"))
                return null;
            if (Logger.InternalError.Assert(newValue != null, "EcTypeConverter.SoeOdEntryValueToString: newValue is null!"))
                return null;

            var valueByteArray = CreateNewSoeOdValue(soeOdObject, newValue);
            if (valueByteArray == null)
                return "";
            else
                return ConvertSoeOdEntryToStringForInitCmds(soeEntry: soeOdObject, soeOdValue: valueByteArray);
        }

        /// <summary>
        /// Converts the given string into the new value and create a new value and creates the new value as a string
        /// </summary>
        /// <param name="coeOdObject">The object that will receive the new value</param>
        /// <param name="newValue">The value (as a string!) to convert</param>
        /// <returns>The new value as a String or "" if failed or null if a fatal error occurred</returns>
        public static string CoeOdEntryValueToFormattedString(EcEniCoeOdEntry coeOdObject, object newValue)
        {
            if (Logger.InternalError.Assert(coeOdObject != null, "EcTypeConverter.CoeOdEntryValueToFormattedString: coeOdObject is null!"))
                return null;
            if (Logger.InternalError.Assert(newValue != null, "EcTypeConverter.CoeOdEntryValueToFormattedString: newValue is null!"))
                return null;

            var valueByteArray = CreateNewCoeOdValue(coeOdObject, newValue);
            if (valueByteArray == null)
                return "";
            else
            {
                // The new bytes are swapped in only long enough to reuse the display formatting,
                // and the old bytes are put back afterwards.
                var oldValues = coeOdObject.Value.RawValue;
                coeOdObject.Value.RawValue = valueByteArray.RawValue;
                var result = ConvertCoeOdEntryToString(coeOdObject);
                coeOdObject.Value.RawValue = oldValues;
                return result;
            }
        }

        /// <summary>
        /// Converts the given string into the new value and create a new value and creates the new value as a string
        /// </summary>
        /// <param name="soeOdObject">The object that will receive the new value</param>
        /// <param name="newValue">The value (as a string!) to convert</param>
        /// <returns>The new value as a String or "" if failed or null if a fatal error occurred</returns>
        public static string SoeOdEntryValueToFormattedString(EcEniSoeOdObject soeOdObject, object newValue)
        {
            if (Logger.InternalError.Assert(soeOdObject != null, "EcTypeConverter.SoeOdEntryValueToFormattedString: soeOdObject is null!"))
                return null;
            if (Logger.InternalError.Assert(newValue != null, "EcTypeConverter.SoeOdEntryValueToFormattedString: newValue is null!"))
                return null;

            var valueByteArray = CreateNewSoeOdValue(soeOdObject, newValue);
            if (valueByteArray == null)
                return "";
            else
            {
                var oldValues = soeOdObject.Value.RawValue;
                soeOdObject.Value.RawValue = valueByteArray.RawValue;
                var result = ConvertSoeOdEntryToString(soeOdObject);
                soeOdObject.Value.RawValue = oldValues;
                return result;
            }
        }
        #endregion

        #region Advanced Settings XML

        /// <summary>
        /// Convert number string to ulong
        /// </summary>
        /// <param name="num">The number string to convert (supports 0x prefix)</param>
        /// <param name="signed">Convert to ulong or long(needed for signed types)</param>
        /// <returns>Converted number as ulong</returns>
        public static UInt64 ConvertNum(string num, bool signed = false)
        {
            if (num == null)
                return 0;

            // Only the exact lowercase prefix "0x" switches to hex. "0X10" falls through to the
            // decimal path, fails to parse and yields 0.
            if (num.StartsWith("0x"))
            {
                ulong x;
                if (UInt64.TryParse(num.Replace("0x", ""), System.Globalization.NumberStyles.AllowHexSpecifier, null, out x))
                {
                    return x;
                }
            }
            else
            {
                if (signed)
                {
                    long signedValue;
                    if (Int64.TryParse(num, out signedValue))
                    {
                        // A negative signed value is returned with the same bit pattern. For
                        // example, -2 comes back as 0xFFFFFFFFFFFFFFFE. Callers must cast back to
                        // Int64 to recover the sign.
                        return (ulong)signedValue;
                    }
                    // A failed signed parse gives 0, the same result as a real zero. Callers
                    // cannot tell the two apart.
                    return 0;
                }
                ulong x;
                if (UInt64.TryParse(num, out x))
                {
                    return x;
                }
            }
            return 0;
        }

        /// <summary>
        /// Get specific Bit from Byte
        /// </summary>
        /// <param name="b">Byte as source</param>
        /// <param name="bitNumber">the Bit position(0, 1, 2,....)</param>
        /// <returns></returns>
        public static bool GetBit(byte b, int bitNumber)
        {
            // bitNumber must be between 0 and 7 to hit a real bit. For example, GetBit(0x04, 2) is
            // true.
            return (b & (1 << bitNumber)) != 0;
        }

        /// <summary>
        /// Sets a byte Bit true or false. (original byte could be changed)
        /// </summary>
        /// <param name="target">Byte as target</param>
        /// <param name="bitNumber">the Bit position(0, 1, 2,....)</param>
        /// <param name="value">true or false for this bit</param>
        public static void SetBits(ref byte target, int bitNumber, bool value)
        {
            if (value)
                target |= (byte)(1 << bitNumber);
            else
                target &= (byte)~(1 << bitNumber);
        }

        /// <summary>
        /// Reads a value
        /// </summary>
        /// <param name="itemData">byte array timing object from advanced setting structure</param>
        /// <param name="itemOffset">element offset</param>
        /// <param name="subItemOffset">sub element (bit) offset</param>
        /// <param name="length">number of bits</param>
        /// <param name="type">data type string</param>
        /// <returns>Value of input as string (return 0 on error)</returns>
        public static string ReadItemValueAsString(byte[] itemData, UInt32 itemOffset, UInt32 subItemOffset, UInt32 length, string type)
        {
            var value = ReadItemValue(itemData, itemOffset, subItemOffset, length, type, false);
            return ConvertNumericValueToString(value, length);
        }

        /// <summary>
        /// Converts the specified value to a string representation
        /// </summary>
        /// <param name="value">the value to convert</param>
        /// <param name="bitLength">the length of the value, needed to decide if we use the first or second part of the string: First: XY bits, Second: XY bytes (we assume byte-aligned values)</param>
        /// <param name="useHexFormat">If true, the value will be converted to a hexadecimal string, otherwise to a decimal string (including byte-alignment!)</param>
        private static string ConvertValueToString(object value, UInt32 bitLength, bool useHexFormat)
        {
            if (value is bool)
            {   // convert bool to byte
                // Turns a bool into 1 or 0 so that the hex format below can handle it.
                value = ((bool)value) ? (byte)1 : (byte)0;
            }
            if (useHexFormat)
            {
                // Any value of 8 bits or less is shown as two hex digits. For example, 5 becomes
                // "0x05".
                if (bitLength <= 8)
                    return String.Format("0x{0:X2}", value);
                else
                {
                    if (value is byte)
                        return String.Format("0x{0:X2}", value);
                    if (value is UInt16)
                        return String.Format("0x{0:X4}", value);
                    if (value is UInt32)
                        return String.Format("0x{0:X8}", value);
                    // X8 is only a minimum width, so a 64-bit value longer than 8 digits is
                    // printed in full. For example, 0x1234567890 shows all ten digits.
                    if (value is UInt64)
                        return String.Format("0x{0:X8}", value);
                    if (value is sbyte)
                        return String.Format("0x{0:X2}", value);
                    if (value is Int16)
                        return String.Format("0x{0:X4}", value);
                    if (value is Int32)
                        return String.Format("0x{0:X8}", value);
                    if (value is Int64)
                        return String.Format("0x{0:X8}", value);
                    // A value of another type, such as a hex string, is returned unchanged because
                    // the format ignores X8 for strings.
                    return String.Format("0x{0:X8}", value); // looks like byte1, byte2, byte3, ...., byte -> we show hex
                }
            }
            return value.ToString();
        }

        /// <summary>
        /// Converts the specified value to a string representation
        /// </summary>
        /// <param name="value">the value to convert</param>
        /// <param name="bitLength">the length of the value, needed to decide if we use the first or second part of the string: First: XY bits, Second: XY bytes (we assume byte-aligned values)</param>
        public static string ConvertNumericValueToString(object value, UInt32 bitLength)
        {
            if (Logger.InternalError.Assert(value != null, "EcTypeConverter.ConvertNumericValueToString: value is null!"))
                return null;

            string first = ConvertValueToString(value, bitLength, false);
            string second = ConvertValueToString(value, bitLength, true);
            // Shows decimal and hex together. For example, 300 in 16 bits gives "300 (0x12C)".
            return String.Format("{0} ({1})", first, second);
        }

        /// <summary>
        /// Reads a value
        /// </summary>
        /// <param name="itemData">byte array timing object from advanced setting structure</param>
        /// <param name="itemOffset">element offset</param>
        /// <param name="subItemOffset">sub element (bit) offset</param>
        /// <param name="length">number of bits</param>
        /// <param name="type">data type</param>
        /// <param name="bitAsBool">return 1-bit values as booleans</param>
        /// <returns>Value of input as object (return "0" on error)</returns>
        public static object ReadItemValue(byte[] itemData, UInt32 itemOffset, UInt32 subItemOffset, UInt32 length, string type, bool bitAsBool)
        {
            if (itemData != null && itemData.Length > itemOffset && type != null)
            {
                try
                {
                    // Fields shorter than a byte are read bit by bit from a single byte. The field
                    // must not run past bit 7 of that byte, because only itemData[itemOffset] is
                    // read.
                    if (length < 8)
                    { // bit/boolean
                        // check for suboffset to be max 7 which is bit 0-7 in one byte, reorganize offsets
                        if (subItemOffset >= 8)
                        {
                            // Folds whole bytes out of the bit offset so that it stays within 0..7
                            // of a single byte. For example, subItemOffset 11 gives offset 1, so
                            // itemOffset grows by one and subItemOffset becomes 3.
                            uint offset = subItemOffset / 8;
                            itemOffset += offset;
                            subItemOffset -= offset * 8;
                        }
                        byte b = itemData[itemOffset];
                        int value = 0;
                        for (int i = 0; i < length; i++)
                        { // get all bits to form the value
                            // Bit i of the field comes from bit subItemOffset + i of the byte,
                            // with the lowest bit first. For example, b = 0x2C, subItemOffset 2
                            // and length 3 read bits 2..4 (1, 1, 0), which gives value 3.
                            if (GetBit(b, (int)subItemOffset + i))
                            {
                                int pot = 1 << i;
                                value |= pot;
                            }
                        }
                        // Only 1-bit fields can be returned as bool. Wider sub-byte fields always
                        // come back as int.
                        if (length == 1 && bitAsBool)
                            return value == 1; // return bool
                        return value;
                    }

                    // Multi-byte branch. The guard adds the whole bit offset, but the copy loop
                    // below only steps by subItemOffset / 8 whole bytes. A value with length 8 or
                    // more is therefore taken as byte aligned, and any leftover bits of
                    // subItemOffset are dropped.
                    if (itemData.Length >= (itemOffset + subItemOffset + (length / 8)))
                    {   // content into proper data type
                        byte[] data = new byte[length / 8];
                        for (UInt32 i = 0; i < length / 8; i++)
                        {
                            data[i] = itemData[(UInt32)(itemOffset + (subItemOffset / 8) + i)];
                        }
                        var dataValue = new EcEniCoeOdValue { RawValue = data };
                        // The default is the hex text of the bytes. An unknown type name returns,
                        // for example, "12 34" instead of a number.
                        object value = ConvertByteArrayToString(data);

                        // Type names are compared exactly, so they must be uppercase names such as
                        // "UDINT". "udint" falls through to the hex text.
                        if (type.Equals("USINT"))
                            value = dataValue.Uint8Value;
                        if (type.Equals("UINT"))
                            value = dataValue.Uint16Value;
                        if (type.Equals("UINT24"))
                            value = dataValue.Uint32Value;
                        if (type.Equals("UDINT"))
                            value = dataValue.Uint32Value;
                        if (type.Equals("UINT40"))
                            value = dataValue.Uint64Value;
                        if (type.Equals("UINT48"))
                            value = dataValue.Uint64Value;
                        if (type.Equals("UINT56"))
                            value = dataValue.Uint64Value;
                        if (type.Equals("ULINT"))
                            value = dataValue.Uint64Value;

                        if (type.Equals("BYTE"))
                            value = dataValue.Uint8Value;
                        if (type.Equals("WORD"))
                            value = dataValue.Uint16Value;
                        if (type.Equals("DWORD"))
                            value = dataValue.Uint32Value;

                        if (type.Equals("SINT"))
                            value = dataValue.Int8Value;
                        if (type.Equals("INT"))
                            value = dataValue.Int16Value;
                        if (type.Equals("INT24"))
                            value = dataValue.Int32Value;
                        if (type.Equals("DINT"))
                            value = dataValue.Int32Value;
                        if (type.Equals("INT40"))
                            value = dataValue.Int64Value;
                        if (type.Equals("INT48"))
                            value = dataValue.Int64Value;
                        if (type.Equals("INT56"))
                            value = dataValue.Int64Value;
                        if (type.Equals("LINT"))
                            value = dataValue.Int64Value;

                        if (type.Equals("REAL"))
                            value = dataValue.Real32Value;
                        if (type.Equals("LREAL"))
                            value = dataValue.Real64Value;

                        return value;
                    }
                }
                catch
                {
                    // Every failure, such as an index out of range, returns the string "0", not a
                    // number.
                    return "0";
                }
            }
            return "0";
        }

        /// <summary>
        /// Writes a value
        /// </summary>
        /// <param name="itemData">byte array timing object from advanced setting structure</param>
        /// <param name="itemOffset">element offset</param>
        /// <param name="subItemOffset">sub element (bit) offset</param>
        /// <param name="length">number of bits</param>
        /// <param name="type">data type string</param>
        /// <param name="newValue">value to write in hex or normal string</param>
        public static byte[] WriteItemValue(byte[] itemData, UInt32 itemOffset, UInt32 subItemOffset, UInt32 length, string type, string newValue)
        {
            if (Logger.InternalError.Assert(newValue != null, "EcTypeConverter.WriteItemValue: newValue is null!"))
                return null;

            // Null data, an offset past the end or a missing type name all return null. The input
            // array is never changed; the caller gets the new bytes.
            if (itemData != null && itemData.Length > itemOffset && type != null)
            {
                try
                {
                    // Hex input must carry a lowercase "0x" prefix. Anything unparsable becomes 0,
                    // not an error.
                    UInt64 value = ConvertNum(newValue);
                    byte[] bValue = null;

                    if (length < 8)
                    {
                        // check for suboffset to be max 7 which is bit 0-7 in one byte, reorganize offsets
                        if (subItemOffset >= 8)
                        {
                            uint offset = subItemOffset / 8;
                            itemOffset += offset;
                            subItemOffset -= offset * 8;
                        }
                        byte b = itemData[itemOffset];
                        for (int i = 0; i < length; i++)
                        { // get all bits to form the value
                            // Only the low bits of the parsed number are used, since length is
                            // below 8 here. Any higher bits of the input are ignored, so "0x1F"
                            // written to a 3-bit field stores 7.
                            if (GetBit((byte)value, i))
                            {
                                SetBits(ref b, (byte)((UInt32)subItemOffset + i), true);
                            }
                            else
                            {
                                SetBits(ref b, (byte)((UInt32)subItemOffset + i), false);
                            }
                        }
                        // For sub-byte fields the result is the one rewritten byte, not the whole
                        // block. The caller must put it back at the adjusted itemOffset.
                        bValue = new byte[1];
                        bValue[0] = b;
                    }
                    else // untended behavoir is: could be offset be too big...
                    if (itemData.Length >= (itemOffset + subItemOffset + length))
                    {   // content into proper data type
                        var dataValue = new EcEniCoeOdValue();
                        // Seeds the raw buffer from the input text taken as hex bytes. For known
                        // type names the SetUint, SetInt and Real calls below replace it. An
                        // unknown type name keeps the seeded bytes, or null if the text is not a
                        // hex byte list.
                        dataValue.RawValue = ConvertStringToByteArray(newValue);

                        if (type.Equals("USINT"))
                            dataValue.SetUint(value, 1);
                        if (type.Equals("UINT"))
                            dataValue.SetUint(value, 2);
                        if (type.Equals("UINT24") || type.Equals("UDINT"))
                            dataValue.SetUint(value, 4);
                        if (type.Equals("UINT40") || type.Equals("UINT48") || type.Equals("UINT56") || type.Equals("ULINT"))
                            dataValue.SetUint(value, 8);

                        if (type.Equals("BYTE"))
                            dataValue.SetUint(value, 1);
                        if (type.Equals("WORD"))
                            dataValue.SetUint(value, 2);
                        if (type.Equals("DWORD"))
                            dataValue.SetUint(value, 4);

                        // Parsed a second time as signed so that negative input survives. "-1"
                        // becomes 0xFFFFFFFFFFFFFFFF and then -1 again, and SetInt receives the
                        // true sign.
                        Int64 valueS = (Int64)ConvertNum(newValue, true);
                        if (type.Equals("SINT"))
                            dataValue.SetInt(valueS, 1);
                        if (type.Equals("INT"))
                            dataValue.SetInt(valueS, 2);
                        if (type.Equals("INT24") || type.Equals("DINT"))
                            dataValue.SetInt(valueS, 4);
                        if (type.Equals("INT40") || type.Equals("INT48") || type.Equals("INT56") || type.Equals("LINT"))
                            dataValue.SetInt(valueS, 8);

                        if (type.Equals("REAL"))
                            dataValue.Real32Value = float.Parse(newValue);
                        if (type.Equals("LREAL"))
                            dataValue.Real64Value = double.Parse(newValue);

                        bValue = dataValue.RawValue;
                    }
                    return bValue;
                }
                catch
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Create offset data type of Bits number
        /// </summary>
        /// <param name="c">Bit number</param>
        /// <returns>Human readable byte alignment, or bit number, if not byte alignment</returns>
        public static string GenerateTypeByLength(UInt32 c)
        {
            // Only whole-byte lengths from 8 to 64 bits map to unsigned type names. Other lengths,
            // such as 12 or 72, become "12 BITs" or "72 BITs".
            if (c % 8 == 0)
            {
                if (c == 8)
                    return "USINT";
                if (c == 16)
                    return "UINT";
                if (c == 24)
                    return "UINT24";
                if (c == 32)
                    return "UDINT";
                if (c == 40)
                    return "UINT40";
                if (c == 48)
                    return "UINT48";
                if (c == 56)
                    return "UINT56";
                if (c == 64)
                    return "ULINT";
            }
            // Any length that is not a whole number of bytes, or is wider than 64 bits, ends up
            // here.
            return String.Format("{0} BITs", c); // value would not fit in some data type, so use BIT type
        }

        /// <summary>
        /// Returns an MD5 hash of a string
        /// </summary>
        /// <param name="data">String to create hash from</param>
        /// <returns>Converted hash to string</returns>
        public static string GenerateHash(string data)
        {
            if (Logger.InternalError.AssertArgument(data != null, "EcTypeConverter.GenerateHash: data is null!"))
                return null;

            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                // The hash is taken over the UTF-8 bytes. The result is 16 bytes written as "XX XX
                // …", 47 characters.
                return ConvertByteArrayToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(data)));
            }
        }

        #endregion
    }
}
