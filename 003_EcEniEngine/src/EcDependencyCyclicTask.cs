/*
 * Writes dependency data as XML: a device's Cyclic element with its cycle time and frames, a
 * slave's AoE element with init commands and NetId, and each AoE init command. It also builds a
 * default six-byte AoE NetId from an EtherCAT physical address. Each GenerateXml writes a complete
 * element into the caller's writer, which must already sit inside the right parent.
 * EcDependencyMailboxAoE.Update rebuilds the init commands and the NetId from Information, and
 * GenerateXml writes whatever Update last produced.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Diagnostics;
using System.Xml.XPath;

namespace EcEniEngine
{
    /// <summary>
    /// Holds a cyclic task's settings together with the device config, whose cycle time is the
    /// fallback.
    /// </summary>
    class EcDependencyCyclicTask
    {
        public EcConfigDeviceCyclicTask Settings { get; private set; }
        public EcConfigDevice DeviceConfig { get; set; }
        /// <summary>
        /// Written in list order inside Cyclic.
        /// </summary>
        public List<EcDependencyFrame> Frames { get; set; }

        public EcDependencyCyclicTask(EcConfigDevice deviceCfg, EcConfigDeviceCyclicTask settings)
        {
            DeviceConfig = deviceCfg;
            Settings = settings;
            Frames = new List<EcDependencyFrame>();
        }

        /// <summary>
        /// Writes Comment as CDATA, then CycleTime, Priority, TaskId and the frames. CycleTime is
        /// always written: when Settings is null or has no CycleTime, the device's CycleTimeUs is
        /// used.
        /// </summary>
        public void GenerateXml(XmlWriter writer)
        {
            writer.WriteStartElement("Cyclic");

            if (Settings != null)
            {
                if (Settings.Comment != null)
                {
                    writer.WriteStartElement("Comment");
                    writer.WriteCData(Settings.Comment);
                    writer.WriteEndElement();
                }

                if (Settings.CycleTime.HasValue)
                    writer.WriteElementString("CycleTime", Settings.CycleTime.ToString());
                else
                    writer.WriteElementString("CycleTime", DeviceConfig.Settings.CycleTimeUs.ToString());
                // Priority and TaskId are left out when absent.
                if (Settings.Priority.HasValue) writer.WriteElementString("Priority", Settings.Priority.ToString());
                if (Settings.TaskId != null) writer.WriteElementString("TaskId", Settings.TaskId);
            }
            else writer.WriteElementString("CycleTime", DeviceConfig.Settings.CycleTimeUs.ToString());

            foreach (EcDependencyFrame frame in Frames)
            {
                frame.GenerateXml(writer);
            }

            writer.WriteEndElement(); // Cyclic
        }
    }

    class EcDependencyMailboxAoE
    {

        /// <summary>
        /// Bits that can be combined to mark which AoE address fields are present; for example, MAC
        /// plus IP address gives 0x0003.
        /// </summary>
        [Flags]
        public enum AoePresentFlag
        {
            EMacAddress = 0x0001,               //!< MAC address is present
            EIpAddress = 0x0002,                //!< IP address is present
            ESubnetMask = 0x0004,               //!< Subnet mask is present
            EDefaultGateway = 0x0008,           //!< Default gateway is present
            EDnsServerIpAddress = 0x0010,       //!< DNS server IP is present
            EDnsName = 0x0020,                  //!< DNS name is present
            ETimestamp = 0x00010000,            //!< Timestamp is present (not an output parameter)
        };

        public EcInfoMailboxAoE Information { get; set; }
        public List<EcDependencyAoEInitCommand> AoEInitCommands { get; set; }
        
        /// <summary>
        /// Six bytes, written out as dotted decimal.
        /// </summary>
        public byte[] NetId { get; set; }
        /// <summary>
        /// When true, Update keeps the current NetId instead of regenerating it.
        /// </summary>
        public bool UserdefinedNetId { get; set; }

        public EcDependencyMailboxAoE(EcInfoMailboxAoE info)
        {
            Information = info;
            AoEInitCommands = new List<EcDependencyAoEInitCommand>();
        }

        /// <summary>
        /// Rebuilds the init commands from Information. New commands keep a Timeout of 0, since it
        /// is not set here. NetId is regenerated from the slave's physical address only when
        /// GenerateOwnNetId is set and the NetId is not user-defined; otherwise the existing value,
        /// which may be null, is kept.
        /// </summary>
        public void Update()
        {
            AoEInitCommands.Clear();

            // Update our NetId backup (alignment to slave address)
            if (Information.GenerateOwnNetId)
            {
                if (!UserdefinedNetId) NetId = EcAoEHelper.GenerateDefaultNetId(Information.Configuration.Settings.PhysAddr);
            }

            foreach (EcInfoAoEInitCommand iInfo in Information.AoEInitCommands)
            {
                EcDependencyAoEInitCommand command = new EcDependencyAoEInitCommand(iInfo);
                AoEInitCommands.Add(command);
            }
        }

        public void GenerateXml(XmlWriter writer)
        {
            // Nothing is written when there is neither a NetId nor any init command, or when AoE
            // output is disabled by the engine defaults.
            if (NetId == null && (AoEInitCommands == null || AoEInitCommands.Count == 0)) return;

            if (EcEniEngineDefaults.DisableAoeInEni) return;

            writer.WriteStartElement("AoE");
            if (AoEInitCommands != null)
            {
                // The InitCmds wrapper is written only when at least one command exists.
                if (AoEInitCommands.Count != 0) writer.WriteStartElement("InitCmds");
                foreach (EcDependencyAoEInitCommand command in AoEInitCommands)
                {
                    command.GenerateXml(writer);
                }
                if (AoEInitCommands.Count != 0) writer.WriteEndElement();
            }

            if (NetId != null)
            {
                Debug.Assert(NetId.Length == 6);
                writer.WriteStartElement("NetId");

                // Joins the bytes as decimals with dots; for example, {1,1,1,1,3,233} becomes
                // "1.1.1.1.3.233".
                string ncAddrStr = "";
                foreach (byte ncAddrByte in NetId)
                {
                    if (ncAddrStr.Length != 0) ncAddrStr += ".";
                    ncAddrStr += ncAddrByte;
                }
                writer.WriteString(ncAddrStr);

                writer.WriteEndElement();
            }

            writer.WriteEndElement(); // "AoE"
        }
    }

    class EcDependencyAoEInitCommand : IEcDependencyInitCommand
    {
        public EcInfoAoEInitCommand Information { get; set; }
        public uint Timeout { get; set; }
        public EcDependencyAoEInitCommand(EcInfoAoEInitCommand info)
        {
            Information = info;
        }

        public IEcInfoInitCommand GetInformation()
        {
            return Information;
        }

        /// <summary>
        /// Writes one InitCmd element: an optional Fixed attribute, one Transition per entry, the
        /// comment as CDATA when it is non-empty, Timeout always, and Data as hex when present.
        /// </summary>
        public void GenerateXml(XmlWriter writer)
        {
            writer.WriteStartElement("InitCmd");
            EcXmlUtility.WriteOptionalBoolAttr(writer, "Fixed", Information.Fixed);

            foreach (EcTransitionType iTransition in Information.Transition)
            {
                writer.WriteElementString("Transition", EcTransitionTypeHelper.GetName(iTransition));
            }

            if (!string.IsNullOrEmpty(Information.Comment))
            {
                writer.WriteStartElement("Comment");
                writer.WriteCData(Information.Comment);
                writer.WriteEndElement();
            }

            writer.WriteElementString("Timeout", Timeout.ToString());
            if (Information.Data != null)
            {
                writer.WriteElementString("Data", EcXmlUtility.ToHexBinary(Information.Data));
            }

            writer.WriteEndElement();
        }
    }

    public class EcAoEHelper
    {
        /// <summary>
        /// returns the default network address consisting of 6 octets for an EtherCAT physical address
        /// </summary>
        public static byte[] GenerateDefaultNetId(uint physAddr)
        {
            // The first four bytes are fixed at 1, and the last two are the high and low bytes of
            // the address's low 16 bits. For example, physAddr 1001 (0x03E9) gives 1.1.1.1.3.233;
            // bits above 16 are dropped.
            byte[] netId = new byte[6];
            netId[0] = 0x01;
            netId[1] = 0x01;
            netId[2] = 0x01;
            netId[3] = 0x01;
            netId[4] = (byte)((physAddr & 0xff00) >> 8);
            netId[5] = (byte)((physAddr & 0x00ff));
            return netId;
        }
    }
}
