using System;

namespace EcEniEngine
{
    /// <summary>
    /// What the reader of a file knows about it: its kind, version and language, where it came
    /// from (for error reports), and the device and slave configuration being read into.
    /// </summary>
    public class EcSerializationInfo
    {
        public enum EFileType
        {
            EEni,
            ECustom
        }

        public EFileType FileType { get; set; }
        public Version FileVersion { get; set; }
        public string ProgramVersion { get; set; }
        public string ComputerName { get; set; }
        public string LanguageTag { get; set; }
        public string CurrentXmlSource { get; set; }
        public EcConfigDevice DeviceConfiguration { get; set; }
        public EcConfigSlave SlaveConfiguration { get; set; }
    }
}
