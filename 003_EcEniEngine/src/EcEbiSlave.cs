using System.Collections.Generic;

namespace EcEniEngine
{
    /// <summary>
    /// One slave of an EBC file (element Config/Slaves/Slave): which ESI device it is, where it
    /// hangs, and the changes to its ESI defaults. Each change set holds the attributes of its
    /// Add, Edit and Remove elements by name.
    /// </summary>
    public class EcEbiSlave
    {
        /// <summary>
        /// The port of an earlier slave this slave hangs on (element PreviousPort); without it the
        /// slave hangs on the master.
        /// </summary>
        public class SlavePreviousPort
        {
            public uint PhysAddr { get; set; }
            /// <summary>"B", "C" or "D".</summary>
            public string Port { get; set; }
        }

        /// <summary>
        /// The DC operation mode, by its ESI name (element Dc).
        /// </summary>
        public class SlaveDcInfo
        {
            public string OperationMode { get; set; }
        }

        /// <summary>
        /// The changes of one kind (elements Mdp, Pdo, PdoEntry, ExcludePdo, InitCmd, SoeInitCmd,
        /// CopyLink); Settings holds the attributes of that element itself (e.g. Pdo@Sorting).
        /// </summary>
        public class SlaveData
        {
            public SlaveData()
            {
                Settings = new Dictionary<string, string>();
                DataToAdd = new List<Dictionary<string, string>>();
                DataToEdit = new List<Dictionary<string, string>>();
                DataToRemove = new List<Dictionary<string, string>>();
            }

            public Dictionary<string, string> Settings { get; private set; }
            public List<Dictionary<string, string>> DataToAdd { get; private set; }
            public List<Dictionary<string, string>> DataToEdit { get; private set; }
            public List<Dictionary<string, string>> DataToRemove { get; private set; }
        }

        /// <summary>
        /// Settings, input and output variables of a gateway terminal (element TypeSpecific).
        /// </summary>
        public class SlaveTypeSpecific
        {
            public SlaveTypeSpecific()
            {
                Settings = new List<Dictionary<string, string>>();
                Inputs = new List<Dictionary<string, string>>();
                Outputs = new List<Dictionary<string, string>>();
            }

            public List<Dictionary<string, string>> Settings { get; private set; }
            public List<Dictionary<string, string>> Inputs { get; private set; }
            public List<Dictionary<string, string>> Outputs { get; private set; }
        }

        public EcEbiSlave()
        {
            Mdp = new SlaveData();
            Pdos = new SlaveData();
            PdoEntries = new SlaveData();
            ExcludePdos = new SlaveData();
            InitCmds = new SlaveData();
            SoeInitCmds = new SlaveData();
            CopyLinks = new SlaveData();
            Eoe = new Dictionary<string, string>();
            Settings = new Dictionary<string, string>();
            TypeSpecific = new SlaveTypeSpecific();
        }

        public string Name { get; set; }
        public string Comment { get; set; }
        public ushort StationAddress { get; set; }
        public uint VendorId { get; set; }
        public uint ProductCode { get; set; }
        public uint RevisionNo { get; set; }
        /// <summary>Null for a slave on the master.</summary>
        public SlavePreviousPort PreviousPort { get; set; }
        /// <summary>Null when the slave keeps its default operation mode.</summary>
        public SlaveDcInfo DcInfo { get; set; }

        public SlaveData Mdp { get; private set; }
        public SlaveData Pdos { get; private set; }
        public SlaveData PdoEntries { get; private set; }
        public SlaveData ExcludePdos { get; private set; }
        public SlaveData InitCmds { get; private set; }
        public SlaveData SoeInitCmds { get; private set; }
        public SlaveData CopyLinks { get; private set; }
        /// <summary>Attributes of element EoE.</summary>
        public Dictionary<string, string> Eoe { get; private set; }
        /// <summary>Attributes of element Settings.</summary>
        public Dictionary<string, string> Settings { get; private set; }
        public SlaveTypeSpecific TypeSpecific { get; private set; }
    }
}
