using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Xml;
using System.Xml.XPath;
using System.Text;

using EcResources;
using EcResources.Logger;

namespace EcEniEngine
{
    /// <summary>
    /// Container class for the ESI information loading/saving functionality. 
    /// It's called ESI Configuration because the is analogous to the EniConfiguration, which is a class to load and save ENI information.
    /// The EsiConfiguration differs from the EniConfiguration in that rather than EniInstances the EsiInstance holds the
    /// configuration (= slaves) directly
    /// </summary>
    internal class EcEsiConfiguration
    {
        /// <summary>
        /// Easy access to the EniFile instance the ESI belongs to
        /// </summary>
        internal EcEniFile AppInstance { get; private set; }

        /// <summary>
        /// The slaves loaded from the ESI
        /// </summary>
        internal EcEniDevice Device { get; private set; }

        /// <summary>
        /// Constructor for loading ESI files
        /// </summary>
        /// <param name="appInstance"></param>
        private EcEsiConfiguration(EcEniFile appInstance)
        {
            AppInstance = appInstance;
        }

        /// <summary>
        /// Reads the list of ESI slaves from an ESI config file
        /// </summary>
        /// <param name="eniFile"></param>
        /// <param name="esiCache"></param>
        /// <returns></returns>
        public static List<EcEniSlave> Load(EcEniFile eniFile, byte[] esiCache)
        {
            if (Logger.InternalError.Assert(eniFile != null, "EcEsiConfiguration.Load: eniFile is null!")) return null;
            if (Logger.InternalError.Assert(esiCache   != null, "EcEsiConfiguration.Load: esiCache is null!")) return null;

            // Suppress errors only while loading, and remember whether this call turned them off,
            // so a caller that already hid errors keeps that setting afterwards.
            bool restoreHideErrors = false;
            if (!eniFile.HideErrors)
            {
                eniFile.HideErrors = true;
                restoreHideErrors = true;
            }

            EcEsiConfiguration config = new EcEsiConfiguration(eniFile);

            // The byte cache is a GZip-compressed XML document, the counterpart of the stream
            // written by Save(EcEniFile, Stream).
            using (var decompressedStream = new GZipStream(new MemoryStream(esiCache), CompressionMode.Decompress))
            {
                config.LoadConfiguration(decompressedStream);
            }

            // A cache that could not be read leaves no device; undo the error setting and report no slaves.
            if (config.Device == null)
            {
                if (restoreHideErrors)
                    eniFile.HideErrors = false;
                return new List<EcEniSlave>();
            }

            // copy modules cache from current app instance
            config.AppInstance.CopyModulesCache(eniFile);

            if (restoreHideErrors) 
                eniFile.HideErrors = false;
            // The returned list is a new copy, so callers can change it without touching the
            // device's slave collection.
            return config.Device.Slaves.ToList();
        }

        public static List<EcEniSlave> Load(EcEniFile eniFile, XmlDocument esiCache)
        {
            if (Logger.InternalError.Assert(eniFile != null, "EcEsiConfiguration.Load: eniFile is null!")) return null;
            if (Logger.InternalError.Assert(esiCache != null, "EcEsiConfiguration.Load: esiCache is null!")) return null;

            using (var xmlReader = new XmlNodeReader(esiCache))
            {
                // Same HideErrors handling as the byte overload: only a setting this call changed
                // is restored.
                bool restoreHideErrors = false;
                if (!eniFile.HideErrors)
                {
                    eniFile.HideErrors = true;
                    restoreHideErrors = true;
                }

                var config = new EcEsiConfiguration(eniFile);
                config.LoadConfiguration(xmlReader);

                // copy modules cache from current app instance
                config.AppInstance.CopyModulesCache(eniFile);

                if (restoreHideErrors)
                    eniFile.HideErrors = false;
                return config.Device.Slaves.ToList();
            }
        }

