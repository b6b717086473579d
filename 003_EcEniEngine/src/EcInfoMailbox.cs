/*
 * Holds the Mailbox part of an ESI device description and moves it to and from XML.
 * EcInfoMailbox.DeserializeXml looks for each protocol child element and fills only those present.
 * SerializeToXml writes them back in the fixed order CoE, SoE, AoE, EoE, FoE, VoE. The three kinds
 * of init command share EcInfoInitCommandXml for Fixed, Transition, Data and Comment. Each writer
 * calls WriteStart, then writes its own attributes, then WriteTransitions, its own elements and
 * WriteEnd, because XmlWriter accepts attributes only before the first child element.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.XPath;

namespace EcEniEngine
{
    /// <summary>
    /// Mailbox of an ESI device (Mailbox element): the protocols it supports, each null when not
    /// supported.
    /// </summary>
    internal class EcInfoMailbox
    {
        /// <summary>
        /// Configuration is neither read nor written by the XML methods in these classes, and
        /// MboxStateSupported is likewise left untouched by them.
        /// </summary>
        public EcConfigSlave Configuration { get; set; }
        public bool? DataLinkLayer { get; set; }
        /// <summary>
        /// The device has an FMMU for mailbox state polling (Fmmu MBoxState)
        /// </summary>
        public bool MboxStateSupported { get; set; }
        /// <summary>
        /// Each protocol property is null when its element was absent. SerializeToXml writes an
        /// element only for the non-null ones, so the set of supported protocols survives a round
        /// trip.
        /// </summary>
        public EcInfoMailboxCoE CoE { get; set; }
        public EcInfoMailboxSoE SoE { get; set; }
        public EcInfoMailboxAoE AoE { get; set; }
        public EcInfoMailboxEoE EoE { get; set; }
        public EcInfoMailboxFoE FoE { get; set; }
        public EcInfoMailboxVoE VoE { get; set; }

        public static EcInfoMailbox DeserializeXml(EcSerializationInfo serInfo, XPathNavigator mbxNode)
        {
            var mbx = new EcInfoMailbox { DataLinkLayer = EcInfoXml.Bool(serInfo, mbxNode, "DataLinkLayer") };
            // Only the first element of each protocol name is read.
            XPathNavigator node = mbxNode.SelectSingleNode("CoE");
            if (node != null) mbx.CoE = EcInfoMailboxCoE.DeserializeXml(serInfo, node);
            node = mbxNode.SelectSingleNode("SoE");
            // SoE and AoE have no reader of their own: their init commands are read in place, and
            // SoE keeps nothing else.
            if (node != null) mbx.SoE = new EcInfoMailboxSoE { SoEInitCommands = EcInfoSoEInitCommand.DeserializeList(serInfo, node) };
            node = mbxNode.SelectSingleNode("AoE");
            // AoE keeps only GenerateOwnNetId and its init commands, and a missing flag reads as
            // false.
            if (node != null)
                mbx.AoE = new EcInfoMailboxAoE
                {
                    GenerateOwnNetId = EcInfoXml.Bool(serInfo, node, "GenerateOwnNetId") ?? false,
                    AoEInitCommands = EcInfoAoEInitCommand.DeserializeList(serInfo, node)
                };
            node = mbxNode.SelectSingleNode("EoE");
            if (node != null) mbx.EoE = EcInfoMailboxEoE.DeserializeXml(serInfo, node);
            // FoE and VoE carry no data, so only the presence of the element is recorded.
            if (mbxNode.SelectSingleNode("FoE") != null) mbx.FoE = new EcInfoMailboxFoE();
            if (mbxNode.SelectSingleNode("VoE") != null) mbx.VoE = new EcInfoMailboxVoE();
            return mbx;
        }

        public void SerializeToXml(XmlWriter writer)
        {
            writer.WriteStartElement("Mailbox");
            EcInfoXml.WriteAttr(writer, "DataLinkLayer", DataLinkLayer);
            if (CoE != null) CoE.SerializeToXml(writer);
            // SoE and AoE are written inline, mirroring how DeserializeXml reads them. Their init
            // command lists must be non-null for the loops here.
            if (SoE != null)
            {
                writer.WriteStartElement("SoE");
                foreach (var cmd in SoE.SoEInitCommands) cmd.SerializeToXml(writer);
                writer.WriteEndElement();
            }
            if (AoE != null)
            {
                writer.WriteStartElement("AoE");
                // Written only when true, matching the ?? false default used on reading.
                if (AoE.GenerateOwnNetId) writer.WriteAttributeString("GenerateOwnNetId", "1");
                foreach (var cmd in AoE.AoEInitCommands) cmd.SerializeToXml(writer);
                writer.WriteEndElement();
            }
            if (EoE != null) EoE.SerializeToXml(writer);
            // Empty elements mark FoE and VoE support.
            if (FoE != null) writer.WriteElementString("FoE", "");
            if (VoE != null) writer.WriteElementString("VoE", "");
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// CAN application protocol over EtherCAT: its features and the init commands of the device
    /// </summary>
    internal class EcInfoMailboxCoE
    {
        public EcConfigSlave Configuration { get; set; }
        /// <summary>
        /// Feature flags from the CoE attributes. Each is false unless the ESI sets it, and each is
        /// written back as "1" only when true.
        /// </summary>
        public bool SdoInfo { get; set; }
        public bool PdoAssign { get; set; }
        public bool PdoConfig { get; set; }
        public bool PdoUpload { get; set; }
        public bool CompleteAccess { get; set; }
        public bool DiagHistory { get; set; }
        public string EdsFile { get; set; }
        public List<EcInfoCoEInitCommand> CoEInitCommands { get; set; }

        public static EcInfoMailboxCoE DeserializeXml(EcSerializationInfo serInfo, XPathNavigator coeNode)
        {
            // GetAttribute returns an empty string for a missing attribute. Empty is therefore
            // mapped to null, and the attribute is then left out on writing.
            var edsFile = coeNode.GetAttribute("EdsFile", "");
            return new EcInfoMailboxCoE
            {
                SdoInfo = EcInfoXml.Bool(serInfo, coeNode, "SdoInfo") ?? false,
                PdoAssign = EcInfoXml.Bool(serInfo, coeNode, "PdoAssign") ?? false,
                PdoConfig = EcInfoXml.Bool(serInfo, coeNode, "PdoConfig") ?? false,
                PdoUpload = EcInfoXml.Bool(serInfo, coeNode, "PdoUpload") ?? false,
                CompleteAccess = EcInfoXml.Bool(serInfo, coeNode, "CompleteAccess") ?? false,
                DiagHistory = EcInfoXml.Bool(serInfo, coeNode, "DiagHistory") ?? false,
                EdsFile = edsFile.Length > 0 ? edsFile : null,
                CoEInitCommands = EcInfoCoEInitCommand.DeserializeList(serInfo, coeNode)
            };
        }

        public void SerializeToXml(XmlWriter writer)
        {
            writer.WriteStartElement("CoE");
            if (SdoInfo) writer.WriteAttributeString("SdoInfo", "1");
            if (PdoAssign) writer.WriteAttributeString("PdoAssign", "1");
            if (PdoConfig) writer.WriteAttributeString("PdoConfig", "1");
            if (PdoUpload) writer.WriteAttributeString("PdoUpload", "1");
            if (CompleteAccess) writer.WriteAttributeString("CompleteAccess", "1");
            if (DiagHistory) writer.WriteAttributeString("DiagHistory", "1");
            if (EdsFile != null) writer.WriteAttributeString("EdsFile", EdsFile);
            // The loop needs a non-null list. DeserializeList always supplies one, which is empty
            // when there are no InitCmd elements.
            foreach (var cmd in CoEInitCommands) cmd.SerializeToXml(writer);
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Holds only the SoE init commands; no SoE attributes are kept.
    /// </summary>
    internal class EcInfoMailboxSoE
    {
        public List<EcInfoSoEInitCommand> SoEInitCommands { get; set; }
    }

    /// <summary>
    /// ADS over EtherCAT; GenerateOwnNetId asks the master to give the slave a NetId of its own.
    /// </summary>
    internal class EcInfoMailboxAoE
    {
        public EcConfigSlave Configuration { get; set; }
        public bool GenerateOwnNetId { get; set; }
        public List<EcInfoAoEInitCommand> AoEInitCommands { get; set; }
    }

    /// <summary>
    /// Ethernet over EtherCAT: the ESI features (IP, MAC, TimeStampSupported) and the IP settings
    /// the user gives the slave.
    /// </summary>
    internal class EcInfoMailboxEoE
    {
        public EcConfigSlave Configuration { get; set; }
        /// <summary>
        /// Read from the ESI attribute named IP and written back under that name.
        /// </summary>
        public bool EoESetIpRequest { get; set; }
        public bool TimeStampSupported { get; set; }
        public bool VirtualSwitchPortEnabled { get; set; }
        public bool IpAddressAssigned { get; set; }
        /// <summary>
        /// Set whenever a MacAddress element is read. SerializeToXml writes the address only when
        /// this is true and MacAddress is not null.
        /// </summary>
        public bool UserdefinedMacAddress { get; set; }
        public byte[] MacAddress { get; set; }
        /// <summary>
        /// Null when the element is missing or its text is not an address (see ReadIp).
        /// </summary>
        public IPAddress IpAddress { get; set; }
        public IPAddress SubnetMask { get; set; }
        public IPAddress DefaultGateway { get; set; }
        public IPAddress DnsServerIpAddress { get; set; }
        public string DnsName { get; set; }

        public static EcInfoMailboxEoE DeserializeXml(EcSerializationInfo serInfo, XPathNavigator eoeNode)
        {
            var eoe = new EcInfoMailboxEoE
            {
                EoESetIpRequest = EcInfoXml.Bool(serInfo, eoeNode, "IP") ?? false,
                TimeStampSupported = EcInfoXml.Bool(serInfo, eoeNode, "TimeStampSupported") ?? false,
                VirtualSwitchPortEnabled = EcInfoXml.Bool(serInfo, eoeNode, "VirtualSwitchPortEnabled") ?? false,
                IpAddressAssigned = EcInfoXml.Bool(serInfo, eoeNode, "IpAddressAssigned") ?? false,
                IpAddress = ReadIp(eoeNode, "IpAddress"),
                SubnetMask = ReadIp(eoeNode, "SubnetMask"),
                DefaultGateway = ReadIp(eoeNode, "DefaultGateway"),
                DnsServerIpAddress = ReadIp(eoeNode, "DnsServer"),
                DnsName = EcInfoXml.Text(serInfo, eoeNode, "DnsName")
            };
            // The MAC is hex text turned into bytes by ParseHexBinary. Its presence, not its
            // value, sets UserdefinedMacAddress.
            string mac = EcInfoXml.Text(serInfo, eoeNode, "MacAddress");
            if (mac != null)
            {
                eoe.MacAddress = EcXmlUtility.ParseHexBinary(mac);
                eoe.UserdefinedMacAddress = true;
            }
            return eoe;
        }

        /// <summary>
        /// Reads a child element's text. IPAddress.TryParse accepts both IPv4 and IPv6 forms, and a
        /// missing element or unparsable text gives null rather than an error.
        /// </summary>
        private static IPAddress ReadIp(XPathNavigator eoeNode, string name)
        {
            XPathNavigator node = eoeNode.SelectSingleNode(name);
            IPAddress ip;
            return node != null && IPAddress.TryParse(node.Value, out ip) ? ip : null;
        }

        public void SerializeToXml(XmlWriter writer)
        {
            writer.WriteStartElement("EoE");
            if (EoESetIpRequest) writer.WriteAttributeString("IP", "1");
            if (TimeStampSupported) writer.WriteAttributeString("TimeStampSupported", "1");
            if (VirtualSwitchPortEnabled) writer.WriteAttributeString("VirtualSwitchPortEnabled", "1");
            if (IpAddressAssigned) writer.WriteAttributeString("IpAddressAssigned", "1");
            if (IpAddress != null) writer.WriteElementString("IpAddress", IpAddress.ToString());
            if (SubnetMask != null) writer.WriteElementString("SubnetMask", SubnetMask.ToString());
            if (DefaultGateway != null) writer.WriteElementString("DefaultGateway", DefaultGateway.ToString());
            // The property DnsServerIpAddress maps to the element name DnsServer, the same name
            // ReadIp is given on reading.
            if (DnsServerIpAddress != null) writer.WriteElementString("DnsServer", DnsServerIpAddress.ToString());
            if (DnsName != null) writer.WriteElementString("DnsName", DnsName);
            if (UserdefinedMacAddress && MacAddress != null) writer.WriteElementString("MacAddress", EcXmlUtility.ToHexBinary(MacAddress));
            writer.WriteEndElement();
        }
    }

    internal class EcInfoMailboxFoE
    {
    }

    internal class EcInfoMailboxVoE
    {
    }

    /// <summary>
    /// What the CoE, SoE and AoE init commands have in common
    /// </summary>
    internal interface IEcInfoInitCommand
    {
        bool Fixed { get; set; }
        /// <summary>
        /// Only a getter is declared here. Read appends to the existing list, so each
        /// implementation creates it in its constructor.
        /// </summary>
        List<EcTransitionType> Transition { get; }
        string Comment { get; set; }
        /// <summary>
        /// Raw bytes from the hex text of the Data element; null when the element is absent.
        /// </summary>
        byte[] Data { get; set; }
    }

    /// <summary>
    /// Reading and writing of the parts all init commands share (Fixed, Transition, Data, Comment)
    /// </summary>
    internal static class EcInfoInitCommandXml
    {
        /// <summary>
        /// Fills the shared parts of any init command. Transitions are appended in document order,
        /// and Data and Comment stay null when their elements are missing.
        /// </summary>
        public static void Read(EcSerializationInfo serInfo, XPathNavigator cmdNode, IEcInfoInitCommand cmd)
        {
            cmd.Fixed = EcInfoXml.Bool(serInfo, cmdNode, "Fixed") ?? false;
            XPathNodeIterator it = cmdNode.Select("Transition");
            while (it.MoveNext())
            {
                // A name that Parse cannot resolve gives null and is skipped, so one unknown
                // transition does not fail the whole command.
                EcTransitionType? t = EcTransitionTypeHelper.Parse(it.Current.Value);
                if (t != null) cmd.Transition.Add(t.Value);
            }
            string data = EcInfoXml.Text(serInfo, cmdNode, "Data");
            cmd.Data = data != null ? EcXmlUtility.ParseHexBinary(data) : null;
            cmd.Comment = EcInfoXml.Text(serInfo, cmdNode, "Comment");
        }

        /// <summary>
        /// Opens InitCmd and writes Fixed. The element stays open for the caller's own attributes
        /// until WriteTransitions writes the first child.
        /// </summary>
        public static void WriteStart(XmlWriter writer, IEcInfoInitCommand cmd)
        {
            writer.WriteStartElement("InitCmd");
            if (cmd.Fixed) writer.WriteAttributeString("Fixed", "1");
        }

        /// <summary>
        /// Called after the command's own attributes, since the transitions are child elements
        /// </summary>
        public static void WriteTransitions(XmlWriter writer, IEcInfoInitCommand cmd)
        {
            foreach (var t in cmd.Transition) writer.WriteElementString("Transition", EcTransitionTypeHelper.GetName(t));
        }

        /// <summary>
        /// Writes the trailing Data and Comment elements, leaving out null ones, and closes the
        /// InitCmd element opened by WriteStart.
        /// </summary>
        public static void WriteEnd(XmlWriter writer, IEcInfoInitCommand cmd)
        {
            if (cmd.Data != null) writer.WriteElementString("Data", EcXmlUtility.ToHexBinary(cmd.Data));
            if (cmd.Comment != null) writer.WriteElementString("Comment", cmd.Comment);
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// A CoE SDO download (Ccs 1) or upload (Ccs 2) the master sends in the listed transitions
    /// </summary>
    internal class EcInfoCoEInitCommand : IEcInfoInitCommand
    {
        public bool Fixed { get; set; }
        /// <summary>
        /// Settable, unlike in the interface, so that Clone can give the copy a list of its own.
        /// </summary>
        public List<EcTransitionType> Transition { get; set; }
        public string Comment { get; set; }
        public byte[] Data { get; set; }
        public uint Index { get; set; }
        public uint SubIndex { get; set; }
        /// <summary>
        /// The command specifier, 1 by default. SerializeToXml omits it when it is 1, and
        /// DeserializeList reads a missing Ccs back as 1.
        /// </summary>
        public uint Ccs { get; set; }
        public bool CompleteAccess { get; set; }
        public bool DependOnSlot { get; set; }
        public bool DependOnSlotGroup { get; set; }
        /// <summary>
        /// The slot whose module brought this command; uint.MaxValue for the device's own commands
        /// </summary>
        public uint MdpSlotNo { get; set; }

        /// <summary>
        /// These defaults match what DeserializeList uses for missing attributes, so a command
        /// built in code and one read from XML agree.
        /// </summary>
        public EcInfoCoEInitCommand()
        {
            Transition = new List<EcTransitionType>();
            Ccs = 1;
            MdpSlotNo = uint.MaxValue;
        }

        /// <summary>
        /// MemberwiseClone copies value fields and string references. Transition and Data are then
        /// copied, so changing the clone's list or bytes leaves the original untouched.
        /// </summary>
        public EcInfoCoEInitCommand Clone()
        {
            var cmd = (EcInfoCoEInitCommand)MemberwiseClone();
            cmd.Transition = new List<EcTransitionType>(Transition);
            cmd.Data = Data == null ? null : (byte[])Data.Clone();
            return cmd;
        }

        public static List<EcInfoCoEInitCommand> DeserializeList(EcSerializationInfo serInfo, XPathNavigator parentNode)
        {
            var list = new List<EcInfoCoEInitCommand>();
            XPathNodeIterator it = parentNode.Select("InitCmd");
            while (it.MoveNext())
            {
                var cmd = new EcInfoCoEInitCommand();
                EcInfoInitCommandXml.Read(serInfo, it.Current, cmd);
                cmd.CompleteAccess = EcInfoXml.Bool(serInfo, it.Current, "CompleteAccess") ?? false;
                cmd.Ccs = EcInfoXml.Uint(serInfo, it.Current, "Ccs") ?? 1;
                cmd.MdpSlotNo = EcInfoXml.Uint(serInfo, it.Current, "MdpSlotNo") ?? uint.MaxValue;
                // Index is a child element whose text is hex and whose attributes hold the slot
                // dependencies. Without it, Index stays 0 and both dependency flags stay false.
                XPathNavigator indexNode = it.Current.SelectSingleNode("Index");
                if (indexNode != null)
                {
                    cmd.Index = EcXmlUtility.ParseHexInt(serInfo, indexNode);
                    cmd.DependOnSlot = EcInfoXml.Bool(serInfo, indexNode, "DependOnSlot") ?? false;
                    cmd.DependOnSlotGroup = EcInfoXml.Bool(serInfo, indexNode, "DependOnSlotGroup") ?? false;
                }
                XPathNavigator subIndexNode = it.Current.SelectSingleNode("SubIndex");
                // SubIndex stays 0 when the element is absent.
                if (subIndexNode != null) cmd.SubIndex = EcXmlUtility.ParseHexInt(serInfo, subIndexNode);
                list.Add(cmd);
            }
            return list;
        }

        public void SerializeToXml(XmlWriter writer)
        {
            EcInfoInitCommandXml.WriteStart(writer, this);
            // These attributes must come before WriteTransitions, which writes the first child
            // element.
            if (CompleteAccess) writer.WriteAttributeString("CompleteAccess", "1");
            if (Ccs != 1) writer.WriteAttributeString("Ccs", Ccs.ToString());
            // Written only for commands that came from a module slot; a missing attribute reads
            // back as uint.MaxValue.
            if (MdpSlotNo != uint.MaxValue) writer.WriteAttributeString("MdpSlotNo", MdpSlotNo.ToString());
            EcInfoInitCommandXml.WriteTransitions(writer, this);
            // Index is always written, even when 0, as hex text with the dependency flags as its
            // attributes.
            writer.WriteStartElement("Index");
            if (DependOnSlot) writer.WriteAttributeString("DependOnSlot", "1");
            if (DependOnSlotGroup) writer.WriteAttributeString("DependOnSlotGroup", "1");
            writer.WriteString(EcInfoXml.Hex(Index));
            writer.WriteEndElement();
            writer.WriteElementString("SubIndex", SubIndex.ToString());
            EcInfoInitCommandXml.WriteEnd(writer, this);
        }
    }

    /// <summary>
    /// A SoE IDN write of one drive channel in the listed transitions
    /// </summary>
    internal class EcInfoSoEInitCommand : IEcInfoInitCommand
    {
        public bool Fixed { get; set; }
        public List<EcTransitionType> Transition { get; private set; }
        public string Comment { get; set; }
        public byte[] Data { get; set; }
        public uint Idn { get; set; }
        public uint Chn { get; set; }

        public EcInfoSoEInitCommand()
        {
            Transition = new List<EcTransitionType>();
        }

        public static List<EcInfoSoEInitCommand> DeserializeList(EcSerializationInfo serInfo, XPathNavigator parentNode)
        {
            var list = new List<EcInfoSoEInitCommand>();
            XPathNodeIterator it = parentNode.Select("InitCmd");
            while (it.MoveNext())
            {
                var cmd = new EcInfoSoEInitCommand();
                EcInfoInitCommandXml.Read(serInfo, it.Current, cmd);
                // IDN is read as hex text, and a missing element leaves Idn at 0.
                XPathNavigator node = it.Current.SelectSingleNode("IDN");
                if (node != null) cmd.Idn = EcXmlUtility.ParseHexInt(serInfo, node);
                cmd.Chn = EcInfoXml.Uint(serInfo, it.Current, "Chn") ?? 0;
                list.Add(cmd);
            }
            return list;
        }

        public void SerializeToXml(XmlWriter writer)
        {
            EcInfoInitCommandXml.WriteStart(writer, this);
            // Chn defaults to 0 on reading, so channel 0 is written as an absent attribute and
            // still reads back as 0.
            if (Chn != 0) writer.WriteAttributeString("Chn", Chn.ToString());
            EcInfoInitCommandXml.WriteTransitions(writer, this);
            writer.WriteElementString("IDN", Idn.ToString());
            EcInfoInitCommandXml.WriteEnd(writer, this);
        }
    }

    /// <summary>
    /// An AoE request the master sends in the listed transitions
    /// </summary>
    internal class EcInfoAoEInitCommand : IEcInfoInitCommand
    {
        public bool Fixed { get; set; }
        public List<EcTransitionType> Transition { get; private set; }
        public string Comment { get; set; }
        public byte[] Data { get; set; }

        public EcInfoAoEInitCommand()
        {
            Transition = new List<EcTransitionType>();
        }

        /// <summary>
        /// AoE commands carry only the shared parts, so both reading and writing go entirely
        /// through EcInfoInitCommandXml.
        /// </summary>
        public static List<EcInfoAoEInitCommand> DeserializeList(EcSerializationInfo serInfo, XPathNavigator parentNode)
        {
            var list = new List<EcInfoAoEInitCommand>();
            XPathNodeIterator it = parentNode.Select("InitCmd");
            while (it.MoveNext())
            {
                var cmd = new EcInfoAoEInitCommand();
                EcInfoInitCommandXml.Read(serInfo, it.Current, cmd);
                list.Add(cmd);
            }
            return list;
        }

        public void SerializeToXml(XmlWriter writer)
        {
            EcInfoInitCommandXml.WriteStart(writer, this);
            EcInfoInitCommandXml.WriteTransitions(writer, this);
            EcInfoInitCommandXml.WriteEnd(writer, this);
        }
    }
}
