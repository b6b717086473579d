/*
 * Reads the ESI Sm, Fmmu and Su elements into objects and writes them back as elements with the
 * same names. In each element the kind or content is the element's text and the other values are
 * attributes. Each class pairs a static DeserializeXml, which reads attributes through the
 * EcInfoXml helpers, with an instance SerializeToXml that writes attributes before the text.
 * LookupFirstOf finds the first parsed entry of a given kind. Sync units keep a reference to the
 * slave they were read for.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

namespace EcEniEngine
{
    /// <summary>
    /// One sync manager of an ESI device (Sm element: kind as text; StartAddress, ControlByte,
    /// DefaultSize, MinSize, MaxSize, Enable, Virtual as attributes)
    /// </summary>
    internal class EcInfoSyncManager
    {
        public EcSyncManagerType Type { get; set; }
        public uint StartAddress { get; set; }
        /// <summary>
        /// These nullable values are null wherever EcInfoXml.Uint or EcInfoXml.Bool gave no value.
        /// Only StartAddress falls back to a fixed default.
        /// </summary>
        public uint? ControlByte { get; set; }
        public uint? DefaultSize { get; set; }
        public uint? MinSize { get; set; }
        public uint? MaxSize { get; set; }
        public bool? Enable { get; set; }
        public bool? Virtual { get; set; }

        /// <summary>
        /// Index of the first sync manager of the given kind, -1 if there is none
        /// </summary>
        public static int LookupFirstOf(List<EcInfoSyncManager> syncManagers, EcSyncManagerType type)
        {
            // A null list gives -1, the same result as a list with no entry of that kind. With
            // several matches, the lowest index wins.
            return syncManagers == null ? -1 : syncManagers.FindIndex(sm => sm.Type == type);
        }

        public static EcInfoSyncManager DeserializeXml(EcSerializationInfo serInfo, XPathNavigator smNode)
        {
            // StartAddress becomes 0 when there is no value. Every other attribute keeps its null.
            return new EcInfoSyncManager
            {
                Type = ParseType(smNode.Value),
                StartAddress = EcInfoXml.Uint(serInfo, smNode, "StartAddress") ?? 0,
                ControlByte = EcInfoXml.Uint(serInfo, smNode, "ControlByte"),
                DefaultSize = EcInfoXml.Uint(serInfo, smNode, "DefaultSize"),
                MinSize = EcInfoXml.Uint(serInfo, smNode, "MinSize"),
                MaxSize = EcInfoXml.Uint(serInfo, smNode, "MaxSize"),
                Enable = EcInfoXml.Bool(serInfo, smNode, "Enable"),
                Virtual = EcInfoXml.Bool(serInfo, smNode, "Virtual")
            };
        }

        private static EcSyncManagerType ParseType(string text)
        {
            // Null text is read as empty, and surrounding whitespace is dropped, so " Inputs "
            // gives EInputs. The match is case-sensitive, so "mboxout" and empty text both give
            // EUndefined.
            switch ((text ?? "").Trim())
            {
                case "MBoxOut": return EcSyncManagerType.EMboxOut;
                case "MBoxIn": return EcSyncManagerType.EMboxIn;
                case "Outputs": return EcSyncManagerType.EOutputs;
                case "Inputs": return EcSyncManagerType.EInputs;
                default: return EcSyncManagerType.EUndefined;
            }
        }

        /// <summary>
        /// This is the inverse of ParseType. EUndefined writes empty text, which ParseType reads
        /// back as EUndefined, so an unknown kind survives a round trip only as undefined.
        /// </summary>
        private static string GetTypeName(EcSyncManagerType type)
        {
            switch (type)
            {
                case EcSyncManagerType.EMboxOut: return "MBoxOut";
                case EcSyncManagerType.EMboxIn: return "MBoxIn";
                case EcSyncManagerType.EOutputs: return "Outputs";
                case EcSyncManagerType.EInputs: return "Inputs";
                default: return "";
            }
        }

        public void SerializeToXml(XmlWriter writer)
        {
            // The attributes have to be written before WriteString, because XmlWriter does not
            // accept attributes once element content has started.
            writer.WriteStartElement("Sm");
            EcInfoXml.WriteAttr(writer, "StartAddress", StartAddress);
            EcInfoXml.WriteAttr(writer, "ControlByte", ControlByte);
            EcInfoXml.WriteAttr(writer, "DefaultSize", DefaultSize);
            EcInfoXml.WriteAttr(writer, "MinSize", MinSize);
            EcInfoXml.WriteAttr(writer, "MaxSize", MaxSize);
            EcInfoXml.WriteAttr(writer, "Enable", Enable);
            EcInfoXml.WriteAttr(writer, "Virtual", Virtual);
            writer.WriteString(GetTypeName(Type));
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// One FMMU of an ESI device (Fmmu element: kind as text; Sm and Su as attributes)
    /// </summary>
    internal class EcInfoFmmu
    {
        public EcFmmuType Type { get; set; }
        public uint? Sm { get; set; }
        public uint? Su { get; set; }

        /// <summary>
        /// Index of the first FMMU of the given kind, -1 if there is none
        /// </summary>
        public static int LookupFirstOf(List<EcInfoFmmu> fmmus, EcFmmuType type)
        {
            return fmmus == null ? -1 : fmmus.FindIndex(f => f.Type == type);
        }

        public static EcInfoFmmu DeserializeXml(EcSerializationInfo serInfo, XPathNavigator fmmuNode)
        {
            EcFmmuType type;
            // The text is trimmed and matched case-sensitively, so "MBoxState" gives EMboxstate.
            // Any other text gives EUndefined.
            switch (fmmuNode.Value.Trim())
            {
                case "Outputs": type = EcFmmuType.EOutputs; break;
                case "Inputs": type = EcFmmuType.EInputs; break;
                case "MBoxState": type = EcFmmuType.EMboxstate; break;
                default: type = EcFmmuType.EUndefined; break;
            }
            return new EcInfoFmmu
            {
                Type = type,
                Sm = EcInfoXml.Uint(serInfo, fmmuNode, "Sm"),
                Su = EcInfoXml.Uint(serInfo, fmmuNode, "Su")
            };
        }

        public void SerializeToXml(XmlWriter writer)
        {
            writer.WriteStartElement("Fmmu");
            EcInfoXml.WriteAttr(writer, "Sm", Sm);
            EcInfoXml.WriteAttr(writer, "Su", Su);
            // This mirrors the switch in DeserializeXml. EUndefined writes empty text, which reads
            // back as EUndefined.
            writer.WriteString(Type == EcFmmuType.EOutputs ? "Outputs" : Type == EcFmmuType.EInputs ? "Inputs" : Type == EcFmmuType.EMboxstate ? "MBoxState" : "");
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// One sync unit of a slave (ESI Su element); CyclicTaskIdx is the cyclic task the user assigned.
    /// </summary>
    internal class EcInfoSyncUnit
    {
        public EcInfoSlave InformationSlave { get; set; }
        public string Content { get; set; }
        public bool? SeparateSu { get; set; }
        /// <summary>
        /// This is 0 when the Su element has no CyclicTaskIdx value.
        /// </summary>
        public uint CyclicTaskIdx { get; set; }

        /// <summary>
        /// The task the dependency model uses; it follows the assigned CyclicTaskIdx.
        /// </summary>
        public uint DependencyCyclicTaskIdx
        {
            get { return CyclicTaskIdx; }
        }

        /// <summary>
        /// A sync unit for a slave whose ESI lists none, or fewer than its FMMUs and PDOs use
        /// </summary>
        public static EcInfoSyncUnit CreateDefaultSu(EcInfoSlave slave)
        {
            // The new unit has null Content and SeparateSu, and CyclicTaskIdx 0, which matches an
            // Su element without text or attributes.
            return new EcInfoSyncUnit { InformationSlave = slave };
        }

        public static EcInfoSyncUnit DeserializeXml(EcSerializationInfo serInfo, XPathNavigator suNode, EcInfoSlave slave)
        {
            return new EcInfoSyncUnit
            {
                InformationSlave = slave,
                Content = suNode.Value,
                SeparateSu = EcInfoXml.Bool(serInfo, suNode, "SeparateSu"),
                CyclicTaskIdx = EcInfoXml.Uint(serInfo, suNode, "CyclicTaskIdx") ?? 0
            };
        }

        public void SerializeToXml(XmlWriter writer)
        {
            writer.WriteStartElement("Su");
            EcInfoXml.WriteAttr(writer, "SeparateSu", SeparateSu);
            // The value 0 is left out and reads back as 0 through the ?? 0 in DeserializeXml, so
            // the default round-trips. A value of 2 writes CyclicTaskIdx="2".
            if (CyclicTaskIdx != 0) writer.WriteAttributeString("CyclicTaskIdx", CyclicTaskIdx.ToString());
            // Null Content is written as empty text, so reading the element back gives "" rather
            // than null.
            writer.WriteString(Content ?? "");
            writer.WriteEndElement();
        }
    }
}
