namespace EcEniEngine
{
    /// <summary>
    /// The PROFIBUS master terminal: its general settings (the dictionary of its
    /// XmlSlaves/EL6731.xml); in use once entry 0x0001:00 is set to 1.
    /// </summary>
    internal class EcEniSlaveXmlEl6731 : EcEniSlaveXml.XmlSlave
    {
        private readonly EcEniSlaveXml _slave;

        public EcEniSlaveXmlEl6731(EcEniSlaveXml slave)
        {
            _slave = slave;
        }

        public override bool IsActivated()
        {
            string val = _slave.FindValueByDictionary(0x1, 0x0);
            return val != null && val.Equals("1");
        }

        public override bool Read()
        {
            _slave.Features.Add(EcEniSlaveXml.EFeature.EGeneralSettings);
            return true;
        }

        public override bool ReadAndActivated()
        {
            return true;
        }
    }
}
