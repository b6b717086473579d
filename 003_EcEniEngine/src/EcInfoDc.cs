using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

namespace EcEniEngine
{
    /// <summary>
    /// Distributed clocks of an ESI device (Dc element): its op modes and the one selected
    /// </summary>
    internal class EcInfoDc
    {
        public List<EcInfoDcOpMode> OpModes { get; private set; }
        /// <summary>
        /// The op mode in use; the first op mode of the ESI unless another is selected
        /// </summary>
        public EcInfoDcOpMode SelectedOpMode { get; set; }
        public bool? PotentialRefClock { get; set; }

        public EcInfoDc()
        {
            OpModes = new List<EcInfoDcOpMode>();
        }

        /// <summary>
        /// True when the selected op mode activates the cyclic unit or one of the sync signals
        /// </summary>
        public bool DcEnabled()
        {
            return SelectedOpMode != null && SelectedOpMode.RegSyncControl != 0;
        }

        /// <summary>
        /// Reads the Dc element; a SelectedOpMode child (written by SerializeToXml) names the
        /// selected op mode by its Name.
        /// </summary>
        public static EcInfoDc DeserializeXml(EcSerializationInfo serInfo, XPathNavigator dcNode)
        {
            var dc = new EcInfoDc { PotentialRefClock = EcInfoXml.Bool(serInfo, dcNode, "PotentialReferenceClock") };
            XPathNodeIterator it = dcNode.Select("OpMode");
            while (it.MoveNext())
            {
                var opMode = new EcInfoDcOpMode(dc);
                opMode.DeserializeXml(serInfo, it.Current);
                dc.OpModes.Add(opMode);
            }
            string selected = EcInfoXml.Text(serInfo, dcNode, "SelectedOpMode");
            dc.SelectedOpMode = dc.OpModes.FirstOrDefault(o => o.Name == selected) ?? dc.OpModes.FirstOrDefault();
            return dc;
        }

