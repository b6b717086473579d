using System.Collections.Generic;
using System.Xml;

namespace EcEniEngine
{
    /// <summary>
    /// A datagram of a cyclic frame (ENI Cyclic/Frame/Cmd). Logical commands address the process
    /// data by Addr; the others address a slave (Adp) and a register (Ado).
    /// </summary>
    class EcDependencyCommand
    {
        public EcDependencyCommand()
        {
            State = new List<EcStateType>();
            CopyInfos = new List<EcDependencyCopyInfo>();
        }

        /// <summary>The states in which the master sends the command.</summary>
        public List<EcStateType> State { get; set; }
        public string Comment { get; set; }
        public EcCommandType Cmd { get; set; }
        public ECmdId CmdId { get; set; }
        public uint Addr { get; set; }
        public uint Adp { get; set; }
        public uint Ado { get; set; }
        public uint DataLength { get; set; }
        /// <summary>The expected working counter; null when not checked.</summary>
        public int? Cnt { get; set; }
        /// <summary>Byte offsets of the datagram's data in the input and output image.</summary>
        public uint InputOffs { get; set; }
        public uint OutputOffs { get; set; }
        /// <summary>The process data of slaves this command carries.</summary>
        public List<EcDependencySyncUnitPair> SuPairs { get; set; }
        /// <summary>Slave-to-slave copies the master does after receiving this datagram.</summary>
        public List<EcDependencyCopyInfo> CopyInfos { get; set; }

        private bool IsLogical
        {
            get
            {
                return CmdId != ECmdId.EPdFixed &&
                       (Cmd == EcCommandType.ELrd || Cmd == EcCommandType.ELwr || Cmd == EcCommandType.ELrw);
            }
        }

