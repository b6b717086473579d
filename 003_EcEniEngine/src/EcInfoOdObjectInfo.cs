using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Diagnostics;

namespace EcEniEngine
{
  /// <summary>
  /// additional information for OD-objects
  /// </summary>
  public class EcInfoOdObjectInfo
  {
    /// <summary>
    /// default value of an object, e.g. "xxx"
    /// </summary>
    public string DefaultString { get; set; }
    /// <summary>
    /// the minimal objects value as byte array for all sizes/types 
    /// </summary>
    public byte[] MinData { get; set; }
    /// <summary>
    /// the maximal objects value as byte array for all sizes/types 
    /// </summary>
    public byte[] MaxData { get; set; }
    /// <summary>
    ///  the objects default value as byte array for all sizes/types, also set by SDO-parameters
    /// </summary>
    public byte[] DefaultData { get; set; }
    /// <summary>
    /// the minimal objects value as a single value for all ints and unsigneds
    /// </summary>
    public ulong? MinValue { get; set; }
    /// <summary>
    /// the maximal objects value as a single value for all ints and unsigneds
    /// </summary>
    public ulong? MaxValue { get; set; }
    /// <summary>
    /// the objects default value as a single value for all ints and unsigneds, also set by SDO-parameters
    /// </summary>
    public ulong? DefaultValue { get; set; }
    /// <summary>
    /// the objects SubItems (type auto-counters like "NofEntries" are NOT represented, as they are calculated automatically)
    /// </summary>
    public List<EcInfoOdSubItem> SubItems { get; private set; }
    /// <summary>
    /// a user friendly label of an object
    /// </summary>
    public string DisplayName { get; set; }
    /// <summary>
    /// a unit
    /// </summary>
    public uint? Unit { get; set; }

    /// <summary>
    /// SubItems starts empty; every other member stays null until its node is read.
    /// </summary>
    public EcInfoOdObjectInfo()
    {
      SubItems = new List<EcInfoOdSubItem>();
    }

    internal EcInfoOdObjectInfo Copy()
    {
      var copy = (EcInfoOdObjectInfo)MemberwiseClone();
      copy.SubItems = SubItems.Select(s => new EcInfoOdSubItem(copy) { Name = s.Name, Info = s.Info != null ? s.Info.Copy() : null }).ToList();
      return copy;
    }

    /// <summary>
    /// parse a hexadecimal string for Int64 and UInt64
    /// </summary>
    private static UInt64 Parse64(EcSerializationInfo serInfo, XPathNavigator node)
    {
      // On a null node the result is Int64.MaxValue as unsigned, that is 0x7FFFFFFFFFFFFFFF.
      if (EcResources.Logger.InternalError.AssertArgument(node != null && node.Value != null, 
                  "Parse64: node is null")) return (UInt64)Int64.MaxValue;

      // A leading minus is parsed signed and cast, so two's complement bits land in the ulong; for
      // example -1 becomes 0xFFFFFFFFFFFFFFFF.
      if (node.Value.Trim().StartsWith("-"))
        return (UInt64)EcXmlUtility.ParseHexInt64(node.Value, serInfo, node);
      else
        return EcXmlUtility.ParseHexUInt64(node.Value, serInfo, node);
    }

