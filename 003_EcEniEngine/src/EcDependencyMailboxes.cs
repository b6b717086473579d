/*
 * Builds the mailbox part of a slave's ENI entry. Each protocol class wraps its ESI information
 * object. Update recomputes what the master must send, and GenerateXml writes the matching element
 * from that last result. Update clears its previous result before rebuilding, so it can run again
 * after any change, but GenerateXml only sees what the latest Update produced. CoE is the only
 * protocol that also reads the slave's process data and settings. It turns the PDO assignment and
 * mapping into SDO downloads in the PS transition. EoE packs the slave's IP settings into one
 * request body, and the helper supplies MAC addresses for it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;

namespace EcEniEngine
{
    /// <summary>
    /// A mailbox init command of the ENI (CoE, SoE, AoE) with the ESI or user command it comes from.
    /// </summary>
    interface IEcDependencyInitCommand
    {
        /// <summary>
        /// Gives the ESI or user command this one was built from; the CoE commands the engine
        /// generates itself return null here.
        /// </summary>
        IEcInfoInitCommand GetInformation();
        void GenerateXml(XmlWriter writer);
    }

    /// <summary>
    /// CoE part of a slave's mailbox (ENI Mailbox/CoE): the SDO downloads of the state transitions.
    /// With PdoAssign the PDO assignment of each process data sync manager is written (0x1C10 + SM),
    /// with PdoConfig the mapping of each PDO that is not fixed; then the ESI's and the user's
    /// commands follow.
    /// </summary>
    class EcDependencyMailboxCoE
    {
        /// <summary>
        /// Object index of sync manager 0's PDO assignment; sync manager n uses SmAssignBase + n,
        /// e.g. SM2 gives 0x1C12.
        /// </summary>
        private const uint SmAssignBase = 0x1C10;
        private const uint CcsDownload = 1;

        public EcDependencyMailboxCoE(EcInfoMailboxCoE info)
        {
            Information = info;
            CoEInitCommands = new List<EcDependencyCoEInitCommand>();
        }

        public EcInfoMailboxCoE Information { get; private set; }
        public List<EcDependencyCoEInitCommand> CoEInitCommands { get; private set; }

        /// <summary>The SYNC manager parameter objects (0x1C32, 0x1C33) whose cycle settings CiA402 drives get.</summary>
        public static bool IsCia402Index(uint index)
        {
            return index == 0x1C32 || index == 0x1C33;
        }

        public void Update()
        {
            // Order of the result: PDO assignment, then PDO mapping, then the configured commands,
            // all in one list that GenerateXml writes as is.
            CoEInitCommands.Clear();
            var slave = Information.Configuration;
            if (slave != null)
            {
                // The PDOs come from the slave's current process data, so the assignment and
                // mapping reflect whatever Dependency.ProcessData holds at the time of this call.
                var pdos = slave.Dependency.ProcessData.PdoList.Select(p => p.Information).ToList();
                if (Information.PdoAssign) AddPdoAssignment(slave, pdos);
                if (Information.PdoConfig) AddPdoMapping(pdos);
            }

            // The settings' list replaces the ESI's only when it is not null; an empty settings
            // list therefore yields no configured commands at all, while a missing slave always
            // falls back to the ESI list.
            var infoCmds = (slave != null ? slave.Settings.CoEInitCommands : null) ?? Information.CoEInitCommands;
            if (infoCmds != null)
                CoEInitCommands.AddRange(infoCmds.Select(c => new EcDependencyCoEInitCommand(c)));
        }

        private void AddPdoAssignment(EcConfigSlave slave, List<EcInfoPdo> pdos)
        {
            var smList = slave.Information.SyncManagers;
            // smIdx is the sync manager number. Only output and input sync managers get an
            // assignment, and one without PDOs still gets one, with count 0.
            for (var smIdx = 0; smIdx < smList.Count; smIdx++)
            {
                if (smList[smIdx].Type != EcSyncManagerType.EOutputs && smList[smIdx].Type != EcSyncManagerType.EInputs) continue;
                // Example: SM3 of type inputs holding PDOs 0x1A00 and 0x1A01 gives object 0x1C13
                // with the two 2-byte values 0x1A00, 0x1A01.
                var values = pdos.Where(p => p.Sm == smIdx).Select(p => p.Index).ToList();
                AddDownloads(SmAssignBase + (uint)smIdx, values, 2, string.Format("SM{0} PDO assignment", smIdx));
            }
        }

        private void AddPdoMapping(List<EcInfoPdo> pdos)
        {
            // Fixed PDOs keep their ESI mapping, so only the others are rewritten.
            foreach (var pdo in pdos.Where(p => !p.Fixed))
            {
                // Each entry becomes one 32-bit value: index in the top 16 bits, subindex (0 when
                // absent) in the next 8, bit length in the low 8. Entry 0x6040:00 of 16 bits gives
                // 0x60400010.
                var values = pdo.PdoEntries.Select(e => (e.Index << 16) | ((e.Subindex ?? 0) << 8) | (e.BitLen & 0xFF)).ToList();
                AddDownloads(pdo.Index, values, 4, string.Format("PDO 0x{0:X4} mapping", pdo.Index));
            }
        }

        /// <summary>
        /// Writes an array object: with complete access in one download (count, padding byte,
        /// values), otherwise count 0, each value, then the count.
        /// </summary>
        private void AddDownloads(uint index, List<uint> values, int valueSize, string comment)
        {
            if (Information.CompleteAccess)
            {
                // Complete access data is count, a zero byte for subindex 1's alignment, then each
                // value's first valueSize bytes in BitConverter's order. Two values 0x1A00 and
                // 0x1A01 on a little-endian host give 02 00 00 1A 01 1A.
                var data = new List<byte> { (byte)values.Count, 0 };
                foreach (var value in values) data.AddRange(BitConverter.GetBytes(value).Take(valueSize));
                CoEInitCommands.Add(EcDependencyCoEInitCommand.Generated(comment, index, 0, data.ToArray(), true));
                return;
            }

            // Without complete access, subindex 0 is set to 0 first, because CoE lets the entries
            // of an assignment or mapping object change only while its count is 0. Then subindices
            // 1..n are written one by one, and the count last. Two values thus make four
            // downloads.
            CoEInitCommands.Add(EcDependencyCoEInitCommand.Generated(comment + " (clear)", index, 0, new byte[] { 0 }, false));
            for (var i = 0; i < values.Count; i++)
                CoEInitCommands.Add(EcDependencyCoEInitCommand.Generated(comment, index, (uint)i + 1, BitConverter.GetBytes(values[i]).Take(valueSize).ToArray(), false));
            CoEInitCommands.Add(EcDependencyCoEInitCommand.Generated(comment + " (count)", index, 0, new[] { (byte)values.Count }, false));
        }

        public void GenerateXml(XmlWriter writer)
        {
            writer.WriteStartElement("CoE");
            // A CoE element is written even when empty; only the InitCmds wrapper depends on there
            // being commands.
            if (CoEInitCommands.Count > 0)
            {
                writer.WriteStartElement("InitCmds");
                foreach (var cmd in CoEInitCommands) cmd.GenerateXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// An SDO download in a state transition. Commands the engine generates itself (PDO assignment
    /// and mapping) have no Information.
    /// </summary>
    class EcDependencyCoEInitCommand : IEcDependencyInitCommand
    {
        public EcDependencyCoEInitCommand(EcInfoCoEInitCommand info)
        {
            Information = info;
            // Transition is the ESI command's own list object, not a copy, so changes to one show
            // in the other.
            Transition = info.Transition;
            Fixed = info.Fixed;
            Comment = info.Comment;
            Ccs = info.Ccs;
            Index = info.Index;
            SubIndex = info.SubIndex;
            CompleteAccess = info.CompleteAccess;
            Data = info.Data;
        }

        private EcDependencyCoEInitCommand()
        {
            Transition = new List<EcTransitionType>();
        }

        public static EcDependencyCoEInitCommand Generated(string comment, uint index, uint subIndex, byte[] data, bool completeAccess)
        {
            // Generated downloads are always marked fixed, use client command specifier 1
            // (download), and run only in the PS transition.
            var cmd = new EcDependencyCoEInitCommand
            {
                Fixed = true,
                Comment = comment,
                Ccs = 1,
                Index = index,
                SubIndex = subIndex,
                Data = data,
                CompleteAccess = completeAccess
            };
            cmd.Transition.Add(EcTransitionType.EPs);
            return cmd;
        }

        public EcInfoCoEInitCommand Information { get; private set; }
        public List<EcTransitionType> Transition { get; private set; }
        public bool Fixed { get; private set; }
        public string Comment { get; private set; }
        public uint Ccs { get; private set; }
        public uint Index { get; private set; }
        public uint SubIndex { get; private set; }
        public bool CompleteAccess { get; private set; }
        public byte[] Data { get; private set; }
        /// <summary>
        /// Never set in this class, so it is written as 0 unless a caller assigns it.
        /// </summary>
        public uint Timeout { get; set; }

        public IEcInfoInitCommand GetInformation()
        {
            return Information;
        }

        public void GenerateXml(XmlWriter writer)
        {
            writer.WriteStartElement("InitCmd");
            EcXmlUtility.WriteOptionalBoolAttr(writer, "Fixed", Fixed);
            EcXmlUtility.WriteOptionalBoolAttr(writer, "CompleteAccess", CompleteAccess);
            foreach (var transition in Transition)
                writer.WriteElementString("Transition", EcTransitionTypeHelper.GetName(transition));
            if (!string.IsNullOrEmpty(Comment))
            {
                writer.WriteStartElement("Comment");
                writer.WriteCData(Comment);
                writer.WriteEndElement();
            }
            writer.WriteElementString("Timeout", Timeout.ToString());
            writer.WriteElementString("Ccs", Ccs.ToString());
            writer.WriteElementString("Index", Index.ToString());
            writer.WriteElementString("SubIndex", SubIndex.ToString());
            writer.WriteElementString("Data", EcXmlUtility.ToHexBinary(Data));
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// SoE part of a slave's mailbox (ENI Mailbox/SoE): the IDN writes of the state transitions.
    /// </summary>
    class EcDependencyMailboxSoE
    {
        public EcDependencyMailboxSoE(EcInfoMailboxSoE info)
        {
            Information = info;
            SoEInitCommands = new List<EcDependencySoEInitCommand>();
        }

        public EcInfoMailboxSoE Information { get; private set; }
        public List<EcDependencySoEInitCommand> SoEInitCommands { get; private set; }

        public void Update()
        {
            SoEInitCommands.Clear();
            // SoE commands come only from the ESI information; unlike CoE, no user settings or
            // generated commands are added.
            if (Information.SoEInitCommands != null)
                SoEInitCommands.AddRange(Information.SoEInitCommands.Select(c => new EcDependencySoEInitCommand(c)));
        }

        public void GenerateXml(XmlWriter writer)
        {
            writer.WriteStartElement("SoE");
            if (SoEInitCommands.Count > 0)
            {
                writer.WriteStartElement("InitCmds");
                foreach (var cmd in SoEInitCommands) cmd.GenerateXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }

    class EcDependencySoEInitCommand : IEcDependencyInitCommand
    {
        public EcDependencySoEInitCommand(EcInfoSoEInitCommand info)
        {
            Information = info;
        }

        public EcInfoSoEInitCommand Information { get; private set; }
        public uint Timeout { get; set; }

        public IEcInfoInitCommand GetInformation()
        {
            return Information;
        }

        public void GenerateXml(XmlWriter writer)
        {
            writer.WriteStartElement("InitCmd");
            EcXmlUtility.WriteOptionalBoolAttr(writer, "Fixed", Information.Fixed);
            foreach (var transition in Information.Transition)
                writer.WriteElementString("Transition", EcTransitionTypeHelper.GetName(transition));
            if (!string.IsNullOrEmpty(Information.Comment))
            {
                writer.WriteStartElement("Comment");
                writer.WriteCData(Information.Comment);
                writer.WriteEndElement();
            }
            writer.WriteElementString("Timeout", Timeout.ToString());
            // Write the value (element 64) of the IDN on drive channel Chn.
            writer.WriteElementString("OpCode", "3");
            writer.WriteElementString("DriveNo", Information.Chn.ToString());
            writer.WriteElementString("IDN", Information.Idn.ToString());
            writer.WriteElementString("Elements", "64");
            writer.WriteElementString("Attribute", "0");
            writer.WriteElementString("Data", EcXmlUtility.ToHexBinary(Information.Data));
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// EoE part of a slave's mailbox (ENI Mailbox/EoE): in PS the master sends the slave's IP
    /// settings (EoE "set IP parameter" request, ETG.1000.6) when the slave takes them.
    /// </summary>
    class EcDependencyMailboxEoE
    {
        public EcDependencyMailboxEoE(EcInfoMailboxEoE info)
        {
            Information = info;
        }

        public EcInfoMailboxEoE Information { get; private set; }
        /// <summary>The body of the set IP parameter request; null when nothing is sent.</summary>
        public byte[] SetIpData { get; private set; }

        public void Update()
        {
            var info = Information;
            SetIpData = null;
            // Without the set IP request flag, SetIpData stays null and GenerateXml writes an
            // empty EoE element.
            if (!info.EoESetIpRequest) return;

            byte[] mac = info.MacAddress;
            // The user's MAC is used only when it is marked user-defined and has exactly 6 bytes.
            // Otherwise the default built from the slave's physical address is used, and without a
            // slave the six bytes stay zero.
            if (!info.UserdefinedMacAddress || mac == null || mac.Length != 6)
            {
                mac = new byte[6];
                if (info.Configuration != null) EcEoEHelper.GenerateDefaultMacAddress(info.Configuration.Settings.PhysAddr, mac);
            }

            // Flag bits: 0x01 MAC (always set), 0x02 IP address, 0x04 subnet mask, 0x08 gateway,
            // 0x10 DNS server, 0x20 DNS name. Setting only IP and mask gives 0x07.
            uint flags = 0x01; // MAC address
            var data = new List<byte>();
            data.AddRange(mac);
            // Every field keeps its place even when absent: 6 MAC bytes, four 4-byte addresses and
            // a 32-byte name make 54 data bytes, so the flags alone tell the slave which fields
            // count.
            flags |= AddIp(data, info.IpAddress, 0x02);
            flags |= AddIp(data, info.SubnetMask, 0x04);
            flags |= AddIp(data, info.DefaultGateway, 0x08);
            flags |= AddIp(data, info.DnsServerIpAddress, 0x10);
            var name = new byte[32];
            if (!string.IsNullOrEmpty(info.DnsName))
            {
                var bytes = Encoding.ASCII.GetBytes(info.DnsName);
                // At most 31 characters are copied, so the 32-byte field always ends in a zero
                // byte; longer names are cut.
                Array.Copy(bytes, name, Math.Min(bytes.Length, 31));
                flags |= 0x20;
            }
            data.AddRange(name);

            // EoE header: frame type 2 (set IP parameter request), then the flags of the fields present
            var result = new List<byte> { 0x02, 0x00, 0x00, 0x00 };
            result.AddRange(BitConverter.GetBytes(flags));
            result.AddRange(data);
            SetIpData = result.ToArray();
        }

        private static uint AddIp(List<byte> data, IPAddress ip, uint flag)
        {
            // A null address adds four zero bytes and contributes no flag bit; an IPv4 address
            // adds its bytes in network order.
            data.AddRange(ip != null ? ip.GetAddressBytes() : new byte[4]);
            return ip != null ? flag : 0;
        }

        public void GenerateXml(XmlWriter writer)
        {
            writer.WriteStartElement("EoE");
            if (SetIpData != null)
            {
                writer.WriteStartElement("InitCmds");
                writer.WriteStartElement("InitCmd");
                // The request is sent once, in PS, with timeout 0.
                writer.WriteElementString("Transition", EcTransitionTypeHelper.GetName(EcTransitionType.EPs));
                writer.WriteStartElement("Comment");
                writer.WriteCData("set IP parameter");
                writer.WriteEndElement();
                writer.WriteElementString("Timeout", "0");
                writer.WriteElementString("Data", EcXmlUtility.ToHexBinary(SetIpData));
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// FoE in a slave's mailbox: the ENI names the protocol (Mailbox/Protocol) and has no FoE settings.
    /// </summary>
    class EcDependencyMailboxFoE
    {
        public EcDependencyMailboxFoE(EcInfoMailboxFoE info)
        {
            Information = info;
        }

        public EcInfoMailboxFoE Information { get; private set; }

        /// <summary>
        /// FoE has no init commands, so there is nothing to recompute or write.
        /// </summary>
        public void Update()
        {
        }

        public void GenerateXml(XmlWriter writer)
        {
        }
    }

    /// <summary>
    /// VoE in a slave's mailbox: the ENI names the protocol (Mailbox/Protocol) and has no VoE settings.
    /// </summary>
    class EcDependencyMailboxVoE
    {
        public EcDependencyMailboxVoE(EcInfoMailboxVoE info)
        {
            Information = info;
        }

        public EcInfoMailboxVoE Information { get; private set; }

        /// <summary>
        /// VoE has no init commands, so there is nothing to recompute or write.
        /// </summary>
        public void Update()
        {
        }

        public void GenerateXml(XmlWriter writer)
        {
        }
    }

    public static class EcEoEHelper
    {
        /// <summary>
        /// Fills mac with the default MAC of the slave at physAddr: locally administered,
        /// 02-00-00-00 and the address.
        /// </summary>
        public static void GenerateDefaultMacAddress(uint physAddr, byte[] mac)
        {
            // A null or too short array is left untouched.
            if (mac == null || mac.Length < 6) return;
            mac[0] = 0x02;
            mac[1] = 0x00;
            mac[2] = 0x00;
            mac[3] = 0x00;
            // Only the low 16 bits of physAddr are used, high byte first: physAddr 1001 (0x03E9)
            // gives 02-00-00-00-03-E9.
            mac[4] = (byte)(physAddr >> 8);
            mac[5] = (byte)physAddr;
        }

        /// <summary>"01-02-03-04-05-06" (or with ':' or nothing between) to 6 bytes; null when it is no MAC address.</summary>
        public static byte[] MacAddressFromString(string text)
        {
            if (text == null) return null;
            // Only dashes and colons are removed, and Trim runs afterwards, so inner spaces
            // remain. "01 02 03 04 05 06" is then not 12 characters long and returns null.
            var hex = text.Replace("-", "").Replace(":", "").Trim();
            if (hex.Length != 12) return null;
            var mac = new byte[6];
            for (var i = 0; i < 6; i++)
            {
                // Each pair is read as hex, upper or lower case; one pair that is not hex makes
                // the whole result null.
                if (!byte.TryParse(hex.Substring(2 * i, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out mac[i]))
                    return null;
            }
            return mac;
        }

        public static string MacAddressToString(byte[] mac)
        {
            // BitConverter.ToString gives upper-case pairs joined by dashes, a form
            // MacAddressFromString reads back; null gives the empty string.
            return mac == null ? "" : BitConverter.ToString(mac);
        }
    }
}
