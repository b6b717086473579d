using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using EcResources.Logger;

namespace EcEniEngine
{
    /// <summary>
    /// What the ESI cache keeps of one ESI file (ETG.2000 EtherCATInfo): the vendor, the groups, the
    /// devices with their identity and the files the ESI refers to. Parse reads the file with one
    /// reader pass, validated against a schema set.
    /// </summary>
    public class EcEsiFile
    {
        public class VendorInfo
        {
            public uint Id { get; set; }
            public string Name { get; set; }
            public int FileVersion { get; set; }
            public byte[] ImageData { get; set; }
        }

        public class Group
        {
            public string Id { get; set; }
            public string Description { get; set; }
            public byte[] ImageData { get; set; }
        }

        public class HideType
        {
            public string ProductCode { get; set; }
            public string RevisionNo { get; set; }
        }

        public class SubDevice
        {
            public string ProductCode { get; set; }
            public string RevisionNo { get; set; }
            public string PreviousDevice { get; set; }
            public string PreviousPortNo { get; set; }
        }

        public class Device
        {
            /// <summary>
            /// Position among the Device elements of the file, the index EcEsiCache.ReadDevice counts
            /// </summary>
            public uint IdxCnt { get; set; }
            public uint ProductCode { get; set; }
            public uint RevisionNo { get; set; }
            /// <summary>
            /// The type (order code) of the device, the Type element's text
            /// </summary>
            public string Name { get; set; }
            /// <summary>
            /// The Name element in the file's language
            /// </summary>
            public string Description { get; set; }
            public string Physics { get; set; }
            public string GroupId { get; set; }
            public string Url { get; set; }
            public byte[] ImageData { get; set; }
            public List<HideType> HideTypes { get; private set; }
            public List<SubDevice> SubDevices { get; private set; }

            public Device()
            {
                HideTypes = new List<HideType>();
                SubDevices = new List<SubDevice>();
            }
        }

        private readonly EcEniEngineApp _eniEngine;
        private readonly string _esiName;
        private readonly string _languageTag;

        public VendorInfo Vendor { get; private set; }
        public List<Group> Groups { get; private set; }
        public List<Device> Devices { get; private set; }
        public List<string> References { get; private set; }

        public EcEsiFile(EcEniEngineApp eniEngine, string esiName, string languageTag,
                         EcEsiManagerEsiReferenceHandler esiReferenceHandler, EsiReferenceList infoReferences)
        {
            _eniEngine = eniEngine;
            _esiName = esiName;
            _languageTag = languageTag;
            Clear();
        }

        private void Clear()
        {
            Vendor = new VendorInfo();
            Groups = new List<Group>();
            Devices = new List<Device>();
            References = new List<string>();
        }

        /// <summary>
        /// Reads the file from its start. With a schema set the file is validated: a deviation from
        /// a set that is not the last one clears the result and sets hasDeviations, so the caller tries
        /// the next set; deviations from the last set are reported and the content is kept. A file that
        /// is not well-formed XML throws.
        /// </summary>
        public bool Parse(XmlSchemaSet set, Stream stream, bool last, out bool hasDeviations)
        {
            Clear();
            stream.Position = 0;
            var deviations = new List<string>();
            var settings = new XmlReaderSettings { IgnoreWhitespace = true, IgnoreComments = true };
            if (set != null)
            {
                settings.ValidationType = ValidationType.Schema;
                settings.Schemas.Add(set);
                settings.ValidationEventHandler += (sender, e) =>
                {
                    if (e.Severity == XmlSeverityType.Error)
                        deviations.Add(string.Format("({0},{1}): {2}", e.Exception.LineNumber, e.Exception.LinePosition, e.Message));
                };
            }

            // The reader leaves the stream open: the caller reads it again for the devices
            using (var reader = XmlReader.Create(stream, settings))
            {
                ReadInfo(reader);
            }

            hasDeviations = deviations.Count > 0 && !last;
            if (hasDeviations)
            {
                Clear();
                return false;
            }
            if (deviations.Count > 0 && _eniEngine != null)
                _eniEngine.Notify(EcEniEngineCode.EWrnParsingEsiFileFailed, _esiName, deviations[0]);
            return true;
        }