    /// <summary>
    /// Each field is set only when its node exists; missing nodes leave earlier values untouched.
    /// </summary>
    public void DeserializeXml(EcSerializationInfo serInfo, XPathNavigator objInfoNode)
    {
      if (EcResources.Logger.InternalError.AssertArgument(serInfo != null && objInfoNode != null,
            "DeserializeXml: serInfo or objInfoNode is null!")) return;

      XPathNavigator defNode = objInfoNode.SelectSingleNode("DefaultString");
      XPathNavigator minDataNode = objInfoNode.SelectSingleNode("MinData");
      XPathNavigator maxDataNode = objInfoNode.SelectSingleNode("MaxData");
      XPathNavigator defDataNode = objInfoNode.SelectSingleNode("DefaultData");
      XPathNavigator minValueNode = objInfoNode.SelectSingleNode("MinValue");
      XPathNavigator maxValueNode = objInfoNode.SelectSingleNode("MaxValue");
      XPathNavigator defValueNode = objInfoNode.SelectSingleNode("DefaultValue");
      XPathNavigator displNode = objInfoNode.SelectSingleNode("DisplayName");
      XPathNavigator unitNode = objInfoNode.SelectSingleNode("Unit");

      XPathNodeIterator subItemNodeIt = objInfoNode.Select("SubItem");

      if (defNode != null)
      {
        DefaultString = defNode.Value;
      }

      if (minDataNode != null)
      {
        MinData = EcXmlUtility.ParseHexBinary(minDataNode.Value);
      }

      if (maxDataNode != null)
      {
        MaxData = EcXmlUtility.ParseHexBinary(maxDataNode.Value);
      }

      if (defDataNode != null)
      {
        DefaultData = EcXmlUtility.ParseHexBinary(defDataNode.Value);
      }

      if (minValueNode != null)
      {
        MinValue = Parse64(serInfo, minValueNode);
      }

      if (maxValueNode != null)
      {
        MaxValue = Parse64(serInfo, maxValueNode);
      }

      if (defValueNode != null)
      {
        DefaultValue = Parse64(serInfo, defValueNode);
      }

      if (displNode != null)
      {
        DisplayName = displNode.Value;
      }

      if (unitNode != null)
      {
        Unit = EcXmlUtility.ParseHexUInt32(serInfo, unitNode);
      }

      // Each sub-item holds its own nested Info, so this recurses through EcInfoOdSubItem.
      while (subItemNodeIt.MoveNext())
      {
        Debug.Assert(subItemNodeIt.Current != null, "subItemNodeIt.Current != null");
        EcInfoOdSubItem subItem = new EcInfoOdSubItem(this);
        subItem.DeserializeXml(serInfo, subItemNodeIt.Current);
        SubItems.Add(subItem);
      }
    }

    #region XML_SERIALIZATION

    public void SerializeToXml(XmlWriter writer)
    {
      if (EcResources.Logger.InternalError.AssertArgument(writer != null, 
                "SerializeToXml: writer is null!")) return;

      writer.WriteStartElement("Info");

      if (DefaultString != null)
      {
        writer.WriteElementString("DefaultString", DefaultString);
      }

      if (MinData != null)
      {
        writer.WriteElementString("MinData", EcXmlUtility.ToHexBinary(MinData));
      }
      if (MaxData != null)
      {
        writer.WriteElementString("MaxData", EcXmlUtility.ToHexBinary(MaxData));
      }
      if (DefaultData != null)
      {
        writer.WriteElementString("DefaultData", EcXmlUtility.ToHexBinary(DefaultData));
      }

      // Values are written in decimal via ulong.ToString, so a negative minimum read as "-1" comes
      // back as 18446744073709551615.
      if (MinValue != null)
      {
        writer.WriteElementString("MinValue", MinValue.ToString());
      }
      if (MaxValue != null)
      {
        writer.WriteElementString("MaxValue", MaxValue.ToString());
      }
      if (DefaultValue != null)
      {
        writer.WriteElementString("DefaultValue", DefaultValue.ToString());
      }

      if (DisplayName != null)
      {
        writer.WriteElementString("DisplayName", DisplayName);
      }

      if (Unit != null)
      {
        // Unit is parsed as hex on read and written back through ToHexDec.
        writer.WriteElementString("Unit", EcXmlUtility.ToHexDec((uint)Unit));
      }

      foreach (EcInfoOdSubItem subItem in SubItems)
      {
        subItem.SerializeToXml(writer);
      }

      writer.WriteEndElement();
    }

    #endregion XML_SERIALIZATION

  } //class EcInfoOdObjectinfo
} // namespace
