/*
 * Carries a slave's group settings, namely a member count, optionally pinned process-data offsets,
 * whether a new datagram begins, and an optional hot-connect group, and maps them to and from a
 * SlaveGroup element. The constructor calls Reset, so a fresh object already holds the defaults
 * that DeserializeXml keeps when optional parts are absent. A hot-connect group is a child object
 * holding a back reference to its owning group settings and writes itself inside the SlaveGroup
 * element. MsuId, TaskId, BeginNewCyclicTask and Name are neither written nor read by these
 * methods.
 */
#region Using Directives

using System.Xml;
using System.Xml.XPath;

#endregion

namespace EcEniEngine
{
    internal class EcConfigSlaveGroupSettings
    {
        public EcConfigSlaveSettings SlaveSettings
        {
            get;
            set;
        }

        public uint GroupMemberCnt
        {
            get;
            set;
        }

        public bool PinGroup
        {
            get;
            set;
        }

        public bool UseSeperateInOutOffset
        {
            get;
            set;
        }

        /// <summary>
        /// Use if <see cref="UseSeperateInOutOffset"/> is false
        /// </summary>
        public uint PdiOffset
        {
            get;
            set;
        }

        /// <summary>
        /// Use if <see cref="UseSeperateInOutOffset"/> is true
        /// </summary>
        public uint? PdiInOffset
        {
            get;
            set;
        }

        /// <summary>
        /// Use if <see cref="UseSeperateInOutOffset"/> is true
        /// </summary>
        public uint? PdiOutOffset
        {
            get;
            set;
        }

        public bool BeginNewCyclicTask
        {
            get;
            set;
        }

        public bool BeginNewDatagram
        {
            get;
            set;
        }

        public EcConfigHotConnectGroupSettings HotConnectGroupSettings
        {
            get;
            set;
        }

        public ushort MsuId
        {
            get;
            set;
        }

        public ushort TaskId
        {
            get;
            set;
        }


        public string Name
        {
            get;
            set;
        }


        public EcConfigSlaveGroupSettings(EcConfigSlaveSettings slaveSettings)
        {
            // The settings object is stored as given; nothing here checks it for null.
            SlaveSettings = slaveSettings;
            Reset();
        }


        /// <summary>
        /// Reset restores only the values handled by the XML methods; MsuId, TaskId,
        /// BeginNewCyclicTask, Name and SlaveSettings keep what they had. The defaults select
        /// separate in and out offsets with neither one set, and a new datagram.
        /// </summary>
        public void Reset()
        {
            GroupMemberCnt = 0;
            PdiOffset = 0;
            PdiInOffset = null;
            PdiOutOffset = null;

            PinGroup = false;
            UseSeperateInOutOffset = true;
            BeginNewDatagram = true;
            HotConnectGroupSettings = null;
        }


        internal void SerializeXml(XmlWriter writer)
        {
            writer.WriteStartElement("SlaveGroup");
            writer.WriteElementString("GroupMemberCnt", GroupMemberCnt.ToString());

            // pin group
            if (PinGroup)
            {
                // PinGroup wraps a PdOffset element; in separate mode only the offsets that have a
                // value are written, so with both null the PdOffset element is empty.
                writer.WriteStartElement("PinGroup");
                writer.WriteStartElement("PdOffset");

                if (UseSeperateInOutOffset)
                {
                    if (PdiInOffset.HasValue) writer.WriteElementString("InOffset", PdiInOffset.ToString());
                    if (PdiOutOffset.HasValue) writer.WriteElementString("OutOffset", PdiOutOffset.ToString());
                }
                else
                {
                    writer.WriteElementString("Offset", PdiOffset.ToString());
                }

                writer.WriteEndElement();
                writer.WriteEndElement();
            }

            // new datagram
            writer.WriteElementString("NewDatagram", BeginNewDatagram ? "true" : "false");

            // hot connect group
            if (HotConnectGroupSettings != null)
            {
                // The hot-connect group is nested inside SlaveGroup, which is where DeserializeXml
                // looks for it.
                HotConnectGroupSettings.SerializeXml(writer);
            }

            writer.WriteEndElement();
        }


