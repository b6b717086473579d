/*
 * Reads and writes the data types of an object dictionary (OD) as ESI DataType XML elements. Each
 * concrete kind (array, enum, record) overrides DeserializeXml: it first calls the shared static
 * EcInfoOdDataTypeSimple.DeserializeXml with itself, then reads its own child elements. On the way
 * out, every kind calls SerializeCommon and passes a lambda. SerializeCommon runs that lambda
 * inside the open DataType element, so the kind's children land between BitSize and the
 * Properties. Records keep their sub items, each of which holds a back reference to the record
 * that owns it.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using System.Xml.XPath;
using EcResources.Logger;

namespace EcEniEngine
{
    /// <summary>
    /// Base of all OD data types (ESI Dictionary/DataTypes/DataType): Name, BitSize and Properties
    /// are common; the kind (simple, array, enum, complex) is decided by EcInfoOd from the children.
    /// </summary>
    public abstract class EcInfoOdDataType
    {
        /// <summary>
        /// The dictionary that owns this type; it is set once in the constructor and can't be
        /// reassigned from outside.
        /// </summary>
        public EcInfoOd Parent { get; private set; }
        public string Name { get; set; }
        public uint BitSize { get; set; }
        /// <summary>
        /// Created in the constructor, so it is never null; SerializeCommon writes it after the
        /// kind-specific children.
        /// </summary>
        public List<EcInfoOdProperty> Properties { get; private set; }

        protected EcInfoOdDataType(EcInfoOd od)
        {
            Parent = od;
            Properties = new List<EcInfoOdProperty>();
        }

        /// <summary>
        /// The three kinds shown first call the shared EcInfoOdDataTypeSimple reader with
        /// themselves, then read their own children.
        /// </summary>
        public abstract void DeserializeXml(EcSerializationInfo serInfo, XPathNavigator dtNode);

        public abstract void SerializeToXml(XmlWriter writer);

        /// <summary>
        /// Writes the DataType element with Name and BitSize; the kind writes its own children between
        /// them and the Properties.
        /// </summary>
        protected void SerializeCommon(XmlWriter writer, string baseTypeName, System.Action writeChildren)
        {
            // Child order is Name, optional BaseType, BitSize, the kind's own children, then
            // Properties.
            writer.WriteStartElement("DataType");
            writer.WriteElementString("Name", Name);
            // A null base type name leaves out the BaseType element entirely; the record kind
            // always passes null.
            if (baseTypeName != null)
                writer.WriteElementString("BaseType", baseTypeName);
            writer.WriteElementString("BitSize", BitSize.ToString());
            // The callback runs synchronously while DataType is still open, so it must write only
            // complete child elements.
            writeChildren();
            EcInfoOdDataTypeSimple.SerializeProperties(writer, Properties);
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Data types of one dictionary, keyed by name
    /// </summary>
    public class EcInfoOdDataTypeMap : Dictionary<string, EcInfoOdDataType>
    {
    }

    /// <summary>
    /// ARRAY data type: base type and one ArrayInfo per dimension
    /// </summary>
    public class EcInfoOdDataTypeArray : EcInfoOdDataType
    {
        public string BaseTypeName { get; set; }
        /// <summary>
        /// One entry per array dimension, in the order the ArrayInfo elements appear.
        /// </summary>
        public List<EcInfoOdDataTypeArrayInfo> Dim { get; private set; }

        /// <summary>
        /// Starts with one empty dimension, so callers building an array can set Dim[0].
        /// </summary>
        public EcInfoOdDataTypeArray(EcInfoOd od) : base(od)
        {
            Dim = new List<EcInfoOdDataTypeArrayInfo> { new EcInfoOdDataTypeArrayInfo() };
        }

        public override void DeserializeXml(EcSerializationInfo serInfo, XPathNavigator dtNode)
        {
            // When the argument check reports a problem the method returns before anything is
            // read, leaving the object as it was.
            if (InternalError.AssertArgument(serInfo != null && dtNode != null, "DeserializeXml: serInfo or dtNode is null!")) return;

            EcInfoOdDataTypeSimple.DeserializeXml(serInfo, this, dtNode);
            XPathNavigator child = dtNode.SelectSingleNode("BaseType");
            // Debug.Assert only acts in debug builds; in a release build a missing BaseType is
            // simply stored as null.
            Debug.Assert(child != null);
            BaseTypeName = child == null ? null : child.Value;

            // Removes the placeholder dimension from the constructor, so a read array holds
            // exactly its ArrayInfo elements: two ArrayInfo elements give Dim.Count 2, not 3.
            Dim.Clear();
            XPathNodeIterator it = dtNode.Select("ArrayInfo");
            while (it.MoveNext())
            {
                var info = new EcInfoOdDataTypeArrayInfo();
                info.DeserializeXml(serInfo, it.Current);
                Dim.Add(info);
            }
        }

        public override void SerializeToXml(XmlWriter writer)
        {
            if (InternalError.AssertArgument(writer != null, "SerializeToXml: writer is null!")) return;
            // Dimensions are written in list order between BitSize and Properties, so the order
            // read back matches.
            SerializeCommon(writer, BaseTypeName, () => { foreach (var d in Dim) d.SerializeToXml(writer); });
        }
    }

    /// <summary>
    /// ENUM data type: base type and its constants
    /// </summary>
    public class EcInfoOdDataTypeEnum : EcInfoOdDataType
    {
        public string BaseTypeName { get; set; }
        public List<EcInfoOdDataTypeEnumConstant> Constants { get; private set; }

        public EcInfoOdDataTypeEnum(EcInfoOd od) : base(od)
        {
            Constants = new List<EcInfoOdDataTypeEnumConstant>();
        }

        public override void DeserializeXml(EcSerializationInfo serInfo, XPathNavigator dtNode)
        {
            if (InternalError.AssertArgument(serInfo != null && dtNode != null, "DeserializeXml: serInfo or dtNode is null!")) return;

            EcInfoOdDataTypeSimple.DeserializeXml(serInfo, this, dtNode);
            XPathNavigator child = dtNode.SelectSingleNode("BaseType");
            // A missing BaseType becomes null, and SerializeCommon then omits it on output.
            BaseTypeName = child == null ? null : child.Value;

            // Each EnumInfo element is appended to Constants in document order.
            XPathNodeIterator it = dtNode.Select("EnumInfo");
            while (it.MoveNext())
            {
                var constant = new EcInfoOdDataTypeEnumConstant();
                constant.DeserializeXml(serInfo, it.Current);
                Constants.Add(constant);
            }
        }

        public override void SerializeToXml(XmlWriter writer)
        {
            if (InternalError.AssertArgument(writer != null, "SerializeToXml: writer is null!")) return;
            SerializeCommon(writer, BaseTypeName, () => { foreach (var c in Constants) c.SerializeToXml(writer); });
        }
    }

    /// <summary>
    /// Record data type: sub items keyed by their position in the record
    /// </summary>
    public class EcInfoOdDataTypeComplex : EcInfoOdDataType
    {
        /// <summary>
        /// The sorted key makes SubItems.Values enumerate in record position order when
        /// serializing.
        /// </summary>
        public SortedDictionary<uint, EcInfoOdDataTypeSubItem> SubItems { get; private set; }

        public EcInfoOdDataTypeComplex(EcInfoOd od) : base(od)
        {
            SubItems = new SortedDictionary<uint, EcInfoOdDataTypeSubItem>();
        }

        public override void DeserializeXml(EcSerializationInfo serInfo, XPathNavigator dtNode)
        {
            if (InternalError.AssertArgument(serInfo != null && dtNode != null, "DeserializeXml: serInfo or dtNode is null!")) return;

            EcInfoOdDataTypeSimple.DeserializeXml(serInfo, this, dtNode);

            // The key counts SubItem elements from 0 in document order and does not depend on
            // SubIdx: the third SubItem gets key 2 even if its SubIdx is 5.
            uint idx = 0;
            XPathNodeIterator it = dtNode.Select("SubItem");
            while (it.MoveNext())
            {
                var subItem = new EcInfoOdDataTypeSubItem(this);
                subItem.DeserializeXml(serInfo, it.Current);
                SubItems.Add(idx++, subItem);
            }
        }

        public override void SerializeToXml(XmlWriter writer)
        {
            if (InternalError.AssertArgument(writer != null, "SerializeToXml: writer is null!")) return;
            // Records pass null, so no BaseType element is written for them.
            SerializeCommon(writer, null, () => { foreach (var s in SubItems.Values) s.SerializeToXml(writer); });
        }
    }

    /// <summary>
    /// One SubItem of a record data type (SubIdx, Name, Type, BitSize, BitOffs, Flags)
    /// </summary>
    public class EcInfoOdDataTypeSubItem
    {
        public EcInfoOdDataTypeComplex Parent { get; private set; }
        /// <summary>
        /// Nullable so an absent SubIdx stays distinct from SubIdx 0 and can be left out when
        /// writing.
        /// </summary>
        public uint? SubIndex { get; set; }
        public string Name { get; set; }
        public string TypeName { get; set; }
        public uint BitSize { get; set; }
        public uint BitOffs { get; set; }
        public EcInfoOdFlags Flags { get; set; }

        public EcInfoOdDataTypeSubItem(EcInfoOdDataTypeComplex parent)
        {
            Parent = parent;
        }

        public void DeserializeXml(EcSerializationInfo serInfo, XPathNavigator siNode)
        {
            if (InternalError.AssertArgument(serInfo != null && siNode != null, "DeserializeXml: serInfo or siNode is null!")) return;

            // SubIdx is missing for the elements of an array inside a record
            XPathNavigator child = siNode.SelectSingleNode("SubIdx");
            SubIndex = child == null ? (uint?)null : EcXmlUtility.ParseHexInt(serInfo, child);

            child = siNode.SelectSingleNode("Name");
            Name = child == null ? null : child.Value;

            child = siNode.SelectSingleNode("Type");
            TypeName = child == null ? null : child.Value;

            child = siNode.SelectSingleNode("BitSize");
            // BitSize and BitOffs keep 0 when their element is missing; SerializeToXml always
            // writes them, so a missing element comes back as 0.
            if (child != null) BitSize = EcXmlUtility.ParseUint(serInfo, child);

            child = siNode.SelectSingleNode("BitOffs");
            if (child != null) BitOffs = EcXmlUtility.ParseUint(serInfo, child);

            child = siNode.SelectSingleNode("Flags");
            if (child != null)
            {
                // Flags stays null when the element is absent, and SerializeToXml only writes
                // flags when they are set.
                Flags = new EcInfoOdFlags();
                Flags.DeserializeXml(serInfo, child);
            }
        }

        public void SerializeToXml(XmlWriter writer)
        {
            if (InternalError.AssertArgument(writer != null, "SerializeToXml: writer is null!")) return;

            writer.WriteStartElement("SubItem");
            // SubIdx is written only when one was read or set, matching the array-in-record case
            // where it is missing.
            if (SubIndex != null)
                writer.WriteElementString("SubIdx", SubIndex.Value.ToString());
            writer.WriteElementString("Name", Name);
            writer.WriteElementString("Type", TypeName);
            writer.WriteElementString("BitSize", BitSize.ToString());
            writer.WriteElementString("BitOffs", BitOffs.ToString());
            if (Flags != null)
                Flags.SerializeToXml(writer);
            writer.WriteEndElement();
        }
    }
}
