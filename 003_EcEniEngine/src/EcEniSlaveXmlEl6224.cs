/*
 * Configures one IO-Link port of the EL6224 terminal from a device description XML that is stored
 * as text in the port's configuration entry. ReadAndActivated finds that entry at 0x8000 +
 * (port-1)*0x10, loads its first sub-entry into the static byte buffer _data and stream _stream,
 * and passes control to the nested IoLinkVm. IoLinkVm.ReadXml collects identity, revision, cycle
 * time and process-data layout. It adds entries to input PDO 0x1A00+(port-1) and output PDO
 * 0x1600+(port-1), then packs a 20-byte port record through IoLinkConfigBuilder into the CoE init
 * command at the port's index, sub-index 1. The XML readers in IoLinkVm all read the static _data,
 * directly or through _stream, so the buffer must be loaded before they run, and every instance
 * sees the last buffer loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.CodeDom.Compiler;
using System.Xml.Serialization;


namespace EcEniEngine
{
/// <summary>
/// Class containing methods for the IO-Link Ethercat Terminal EL6224.
/// </summary>
internal class EcEniSlaveXmlEl6224 : EcEniSlaveXml.XmlSlave
    {
        /// <summary>
        /// The configuration whose entries are read and written here; its Slave property supplies
        /// the EcEniSlave that IoLinkVm edits.
        /// </summary>
        private readonly EcEniSlaveXml _slave;

        /// <summary>
        /// Static, so one buffer is shared by all instances. ReadAndActivated replaces it with the
        /// bytes of the device XML text, and IoLinkVm opens fresh MemoryStreams over it for every
        /// lookup, so all parsing sees whichever port was loaded last.
        /// </summary>
        private static byte[] _data;
        /// <summary>
        /// Created over _data in ReadAndActivated and read forward by ReadXml from its current
        /// position, so each new parse of the main document needs a new stream here.
        /// </summary>
        private static MemoryStream _stream;
        private static MemoryStream _streamForNames;
        /// <summary>
        /// Like _streamForNames and the two variant streams, this only holds the latest stream
        /// opened over _data for a side lookup and carries nothing between calls.
        /// </summary>
        private static MemoryStream _streamTemp;
        private static MemoryStream _streamVariant;
        private static MemoryStream _streamVariantName;

        /// <summary>
        /// Pre-initializes an instance of the <see cref="EcEniSlaveXmlEl6224"/>.
        /// </summary>   
        public EcEniSlaveXmlEl6224(EcEniSlaveXml slave)
        {
            _slave = slave;
        }

        /// <summary>
        /// Indicates if an activation is needed by this eni generator.
        /// </summary>
        /// <returns></returns>
        public override bool IsActivated()
        {
            // FindValue returning null counts as not activated; otherwise only a value equal to
            // the string "1" activates. ReadAndActivated later sets this first sub-entry of entry
            // 0x1 back to 0.
            var value = _slave.FindValue(0x1, 0x0);

            return value != null && value.Equals("1");
        }

        /// <summary>
        /// Read slave specific information from existing EcEniGeneratorSlave instance or xml config file.
        /// </summary>
        /// <returns></returns>
        public override Boolean Read()
        {
            // Nothing is parsed here; the terminal is only flagged for custom assignment and fixed
            // PDOs, and success is reported unconditionally.
            _slave.Features.Add(EcEniSlaveXml.EFeature.ECustomAssignment);
            _slave.Features.Add(EcEniSlaveXml.EFeature.EFixedPdos);

            return true;
        }

        /// <summary>
        /// Read slot module specific information from xml slave config file. 
        /// </summary>
        /// <returns></returns>
        public override void ReadSlotModData()
        {
        }

        /// <summary>
        /// Updates all coe objects for slave configuration according to the activation.
        /// </summary>
        /// <returns></returns>
        public override Boolean ReadAndActivated()
        {
            // Stays 0 when entry 0x2 is missing, and the configuration index then works out to
            // 0x8000 - 0x10 = 0x7FF0.
            byte portNrToFind = 0;

            // Get port configuration
            var portSelected = _slave.Entries.FirstOrDefault(e => e.Index == 0x2);

            if (portSelected != null)
            {
                // Port number from the first sub-entry of entry 0x2; Convert.ToByte throws for a
                // value outside 0 to 255.
                portNrToFind = Convert.ToByte(portSelected.SubEntries[0].Value);
            }

            // Get Index from Entry
            var ioLinkConfig = _slave.Entries.FirstOrDefault(e => e.Index == 0x8000 + (portNrToFind - 1) * 0x10);

            // Write Values to index if index exists
            if (ioLinkConfig != null && !string.IsNullOrEmpty(ioLinkConfig.SubEntries[0].ValueAsString))
            {
                // Convert xml stream into string array and memory stream
                _data = EcTypeConverter.ConvertStringToByteArray(ioLinkConfig.SubEntries[0].ValueAsString);

                // Example: port 3 selects configuration entry 0x8000 + 2*0x10 = 0x8020. The text
                // of its first sub-entry is turned into bytes in the static _data, and this stream
                // over them is the one ReadXml walks, so both are set before any IoLinkVm is
                // created.
                _stream = new MemoryStream(_data);

                // The port number used for parsing and for writing back comes from the fifth
                // sub-entry of the configuration entry, not from portNrToFind. A value outside 1
                // to 4 matches no case in ReadXml's identity switch or in the switch below.
                var id = Convert.ToByte(ioLinkConfig.SubEntries[4].Value);

                // A new IoLinkVm per call, so its PDO dictionaries and variant name list start
                // empty.
                IoLinkVm vm = new IoLinkVm(_slave.Slave);

                // Collects the primary-language name of each ProductName in the XML; a count above
                // one routes through selectVariants before parsing.
                var variantIds = vm.GetDeviceVariants();

                if (variantIds.Count > 1)
                {
                    selectVariants(variantIds);
                }

                // Parses the XML for port id, adds this port's PDO entries and rewrites its init
                // command. Afterwards vm's Port, DeviceId and VendorId fields for that port hold
                // the strings read from DeviceIdentity.
                vm.ReadXml(id);

                // Deactivate data storage
                var dataStorage = _slave.Entries.FirstOrDefault(e => e.Index == 0x1);
                if (dataStorage != null)
                {
                    // Only a stored "1" is written back as 0. This happens after ReadXml and uses
                    // the same entry 0x1 whose value IsActivated checks through FindValue.
                    if (dataStorage.SubEntries[0].ValueAsString == "1")
                    {
                        _slave.Write(dataStorage.SubEntries[0], 0, false);
                    }
                }

                // Copies the strings ReadXml stored for this port back into the configuration
                // entry: vendor name to sub-entry 3, device id to sub-entry 1, vendor id to
                // sub-entry 2. They are null when the XML had no DeviceIdentity element or lacked
                // the attribute.
                switch (id)
                {
                    case 0x01:
                        _slave.Write(ioLinkConfig.SubEntries[3], vm.Port1, false);
                        _slave.Write(ioLinkConfig.SubEntries[1], vm.DeviceId1, false);
                        _slave.Write(ioLinkConfig.SubEntries[2], vm.VendorId1, false);
                        break;
                    case 0x02:
                        _slave.Write(ioLinkConfig.SubEntries[3], vm.Port2, false);
                        _slave.Write(ioLinkConfig.SubEntries[1], vm.DeviceId2, false);
                        _slave.Write(ioLinkConfig.SubEntries[2], vm.VendorId2, false);
                        break;
                    case 0x03:
                        _slave.Write(ioLinkConfig.SubEntries[3], vm.Port3, false);
                        _slave.Write(ioLinkConfig.SubEntries[1], vm.DeviceId3, false);
                        _slave.Write(ioLinkConfig.SubEntries[2], vm.VendorId3, false);
                        break;
                    case 0x04:
                        _slave.Write(ioLinkConfig.SubEntries[3], vm.Port4, false);
                        _slave.Write(ioLinkConfig.SubEntries[1], vm.DeviceId4, false);
                        _slave.Write(ioLinkConfig.SubEntries[2], vm.VendorId4, false);
                        break;
                }
            }
            // Create new Entry
            else
            {
                // With no configuration entry or empty XML text, the init command for portNrToFind
                // gets an all-zero 20-byte record, clearing earlier device settings. With
                // portNrToFind 0 the lookup index is 0x7FF0.
                IoLinkVm vm = new IoLinkVm(_slave.Slave);

                vm.EditInitCommand(0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, portNrToFind);
            }

            return true;
        }

        private void selectVariants(List<string> variants)
        {
        }

        /// <summary>
        /// Serializes one port's settings into the byte layout written as CoE init command data.
        /// </summary>
        private class IoLinkConfigBuilder
        {
            public class Port
            {
                public  uint   DeviceId            { get; set; }
                public  uint   VendorId            { get; set; }
                public  byte   IoLinkRevision      { get; set; }
                public  byte   FrameCapability     { get; set; }
                public  byte   MinCycleTime        { get; set; }
                public  byte   OffsetTime          { get; set; }
                public  byte   ProcessDataInLength { get; set; }
                public  byte   ProcessDataOutLength{ get; set; }
                public  ushort CompatibleId        { get; set; }
                public  ushort Reserved            { get; set; }
                public  ushort MasterControl       { get; set; }
            }

            /// <summary>
            /// BinaryWriter writes each field little-endian in declaration order, giving 20 bytes:
            /// DeviceId at 0-3, VendorId at 4-7, the six byte fields at 8-13, then CompatibleId,
            /// Reserved and MasterControl as two bytes each at 14-19. Changing a property's type or
            /// order shifts every later offset. Example: DeviceId 0x00012345 is written as 45 23 01
            /// 00.
            /// </summary>
            public byte[] GetData(Port port)
            {
                using (var memStream = new BinaryWriter(new MemoryStream()))
                {
                    memStream.Write(port.DeviceId);
                    memStream.Write(port.VendorId);
                    memStream.Write(port.IoLinkRevision);
                    memStream.Write(port.FrameCapability);
                    memStream.Write(port.MinCycleTime);
                    memStream.Write(port.OffsetTime);
                    memStream.Write(port.ProcessDataInLength);
                    memStream.Write(port.ProcessDataOutLength);
                    memStream.Write(port.CompatibleId);
                    memStream.Write(port.Reserved);
                    memStream.Write(port.MasterControl);
                    if (memStream.BaseStream.Length == 0) return null;
                    // ToArray copies the whole stream regardless of position, so the returned
                    // array stays valid after the writer is disposed at the end of the using
                    // block.
                    return ((MemoryStream)memStream.BaseStream).ToArray();
                }
            }
        }

        /// <summary>
        /// Parses the device XML held in the outer class's static _data and applies it to one
        /// EcEniSlave: PDO entries into its input and output PDOs, and a port record into its CoE
        /// init commands. ReadXml fills the public per-port fields for the caller to copy back.
        /// </summary>
        public class IoLinkVm
        {
            /// <summary>
            /// Port1 to Port4 receive the DeviceIdentity vendorName attribute. The number 1 to 4
            /// follows the portNr passed to ReadXml.
            /// </summary>
            public string                       Port1;
            public string                       Port2;
            public string                       Port3;
            public string                       Port4;
            /// <summary>
            /// Vendor and device ids are kept as the attribute strings; ReadXml parses the same
            /// strings with Convert.ToUInt32 for the init command record.
            /// </summary>
            public string                       VendorId1;
            public string                       VendorId2;
            public string                       VendorId3;
            public string                       VendorId4;
            public string                       DeviceId1;
            public string                       DeviceId2;
            public string                       DeviceId3;
            public string                       DeviceId4;
                          
            private readonly EcEniSlave                _slave;
            /// <summary>
            /// Text id of the ProductName being resolved in GetDeviceVariants; it keeps the last
            /// one after the call.
            /// </summary>
            private          string                    _deviceVariantId;
            /// <summary>
            /// Entries collected for the Datatype currently being parsed, keyed by bitOffset so
            /// they can be laid out in bit order. A second record item with the same bitOffset
            /// makes Dictionary.Add throw ArgumentException.
            /// </summary>
            private readonly Dictionary<byte,EcInfoPdoEntry> _pdoInputData         = new Dictionary<byte, EcInfoPdoEntry>();
            private readonly Dictionary<byte,EcInfoPdoEntry> _pdoOutputData        = new Dictionary<byte, EcInfoPdoEntry>();
            /// <summary>
            /// Grows with each GetDeviceVariants call on the same instance, since it is never
            /// cleared.
            /// </summary>
            private readonly List<string>             _deviceVariantNames = new List<string>();

            public IoLinkVm(EcEniSlave slave)
            {
                _slave = slave;
            }

            /// <summary>
            /// Walks the XML once through the outer _stream and reacts to ProfileRevision,
            /// DeviceIdentity, Features, ProcessDataIn, ProcessDataOut and PhysicalLayer elements.
            /// Values are held in the locals below and combined into one init command after the
            /// loop. _data and _stream must hold the XML, with _stream still at its start.
            /// </summary>
            public void ReadXml(byte portNr)
            {
                var reader = XmlReader.Create(_stream);

                reader.MoveToContent();

                // Defaults apply when an element is missing: ids and revision 0, compatibleId 0x03
                // unless Features enables data storage, and zero cycle time, lengths and SIO flag.
                uint   deviceId            = 0x00;
                uint   vendorId            = 0x00;
                byte   ioLinkRevision      = 0x00;
                byte   minCycleTime        = 0x00;
                byte   masterControl       = 0x00;
                ushort compatibleId        = 0x03;
                ushort processDataInLength = 0x00;
                ushort processDataOutLength= 0x00;
                // These type, size and name locals live for the whole method, so a record item
                // lacking a SimpleDatatype, DatatypeRef or Name reuses what the previous input
                // record item set.
                string datatypeName        = string.Empty;
                string realInputName       = string.Empty;
                uint   strsize             = 0;
                string datatypeNameOut     = string.Empty;
                string realName            = string.Empty;
                uint   outStrSize          = 0;

                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {                       
                        if (reader.LocalName.Equals("ProfileRevision"))
                        {
                            // ReadString returns the element text, for example "1.1"; text without
                            // a '.' leaves subs[1] out of range and throws.
                            var profileRevision = reader.ReadString();

                            var subs = profileRevision.Split('.');
                            var maj = Convert.ToByte(subs[0]);
                            var min = Convert.ToByte(subs[1]);

                            // Major goes in the high nibble and minor in the low nibble, so "1.1"
                            // gives 0x11. A minor above 15 spills into the major bits.
                            ioLinkRevision = (byte) ((maj << 4) | min);
                        }

                        if (reader.LocalName.Equals("DeviceIdentity"))
                        {
                            var vendorName = reader.GetAttribute("vendorName");

                            // Only ports 1 to 4 store anything; any other portNr leaves vendorId
                            // and deviceId at 0 for the init command.
                            switch (portNr)
                            {
                                case 0x01:
                                    VendorId1 = reader.GetAttribute("vendorId");
                                    // Convert.ToUInt32 on a string parses decimal text and yields
                                    // 0 for a null attribute; hexadecimal or non-numeric text
                                    // throws FormatException.
                                    vendorId = Convert.ToUInt32(VendorId1);
                                    DeviceId1 = reader.GetAttribute("deviceId");
                                    deviceId = Convert.ToUInt32(DeviceId1);
                                    Port1 = vendorName;
                                    break;
                                case 0x02:
                                    VendorId2 = reader.GetAttribute("vendorId");
                                    vendorId = Convert.ToUInt32(VendorId2);
                                    DeviceId2 = reader.GetAttribute("deviceId");
                                    deviceId = Convert.ToUInt32(DeviceId2);
                                    Port2 = vendorName;
                                    break;
                                case 0x03:
                                    VendorId3 = reader.GetAttribute("vendorId");
                                    vendorId = Convert.ToUInt32(VendorId3);
                                    DeviceId3 = reader.GetAttribute("deviceId");
                                    deviceId = Convert.ToUInt32(DeviceId3);
                                    Port3 = vendorName;
                                    break;
                                case 0x04:
                                    VendorId4 = reader.GetAttribute("vendorId");
                                    vendorId = Convert.ToUInt32(VendorId4);
                                    DeviceId4 = reader.GetAttribute("deviceId");
                                    deviceId = Convert.ToUInt32(DeviceId4);
                                    Port4 = vendorName;
                                    break;
                            }
                        }

                        if (reader.LocalName.Equals("Features"))
                        {
                            // A true result switches compatibleId from 0x03 to 0x23. That value
                            // reaches EditInitCommand as its masterControl argument and ends up in
                            // bytes 18-19 of the port record.
                            var dataStorage = EcXmlUtility.ParseBoolean(reader.GetAttribute("dataStorage"));

                            if (dataStorage)
                            {
                                compatibleId = 0x23;
                            }
                        }

                        #region ProcessDataIn

                        // Each RecordItem under ProcessDataIn, whether inline or reached through a
                        // referenced Datatype, is handed to CreatePdoInputEntry. Each finished
                        // Datatype is flushed into the port's input PDO by WriteInputPdos.
                        if (reader.LocalName.Equals("ProcessDataIn"))
                        {
                            // The bit length must fit in 16 bits. A missing attribute gives 0.
                            processDataInLength = Convert.ToUInt16(reader.GetAttribute("bitLength"));

                            // ProcessDataIn can have direct value or reference
                            // Direct value:
                            XmlReader simpleDatatype = reader.ReadSubtree();
                            // simpleDatatype is a subtree reader over reader, so advancing it also
                            // moves reader. The DatatypeRef test further down relies on this by
                            // checking reader's current node.
                            while (simpleDatatype.Read())
                            {
                                if (simpleDatatype.LocalName.Equals("Datatype"))
                                {
                                    XmlReader simpleSubReader = simpleDatatype.ReadSubtree();
                                    while (simpleSubReader.Read())
                                    {
                                        if (simpleSubReader.NodeType == XmlNodeType.Element)
                                        {
                                            if (simpleSubReader.LocalName.Equals("RecordItem"))
                                            {
                                                // The item's bit position inside the port's process
                                                // data becomes the dictionary key. It must fit a
                                                // byte, so an offset above 255 throws
                                                // OverflowException; a missing attribute gives 0.
                                                var bitOffset = Convert.ToByte(simpleSubReader.GetAttribute("bitOffset"));

                                                XmlReader subReader = simpleSubReader.ReadSubtree();

                                                while (subReader.Read())
                                                {
                                                    if (subReader.NodeType == XmlNodeType.Element)
                                                    {
                                                        if (subReader.LocalName.Equals("SimpleDatatype"))
                                                        {
                                                            // GetAttribute with "xsi:type" matches by qualified
                                                            // name, so the attribute is found only when the
                                                            // document uses the xsi prefix.
                                                            datatypeName = subReader.GetAttribute("xsi:type");
                                                            strsize = Convert.ToUInt32(simpleSubReader.GetAttribute("bitLength"));

                                                            // IntegerT, UIntegerT and BooleanT become INT, UINT
                                                            // and BOOL, and BOOL is forced to 1 bit. Any other
                                                            // type name passes through unchanged.
                                                            if (datatypeName == "IntegerT")
                                                            {
                                                                datatypeName = "INT";
                                                            }
                                                            if (datatypeName == "UIntegerT")
                                                            {
                                                                datatypeName = "UINT";
                                                            }
                                                            if (datatypeName == "BooleanT")
                                                            {
                                                                datatypeName = "BOOL";
                                                                strsize = 1;
                                                            }
                                                        }

                                                        if (subReader.LocalName.Equals("DatatypeRef"))
                                                        {
                                                            var datatypeRef = subReader.GetAttribute("datatypeId");

                                                            // The referenced type is found by reparsing _data
                                                            // from its start with a separate reader, because the
                                                            // main reader cannot move backwards. A matching
                                                            // Datatype in the DatatypeCollection sets name and
                                                            // size; with no match the previous values stay.
                                                            _streamTemp = new MemoryStream(_data);

                                                            var tempReader = XmlReader.Create(_streamTemp);

                                                            tempReader.MoveToContent();

                                                            while (tempReader.Read())
                                                            {
                                                                if (tempReader.NodeType == XmlNodeType.Element)
                                                                {
                                                                    if (tempReader.LocalName.Equals("DatatypeCollection"))
                                                                    {
                                                                        XmlReader tempRddr = tempReader.ReadSubtree();

                                                                        while (tempRddr.Read())
                                                                        {
                                                                            if (tempRddr.LocalName.Equals("Datatype"))
                                                                            {
                                                                                if (tempRddr.GetAttribute("id") == datatypeRef)
                                                                                {
                                                                                    datatypeName = tempRddr.GetAttribute("xsi:type");
                                                                                    strsize = Convert.ToUInt32(tempRddr.GetAttribute("bitLength"));

                                                                                    if (datatypeName == "IntegerT")
                                                                                    {
                                                                                        datatypeName = "INT";
                                                                                    }
                                                                                    if (datatypeName == "UIntegerT")
                                                                                    {
                                                                                        datatypeName = "UINT";
                                                                                    }
                                                                                    if (datatypeName == "BooleanT")
                                                                                    {
                                                                                        datatypeName = "BOOL";
                                                                                        strsize = 1;
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }

                                                        if (subReader.LocalName.Equals("Name"))
                                                        {
                                                            // GetRealName turns the textId into display text, or
                                                            // into "error" when no Text element carries that id.
                                                            var variableNameIn = subReader.GetAttribute("textId");

                                                            realInputName = GetRealName(variableNameIn);
                                                        }
                                                    }
                                                }

                                                // Runs once per RecordItem after its subtree is
                                                // read, so type, size and name reflect this item's
                                                // children or, where they are absent, the earlier
                                                // values.
                                                CreatePdoInputEntry(portNr, realInputName, datatypeName, strsize, bitOffset);
                                            }
                                        }
                                    }

                                    // Flushes the collected entries into the input PDO when the
                                    // inline Datatype ends, padding up to the ProcessDataIn
                                    // bitLength.
                                    WriteInputPdos(portNr, processDataInLength);
                                }

                                // Direct value not found so try find value in parent 
                                if (reader.LocalName.Equals("DatatypeRef"))
                                {
                                    // Here ProcessDataIn holds a DatatypeRef directly; reader
                                    // moves together with simpleDatatype, so it sits on that node.
                                    var datatypeRef = reader.GetAttribute("datatypeId");

                                    _streamTemp = new MemoryStream(_data);

                                    var tempReader = XmlReader.Create(_streamTemp);

                                    tempReader.MoveToContent();

                                    while (tempReader.Read())
                                    {
                                        if (tempReader.NodeType == XmlNodeType.Element)
                                        {
                                            if (tempReader.LocalName.Equals("DatatypeCollection"))
                                            {
                                                XmlReader tempRddr = tempReader.ReadSubtree();

                                                while (tempRddr.Read())
                                                {
                                                    if (tempRddr.LocalName.Equals("Datatype"))
                                                    {
                                                        if (tempRddr.GetAttribute("id") == datatypeRef)
                                                        {
                                                            // The referenced Datatype is itself the record, and
                                                            // its RecordItems are walked one by one as in the
                                                            // inline case.
                                                            var tempSubReader = tempRddr.ReadSubtree();

                                                            while (tempSubReader.Read())
                                                            {
                                                                if (tempSubReader.NodeType == XmlNodeType.Element)
                                                                {
                                                                    if (tempSubReader.LocalName.Equals("RecordItem"))
                                                                    {
                                                                        // Same byte range rule as the inline branch: offsets
                                                                        // above 255 throw.
                                                                        var bitOffset = Convert.ToByte(tempSubReader.GetAttribute("bitOffset"));

                                                                        XmlReader subReader = tempSubReader.ReadSubtree();

                                                                        while (subReader.Read())
                                                                        {
                                                                            if (subReader.NodeType == XmlNodeType.Element)
                                                                            {
                                                                                if (subReader.LocalName.Equals("SimpleDatatype"))
                                                                                {
                                                                                    datatypeName = subReader.GetAttribute("xsi:type");
                                                                                    strsize = Convert.ToUInt32(subReader.GetAttribute("bitLength"));

                                                                                    if (datatypeName == "IntegerT")
                                                                                    {
                                                                                        datatypeName = "INT";
                                                                                    }
                                                                                    if (datatypeName == "UIntegerT")
                                                                                    {
                                                                                        datatypeName = "UINT";
                                                                                    }
                                                                                    if (datatypeName == "BooleanT")
                                                                                    {
                                                                                        datatypeName = "BOOL";
                                                                                        strsize = 1;
                                                                                    }
                                                                                }

                                                                                if (subReader.LocalName.Equals("Name"))
                                                                                {
                                                                                    var variableNameIn = subReader.GetAttribute("textId");

                                                                                    realInputName = GetRealName(variableNameIn);
                                                                                }
                                                                            }
                                                                        }

                                                                        // One collected entry per record item of the
                                                                        // referenced Datatype.
                                                                        CreatePdoInputEntry(portNr, realInputName, datatypeName, strsize, bitOffset);
                                                                    }
                                                                }
                                                            }

                                                            // Flushed once after the referenced Datatype's
                                                            // items, using the same ProcessDataIn length for
                                                            // padding.
                                                            WriteInputPdos(portNr, processDataInLength);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        #endregion

                        #region ProcessDataOut

                        // Mirrors the input handling with separate out-named locals,
                        // _pdoOutputData and WriteOutputPdos, so values found for inputs never
                        // carry into output entries.
                        if (reader.LocalName.Equals("ProcessDataOut"))
                        {
                            // A missing bitLength gives 0; a value above 65535 throws
                            // OverflowException.
                            processDataOutLength = Convert.ToUInt16(reader.GetAttribute("bitLength"));

                            // Direct value:
                            XmlReader simpleDataTypeOut = reader.ReadSubtree();
                            while (simpleDataTypeOut.Read())
                            {
                                if (simpleDataTypeOut.LocalName.Equals("Datatype"))
                                {
                                    XmlReader simpleSubReader = simpleDataTypeOut.ReadSubtree();
                                    while (simpleSubReader.Read())
                                    {
                                        if (simpleSubReader.NodeType == XmlNodeType.Element)
                                        {
                                            if (simpleSubReader.LocalName.Equals("RecordItem"))
                                            {
                                                // Key for _pdoOutputData; a duplicate offset within
                                                // one Datatype throws, and values above 255 overflow
                                                // the byte.
                                                var bitOffset = Convert.ToByte(simpleSubReader.GetAttribute("bitOffset"));

                                                XmlReader subReader = simpleSubReader.ReadSubtree();
                                                
                                                while (subReader.Read())
                                                {
                                                    if (subReader.NodeType == XmlNodeType.Element)
                                                    {
                                                        if (subReader.LocalName.Equals("SimpleDatatype"))
                                                        {
                                                            datatypeNameOut = subReader.GetAttribute("xsi:type");
                                                            outStrSize = Convert.ToUInt32(subReader.GetAttribute("bitLength"));

                                                            if (datatypeNameOut == "IntegerT")
                                                            {
                                                                datatypeNameOut = "INT";
                                                            }
                                                            if (datatypeNameOut == "UIntegerT")
                                                            {
                                                                datatypeNameOut = "UINT";
                                                            }
                                                            if (datatypeNameOut == "BooleanT")
                                                            {
                                                                datatypeNameOut = "BOOL";
                                                                outStrSize = 1;
                                                            }
                                                        }

                                                        if (subReader.LocalName.Equals("DatatypeRef"))
                                                        {
                                                            // Resolved by reparsing _data from the start, as for
                                                            // inputs; an unmatched id keeps the previous output
                                                            // type and size.
                                                            var datatypeRef = subReader.GetAttribute("datatypeId");

                                                            _streamTemp = new MemoryStream(_data);

                                                            var tempReader = XmlReader.Create(_streamTemp);

                                                            tempReader.MoveToContent();

                                                            while (tempReader.Read())
                                                            {
                                                                if (tempReader.NodeType == XmlNodeType.Element)
                                                                {
                                                                    if (tempReader.LocalName.Equals("DatatypeCollection"))
                                                                    {
                                                                        XmlReader tempRddr = tempReader.ReadSubtree();

                                                                        while (tempRddr.Read())
                                                                        {
                                                                            if (tempRddr.LocalName.Equals("Datatype"))
                                                                            {
                                                                                if (tempRddr.GetAttribute("id") == datatypeRef)
                                                                                {
                                                                                    datatypeNameOut = tempRddr.GetAttribute("xsi:type");
                                                                                    outStrSize = Convert.ToUInt32(tempRddr.GetAttribute("bitLength"));

                                                                                    if (datatypeNameOut == "IntegerT")
                                                                                    {
                                                                                        datatypeNameOut = "INT";
                                                                                    }
                                                                                    if (datatypeNameOut == "UIntegerT")
                                                                                    {
                                                                                        datatypeNameOut = "UINT";
                                                                                    }
                                                                                    if (datatypeNameOut == "BooleanT")
                                                                                    {
                                                                                        datatypeNameOut = "BOOL";
                                                                                        outStrSize = 1;
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }

                                                        if (subReader.LocalName.Equals("Name"))
                                                        {
                                                            var variableNameOut = subReader.GetAttribute("textId");

                                                            realName = GetRealName(variableNameOut);
                                                        }
                                                    }
                                                }

                                                // Output entries are collected only when the port's
                                                // output PDO exists, as CreatePdoOutputEntry checks.
                                                CreatePdoOutputEntry(portNr, realName, datatypeNameOut, outStrSize, bitOffset);
                                            }
                                        }
                                    }

                                    // Lays out the collected output entries and pads them to the
                                    // ProcessDataOut bitLength.
                                    WriteOutputPdos(portNr, processDataOutLength);
                                }

                                // Value not found so try find value in parent 
                                if (reader.LocalName.Equals("DatatypeRef"))
                                {
                                    // ProcessDataOut holding a DatatypeRef directly; the Datatype
                                    // it names supplies the record items.
                                    var datatypeRef = reader.GetAttribute("datatypeId");

                                    _streamTemp = new MemoryStream(_data);

                                    var tempReader = XmlReader.Create(_streamTemp);

                                    tempReader.MoveToContent();

                                    while (tempReader.Read())
                                    {
                                        if (tempReader.NodeType == XmlNodeType.Element)
                                        {
                                            if (tempReader.LocalName.Equals("DatatypeCollection"))
                                            {
                                                XmlReader tempRddr = tempReader.ReadSubtree();

                                                while (tempRddr.Read())
                                                {
                                                    if (tempRddr.LocalName.Equals("Datatype"))
                                                    {
                                                        if (tempRddr.GetAttribute("id") == datatypeRef)
                                                        {
                                                            var tempSubReader = tempRddr.ReadSubtree();

                                                            while (tempSubReader.Read())
                                                            {
                                                                if (tempSubReader.NodeType == XmlNodeType.Element)
                                                                {
                                                                    if (tempSubReader.LocalName.Equals("RecordItem"))
                                                                    {
                                                                        var bitOffset = Convert.ToByte(tempSubReader.GetAttribute("bitOffset"));

                                                                        XmlReader subReader = tempSubReader.ReadSubtree();

                                                                        while (subReader.Read())
                                                                        {
                                                                            if (subReader.NodeType == XmlNodeType.Element)
                                                                            {
                                                                                if (subReader.LocalName.Equals("SimpleDatatype"))
                                                                                {
                                                                                    datatypeNameOut = subReader.GetAttribute("xsi:type");
                                                                                    outStrSize = Convert.ToUInt32(subReader.GetAttribute("bitLength"));

                                                                                    if (datatypeNameOut == "IntegerT")
                                                                                    {
                                                                                        datatypeNameOut = "INT";
                                                                                    }
                                                                                    if (datatypeNameOut == "UIntegerT")
                                                                                    {
                                                                                        datatypeNameOut = "UINT";
                                                                                    }
                                                                                    if (datatypeNameOut == "BooleanT")
                                                                                    {
                                                                                        datatypeNameOut = "BOOL";
                                                                                        outStrSize = 1;
                                                                                    }
                                                                                }

                                                                                if (subReader.LocalName.Equals("Name"))
                                                                                {
                                                                                    var variableNameOut = subReader.GetAttribute("textId");

                                                                                    realName = GetRealName(variableNameOut);
                                                                                }
                                                                            }
                                                                        }

                                                                        // One output entry per record item in the referenced
                                                                        // Datatype.
                                                                        CreatePdoOutputEntry(portNr, realName, datatypeNameOut, outStrSize, bitOffset);
                                                                    }
                                                                }
                                                            }

                                                            // Flushes the referenced Datatype's output entries
                                                            // into output PDO 0x1600 + (portNr-1).
                                                            WriteOutputPdos(portNr, processDataOutLength);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        #endregion

                        #region PhysicalLayer

                        // The minimum cycle time is packed into one byte: the top two bits select
                        // a time base, and the low six bits hold a multiplier counted from that
                        // base's start value.
                        if (reader.LocalName.Equals("PhysicalLayer"))
                        {
                            // A missing attribute becomes 0 and lands in the first range with
                            // multiplier 0.
                            var minCycTime = Convert.ToDouble(reader.GetAttribute("minCycleTime")); 

                            // microsecond convertation to msec
                            minCycTime /= 1000;

                            // 0 to 6.3 ms in 0.1 ms steps, time base 0. Example: 2300 microseconds
                            // is 2.3 ms, and 2.3 / 0.1 gives 23, which is byte 0x17.
                            // Convert.ToByte rounds to the nearest integer, absorbing floating
                            // error such as 22.999.
                            if ((minCycTime >= 0) && (minCycTime <= 6.3))
                            {
                                minCycTime /= 0.1;
                                minCycleTime = Convert.ToByte(minCycTime);

                                // also time step
                                byte timeStep = 0x00;
                                minCycleTime = (byte)(timeStep << 6 | minCycleTime);
                            }
                            else if ((minCycTime >= 6.3) && (minCycTime <= 31.6))
                            {
                                // 6.4 to 31.6 ms in 0.4 ms steps, time base 1. Example: 10000
                                // microseconds gives (10 - 6.4) / 0.4 = 9, then 0x40 | 9 = 0x49.
                                // Values just above 6.3 give a small negative quotient that rounds
                                // to 0.
                                minCycTime -= 6.4;

                                minCycTime /= 0.4;

                                minCycleTime = Convert.ToByte(minCycTime);
                                
                                // also time step
                                byte timeStep = 0x01;
                                minCycleTime = (byte)(timeStep << 6 | minCycleTime);
                            }
                            else if ((minCycTime >= 32.0) && (minCycTime <= 132.8))
                            {
                                // 32 to 132.8 ms in 1.6 ms steps, time base 2. Example: 48 ms
                                // gives 16 / 1.6 = 10, then 0x80 | 10 = 0x8A.
                                minCycTime -= 32.0;

                                minCycTime /= 1.6;

                                minCycleTime = Convert.ToByte(minCycTime);

                                // also time step
                                byte timeStep = 0x02;
                                minCycleTime = (byte)(timeStep << 6 | minCycleTime);

                            }
                            else if ((minCycTime >= 134.4) && (minCycTime <= 537.6))
                            {
                                // 134.4 to 537.6 ms in 6.4 ms steps, time base 3; the top value
                                // gives 403.2 / 6.4 = 63, byte 0xFF. Times in the gaps between
                                // ranges or above 537.6 ms match no branch and leave minCycleTime
                                // unchanged.
                                minCycTime -= 134.4;

                                minCycTime /= 6.4;

                                minCycleTime = Convert.ToByte(minCycTime);

                                // also time step
                                byte timeStep = 0x03;
                                minCycleTime = (byte)(timeStep << 6 | minCycleTime);
                            }

                            var sioSupported = reader.GetAttribute("sioSupported");

                            // Only the exact string "true" sets the flag. This masterControl local
                            // becomes bit 6 of the encoded lengths, not the record's MasterControl
                            // field.
                            if (sioSupported == "true")
                            {
                                masterControl = 0x01;
                            }
                        }

                        #endregion
                    }
                }

                // Lengths are encoded only after the whole document is read, so the SIO flag
                // applies whatever the order of PhysicalLayer and the process-data elements.
                processDataInLength = CalculateProcessDataLength(processDataInLength, masterControl);

                processDataOutLength = CalculateProcessDataLength(processDataOutLength, masterControl);

                // frameCapability is fixed at 0x01. compatibleId goes into the masterControl
                // parameter, so it lands in record bytes 18-19, while the record's CompatibleId
                // field is written as 0.
                EditInitCommand(deviceId, vendorId, ioLinkRevision, 0x01, compatibleId, minCycleTime, (byte)processDataInLength, (byte)processDataOutLength, portNr);
            }

            /// <summary>
            /// Reparses _data from the start on every call and returns the value of the first Text
            /// element in document order whose id matches. The fallback "error" then becomes the
            /// PDO entry name.
            /// </summary>
            private string GetRealName(string variableNameIn)
            {
                _streamForNames = new MemoryStream(_data);

                var tempReader = XmlReader.Create(_streamForNames);

                tempReader.MoveToContent();

                while (tempReader.Read())
                {
                    if (tempReader.NodeType == XmlNodeType.Element)
                    {
                        if (tempReader.LocalName.Equals("Text"))
                        {
                            if (tempReader.GetAttribute("id") == variableNameIn)
                            {
                                return tempReader.GetAttribute("value");
                            }
                        }
                    }
                }

                return "error";
            }

            /// <summary>
            /// Replaces the data of the existing CoE init command at 0x8000 + (portNr-1)*0x10,
            /// sub-index 1; port 2 gives 0x8010. Nothing is created when no such command exists.
            /// OffsetTime, Reserved and CompatibleId are always written as 0.
            /// </summary>
            public void EditInitCommand(uint deviceId, uint vendorId, byte ioLinkRevision, byte frameCapability, ushort masterControl, byte minCycleTime, byte processDataInLength, byte processDataOutLength, int portNr)
            {
                var ioLinkConfigBuilder = new IoLinkConfigBuilder();

                var port = new IoLinkConfigBuilder.Port
                {
                    DeviceId = deviceId,
                    VendorId = vendorId,
                    CompatibleId = 0x00,
                    Reserved = 0x00,
                    OffsetTime = 0x00,
                    IoLinkRevision = ioLinkRevision,
                    FrameCapability = frameCapability,
                    MasterControl = masterControl,
                    MinCycleTime = minCycleTime,
                    ProcessDataInLength = processDataInLength,
                    ProcessDataOutLength = processDataOutLength,
                };

                var initCmd = _slave.CoeData.InitCmds.FirstOrDefault(ic => ic.Index == 0x8000 + (portNr - 1) * 0x10 && ic.SubIndex == 0x01);

                if (initCmd != null)
                {
                    // GetData returns a new 20-byte array that replaces the old data; EditInitCmd
                    // then receives the same command object.
                    initCmd.Data = ioLinkConfigBuilder.GetData(port);

                    _slave.CoeData.EditInitCmd(initCmd);
                }
            }

            /// <summary>
            /// Collects an entry only when input PDO 0x1A00 + (portNr-1) exists, so port 4 needs
            /// 0x1A03; otherwise the item is dropped. The object index is 0x6000 + (portNr-1)*0x10,
            /// so port 3 gives 0x6020. WriteInputPdos assigns the sub-index later.
            /// </summary>
            private void CreatePdoInputEntry(int portNr, string variableNameIn, string datatypeIn, uint sizeIn, byte bitOffsetIn)
            {
                var pdoInput = _slave.SlaveConfig.Information.InputPdos.FirstOrDefault(p => p.Index == 0x1a00 + (portNr - 1));

                if (pdoInput != null)
                {
                    var inputData = new EcInfoPdoEntry
                    {
                        Name = variableNameIn,
                        Datatype = datatypeIn,
                        BitLen = sizeIn,
                        Index = (uint)(0x6000 + (portNr - 1) * 0x10)
                    };

                    _pdoInputData.Add(bitOffsetIn, inputData);
                }
            }

            /// <summary>
            /// Output counterpart: port 2 needs PDO 0x1601 and gives entries object index 0x7010.
            /// Without that PDO the item is dropped.
            /// </summary>
            private void CreatePdoOutputEntry(int portNr, string variableNameOut, string datatypeOut, uint sizeOut, byte bitOffsetOut)
            {
                var pdoOutput = _slave.SlaveConfig.Information.OutputPdos.FirstOrDefault(p => p.Index == 0x1600 + (portNr - 1));

                if (pdoOutput != null)
                {
                    var outputData = new EcInfoPdoEntry
                    {
                        Name = variableNameOut,
                        Datatype = datatypeOut,
                        BitLen = sizeOut,
                        Index = (uint)(0x7000 + (portNr - 1) * 0x10)
                    };

                    _pdoOutputData.Add(bitOffsetOut, outputData);
                }
            }

            /// <summary>
            /// Moves the collected entries into the port's input PDO, then clears the collection
            /// even when the PDO is missing, so the next Datatype starts empty.
            /// </summary>
            private void WriteInputPdos(int portNr, uint processDataInLength)
            {
                uint offset = 0;

                uint number_of_entries = 0x1;

                bool createArray = false;

                var pdoInput = _slave.SlaveConfig.Information.InputPdos.FirstOrDefault(p => p.Index == 0x1a00 + (portNr - 1));

                if (pdoInput != null)
                {
                    // Sub-indexes 1, 2, 3 follow ascending bitOffset. Any entry that is neither 1
                    // bit nor a whole number of bytes wide, such as a 4-bit field, switches the
                    // whole PDO to a byte array.
                    foreach (var item in _pdoInputData.OrderBy(i => i.Key))
                    {
                        item.Value.Subindex = number_of_entries;

                        number_of_entries++;

                        // array of usint will be created
                        if(item.Value.BitLen != 0x01 && item.Value.BitLen % 8 != 0)
                        {
                            createArray = true;
                        }
                    }

                    if (createArray)
                    {
                        // In array mode none of the collected entries is added; the PDO gets
                        // processDataInLength / 8 USINT entries instead.
                        CreatePdoArrayEntry(pdoInput, processDataInLength, portNr, true);
                    }
                    else
                    {
                        // offset tracks the next free bit, and a gap before an entry is filled
                        // with an unnamed alignment entry. Example: BOOL at 0 and a 16-bit UINT at
                        // 8 give BOOL, a 7-bit filler, then UINT, ending at offset 24.
                        foreach (var item in _pdoInputData.OrderBy(i => i.Key))
                        {
                            // Alignment entries needed?
                            if (item.Key > offset)
                            {
                                // An entry whose bitOffset lies below the running offset gets no
                                // filler and follows the previous entry directly.
                                var diffrence = item.Key - offset;

                                AddIoddAlignmentPdoEntry(pdoInput, diffrence);

                                offset += diffrence;
                            }

                            pdoInput.PdoEntries.Add(item.Value);

                            pdoInput.CalcBitLen();

                            offset += item.Value.BitLen;
                        }

                        // Pads up to the declared length: with 32 bits declared and entries ending
                        // at 24, an 8-bit filler is added.
                        if (offset < processDataInLength)
                        {
                            var diffrence = processDataInLength - offset;

                            AddIoddAlignmentPdoEntry(pdoInput, diffrence);
                        }
                    }

                }

                _pdoInputData.Clear();
            }

            /// <summary>
            /// Same layout rules as WriteInputPdos, applied to output PDO 0x1600 + (portNr-1) and
            /// _pdoOutputData.
            /// </summary>
            private void WriteOutputPdos(int portNr, uint processDataOutLength)
            {
                uint offset = 0;

                uint number_of_entries = 0x1;

                bool createArray = false;

                var pdoOutput = _slave.SlaveConfig.Information.OutputPdos.FirstOrDefault(p => p.Index == 0x1600 + (portNr - 1));

                if (pdoOutput != null)
                {
                    foreach (var item in _pdoOutputData.OrderBy(i => i.Key))
                    {
                        item.Value.Subindex = number_of_entries;

                        number_of_entries++;

                        // array of usint will be created
                        if (item.Value.BitLen != 0x01 && item.Value.BitLen % 8 != 0)
                        {
                            createArray = true;
                        }
                    }
                    
                    if (createArray)
                    {
                        CreatePdoArrayEntry(pdoOutput, processDataOutLength, portNr, false);
                    }
                    else
                    {
                        foreach (var item in _pdoOutputData.OrderBy(i => i.Key))
                        {
                            // Alignment entries needed?
                            if (item.Key > offset)
                            {
                                var diffrence = item.Key - offset;

                                AddIoddAlignmentPdoEntry(pdoOutput, diffrence);

                                offset += diffrence;
                            }

                            pdoOutput.PdoEntries.Add(item.Value);

                            pdoOutput.CalcBitLen();

                            offset += item.Value.BitLen;
                        }

                        if (offset < processDataOutLength)
                        {
                            var diffrence = processDataOutLength - offset;

                            AddIoddAlignmentPdoEntry(pdoOutput, diffrence);
                        }
                    }
                }

                _pdoOutputData.Clear();
            }


            /// <summary>
            /// The filler has index 0, sub-index 0 and no name or type, and occupies the given
            /// number of bits. CalcBitLen recomputes the PDO total after the addition.
            /// </summary>
            private void AddIoddAlignmentPdoEntry(EcInfoPdo pdo, uint length)
            {
                var entry = new EcInfoPdoEntry
                {
                    Index = 0x00,
                    Subindex = 0x00,
                    BitLen = length,
                    Name = null,
                    Datatype = null,
                    SortingOrder = 0
                };

                pdo.PdoEntries.Add(entry);

                pdo.CalcBitLen();
            }

            /// <summary>
            /// Emits one 8-bit USINT entry per whole byte of length, named Process Data [0], [1]
            /// and so on, with sub-indexes from 1. Integer division drops leftover bits, so 12 bits
            /// yields a single entry. The index is 0x6000 or 0x7000 plus (portNr-1)*0x10, depending
            /// on input.
            /// </summary>
            private void CreatePdoArrayEntry(EcInfoPdo pdo, uint length, int portNr, bool input)
            {
                for (uint i = 0; i < length / 8; i++)
                {
                    var arr = new EcInfoPdoEntry
                    {
                        Name = "Process Data [" + i + "]",
                        Datatype = "USINT",
                        BitLen = 8,
                        Subindex = i + 1,
                    };

                    if (input)
                    {
                        arr.Index = (uint)(0x6000 + (portNr - 1) * 0x10);
                    }
                    else
                    {
                        arr.Index = (uint)(0x7000 + (portNr - 1) * 0x10);
                    }

                    pdo.PdoEntries.Add(arr);

                    pdo.CalcBitLen();
                }
            }

            /// <summary>
            /// Packs a length in bits into one byte with the SIO flag in bit 6. Up to 16 bits the
            /// length sits in the low bits: 16 with SIO gives 0x40 | 0x10 = 0x50. A length of 0
            /// returns 0 and drops the flag.
            /// </summary>
            private byte CalculateProcessDataLength(ushort length, byte sio)
            {
                if (length != 0x00 && length <= 16)
                {
                    length = (byte)(((byte)sio << 6) | length);
                }
                else if (length != 0x00 && length > 16)
                {
                    // Above 16 bits, bit 7 is set and the low bits hold the byte count minus one:
                    // 32 bits with SIO gives 0xC0 + 3 = 0xC3. Leftover bits are dropped, and the
                    // count fits the six low bits up to 512 bits.
                    var length_data = (byte)((length / 8) - 1);

                    length = (byte)((1 << 7) | ((byte)sio << 6));

                    length += length_data;
                }

                return (byte)length;
            }

            /// <summary>
            /// For each ProductName element, reparses _data and appends the value of each Text
            /// inside PrimaryLanguage whose id equals its textId. One ProductName can add several
            /// names when Text ids repeat. _data must already hold the XML.
            /// </summary>
            public List<string> GetDeviceVariants()
            {
                _streamVariant = new MemoryStream(_data);

                var variantReader = XmlReader.Create(_streamVariant);

                variantReader.MoveToContent();

                while (variantReader.Read())
                {
                    if (variantReader.NodeType == XmlNodeType.Element)
                    {
                        if (variantReader.LocalName.Equals("ProductName"))
                        {
                            _deviceVariantId = variantReader.GetAttribute("textId");

                            _streamVariantName = new MemoryStream(_data);

                            var nameReader = XmlReader.Create(_streamVariantName);

                            nameReader.MoveToContent();

                            while (nameReader.Read())
                            {
                                if (nameReader.NodeType == XmlNodeType.Element)
                                {
                                    if (nameReader.LocalName.Equals("PrimaryLanguage"))
                                    {
                                        XmlReader textReader = nameReader.ReadSubtree();

                                        while (textReader.Read())
                                        {
                                            if (textReader.LocalName.Equals("Text"))
                                            {
                                                if (_deviceVariantId == textReader.GetAttribute("id"))
                                                {
                                                    _deviceVariantNames.Add(textReader.GetAttribute("value"));

                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Returns the field itself, not a copy, so the caller sees later additions.
                return _deviceVariantNames;
            }
        }
    }
}
