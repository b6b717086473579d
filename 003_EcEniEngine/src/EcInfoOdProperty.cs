/*
 * Holds a name, value and description attached to an object-dictionary entry and converts it to
 * and from a "Property" XML element. The static DeserializeXml walks an iterator of property
 * nodes, creates one instance for each node, fills it through the private overload and appends it
 * to the caller's list. Copy is a shallow clone, which is enough because every field is a string.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Diagnostics;

namespace EcEniEngine
{
  /// <summary>
  /// additional informatioin for OD-objects (normally for SOE-objects)
  /// </summary>
  public class EcInfoOdProperty
  {
    public string Name { get; set; }
    public string Value { get; set; }
    public string Desc { get; set; }
    
    public override string ToString()
    {
      return Name;
    }

    internal EcInfoOdProperty Copy()
    {
      return (EcInfoOdProperty)MemberwiseClone();
    }

    internal static void DeserializeXml(EcSerializationInfo serInfo, 
                                        List<EcInfoOdProperty> propertyList,
                                        XPathNodeIterator propertiesNodeIt)
    {
      // The list is appended to and not cleared, so entries already in it remain.
      if (EcResources.Logger.InternalError.AssertArgument(serInfo != null && propertyList != null,
            "DeserializeXml: serInfo or propertyList is null!")) return;

      // A null iterator adds nothing and is not treated as an error.
      if (propertiesNodeIt == null)
        return;

      while (propertiesNodeIt.MoveNext())
      {
        EcInfoOdProperty property = new EcInfoOdProperty();
        property.DeserializeXml(serInfo, propertiesNodeIt.Current);
        propertyList.Add(property);
      }
    }

    void DeserializeXml(EcSerializationInfo serInfo, XPathNavigator propertyNode)
    {
      if (EcResources.Logger.InternalError.AssertArgument(serInfo != null && propertyNode != null,
            "DeserializeXml: serInfo or propertyNode is null!")) return;

      XPathNavigator pNode = propertyNode.SelectSingleNode("Name");
      Debug.Assert(pNode != null);
      this.Name = pNode.Value;

      pNode = propertyNode.SelectSingleNode("Value");
      // Value and Desc are optional and stay null when their elements are missing; SerializeToXml
      // then omits them, so they round-trip as absent.
      if(pNode != null)
      {
        this.Value = pNode.Value;
      }

      pNode = propertyNode.SelectSingleNode("Desc");
      if(pNode != null)
      {
        this.Desc = pNode.Value;
      }

    }

    #region XML_SERIALIZATION

    public void SerializeToXml(XmlWriter writer)
    {
      if (EcResources.Logger.InternalError.AssertArgument(writer != null, 
                "SerializeToXml: writer is null!")) return;

      writer.WriteStartElement("Property");
      writer.WriteElementString("Name", Name);

      if (Value != null)
      {
        writer.WriteElementString("Value", Value);
      }

      if (Desc != null)
      {
        writer.WriteElementString("Desc", Desc);
      }

      writer.WriteEndElement();
    }
    #endregion XML_SERIALIZATION

  }
}
