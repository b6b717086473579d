/*
 * Reads one slave element of an ENI through XPath navigators into read-only properties. Parse
 * takes each section it finds, one after another: the identity, the previous port, the process
 * data areas with their PDOs, the CoE and SoE init commands, DC and hot connect. A section that is
 * missing keeps its default, either null or zero, or an empty list. Every number goes through
 * Number, so each caller picks its own fallback with ??. The copy-link list starts empty in the
 * constructor, and Parse does not fill it.
 */
using System.Collections.Generic;
using System.Xml.XPath;

namespace EcEniEngine
{
    /// <summary>
    /// One Config/Slave of an ENI (ETG.2100) as EcEniParser reads it for the import: identity,
    /// position (previous port), process data areas and PDOs, CoE/SoE init commands, DC and
    /// hot-connect settings, and the copy links found for it.
    /// </summary>
    internal class EcEniParserSlave
    {
        /// <summary>A bit range of the process image (ProcessData/Send or Recv).</summary>
        public class ProcessDataArea
        {
            public uint BitStart { get; set; }
            public uint BitLength { get; set; }
        }

        public class PortConnection
        {
            public uint PhysAddr { get; set; }
            public EcPortNumber Port { get; set; }
        }

        public class HotConnectInfo
        {
            public string GroupName { get; set; }
            public uint GroupMemberCnt { get; set; }
            public ushort IdentificationValue { get; set; }
            /// <summary>
            /// Nullable, so an IdentifyCmd without an Ado child stays null instead of reading as 0.
            /// </summary>
            public ushort? IdentificationAdo { get; set; }
        }

        /// <summary>A copy of process data from the input to the output image (Cyclic/Frame/Cmd/CopyInfos/CopyInfo).</summary>
        public class CopyInfo
        {
            public uint SrcBitOffs { get; set; }
            public uint DstBitOffs { get; set; }
            public uint BitSize { get; set; }

            public void Parse(EcSerializationInfo serInfo, XPathNavigator copyInfoNode)
            {
                // A missing child gives 0 for that field.
                SrcBitOffs = Number(serInfo, copyInfoNode, "SrcBitOffs") ?? 0;
                DstBitOffs = Number(serInfo, copyInfoNode, "DstBitOffs") ?? 0;
                BitSize = Number(serInfo, copyInfoNode, "BitSize") ?? 0;
            }
        }

        /// <summary>A copy from this slave's inputs to another slave's outputs, with the offsets relative to both slaves' data.</summary>
        public class SlaveLink
        {
            public SlaveLink(EcEniParserSlave src)
            {
                Src = src;
            }

            public EcEniParserSlave Src { get; private set; }
            public EcEniParserSlave Dst { get; set; }
            /// <summary>The copy as the ENI has it (image offsets).</summary>
            public CopyInfo EniCopyInfo { get; set; }
            /// <summary>The part of it between these two slaves, offsets relative to each slave's data.</summary>
            public CopyInfo RelocatedCopyInfo { get; set; }
        }

        /// <summary>
        /// The lists are created here, so callers can enumerate them even when the ENI has no such
        /// sections. Parse only appends, so a second Parse on the same object adds every PDO and
        /// init command again.
        /// </summary>
        public EcEniParserSlave()
        {
            InputPdoList = new List<EcInfoPdo>();
            OutputPdoList = new List<EcInfoPdo>();
            CoEInitCommands = new List<EcInfoCoEInitCommand>();
            SoEInitCommands = new List<EcInfoSoEInitCommand>();
            SlaveToSlaveCopyLinks = new List<SlaveLink>();
        }

        public string Name { get; private set; }
        public uint PhysAddr { get; private set; }
        public uint VendorId { get; private set; }
        public uint ProductCode { get; private set; }
        public uint RevisionNo { get; private set; }
        /// <summary>The port of the slave before this one; null for the first slave and hot-connect heads.</summary>
        public PortConnection PreviousPort { get; private set; }
        public ProcessDataArea Send { get; private set; }
        public ProcessDataArea Recv { get; private set; }
        public List<EcInfoPdo> InputPdoList { get; private set; }
        public List<EcInfoPdo> OutputPdoList { get; private set; }
        public List<EcInfoCoEInitCommand> CoEInitCommands { get; private set; }
        public List<EcInfoSoEInitCommand> SoEInitCommands { get; private set; }
        public bool HasDcEnabled { get; private set; }
        public HotConnectInfo HotConnect { get; private set; }
        public List<SlaveLink> SlaveToSlaveCopyLinks { get; private set; }

        /// <summary>
        /// Returns null when the child element is missing, which lets each caller supply its own
        /// default. A child that is present is parsed by EcXmlUtility.ParseHexInt.
        /// </summary>
        private static uint? Number(EcSerializationInfo serInfo, XPathNavigator node, string child)
        {
            var childNode = node.SelectSingleNode(child);
            return childNode == null ? (uint?)null : EcXmlUtility.ParseHexInt(serInfo, childNode);
        }

