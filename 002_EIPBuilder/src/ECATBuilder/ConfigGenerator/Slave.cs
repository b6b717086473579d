using System;
using System.Collections.Generic;
using System.Xml;

namespace ECATBuilder.ConfigGenerator
{
    /// <summary>
    /// Which ESI device a slave is.
    /// </summary>
    class Description
    {
        public uint VendorId { get; set; }
        public uint ProductCode { get; set; }
        public uint RevisionNo { get; set; }
    }

    /// <summary>
    /// One slave of the EBC file EniBuilder reads (element Slaves/Slave): the ESI device, the port
    /// it hangs on and the changes to the device's ESI defaults. EniBuilder applies the changes of
    /// each kind as Remove, then Add, then Edit.
    /// </summary>
    class Slave
    {
        public class SlavePreviousPort
        {
            public uint PhysAddr { get; set; }

            /// <summary>
            /// The port of the previous slave: "B", "C" or "D".
            /// </summary>
            public string Port { get; set; }
        }

        /// <summary>
        /// Marks the head of a hot-connect group. It has no PreviousPort, so it is written as a
        /// slave on the master.
        /// </summary>
        public class SlaveHotConnect
        {
        }

        public class SlaveDc
        {
            /// <summary>
            /// The name of an ESI Dc/OpMode of the device.
            /// </summary>
            public string OperationMode { get; set; }
        }

        // Elements of the changes, in the order they are written.
        private static readonly string[] ChangeElements = { "Mdp", "Pdo", "PdoEntry", "ExcludePdo", "InitCmd" };

        // Element, Add/Edit/Remove, then attribute names and values in turn.
        private readonly List<Tuple<string, string, string[]>> changes = new List<Tuple<string, string, string[]>>();

        private StartupChecking startupChecking;

        public ushort StationAddress { get; set; }
        public Description Description { get; set; }
        public SlavePreviousPort PreviousPort { get; set; }
        public SlaveHotConnect HotConnect { get; set; }
        public SlaveDc Dc { get; set; }

        public Slave(ushort stationAddress)
        {
            this.StationAddress = stationAddress;
            this.Description = new Description();
        }

        /// <summary>
        /// slotIndex is the program's slot index (from 0); the EBC's SlotNr counts from 1.
        /// </summary>
        public void AddMdp(ushort slotIndex, uint moduleIdent)
        {
            Change("Mdp", "Add", "SlotNr", Hex(slotIndex + 1u), "ModuleIdent", Hex(moduleIdent));
        }

        public void EditMdpName(ushort slotIndex, string name)
        {
            Change("Mdp", "Edit", "SlotNr", Hex(slotIndex + 1u), "Name", name);
        }

        public void RemoveMdp(ushort slotIndex)
        {
            Change("Mdp", "Remove", "SlotNr", Hex(slotIndex + 1u));
        }

        /// <summary>
        /// type is "Tx" for an input PDO, "Rx" for an output PDO.
        /// </summary>
        public void EditPdo(ushort index, string type, string name)
        {
            Change("Pdo", "Edit", "Index", Hex(index), "Type", type, "Name", name);
        }

        public void RemovePdo(ushort index)
        {
            Change("Pdo", "Remove", "Index", Hex(index));
        }

        public void AddPdoEntry(ushort pdoIndex, ushort index, ushort subIndex, string dataType, ushort bitLen, string name)
        {
            Change("PdoEntry", "Add", "PdoIndex", Hex(pdoIndex), "Index", Hex(index), "SubIndex", Hex(subIndex),
                "DataType", dataType, "Size", Hex(bitLen), "Name", name);
        }

        public void EditPdoEntry(ushort pdoIndex, ushort index, ushort subIndex, string name)
        {
            Change("PdoEntry", "Edit", "PdoIndex", Hex(pdoIndex), "Index", Hex(index), "SubIndex", Hex(subIndex), "Name", name);
        }

        public void RemovePdoEntry(ushort pdoIndex, ushort index, ushort subIndex)
        {
            Change("PdoEntry", "Remove", "PdoIndex", Hex(pdoIndex), "Index", Hex(index), "SubIndex", Hex(subIndex));
        }

        /// <summary>
        /// Takes the PDO out of its sync manager.
        /// </summary>
        public void AddExcludePdo(ushort index)
        {
            Change("ExcludePdo", "Add", "Index", Hex(index));
        }

        /// <summary>
        /// Puts the PDO back into its sync manager.
        /// </summary>
        public void RemoveExcludePdo(ushort index)
        {
            Change("ExcludePdo", "Remove", "Index", Hex(index));
        }

