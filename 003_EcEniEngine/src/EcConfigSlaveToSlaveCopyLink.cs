/*
 * Describes one bit-range copy from a source slave to a destination slave, given by the
 * destination's physical address, source and destination bit offsets, a bit size and a read-only
 * flag. The source slave is fixed at construction, while the other values are set directly or
 * filled by DeserializeXml from a CopyLink element. SerializeXml writes them back under the same
 * child element names, so a saved link reads back into the same values. The source slave itself is
 * not written by SerializeXml.
 */
using System.Xml;
using EcEniEngine;
using EcResources.Logger;
using System.Xml.XPath;

namespace EcEniEngine
{
    internal class EcConfigSlaveToSlaveCopyLink
    {

        /// <summary>
        /// Only the constructor assigns the source, so a link cannot be moved to another slave
        /// after creation.
        /// </summary>
        public EcConfigSlave Src
        {
            get; private set;
        }

        public uint DstSlavePhysAddr
        {
            get; set;
        }

        public uint SrcBitOffs
        {
            get; set;
        }

        public uint DstBitOffs
        {
            get; set;
        }

        public uint BitSize
        {
            get; set;
        }

        public bool ReadOnly
        {
            get; set;
        }


        // constructor
        public EcConfigSlaveToSlaveCopyLink(EcConfigSlave src)
        {
            Src = src;
        }

        public override string ToString()
        {
            // With SrcBitOffs 8, DstBitOffs 16 and BitSize 4 this yields "Src 8, Dst 16, Size 4";
            // the destination address and read-only flag are left out.
            return "Src "+SrcBitOffs+", "+"Dst "+DstBitOffs+", "+"Size "+BitSize;
        }


        public void SerializeXml(XmlWriter writer)
        {
            if (InternalError.AssertArgument(writer != null, "SerializeXml: serInfo is null!"))
                return;

            writer.WriteStartElement("CopyLink");

            writer.WriteElementString("LinkTo", DstSlavePhysAddr.ToString());
            writer.WriteElementString("SrcBitOffs", SrcBitOffs.ToString());
            writer.WriteElementString("DstBitOffs", DstBitOffs.ToString());
            writer.WriteElementString("BitSize", BitSize.ToString());
            // bool.ToString writes "True" or "False" with a capital letter, unlike the lowercase
            // literals the group settings use for NewDatagram.
            writer.WriteElementString("ReadOnly", ReadOnly.ToString());

            writer.WriteEndElement();
        }


        public void DeserializeXml(EcSerializationInfo serInfo, XPathNavigator settingsNode)
        {
            if (InternalError.AssertArgument(serInfo != null, "DeserializeXml: serInfo is null!"))
                return;

            if (InternalError.AssertArgument(settingsNode != null, "DeserializeXml: settingsNode is null!"))
                return;

            // LinkTo (required)
            XPathNavigator linkToNode = settingsNode.SelectSingleNode("LinkTo");
            // Each of the five children is checked on its own: a missing one is reported and the
            // rest are still read, so a partly valid element leaves only the absent properties at
            // their previous values, which are zero or false on a fresh link.
            if (linkToNode == null)
                EcXmlUtility.ReportEsiError(serInfo, settingsNode, "Expected tag Device/Slave/Engine/Settings/CopyLinks/CopyLink/LinkTo");
            else
                DstSlavePhysAddr = EcXmlUtility.ParseUint(serInfo, linkToNode);

            // SrcBitOffs (required)
            linkToNode = settingsNode.SelectSingleNode("SrcBitOffs");
            if (linkToNode == null)
                EcXmlUtility.ReportEsiError(serInfo, settingsNode, "Expected tag Device/Slave/Engine/Settings/CopyLinks/CopyLink/SrcBitOffs");
            else
                SrcBitOffs = EcXmlUtility.ParseUint(serInfo, linkToNode);

            // DstBitOffs (required)
            linkToNode = settingsNode.SelectSingleNode("DstBitOffs");
            if (linkToNode == null)
                EcXmlUtility.ReportEsiError(serInfo, settingsNode, "Expected tag Device/Slave/Engine/Settings/CopyLinks/CopyLink/DstBitOffs");
            else
                DstBitOffs = EcXmlUtility.ParseUint(serInfo, linkToNode);

            // BitSize (required)
            linkToNode = settingsNode.SelectSingleNode("BitSize");
            if (linkToNode == null)
                EcXmlUtility.ReportEsiError(serInfo, settingsNode, "Expected tag Device/Slave/Engine/Settings/CopyLinks/CopyLink/BitSize");
            else
                BitSize = EcXmlUtility.ParseUint(serInfo, linkToNode);

            // ReadOnly (required)
            linkToNode = settingsNode.SelectSingleNode("ReadOnly");
            if (linkToNode == null)
                EcXmlUtility.ReportEsiError(serInfo, settingsNode, "Expected tag Device/Slave/Engine/Settings/CopyLinks/CopyLink/ReadOnly");
            else
                ReadOnly = EcXmlUtility.ParseBoolean(serInfo, linkToNode.Value);
        }
    }
}
