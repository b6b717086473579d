using System.Xml;

namespace ECATBuilder.ConfigGenerator
{
    /// <summary>
    /// The master of the EBC file EniBuilder reads (element Master).
    /// </summary>
    class Master
    {
        public class MasterDc
        {
            /// <summary>
            /// "BusShift", "MasterShift" or "ExternalSync".
            /// </summary>
            public string DcMode { get; set; }
        }

        public uint CycleTimeUs { get; set; }

        /// <summary>
        /// Null leaves the DC settings of the master at EniBuilder's defaults.
        /// </summary>
        public MasterDc Dc { get; set; }

        public bool CheckContent()
        {
            // The ENI needs a cycle time for its cyclic frames.
            return this.CycleTimeUs != 0;
        }

        public bool CreateXml(XmlTextWriter xml)
        {
            if (xml == null)
            {
                return false;
            }

            xml.WriteStartElement("Master");
            xml.WriteElementString("CycleTime", this.CycleTimeUs.ToString());
            if (this.Dc != null)
            {
                xml.WriteStartElement("Dc");
                xml.WriteAttributeString("Mode", this.Dc.DcMode);
                xml.WriteEndElement();
            }
            xml.WriteEndElement();
            return true;
        }
    }
}
