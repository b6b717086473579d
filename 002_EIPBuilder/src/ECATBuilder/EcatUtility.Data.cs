using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Delta.ESIPaser;

namespace ECATBuilder
{
    /// <summary>
    /// Data types, object values and MDP slot offsets.
    /// </summary>
    public static partial class EcatUtility
    {
        private const ushort STRING_TYPE = 9;
        private const ushort REAL_TYPE = 8;
        private const ushort LREAL_TYPE = 17;

        /// <summary>
        /// The CoE code of a base data type (as Utility.ConvertDatatypeFromUshortToString names
        /// them; "STRING(n)" is STRING), or 0 for any other type.
        /// </summary>
        public static ushort IsBaseDataType(string dataType)
        {
            if (string.IsNullOrWhiteSpace(dataType))
            {
                return 0;
            }
            if (Regex.IsMatch(dataType, @"^STRING\(\d+\)$", RegexOptions.IgnoreCase))
            {
                return STRING_TYPE;
            }
            for (ushort code = 1; code < 64; code++)
            {
                if (Delta.ESIPaser.Utility.ConvertDatatypeFromUshortToString(code) == dataType)
                {
                    return code;
                }
            }
            return 0;
        }

        /// <summary>
        /// True for a type defined in the profile's DataTypes (array, enum or structure).
        /// </summary>
        public static bool IsReferenceDataType(string dataType)
        {
            return !string.IsNullOrWhiteSpace(dataType) && IsBaseDataType(dataType) == 0;
        }

        /// <summary>
        /// "T", "R", "TR" or "N", as the ini's Flag_PdoMapping.
        /// </summary>
        public static string GetFlagPdoMappingString(this PdoMapping pdoMapping)
        {
            return Delta.ESIPaser.Utility.CreateFlagsMapping(pdoMapping);
        }

        /// <summary>
        /// The object's type, or the base type when the profile defines it as a plain alias.
        /// </summary>
        public static string GetDataType(DicObjectInfo obj, List<DicDataTypeInfo> dataTypes)
        {
            DicDataTypeInfo dataType = dataTypes == null ? null : dataTypes.FirstOrDefault(x => x.Name == obj.Type);
            if (dataType != null && !dataType.SubItems.Any() && (dataType.enumInfo == null || !dataType.enumInfo.Any())
                && !dataType.Elements.HasValue && !string.IsNullOrWhiteSpace(dataType.BaseType))
            {
                return dataType.BaseType;
            }
            return obj.Type;
        }

        /// <summary>
        /// The default shown for an object: its DefaultData (already decimal), else its DefaultValue
        /// ("#x" hex turned into decimal for the type), else empty.
        /// </summary>
        public static string GetObjectValue(string defaultValue, string defaultData, string dataType)
        {
            if (!string.IsNullOrWhiteSpace(defaultData))
            {
                return defaultData;
            }
            if (string.IsNullOrWhiteSpace(defaultValue))
            {
                return string.Empty;
            }
            string value = defaultValue.Trim();
            if (value.StartsWith("#x", StringComparison.OrdinalIgnoreCase))
            {
                string dec = HexStringtoDecString(value.Substring(2), dataType);
                if (!string.IsNullOrEmpty(dec))
                {
                    return dec;
                }
            }
            return value;
        }

        /// <summary>
        /// The type of an object or of its sub-item in a profile, or empty.
        /// </summary>
        private static string FindObjectType(ProfileInfo profile, uint index, uint subIndex)
        {
            DicObjectInfo obj = profile == null ? null : profile.Objects.FirstOrDefault(x => x.Index == index);
            if (obj == null)
            {
                return string.Empty;
            }
            DicDataTypeInfo dataType = profile.DataTypes.FirstOrDefault(x => x.Name == obj.Type);
            SubItemInfo subItem = dataType == null ? null : dataType.SubItems.FirstOrDefault(x => x.SubIdx == subIndex);
            return subItem != null ? subItem.Type : obj.Type;
        }

        private static uint GetSlotOffset(uint slotIndex, uint? slotsIncrement, uint? slotIncrement, uint? slotsGroupIncrement,
                                          uint? slotGroupIncrement, bool dependOnSlot, bool dependOnSlotGroup)
        {
            uint offset = 0;
            // The increment of the slot itself wins over the one of all slots.
            if (dependOnSlot)
            {
                offset += slotIndex * (slotIncrement ?? slotsIncrement ?? 0);
            }
            if (dependOnSlotGroup)
            {
                offset += slotIndex * (slotGroupIncrement ?? slotsGroupIncrement ?? 0);
            }
            return offset;
        }