        /// <summary>
        /// Each branch leaves the reader on the node after what it consumed, so the loop only reads
        /// on where nothing was consumed.
        /// </summary>
        private void ReadInfo(XmlReader reader)
        {
            uint deviceIdx = 0;
            reader.Read();
            while (!reader.EOF)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    reader.Read();
                }
                else if (reader.Depth == 1 && reader.Name == "Vendor")
                {
                    string fileVersion = reader.GetAttribute("FileVersion");
                    if (!string.IsNullOrEmpty(fileVersion)) Vendor.FileVersion = (int)EcXmlUtility.ParseUint(fileVersion);
                    ReadChildren(reader, (name, r) =>
                    {
                        if (name == "Id") Vendor.Id = EcXmlUtility.ParseHexInt(r.ReadElementContentAsString());
                        else if (name == "Name") Vendor.Name = ReadText(r, Vendor.Name);
                        else if (name == "ImageData16x14") Vendor.ImageData = EcXmlUtility.ParseHexBinary(r.ReadElementContentAsString());
                        else r.Skip();
                    });
                }
                else if (reader.Depth == 3 && reader.Name == "Group")
                {
                    var group = new Group();
                    ReadChildren(reader, (name, r) =>
                    {
                        if (name == "Type") group.Id = r.ReadElementContentAsString();
                        else if (name == "Name") group.Description = ReadText(r, group.Description);
                        else if (name == "ImageData16x14") group.ImageData = EcXmlUtility.ParseHexBinary(r.ReadElementContentAsString());
                        else r.Skip();
                    });
                    Groups.Add(group);
                }
                else if (reader.Depth == 3 && reader.Name == "Device")
                {
                    Devices.Add(ReadDevice(reader, deviceIdx++));
                }
                else if (reader.Name == "InfoReference" || reader.Name == "DictionaryFile" || reader.Name == "DiagFile")
                {
                    AddReference(reader.ReadElementContentAsString());
                }
                else
                {
                    if (reader.Name == "CoE") AddReference(reader.GetAttribute("EdsFile"));
                    reader.Read();
                }
            }
        }

        private Device ReadDevice(XmlReader reader, uint idx)
        {
            var device = new Device { IdxCnt = idx, Physics = reader.GetAttribute("Physics") };
            ReadChildren(reader, (name, r) =>
            {
                switch (name)
                {
                    case "Type":
                        device.ProductCode = EcXmlUtility.ParseHexInt(r.GetAttribute("ProductCode") ?? "0");
                        device.RevisionNo = EcXmlUtility.ParseHexInt(r.GetAttribute("RevisionNo") ?? "0");
                        device.Name = r.ReadElementContentAsString();
                        break;
                    case "Name":
                        device.Description = ReadText(r, device.Description);
                        break;
                    case "GroupType":
                        device.GroupId = r.ReadElementContentAsString();
                        break;
                    case "URL":
                        device.Url = ReadText(r, device.Url);
                        break;
                    case "Image16x14":
                    case "ImageData16x14":
                        device.ImageData = EcXmlUtility.ParseHexBinary(r.ReadElementContentAsString());
                        break;
                    case "HideType":
                        device.HideTypes.Add(new HideType { ProductCode = r.GetAttribute("ProductCode"), RevisionNo = r.GetAttribute("RevisionNo") });
                        r.Skip();
                        break;
                    case "SubDevice":
                        device.SubDevices.Add(new SubDevice
                        {
                            ProductCode = r.GetAttribute("ProductCode"),
                            RevisionNo = r.GetAttribute("RevisionNo"),
                            PreviousDevice = r.GetAttribute("PreviousDevice"),
                            PreviousPortNo = r.GetAttribute("PreviousPortNo")
                        });
                        r.Skip();
                        break;
                    default:
                        ReadReferences(r.ReadSubtree());
                        r.Skip();
                        break;
                }
            });
            return device;
        }

        /// <summary>
        /// The files a part of a device refers to (InfoReference, DictionaryFile, DiagFile, EdsFile)
        /// </summary>
        private void ReadReferences(XmlReader subtree)
        {
            using (subtree)
            {
                while (subtree.Read())
                {
                    if (subtree.NodeType != XmlNodeType.Element) continue;
                    if (subtree.Name == "InfoReference" || subtree.Name == "DictionaryFile" || subtree.Name == "DiagFile")
                        AddReference(subtree.ReadElementContentAsString());
                    else if (subtree.Name == "CoE")
                        AddReference(subtree.GetAttribute("EdsFile"));
                }
            }
        }

        private void AddReference(string reference)
        {
            reference = EcXmlUtility.FixPlatformPath(reference);
            if (!string.IsNullOrEmpty(reference) && !References.Contains(reference))
                References.Add(reference);
        }

        /// <summary>
        /// Calls read for each child element of the element the reader is on, which the callback must
        /// consume (read or skip); ends after the element.
        /// </summary>
        private static void ReadChildren(XmlReader reader, System.Action<string, XmlReader> read)
        {
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            int depth = reader.Depth;
            reader.Read();
            while (!(reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth) && !reader.EOF)
            {
                if (reader.NodeType == XmlNodeType.Element)
                    read(reader.Name, reader);
                else
                    reader.Read();
            }
            reader.Read();
        }

        /// <summary>
        /// A multi-language text: the first one is kept unless a later one has the file's LcId.
        /// </summary>
        private string ReadText(XmlReader reader, string current)
        {
            string lcId = reader.GetAttribute("LcId");
            string text = reader.ReadElementContentAsString();
            if (current == null || (lcId != null && lcId == _languageTag)) return text;
            return current;
        }
    }
}