        /// <summary>
        /// Saves the ESI information to a stream
        /// </summary>
        /// <param name="eniFile"></param>
        /// <param name="outStream"></param>
        public static void Save(EcEniFile eniFile, Stream outStream)
        {
            // Compression wraps the caller's stream, so the XML is GZip-compressed before it
            // reaches outStream.
            var compressedStream = new GZipStream(outStream, CompressionMode.Compress);
            var writer = new XmlTextWriter(compressedStream, Encoding.UTF8);
            Save(eniFile, writer);
            // Closing the writer also closes the GZip stream, which writes the final compressed
            // block. Without it the output cannot be decompressed.
            writer.Close();
        }

        public static XmlDocument Save(EcEniFile eniFile)
        {
            if (Logger.InternalError.Assert(eniFile != null, "EcEsiConfiguration.Save: eniFile is null!")) return null;

            XmlDocument outDocument = new XmlDocument();
            // Nodes written through AppendChild are added to the document only when the writer is
            // closed, so the document must not be returned before the using block ends.
            using (var writer = outDocument.CreateNavigator().AppendChild())
            {
                Save(eniFile, writer);
            }
            return outDocument;
        }

        public static void Save(EcEniFile eniFile, XmlWriter writer)
        {
            if (Logger.InternalError.Assert(eniFile != null, "EcEsiConfiguration.Save: eniFile is null!")) return;
            if (Logger.InternalError.Assert(writer != null, "EcEsiConfiguration.Save: writer is null!")) return;

            // Topology building reports failed insert attempts as a normal part of its work, so
            // errors stay hidden until saving is done.
            bool restoreHideErrors = false;
            if (!eniFile.HideErrors)
            {
                eniFile.HideErrors = true;
                restoreHideErrors = true;
            }

            EcEsiConfiguration config = new EcEsiConfiguration(eniFile);
            config.Device = EcEniDevice.CreateDevice(eniFile);

            // first round of building the slave topology via ESI information
            var esiSlaves = eniFile.EsiSlaveCache.Get().OrderBy(s => s.Type).ToArray();

            // order the slaves by ports, specifically:
            // 1. must be coupler
            // 2: Ethernet ports
            var sortedEniSlavesByPort = new List<EcEniSlave>();
            // Slaves with three or more ports, an Ethernet input port, and only Ethernet or EBus
            // ports come first. Placing them early lets later slaves find them as compatible
            // parents. A slave that matches more than one group would appear more than once, but
            // the groups below do not overlap with this one.
            sortedEniSlavesByPort.AddRange(esiSlaves.Where(s => s.Ports.Count >= 3
                && s.IsInputPortTypeEthernet()
                && s.Ports.All(p => p.Type == EcEniSlave.SlavePort.PortType.EEthernet || p.Type == EcEniSlave.SlavePort.PortType.EEbus)));

            // 2: EBus slaves with two ports only
            sortedEniSlavesByPort.AddRange(esiSlaves.Where(s => s.Ports.Count == 2
                && s.Ports.All(p => p.Type == EcEniSlave.SlavePort.PortType.EEbus)));

            // 3: Ethernet slaves with two ports only
            sortedEniSlavesByPort.AddRange(esiSlaves.Where(s => s.Ports.Count == 2
                && s.Ports.All(p => p.Type == EcEniSlave.SlavePort.PortType.EEthernet)));

            // 4: all others
            sortedEniSlavesByPort.AddRange(esiSlaves
                .Where(s => sortedEniSlavesByPort.All(s2 => s2 != s))
                .ToList());

            // the device is cleared! Just used to build the slave topology
            config.Device = EcEniDevice.CreateDevice(eniFile);

            // build the tree
            if (sortedEniSlavesByPort.Count > 0)
            {
                var firstSlave = sortedEniSlavesByPort[0];
                // The root (master) port type must match the first slave's port A before any slave
                // can attach to it.
                PatchMasterPort(config.Device.RootSlave, firstSlave);
            }
            // A slave whose compatible parent has not been placed yet is retried in the next
            // round. After 10 rounds, slaves that still cannot be placed are dropped from the
            // saved output.
            for (int rounds = 0; rounds < 10; rounds++) // maximum 10 rounds to do this
            {
                var subsequentSlavesTmp = new List<EcEniSlave>();
                foreach (var slave in sortedEniSlavesByPort)
                {
                    // A slave whose vendor id, product code and revision are all zero is treated
                    // as a dummy and is never placed.
                    if (slave.VendorId == 0 && slave.ProductCode == 0 && slave.RevisionNo == 0)
                    {
                        // don't add add any dummy slave
                        continue;
                    }

                    bool bAddToFront;
                    EcEniSlave parentSlave;
                    EcEniSlave.SlavePort.PortName parentPort;
                    var findList = new List<EcEniSlave>();
                    // Candidate parents are the root plus every slave placed so far, so each
                    // insertion can serve as a parent for later slaves in the same round.
                    findList.Add(config.Device.RootSlave);
                    findList.AddRange(config.Device.SlavesInBusOrder);
                    if (!EcEniDevice.FindCompatibleParentSlave(findList, slave, out bAddToFront, out parentSlave, out parentPort))
                    {
                        subsequentSlavesTmp.Add(slave);
                    }
                    else
                    {
                        // Clones are inserted, so the cached ESI slaves themselves are never
                        // attached to this device.
                        var sClone = slave.Copy();
                        if (sClone == null)
                        {
                            continue;
                        }

                        if (bAddToFront)
                            parentSlave.InsertAfterSlave(sClone, parentPort, false);
                        else
                            parentSlave.AppendSlave(sClone, parentPort, false);
                        // Dependencies are refreshed after every insertion so that
                        // SlavesInBusOrder reflects the new slave when the next slave looks for a
                        // parent.
                        config.Device.UpdateDependencies();
                        config.Device.VerifyUpdateDependencies(false);
                    }
                }

                if (0 == subsequentSlavesTmp.Count)
                {
                    break;
                }
                else
                {
                    // Only the unplaced slaves are retried, keeping their sorted order.
                    sortedEniSlavesByPort = subsequentSlavesTmp;
                    continue;
                }
            }

            // second round of building the slave topology via ESI information

            // reset Address
            uint ra = 0;
            EcEniSlave[] slavesInBusOrder = config.Device.SlavesInBusOrder.ToArray();
            foreach (var slave in slavesInBusOrder)
            {
                // Addresses are renumbered consecutively in bus order starting at 1. For example,
                // three placed slaves get addresses 1, 2 and 3.
                slave.Address = ++ra;
                slave.GenerateDefaultSlaveName();
            }


            //Save to XML file
            config.SaveConfiguration(writer);

            if (restoreHideErrors) 
                eniFile.HideErrors = false;

            // Debug-only check that the number of cached slaves equals the number placed in the
            // bus.
            Logger.InternalError.DebugAssert(eniFile.EsiSlaveCache.Get().Count() == slavesInBusOrder.Length, "Not all ESI slaves could be saved!");
        }