        public void GenerateXml(XmlWriter writer)
        {
            writer.WriteStartElement("Cmd");
            foreach (var state in State)
                writer.WriteElementString("State", EcStateTypeHelper.GetName(state));
            if (!string.IsNullOrEmpty(Comment))
            {
                writer.WriteStartElement("Comment");
                writer.WriteCData(Comment);
                writer.WriteEndElement();
            }
            writer.WriteElementString("Cmd", ((int)Cmd).ToString());
            if (IsLogical)
            {
                writer.WriteElementString("Addr", Addr.ToString());
            }
            else
            {
                writer.WriteElementString("Adp", Adp.ToString());
                writer.WriteElementString("Ado", Ado.ToString());
            }
            writer.WriteElementString("DataLength", DataLength.ToString());
            if (Cnt != null) writer.WriteElementString("Cnt", Cnt.ToString());
            writer.WriteElementString("InputOffs", InputOffs.ToString());
            writer.WriteElementString("OutputOffs", OutputOffs.ToString());
            if (CopyInfos.Count > 0)
            {
                writer.WriteStartElement("CopyInfos");
                foreach (var copyInfo in CopyInfos) copyInfo.GenerateXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// The datagrams of one frame.
    /// </summary>
    class EcDependencyCommandList : List<EcDependencyCommand>
    {
        private readonly EcDependencyFrame _frame;

        public EcDependencyCommandList(EcDependencyFrame frame)
        {
            _frame = frame;
        }

        /// <summary>Appends the command and adds its header, data and working counter to the frame length.</summary>
        public void AddCmd(EcDependencyCommand cmd)
        {
            Add(cmd);
            _frame.Length += EcDependencyProcessImage.EcatDgramHdrBytelen + cmd.DataLength + EcDependencyProcessImage.EcatWkcBytelen;
        }
    }

    /// <summary>
    /// Copies BitSize bits from SrcBitOffs of the input image to DstBitOffs of the output image.
    /// </summary>
    class EcDependencyCopyInfo
    {
        public uint SrcBitOffs { get; set; }
        public uint DstBitOffs { get; set; }
        public uint BitSize { get; set; }

        public void GenerateXml(XmlWriter writer)
        {
            writer.WriteStartElement("CopyInfo");
            writer.WriteElementString("SrcBitOffs", SrcBitOffs.ToString());
            writer.WriteElementString("DstBitOffs", DstBitOffs.ToString());
            writer.WriteElementString("BitSize", BitSize.ToString());
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// What an init command needs to be sent in: its own frame, a cycle, or no condition.
    /// Numbered as EcEniSlave.ERequiresType, which is cast from it.
    /// </summary>
    enum EcRequiresType
    {
        EUndefined = 0,
        EFrame = 1,
        ECycle = 2
    }

    /// <summary>
    /// An init command of the master or a slave (ENI InitCmds/InitCmd): a register access sent
    /// once in the state transitions listed. Logical commands address by Addr, the others by Adp
    /// and Ado; without Data, DataLength bytes are read or zeros written.
    /// </summary>
    class EcDependencyInitCmd
    {
        public const uint DefaultRetries = 3;

        public EcDependencyInitCmd()
        {
            Transition = new List<EcTransitionType>();
            Retries = DefaultRetries;
        }

        public List<EcTransitionType> Transition { get; private set; }
        /// <summary>Sent before the slaves' init commands of the same transition (master commands).</summary>
        public bool BeforeSlave { get; set; }
        public string Comment { get; set; }
        public EcRequiresType Requires { get; set; }
        public EcCommandType Cmd { get; set; }
        public uint Adp { get; set; }
        public uint Ado { get; set; }
        public uint Addr { get; set; }
        public byte[] Data { get; set; }
        public uint DataLength { get; set; }
        public uint? Cnt { get; set; }
        public uint? Retries { get; set; }
        /// <summary>Timeout in ms; null for the master's default.</summary>
        public uint? Timeout { get; set; }

        private bool IsLogical
        {
            get { return Cmd == EcCommandType.ELrd || Cmd == EcCommandType.ELwr || Cmd == EcCommandType.ELrw; }
        }

        public void GenerateXml(XmlWriter writer)
        {
            writer.WriteStartElement("InitCmd");
            foreach (var transition in Transition)
                writer.WriteElementString("Transition", EcTransitionTypeHelper.GetName(transition));
            if (BeforeSlave) writer.WriteElementString("BeforeSlave", "true");
            if (!string.IsNullOrEmpty(Comment))
            {
                writer.WriteStartElement("Comment");
                writer.WriteCData(Comment);
                writer.WriteEndElement();
            }
            if (Requires != EcRequiresType.EUndefined)
                writer.WriteElementString("Requires", Requires == EcRequiresType.EFrame ? "frame" : "cycle");
            writer.WriteElementString("Cmd", ((int)Cmd).ToString());
            if (IsLogical)
            {
                writer.WriteElementString("Addr", Addr.ToString());
            }
            else
            {
                writer.WriteElementString("Adp", Adp.ToString());
                writer.WriteElementString("Ado", Ado.ToString());
            }
            if (Data != null)
                writer.WriteElementString("Data", EcXmlUtility.ToHexBinary(Data));
            else
                writer.WriteElementString("DataLength", DataLength.ToString());
            if (Cnt != null) writer.WriteElementString("Cnt", Cnt.ToString());
            if (Retries != null) writer.WriteElementString("Retries", Retries.ToString());
            if (Timeout != null) writer.WriteElementString("Timeout", Timeout.ToString());
            writer.WriteEndElement();
        }

        public static void GenerateXml(XmlWriter writer, IEnumerable<EcDependencyInitCmd> initCmds)
        {
            writer.WriteStartElement("InitCmds");
            foreach (var cmd in initCmds) cmd.GenerateXml(writer);
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Where the master finds the mailbox state bits of the slaves (ENI Master/MailboxStates).
    /// </summary>
    class EcDependencyMailboxStates
    {
        public uint StartAddr { get; set; }
        public uint Count { get; set; }

        public void GenerateXml(XmlWriter writer)
        {
            writer.WriteStartElement("MailboxStates");
            writer.WriteElementString("StartAddr", StartAddr.ToString());
            writer.WriteElementString("Count", Count.ToString());
            writer.WriteEndElement();
        }
    }

    static class EcStateTypeHelper
    {
        /// <summary>The ENI name, e.g. "SAFEOP".</summary>
        public static string GetName(EcStateType state)
        {
            return state.ToString().Substring(1).ToUpperInvariant();
        }
    }
}
