/*
 * Reads and writes a slave's Ethernet over EtherCAT settings, moving them between an EoeSettings
 * object and the EoE part of the slave configuration's mailbox information. Create builds the
 * object and marks the slave as EoE capable. Read copies the stored values into a new EoeSettings.
 * Write copies an EoeSettings back and then has the device recompute its dependencies. Read and
 * Write both leave everything as it is when the configuration has no EoE information.
 */
using System.Net;

namespace EcEniEngine
{
    /// <summary>The Ethernet over EtherCAT settings of a slave (ESI Mailbox/EoE).</summary>
    public class EcEniSlaveEoe
    {
        /// <summary>
        /// A plain value holder: Read and Write copy its eleven properties one to one, so a
        /// property added here has to be handled in both.
        /// </summary>
        public class EoeSettings
        {
            public bool EoESetIpRequest { get; set; }
            public bool TimeStampSupported { get; set; }
            public bool VirtualSwitchPortEnabled { get; set; }
            public bool IpAddressAssigned { get; set; }
            public bool UserdefinedMacAddress { get; set; }
            public byte[] MacAddress { get; set; }
            public IPAddress IpAddress { get; set; }
            public IPAddress SubnetMask { get; set; }
            public IPAddress DefaultGateway { get; set; }
            public IPAddress DnsServerIpAddress { get; set; }
            public string DnsName { get; set; }
        }

        private readonly EcEniSlave _slave;

        private EcEniSlaveEoe(EcEniSlave slave)
        {
            _slave = slave;
            // Until Read finds EoE information, Settings stays empty, with every flag false and
            // the addresses and name null.
            Settings = new EoeSettings();
        }

        public EoeSettings Settings { get; private set; }

        private EcInfoMailboxEoE Information
        {
            get
            {
                // This is null when the configuration has no mailbox or the mailbox has no EoE
                // part; Read and Write both treat that as no EoE.
                var mailbox = _slave.SlaveConfig.Information.Mailbox;
                return mailbox == null ? null : mailbox.EoE;
            }
        }

        /// <summary>Also marks the slave as EoE capable when its ESI has an EoE mailbox.</summary>
        public static EcEniSlaveEoe Create(EcEniSlave slave)
        {
            var eoe = new EcEniSlaveEoe(slave);
            // The IsSupported check keeps the feature from being listed twice if Create runs again
            // for the same slave.
            if (eoe.Information != null && !slave.IsSupported(EcEniSlave.EFeature.EEoe))
                slave.Features.Add(EcEniSlave.EFeature.EEoe);
            return eoe;
        }

        public void Read()
        {
            var info = Information;
            if (info == null) return;
            // A new object is built, so an object returned by an earlier Read keeps its old
            // values. MacAddress is the same array the information holds, not a copy.
            Settings = new EoeSettings
            {
                EoESetIpRequest = info.EoESetIpRequest,
                TimeStampSupported = info.TimeStampSupported,
                VirtualSwitchPortEnabled = info.VirtualSwitchPortEnabled,
                IpAddressAssigned = info.IpAddressAssigned,
                UserdefinedMacAddress = info.UserdefinedMacAddress,
                MacAddress = info.MacAddress,
                IpAddress = info.IpAddress,
                SubnetMask = info.SubnetMask,
                DefaultGateway = info.DefaultGateway,
                DnsServerIpAddress = info.DnsServerIpAddress,
                DnsName = info.DnsName
            };
        }

        public bool Write(EoeSettings settings)
        {
            var info = Information;
            if (info == null || settings == null) return false;
            info.EoESetIpRequest = settings.EoESetIpRequest;
            info.TimeStampSupported = settings.TimeStampSupported;
            info.VirtualSwitchPortEnabled = settings.VirtualSwitchPortEnabled;
            info.IpAddressAssigned = settings.IpAddressAssigned;
            info.UserdefinedMacAddress = settings.UserdefinedMacAddress;
            info.MacAddress = settings.MacAddress;
            info.IpAddress = settings.IpAddress;
            info.SubnetMask = settings.SubnetMask;
            info.DefaultGateway = settings.DefaultGateway;
            info.DnsServerIpAddress = settings.DnsServerIpAddress;
            info.DnsName = settings.DnsName;
            // The caller's object itself becomes Settings, so later changes to it show in Settings
            // but reach the information only when Write runs again.
            Settings = settings;
            _slave.Device.UpdateDependencies();
            return true;
        }
    }
}
