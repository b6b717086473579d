/*
 * Holds the neighbour a slave is connected to, as a station address plus an EtherCAT port, and
 * maps it to and from a PreviousPort XML element. SerializeXml writes the port through GetName and
 * DeserializeXml reads it back through Parse, so the letters A to D round-trip while any other
 * text becomes EPortUndef.
 */
#region Using Directives

using System.Xml;
using System.Xml.XPath;

#endregion

namespace EcEniEngine
{
    internal class EcConfigPortConnection
    {
        public uint PhysAddr
        {
            get;
            set;
        }

        internal EcPortNumber Port
        {
            get;
            set;
        }

        public override string ToString()
        {
            return PhysAddr.ToString() + ", Port " + Port.GetName();
        }


        public void SerializeXml(XmlWriter writer)
        {
            writer.WriteStartElement("PreviousPort");

            writer.WriteElementString("StationAddress", PhysAddr.ToString());
            writer.WriteElementString("Port", Port.GetName());

            writer.WriteEndElement();
        }


        /// <summary>
        /// Each missing child is reported through ReportEsiError and parsing goes on, leaving that
        /// property at its previous value.
        /// </summary>
        public void DeserializeXml(EcSerializationInfo serInfo, XPathNavigator portNode)
        {
            // station address (optional)
            XPathNavigator spNode = portNode.SelectSingleNode("StationAddress");
            if (spNode == null)
            {
                EcXmlUtility.ReportEsiError(serInfo, portNode, "Expected tag Device/Slave/Engine/Settings/PreviousPort/StationAddress");
            }
            else
            {
                PhysAddr = EcXmlUtility.ParseUint(serInfo, spNode);
            }

            // port (optional)
            spNode = portNode.SelectSingleNode("Port");
            if (spNode == null)
            {
                EcXmlUtility.ReportEsiError(serInfo, portNode, "Expected tag Device/Slave/Engine/Settings/PreviousPort/Port");
            }
            else
            {
                // Parse ignores the value it is called on and only maps the text, so the current
                // Port is used just as the receiver.
                Port = Port.Parse(spNode.Value);
            }
        }

    }
}
