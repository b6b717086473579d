namespace EcEniEngine
{
    /// <summary>
    /// The EtherCAT coupler for K-bus terminals: its general settings (the dictionary of its
    /// XmlSlaves/BK1120.xml) written as CoE init commands; the coupler is always in use.
    /// </summary>
    internal class EcEniSlaveXmlBk1120 : EcEniSlaveXml.XmlSlave
    {
        private readonly EcEniSlaveXml _slave;

        public EcEniSlaveXmlBk1120(EcEniSlaveXml slave)
        {
            _slave = slave;
        }

        public override bool IsActivated()
        {
            return true;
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
