/*
 * Reads a configuration from an XML stream, which may be gzip-compressed, into a list of
 * EcEniDevice objects. LoadConfiguration(Stream) decompresses the input and hands an XmlReader to
 * LoadConfiguration(XmlReader). That method walks the top-level elements: Metadata fills an
 * EcSerializationInfo used by every later step, Engine feeds the engine's modules cache, and each
 * Device is built by CreateDevice. CreateDevice reads the device's Engine and Ui children, and the
 * static LoadConfiguration overloads then read each Slave subtree and hand the slaves to the
 * device as a tree. An optional IHelper receives the raw Settings and Ui nodes so a consumer can
 * read its own data from them.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Xml;
using System.Diagnostics;

namespace EcEniEngine
{
    public class EcConfigurationV1
    {
        /// <summary>
        /// Callbacks run while loading, each given the shared EcSerializationInfo and a raw XPath
        /// node. The device settings callback gets the Settings child of the device's Engine
        /// element, which is null when that child is absent.
        /// </summary>
        public interface IHelper
        {
            void OnDeserializeConfigDevice(EcSerializationInfo serInfo, XPathNavigator settingsNode, EcEniDevice device);
            void OnDeviceLoadUiConfiguration(EcSerializationInfo serInfo, XPathNavigator uiNode, EcEniDevice device);
            void OnSlaveLoadUiConfiguration(EcSerializationInfo serInfo, XPathNavigator uiNode, EcEniSlave slave);
        }

        /// <summary>
        /// Supplies the LanguageTag copied into the serialization info and the EniEngine used to
        /// create device configs and to reach the modules cache.
        /// </summary>
        internal EcEniFile AppInstance { get; private set; }
        internal string ConfigName { get; set; }
        public IHelper Helper { get; set; }
        /// <summary>
        /// Cleared at the start of each load and filled with the devices in document order.
        /// </summary>
        public List<EcEniDevice> Devices { get; private set; }

        public EcConfigurationV1(EcEniFile appInstance, string configName)
        {
            AppInstance = appInstance;
            ConfigName = configName;
            Devices = new List<EcEniDevice>();
        }

        /// <summary>
        /// Parse the metadata
        /// </summary>
        private void ParseMetadata(EcSerializationInfo serInfo, XPathNavigator metadataNode)
        {
            XPathNavigator node;

            // Load the file version
            node = metadataNode.SelectSingleNode("FileFormatVersion");
            Debug.Assert(node != null);
            // Version parsing gives a major part that LoadConfiguration checks; for example "2.1"
            // has Major 2 and is accepted.
            serInfo.FileVersion = new Version(node.Value);

            // load program version (optional)
            node = metadataNode.SelectSingleNode("ProgramBuild");
            serInfo.ProgramVersion = (node != null) ? node.Value : "0.0.0.0";

            // Load the computer name
            node = metadataNode.SelectSingleNode("ComputerName");
            if (node != null) serInfo.ComputerName = node.Value;
        }

        /// <summary>
        /// With isCompressed true, a gzip format error makes the method rewind and retry once as
        /// plain XML, so uncompressed input also loads under the default. The rewind needs a
        /// seekable stream. Any other exception yields false.
        /// </summary>
        public bool LoadConfiguration(Stream inStream, bool isCompressed = true)
        {
            // A true result from AssertArgument means the check failed, and the load ends with
            // false.
            if (EcResources.Logger.InternalError.AssertArgument(inStream != null, "inStream is null")) return false;

            try
            {
                // leaveOpen is true so that disposing the GZipStream leaves inStream open for the
                // retry below.
                using (Stream stream = isCompressed ? new GZipStream(inStream, CompressionMode.Decompress, true) : inStream)
                {
                    XmlReader reader = XmlReader.Create(stream);
                    Devices.Clear();
                    return LoadConfiguration(reader);
                }
            }
            catch (Exception e)
            {
                if (isCompressed && e is InvalidDataException)
                {
                    inStream.Position = 0;
                    // The retry passes false, so it cannot recurse again.
                    return LoadConfiguration(inStream, false);
                }
                return false;
            }
        }

        /// <summary>
        /// Returns true only when the reader ran to the end with no cancel and no unsupported file
        /// version. Devices loaded before a stop stay in Devices.
        /// </summary>
        public bool LoadConfiguration(XmlReader xmlReader)
        {
            if (EcResources.Logger.InternalError.AssertArgument(xmlReader != null, "xmlReader is null")) return false;

            // This object is shared by every step below. CreateDevice stores each device's config
            // on it, so slaves loaded afterwards see the current device.
            EcSerializationInfo serInfo = new EcSerializationInfo
            {
                FileType = EcSerializationInfo.EFileType.ECustom,
                CurrentXmlSource = ConfigName,
                LanguageTag = AppInstance.LanguageTag
            };

            Devices.Clear();

            // Positions the reader on the root element, so the first Read in the loop steps into
            // the root's children.
            xmlReader.MoveToContent();
            bool moreToLoad = true;

            // Read runs before moreToLoad is tested, so a stop takes effect on the next pass.
            while (xmlReader.Read() && moreToLoad)
            {
                if (xmlReader.NodeType != XmlNodeType.Element) continue;

                switch (xmlReader.Name)
                {
                    case "Metadata":
                        {
                            // ReadSubtree copies just this element into its own document, which is
                            // why the path starts again at "Metadata". The outer reader ends on
                            // the element's end tag.
                            XPathDocument xmlDoc = new XPathDocument(xmlReader.ReadSubtree());
                            XPathNavigator node = xmlDoc.CreateNavigator();
                            node = node.SelectSingleNode("Metadata");

                            // Parse the metadata (format version, UI version, .. ) and update serialization info object
                            ParseMetadata(serInfo, node);

                            // Check for supported file version
                            if (serInfo.FileVersion.Major != 2)
                            {
                                // Only file format major version 2 is supported. For example,
                                // "3.0" stops the loop and makes the method return false.
                                moreToLoad = false;
                            }
                        }
                        break;

                    case "Engine":
                        {
                            XPathDocument xmlDoc = new XPathDocument(xmlReader.ReadSubtree());
                            XPathNavigator node = xmlDoc.CreateNavigator();
                            node = node.SelectSingleNode("Engine/ModulesCache");

                            EcConfigModulesCache modulesCache = AppInstance.EniEngine.ModulesCache;
                            // node is null when the Engine element has no ModulesCache child.
                            modulesCache.LoadConfiguration(serInfo, node);
                        }
                        break;

                    case "Device":
                        {
                            // CreateDevice consumes the reader up to the matching Device end tag;
                            // a null result is not added to Devices.
                            EcEniDevice device = CreateDevice(serInfo, xmlReader, this);
                            if (device != null) Devices.Add(device);
                        }
                        break;
                }

                // Cancellation is checked after each element, including after each whole Device.
                if (EcProgressBar.WasCancelPressed())
                {
                    moreToLoad = false;
                }
            }

            if (!EcProgressBar.WasCancelPressed())
            {
                foreach (EcEniDevice device in Devices)
                {
                    // Verify dependencies with no modification - just display them to the user
                    device.VerifyUpdateDependencies(false);
                }
            }

            return moreToLoad;
        }

        /// <summary>
        /// Expects the reader on a Device start tag, so the Name attribute is read before moving
        /// on. If no Engine element comes before Ui, device stays null and null is returned without
        /// any slaves being read.
        /// </summary>
        private static EcEniDevice CreateDevice(EcSerializationInfo serInfo, XmlReader reader, EcConfigurationV1 config)
        {
            if (EcResources.Logger.InternalError.AssertArgument(reader != null && config != null)) return null;

            EcEniDevice device = null;
            string deviceName = reader.GetAttribute("Name");

            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element) continue;

                if (reader.Name.Equals("Engine"))
                {
                    XPathDocument xmlDoc = new XPathDocument(reader.ReadSubtree());
                    XPathNavigator node = xmlDoc.CreateNavigator();
                    node = node.SelectSingleNode("Engine");

                    EcConfigDevice deviceCfg = config.AppInstance.EniEngine.CreateDevice();
                    // Must be set before the slaves are read, since slave loading takes this
                    // device's configuration from serInfo.
                    serInfo.DeviceConfiguration = deviceCfg;
                    device = new EcEniDevice(config.AppInstance, deviceCfg) { Name = deviceName };

                    if (config.Helper != null)
                    {
                        XPathNavigator settingsNode = node.SelectSingleNode("Settings");
                        config.Helper.OnDeserializeConfigDevice(serInfo, settingsNode, device);
                    }
                    
                    // With no Helper the loop stops right after Engine. A following Ui element is
                    // then stepped over by the slave loop, which acts only on Slave elements.
                    if (config.Helper == null)
                    {
                        // we‘re not yet initialized if the consumer is not interested in the values.
                        break;
                    }
                }
                else if (reader.Name.Equals("Ui"))
                {
                    XPathDocument xmlDoc = new XPathDocument(reader.ReadSubtree());
                    XPathNavigator node = xmlDoc.CreateNavigator();
                    node = node.SelectSingleNode("Ui");

                    Debug.Assert(device != null);
                    if (config.Helper != null) config.Helper.OnDeviceLoadUiConfiguration(serInfo, node, device);
                    // Stopping here leaves the reader inside Device, ready for the slave loop. Ui
                    // is expected after Engine.
                    break;
                }
            }

            if (device != null)
            {
                LoadConfiguration(device, serInfo, reader, config);
            }

            return device;
        }

        /// <summary>
        /// Reads forward to the Device end tag, turning each Slave subtree into a slave. A slave
        /// that returns null is dropped.
        /// </summary>
        private static void LoadConfiguration(EcEniDevice device, EcSerializationInfo serInfo, XmlReader reader, EcConfigurationV1 config)
        {
            if (EcResources.Logger.InternalError.AssertArgument(reader != null)) return;

            var slaveList = new List<EcEniSlave>();

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name.Equals("Device"))
                {
                    break;
                }

                if (reader.NodeType != XmlNodeType.Element) continue;

                if (reader.Name.Equals("Slave"))
                {
                    XPathDocument xmlDoc = new XPathDocument(reader.ReadSubtree());
                    XPathNavigator node = xmlDoc.CreateNavigator();
                    node = node.SelectSingleNode("Slave");

                    EcEniSlave slave = LoadConfiguration(serInfo, device, node, config);

                    // we might have skipped a slave - ignore the return value.
                    if (slave == null) continue;

                    slaveList.Add(slave); 
                }
            }

            // finally build the device's slave hierarchy
            if (slaveList.Count > 0)
            {
                // The next free station address is one past the highest slave address; for
                // example, slaves at 1001, 1002 and 1005 give 1006.
                device.StartStationAddress = slaveList.Max(s => s.SlaveConfig.Settings.PhysAddr) + 1;

                device.OpBuildTree(slaveList);
            }

            // Runs even when the device has no slaves.
            device.UpdateDependencies();
        }

        /// <summary>
        /// Repairs a loaded slave config. An ESI file name that doesn't exist on disk is replaced
        /// by the name the ESI cache holds for the same vendor ID, product code and revision. A
        /// missing revision searches with 0. When no cache entry matches, the name stays unchanged.
        /// </summary>
        private static void PatchConfiguration(EcEniSlave slave)
        {
            EcConfigSlave slaveConfig = slave.SlaveConfig;

            if (!string.IsNullOrEmpty(slaveConfig.Id.EsiFileName) &&
                !File.Exists(slaveConfig.Id.EsiFileName))
            {
                EcEsiCacheDb.DeviceRow device = EcEsiManager.Create(slave.Device.ConfigDevice.EniEngine).FindFirstDevice(
                    slaveConfig.Id.VendorId,
                    slaveConfig.Information.ProductCode,
                    (slaveConfig.Information.RevisionNo.HasValue) ? (uint)slaveConfig.Information.RevisionNo.Value : 0);

                if (device != null)
                {
                    slaveConfig.Id.EsiFileName = EcEsiManager.Create(slave.Device.ConfigDevice.EniEngine).FindEsiFileNameByFileId(device.FileId);
                }
            }

            // patch PotentialRefClock
            if (slaveConfig.Information.Dc != null && !slaveConfig.Information.Dc.PotentialRefClock.HasValue)
                slaveConfig.Information.Dc.PotentialRefClock = false;
        }

        /// <summary>
        /// Builds one slave from a Slave node. Null is returned to skip the slave, either when its
        /// engine config could not be loaded under the ProcessSlavesWithValidEsiInfo rule or when
        /// it has no Ui child.
        /// </summary>
        private static EcEniSlave LoadConfiguration(EcSerializationInfo serInfo, EcEniDevice device, XPathNavigator slaveNode, EcConfigurationV1 config)
        {
            // Create slave information - this is required to detect if an ESI file is missing.
            XPathNavigator engineNode = slaveNode.SelectSingleNode("Engine");
            // Returns null when the slave's engine config can't be built; the check below decides
            // whether that skips the slave.
            EcConfigSlave slaveCfg = EcConfigSlave.LoadConfiguration(serInfo, engineNode);

            // Skip if no ESI available
            if (!EcEniEngineDefaults.ProcessSlavesWithValidEsiInfo && slaveCfg == null) return null;

            // Ok, now Load the UI data for the slave - skip slave if invalid data
            XPathNavigator uiNode = slaveNode.SelectSingleNode("Ui");
            if (uiNode == null) return null;

            // The ESI File was found - load the slave!
            EcEniSlave slave = EcEniSlave.CreateSlave(device, slaveCfg);

            // The 16x14 icon is optional. A null result from EncodeImage leaves IconAsBytes as it
            // was.
            XPathNavigator iconNode = uiNode.SelectSingleNode("ImageData16x14");
            if (iconNode != null)
            {
                byte[] iconBuffer = EcXmlUtility.EncodeImage(iconNode.Value);
                if (iconBuffer != null)
                {
                    slave.IconAsBytes = iconBuffer;
                }
            }

            // The helper runs before PatchConfiguration, so it sees the ESI file name and
            // PotentialRefClock as loaded.
            if (config.Helper != null) config.Helper.OnSlaveLoadUiConfiguration(serInfo, uiNode, slave);

            PatchConfiguration(slave);

            return slave;
        }
    }
}
