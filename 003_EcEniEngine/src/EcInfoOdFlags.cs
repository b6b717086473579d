/*
 * Holds the access, category, PDO-mapping, attribute, backup and setting flags of an
 * object-dictionary entry and converts them to and from a "Flags" XML element. InitDefaults gives
 * an instance an access object, an optional category and no PDO mapping. DeserializeXml then
 * overwrites only the fields whose child elements are present, so absent elements keep their
 * earlier values. SerializeToXml writes only non-null values, and it also skips restrictions equal
 * to ENoRestrictions and a PdoMapping of ENone. Copy gives the clone its own Access.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;

namespace EcEniEngine
{
  public class EcInfoOdFlags
  {
    public EcInfoOdAccess Access { get; set; }
    public EcInfoOdCategory? Category { get; set; }
    public EcInfoOdPdoMapping? PdoMapping { get; set; }
    public uint? Attribute { get; set; }
    public bool? Backup { get; set; }
    public bool? Setting { get; set; }

    public void InitDefaults()
    {
      Access = new EcInfoOdAccess();
      Category = EcInfoOdCategory.EOptional;
      PdoMapping = EcInfoOdPdoMapping.ENone;
    }

    internal EcInfoOdFlags Copy()
    {
      // MemberwiseClone copies the nullable value fields, but Access would still be shared, so it
      // is rebuilt to keep restriction or flag edits on the copy from reaching the original.
      var copy = (EcInfoOdFlags)MemberwiseClone();
      if (Access != null)
        copy.Access = new EcInfoOdAccess { AccessFlags = Access.AccessFlags, ReadRestrictions = Access.ReadRestrictions, WriteRestrictions = Access.WriteRestrictions };
      return copy;
    }


    public void DeserializeXml(EcSerializationInfo serInfo, XPathNavigator flagsNode)
    {
      // When AssertArgument returns true for a null argument, the method returns without touching
      // any field.
      if (EcResources.Logger.InternalError.AssertArgument(serInfo != null && flagsNode != null,
            "DeserializeXml: serInfo or flagsNode is null!")) return;

      XPathNavigator child = flagsNode.SelectSingleNode("Access");
      if(child != null)
      {
        // A new Access replaces the one set by InitDefaults, so any restriction not given as an
        // attribute keeps the EcInfoOdAccess default.
        Access = new EcInfoOdAccess();

        Access.AccessFlags = EcInfoOdAccessFlags.ERo.Parse(child.Value);
        
        string readRestrictions = child.GetAttribute("ReadRestrictions", "");
        // GetAttribute returns an empty string for a missing attribute, so only restrictions that
        // are actually present overwrite the defaults.
        if (readRestrictions != String.Empty)
        {
          Access.ReadRestrictions = EcInfoOdAccessRestrictions.ENoRestrictions.Parse(readRestrictions);
        }

        string writeRestrictions = child.GetAttribute("WriteRestrictions", "");
        if (writeRestrictions != String.Empty)
        {
          Access.WriteRestrictions = EcInfoOdAccessRestrictions.ENoRestrictions.Parse(writeRestrictions);
        }
      }


      child = flagsNode.SelectSingleNode("Category");
      if (child != null)
      {
        this.Category = EcInfoOdCategory.EOptional.Parse(child.Value);
      }

      child = flagsNode.SelectSingleNode("PdoMapping");
      if (child != null)
      {
        PdoMapping = EcInfoOdPdoMapping.ENone.Parse(child.Value);
      }

      child = flagsNode.SelectSingleNode("Attribute");
      if (child != null)
      {
        Attribute = EcXmlUtility.ParseHexInt(serInfo, child);
      }

      child = flagsNode.SelectSingleNode("Backup");
      if (child != null)
      {
        Backup = EcXmlUtility.ParseBoolean(serInfo, child.Value);
      }

      child = flagsNode.SelectSingleNode("Setting");
      if (child != null)
      {
        Setting = EcXmlUtility.ParseBoolean(serInfo, child.Value);
      }
    }

    #region XML_SERIALIZATION

    public void SerializeToXml(XmlWriter writer)
    {
      if (EcResources.Logger.InternalError.AssertArgument(writer != null, 
                "SerializeToXml: writer is null!")) return;

      // Attributes of Access must be written before its text value, because XmlWriter cannot add
      // attributes once content has started.
      writer.WriteStartElement("Flags");
      if (Access != null)
      {
        writer.WriteStartElement("Access");
        
        //only write restriction if it is present
        if (Access.ReadRestrictions != EcInfoOdAccessRestrictions.ENoRestrictions)
        {
          writer.WriteAttributeString("ReadRestrictions", Access.ReadRestrictions.GetName());
        }

        //only write restriction if it is present
        if (Access.WriteRestrictions != EcInfoOdAccessRestrictions.ENoRestrictions)
        {
          writer.WriteAttributeString("WriteRestrictions", Access.WriteRestrictions.GetName());
        }

        writer.WriteValue(Access.AccessFlags.GetName());
        writer.WriteEndElement();
      }
      if (Category != null)
      {
        writer.WriteElementString("Category", Category.Value.GetName());
      }
      // ENone is left out, so when the XML is read back PdoMapping keeps whatever value it had
      // before DeserializeXml, which is ENone after InitDefaults.
      if (PdoMapping != null && PdoMapping != EcInfoOdPdoMapping.ENone)
      {
        writer.WriteElementString("PdoMapping", PdoMapping.Value.GetName());
      }
      if (Attribute != null)
      {
        writer.WriteElementString("Attribute", Attribute.ToString());
      }
      if (Backup != null)
      {
        // Booleans are written as "1" or "0" rather than "true" or "false".
        writer.WriteElementString("Backup", ((bool)Backup) ? "1" : "0");
      }
      if (Setting != null)
      {
        writer.WriteElementString("Setting", ((bool)Setting) ? "1" : "0");
      }
      writer.WriteEndElement();
    }

    #endregion XML_SERIALIZATION

	}
}
