using System;
using System.Text;

namespace EcEniEngine
{
    /// <summary>
    /// The raw bytes of a CoE or SoE object value (little endian, as sent by SDO/SoE) read and
    /// written as the type the object has.
    /// </summary>
    public abstract class EcEniOdValue
    {
        public byte[] RawValue { get; set; }

        /// <summary>The value as the object's data type gives it: a number, a bool, a string or the bytes.</summary>
        public abstract object Value { get; }

        public bool BooleanValue
        {
            get { return ReadUnsigned(1) != 0; }
            set { RawValue = new[] { (byte)(value ? 1 : 0) }; }
        }

        public sbyte Int8Value { get { return (sbyte)ReadSigned(1); } }
        public short Int16Value { get { return (short)ReadSigned(2); } }
        public int Int32Value { get { return (int)ReadSigned(4); } }
        public long Int64Value { get { return ReadSigned(8); } }
        public byte Uint8Value { get { return (byte)ReadUnsigned(1); } }
        public ushort Uint16Value { get { return (ushort)ReadUnsigned(2); } }
        public uint Uint32Value { get { return (uint)ReadUnsigned(4); } }
        public ulong Uint64Value { get { return ReadUnsigned(8); } }

        public float Real32Value
        {
            get { return BitConverter.ToSingle(Padded(4), 0); }
            set { RawValue = BitConverter.GetBytes(value); }
        }

        public double Real64Value
        {
            get { return BitConverter.ToDouble(Padded(8), 0); }
            set { RawValue = BitConverter.GetBytes(value); }
        }

        public string AsciiStringValue
        {
            get { return RawValue == null ? null : Encoding.ASCII.GetString(RawValue); }
            set { RawValue = value == null ? null : Encoding.ASCII.GetBytes(value); }
        }

        public string UnicodeStringValue
        {
            get { return RawValue == null ? null : Encoding.Unicode.GetString(RawValue); }
            set { RawValue = value == null ? null : Encoding.Unicode.GetBytes(value); }
        }

        /// <summary>Stores <paramref name="value"/> in <paramref name="size"/> bytes; false if it does not fit.</summary>
        public bool SetInt(long value, int size)
        {
            if (size < 1 || size > 8) return false;
            if (size < 8)
            {
                long limit = 1L << (8 * size - 1);
                if (value < -limit || value >= limit) return false;
            }
            RawValue = ToBytes((ulong)value, size);
            return true;
        }

        /// <summary>Stores <paramref name="value"/> in <paramref name="size"/> bytes; false if it does not fit.</summary>
        public bool SetUint(ulong value, int size)
        {
            if (size < 1 || size > 8) return false;
            if (size < 8 && value >= 1UL << (8 * size)) return false;
            RawValue = ToBytes(value, size);
            return true;
        }

        public override string ToString()
        {
            var value = Value;
            return value == null ? "" : value.ToString();
        }

        private static byte[] ToBytes(ulong value, int size)
        {
            var bytes = new byte[size];
            for (int i = 0; i < size; i++) bytes[i] = (byte)(value >> (8 * i));
            return bytes;
        }

        private byte[] Padded(int size)
        {
            var bytes = new byte[size];
            if (RawValue != null) Array.Copy(RawValue, bytes, Math.Min(size, RawValue.Length));
            return bytes;
        }

        private ulong ReadUnsigned(int size)
        {
            ulong value = 0;
            if (RawValue == null) return 0;
            for (int i = Math.Min(size, RawValue.Length) - 1; i >= 0; i--) value = (value << 8) | RawValue[i];
            return value;
        }

        /// <summary>Reads up to <paramref name="size"/> bytes, the sign taken from the last byte there is (so 3 bytes give an INT24).</summary>
        private long ReadSigned(int size)
        {
            if (RawValue == null || RawValue.Length == 0) return 0;
            int n = Math.Min(size, RawValue.Length);
            var value = ReadUnsigned(n);
            if (n < 8 && (RawValue[n - 1] & 0x80) != 0) value |= ulong.MaxValue << (8 * n);
            return (long)value;
        }

        /// <summary>The text of a string value: ASCII or UTF-16, up to the first terminating zero.</summary>
        internal static string MasterString(byte[] data, bool unicode)
        {
            if (data == null) return "";
            var text = unicode ? Encoding.Unicode.GetString(data) : Encoding.ASCII.GetString(data);
            int end = text.IndexOf('\0');
            return end < 0 ? text : text.Substring(0, end);
        }
    }
}
