/*
 * Describes SoE parameter values: the data type enum, a value that decodes its raw bytes through
 * the CoE value type of the same name, and a parameter object holding a bit size, a value and an
 * optional enum description.
 */
using System.Collections.Generic;

namespace EcEniEngine
{
    /// <summary>
    /// The SoE (IEC 61800-7) data types; the same order as EcEniCoeOdDataType, which the range
    /// tests rely on, without the time types.
    /// </summary>
    public enum EcEniSoeOdDataType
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

    public class EcEniSoeOdEnumConstant
    {
        public string Name { get; set; }
        public int Value { get; set; }
    }

    public class EcEniSoeOdValue : EcEniOdValue
    {
        public EcEniSoeOdDataType Type { get; set; }

        public override object Value
        {
            get
            {
                // the CoE type of the same name reads the bytes the same way
                EcEniCoeOdDataType coeType;
                // Types are matched by member name; for example, EUnsigned16 decodes as the CoE
                // EUnsigned16. A name the CoE enum doesn't have returns the raw bytes undecoded.
                if (!System.Enum.TryParse(Type.ToString(), out coeType)) return RawValue;
                // A temporary CoE value is built on every read, so nothing is cached.
                return new EcEniCoeOdValue { Type = coeType, RawValue = RawValue }.Value;
            }
        }
    }

    /// <summary>One SoE parameter (IDN) with its value.</summary>
    public class EcEniSoeOdObject
    {
        public class EnumDescription
        {
            public string Name { get; set; }
            public List<EcEniSoeOdEnumConstant> Constants { get; set; }
        }

        public EcEniSoeOdObject()
        {
            // A new object always has a value, whose Type is the first member, EBoolean.
            Value = new EcEniSoeOdValue();
        }

        public uint BitSize { get; set; }
        public EcEniSoeOdValue Value { get; set; }
        public EnumDescription SoeOdEnumDescription { get; set; }

        public string ConvertMasterString(byte[] data, bool unicode)
        {
            // Simply passes the call on to the shared string conversion of EcEniOdValue.
            return EcEniOdValue.MasterString(data, unicode);
        }
    }
}