        /// <summary>
        /// transitions are separated by ';' (e.g. "PS;SO"); data is hex bytes, null for none.
        /// </summary>
        public void AddInitCmd(ushort index, ushort subIndex, ushort ccs, string transitions, string data, string comment, string completeAccess)
        {
            Change("InitCmd", "Add", "Index", Hex(index), "SubIndex", Hex(subIndex), "Ccs", Hex(ccs),
                "Transitions", transitions, "Data", data, "Comment", comment, "CompleteAccess", completeAccess);
        }

        public void EditInitCmd(ushort index, ushort subIndex, ushort ccs, string data)
        {
            Change("InitCmd", "Edit", "Index", Hex(index), "SubIndex", Hex(subIndex), "Ccs", Hex(ccs), "Data", data);
        }

        public void RemoveInitCmd(ushort index, ushort subIndex, ushort ccs)
        {
            Change("InitCmd", "Remove", "Index", Hex(index), "SubIndex", Hex(subIndex), "Ccs", Hex(ccs));
        }

        /// <summary>
        /// The identity checks the master makes at startup.
        /// </summary>
        public void WriteSettings(StartupChecking startupChecking)
        {
            this.startupChecking = startupChecking;
        }

        public bool CheckContent()
        {
            // EniBuilder finds the device by its ids and hangs it on an earlier slave by address.
            if (this.StationAddress == 0 || this.Description == null)
            {
                return false;
            }
            if (this.PreviousPort != null && (this.PreviousPort.PhysAddr == 0 || string.IsNullOrWhiteSpace(this.PreviousPort.Port)))
            {
                return false;
            }
            return true;
        }

        public bool CreateXml(XmlTextWriter xml)
        {
            if (xml == null)
            {
                return false;
            }

            xml.WriteStartElement("Slave");
            // The engine's own default name for a slave.
            xml.WriteElementString("Name", string.Format("Slave_{0:D3}", this.StationAddress));
            xml.WriteElementString("StationAddress", this.StationAddress.ToString());
            xml.WriteElementString("VendorId", Hex(this.Description.VendorId));
            xml.WriteElementString("ProductCode", Hex(this.Description.ProductCode));
            xml.WriteElementString("RevisionNo", Hex(this.Description.RevisionNo));
            if (this.PreviousPort != null)
            {
                xml.WriteStartElement("PreviousPort");
                xml.WriteAttributeString("PhysAddr", this.PreviousPort.PhysAddr.ToString());
                xml.WriteAttributeString("Port", this.PreviousPort.Port);
                xml.WriteEndElement();
            }
            if (this.Dc != null)
            {
                xml.WriteStartElement("Dc");
                xml.WriteAttributeString("OperationMode", this.Dc.OperationMode);
                xml.WriteEndElement();
            }

            foreach (string element in ChangeElements)
            {
                List<Tuple<string, string, string[]>> elementChanges = this.changes.FindAll(x => x.Item1 == element);
                if (elementChanges.Count == 0)
                {
                    continue;
                }
                xml.WriteStartElement(element);
                foreach (Tuple<string, string, string[]> change in elementChanges)
                {
                    xml.WriteStartElement(change.Item2);
                    for (int i = 0; i < change.Item3.Length; i += 2)
                    {
                        xml.WriteAttributeString(change.Item3[i], change.Item3[i + 1] ?? "");
                    }
                    xml.WriteEndElement();
                }
                xml.WriteEndElement();
            }

            if (this.startupChecking != null)
            {
                xml.WriteStartElement("Settings");
                xml.WriteAttributeString("CheckVendorId", this.startupChecking.CheckVendorId ? "true" : "false");
                xml.WriteAttributeString("CheckProductCode", this.startupChecking.CheckProductCode ? "true" : "false");
                // Without a revision check EniBuilder keeps its default.
                if (this.startupChecking.CheckRevisionNo != CheckType.ENone)
                {
                    xml.WriteAttributeString("CheckRevisionNo", RevisionCheck(this.startupChecking.CheckRevisionNo));
                }
                xml.WriteEndElement();
            }

            xml.WriteEndElement();
            return true;
        }

        private void Change(string element, string action, params string[] attributes)
        {
            this.changes.Add(Tuple.Create(element, action, attributes));
        }

        /// <summary>
        /// Numbers are written as in ESI files, e.g. "#x1A00".
        /// </summary>
        private static string Hex(uint value)
        {
            return "#x" + value.ToString("X");
        }

        /// <summary>
        /// EniBuilder's name of the revision check: the whole number, its high word (stages) or its
        /// low word (minor) must match.
        /// </summary>
        private static string RevisionCheck(CheckType checkType)
        {
            switch (checkType)
            {
                case CheckType.EHwEq:
                    return "Stages";
                case CheckType.ELwEq:
                    return "Minor";
                default:
                    return "Exact";
            }
        }
    }
}