        /// <summary>
        /// What an object index of a module in the slot is moved by (SlotIndexIncrement).
        /// For example slot 2 with increment 0x10 moves 0x6000 to 0x6020.
        /// </summary>
        public static uint GetSlotPdoIndexOffset(uint slotIndex, uint? slotsIndexIncrement, uint? slotIndexIncrement,
                                                 uint? slotsGroupIndexIncrement, uint? slotGroupIndexIncrement, bool dependOnSlot, bool dependOnSlotGroup)
        {
            return GetSlotOffset(slotIndex, slotsIndexIncrement, slotIndexIncrement, slotsGroupIndexIncrement, slotGroupIndexIncrement, dependOnSlot, dependOnSlotGroup);
        }

        /// <summary>
        /// What a PDO index of a module in the slot is moved by (SlotPdoIncrement).
        /// </summary>
        public static uint GetSlotPdoOffset(uint slotIndex, uint? slotsPdoIncrement, uint? slotPdoIncrement,
                                            uint? slotsGroupPdoIncrement, uint? slotGroupPdoIncrement, bool dependOnSlot, bool dependOnSlotGroup)
        {
            return GetSlotOffset(slotIndex, slotsPdoIncrement, slotPdoIncrement, slotsGroupPdoIncrement, slotGroupPdoIncrement, dependOnSlot, dependOnSlotGroup);
        }

        /// <summary>
        /// Hex text (big-endian) as decimal text of the type; null when it does not fit.
        /// </summary>
        public static string HexStringtoDecString(string data, string dataType)
        {
            if (string.IsNullOrWhiteSpace(data))
            {
                return string.Empty;
            }
            return Delta.ESIPaser.Utility.ParseHexDecValue("#" + data.Trim(), dataType ?? string.Empty);
        }

        /// <summary>
        /// Accepted parameter input: a decimal number, or hex as "0x1F" or "16#1F".
        /// </summary>
        public static bool CheckParameterInputData(string value)
        {
            return value != null && Regex.IsMatch(value.Trim(), @"^(-?\d+(\.\d+)?|0[xX][0-9A-Fa-f]+|16#[0-9A-Fa-f]+)$");
        }

        /// <summary>
        /// The value as the bytes the device takes (little-endian, the size of the type); null
        /// when it is not a value of the type. Hex text ("0x...") is the bit pattern, also for
        /// signed types.
        /// </summary>
        public static byte[] ReverseByteArray(string value, string dataType, bool isSigned)
        {
            ushort code = IsBaseDataType(dataType);
            int length = Delta.ESIPaser.Utility.GetByteDataLengthByDataType(code);
            if (code == 0 || length == 0 || string.IsNullOrWhiteSpace(value))
            {
                return null;
            }
            value = value.Trim();
            try
            {
                if (code == STRING_TYPE)
                {
                    return Encoding.ASCII.GetBytes(value);
                }
                if (code == REAL_TYPE)
                {
                    return BitConverter.GetBytes(float.Parse(value, CultureInfo.InvariantCulture));
                }
                if (code == LREAL_TYPE)
                {
                    return BitConverter.GetBytes(double.Parse(value, CultureInfo.InvariantCulture));
                }
                ulong raw;
                int bits = length * 8;
                if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                {
                    raw = Convert.ToUInt64(value.Substring(2), 16);
                    if (bits < 64 && (raw >> bits) != 0)
                    {
                        return null;
                    }
                }
                else if (Delta.ESIPaser.Utility.IsDataType(dataType))
                {
                    long signedValue = long.Parse(value, CultureInfo.InvariantCulture);
                    if (bits < 64 && (signedValue < -(1L << (bits - 1)) || signedValue > (1L << (bits - 1)) - 1))
                    {
                        return null;
                    }
                    raw = unchecked((ulong)signedValue);
                }
                else
                {
                    raw = ulong.Parse(value, CultureInfo.InvariantCulture);
                    if (bits < 64 && (raw >> bits) != 0)
                    {
                        return null;
                    }
                }
                return BitConverter.GetBytes(raw).Take(length).ToArray();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
