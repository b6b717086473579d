/*
 * Identifies a slave by vendor id, vendor name and ESI file name, written to and read from an Id
 * element. DeviceData is touched by neither method, so it is not part of a save or a load and has
 * to be attached separately.
 */
#region Using Directives

using System.Xml;
using System.Xml.XPath;
using EcEniEngine;

#endregion

namespace EcEniEngine
{
    internal class EcConfigSlaveId
    {
        public uint VendorId
        {
            get;
            set;
        }

        public string VendorName
        {
            get;
            set;
        }

        public string EsiFileName
        {
            get;
            set;
        }

        public EcDeviceData DeviceData
        {
            get;
            set;
        }


        public void SerializeXml(XmlWriter writer)
        {
            writer.WriteStartElement("Id");

            writer.WriteStartElement("Vendor");
            writer.WriteAttributeString("Id", VendorId.ToString());
            // A null name or file name is written as an empty string, so the element is always
            // present for DeserializeXml to find.
            writer.WriteValue(VendorName ?? "");
            writer.WriteEndElement();

            writer.WriteElementString("EsiFileName", EsiFileName ?? "");

            writer.WriteEndElement();
        }


        public void DeserializeXml(EcSerializationInfo serInfo, XPathNavigator idNode)
        {
            // vendor (required)
            XPathNavigator vendorNode = idNode.SelectSingleNode("Vendor");
            if (vendorNode == null)
            {
                EcXmlUtility.ReportEsiError(serInfo, idNode, "Expected tag Device/Slave/Engine/Id/Vendor");
            }
            else
            {
                // GetAttribute yields an empty string rather than null when the attribute is
                // absent, which is why the check compares with string.Empty.
                string vendorId = vendorNode.GetAttribute("Id", "");
                if (vendorId == string.Empty)
                {
                    EcXmlUtility.ReportEsiError(serInfo, vendorNode, "Expected attribute Device/Slave/Engine/Id/Vendor@Id");
                }
                else
                {
                    VendorId = EcXmlUtility.ParseUint(vendorId, serInfo, vendorNode);
                }
                // The name is the element's text content and is read even when the Id attribute
                // was missing.
                VendorName = vendorNode.Value;

                // ESI filename (required)
                vendorNode = idNode.SelectSingleNode("EsiFileName");
                if (vendorNode == null)
                {
                    EcXmlUtility.ReportEsiError(serInfo, idNode, "Expected tag Device/Slave/Engine/Id/EsiFileName");
                }
                else
                {
                    EsiFileName = vendorNode.Value;
                }
            }
        }
    }
}
