/*
 * Reads and writes the simple OD data type and the bounds of array types. A simple type reads
 * Name, BitSize and any Properties/Property children. Its static DeserializeXml takes the target
 * as a parameter, so it can fill any EcInfoOdDataType; the instance override forwards to it.
 * SerializeProperties writes a Properties wrapper only for a non-empty list, and EcInfoOdObject
 * reuses it. EcInfoOdDataTypeArrayInfo round-trips the LBound and Elements of an ArrayInfo
 * element.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Diagnostics;

namespace EcEniEngine
{
    public class EcInfoOdDataTypeSimple : EcInfoOdDataType
    {
        //Constructor
        public EcInfoOdDataTypeSimple(EcInfoOd od):base(od)
        {
        }

        public static void DeserializeXml(EcSerializationInfo serInfo, 
                                          EcInfoOdDataType dt,
                                          XPathNavigator dtNode)
        {
            if (EcResources.Logger.InternalError.AssertArgument(serInfo != null && dt != null && dtNode != null,
                  "DeserializeXml: serInfo or dt or dtNode is null!")) return;

            // Name and BitSize are required elements; Debug.Assert checks their presence only in
            // debug builds.
            XPathNavigator child = dtNode.SelectSingleNode("Name");
            Debug.Assert(child != null);
            dt.Name = child.Value;

            child = dtNode.SelectSingleNode("BitSize");
            Debug.Assert(child != null);
            dt.BitSize = EcXmlUtility.ParseUint(serInfo, child);

            // Properties are optional; an empty selection simply adds nothing to dt.Properties.
            XPathNodeIterator propertiesNodeIt = dtNode.Select("Properties/Property");
            EcInfoOdProperty.DeserializeXml(serInfo, dt.Properties, propertiesNodeIt);
        }

        public override void DeserializeXml(EcSerializationInfo serInfo, XPathNavigator dtNode)
        {
            if (EcResources.Logger.InternalError.AssertArgument(serInfo != null && dtNode != null,
                  "DeserializeXml: serInfo or dtNode is null!")) return;

            // Forwards to the static overload with this instance as the target, so both entry
            // points share one parsing path.
            DeserializeXml(serInfo, (EcInfoOdDataType)this, dtNode);
        }

        #region XML_SERIALIZATION

        public override void SerializeToXml(XmlWriter writer)
        {
            if (EcResources.Logger.InternalError.AssertArgument(writer != null, 
                        "SerializeToXml: writer is null!")) return;

            writer.WriteStartElement("DataType");
            //<Name/>
            writer.WriteElementString("Name", Name);
            //<BitSize/>
            writer.WriteElementString("BitSize", BitSize.ToString());

            SerializeProperties(writer, Properties);

            writer.WriteEndElement();
        }


        public static void SerializeProperties(XmlWriter writer, List<EcInfoOdProperty> properties)
        {
          //<Properties/>
          if (EcResources.Logger.InternalError.AssertArgument(writer != null && properties != null, 
                                  "SerializeProperties: writer or properties is null!")) return;

          // The count includes null entries, which the loop skips, so a list holding only nulls
          // still produces an empty Properties element.
          if (properties.Count > 0)
          writer.WriteStartElement("Properties");
          foreach (EcInfoOdProperty prop in properties)
          {
            if (prop == null)
              continue;

            prop.SerializeToXml(writer);
          }

          if (properties.Count > 0)
          writer.WriteEndElement();
        }

        #endregion XML_SERIALIZATION
    }//Class EcInfoOdDataTypeSimple

  /// <summary>
  /// OD-datatype array information, holding bounds and number of elements
  /// </summary>
  /// 
  public class EcInfoOdDataTypeArrayInfo
  {
    /// <summary>
    /// the lowest index of the first element
    /// </summary>
    public uint LBound { get; set; }
    /// <summary>
    /// an array can have explicit an arbitrary number of elements
    /// </summary>
    public uint Elements { get; set; }

    /// <summary>
    /// Both LBound and Elements are required children of the ArrayInfo node.
    /// </summary>
    public void DeserializeXml(EcSerializationInfo serInfo, XPathNavigator aiNode)
    {
      if (EcResources.Logger.InternalError.AssertArgument(serInfo != null && aiNode != null,
            "DeserializeXml: serInfo or aiNode is null!")) return;

      XPathNavigator child = aiNode.SelectSingleNode("LBound");
      Debug.Assert(child != null);
      LBound = EcXmlUtility.ParseUint(serInfo, child);

      child = aiNode.SelectSingleNode("Elements");
      Debug.Assert(child != null);
      Elements = EcXmlUtility.ParseUint(serInfo, child);
    }

    #region XML_SERIALIZATION

    public void SerializeToXml(XmlWriter writer)
    {
      if (EcResources.Logger.InternalError.AssertArgument(writer != null, 
                "SerializeToXml: writer is null!")) return;

      // Writes the same two child elements that DeserializeXml reads, both in decimal.
      writer.WriteStartElement("ArrayInfo");
      writer.WriteElementString("LBound", LBound.ToString());
      writer.WriteElementString("Elements", Elements.ToString());
      writer.WriteEndElement();
    }
    #endregion XML_SERIALIZATION
  }

}//namespace EcEniEngine
