/*
 * Lists a slave's SoE init commands and edits them. Read builds read-only InitCmd wrappers from
 * the commands merged into the configuration's dependency, and links each one through InfoCommand
 * to the information object it came from. AddInitCmd and RemoveInitCmd change the SoEInitCommands
 * list in the configuration settings, and EditInitCmd changes the linked object; each then has the
 * device recompute its dependencies. InitCmds is rebuilt only by Read, so after those calls it
 * stays as it was until Read runs again.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace EcEniEngine
{
    /// <summary>The Servo Drive over EtherCAT init commands of a slave (ESI Mailbox/SoE/InitCmd).</summary>
    public class EcEniSlaveSoe
    {
        public class InitCmd : EcEniSlaveInitCmd
        {
            public bool Fixed { get; set; }
            /// <summary>The identification number (IDN) of the parameter.</summary>
            public uint Idn { get; set; }
            /// <summary>The drive channel.</summary>
            public uint Chn { get; set; }
            internal EcInfoSoEInitCommand InfoCommand { get; set; }

            public override string ToListItem()
            {
                // Without a comment the text is built from the numbers; for example, Idn 32 and
                // Chn 0 give "IDN 32 (Chn 0)".
                return string.IsNullOrEmpty(Comment) ? string.Format("IDN {0} (Chn {1})", Idn, Chn) : Comment;
            }
        }

        private readonly EcEniSlave _slave;

        private EcEniSlaveSoe(EcEniSlave slave)
        {
            _slave = slave;
            InitCmds = new ReadOnlyCollection<InitCmd>(new InitCmd[0]);
        }

        public ReadOnlyCollection<InitCmd> InitCmds { get; private set; }

        private System.Collections.Generic.List<EcInfoSoEInitCommand> InfoCmds
        {
            get { return _slave.SlaveConfig.Settings.SoEInitCommands; }
        }

        /// <summary>Also marks the slave as SoE capable when its ESI has an SoE mailbox.</summary>
        public static EcEniSlaveSoe Create(EcEniSlave slave)
        {
            var soe = new EcEniSlaveSoe(slave);
            // A settings list of SoE init commands, even an empty one, is what marks SoE support
            // here.
            if (soe.InfoCmds != null && !slave.IsSupported(EcEniSlave.EFeature.ESoe))
                slave.Features.Add(EcEniSlave.EFeature.ESoe);
            return soe;
        }

        /// <summary>Reads the init commands as the dependency merged them.</summary>
        public void Read()
        {
            var mailbox = _slave.SlaveConfig.Dependency.Mailbox;
            if (mailbox == null || mailbox.SoE == null) return;
            // Entries without Information are skipped. The transitions are cast by number, which
            // works because ETransition reuses the EcTransitionType values.
            InitCmds = mailbox.SoE.SoEInitCommands.Where(c => c.Information != null).Select(c =>
            {
                var info = c.Information;
                // Linking to the dependency's own information object is what lets EditInitCmd
                // change that object directly.
                var cmd = new InitCmd { Fixed = info.Fixed, Idn = info.Idn, Chn = info.Chn, Data = info.Data, Comment = info.Comment, InfoCommand = info };
                cmd.Transition.AddRange(info.Transition.Select(t => (EcEniSlaveInitCmd.ETransition)t));
                return cmd;
            }).ToList().AsReadOnly();
        }

        public bool AddInitCmd(InitCmd initCmd)
        {
            var infoCmds = InfoCmds;
            if (infoCmds == null || initCmd == null) return false;
            // Fixed is set here because Copy doesn't carry it; for the same reason, EditInitCmd
            // keeps the stored Fixed flag.
            var infoCmd = new EcInfoSoEInitCommand { Fixed = initCmd.Fixed };
            Copy(initCmd, infoCmd);
            infoCmds.Add(infoCmd);
            initCmd.InfoCommand = infoCmd;
            _slave.Device.UpdateDependencies();
            return true;
        }

        public bool EditInitCmd(InitCmd initCmd)
        {
            // Only commands built by Read or passed through AddInitCmd carry an InfoCommand; any
            // other command is refused.
            if (initCmd == null || initCmd.InfoCommand == null) return false;
            Copy(initCmd, initCmd.InfoCommand);
            _slave.Device.UpdateDependencies();
            return true;
        }

        public bool RemoveInitCmd(InitCmd initCmd)
        {
            var infoCmds = InfoCmds;
            // Fixed commands can't be removed. False is also returned, with nothing changed, when
            // the list doesn't hold the linked object.
            if (infoCmds == null || initCmd == null || initCmd.InfoCommand == null || initCmd.InfoCommand.Fixed) return false;
            if (!infoCmds.Remove(initCmd.InfoCommand)) return false;
            _slave.Device.UpdateDependencies();
            return true;
        }

        private static void Copy(InitCmd from, EcInfoSoEInitCommand to)
        {
            to.Idn = from.Idn;
            to.Chn = from.Chn;
            to.Data = from.Data;
            to.Comment = from.Comment;
            // The transitions are replaced, not merged.
            to.Transition.Clear();
            to.Transition.AddRange(from.Transition.Select(t => (EcTransitionType)t));
        }
    }
}
