/*
 * Keeps one slave's general ENI settings in a SlaveSettings object and maps them to and from the
 * Settings and Information parts of the slave configuration. Read updates the held object in place
 * from the configuration. Write makes the given object the held one, stores its values and lets
 * the device recompute its dependencies.
 */
namespace EcEniEngine
{
    /// <summary>
    /// The general ENI settings of one slave: identity checks, watchdogs, mailbox and state
    /// machine timeouts. Read takes what the slave's configuration holds; Write puts it back.
    /// </summary>
    public class EcEniSlaveSettings
    {
        /// <summary>How the master compares the revision number: all of it, the high word (stages) or the low word (minor).</summary>
        public enum CheckType
        {
            Exact,
            Stages,
            Minor
        }

        public class SlaveSettings
        {
            public bool CheckVendorId { get; set; }
            public bool CheckProductCode { get; set; }
            public CheckType CheckRevisionNo { get; set; }
            public bool CheckSerialNo { get; set; }
            /// <summary>Read and write the slave with LRD/LWR instead of LRW.</summary>
            public bool UseLrdLwr { get; set; }
            public ushort IdentificationAdo { get; set; }
            public bool Invisible { get; set; }
            public bool ActivatedAsPotentialRefClock { get; set; }
            public uint? WatchdogMultiplier { get; set; }
            public uint? PdiWatchdog { get; set; }
            public uint? SmWatchdog { get; set; }
            public uint MailboxAccessTimout { get; set; }
            public uint? MailBoxInputSize { get; set; }
            public uint? MailBoxOutputSize { get; set; }
            public uint PreopTimeout { get; set; }
            public uint SafeopOpTimeout { get; set; }
            public uint BackToInitTimeout { get; set; }
            public uint BackToSafeopTimeout { get; set; }
        }

        private readonly EcEniSlave _slave;

        private EcEniSlaveSettings(EcEniSlave slave)
        {
            _slave = slave;
            // The vendor id and product code checks start on. Read overwrites only the vendor id
            // check, so the product code check keeps this value.
            Settings = new SlaveSettings { CheckVendorId = true, CheckProductCode = true };
        }

        public SlaveSettings Settings { get; private set; }

        public static EcEniSlaveSettings Create(EcEniSlave slave)
        {
            return new EcEniSlaveSettings(slave);
        }

        public void Read()
        {
            var cfg = _slave.SlaveConfig;
            Settings.CheckVendorId = cfg.Settings.CheckVendorId;
            // LRD/LWR is used when the settings turn LRW off or the information asks for LRD/LWR.
            // For example, UseLrw true with information UseLrdLwr false gives false, and every
            // other pair gives true.
            Settings.UseLrdLwr = !cfg.Settings.UseLrw || cfg.Information.UseLrdLwr;
            Settings.MailboxAccessTimout = cfg.Settings.MailboxAccessTimout;
            Settings.MailBoxInputSize = cfg.Settings.MailBoxInputSize;
            Settings.MailBoxOutputSize = cfg.Settings.MailBoxOutputSize;
            Settings.Invisible = cfg.Information.Invisible;
            // A missing ADO reads as 0, and Write turns 0 back into null, so 0 stands for no
            // identification ADO.
            Settings.IdentificationAdo = cfg.Information.IdentificationAdo ?? 0;
            // Anything but true, and a missing Dc part, reads as false.
            Settings.ActivatedAsPotentialRefClock = cfg.Information.Dc != null && cfg.Information.Dc.PotentialRefClock == true;
        }

        public void Write(SlaveSettings settings)
        {
            var cfg = _slave.SlaveConfig;
            // The caller's object is kept itself, not copied.
            Settings = settings;
            cfg.Settings.CheckVendorId = settings.CheckVendorId;
            // Only the settings flag is written; the information's UseLrdLwr is left alone. If
            // that stays true, the next Read gives UseLrdLwr true even after writing false.
            cfg.Settings.UseLrw = !settings.UseLrdLwr;
            cfg.Settings.MailboxAccessTimout = settings.MailboxAccessTimout;
            cfg.Settings.MailBoxInputSize = settings.MailBoxInputSize;
            cfg.Settings.MailBoxOutputSize = settings.MailBoxOutputSize;
            cfg.Information.Invisible = settings.Invisible;
            cfg.Information.IdentificationAdo = settings.IdentificationAdo == 0 ? (ushort?)null : settings.IdentificationAdo;
            // Without a Dc part the flag isn't stored, and the next Read gives false.
            if (cfg.Information.Dc != null) cfg.Information.Dc.PotentialRefClock = settings.ActivatedAsPotentialRefClock;
            _slave.Device.UpdateDependencies();
        }
    }
}
