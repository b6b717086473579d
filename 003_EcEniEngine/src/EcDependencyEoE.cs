/*
 * Holds three EoE limits, defaulted by Init, and writes them as an EoE XML element with one child
 * element per limit.
 */
using System.Xml;

namespace EcEniEngine
{
    class EcDependencyEoE
    {
        public uint MaxPorts { get; set; }
        public uint MaxFrames { get; set; }
        public uint MaxMacs { get; set; }

        public EcDependencyEoE()
        {
            Init();
        }

        /// <summary>
        /// Sets the defaults of one port, 100 frames and 100 MACs, and can be called again to
        /// discard values set later.
        /// </summary>
        public void Init()
        {
            MaxPorts = 1;
            MaxFrames = 100;
            MaxMacs = 100;
        }

        public void GenerateXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("EoE");
            writer.WriteElementString("MaxPorts", MaxPorts.ToString());
            writer.WriteElementString("MaxFrames", MaxFrames.ToString());
            // The element is written as MaxMACs, with a different capitalisation from the property
            // name.
            writer.WriteElementString("MaxMACs", MaxMacs.ToString());
            writer.WriteEndElement();
        }
    }
}
