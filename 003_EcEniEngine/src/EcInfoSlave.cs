/*
 * Reads one ESI device into typed lists and properties and writes it back in a form it can read
 * again. There are two entry points. One reads a device node handed over in EcDeviceData and
 * parses each module list the device refers to, sharing parsed lists through modulesCache by file
 * name. The other reads the project form and can only take module lists that are already in
 * modulesCache. Both run DeserializeDevice and then AddModules, which merges every module list
 * once into Modules. EcInfoXml holds the small attribute readers and hex writers used by both
 * directions.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using EcResources.Logger;

namespace EcEniEngine
{
    /// <summary>
    /// The typed information of one ESI device (ETG.2000 Device element): identity, sync managers,
    /// FMMUs, sync units, PDOs, mailbox, DC, slots and modules, sub devices and ports. It is read from
    /// the device node EcEsiCache hands over and written back in the same form for a project.
    /// </summary>
    internal class EcInfoSlave
    {
        /// <summary>
        /// MdpSupportType uses only these two values, mapping MdpSupported true to EAnyWithAny and
        /// false to ENone.
        /// </summary>
        public enum EMdpSupportType
        {
            ENone,
            EAnyWithAny
        }

        /// <summary>
        /// Set only as the last step of DeserializeDevice and never reset, so it stays false if an
        /// argument check returns early or reading throws before the end.
        /// </summary>
        private bool _infoLoaded;

        /// <summary>
        /// The slave configuration this information belongs to
        /// </summary>
        public EcConfigSlave Configuration { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public uint ProductCode { get; set; }
        /// <summary>
        /// Null when the Type element has no RevisionNo attribute; SerializeToXml then omits the
        /// attribute, so the absence survives a round trip.
        /// </summary>
        public uint? RevisionNo { get; set; }
        /// <summary>
        /// Zero when the attribute is missing, and SerializeToXml writes no SerialNo for zero.
        /// </summary>
        public uint SerialNo { get; set; }
        /// <summary>
        /// One letter per port, e.g. "YY" (MII) or "KK" (E-bus)
        /// </summary>
        public string Physics { get; set; }
        public bool Invisible { get; set; }
        /// <summary>
        /// The slave's process data must be read and written with LRD/LWR instead of LRW
        /// (Device@UseLrdLwr)
        /// </summary>
        public bool UseLrdLwr { get; set; }
        public ushort? IdentificationAdo { get; set; }
        /// <summary>
        /// Either 0 or 0x134: it becomes 0x134 only when IdentificationReg134 parses as true, and
        /// only that value is written back as the element.
        /// </summary>
        public ushort IdentificationValueRegister { get; set; }
        /// <summary>
        /// A separate document built from the VendorSpecific element's outer XML; its root element
        /// is written back unchanged.
        /// </summary>
        public XmlDocument VendorSpecific { get; set; }

        /// <summary>
        /// Filled from TxPdo elements, while OutputPdos comes from RxPdo.
        /// </summary>
        public List<EcInfoPdo> InputPdos { get; private set; }
        public List<EcInfoPdo> OutputPdos { get; private set; }
        public List<EcInfoSyncManager> SyncManagers { get; private set; }
        public List<EcInfoFmmu> Fmmus { get; private set; }
        public List<EcInfoSyncUnit> SyncUnits { get; private set; }
        public EcInfoMailbox Mailbox { get; set; }
        public EcInfoDc Dc { get; set; }
        public EcInfoEeprom Eeprom { get; set; }
        public EcInfoSlotList Slots { get; set; }
        /// <summary>
        /// All modules the device can take, from every module list in InfoReferenceList
        /// </summary>
        public EcInfoModuleTypeList Modules { get; private set; }
        /// <summary>
        /// Holds each module list at most once, in the order added; each entry becomes one
        /// InfoReference element when written.
        /// </summary>
        public List<EcInfoModuleTypeList> InfoReferenceList { get; private set; }
        public List<EcInfoSubDevice> SubDevices { get; private set; }
        public List<EcInfoPort> Ports { get; private set; }
        /// <summary>
        /// The profiles (Profile elements); only the first one is read
        /// </summary>
        public List<EcInfoProfile> Profiles { get; private set; }

        /// <summary>
        /// Null-safe because Profiles stays null until a device node has been read.
        /// </summary>
        public EcInfoProfile FirstProfile
        {
            get { return Profiles == null ? null : Profiles.FirstOrDefault(); }
        }

        /// <summary>
        /// Lists start empty, but Mailbox, Dc, Eeprom, Slots, Modules and Profiles stay null until
        /// read, and several properties below test for that null.
        /// </summary>
        public EcInfoSlave()
        {
            InputPdos = new List<EcInfoPdo>();
            OutputPdos = new List<EcInfoPdo>();
            SyncManagers = new List<EcInfoSyncManager>();
            Fmmus = new List<EcInfoFmmu>();
            SyncUnits = new List<EcInfoSyncUnit>();
            InfoReferenceList = new List<EcInfoModuleTypeList>();
            SubDevices = new List<EcInfoSubDevice>();
            Ports = new List<EcInfoPort>();
        }

        public bool MailboxSupported { get { return Mailbox != null; } }
        /// <summary>
        /// A Dc element without any OpMode child does not count as DC support.
        /// </summary>
        public bool DcSupported { get { return Dc != null && Dc.OpModes.Count > 0; } }
        public bool MdpSupported { get { return Slots != null && Slots.Count > 0; } }
        public EMdpSupportType MdpSupportType { get { return MdpSupported ? EMdpSupportType.EAnyWithAny : EMdpSupportType.ENone; } }

        /// <summary>
        /// Some PDO or DC op mode samples more than once per cycle (OSFac)
        /// </summary>
        public bool DcWithOversampling
        {
            get
            {
                // False whenever DcSupported is false, even when a device PDO has OsFac; otherwise
                // device PDOs and the PDOs assigned by any op mode are both checked.
                return DcSupported && (InputPdos.Concat(OutputPdos).Any(p => p.OsFac != null)
                    || Dc.OpModes.Any(o => o.SmList != null && o.SmList.Any(sm => sm.Pdos.Any(p => p.OsFac != null))));
            }
        }

        public bool HasSafetyParaMapping
        {
            // False when the device refers to no module lists, because Modules is then still null.
            get { return Modules != null && Modules.Any(m => m.SafetyParaMapping.Count > 0); }
        }

        /// <summary>
        /// False until a device node has been read, e.g. for a slave made without an ESI
        /// </summary>
        public bool InfoLoaded()
        {
            return _infoLoaded;
        }

        /// <summary>
        /// The sync unit of the FMMU that serves the given sync manager, null when no FMMU names one
        /// </summary>
        public uint? GetSyncUnitForSm(uint sm)
        {
            // When several FMMUs name the same sync manager, the first in ESI order decides.
            EcInfoFmmu fmmu = Fmmus.FirstOrDefault(f => f.Sm == sm);
            return fmmu == null ? null : fmmu.Su;
        }

        /// <summary>
        /// Reads the device of an ESI with its modules: each module list the device data refers to
        /// (its ESI's Modules, InfoReference files) is taken from modulesCache by file name, or read
        /// and added there.
        /// </summary>
        internal void DeserializeXml(EcSerializationInfo serInfo, EcDeviceData deviceData, IDictionary<string, EcInfoModuleTypeList> modulesCache = null)
        {
            // Returns when the argument check reports a failure, leaving the object unread and
            // InfoLoaded false.
            if (InternalError.AssertArgument(serInfo != null && deviceData != null && deviceData.DeviceNode != null,
                "EcInfoSlave.DeserializeXml: serInfo or deviceData is null!")) return;

            DeserializeDevice(serInfo, deviceData.DeviceNode);
            foreach (EcEsiReference reference in deviceData.ModulesReferences)
            {
                EcInfoModuleTypeList modules;
                // A cache hit reuses the list without parsing; on a miss a reference without an
                // XML node is skipped entirely.
                if (modulesCache == null || !modulesCache.TryGetValue(reference.Filename, out modules))
                {
                    if (reference.XmlNode == null) continue;
                    modules = new EcInfoModuleTypeList(reference.Filename);
                    modules.DeserializeXml(serInfo, reference.XmlNode);
                    // Storing the list lets later devices that refer to the same file get the same
                    // instance, which AddModules then recognises.
                    if (modulesCache != null) modulesCache[reference.Filename] = modules;
                }
                AddModules(modules);
            }
        }

        /// <summary>
        /// Reads a device node as SerializeToXml writes it; its InfoReference keys are looked up in
        /// modulesCache.
        /// </summary>
        public void DeserializeXml(EcSerializationInfo serInfo, XPathNavigator deviceNode, IDictionary<string, EcInfoModuleTypeList> modulesCache = null)
        {
            if (InternalError.AssertArgument(serInfo != null && deviceNode != null, "EcInfoSlave.DeserializeXml: serInfo or deviceNode is null!")) return;

            DeserializeDevice(serInfo, deviceNode);
            XPathNodeIterator it = deviceNode.Select("InfoReference");
            while (it.MoveNext())
            {
                EcInfoModuleTypeList modules;
                // Keys that are missing from modulesCache, or any key when there is no cache, are
                // skipped without notice, so those modules are absent from this slave.
                if (modulesCache != null && modulesCache.TryGetValue(it.Current.Value, out modules))
                    AddModules(modules);
            }
        }

        private void AddModules(EcInfoModuleTypeList modules)
        {
            // Compared by instance, so a list reached twice through the cache is merged only once.
            if (InfoReferenceList.Contains(modules)) return;
            InfoReferenceList.Add(modules);
            // Created on the first merge, so Modules stays null for a device without module lists.
            if (Modules == null) Modules = new EcInfoModuleTypeList(null);
            Modules.AddRange(modules);
        }

        private void DeserializeDevice(EcSerializationInfo serInfo, XPathNavigator deviceNode)
        {
            // Without a Type element, Type, ProductCode, RevisionNo and SerialNo keep their
            // previous values.
            XPathNavigator typeNode = deviceNode.SelectSingleNode("Type");
            if (typeNode != null)
            {
                Type = typeNode.Value;
                ProductCode = EcInfoXml.Uint(serInfo, typeNode, "ProductCode") ?? 0;
                RevisionNo = EcInfoXml.Uint(serInfo, typeNode, "RevisionNo");
                SerialNo = EcInfoXml.Uint(serInfo, typeNode, "SerialNo") ?? 0;
            }
            Name = EcInfoXml.MultiLangText(serInfo, deviceNode, "Name");
            // GetAttribute returns an empty string when the attribute is missing, so Physics is ""
            // rather than null; SerializeToXml skips empty physics.
            Physics = deviceNode.GetAttribute("Physics", "");
            Invisible = EcInfoXml.Bool(serInfo, deviceNode, "Invisible") ?? false;
            UseLrdLwr = EcInfoXml.Bool(serInfo, deviceNode, "UseLrdLwr") ?? false;

            XPathNavigator node = deviceNode.SelectSingleNode("Info/IdentificationAdo");
            if (node != null) IdentificationAdo = (ushort)EcXmlUtility.ParseHexInt(serInfo, node);
            node = deviceNode.SelectSingleNode("Info/IdentificationReg134");
            // Any other value, or a missing element, leaves the register at 0.
            if (node != null && EcXmlUtility.ParseBoolean(serInfo, node.Value)) IdentificationValueRegister = 0x134;
            XPathNodeIterator it = deviceNode.Select("Info/Port");
            while (it.MoveNext())
            {
                Ports.Add(new EcInfoPort
                {
                    Type = EcInfoXml.Text(serInfo, it.Current, "Type"),
                    Label = EcInfoXml.Text(serInfo, it.Current, "Label")
                });
            }

            it = deviceNode.Select("Sm");
            while (it.MoveNext()) SyncManagers.Add(EcInfoSyncManager.DeserializeXml(serInfo, it.Current));
            it = deviceNode.Select("Fmmu");
            while (it.MoveNext()) Fmmus.Add(EcInfoFmmu.DeserializeXml(serInfo, it.Current));
            it = deviceNode.Select("Su");
            while (it.MoveNext()) SyncUnits.Add(EcInfoSyncUnit.DeserializeXml(serInfo, it.Current, this));
            // RxPdo elements are outputs and TxPdo elements inputs, seen from the master.
            OutputPdos.AddRange(EcInfoPdo.DeserializeXml(serInfo, deviceNode.Select("RxPdo"), EcPdoType.EOutput));
            InputPdos.AddRange(EcInfoPdo.DeserializeXml(serInfo, deviceNode.Select("TxPdo"), EcPdoType.EInput));

            node = deviceNode.SelectSingleNode("Mailbox");
            if (node != null)
            {
                Mailbox = EcInfoMailbox.DeserializeXml(serInfo, node);
                // Depends on the FMMUs having been read above; reading the mailbox earlier would
                // always leave MboxStateSupported false.
                Mailbox.MboxStateSupported = Fmmus.Any(f => f.Type == EcFmmuType.EMboxstate);
            }
            node = deviceNode.SelectSingleNode("Dc");
            if (node != null) Dc = EcInfoDc.DeserializeXml(serInfo, node);
            node = deviceNode.SelectSingleNode("Eeprom");
            if (node != null)
                Eeprom = new EcInfoEeprom
                {
                    ByteSize = (node.SelectSingleNode("ByteSize") != null) ? EcXmlUtility.ParseHexInt(serInfo, node.SelectSingleNode("ByteSize")) : (uint?)null,
                    ConfigData = EcInfoXml.Binary(serInfo, node, "ConfigData"),
                    BootStrap = EcInfoXml.Binary(serInfo, node, "BootStrap")
                };
            node = deviceNode.SelectSingleNode("Slots");
            if (node != null) Slots = EcInfoSlotList.DeserializeXml(serInfo, node);

            it = deviceNode.Select("SubDevice");
            while (it.MoveNext())
            {
                SubDevices.Add(new EcInfoSubDevice
                {
                    ProductCode = EcInfoXml.Uint(serInfo, it.Current, "ProductCode") ?? 0,
                    RevisionNo = EcInfoXml.Uint(serInfo, it.Current, "RevisionNo") ?? 0,
                    PreviousDevice = EcInfoXml.Uint(serInfo, it.Current, "PreviousDevice") ?? 0,
                    PreviousPortNo = EcInfoXml.Uint(serInfo, it.Current, "PreviousPortNo") ?? 0
                });
            }
            node = deviceNode.SelectSingleNode("VendorSpecific");
            if (node != null)
            {
                VendorSpecific = new XmlDocument();
                VendorSpecific.LoadXml(node.OuterXml);
            }

            // EcInfoProfile finds the dictionary files through serInfo's slave configuration
            Profiles = EcInfoProfile.DeserializeXml(serInfo, deviceNode.Select("Profile"));
            // Marks the object as read only after every part above has been taken.
            _infoLoaded = true;
        }

        /// <summary>
        /// Writes the device in the form DeserializeXml reads; module lists are written as
        /// InfoReference keys, their content goes to the modules cache.
        /// </summary>
        public void SerializeToXml(XmlWriter writer)
        {
            if (InternalError.AssertArgument(writer != null, "EcInfoSlave.SerializeToXml: writer is null!")) return;

            // Writes Device with Physics, Invisible and UseLrdLwr as attributes; false flags and
            // empty physics are omitted, which the reader turns back into false and "".
            writer.WriteStartElement("Device");
            if (!string.IsNullOrEmpty(Physics)) writer.WriteAttributeString("Physics", Physics);
            if (Invisible) writer.WriteAttributeString("Invisible", "1");
            if (UseLrdLwr) writer.WriteAttributeString("UseLrdLwr", "1");
            writer.WriteStartElement("Type");
            writer.WriteAttributeString("ProductCode", EcInfoXml.Hex(ProductCode));
            // ProductCode is always written as hex, while RevisionNo is written only when known.
            if (RevisionNo != null) writer.WriteAttributeString("RevisionNo", EcInfoXml.Hex(RevisionNo.Value));
            if (SerialNo != 0) writer.WriteAttributeString("SerialNo", SerialNo.ToString());
            writer.WriteString(Type ?? "");
            writer.WriteEndElement();
            if (Name != null) writer.WriteElementString("Name", Name);

            writer.WriteStartElement("Info");
            if (IdentificationAdo != null) writer.WriteElementString("IdentificationAdo", EcInfoXml.Hex(IdentificationAdo.Value));
            // Written only for the one value the reader can produce, so 0 and 0x134 both
            // round-trip.
            if (IdentificationValueRegister == 0x134) writer.WriteElementString("IdentificationReg134", "1");
            foreach (var port in Ports)
            {
                writer.WriteStartElement("Port");
                if (port.Type != null) writer.WriteElementString("Type", port.Type);
                if (port.Label != null) writer.WriteElementString("Label", port.Label);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            // Profiles are written before FMMUs and sync managers; the reader selects each element
            // by name, so this order is not needed for reading back.
            if (Profiles != null) EcInfoProfile.SerializeToXml(writer, Profiles);
            foreach (var fmmu in Fmmus) fmmu.SerializeToXml(writer);
            foreach (var sm in SyncManagers) sm.SerializeToXml(writer);
            foreach (var su in SyncUnits) su.SerializeToXml(writer);
            foreach (var pdo in OutputPdos) pdo.SerializeToXml(writer);
            foreach (var pdo in InputPdos) pdo.SerializeToXml(writer);
            if (Mailbox != null) Mailbox.SerializeToXml(writer);
            if (Dc != null) Dc.SerializeToXml(writer);
            if (Slots != null) Slots.SerializeToXml(writer);
            if (Eeprom != null)
            {
                writer.WriteStartElement("Eeprom");
                if (Eeprom.ByteSize != null) writer.WriteElementString("ByteSize", Eeprom.ByteSize.Value.ToString());
                if (Eeprom.ConfigData != null) writer.WriteElementString("ConfigData", EcXmlUtility.ToHexBinary(Eeprom.ConfigData));
                if (Eeprom.BootStrap != null) writer.WriteElementString("BootStrap", EcXmlUtility.ToHexBinary(Eeprom.BootStrap));
                writer.WriteEndElement();
            }
            // One InfoReference per merged module list, holding the key the project reader looks
            // up in modulesCache.
            foreach (var modules in InfoReferenceList) writer.WriteElementString("InfoReference", modules.Key);
            foreach (var sub in SubDevices)
            {
                writer.WriteStartElement("SubDevice");
                writer.WriteAttributeString("ProductCode", EcInfoXml.Hex(sub.ProductCode));
                writer.WriteAttributeString("RevisionNo", EcInfoXml.Hex(sub.RevisionNo));
                writer.WriteAttributeString("PreviousDevice", sub.PreviousDevice.ToString());
                writer.WriteAttributeString("PreviousPortNo", sub.PreviousPortNo.ToString());
                writer.WriteEndElement();
            }
            // Nothing is written when VendorSpecific was never read or its document has no root
            // element.
            if (VendorSpecific != null && VendorSpecific.DocumentElement != null) VendorSpecific.DocumentElement.WriteTo(writer);
            writer.WriteEndElement();
        }

        public override string ToString()
        {
            // Null when the device node had no Type element.
            return Type;
        }
    }

    /// <summary>
    /// A slave inside this device (e.g. behind its internal port) the ESI lists as SubDevice
    /// </summary>
    internal class EcInfoSubDevice
    {
        public uint ProductCode { get; set; }
        public uint RevisionNo { get; set; }
        /// <summary>
        /// Zero when the SubDevice element has no PreviousDevice attribute, as are the other three
        /// values here.
        /// </summary>
        public uint PreviousDevice { get; set; }
        public uint PreviousPortNo { get; set; }
    }

    /// <summary>
    /// One port of the device (Info/Port): its kind and the label printed on the device
    /// </summary>
    internal class EcInfoPort
    {
        public string Type { get; set; }
        public string Label { get; set; }
    }

    /// <summary>
    /// EEPROM content of the device (Eeprom); BootStrap holds the bootstrap mailbox offsets and sizes
    /// </summary>
    internal class EcInfoEeprom
    {
        public uint? ByteSize { get; set; }
        public byte[] ConfigData { get; set; }
        public byte[] BootStrap { get; set; }
    }

    /// <summary>
    /// Small readers of optional ESI attributes and child elements
    /// </summary>
    internal static class EcInfoXml
    {
        /// <summary>
        /// Returns null for a missing or empty attribute and otherwise parses the text, for example
        /// "#x10" to 16.
        /// </summary>
        public static uint? Uint(EcSerializationInfo serInfo, XPathNavigator node, string attribute)
        {
            string value = node.GetAttribute(attribute, "");
            return value.Length == 0 ? (uint?)null : EcXmlUtility.ParseHexInt(value, serInfo, node);
        }

        public static bool? Bool(EcSerializationInfo serInfo, XPathNavigator node, string attribute)
        {
            string value = node.GetAttribute(attribute, "");
            // A missing or empty attribute gives null, which callers use to tell "not given" from
            // false.
            return value.Length == 0 ? (bool?)null : EcXmlUtility.ParseBoolean(serInfo, value);
        }

        /// <summary>
        /// Decimal or #x hex text that may be negative
        /// </summary>
        public static int ParseSigned(EcSerializationInfo serInfo, XPathNavigator node, string text)
        {
            // The sign is removed before the number is parsed: "-#x10" parses "#x10" to 16 and
            // returns -16, and "-500" returns -500.
            text = text.Trim();
            if (text.StartsWith("-"))
                return -(int)EcXmlUtility.ParseHexInt(text.Substring(1), serInfo, node);
            return (int)EcXmlUtility.ParseHexInt(text, serInfo, node);
        }

        public static string Text(EcSerializationInfo serInfo, XPathNavigator node, string child)
        {
            XPathNavigator childNode = node.SelectSingleNode(child);
            return childNode == null ? null : childNode.Value;
        }

        /// <summary>
        /// The text in the language of serInfo, else the first one
        /// </summary>
        public static string MultiLangText(EcSerializationInfo serInfo, XPathNavigator node, string child)
        {
            // Falls back to the plain text of the first matching child when no text in serInfo's
            // language is found, and gives null when there is no such child.
            return EcXmlUtility.ParseMultiLangText(serInfo, node, child) ?? Text(serInfo, node, child);
        }

        public static byte[] Binary(EcSerializationInfo serInfo, XPathNavigator node, string child)
        {
            string text = Text(serInfo, node, child);
            // A missing child gives null, not an empty array, so SerializeToXml can leave the
            // element out.
            return text == null ? null : EcXmlUtility.ParseHexBinary(text);
        }

        public static string Hex(uint value)
        {
            // Uppercase hex with the invariant culture, for example 26 becomes "#x1A".
            return "#x" + value.ToString("X", CultureInfo.InvariantCulture);
        }

        public static void WriteAttr(XmlWriter writer, string name, uint? value)
        {
            // A null value writes no attribute, so an optional attribute stays absent when read
            // back.
            if (value != null) writer.WriteAttributeString(name, value.Value.ToString(CultureInfo.InvariantCulture));
        }

        public static void WriteAttr(XmlWriter writer, string name, bool? value)
        {
            // Booleans are written as "1" or "0", and a null value writes nothing.
            if (value != null) writer.WriteAttributeString(name, value.Value ? "1" : "0");
        }
    }
}
