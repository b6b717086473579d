/*
 * Reads and writes the slots and modules of a modular device. EcInfoSlotList.DeserializeXml sets
 * its own increments first, then reads the slot group data and each Slot, passing itself along.
 * That order matters: a slot that lacks an increment copies the list's value at read time.
 * ModuleAllowed decides whether a module type may go into a slot, judging by module class or by
 * ident. EcInfoModuleType holds a module's ident, class, PDOs and CoE init commands, and
 * EcInfoModuleTypeList groups the modules of one Modules element under a key. Every SerializeToXml
 * writes its element back in the form its reader accepts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using EcResources.Logger;

namespace EcEniEngine
{
    /// <summary>
    /// The slots of a modular device (ESI Slots element) with the increments that shift the PDO and
    /// object indices of a module by its slot (SlotPdoIncrement, SlotIndexIncrement) or slot group
    /// (SlotGroupIndexIncrement).
    /// </summary>
    internal class EcInfoSlotList : List<EcInfoSlot>
    {
        /// <summary>
        /// True when the attribute is absent.
        /// </summary>
        public bool DownloadModuleIdentList { get; set; }
        /// <summary>
        /// The three increments default to 0 and serve as fallbacks for slots that don't set their
        /// own.
        /// </summary>
        public uint SlotPdoIncrement { get; set; }
        public uint SlotIndexIncrement { get; set; }
        public uint SlotGroupIndexIncrement { get; set; }
        public List<EcInfoSlotGroupData> SlotGroupDataList { get; private set; }

        public EcInfoSlotList()
        {
            SlotGroupDataList = new List<EcInfoSlotGroupData>();
        }

        /// <summary>
        /// The list's attributes are set in the initializer before any Slot is read, because slots
        /// copy them as defaults.
        /// </summary>
        public static EcInfoSlotList DeserializeXml(EcSerializationInfo serInfo, XPathNavigator slotsNode)
        {
            var list = new EcInfoSlotList
            {
                DownloadModuleIdentList = EcInfoXml.Bool(serInfo, slotsNode, "DownloadModuleIdentList") ?? true,
                SlotPdoIncrement = EcInfoXml.Uint(serInfo, slotsNode, "SlotPdoIncrement") ?? 0,
                SlotIndexIncrement = EcInfoXml.Uint(serInfo, slotsNode, "SlotIndexIncrement") ?? 0,
                SlotGroupIndexIncrement = EcInfoXml.Uint(serInfo, slotsNode, "SlotGroupIndexIncrement") ?? 0
            };
            // Group data comes from SlotGroupData elements, each with a group number defaulting to
            // 0.
            XPathNodeIterator it = slotsNode.Select("SlotGroupData");
            while (it.MoveNext())
            {
                list.SlotGroupDataList.Add(new EcInfoSlotGroupData
                {
                    SlotGroup = EcInfoXml.Uint(serInfo, it.Current, "SlotGroup") ?? 0,
                    Name = EcInfoXml.MultiLangText(serInfo, it.Current, "Name"),
                    ImageData = EcInfoXml.Binary(serInfo, it.Current, "ImageData16x14")
                });
            }
            it = slotsNode.Select("Slot");
            while (it.MoveNext())
                list.Add(EcInfoSlot.DeserializeXml(serInfo, it.Current, list));
            return list;
        }

        public void SerializeToXml(XmlWriter writer)
        {
            writer.WriteStartElement("Slots");
            // Always written as 1 or 0, even when the value came from the default.
            writer.WriteAttributeString("DownloadModuleIdentList", DownloadModuleIdentList ? "1" : "0");
            // Increments are always written in hex, even when zero.
            writer.WriteAttributeString("SlotPdoIncrement", EcInfoXml.Hex(SlotPdoIncrement));
            writer.WriteAttributeString("SlotIndexIncrement", EcInfoXml.Hex(SlotIndexIncrement));
            writer.WriteAttributeString("SlotGroupIndexIncrement", EcInfoXml.Hex(SlotGroupIndexIncrement));
            foreach (var data in SlotGroupDataList)
            {
                writer.WriteStartElement("SlotGroupData");
                writer.WriteAttributeString("SlotGroup", data.SlotGroup.ToString());
                if (data.Name != null) writer.WriteElementString("Name", data.Name);
                if (data.ImageData != null) writer.WriteElementString("ImageData16x14", EcXmlUtility.ToHexBinary(data.ImageData));
                writer.WriteEndElement();
            }
            // Slots follow the group data, the same order the reader expects.
            foreach (var slot in this) slot.SerializeToXml(writer);
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Name and image shared by the slots of one slot group
    /// </summary>
    internal class EcInfoSlotGroupData
    {
        public uint SlotGroup { get; set; }
        public string Name { get; set; }
        public byte[] ImageData { get; set; }
    }

    /// <summary>
    /// One slot definition (Slot element) standing for up to MaxInstances slots. A module fits when
    /// its class is one of ModuleClasses, or, for slots listing module idents, when its ident is
    /// listed. Increments missing on the slot come from its slot list.
    /// </summary>
    internal class EcInfoSlot
    {
        /// <summary>
        /// Back reference to the list that holds this slot, set once in the constructor.
        /// </summary>
        public EcInfoSlotList SlotList { get; private set; }
        public string Name { get; set; }
        public uint MinInstances { get; set; }
        /// <summary>
        /// Defaults to 1 when the attribute is absent.
        /// </summary>
        public uint MaxInstances { get; set; }
        public uint SlotGroup { get; set; }
        public uint SlotPdoIncrement { get; set; }
        public uint SlotIndexIncrement { get; set; }
        /// <summary>
        /// Unlike the other increments, this one has no list-level value and defaults to 0.
        /// </summary>
        public uint SlotGroupPdoIncrement { get; set; }
        public uint SlotGroupIndexIncrement { get; set; }
        public byte[] ImageData16X14 { get; set; }
        public List<EcInfoModuleClass> ModuleClasses { get; private set; }
        public List<uint> ModuleIdents { get; private set; }
        /// <summary>The module a new slave has in this slot (ModuleIdent Default="1"), if any.</summary>
        public uint? DefaultModuleIdent { get; set; }

        public EcInfoSlot(EcInfoSlotList slotList)
        {
            SlotList = slotList;
            ModuleClasses = new List<EcInfoModuleClass>();
            ModuleIdents = new List<uint>();
        }

        /// <summary>
        /// A class list wins over idents: with classes present, idents are not checked. A slot with
        /// classes AI and ident 0x10 rejects a DO module with ident 0x10. A slot with neither
        /// classes nor idents accepts any module.
        /// </summary>
        public bool ModuleAllowed(EcInfoModuleType moduleType)
        {
            // A null module type is rejected.
            if (InternalError.AssertArgument(moduleType != null, "ModuleAllowed: moduleType is null!")) return false;

            if (ModuleClasses.Count > 0)
                return ModuleClasses.Any(c => c.Class == moduleType.ModuleClass);
            return ModuleIdents.Count == 0 || ModuleIdents.Contains(moduleType.ModuleIdent);
        }

        public static EcInfoSlot DeserializeXml(EcSerializationInfo serInfo, XPathNavigator slotNode, EcInfoSlotList slotList)
        {
            var slot = new EcInfoSlot(slotList)
            {
                Name = EcInfoXml.MultiLangText(serInfo, slotNode, "Name"),
                MinInstances = EcInfoXml.Uint(serInfo, slotNode, "MinInstances") ?? 0,
                MaxInstances = EcInfoXml.Uint(serInfo, slotNode, "MaxInstances") ?? 1,
                SlotGroup = EcInfoXml.Uint(serInfo, slotNode, "SlotGroup") ?? 0,
                SlotPdoIncrement = EcInfoXml.Uint(serInfo, slotNode, "SlotPdoIncrement") ?? slotList.SlotPdoIncrement,
                SlotIndexIncrement = EcInfoXml.Uint(serInfo, slotNode, "SlotIndexIncrement") ?? slotList.SlotIndexIncrement,
                SlotGroupPdoIncrement = EcInfoXml.Uint(serInfo, slotNode, "SlotGroupPdoIncrement") ?? 0,
                SlotGroupIndexIncrement = EcInfoXml.Uint(serInfo, slotNode, "SlotGroupIndexIncrement") ?? slotList.SlotGroupIndexIncrement,
                ImageData16X14 = EcInfoXml.Binary(serInfo, slotNode, "ImageData16x14")
            };
            XPathNodeIterator it = slotNode.Select("ModuleClass");
            while (it.MoveNext())
            {
                slot.ModuleClasses.Add(new EcInfoModuleClass
                {
                    Class = it.Current.GetAttribute("Class", ""),
                    Name = EcInfoXml.MultiLangText(serInfo, it.Current, "Name"),
                    ImageData16X14 = EcInfoXml.Binary(serInfo, it.Current, "ImageData16x14")
                });
            }
            it = slotNode.Select("ModuleIdent");
            while (it.MoveNext())
            {
                slot.ModuleIdents.Add(EcXmlUtility.ParseHexInt(serInfo, it.Current));
                // The ident just added becomes the default when its Default attribute is true; if
                // several are marked, the last one wins.
                if (EcXmlUtility.ParseBoolean(it.Current.GetAttribute("Default", ""))) slot.DefaultModuleIdent = slot.ModuleIdents.Last();
            }
            return slot;
        }

        public void SerializeToXml(XmlWriter writer)
        {
            writer.WriteStartElement("Slot");
            writer.WriteAttributeString("MinInstances", MinInstances.ToString());
            writer.WriteAttributeString("MaxInstances", MaxInstances.ToString());
            writer.WriteAttributeString("SlotGroup", SlotGroup.ToString());
            // All increments are written, inherited ones included, so a written slot carries
            // explicit values and no longer depends on the list.
            writer.WriteAttributeString("SlotPdoIncrement", EcInfoXml.Hex(SlotPdoIncrement));
            writer.WriteAttributeString("SlotIndexIncrement", EcInfoXml.Hex(SlotIndexIncrement));
            writer.WriteAttributeString("SlotGroupPdoIncrement", EcInfoXml.Hex(SlotGroupPdoIncrement));
            writer.WriteAttributeString("SlotGroupIndexIncrement", EcInfoXml.Hex(SlotGroupIndexIncrement));
            if (Name != null) writer.WriteElementString("Name", Name);
            foreach (var moduleClass in ModuleClasses)
            {
                writer.WriteStartElement("ModuleClass");
                // A null class is written as an empty attribute, matching what the reader stores
                // for a missing one.
                writer.WriteAttributeString("Class", moduleClass.Class ?? "");
                if (moduleClass.Name != null) writer.WriteElementString("Name", moduleClass.Name);
                if (moduleClass.ImageData16X14 != null) writer.WriteElementString("ImageData16x14", EcXmlUtility.ToHexBinary(moduleClass.ImageData16X14));
                writer.WriteEndElement();
            }
            // Module idents are written in hex, in list order.
            foreach (var ident in ModuleIdents) writer.WriteElementString("ModuleIdent", EcInfoXml.Hex(ident));
            if (ImageData16X14 != null) writer.WriteElementString("ImageData16x14", EcXmlUtility.ToHexBinary(ImageData16X14));
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// A class of modules a slot accepts (Slot/ModuleClass)
    /// </summary>
    internal class EcInfoModuleClass
    {
        public string Class { get; set; }
        public string Name { get; set; }
        public byte[] ImageData16X14 { get; set; }
    }

    /// <summary>
    /// One module of a modular device (Modules/Module): its ident and class, PDOs and CoE init
    /// commands.
    /// </summary>
    internal class EcInfoModuleType
    {
        public string Type { get; set; }
        public uint ModuleIdent { get; set; }
        public string ModuleClass { get; set; }
        public string Name { get; set; }
        public byte[] ImageData16X14 { get; set; }
        public List<EcInfoPdo> RxPdo { get; private set; }
        public List<EcInfoPdo> TxPdo { get; private set; }
        public List<EcInfoPdo> SafetyParaMapping { get; private set; }
        /// <summary>
        /// The four lists are populated only by DeserializeXml; the class has no constructor that
        /// creates them.
        /// </summary>
        public List<EcInfoCoEInitCommand> CoEInitCommands { get; private set; }

        public static EcInfoModuleType DeserializeXml(EcSerializationInfo serInfo, XPathNavigator moduleNode)
        {
            var module = new EcInfoModuleType
            {
                Name = EcInfoXml.MultiLangText(serInfo, moduleNode, "Name"),
                ImageData16X14 = EcInfoXml.Binary(serInfo, moduleNode, "ImageData16x14"),
                RxPdo = EcInfoPdo.DeserializeXml(serInfo, moduleNode.Select("RxPdo"), EcPdoType.EOutput),
                TxPdo = EcInfoPdo.DeserializeXml(serInfo, moduleNode.Select("TxPdo"), EcPdoType.EInput),
                SafetyParaMapping = EcInfoPdo.DeserializeXml(serInfo, moduleNode.Select("SafetyParaMapping"), EcPdoType.EOutput)
            };
            XPathNavigator typeNode = moduleNode.SelectSingleNode("Type");
            if (typeNode != null)
            {
                module.Type = typeNode.Value;
                // Without a Type element, Type and ModuleClass stay null and ModuleIdent stays 0.
                module.ModuleIdent = EcInfoXml.Uint(serInfo, typeNode, "ModuleIdent") ?? 0;
                string moduleClass = typeNode.GetAttribute("ModuleClass", "");
                // An absent or empty ModuleClass attribute is stored as null, and SerializeToXml
                // then leaves it out.
                module.ModuleClass = moduleClass.Length > 0 ? moduleClass : null;
            }
            XPathNavigator coeNode = moduleNode.SelectSingleNode("Mailbox/CoE");
            // An empty list when the module has no Mailbox/CoE, so the writer can test Count
            // without a null check.
            module.CoEInitCommands = coeNode != null ? EcInfoCoEInitCommand.DeserializeList(serInfo, coeNode) : new List<EcInfoCoEInitCommand>();
            return module;
        }

        public void SerializeToXml(XmlWriter writer)
        {
            writer.WriteStartElement("Module");
            writer.WriteStartElement("Type");
            writer.WriteAttributeString("ModuleIdent", EcInfoXml.Hex(ModuleIdent));
            if (ModuleClass != null) writer.WriteAttributeString("ModuleClass", ModuleClass);
            // A null Type is written as empty text.
            writer.WriteString(Type ?? "");
            writer.WriteEndElement();
            if (Name != null) writer.WriteElementString("Name", Name);
            // TxPdo comes first, then RxPdo, then the safety parameter mapping under its own
            // element name.
            foreach (var pdo in TxPdo) pdo.SerializeToXml(writer);
            foreach (var pdo in RxPdo) pdo.SerializeToXml(writer);
            foreach (var pdo in SafetyParaMapping) pdo.SerializeToXml(writer, "SafetyParaMapping");
            // The Mailbox/CoE wrapper is written only when there is at least one command.
            if (CoEInitCommands.Count > 0)
            {
                writer.WriteStartElement("Mailbox");
                writer.WriteStartElement("CoE");
                foreach (var cmd in CoEInitCommands) cmd.SerializeToXml(writer);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            if (ImageData16X14 != null) writer.WriteElementString("ImageData16x14", EcXmlUtility.ToHexBinary(ImageData16X14));
            writer.WriteEndElement();
        }

        public override string ToString()
        {
            // Returns null when the module had no Type element.
            return Type;
        }
    }

    /// <summary>
    /// The modules of one Modules element, keyed by the file that holds them (the ESI itself or an
    /// InfoReference). The engine's modules cache shares one list between all slaves naming the
    /// same file; ReferenceCounter counts those slaves when the cache is repacked.
    /// </summary>
    internal class EcInfoModuleTypeList : List<EcInfoModuleType>
    {
        /// <summary>
        /// Identifies the file that holds these modules; it is set in the constructor and written
        /// as the Key attribute.
        /// </summary>
        public string Key { get; private set; }
        public uint ReferenceCounter { get; set; }

        public EcInfoModuleTypeList(string key)
        {
            Key = key;
        }

        /// <summary>
        /// Appends to any modules already in the list; existing ones are not cleared.
        /// </summary>
        public void DeserializeXml(EcSerializationInfo serInfo, XPathNavigator modulesNode)
        {
            if (InternalError.AssertArgument(serInfo != null && modulesNode != null, "DeserializeXml: serInfo or modulesNode is null!")) return;

            XPathNodeIterator it = modulesNode.Select("Module");
            while (it.MoveNext())
                Add(EcInfoModuleType.DeserializeXml(serInfo, it.Current));
        }

        public void SerializeToXml(XmlWriter writer)
        {
            if (InternalError.AssertArgument(writer != null, "SerializeToXml: writer is null!")) return;

            // Modules are written in list order under a Modules element that carries the key.
            writer.WriteStartElement("Modules");
            writer.WriteAttributeString("Key", Key);
            foreach (var module in this) module.SerializeToXml(writer);
            writer.WriteEndElement();
        }
    }
}