        /// <summary>
        /// Saves the slave information to a stream
        /// </summary>
        /// <param name="writer"></param>
        /// <returns></returns>
        public void SaveConfiguration(XmlWriter writer)
        {
            if (Logger.InternalError.AssertArgument(writer != null, "writer is null")) 
                return;

            // write out config file
            writer.WriteStartDocument();
            writer.WriteStartElement("EsiDevice");
            if (Device != null)
            {
                // The slave list is rebuilt before writing, so the Device element reflects the
                // current topology.
                Device.BuildSlaveList();
            }

            //Engine configuration
            writer.WriteStartElement("Engine");
            SafeModulesCache(writer, AppInstance.EniEngine.ModulesCache);
            writer.WriteEndElement();

            //User Interface configuration
            writer.WriteStartElement("Ui");
            writer.WriteEndElement();

            //Device
            if (Device != null)
            {
                SaveConfiguration(Device, writer);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Save data cache
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="modulesCache"></param>
        private void SafeModulesCache(XmlWriter writer, EcConfigModulesCache modulesCache)
        {
            modulesCache.SaveConfiguration(writer);
        }

        /// <summary>
        /// load an ESI file
        /// </summary>
        /// <param name="inStream">the stream to load the esi information from</param>
        /// <returns>true if the file was successfully loaded</returns>
        public bool LoadConfiguration(Stream inStream)
        {
            try
            {
                using (var xmlReader = new XmlTextReader(inStream))
                {
                    // With no resolver, external DTDs and entities are not fetched while reading
                    // the cache.
                    xmlReader.XmlResolver = null;
                    xmlReader.MoveToContent();
                    return LoadConfiguration(xmlReader);
                }
            }
            catch (Exception)
            {
                // Any read or parse failure, including corrupt compressed data, is reported only
                // as a false return.
                ;
            }
            return false;
        }

        /// <summary>
        /// load an ESI file
        /// </summary>
        /// <param name="xmlReader">the xml reader to process the command execution commands</param>
        /// <returns>true if the file was successfully loaded</returns>
        public bool LoadConfiguration(XmlReader xmlReader)
        {
            if (Logger.InternalError.AssertArgument(xmlReader != null, "xmlReader is null"))
                return false;

            var serInfo = new EcSerializationInfo()
            {
                FileType = EcSerializationInfo.EFileType.ECustom,
                CurrentXmlSource = "",
                LanguageTag = AppInstance.LanguageTag
            };
            this.Device = null;

            xmlReader.MoveToContent();
            bool bContinue = true;
            // The loop checks bContinue, so reading stops at the element after the user cancels.
            while (xmlReader.Read() && bContinue == true)
            {
                if (xmlReader.NodeType != XmlNodeType.Element)
                    continue;

                switch (xmlReader.Name)
                {
                    case "Engine":
                        {
                            // ReadSubtree consumes the whole Engine element, so the loop continues
                            // after its end.
                            var engineRoot = new XPathDocument(xmlReader.ReadSubtree());
                            var engineRootNav = engineRoot.CreateNavigator();
                            var engineConfigNode = engineRootNav.SelectSingleNode("Engine/ModulesCache");
                            EcConfigModulesCache modulesCache = AppInstance.EniEngine.ModulesCache;
                            modulesCache.LoadConfiguration(serInfo, engineConfigNode);

                        } break;
                    case "Device":
                        // CreateDevice reads up to and including the matching Device end element.
                        this.Device = CreateDevice(serInfo, xmlReader, this);
                        break;
                }

                // when cancellation has been triggered by user stop now
                if (EcProgressBar.WasCancelPressed())
                {
                    bContinue = false;
                }
            }

            // if cancellation has been triggered do not keep slaves
            if (!EcProgressBar.WasCancelPressed())
            {
                if (Device != null)
                {
                    Device.BuildSlaveList();
                }
            }

            return bContinue;
        }

        /// <summary>
        /// Creates the device instance
        /// </summary>
        /// <param name="serInfo"></param>
        /// <param name="reader"></param>
        /// <param name="config"></param>
        private static EcEniDevice CreateDevice(EcSerializationInfo serInfo, XmlReader reader, EcEsiConfiguration config)
        {
            if (Logger.InternalError.AssertArgument(reader != null && config != null, null))
                return null;

            var deviceName = reader.GetAttribute("Name");

            var engineDevice = config.AppInstance.EniEngine.CreateDevice();
            serInfo.DeviceConfiguration = engineDevice;
            var device = new EcEniDevice(config.AppInstance, engineDevice) { Name = deviceName };
            List<EcEniSlave> loadedSlaves = new List<EcEniSlave>();

            while (reader.Read())
            {
                // detect reaching end of device, avoid endless loops
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name.Equals("Device"))
                    break;

                if (reader.NodeType != XmlNodeType.Element)
                    continue;

                // detect slave to load
                if (reader.Name.Equals("Slave"))
                {
                    // Each Slave element is read as its own subtree and passed on as a navigator
                    // positioned on Slave.
                    var slaveRoot = new XPathDocument(reader.ReadSubtree());
                    var slaveRootNav = slaveRoot.CreateNavigator();
                    var slaveConfigNode = slaveRootNav.SelectSingleNode("Slave");

                    EcEniSlave slave = LoadConfiguration(serInfo, device, slaveConfigNode);

                    if (!EcEniEngineDefaults.ProcessSlavesWithValidEsiInfo && slave == null) 
                        continue; // as a consequence (e.g. when the ESI file is not there) also the ENI contains no valid slave information for this slave => skip this slave

                    // set the master port
                    if (loadedSlaves.Count == 0)
                    {
                        // Only the first loaded slave decides the root port type: EBus on port A
                        // gives the root "YK".
                        var portA = slave.Ports.FirstOrDefault(p => p.Name == EcEniSlave.SlavePort.PortName.EPortA);
                        if (portA != null && portA.Type == EcEniSlave.SlavePort.PortType.EEbus)
                        {
                            device.RootSlave.ParsePortPhysics("YK");
                        }
                    }

                    loadedSlaves.Add(slave);
                }
            }

            if (loadedSlaves.Count > 0)
            {
                // The next free station address is one past the highest one loaded. For example,
                // PhysAddr values 1001 and 1003 give 1004.
                device.StartStationAddress = loadedSlaves.Max(slave => slave.SlaveConfig.Settings.PhysAddr) + 1;

                // now build the slaves depending on the port physics information
                var processed = new List<EcEniSlave>();
                foreach (var slave in loadedSlaves)
                {
                    // Slaves without port physics cannot be connected and are left out of the
                    // topology.
                    if (string.IsNullOrEmpty(slave.PortPhysics))
                        continue; // skip this slave

                    bool found = false;
                    // Parents are tried from the most recently processed slave backwards, so a
                    // slave attaches to the nearest compatible predecessor in file order.
                    for (int reverseLoaded = processed.Count - 1; reverseLoaded >= 0; reverseLoaded--)
                    {
                        if (device.AddSlave(processed[reverseLoaded], null, slave, false))
                        {
                            device.VerifyUpdateDependencies(false);
                            processed.Add(slave);
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {

                        // A slave that fits no processed slave is attached at the root, with the
                        // root port adjusted to its port A type.
                        PatchMasterPort(device.RootSlave, slave);
                        processed.Add(slave);
                        device.AddSlave(slave, false);
                        device.VerifyUpdateDependencies(false);
                    }
                }
            }
            // One final dependency update after all slaves are added.
            device.UpdateDependencies();

            return device;
        }

        private static void PatchMasterPort(EcEniSlave parent, EcEniSlave slave)
        {
            // Only the root slave is adjusted. Other parents are left unchanged.
            if (parent.IsRootSlave)
            {
                var portA = slave.Ports.FirstOrDefault(p => p.Name == EcEniSlave.SlavePort.PortName.EPortA);
                if (portA != null && portA.Type == EcEniSlave.SlavePort.PortType.EEbus)
                {
                    // The root gets "YK" when port A is EBus and "YH" when it is hot-connect. For
                    // any other type, the root is left as it is.
                    parent.ParsePortPhysics("YK");
                }
                else if (portA != null && portA.Type == EcEniSlave.SlavePort.PortType.EHotConnect)
                {
                    // fix for master which has no ports
                    parent.ParsePortPhysics("YH");
                }
            }
        }

        /// <summary>
        /// Creates a slave from a given config node
        /// </summary>
        /// <param name="device"></param>
        /// <param name="slaveNode"></param>
        /// <returns></returns>
        internal static EcEniSlave LoadConfiguration(EcSerializationInfo serInfo, EcEniDevice device, XPathNavigator slaveNode)
        {
            var esiConfigNode = slaveNode.SelectSingleNode("Engine");
            var configXx = EcConfigSlave.LoadConfiguration(serInfo, esiConfigNode);

            if (!EcEniEngineDefaults.ProcessSlavesWithValidEsiInfo && configXx == null) 
                return null;

            var uiNode = slaveNode.SelectSingleNode("Ui");
            EcEniSlave slave = EcEniSlave.CreateSlave(device, configXx);
            LoadUiConfiguration(slave, uiNode);

            // double-check esi file name for validity
            if (!String.IsNullOrEmpty(configXx.Id.EsiFileName))
            {
                // A missing revision is looked up as revision 0.
                var esiDeviceInfo = device.AppInstance.EsiManager.FindFirstDevice(configXx.Id.VendorId, configXx.Information.ProductCode, configXx.Information.RevisionNo.HasValue ? configXx.Information.RevisionNo.Value : 0);
                if (esiDeviceInfo != null)
                {
                    var esiFileName = device.AppInstance.EsiManager.FindEsiFileNameByFileId(esiDeviceInfo.FileId);
                    // The stored ESI file name is replaced by the one the ESI manager currently
                    // maps for this device, so the cache follows renamed or moved ESI files.
                    if (esiFileName != null && !configXx.Id.EsiFileName.Equals(esiFileName))
                        configXx.Id.EsiFileName = esiFileName;
                }
            }

            return slave;
        }

        /// <summary>
        /// Loads the UI configuration of a single slave
        /// </summary>
        /// <param name="slave"></param>
        /// <param name="uiNode"></param>
        private static void LoadUiConfiguration(EcEniSlave slave, XPathNavigator uiNode)
        {
            if (Logger.InternalError.AssertArgument(uiNode != null, null))
                return;

            var node16x14 = uiNode.SelectSingleNode("ImageData16x14");
            if (node16x14 != null)
            {
                // This turns the hex text written by ToHexBinary back into icon bytes. An icon
                // that cannot be decoded leaves the slave's icon unchanged.
                byte[] iconBytes = EcXmlUtility.EncodeImage(node16x14.Value);
                if (iconBytes != null)
                {
                    slave.IconAsBytes = iconBytes;
                }
            }
        }

        /// <summary>
        /// Saves device configuration (whole ENI)
        /// </summary>
        /// <param name="device"></param>
        /// <param name="writer"></param>
        private static void SaveConfiguration(EcEniDevice device, XmlWriter writer)
        {
            writer.WriteStartElement("Device");

            writer.WriteAttributeString("Name", device.Name);

            foreach (EcEniSlave slave in device.Slaves)
            {
                // The root slave stands for the master and is not written. On load, it is
                // recreated by the device.
                if (slave.IsRootSlave)
                    continue;

                SaveConfiguration(writer, slave);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Saves the configuration for the slave
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="curSlave"></param>
        public static void SaveConfiguration(XmlWriter writer, EcEniSlave curSlave)
        {
            if (EcResources.Logger.InternalError.AssertArgument(writer != null, null)) 
                return;

            writer.WriteStartElement("Slave");

            writer.WriteStartElement("Engine");
            // The slave's engine configuration goes under Engine and its icon under Ui, the two
            // child elements that LoadConfiguration reads back.
            curSlave.SlaveConfig.SaveConfiguration(writer);
            writer.WriteEndElement();

            SaveUiConfiguration(curSlave, writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Saves the UI configuration of one single slave
        /// </summary>
        /// <param name="slave"></param>
        /// <param name="writer"></param>
        private static void SaveUiConfiguration(EcEniSlave slave, XmlWriter writer)
        {
            writer.WriteStartElement("Ui");

            byte[] data16x14 = slave.IconAsBytes;
            // A slave without an icon writes an empty Ui element, which loading accepts.
            if (data16x14 != null)
            {
                writer.WriteElementString("ImageData16x14", EcXmlUtility.ToHexBinary(data16x14));
            }
            writer.WriteEndElement();
        }
    }
}