        /// <summary>
        /// Specialized deserializer for xml nodes below Device/Slave/Engine/Settings/SlaveGroup
        /// </summary>
        /// <param name="serInfo">context serialization info</param>
        /// <param name="groupNode">xml node positioned at Device/Slave/Engine/Settings/SlaveGroup node</param>
        internal void DeserializeXml(EcSerializationInfo serInfo, XPathNavigator groupNode)
        {
            // group member count (required)
            XPathNavigator mcNode = groupNode.SelectSingleNode("GroupMemberCnt");
            if (mcNode == null)
            {
                EcXmlUtility.ReportEsiError(serInfo, groupNode, "Expected tag Device/Slave/Engine/Settings/SlaveGroup/GroupMemberCnt");
            }
            else
            {
                GroupMemberCnt = EcXmlUtility.ParseUint(serInfo, mcNode);
            }

            // pin group (optional)
            XPathNavigator pgNode = groupNode.SelectSingleNode("PinGroup");
            // Finding PinGroup sets the flag even when its PdOffset is missing; without PinGroup
            // the flag keeps its previous value, false after Reset.
            if (pgNode != null)
            {
                PinGroup = true;
                XPathNavigator pdoNode = pgNode.SelectSingleNode("PdOffset");

                if (pdoNode == null)
                {
                    EcXmlUtility.ReportEsiError(serInfo, pgNode, "Expected tag Device/Slave/Engine/Settings/SlaveGroup/PinGroup/PdOffset");
                }
                else
                {
                    // The offset mode follows from which children exist. Offset alone gives single
                    // mode with PdiOffset; Offset 4 together with InOffset 8 parses both but ends
                    // in separate mode, so SerializeXml later writes only InOffset 8. With only
                    // OutOffset present, PdiInOffset stays null.
                    XPathNavigator offsetNode = pdoNode.SelectSingleNode("Offset");
                    XPathNavigator inOffsetNode = pdoNode.SelectSingleNode("InOffset");
                    XPathNavigator outOffsetNode = pdoNode.SelectSingleNode("OutOffset");

                    if (offsetNode != null)
                    {
                        PdiOffset = EcXmlUtility.ParseUint(serInfo, offsetNode);
                    }

                    // Cleared first so the mode is a single offset unless an InOffset or OutOffset
                    // child switches it back.
                    UseSeperateInOutOffset = false;

                    if (inOffsetNode != null)
                    {
                        UseSeperateInOutOffset = true;
                        PdiInOffset = EcXmlUtility.ParseUint(serInfo, inOffsetNode);
                    }

                    if (outOffsetNode != null)
                    {
                        UseSeperateInOutOffset = true;
                        PdiOutOffset = EcXmlUtility.ParseUint(serInfo, outOffsetNode);
                    }
                }
            }

            // new datagram (required)
            XPathNavigator ndNode = groupNode.SelectSingleNode("NewDatagram");
            if (ndNode == null)
            {
                EcXmlUtility.ReportEsiError(serInfo, groupNode, "Expected tag Device/Slave/Engine/Settings/SlaveGroup/NewDatagram");
            }
            else
            {
                // SerializeXml writes this value as lowercase "true" or "false".
                BeginNewDatagram = EcXmlUtility.ParseBoolean(serInfo, ndNode.Value);
            }

            // hot connect groups (optional)
            XPathNavigator hcNode = groupNode.SelectSingleNode("HotConnectGroup");
            if (hcNode != null)
            {
                // A new child object is created on every load and replaces any earlier one;
                // without the element the previous hot-connect settings stay.
                HotConnectGroupSettings = new EcConfigHotConnectGroupSettings(this);
                HotConnectGroupSettings.DeserializeXml(serInfo, hcNode);
            }
        }
    }


    /// <summary>
    /// Holds the identification value of a hot-connect group and the group settings that own it.
    /// </summary>
    internal class EcConfigHotConnectGroupSettings
    {
        // associated SlaveGroup
        public EcConfigSlaveGroupSettings GroupSettings
        {
            get; protected set;
        }

        public ushort IdentificationValue
        {
            get;
            set;
        }


        public EcConfigHotConnectGroupSettings(EcConfigSlaveGroupSettings groupSettings)
        {
            GroupSettings = groupSettings;
        }


        internal void SerializeXml(XmlWriter writer)
        {
            writer.WriteStartElement("HotConnectGroup");
            writer.WriteElementString("IdentificationValue", IdentificationValue.ToString());
            writer.WriteEndElement();
        }


        /// <summary>
        /// Specialized deserializer for nodes below Device/Slave/Engine/Settings/SlaveGroup/HotConnectGroup
        /// </summary>
        /// <param name="serInfo">context serialization info</param>
        /// <param name="hcNode">xml node positioned at Device/Slave/Engine/Settings/SlaveGroup/HotConnectGroup node</param>
        internal void DeserializeXml(EcSerializationInfo serInfo, XPathNavigator hcNode)
        {
            // identification value (required)
            XPathNavigator idNode = hcNode.SelectSingleNode("IdentificationValue");
            if (idNode == null)
            {
                EcXmlUtility.ReportEsiError(serInfo, hcNode, "Expected tag Device/Slave/Engine/Settings/SlaveGroup/HotConnectGroup/IdentificationValue");
            }
            else
            {
                // The cast keeps only the low 16 bits, so a parsed 70000 is stored as 4464.
                IdentificationValue = (ushort)EcXmlUtility.ParseUint(serInfo, idNode);
            }
        }
    }
}
