/*
 * Models the PDOs of an ESI device or module and moves them between XML and objects. The static
 * DeserializeXml reads one RxPdo/TxPdo element, or every element an iterator yields, into an
 * EcInfoPdo with its entries and exclusions, then calls CalcBitLen. SerializeToXml writes the same
 * shape back. BitLen can only be changed by CalcBitLen, so code that edits PdoEntries must call
 * CalcBitLen again to keep the length current. Clone gives an independent copy whose lists and
 * entries can be edited without touching the source PDO.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using EcResources.Logger;

namespace EcEniEngine
{
    /// <summary>
    /// One PDO of an ESI device or module (RxPdo/TxPdo element)
    /// </summary>
    internal class EcInfoPdo
    {
        /// <summary>
        /// Picks the output element name: EOutput writes RxPdo, any other type writes TxPdo.
        /// </summary>
        public EcPdoType Type { get; set; }
        public uint Index { get; set; }
        public string Name { get; set; }
        public bool Fixed { get; set; }
        /// <summary>
        /// These nullable attributes stay null when absent, unlike Fixed and MdpGenerated, which
        /// default to false.
        /// </summary>
        public bool? Mandatory { get; set; }
        public bool? Virtual { get; set; }
        public uint? Sm { get; set; }
        public uint? Su { get; set; }
        public int? OsFac { get; set; }
        public uint? OsIndexInc { get; set; }
        public bool DependOnSlot { get; set; }
        public bool DependOnSlotGroup { get; set; }
        /// <summary>
        /// Set for PDOs the engine builds from the modules of a modular device
        /// </summary>
        public bool MdpGenerated { get; set; }
        /// <summary>
        /// Stale after PdoEntries change until CalcBitLen runs again.
        /// </summary>
        public uint BitLen { get; private set; }
        public List<EcInfoPdoExclude> Exclude { get; private set; }
        public List<uint> ExcludedSm { get; private set; }
        public List<EcInfoPdoEntry> PdoEntries { get; private set; }

        public EcInfoPdo(EcPdoType type)
        {
            Type = type;
            Exclude = new List<EcInfoPdoExclude>();
            ExcludedSm = new List<uint>();
            PdoEntries = new List<EcInfoPdoEntry>();
        }

        /// <summary>
        /// BitLen is the sum of the entries' bit lengths, padding entries included.
        /// </summary>
        public void CalcBitLen()
        {
            // Enumerable.Sum has no uint overload, so each length is widened to long and the total
            // is cast back. Example: entries of 16, 8 and an 8-bit gap give 32.
            BitLen = (uint)PdoEntries.Sum(e => (long)e.BitLen);
        }

        /// <summary>
        /// Deep copy: the lists and entries are copied, so editing the copy leaves this PDO as it is.
        /// </summary>
        public EcInfoPdo Clone()
        {
            // MemberwiseClone copies the scalar and string fields; the three lists would still be
            // shared without the next lines.
            var pdo = (EcInfoPdo)MemberwiseClone();
            // New exclude objects keep the copy's exclusions separate from this PDO's.
            pdo.Exclude = Exclude.Select(e => new EcInfoPdoExclude { Index = e.Index }).ToList();
            pdo.ExcludedSm = new List<uint>(ExcludedSm);
            // Each entry is cloned as well, so editing an entry of the copy does not change this
            // PDO.
            pdo.PdoEntries = PdoEntries.Select(e => e.Clone()).ToList();
            return pdo;
        }

        /// <summary>
        /// Reads a RxPdo/TxPdo element: attributes Fixed, Mandatory, Virtual, Sm, Su, OSFac,
        /// OSIndexInc, MdpGenerated; children Index (DependOnSlot, DependOnSlotGroup), Name, Exclude,
        /// ExcludedSm, Entry.
        /// </summary>
        public static EcInfoPdo DeserializeXml(EcSerializationInfo serInfo, XPathNavigator pdoNode, EcPdoType type)
        {
            // On bad arguments the method returns null instead of a PDO.
            if (InternalError.AssertArgument(serInfo != null && pdoNode != null, "DeserializeXml: serInfo or pdoNode is null!")) return null;

            var pdo = new EcInfoPdo(type)
            {
                Fixed = EcInfoXml.Bool(serInfo, pdoNode, "Fixed") ?? false,
                Mandatory = EcInfoXml.Bool(serInfo, pdoNode, "Mandatory"),
                Virtual = EcInfoXml.Bool(serInfo, pdoNode, "Virtual"),
                Sm = EcInfoXml.Uint(serInfo, pdoNode, "Sm"),
                Su = EcInfoXml.Uint(serInfo, pdoNode, "Su"),
                OsFac = (int?)EcInfoXml.Uint(serInfo, pdoNode, "OSFac"),
                OsIndexInc = EcInfoXml.Uint(serInfo, pdoNode, "OSIndexInc"),
                MdpGenerated = EcInfoXml.Bool(serInfo, pdoNode, "MdpGenerated") ?? false
            };

            XPathNavigator indexNode = pdoNode.SelectSingleNode("Index");
            // Without an Index element, Index stays 0 and both slot-dependency flags stay false.
            if (indexNode != null)
            {
                pdo.Index = EcXmlUtility.ParseHexInt(serInfo, indexNode);
                pdo.DependOnSlot = EcInfoXml.Bool(serInfo, indexNode, "DependOnSlot") ?? false;
                pdo.DependOnSlotGroup = EcInfoXml.Bool(serInfo, indexNode, "DependOnSlotGroup") ?? false;
            }
            pdo.Name = EcInfoXml.Text(serInfo, pdoNode, "Name");

            XPathNodeIterator it = pdoNode.Select("Exclude");
            while (it.MoveNext())
                pdo.Exclude.Add(new EcInfoPdoExclude { Index = EcXmlUtility.ParseHexInt(serInfo, it.Current) });

            it = pdoNode.Select("ExcludedSm");
            while (it.MoveNext())
                pdo.ExcludedSm.Add(EcXmlUtility.ParseHexInt(serInfo, it.Current));

            it = pdoNode.Select("Entry");
            while (it.MoveNext())
                pdo.PdoEntries.Add(EcInfoPdoEntry.DeserializeXml(serInfo, it.Current));

            // Runs after all entries are added, so BitLen covers every Entry element.
            pdo.CalcBitLen();
            return pdo;
        }

        /// <summary>
        /// Keeps document order; an iterator with no nodes gives an empty list, not null.
        /// </summary>
        public static List<EcInfoPdo> DeserializeXml(EcSerializationInfo serInfo, XPathNodeIterator pdoNodeIt, EcPdoType type)
        {
            var pdos = new List<EcInfoPdo>();
            while (pdoNodeIt.MoveNext())
                pdos.Add(DeserializeXml(serInfo, pdoNodeIt.Current, type));
            return pdos;
        }

        /// <summary>
        /// Writes the PDO as a RxPdo/TxPdo element in the form DeserializeXml reads; elementName
        /// overrides the name (e.g. SafetyParaMapping).
        /// </summary>
        public void SerializeToXml(XmlWriter writer, string elementName = null)
        {
            if (InternalError.AssertArgument(writer != null, "SerializeToXml: writer is null!")) return;

            // The module reader and writer pass "SafetyParaMapping" here, so those PDOs keep their
            // own element name.
            writer.WriteStartElement(elementName ?? (Type == EcPdoType.EOutput ? "RxPdo" : "TxPdo"));
            EcXmlUtility.WriteOptionalBoolAttr(writer, "Fixed", Fixed);
            EcInfoXml.WriteAttr(writer, "Mandatory", Mandatory);
            EcInfoXml.WriteAttr(writer, "Virtual", Virtual);
            EcInfoXml.WriteAttr(writer, "Sm", Sm);
            EcInfoXml.WriteAttr(writer, "Su", Su);
            EcInfoXml.WriteAttr(writer, "OSFac", (uint?)OsFac);
            EcInfoXml.WriteAttr(writer, "OSIndexInc", OsIndexInc);
            // Written only when true; reading treats a missing attribute as false, so the value
            // survives a round trip.
            if (MdpGenerated) writer.WriteAttributeString("MdpGenerated", "1");

            writer.WriteStartElement("Index");
            // XmlWriter needs attributes before content, so the slot flags must be written before
            // the hex index text.
            if (DependOnSlot) writer.WriteAttributeString("DependOnSlot", "1");
            if (DependOnSlotGroup) writer.WriteAttributeString("DependOnSlotGroup", "1");
            writer.WriteString(EcInfoXml.Hex(Index));
            writer.WriteEndElement();
            if (Name != null) writer.WriteElementString("Name", Name);
            foreach (var ex in Exclude) writer.WriteElementString("Exclude", EcInfoXml.Hex(ex.Index));
            foreach (var sm in ExcludedSm) writer.WriteElementString("ExcludedSm", sm.ToString());
            // Entries are written in list order, the same order DeserializeXml appends them.
            foreach (var entry in PdoEntries) entry.SerializeToXml(writer);
            writer.WriteEndElement();
        }

        public override string ToString()
        {
            // Example: Index 0x1A00 named Inputs gives "0x1A00: Inputs".
            return string.Format("0x{0:X4}: {1}", Index, Name);
        }
    }

    /// <summary>
    /// One Entry of a PDO; Index 0 is a gap (padding) without SubIndex, Name and DataType.
    /// </summary>
    internal class EcInfoPdoEntry
    {
        /// <summary>
        /// Zero marks a padding entry, which still adds its BitLen to the PDO's total.
        /// </summary>
        public uint Index { get; set; }
        public uint? Subindex { get; set; }
        public uint BitLen { get; set; }
        public string Name { get; set; }
        public string Comment { get; set; }
        public string Datatype { get; set; }
        public EcPdoEntrySwapDataType SwapData { get; set; }
        public bool DependOnSlot { get; set; }
        public bool DependOnSlotGroup { get; set; }
        /// <summary>
        /// Process variable name chosen by the user instead of the generated one
        /// </summary>
        public string CustomProcessVariableName { get; set; }
        public string RootVarName { get; set; }
        public uint SortingOrder { get; set; }

        public EcInfoPdoEntry Clone()
        {
            // A shallow copy is a full copy here because every field is a value type, an enum or a
            // string.
            return (EcInfoPdoEntry)MemberwiseClone();
        }

        public static EcInfoPdoEntry DeserializeXml(EcSerializationInfo serInfo, XPathNavigator entryNode)
        {
            var entry = new EcInfoPdoEntry();

            XPathNavigator indexNode = entryNode.SelectSingleNode("Index");
            if (indexNode != null)
            {
                entry.Index = EcXmlUtility.ParseHexInt(serInfo, indexNode);
                entry.DependOnSlot = EcInfoXml.Bool(serInfo, indexNode, "DependOnSlot") ?? false;
                entry.DependOnSlotGroup = EcInfoXml.Bool(serInfo, indexNode, "DependOnSlotGroup") ?? false;
            }
            XPathNavigator node = entryNode.SelectSingleNode("SubIndex");
            if (node != null) entry.Subindex = EcXmlUtility.ParseHexInt(serInfo, node);
            node = entryNode.SelectSingleNode("BitLen");
            // A missing BitLen stays 0 and adds nothing to the PDO's BitLen.
            if (node != null) entry.BitLen = EcXmlUtility.ParseHexInt(serInfo, node);
            entry.Name = EcInfoXml.Text(serInfo, entryNode, "Name");
            entry.Comment = EcInfoXml.Text(serInfo, entryNode, "Comment");
            node = entryNode.SelectSingleNode("DataType");
            if (node != null)
            {
                entry.Datatype = node.Value;
                // SwapData is an attribute of DataType; when absent the entry keeps the enum's
                // zero value.
                uint? swap = EcInfoXml.Uint(serInfo, node, "SwapData");
                if (swap != null) entry.SwapData = (EcPdoEntrySwapDataType)swap.Value;
            }
            entry.CustomProcessVariableName = EcInfoXml.Text(serInfo, entryNode, "CustomProcessVariableName");
            entry.RootVarName = EcInfoXml.Text(serInfo, entryNode, "RootVarName");
            node = entryNode.SelectSingleNode("SortingOrder");
            if (node != null) entry.SortingOrder = EcXmlUtility.ParseHexInt(serInfo, node);
            return entry;
        }

        public void SerializeToXml(XmlWriter writer)
        {
            writer.WriteStartElement("Entry");
            writer.WriteStartElement("Index");
            if (DependOnSlot) writer.WriteAttributeString("DependOnSlot", "1");
            if (DependOnSlotGroup) writer.WriteAttributeString("DependOnSlotGroup", "1");
            writer.WriteString(EcInfoXml.Hex(Index));
            writer.WriteEndElement();
            // Only written when set, so padding entries without a SubIndex are written back
            // without one.
            if (Subindex != null) writer.WriteElementString("SubIndex", Subindex.Value.ToString());
            writer.WriteElementString("BitLen", BitLen.ToString());
            if (Name != null) writer.WriteElementString("Name", Name);
            if (Comment != null) writer.WriteElementString("Comment", Comment);
            if (Datatype != null)
            {
                writer.WriteStartElement("DataType");
                // The zero value is left out; reading an absent attribute gives zero again.
                if (SwapData != 0) writer.WriteAttributeString("SwapData", ((int)SwapData).ToString());
                writer.WriteString(Datatype);
                writer.WriteEndElement();
            }
            if (CustomProcessVariableName != null) writer.WriteElementString("CustomProcessVariableName", CustomProcessVariableName);
            if (RootVarName != null) writer.WriteElementString("RootVarName", RootVarName);
            // SortingOrder 0 is omitted and reads back as 0, so the value round-trips.
            if (SortingOrder != 0) writer.WriteElementString("SortingOrder", SortingOrder.ToString());
            writer.WriteEndElement();
        }

        public override string ToString()
        {
            // A null Subindex is shown as 0. Example: Index 0x6000, Subindex 1, Name Value gives
            // "0x6000:1: Value".
            return string.Format("0x{0:X4}:{1}: {2}", Index, Subindex ?? 0, Name);
        }
    }

    /// <summary>
    /// A PDO that cannot be assigned together with the PDO holding this exclude
    /// </summary>
    internal class EcInfoPdoExclude
    {
        public uint Index { get; set; }
    }
}
