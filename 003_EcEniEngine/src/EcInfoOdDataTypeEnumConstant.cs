/*
 * Holds one enum constant, a display text paired with an integer value, and moves it to and from
 * XML. DeserializeXml reads the Text and Enum child elements of the given node. SerializeToXml
 * writes the same two children inside an EnumInfo element, so its output is what DeserializeXml
 * expects.
 */
using System;
using System.Diagnostics;
using System.Xml;
using System.Xml.XPath;
using EcResources.Logger;

namespace EcEniEngine
{
    /// <summary>
    /// containes an OD enum constant
    /// </summary>
    public class EcInfoOdDataTypeEnumConstant
    {
        #region Properties

        /// <summary>
        /// text of the constant
        /// </summary>
        public string Text;

        /// <summary>
        /// constant value
        /// </summary>
        public int Enum;

        #endregion

        #region Methods

        public override string ToString()
        {
            // Shows the constant by its label, which is null until Text has been set.
            return Text;
        }

        /// <summary>
        /// fills data from XML
        /// </summary>
        public void DeserializeXml(EcSerializationInfo serInfo, XPathNavigator eiNode)
        {
            // When the argument check reports a failure, the method returns and leaves both fields
            // unchanged.
            if (InternalError.AssertArgument(serInfo != null && eiNode != null, "DeserializeXml: serInfo or eiNode is null!")) return;
            XPathNavigator node = eiNode.SelectSingleNode("Text");
            // Debug.Assert checks only in debug builds.
            Debug.Assert(node != null);

            Text = node.Value;

            node = eiNode.SelectSingleNode("Enum");
            Debug.Assert(node != null);
            Enum = EcXmlUtility.ParseInt(serInfo, node);
        }

        /// <summary>
        /// serialize to XML
        /// </summary>
        public void SerializeToXml(XmlWriter writer)
        {
            if (InternalError.AssertArgument(writer != null, "SerializeToXml: writer is null!")) return;
            writer.WriteStartElement("EnumInfo");
            writer.WriteElementString("Text", Text);
            // Writes the value as decimal text, which DeserializeXml parses back into Enum.
            writer.WriteElementString("Enum", Enum.ToString());
            writer.WriteEndElement();
        }

        #endregion
    }
}