        public void SerializeToXml(XmlWriter writer)
        {
            writer.WriteStartElement("Dc");
            EcInfoXml.WriteAttr(writer, "PotentialReferenceClock", PotentialRefClock);
            foreach (var opMode in OpModes) opMode.SerializeToXml(writer);
            if (SelectedOpMode != null) writer.WriteElementString("SelectedOpMode", SelectedOpMode.Name);
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// One DC op mode (OpMode element). AssignActivate holds RegSyncControl in its high byte and
    /// RegLatch in its low byte; in RegSyncControl bit 0 is the cyclic unit (SyncOut), bit 1 SYNC0,
    /// bit 2 SYNC1. Times are in ns; a Factor attribute makes the time a multiple of the cycle time.
    /// </summary>
    internal class EcInfoDcOpMode
    {
        public EcInfoDc Parent { get; private set; }
        public string Name { get; set; }
        public string Desc { get; set; }
        public byte RegLatch { get; set; }
        public byte RegSyncControl { get; set; }
        public uint CycleTimeSync0 { get; set; }
        public int? FactorCycleTimeSync0 { get; set; }
        public int ShiftTimeSync0 { get; set; }
        public int? FactorShiftTimeSync0 { get; set; }
        public uint CycleTimeSync1 { get; set; }
        public int? FactorCycleTimeSync1 { get; set; }
        public int ShiftTimeSync1 { get; set; }
        public int? FactorShiftTimeSync1 { get; set; }
        /// <summary>
        /// PDOs this op mode assigns per sync manager; null when the op mode assigns none
        /// </summary>
        public List<Sm> SmList { get; set; }

        public class Sm
        {
            public int No { get; set; }
            public List<Pdo> Pdos { get; private set; }

            public Sm()
            {
                Pdos = new List<Pdo>();
            }

            public class Pdo
            {
                public uint Index { get; set; }
                public int? OsFac { get; set; }
            }
        }

        public EcInfoDcOpMode(EcInfoDc parent)
        {
            Parent = parent;
        }

        public bool SyncOutEnabled { get { return (RegSyncControl & 0x01) != 0; } }
        public bool Sync0Enabled { get { return (RegSyncControl & 0x02) != 0; } }
        public bool Sync1Enabled { get { return (RegSyncControl & 0x04) != 0; } }

        /// <summary>
        /// Identifies an op mode across ESI versions: the name alone for "UserDefined", else name and
        /// description.
        /// </summary>
        public string SearchKey
        {
            get { return Name == "UserDefined" ? Name : Name + "." + Desc; }
        }

        public void DeserializeXml(EcSerializationInfo serInfo, XPathNavigator opModeNode)
        {
            Name = EcInfoXml.Text(serInfo, opModeNode, "Name");
            Desc = EcInfoXml.Text(serInfo, opModeNode, "Desc") ?? "";
            XPathNavigator node = opModeNode.SelectSingleNode("AssignActivate");
            if (node != null)
            {
                uint assignActivate = EcXmlUtility.ParseHexInt(serInfo, node);
                RegLatch = (byte)assignActivate;
                RegSyncControl = (byte)(assignActivate >> 8);
            }
            int? factor;
            CycleTimeSync0 = (uint)ReadTime(serInfo, opModeNode, "CycleTimeSync0", out factor);
            FactorCycleTimeSync0 = factor;
            ShiftTimeSync0 = ReadTime(serInfo, opModeNode, "ShiftTimeSync0", out factor);
            FactorShiftTimeSync0 = factor;
            CycleTimeSync1 = (uint)ReadTime(serInfo, opModeNode, "CycleTimeSync1", out factor);
            FactorCycleTimeSync1 = factor;
            ShiftTimeSync1 = ReadTime(serInfo, opModeNode, "ShiftTimeSync1", out factor);
            FactorShiftTimeSync1 = factor;

            XPathNodeIterator it = opModeNode.Select("Sm");
            while (it.MoveNext())
            {
                if (SmList == null) SmList = new List<Sm>();
                var sm = new Sm { No = (int)(EcInfoXml.Uint(serInfo, it.Current, "No") ?? 0) };
                XPathNodeIterator pdoIt = it.Current.Select("Pdo");
                while (pdoIt.MoveNext())
                {
                    sm.Pdos.Add(new Sm.Pdo
                    {
                        Index = EcXmlUtility.ParseHexInt(serInfo, pdoIt.Current),
                        OsFac = (int?)EcInfoXml.Uint(serInfo, pdoIt.Current, "OSFac")
                    });
                }
                SmList.Add(sm);
            }
        }

        /// <summary>
        /// Reads a (possibly negative) time element and its Factor attribute; a missing element is 0.
        /// </summary>
        private static int ReadTime(EcSerializationInfo serInfo, XPathNavigator opModeNode, string name, out int? factor)
        {
            factor = null;
            XPathNavigator node = opModeNode.SelectSingleNode(name);
            if (node == null) return 0;
            string factorText = node.GetAttribute("Factor", "");
            if (factorText.Length > 0) factor = EcInfoXml.ParseSigned(serInfo, node, factorText);
            return EcInfoXml.ParseSigned(serInfo, node, node.Value);
        }

        public void SerializeToXml(XmlWriter writer)
        {
            writer.WriteStartElement("OpMode");
            writer.WriteElementString("Name", Name);
            writer.WriteElementString("Desc", Desc ?? "");
            writer.WriteElementString("AssignActivate", EcInfoXml.Hex((uint)((RegSyncControl << 8) | RegLatch)));
            WriteTime(writer, "CycleTimeSync0", (int)CycleTimeSync0, FactorCycleTimeSync0);
            WriteTime(writer, "ShiftTimeSync0", ShiftTimeSync0, FactorShiftTimeSync0);
            WriteTime(writer, "CycleTimeSync1", (int)CycleTimeSync1, FactorCycleTimeSync1);
            WriteTime(writer, "ShiftTimeSync1", ShiftTimeSync1, FactorShiftTimeSync1);
            if (SmList != null)
            {
                foreach (var sm in SmList)
                {
                    writer.WriteStartElement("Sm");
                    writer.WriteAttributeString("No", sm.No.ToString());
                    foreach (var pdo in sm.Pdos)
                    {
                        writer.WriteStartElement("Pdo");
                        if (pdo.OsFac != null) writer.WriteAttributeString("OSFac", pdo.OsFac.Value.ToString());
                        writer.WriteString(EcInfoXml.Hex(pdo.Index));
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }

        private static void WriteTime(XmlWriter writer, string name, int time, int? factor)
        {
            writer.WriteStartElement(name);
            if (factor != null) writer.WriteAttributeString("Factor", factor.Value.ToString());
            writer.WriteString(time.ToString());
            writer.WriteEndElement();
        }

        public override string ToString()
        {
            return Desc ?? Name;
        }
    }
}
