/*
 * Holds an object dictionary read from XML as two maps: data types keyed by name and objects keyed
 * by index. The static DeserializeXml factory builds an instance and fills it. It first reads
 * every DataTypes/DataType node, choosing the data type class from the child elements that node
 * has, and then every Objects/Object node. A duplicate name or index is reported through
 * ReportEsiError, and the entry added first stays in the map. SerializeToXml writes both maps back
 * under a Dictionary element, with each entry writing itself.
 */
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
  /// class holding information about the SDO-object-dictionary
  /// </summary>
  public class EcInfoOd
  {
    /// <summary>
    /// a (sorted) list of OD data types, key is datatype name
    /// </summary>
    public EcInfoOdDataTypeMap DataTypes { get; set; }
    /// <summary>
    /// a (sorted) list of OD objects, key is object index
    /// </summary>
    public EcInfoOdItemMap Objects { get; set; }

    
    /// <summary>
    /// Both maps start empty, so the parsing code and callers can add entries without null checks.
    /// </summary>
    internal EcInfoOd()
    {
      DataTypes = new EcInfoOdDataTypeMap();
      Objects = new EcInfoOdItemMap();
    }

    void InternalDeserializeXml(EcSerializationInfo serInfo, 
												XPathNavigator odNode)
    {
      if (EcResources.Logger.InternalError.AssertArgument(serInfo != null && odNode != null,
            "DeserializeXml: serInfo or odNode is null!")) return;

      // Data types are read completely before any object is parsed.
      XPathNodeIterator dtNodeIt = odNode.Select("DataTypes/DataType");
      while (dtNodeIt.MoveNext())
      {
        Debug.Assert(dtNodeIt.Current != null, "dtNodeIt.Current != null");
        DeserializeDataType(serInfo, dtNodeIt.Current);
      }

      XPathNodeIterator objNodeIt = odNode.Select("Objects/Object");
      while (objNodeIt.MoveNext())
      {
        Debug.Assert(objNodeIt.Current != null, "objNodeIt.Current != null");
        // Each object gets this dictionary as its Parent before it reads its own node.
        EcInfoOdObject obj = new EcInfoOdObject(this);
        obj.DeserializeXml(serInfo, objNodeIt.Current);

        try
        {
          // The map's Add throws ArgumentException on a key already present, so a repeated index
          // is reported and the newly parsed object is dropped.
          this.Objects.Add(obj.Index, obj);
        }
        catch (ArgumentException)
        {
          EcXmlUtility.ReportEsiError(serInfo, objNodeIt.Current
                                    , string.Format("Duplicate Index {0} in object dictionary", obj.Index));
        }
      }
    }

    /// <summary>
    /// factory method, constructs the EcInfoOd object by deserialization from XmlNode 
    /// </summary>
    public static EcInfoOd DeserializeXml(EcSerializationInfo serInfo, 
                                          XPathNavigator odNode ) 
    {
      // A null odNode is not an error: it yields a null dictionary rather than an empty one.
      if (EcResources.Logger.InternalError.AssertArgument(serInfo != null, 
                  "DeserializeXml: serInfo is null!")) return null;

      //If OD is present in ESI generate new OD
      if (null == odNode) return null;

      EcInfoOd od = new EcInfoOd();
      od.InternalDeserializeXml(serInfo, odNode);
      return od;
    }

    private void DeserializeDataType(EcSerializationInfo serInfo, 
                                     XPathNavigator dtNode)
    {
      EcInfoOdDataType dt;
      XPathNodeIterator aiIt = dtNode.Select("ArrayInfo");
      XPathNodeIterator eiIt = dtNode.Select("EnumInfo");
      XPathNodeIterator siIt = dtNode.Select("SubItem");

      // The checks run in this order and the first match wins, so a DataType with both ArrayInfo
      // and SubItem children becomes an array type; one with none of the three becomes simple.
      if (aiIt.Count!=0)
      {
        dt = new EcInfoOdDataTypeArray(this);
      }
      else if (eiIt.Count!=0)
      {
        dt = new EcInfoOdDataTypeEnum(this);
      }
      else if (siIt.Count!=0)
      {
        dt = new EcInfoOdDataTypeComplex(this);
      }
      else
      {
        dt = new EcInfoOdDataTypeSimple(this);
      }

      // The virtual DeserializeXml lets the chosen subclass read its own elements; dt.Name is only
      // known after this call, which is why the map insert follows it.
      dt.DeserializeXml(serInfo, dtNode);

      try
      {
        this.DataTypes.Add(dt.Name, dt);
      }
      catch (ArgumentException)
      {
        EcXmlUtility.ReportEsiError(serInfo, dtNode, 
                  string.Format("OD Builder: Datatype {0} already defined", dt.Name));
      }
    }

    /// <summary>
    /// Serializes the OD to an *.xdc file. ESI-style is chosen to serialize object
    /// name, comments and flags.
    /// </summary>
    public void SerializeToXml(XmlWriter writer)
    {
      if (EcResources.Logger.InternalError.AssertArgument(writer != null, 
                  "SerializeToXml: writer is null!")) return;

      writer.WriteStartElement("Dictionary");

      // This check and the one that closes the element must agree, or the writer's element nesting
      // goes wrong; an empty map writes no DataTypes element at all.
      if (DataTypes.Count > 0)
      writer.WriteStartElement("DataTypes");

      foreach (KeyValuePair<string, EcInfoOdDataType> kvp in DataTypes)
      {
        kvp.Value.SerializeToXml(writer);
      }

      if (DataTypes.Count > 0)
      writer.WriteEndElement();

      // Unlike DataTypes, an Objects element is written even when there are no objects.
      writer.WriteStartElement("Objects");
      // The item map is a SortedDictionary keyed by index, so objects come out in ascending index
      // order.
      foreach (KeyValuePair<uint, EcInfoOdObject> kvp in Objects)
      {
        EcInfoOdObject obj = kvp.Value;
        obj.SerializeToXml(writer);
      }
      writer.WriteEndElement();

      writer.WriteEndElement();
    }

  } //class EcInfoOd
} // namespace
