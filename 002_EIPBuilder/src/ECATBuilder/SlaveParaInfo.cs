/*
 * Internal data holder for one slave parameter: index, SunIndex, data type, value, name, flags and
 * station address.
 */
using System;

namespace ECATBuilder
{
    class SlaveParaInfo
    {
        public uint Index { get; set; }
        public uint SunIndex { get; set; }
        public string DataType { get; set; }
        public string Value { get; set; }
        public string Name { get; set; }
        public string Flags { get; set; }
        public uint StationAddress { get; set; }
    }
}