        public void Parse(EcSerializationInfo serInfo, XPathNavigator slaveNode)
        {
            // Without an Info element, Name stays null and the identity numbers stay 0.
            var info = slaveNode.SelectSingleNode("Info");
            if (info != null)
            {
                Name = EcInfoXml.Text(serInfo, info, "Name");
                PhysAddr = Number(serInfo, info, "PhysAddr") ?? 0;
                VendorId = Number(serInfo, info, "VendorId") ?? 0;
                ProductCode = Number(serInfo, info, "ProductCode") ?? 0;
                RevisionNo = Number(serInfo, info, "RevisionNo") ?? 0;
            }

            var prev = slaveNode.SelectSingleNode("PreviousPort");
            if (prev != null)
            {
                PreviousPort = new PortConnection
                {
                    PhysAddr = Number(serInfo, prev, "PhysAddr") ?? 0,
                    Port = EcPortNumber.EPortUndef.Parse(EcInfoXml.Text(serInfo, prev, "Port"))
                };
            }

            var processData = slaveNode.SelectSingleNode("ProcessData");
            if (processData != null)
            {
                Send = ParseArea(serInfo, processData.SelectSingleNode("Send"));
                Recv = ParseArea(serInfo, processData.SelectSingleNode("Recv"));
                // RxPdo entries go to the output list and TxPdo entries to the input list. This
                // follows the EtherCAT rule that Rx and Tx are named from the slave's point of
                // view.
                OutputPdoList.AddRange(EcInfoPdo.DeserializeXml(serInfo, processData.Select("RxPdo"), EcPdoType.EOutput));
                InputPdoList.AddRange(EcInfoPdo.DeserializeXml(serInfo, processData.Select("TxPdo"), EcPdoType.EInput));
            }

            var it = slaveNode.Select("Mailbox/CoE/InitCmds/InitCmd");
            while (it.MoveNext())
            {
                var cmd = new EcInfoCoEInitCommand();
                EcInfoInitCommandXml.Read(serInfo, it.Current, cmd);
                // If a child is missing, CompleteAccess defaults to false, Ccs to 1 (the SDO
                // download command specifier), and Index and SubIndex to 0.
                cmd.CompleteAccess = EcInfoXml.Bool(serInfo, it.Current, "CompleteAccess") ?? false;
                cmd.Ccs = Number(serInfo, it.Current, "Ccs") ?? 1;
                cmd.Index = Number(serInfo, it.Current, "Index") ?? 0;
                cmd.SubIndex = Number(serInfo, it.Current, "SubIndex") ?? 0;
                CoEInitCommands.Add(cmd);
            }

            it = slaveNode.Select("Mailbox/SoE/InitCmds/InitCmd");
            while (it.MoveNext())
            {
                var cmd = new EcInfoSoEInitCommand();
                EcInfoInitCommandXml.Read(serInfo, it.Current, cmd);
                // DriveNo is stored in Chn. Both SoE fields default to 0.
                cmd.Idn = Number(serInfo, it.Current, "IDN") ?? 0;
                cmd.Chn = Number(serInfo, it.Current, "DriveNo") ?? 0;
                SoEInitCommands.Add(cmd);
            }

            // DC is on when the slave's DC section activates a SYNC signal (register 0x0981 non-zero)
            var dc = slaveNode.SelectSingleNode("DC");
            // A DC element with no AssignActivate counts as enabled. One with AssignActivate 0 is
            // disabled, while a value of 0x300 enables it. With no DC element at all, HasDcEnabled
            // stays false.
            if (dc != null)
            {
                var activation = EcInfoXml.Text(serInfo, dc, "AssignActivate");
                HasDcEnabled = activation == null || EcXmlUtility.ParseHexInt(activation) != 0;
            }

            var hc = slaveNode.SelectSingleNode("HotConnect");
            if (hc != null)
            {
                // A missing GroupMemberCnt is taken as 1.
                HotConnect = new HotConnectInfo
                {
                    GroupName = EcInfoXml.Text(serInfo, hc, "GroupName"),
                    GroupMemberCnt = Number(serInfo, hc, "GroupMemberCnt") ?? 1
                };
                var data = EcInfoXml.Text(serInfo, hc, "IdentifyCmd/Data");
                var bytes = data == null ? new byte[0] : EcXmlUtility.ParseHexBinary(data);
                // The first two data bytes are read little endian: 0x34, 0x12 gives 0x1234. A
                // single byte gives its own value, and no data gives 0.
                HotConnect.IdentificationValue = (ushort)((bytes.Length > 0 ? bytes[0] : 0) | (bytes.Length > 1 ? bytes[1] << 8 : 0));
                var ado = Number(serInfo, hc, "IdentifyCmd/Ado");
                // The cast keeps only the low 16 bits of the parsed number.
                if (ado != null) HotConnect.IdentificationAdo = (ushort)ado.Value;
            }
        }

        /// <summary>
        /// A missing Send or Recv node gives null, not an empty area, so callers must check for
        /// null.
        /// </summary>
        private static ProcessDataArea ParseArea(EcSerializationInfo serInfo, XPathNavigator node)
        {
            if (node == null) return null;
            return new ProcessDataArea
            {
                BitStart = Number(serInfo, node, "BitStart") ?? 0,
                BitLength = Number(serInfo, node, "BitLength") ?? 0
            };
        }
    }
}
