using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace EcEniEngine
{
    /// <summary>
    /// The configuration of one EtherCAT device (master and slaves) between the ESI information
    /// and the ENI: UpdateDependencies computes the ENI content, WriteEni writes it.
    /// </summary>
    public class EcConfigDevice
    {
        internal EcConfigDevice(EcEniEngineApp eniEngine)
        {
            EniEngine = eniEngine;
            Settings = new EcConfigDeviceSettings();
            Slaves = new List<EcConfigSlave>();
            Dependency = new EcDependencyEni(this);
        }

        public EcEniEngineApp EniEngine { get; private set; }

        /// <summary>The name of the device (the master's name in the ENI).</summary>
        public string Description { get; set; }

        public EcConfigDeviceSettings Settings { get; private set; }

        /// <summary>The slaves in ENI order.</summary>
        public List<EcConfigSlave> Slaves { get; private set; }

        internal EcDependencyEni Dependency { get; private set; }

        /// <summary>Set by the host while it rebuilds the device for the last time before writing.</summary>
        public bool IsFinalRebuild { get; set; }

        /// <summary>Source MAC address of the master's frames; null for 00-00-00-00-00-00.</summary>
        public byte[] SourceMacAddress { get; set; }

        public void UpdateDependencies()
        {
            Dependency.Update();
        }

        /// <summary>
        /// Writes the ENI computed by the last UpdateDependencies to the stream, which stays open.
        /// </summary>
        public bool WriteEni(Stream stream)
        {
            if (Dependency.ProcessImage == null) return false;

            var settings = new XmlWriterSettings
            {
                Indent = EcEniEngineDefaults.IndentXmlFiles,
                Encoding = new UTF8Encoding(false),
                CloseOutput = false
            };
            using (var writer = XmlWriter.Create(stream, settings))
            {
                Dependency.GenerateXml(writer);
                writer.WriteEndDocument();
            }
            return true;
        }
    }
}
