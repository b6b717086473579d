/*
 * Describes one named sub-entry of an object's Info, whose details reuse EcInfoOdObjectInfo, so
 * sub items can nest further sub items. The parent link is fixed at construction. Deserializing
 * always builds a new Info from the required Info child, while serializing writes Info only when
 * it is set.
 */
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Diagnostics;

namespace EcEniEngine
{
  /// <summary>
  /// additional information for OD-subobjects
  /// </summary>
  public class EcInfoOdSubItem
  {
    public EcInfoOdObjectInfo Parent
    {
      get;
      private set;
    }

    public string Name { get; set; }
    public EcInfoOdObjectInfo Info { get; set; }

    public EcInfoOdSubItem(EcInfoOdObjectInfo parent)
    {
      Parent = parent;
    }

    public void DeserializeXml(EcSerializationInfo serInfo, XPathNavigator subitemNode)
    {
      if (EcResources.Logger.InternalError.AssertArgument(serInfo != null && subitemNode != null,
            "DeserializeXml: serInfo or subitemNode is null!")) return;

      XPathNavigator child = subitemNode.SelectSingleNode("Name");
      Debug.Assert(child != null);
      Name = child.Value;

      // re-use the ObjectInfo code
      child = subitemNode.SelectSingleNode("Info");
      Debug.Assert(child != null);
      // Each call replaces any earlier Info with a freshly parsed one.
      Info = new EcInfoOdObjectInfo();
      Info.DeserializeXml(serInfo, child);
    }

    #region XML_SERIALIZATION

    public void SerializeToXml(XmlWriter writer)
    {
      if (EcResources.Logger.InternalError.AssertArgument(writer != null, 
              "SerializeToXml: writer is null!")) return;

      writer.WriteStartElement("SubItem");
      writer.WriteElementString("Name", Name);
      if (Info != null)
      {
        Info.SerializeToXml(writer);
      }
      writer.WriteEndElement();
    }
    #endregion XML_SERIALIZATION

  }
}
