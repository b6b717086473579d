/*
 * Loads an EBC XML file into a master description and a list of slaves, optionally validating it
 * against a schema stored as an embedded resource. The Info, Master and Slaves sections are each
 * optional: a missing section leaves the matching property as the constructor made it. Lists and
 * change sets are not mapped to typed fields. Instead, the private helpers copy each element's
 * attributes into string dictionaries keyed by attribute name, so later stages look values up by
 * name. The two ConvertCheckType overloads map a slave's revision-check text to the enum and back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using EcResources;
using EcResources.Logger;

namespace EcEniEngine
{
    /// <summary>
    /// An EBC file (EtherCAT Builder Configuration): the ENI to write, the master and the slaves
    /// with their changes to the ESI defaults. Layout:
    /// Config/Info/{EsiPath, EniFileName, FileFormatVersion}, Config/Master, Config/Slaves/Slave.
    /// </summary>
    public class EcEniBuilderConfig
    {
        public EcEniBuilderConfig()
        {
            Device = new EcEbiDevice();
            Slaves = new List<EcEbiSlave>();
        }

        public string EniFileName { get; set; }
        public EcEbiDevice Device { get; private set; }
        public List<EcEbiSlave> Slaves { get; private set; }

        /// <summary>
        /// Reads the file, validated against the embedded ebiSchema.xsd unless noEbiSchema. A file
        /// that can't be read or doesn't match the schema is logged as an error and gives false.
        /// </summary>
        public bool LoadConfiguration(string fileName, bool noEbiSchema)
        {
            // With noEbiSchema these settings stay at their defaults, so the file is only checked
            // for well-formed XML.
            var settings = new XmlReaderSettings();
            XElement root;
            try
            {
                if (!noEbiSchema)
                {
                    // A null namespace tells the schema set to take the target namespace declared
                    // in the schema itself.
                    using (var schema = EcResourcesHelper.GetEmbeddedResourceStream("Schemas", "ebiSchema.xsd"))
                        settings.Schemas.Add(null, XmlReader.Create(schema));
                    settings.ValidationType = ValidationType.Schema;
                }
                // No validation event handler is attached, so a schema violation throws during
                // Load and ends up in the catch below.
                using (var reader = XmlReader.Create(fileName, settings))
                    root = XDocument.Load(reader).Root;
            }
            catch (Exception ex) when (ex is XmlException || ex is XmlSchemaException || ex is IOException || ex is UnauthorizedAccessException)
            {
                // Only XML, schema, I/O and access errors are turned into false; any other
                // exception reaches the caller.
                LogManager.GlobalLogger.LogError(String.Format("Configuration file '{0}' could not be loaded: {1}", fileName, ex.Message));
                return false;
            }

            var info = root.Element("Info");
            // The explicit string cast gives null for a missing element, so an Info without
            // EniFileName sets the name to null.
            if (info != null) EniFileName = (string)info.Element("EniFileName");

            var master = root.Element("Master");
            if (master != null)
            {
                Device.Name = (string)master.Element("Name");
                Device.CycleTimeUs = EcXmlUtility.ParseUint((string)master.Element("CycleTime"));
                var dc = master.Element("Dc");
                // Without a Dc element the instance made by the constructor is replaced by null.
                // Without a Master element, DcInfo keeps that instance.
                Device.DcInfo = dc == null ? null : new EcEbiDevice.MasterDcInfo
                {
                    DcMode = (string)dc.Attribute("Mode"),
                    SyncWindowMonitoring = EcXmlUtility.ParseBoolean((string)dc.Attribute("SyncWindowMonitoring")),
                    SystemTime64Bit = EcXmlUtility.ParseBoolean((string)dc.Attribute("SystemTime64Bit"))
                };
                // ReadList ignores a null parent, so a missing container element just leaves its
                // list empty.
                ReadList(master.Element("CyclicTasks"), "CyclicTask", Device.CyclicTasks);
                ReadList(master.Element("MasterSyncUnits"), "MasterSyncUnit", Device.MasterSyncUnits);
                ReadList(master.Element("Groups"), "Group", Device.Groups);
                ReadList(master.Element("SyncUnitPairs"), "SyncUnitPair", Device.SyncUnitPairs);
            }

            var slaves = root.Element("Slaves");
            // A file without Slaves still loads successfully, with an empty slave list.
            if (slaves == null) return true;
            foreach (var node in slaves.Elements("Slave"))
            {
                var slave = new EcEbiSlave
                {
                    Name = (string)node.Element("Name"),
                    Comment = (string)node.Element("Comment"),
                    StationAddress = (ushort)EcXmlUtility.ParseUint((string)node.Element("StationAddress")),
                    VendorId = EcXmlUtility.ParseHexInt((string)node.Element("VendorId")),
                    ProductCode = EcXmlUtility.ParseHexInt((string)node.Element("ProductCode")),
                    RevisionNo = EcXmlUtility.ParseHexInt((string)node.Element("RevisionNo"))
                };
                var previousPort = node.Element("PreviousPort");
                if (previousPort != null)
                {
                    slave.PreviousPort = new EcEbiSlave.SlavePreviousPort
                    {
                        PhysAddr = EcXmlUtility.ParseUint((string)previousPort.Attribute("PhysAddr")),
                        Port = (string)previousPort.Attribute("Port")
                    };
                }
                var dc = node.Element("Dc");
                if (dc != null) slave.DcInfo = new EcEbiSlave.SlaveDcInfo { OperationMode = (string)dc.Attribute("OperationMode") };

                // Each change set is filled even when its element is absent; its dictionaries and
                // lists then stay empty.
                ReadData(node.Element("Mdp"), slave.Mdp);
                ReadData(node.Element("Pdo"), slave.Pdos);
                ReadData(node.Element("PdoEntry"), slave.PdoEntries);
                ReadData(node.Element("ExcludePdo"), slave.ExcludePdos);
                ReadData(node.Element("InitCmd"), slave.InitCmds);
                ReadData(node.Element("SoeInitCmd"), slave.SoeInitCmds);
                ReadData(node.Element("CopyLink"), slave.CopyLinks);
                ReadAttributes(node.Element("EoE"), slave.Eoe);
                ReadAttributes(node.Element("Settings"), slave.Settings);
                var typeSpecific = node.Element("TypeSpecific");
                // Settings, Inputs and Outputs are read as direct children of TypeSpecific, one
                // dictionary per child element.
                ReadList(typeSpecific, "Settings", slave.TypeSpecific.Settings);
                ReadList(typeSpecific, "Inputs", slave.TypeSpecific.Inputs);
                ReadList(typeSpecific, "Outputs", slave.TypeSpecific.Outputs);

                // Slaves keep the order of their elements in the file.
                Slaves.Add(slave);
            }
            return true;
        }

        /// <summary>
        /// The revision check of a slave's Settings@CheckRevisionNo: "Exact", "Stages" or "Minor";
        /// any other text is Exact.
        /// </summary>
        public static EcEniSlaveSettings.CheckType ConvertCheckType(string checkType)
        {
            // The match is case-sensitive, so "stages", a missing attribute (null) or any unknown
            // text all give Exact.
            switch (checkType)
            {
                case "Stages":
                    return EcEniSlaveSettings.CheckType.Stages;
                case "Minor":
                    return EcEniSlaveSettings.CheckType.Minor;
                default:
                    return EcEniSlaveSettings.CheckType.Exact;
            }
        }

        public static string ConvertCheckType(EcEniSlaveSettings.CheckType checkType)
        {
            // Returns the enum member name, which is the same text the string overload accepts, so
            // values survive a write and re-read. For example, Minor gives "Minor", which maps
            // back to Minor.
            return checkType.ToString();
        }

        /// <summary>
        /// The attributes of each child element name of parent (none when parent is null).
        /// </summary>
        private static void ReadList(XElement parent, string name, List<Dictionary<string, string>> list)
        {
            // Only direct children with exactly this name are taken; deeper elements and other
            // names are skipped.
            if (parent == null) return;
            foreach (var element in parent.Elements(name))
            {
                var attributes = new Dictionary<string, string>();
                ReadAttributes(element, attributes);
                list.Add(attributes);
            }
        }

        private static void ReadData(XElement element, EcEbiSlave.SlaveData data)
        {
            // The element's own attributes go into Settings, while its Add, Edit and Remove
            // children each become one dictionary.
            ReadAttributes(element, data.Settings);
            ReadList(element, "Add", data.DataToAdd);
            ReadList(element, "Edit", data.DataToEdit);
            ReadList(element, "Remove", data.DataToRemove);
        }

        private static void ReadAttributes(XElement element, Dictionary<string, string> attributes)
        {
            if (element == null) return;
            // Keys use only the local name, so a later attribute with the same local name from
            // another namespace overwrites an earlier one.
            foreach (var attribute in element.Attributes())
                attributes[attribute.Name.LocalName] = attribute.Value;
        }
    }
}
