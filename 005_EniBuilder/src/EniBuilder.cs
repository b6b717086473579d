/*
 * Turns a parsed builder configuration (EcEniBuilderConfig) into an EcEniDevice and writes it out
 * as an ENI file, through a lazily created single instance. Init must run first: it builds the
 * EcEniFile with file locations under the given data directory and sets up logging, after which
 * ESI files can be added and the cache loaded. GenerateEniDevice configures the master, creates
 * and links every slave, applies the per-slave changes (MDP, PDO, init commands, EoE, settings,
 * type-specific data) through the Parse* helpers, then adds groups and sync unit pairs and checks
 * the topology. Stages are separated by VerifyUpdateDependencies calls, and a fatal problem is
 * logged and turns the whole result into null or false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using EcEniEngine;
using EcResources.Logger;

namespace EniBuilder
{
	public class EniBuilder 
	{                           
	    #region Singleton

	    /// <summary>
	    /// Backing field for Instance; it stays null until Instance is first read.
	    /// </summary>
	    static EniBuilder _instance;
	    /// <summary>
	    /// Creates the single instance on first access. The constructor does nothing, so EniFile
	    /// and Logger stay null until Init is called on the returned object.
	    /// </summary>
	    public static EniBuilder Instance
	    {
	        get { return _instance ?? (_instance = new EniBuilder()); }
	    }

        #endregion

        /// <summary>
        /// Version text for the command line, produced by the engine for the tool name
        /// "EniBuilder".
        /// </summary>
        public static string CmdLineVersionInfo
        {
            get { return EcEniEngine.EcEniEngineApp.GetCmdLineVersionInfo("EniBuilder"); }
        }

        #region Fields and properties

        /// <summary>
        /// The ENI model being built. Set by Init and used by every other instance method, so
        /// calling those before Init dereferences null.
        /// </summary>
        public EcEniFile EniFile { get; private set; }      
        /// <summary>
        /// Instance logger with a file sink and a console sink, created by InitLogger. The static
        /// LogError, LogWarn and LogSlaveError helpers write to LogManager.GlobalLogger instead of
        /// this object.
        /// </summary>
        public LogManager Logger { get; private set; }       
        #endregion

        #region Constructor and destructor

        /// <summary>
        /// Private, so instances come only through Instance.
        /// </summary>
        private EniBuilder()
		{        
		}
        
        #endregion

        #region Public methods

        /// <summary>
        /// Must run once before LoadEsiCache, AddEsi or any generation call. ESI files are expected
        /// in an "EtherCAT" subfolder of appDataDir, while the cache file and the log file sit
        /// directly in appDataDir.
        /// </summary>
        public void Init(string appDataDir, EcEniFile.IErrorHandler errorHandler)
        {
            // EsiPath gets a trailing directory separator, unlike the two file names, so it always
            // denotes a folder rather than a file.
            var ioManager = new EcDefaultFileIo
            {
                EsiPath = System.IO.Path.Combine(appDataDir, "EtherCAT") + System.IO.Path.DirectorySeparatorChar, 
                EsiCacheFilename =  System.IO.Path.Combine(appDataDir, "ESICache.xml"), 
                LogFileName = System.IO.Path.Combine(appDataDir, "EniBuilder.log")
            };
            // Assigning a new EcEniFile replaces any earlier one, so calling Init again drops a
            // device built before.
            EniFile = new EcEniFile(errorHandler, ioManager);

            // Runs after the EcEniFile exists, because InitLogger reads the log file name through
            // EcEniFile.GlobalIoManager.
            InitLogger();
        
            // Turns on indented XML output through an engine-wide default, not a setting of this
            // instance.
            EcEniEngineDefaults.IndentXmlFiles = true;      
        }
        /// <summary>
        /// Loads the ESI cache through the EsiManager of the current EniFile with a fixed argument;
        /// Init must have set EniFile first.
        /// </summary>
        public void LoadEsiCache()
        {
            EniFile.EsiManager.LoadCache("1033");
        }
        /// <summary>
        /// The text is handed to LogLevelHelper.Parse together with LogLevel.Warn and the result is
        /// applied to the instance logger; the per-sink levels chosen in InitLogger are not touched
        /// here.
        /// </summary>
        public void SetLogLevel(string logLevel)
        {
            Logger.SetLogLevel(LogLevelHelper.Parse(LogLevel.Warn, logLevel));
        }
        /// <summary>
        /// The cache is rebuilt only after a successful add, so a rejected file returns false and
        /// leaves the cache as it was.
        /// </summary>
        public bool AddEsi(string path)
        {
            if (!EniFile.EsiManager.AddEsi(path)) return false;            
            EniFile.EsiManager.BuildCache();
            return true;
        }

        /// <summary>
        /// Builds the device in fixed stages: master settings, slave creation, linking,
        /// duplicate-name handling, per-slave configuration, groups, sync unit pairs and a topology
        /// check. Returns null on the first fatal error (unknown slave, broken link, failed slave
        /// configuration, invalid topology), while group and sync unit pair entries that fail are
        /// only logged and skipped. With ignoreRevision set, slaveNode.RevisionNo inside cfg may be
        /// overwritten with a revision the ESI data knows, so the caller's configuration is
        /// changed.
        /// </summary>
        public EcEniDevice GenerateEniDevice(EcEniBuilderConfig cfg, bool ignoreRevision)
        {
            // Create master object
            var device = CreateDevice(EniFile, cfg.Device);
            // Stops before any slave is created when no device object came back from CreateDevice.
            if (device == null) return null;

            // Create slave objects
            var slaveMap = new Dictionary<EcEbiSlave, EcEniSlave>();
            // Every slave is created and stored in slaveMap before any linking starts; the map is
            // keyed by the configuration object, so later stages find a slave without relying on
            // address order. One unknown slave ends the build before anything is attached.
            foreach (var slaveNode in cfg.Slaves)
            {
                // If 'ignoreRevision' flag is set look up a valid revision for the selected vendor id and product code           
                if (ignoreRevision)
                {
                    // Is the selected revision valid?
                    var rev = EniFile.EsiManager.GetDevices(slaveNode.VendorId, slaveNode.ProductCode, slaveNode.RevisionNo);
                    // An empty result means the requested revision is absent from the ESI data;
                    // only then is a replacement searched, otherwise the requested number is used
                    // as is.
                    if (rev.Length == 0)
                    {
                        // Get a different valid revision
                        var newRevs = EniFile.EsiManager.GetDevices(slaveNode.VendorId, slaveNode.ProductCode, null).OrderByDescending(d => d.RevisionNo).ToList();
                        if (newRevs.Count > 0)
                        {
                            // If no candidate passes, RevisionNo stays as requested and the strict
                            // creation below then reports the slave as not found.
                            foreach (var newRev in newRevs)
                            {
                                // A trial slave is created for each candidate only to read its
                                // CheckRevisionNo setting; this object is not stored in slaveMap
                                // and is not used after the loop.
                                var newSlave = device.CreateSlave(slaveNode.VendorId, slaveNode.ProductCode, newRev.RevisionNo);
                                if (newSlave != null)
                                {
                                    // Check revision mode
                                    if (newSlave.SettingsData.Settings.CheckRevisionNo == EcEniSlaveSettings.CheckType.Exact)
                                    {
                                        // In Exact mode the first candidate, which is the highest
                                        // known revision, is taken regardless of the requested
                                        // number.
                                        slaveNode.RevisionNo = newRev.RevisionNo;
                                        break;
                                    }
                                    // Stages mode accepts a candidate whose upper 16 bits equal
                                    // those of the request: requested 0x00120005 and candidate
                                    // 0x00120007 both give 0x0012, so 0x00120007 is taken, while a
                                    // candidate 0x00130001 is skipped.
                                    if (newSlave.SettingsData.Settings.CheckRevisionNo == EcEniSlaveSettings.CheckType.Stages && (ushort) (slaveNode.RevisionNo >> 16) == (ushort) (newRev.RevisionNo >> 16))
                                    {
                                        slaveNode.RevisionNo = newRev.RevisionNo;
                                        break;
                                    }
                                    // Minor mode compares the lower 16 bits instead: requested
                                    // 0x00120005 accepts candidate 0x00150005 but not 0x00120006.
                                    if (newSlave.SettingsData.Settings.CheckRevisionNo == EcEniSlaveSettings.CheckType.Minor && (ushort) slaveNode.RevisionNo == (ushort) newRev.RevisionNo)
                                    {
                                        slaveNode.RevisionNo = newRev.RevisionNo;
                                        break;
                                    }
                                }
                            }
                        }
                    }                    
                }

                // Try to create a strict slave with the selected revision (null when the ESI has none)     
                var slave = device.CreateSlave(slaveNode.VendorId, slaveNode.ProductCode, slaveNode.RevisionNo, true);
                // The strict call only tests whether the exact revision exists; on success the
                // slave is created a second time in non-strict mode and that second object is the
                // one kept.
                if (slave != null)
                {
                    // Create a non strict slave with the selected revision.
                    slave = device.CreateSlave(slaveNode.VendorId, slaveNode.ProductCode, slaveNode.RevisionNo, false);
                }
                else
                {
                    // Slave is completely unknown
                    device.AppInstance.EniEngine.Notify(EcEniEngineCode.EniFileWrite_SlaveNotFound5, slaveNode.StationAddress, slaveNode.VendorId, slaveNode.ProductCode, slaveNode.RevisionNo);
                    // A slave missing from the ESI data is reported through the engine
                    // notification with its station address and identity, and the whole build ends
                    // with null.
                    return null;
                }      
                            
                // Mandatory members
                slave.Address = (uint) slaveNode.StationAddress;
                // The station address becomes the slave's Address, which every later stage uses as
                // its key: linking, HC detection, groups, copy links, sync unit pairs and the
                // slaveMap refresh.
                slave.Name = slaveNode.Name;
                    
                // Dictionary.Add throws when the same configuration object appears twice in
                // cfg.Slaves.
                slaveMap.Add(slaveNode, slave);
            }

            // Attach slaves to device
            var attachedslaves = new List<EcEniSlave>();
            // Linking follows cfg.Slaves order, and a PreviousPort can only point at a slave
            // already in attachedslaves, so each slave must be listed after the slave it is
            // connected behind.
            foreach (var slaveNode in cfg.Slaves)
            {
                var slave = slaveMap[slaveNode];

                // Find slave excluded from cyclic tasks
                var isHcNode = false;
                // A slave is an HC node when its address equals the first member of a group that
                // has both Members and HcIdentificationValue; for Members "7;8" only the slave at
                // 7 is marked. uint.Parse reads that member as a decimal number and throws on text
                // that is not one.
                foreach (var groupNode in cfg.Device.Groups)
                {
                    if (!groupNode.ContainsKey("Members")) continue;                 
                    if (!groupNode.ContainsKey("HcIdentificationValue")) continue;
                    
                    var memberStrings = groupNode["Members"].Split(';');
                    if (memberStrings.Length == 0) continue;
                    if (slave.Address != uint.Parse(memberStrings[0])) continue;
                    isHcNode = true;
                    break;
                }

                // Three cases: no previous port and not HC goes straight to the master, no
                // previous port and HC is added as a detached node, and every other slave is
                // linked behind a named port of an earlier slave.
                if (slaveNode.PreviousPort == null && !isHcNode)
                {
                    device.AddSlave(slave);           
                    attachedslaves.Add(slave);                                        
                }
                else if (slaveNode.PreviousPort == null && isHcNode)
                {       
                    // Detached HC nodes are still added to attachedslaves, so slaves listed after
                    // them can name them as their previous slave.
                    slave.AddAsDetachedHcNode();     // Attach as "detached" HC node
                    attachedslaves.Add(slave);   
                }
                else
                {
                    // Find previous slave and port
                    if (slaveNode.PreviousPort == null)
                    {
                        LogSlaveError(slave, "Previous port is missing.");
                        return null;
                    }
                    // The previous slave is searched by PhysAddr among the slaves already attached
                    // in this loop, not among all created slaves.
                    var previousSlave = attachedslaves.FirstOrDefault(s=>s.Address == slaveNode.PreviousPort.PhysAddr);
                    if (previousSlave == null)
                    {
                        LogSlaveError(slave, "Previous slave not found.");
                        return null;
                    }
                    // The short port name from the configuration is converted with ParseShortName
                    // and compared with the names of the previous slave's ports; the first port
                    // with that name is used.
                    var previousPort = previousSlave.Ports.FirstOrDefault(p => p.Name == EcEniSlave.SlavePort.ParseShortName(slaveNode.PreviousPort.Port));
                    if (previousPort == null)
                    {
                        LogSlaveError(slave, "Previous port not found.");
                        return null;
                    }
                    // An EPortUndef port cannot take a downstream slave. Only the port names B, C and
                    // D are accepted as PreviousPort.
                    if (previousPort.Name == EcEniSlave.SlavePort.PortName.EPortUndef)
                    {
                        LogSlaveError(slave, "Previous port is invalid (possible entries are: B, C, D).");
                        return null;
                    }

                    // Append new node
                    device.AddSlave(previousSlave, previousPort, slave);
                    attachedslaves.Add(slave);                    
                }
            }

            // Renaming duplicate variable names            
            if (EcEniEngineDefaults.EnableAutoRenamingDuplicateVariables)
            {
                // The mode is switched to ENoVerifications (duplicate names are not reported) for
                // exactly one pass and then restored to EDefault before the renaming. Leaving it switched
                // would change every later VerifyUpdateDependencies call.
                device.UpdateDependencyMode = EcEniDevice.EUpdateDependencyMode.ENoVerifications;
                device.VerifyUpdateDependencies(false);
                device.UpdateDependencyMode = EcEniDevice.EUpdateDependencyMode.EDefault;
                device.VerifyUniqueVariableNames(device.Slaves, false);
            }           

            // Set all dependencies       
            device.VerifyUpdateDependencies(false);

            // Check for updated slaves in device object
            foreach (var slaveNode in cfg.Slaves)
            {
                var slave = slaveMap[slaveNode];
                // After the dependency update the device's own slave list is the reference: each
                // map entry is replaced by the slave with the same address found there, so later
                // configuration edits the object the device holds. When no slave with that address
                // is found, the original entry stays.
                var updatedSlave = device.Slaves.FirstOrDefault(s => s.Address == slave.Address);
                if (updatedSlave != null)
                {
                    slaveMap[slaveNode] = updatedSlave;
                }
            }

            // Configure all slaves (PDO config, Init commands, EoE, ... )
            EniFile.HideErrors = true;
            // HideErrors stays true while the slaves are configured and is reset to false on both
            // the failure path and the success path, so a failing slave does not leave it switched
            // on.
            foreach (var slaveNode in cfg.Slaves)
            {
                // The first slave whose configuration fails ends the build with null; slaves after
                // it in cfg.Slaves are not configured.
                if (!ConfigureSlave(slaveNode, slaveMap[slaveNode]))
                {
                    EniFile.HideErrors = false;
                    return null;
                }    
            }
            EniFile.HideErrors = false;
            device.VerifyUpdateDependencies(false);

            // Cyclic tasks (Groups)           
            if (cfg.Device.Groups.Count > 0)
            {
                // Each group entry is checked on its own; a failing entry is logged with its
                // position in cfg.Device.Groups and skipped, while the remaining groups are still
                // added.
                foreach (var groupNode in cfg.Device.Groups)
                {
                    if (!groupNode.ContainsKey("Members"))
                    {
                        Logger.LogError(String.Format("Master: Members not found for Group[{0}]", cfg.Device.Groups.IndexOf(groupNode)));
                        continue;
                    }

                    // Members are matched against device.Slaves in device order: the first match
                    // becomes the head, every match is counted, and the first non-member after the
                    // head ends the scan. With slaves 2, 3, 4, 5, 6 and Members "3;4;5" the head
                    // is 3 and the count 3; with "3;5" the scan stops at 4 with count 1.
                    EcEniSlave headSlave = null;
                    uint memberCnt = 0;
                    var memberStrings = groupNode["Members"].Split(';');
                    foreach (var slave in device.Slaves)
                    {
                        // The member text is compared with the decimal address string, so "03"
                        // does not match the slave at address 3.
                        if (memberStrings.Any(m => m.Equals(slave.Address.ToString())))
                        {
                            if (headSlave == null)
                            {
                                headSlave = slave;
                                memberCnt++;
                            }
                            else
                            {
                                memberCnt++;
                            }
                        }
                        else
                        {
                            if (headSlave != null)
                            {
                                break; // EtherCAT slaves must be adjacent
                            }
                        }
                    }

                    // Any mismatch between listed and counted members rejects the group; "3;5"
                    // above gives 2 against 1, and a member listed twice such as "3;3" gives 2
                    // against 1 as well, because the slave is counted once.
                    if (memberStrings.Length != memberCnt) // Not all slaves could be added (adjacency or not attached to master)
                    {
                        Logger.LogError(String.Format("Master: Members is invalid for Group[{0}]", cfg.Device.Groups.IndexOf(groupNode)));
                        continue;
                    }

                    var group = new EcEniDevice.GroupMember()
                                    {
                                        HeadSlave = headSlave, 
                                        GroupMemberCnt = memberCnt
                                    };

                    // Name is optional and left at the default of GroupMember when absent.
                    if (groupNode.ContainsKey("Name"))  group.Name = groupNode["Name"];
                    
                    if (groupNode.ContainsKey("TaskId"))
                    {
                        // A parse result of uint.MaxValue is treated as malformed and skips the
                        // whole group; other values are cut to 16 bits, so 0x10005 becomes 0x0005.
                        var taskId = EcXmlUtility.ParseHexInt(groupNode["TaskId"]);
                        if (taskId == uint.MaxValue)
                        {
                            Logger.LogError(String.Format("Master: TaskId not found for Groups[{0}]", cfg.Device.Groups.IndexOf(groupNode)));
                            continue;
                        }
                        group.TaskId = (ushort)taskId;
                    }

                    // Pin offsets apply only when both are given. Equal values set one shared
                    // PdiOffset; different values, for example 0x100 and 0x200, set separate input
                    // and output offsets.
                    if (groupNode.ContainsKey("PinInputOffset") && groupNode.ContainsKey("PinOutputOffset"))
                    {
                        var inOffset = EcXmlUtility.ParseHexInt(groupNode["PinInputOffset"]);
                        if (inOffset == uint.MaxValue)
                        {
                            Logger.LogError(String.Format("Master: PinInputOffset not found for Groups[{0}]", cfg.Device.Groups.IndexOf(groupNode)));
                            continue;
                        }
                        var outOffset = EcXmlUtility.ParseHexInt(groupNode["PinOutputOffset"]);
                        if (outOffset == uint.MaxValue)
                        {
                            Logger.LogError(String.Format("Master: PinOutputOffset not found for Groups[{0}]", cfg.Device.Groups.IndexOf(groupNode)));
                            continue;
                        }
                        group.PinGroup = true;
                        if (inOffset == outOffset)
                        {
                            group.UseSeparateInOutOffset = false;
                            group.PdiOffset = inOffset;
                        }
                        else
                        {
                            group.UseSeparateInOutOffset = true;
                            group.PdiInOffset = inOffset;
                            group.PdiOutOffset = outOffset;
                        }
                    }

                    // The HC identification value follows the same rule as TaskId: uint.MaxValue
                    // skips the group, and other values are cut to 16 bits.
                    if (groupNode.ContainsKey("HcIdentificationValue"))
                    {
                        var value = EcXmlUtility.ParseHexInt(groupNode["HcIdentificationValue"]);
                        if (value == uint.MaxValue)
                        {
                            Logger.LogError(String.Format("Master: HcIdentificationValue not found for Groups[{0}]", cfg.Device.Groups.IndexOf(groupNode)));
                            continue;
                        }
                        group.HcIdentificationValue = (ushort) value;
                    }

                    // Add group
                    device.GroupAdd(group);
                    // Dependencies are refreshed after every added group, so the next group is
                    // checked against the updated device.
                    device.VerifyUpdateDependencies(false);
                }
            }

            // Cyclic tasks (SyncUnitPairs)            
            if (cfg.Device.SyncUnitPairs.Count > 0)
            {
                // Each pair needs an MsuId that exists among the master sync units set up by
                // CreateDevice and a PhysAddr of a slave on the device; both are read with
                // ParseUint rather than the hex parser used for groups, and a failing pair is
                // logged and skipped.
                foreach (var syncUnitPair in cfg.Device.SyncUnitPairs)
                {
                    if (!syncUnitPair.ContainsKey("MsuId") || device.CyclicTasksData.MasterSyncUnits.All(m => m.SyncUnitId != ParseUint(syncUnitPair["MsuId"])))
                    {                        
                        Logger.LogError(String.Format("Master: MsuId not found for SyncUnitPair[{0}]", cfg.Device.SyncUnitPairs.IndexOf(syncUnitPair)));
                        continue;
                    }                    
                    if (!syncUnitPair.ContainsKey("PhysAddr") || device.Slaves.All(s => s.Address != ParseUint(syncUnitPair["PhysAddr"])))
                    {
                        Logger.LogError(String.Format("Master: PhysAddr not found for SyncUnitPair[{0}]", cfg.Device.SyncUnitPairs.IndexOf(syncUnitPair)));
                        continue;
                    }
                    
                    if (syncUnitPair.ContainsKey("SlaveSu"))
                    {
                        // Check slave sync unit
                        var slave = device.Slaves.FirstOrDefault(s => s.Address == ParseUint(syncUnitPair["PhysAddr"]));
                        // A SlaveSu larger than the number of sync units of that slave rejects the
                        // pair.
                        if (slave == null || (slave.PdosData.SyncUnits.Count < ParseUint(syncUnitPair["SlaveSu"])))
                        {
                            Logger.LogError(String.Format("Master: SlaveSu not found for SyncUnitPair[{0}]", cfg.Device.SyncUnitPairs.IndexOf(syncUnitPair)));
                            continue;
                        }
                    }
                  
                    // Add Sync Unit Pair
                    var newSyncUnitPair = new EcEniDeviceCyclicTasks.SyncUnitPair
                    {
                        SyncUnit = ParseUint(syncUnitPair["MsuId"]),
                        SlaveAddress = ParseUint(syncUnitPair["PhysAddr"]),
                    };      
                    
                    // Without SlaveSu the new pair keeps the default value of SyncUnitPair, and
                    // that default takes part in the replacement match below.
                    if (syncUnitPair.ContainsKey("SlaveSu"))
                    {
                        newSyncUnitPair.SlaveSu = (int)ParseUint(syncUnitPair["SlaveSu"]);
                    }

                    // Overwrite existing sync unit pair with same slave register address and slave sync unit
                    var existingSyncUnitPairs =
                        device.CyclicTasksData.SyncUnitPairs.Where(
                            s =>
                            s.SlaveAddress == newSyncUnitPair.SlaveAddress &&
                            s.SlaveSu == newSyncUnitPair.SlaveSu).ToList();
                    // The matches are copied with ToList before removal, so the list is not
                    // changed while it is enumerated. Any pair with the same slave address and
                    // slave sync unit is replaced, so for duplicates in the configuration the last
                    // entry wins.
                    foreach (var s in existingSyncUnitPairs)                    
                        device.CyclicTasksData.SyncUnitPairs.Remove(s);
                    
                    device.CyclicTasksData.SyncUnitPairs.Add(newSyncUnitPair);
                }
                // The sync unit data is written once after all pairs and only when the
                // configuration lists at least one pair.
                device.CyclicTasksData.Write(device.CyclicTasksData.MasterSyncUnits, device.CyclicTasksData.SyncUnitPairs);
            }

            // Verify
            device.VerifyUpdateDependencies(false);
            EcEniSlave errSlave;
            string errStr;
            if (!device.VerifyValidTopology(out errSlave, out errStr)) 
            {
                // A failing final topology check ends the build with null; the message names the
                // address of the slave where the check reported the problem.
                LogError(String.Format("Invalid topology from Slave '{0}' ({1}).", errSlave.Address, errStr));
                return null;
            }

            // Return resulting device
            return device;
        }
        /// <summary>
        /// Returns false both when the device cannot be built, in which case no file is written,
        /// and when writing to cfg.EniFileName fails.
        /// </summary>
        public bool GenerateEni(EcEniBuilderConfig cfg, bool ignoreRevision)
        {        
            // Generate device object
            var device = GenerateEniDevice(cfg, ignoreRevision);
            if (device == null) return false;

            // Write ENI file out
            return device.GenerateEni(cfg.EniFileName);
        }
        #endregion
        #region Private members
        /// <summary>
        /// The file sink records warnings and above and the console sink only errors; these sink
        /// levels are fixed here.
        /// </summary>
        private void InitLogger()
        {            
            Logger = new LogManager();
            var logFile = new FileLogger(EcEniFile.GlobalIoManager.GetLogFileName());
            logFile.SetLogLevel(LogLevel.Warn);
            Logger.RegisterLogger(logFile);

            var logConsole = new ConsoleLogger();
            logConsole.SetLogLevel(LogLevel.Error);
            Logger.RegisterLogger(logConsole);
        }      
        /// <summary>
        /// Runs the per-slave steps in a fixed order and stops at the first failure: DC mode, MDP
        /// modules, PDOs, PDO entries, PDO exclusions, CoE and SoE init commands, copy links, EoE,
        /// settings and type-specific data. MDP comes before the PDO steps, which relocate
        /// module-relative indexes through the slot-module pairs that the MDP step changes.
        /// </summary>
        private bool ConfigureSlave(EcEbiSlave slaveNode, EcEniSlave slave)
        {
            // DC init commands
            if (slaveNode.DcInfo != null)
            {
                // DC settings in the configuration fail the slave when it lacks the DC feature.
                if (!slave.IsSupported(EcEniSlave.EFeature.EDc))
                {
                    LogSlaveError(slave, "No DC or DC operation modes available.");
                    return false;
                }

                // Operation modes are matched by exact name; no match fails the slave.
                var opMode = slave.DcData.OpModes.FirstOrDefault(entry => entry.Name == slaveNode.DcInfo.OperationMode);
                if (opMode == null)
                {
                    LogSlaveError(slave, "No DC operation mode with ID '" + slaveNode.DcInfo.OperationMode + "' found. Using default operation mode!");
                    return false;
                }
                  
                slave.DcData.Settings.OpMode = opMode;
                // The selected mode is written back into DcData and dependencies are refreshed
                // before the MDP step runs.
                slave.DcData.Write(slave.DcData.Settings);
                slave.Device.VerifyUpdateDependencies(false);
            }
            
            // MDPs
            if (!ParseMdpList(slave, slaveNode)) return false;
          
            // PDOs (ADD and REMOVE)
            if (!ParsePdoList(slave, slaveNode)) return false;

            // PDO entries (ADD and REMOVE)
            if (!ParsePdoEntryList(slave, slaveNode)) return false;

            // ExcludePDO (ADD and REMOVE)
            if (!ParseExcludePdoList(slave, slaveNode)) return false;

            // Init commands (ADD and REMOVE)
            if (!ParseInitCmdList(slave, slaveNode)) return false;

            // Soe commands (ADD and REMOVE)
            if (!ParseSoeInitCmdList(slave, slaveNode)) return false;

            // Copy links
            if (!ParseCopyLinkList(slave, slaveNode)) return false;
         
            // EoE parameters
            if (!ParseEoeParameters(slave, slaveNode)) return false;

            // Settings (SoftwareSettings, ...)
            if (!ParseSettingsParameters(slave, slaveNode)) return false;

            // Type specific settings
            if (!ParseTypeSpecificParameters(slave, slaveNode)) return false;

            return true;
        }
        /// <summary>
        /// Add entries take a PDO out of its assignment; Remove entries assign it again, to an
        /// explicit SyncManager or to one derived from the PDO direction. All Add entries run
        /// before any Remove entry, and any failing entry fails the slave.
        /// </summary>
        private bool ParseExcludePdoList(EcEniSlave slave, EcEbiSlave slaveNode)
        {
            // Apply 'ExcludePdo/Add' elements                
            int entryIdx = 0;
            foreach (var dict in slaveNode.ExcludePdos.DataToAdd)
            {
                // PDO
                uint excludePdoIndex;
                // Index is required; for an MDP slave with a SlotNr it is relocated by
                // GeneratePdoIndex before the PDO is searched.
                if (!ReadValueAsHexInt(slaveNode, dict, "ExcludePdo/Add", "Index", false, out excludePdoIndex)) return false;
                // An entry index of 0 makes GeneratePdoIndex skip the entry relocation, since only
                // the PDO index is needed here.
                uint excludePdoEntryIndex = 0;
                if (!GeneratePdoIndex(dict, "ExcludePdo/Add", entryIdx, slave, slaveNode, ref excludePdoIndex, ref excludePdoEntryIndex)) return false;

                // Find pdo
                var pdo = slave.PdosData.Pdos.FirstOrDefault(p => p.Index == excludePdoIndex);
                if (pdo == null)
                {
                    Logger.LogError(String.Format("Slave PhysAddr={0}: Pdo not found for ExcludePdo/Add/Entry[{1}]", slave.Address, entryIdx));
                    return false;
                }

                // Disable and remove pdo
                slave.PdosData.ChangeAssignment(pdo, false);
                // The counter serves as the position in error messages and decides whether a
                // dependency refresh follows the loop.
                entryIdx++;
            }
            if (entryIdx > 0) slave.Device.VerifyUpdateDependencies(false);

            // Apply 'ExcludePdo/Remove' elements         
            entryIdx = 0;
            foreach (var dict in slaveNode.ExcludePdos.DataToRemove)
            {
                // PDO
                uint excludePdoIndex;
                if (!ReadValueAsHexInt(slaveNode, dict, "ExcludePdo/Remove", "Index", false, out excludePdoIndex)) return false;
                uint excludePdoEntryIndex = 0;
                if (!GeneratePdoIndex(dict, "ExcludePdo/Remove", entryIdx, slave, slaveNode, ref excludePdoIndex, ref excludePdoEntryIndex)) return false;

                // Sync manager
                uint? syncManager = null;
                // SyncManager is optional: a missing or malformed value leaves syncManager null
                // without any message.
                const bool syncManagerIsOptional = true;
                uint v;
                if (ReadValueAsHexInt(slaveNode, dict, "ExcludePdo/Remove", "SyncManager", syncManagerIsOptional, out v))
                {
                    syncManager = v;
                }

                // Find pdo
                var pdo = slave.PdosData.Pdos.FirstOrDefault(p => p.Index == excludePdoIndex);
                if (pdo == null)
                {
                    Logger.LogError(String.Format("Slave PhysAddr={0}: Pdo not found for ExcludePdo/Remove/Entry[{1}]", slave.Address, entryIdx));
                    return false;
                }

                // Remove pdo
                if (!syncManager.HasValue)
                {
                    // Remove from last sync manager
                    var smTemp = slave.PdosData.SyncManagers;
                    // A null sync manager list ends the slave with false and no log message.
                    if (smTemp == null) return false;
                    // The first sync manager whose type matches the PDO direction is taken,
                    // EOutputs for an output PDO and EInputs otherwise, and its position in the
                    // list becomes the index.
                    var syncManagerFound = slave.PdosData.SyncManagers.FirstOrDefault(s => s.Type == (pdo.IsOutput ? EcEniSlavePdo.ESyncManagerType.EOutputs : EcEniSlavePdo.ESyncManagerType.EInputs)); 
                    if (syncManagerFound  == null)
                    {
                        Logger.LogError(String.Format("Slave PhysAddr={0}: SyncManager not found for ExcludePdo/Remove/Entry[{1}]", slave.Address, entryIdx));
                        return false;
                    }                    
                    syncManager = (uint) slave.PdosData.SyncManagers.IndexOf(syncManagerFound);
                }                
                // A rejected reassignment fails the slave.
                if (!slave.PdosData.ChangeAssignment(pdo, syncManager))
                {
                    Logger.LogError(String.Format("Slave PhysAddr={0}: Change PDO assignment failed for ExcludePdo/Remove/Entry[{1}]", slave.Address, entryIdx));
                    return false;
                }
                entryIdx++;
            }
            if (entryIdx > 0) slave.Device.VerifyUpdateDependencies(false);

            return true;
        }
        private bool ParsePdoList(EcEniSlave slave, EcEbiSlave slaveNode)
        {
            // Read once and used only by the Remove step below.
            var mdpUsed = slave.IsSupported(EcEniSlave.EFeature.EMdp);

            // Apply 'Pdo/Remove' elements
            int entryIdx = 0;
            foreach (var dict in slaveNode.Pdos.DataToRemove)
            {
                uint pdoIndex;
                if (!ReadValueAsHexInt(slaveNode, dict, "Pdo/Remove", "Index", false, out pdoIndex)) return false;

                // With MDP active, a PDO generated from an MDP module cannot be deleted directly;
                // this check comes before the not-found check, and both fail the slave.
                var pdo = slave.PdosData.Pdos.FirstOrDefault(p => p.Index == pdoIndex);
                if (pdo != null && pdo.MdpGenerated && mdpUsed)
                    {
                        Logger.LogError(String.Format("Slave PhysAddr={0}: Pdo is generated from MDP for Pdo/Remove[{1}]", slave.Address, entryIdx));
                        return false;
                    }
                if (pdo == null)
                {
                    Logger.LogError(String.Format("Slave PhysAddr={0}: Pdo not found for Pdo/Remove[{1}]", slave.Address, entryIdx));
                    return false;
                }

                // Removals all run before additions, so one configuration can delete a PDO and add
                // a new PDO with the same index.
                slave.PdosData.Delete(pdo);
                entryIdx++;
            }
            if (entryIdx > 0) slave.Device.VerifyUpdateDependencies(false);

            // Apply 'Pdo/Add' elements
            entryIdx = 0;
            foreach (var dict in slaveNode.Pdos.DataToAdd)
            {
                uint pdoIndex;
                if (!ReadValueAsHexInt(slaveNode, dict, "Pdo/Add", "Index", false, out pdoIndex)) return false;
                string pdoName;
                if (!ReadValue(slaveNode, dict, "Pdo/Add", "Name", false, out pdoName)) return false;
                string pdoType;
                if (!ReadValue(slaveNode, dict, "Pdo/Add", "Type", false, out pdoType)) return false;

                // Create object
                var newPdo = new EcEniSlavePdo.Pdo
                {
                    Index = pdoIndex,
                    Name = pdoName,
                    IsOutput = pdoType.Equals("Rx")
                };

                // Set values and insert PDO in device (default assignment is used)
                slave.PdosData.Add(newPdo, null, null, newPdo.IsOutput);
                // Only the exact, case-sensitive Type "Rx" marks an output; any other text yields
                // an input PDO. The PDO is added with null for the two middle arguments and then
                // assigned.
                slave.PdosData.ChangeAssignment(newPdo, true);
                entryIdx++;
            }
            if (entryIdx > 0) slave.Device.VerifyUpdateDependencies(false);

            // Apply 'Pdo/Edit' elements
            entryIdx = 0;
            foreach (var dict in slaveNode.Pdos.DataToEdit)
            {
                uint pdoIndex;
                if (!ReadValueAsHexInt(slaveNode, dict, "Pdo/Edit", "Index", false, out pdoIndex)) return false;
                uint pdoEntryIndex = 0;
                if (!GeneratePdoIndex(dict, "Pdo/Edit", entryIdx, slave, slaveNode, ref pdoIndex, ref pdoEntryIndex)) return false;
                
                string pdoType;
                if (!ReadValue(slaveNode, dict, "Pdo/Edit", "Type", false, out pdoType)) return false;
                string pdoName;
                if (!ReadValue(slaveNode, dict, "Pdo/Edit", "Name", false, out pdoName)) return false;

                // For edits the test is on "Tx": that value searches the input PDOs and any other
                // text, including "Rx", searches the outputs.
                var pdoList = pdoType.Equals("Tx") ? slave.PdosData.InputPdos : slave.PdosData.OutputPdos;
                var pdo = pdoList.FirstOrDefault(p => p.Index == pdoIndex);
                if (pdo == null)
                {
                    Logger.LogError(String.Format("Slave PhysAddr={0}: Pdo not found for Pdo/Edit[{1}]", slave.Address, entryIdx));
                    return false;
                }

                pdo.Name = pdoName;
                // Only the name changes; Write gets null for the other two arguments.
                slave.PdosData.Write(pdo, null, null);
                entryIdx++;
            }
            if (entryIdx > 0) slave.Device.VerifyUpdateDependencies(false);

            // Apply 'Sorting' attribute
            bool sort;
            // Sorting is optional; when true, Sort runs once with true and once with false.
            if (ReadValueAsBoolean(slaveNode, slaveNode.Pdos.Settings, "Pdo", "Sorting", true, out sort)) 
            {
                if (sort)
                {
                    slave.PdosData.Sort(true);
                    slave.PdosData.Sort(false);
                }
            }

            return true;
        }        
        /// <summary>
        /// Translates module-relative indexes of an MDP slave into slave-wide ones. Returns true
        /// and leaves both indexes unchanged when the slave has no MDP or the entry has no usable
        /// SlotNr. Otherwise the slot must exist and RelocatePdoIndex must return non-zero, since
        /// zero counts as not found.
        /// </summary>
        private bool GeneratePdoIndex(Dictionary<string, string> dictionary, string tag, int i, EcEniSlave slave, EcEbiSlave slaveNode, ref uint pdoIndex, ref uint pdoEntryIndex, bool pdoEntryIsOptional = false)
        {
            if (!slave.IsSupported(EcEniSlave.EFeature.EMdp)) return true;

            uint mdpSlotNr;
            // SlotNr is read as optional, so a malformed value is treated like a missing one and
            // the index stays as given.
            if (!ReadValueAsHexInt(slaveNode, dictionary, tag, "SlotNr", true, out mdpSlotNr)) return true;   // Non-mdp pdo

            // Find slot number
            var mdpSlotModule = slave.MdpData.SlotModulePairs.FirstOrDefault(s => s.Slot.Nr == mdpSlotNr);
            if (mdpSlotModule == null)
            {
                Logger.LogError(String.Format("Slave PhysAddr={0}: Slot not found for {1}[{2}]", slave.Address, tag, i));
                return false;
            }                

            var realPdoIndex = EcEniSlaveMdp.RelocatePdoIndex(mdpSlotModule.Slot, mdpSlotModule.ModuleEntry, pdoIndex);
            if (realPdoIndex == 0)
            {
                Logger.LogError(String.Format("Slave PhysAddr={0}: Pdo index not found for {1}[{2}]", slave.Address, tag, i));
                return false;
            }

            uint realPdoEntryIndex = 0;
            // An entry index of 0 means no entry relocation, and pdoEntryIndex then ends as 0.
            if (pdoEntryIndex != 0)
            {
                realPdoEntryIndex = EcEniSlaveMdp.RelocatePdoEntryIndex(mdpSlotModule.Slot, mdpSlotModule.ModuleEntry, pdoIndex, pdoEntryIndex);
                if (realPdoEntryIndex == 0)
                {
                 // With pdoEntryIsOptional, which only PdoEntry/Add sets, a failed entry
                 // relocation keeps the given entry index instead of failing, so a new entry can
                 // carry an index the module does not define.
                 if (!pdoEntryIsOptional)
                    {
                        Logger.LogError(String.Format("Slave PhysAddr={0}: PdoEntry index not found for {1}[{2}]", slave.Address, tag, i));
                        return false;
                    }
                    realPdoEntryIndex = pdoEntryIndex;
                }
            }

            // Both outputs are written only after every check passed, so a false result leaves the
            // caller's values unchanged.
            pdoIndex = realPdoIndex;
            pdoEntryIndex = realPdoEntryIndex;
            return true;
        }
        /// <summary>
        /// Runs Remove, then Add, then Edit; each needs PdoIndex and Index, which are relocated for
        /// MDP slots. A missing PDO fails the slave; a missing PDO entry is only logged during
        /// Remove but fails the slave during Edit.
        /// </summary>
        private bool ParsePdoEntryList(EcEniSlave slave, EcEbiSlave slaveNode)
        {
            // Apply 'PdoEntry/Remove' elements
            int entryIdx = 0;
            foreach (var dict in slaveNode.PdoEntries.DataToRemove)
            {
                uint pdoIndex;
                if (!ReadValueAsHexInt(slaveNode, dict, "PdoEntry/Remove", "PdoIndex", false, out pdoIndex)) return false;
                uint pdoEntryIndex;
                if (!ReadValueAsHexInt(slaveNode, dict, "PdoEntry/Remove", "Index", false, out pdoEntryIndex)) return false;                
                if (!GeneratePdoIndex(dict, "PdoEntry/Remove", entryIdx, slave, slaveNode, ref pdoIndex, ref pdoEntryIndex)) return false;               
                uint pdoEntrySubIndex;
                if (!ReadValueAsHexInt(slaveNode, dict, "PdoEntry/Remove", "SubIndex", false, out pdoEntrySubIndex)) return false;

                // Find pdo                        
                var pdo = slave.PdosData.Pdos.FirstOrDefault(p => p.Index == pdoIndex);                        
                if (pdo == null)
                {
                    Logger.LogError(String.Format("Slave PhysAddr={0}: Pdo not found for PdoEntry/Remove/Entry[{1}]", slave.Address, entryIdx));
                    return false;
                }

                // Find pdo entry 
                var pdoEntryFound = false;
                foreach (var pdoEntry in pdo.PdoEntries)
                {
                    // A null Subindex on an existing entry compares as 0, so SubIndex 0 in the
                    // configuration matches it.
                    if (pdoEntry.Index == pdoEntryIndex && (pdoEntry.Subindex ?? 0) == pdoEntrySubIndex)
                    {
                        // A new list without the matched entry is written back; the loop breaks
                        // right after, so only the first matching entry is removed.
                        var newPdoEntries = pdo.PdoEntries.ToList();
                        newPdoEntries.Remove(pdoEntry);
                        slave.PdosData.Write(pdo, null, newPdoEntries);
                        slave.Device.VerifyUpdateDependencies(false);
                        pdoEntryFound = true;
                        break;
                    }
                }
                if (!pdoEntryFound)
                {
                    Logger.LogError(String.Format("Slave PhysAddr={0}: PdoEntry not found for PdoEntry/Remove[{1}]", slave.Address, entryIdx));
                }
                entryIdx++;
            }
            if (entryIdx > 0) slave.Device.VerifyUpdateDependencies(false);

            // Apply 'PdoEntry/Add' elements
            entryIdx = 0;
            foreach (var dict in slaveNode.PdoEntries.DataToAdd)
            {
                uint pdoIndex;
                if (!ReadValueAsHexInt(slaveNode, dict, "PdoEntry/Add", "PdoIndex", false, out pdoIndex)) return false;
                string pdoEntryName;
                if (!ReadValue(slaveNode, dict, "PdoEntry/Add", "Name", false, out pdoEntryName)) return false;
                uint pdoEntryIndex;
                if (!ReadValueAsHexInt(slaveNode, dict, "PdoEntry/Add", "Index", false, out pdoEntryIndex)) return false;
                // Passes true as the last argument, so a failed entry relocation keeps the
                // configured entry index, as described at GeneratePdoIndex.
                if (!GeneratePdoIndex(dict, "PdoEntry/Add", entryIdx, slave, slaveNode, ref pdoIndex, ref pdoEntryIndex, true)) return false;
                uint pdoEntrySubIndex;
                if (!ReadValueAsHexInt(slaveNode, dict, "PdoEntry/Add", "SubIndex", false, out pdoEntrySubIndex)) return false;
                string pdoEntryDataType;
                if (!ReadValue(slaveNode, dict, "PdoEntry/Add", "DataType", false, out pdoEntryDataType)) return false;
                uint pdoEntryBitLen;
                // Size is read through the hex parser and stored as BitLen.
                if (!ReadValueAsHexInt(slaveNode, dict, "PdoEntry/Add", "Size", false, out pdoEntryBitLen)) return false;

                // Add new pdo entry to existing pdo
                var pdoEntry = new EcEniSlavePdo.PdoEntry {Index = pdoEntryIndex, Subindex = pdoEntrySubIndex, BitLen = pdoEntryBitLen, Name = pdoEntryName, Datatype = pdoEntryDataType};
                var pdo = slave.PdosData.Pdos.FirstOrDefault(p => p.Index == pdoIndex);
                if (pdo == null)
                {
                    Logger.LogError(String.Format("Slave PhysAddr={0}: Pdo not found for PdoEntry/Add/Entry[{1}]", slave.Address, entryIdx));
                    return false;
                }

                var pdoEntries = pdo.PdoEntries.ToList();
                // The new entry goes to the end of the PDO's entry list.
                pdoEntries.Add(pdoEntry);
                slave.PdosData.Write(pdo, null, pdoEntries);
                slave.Device.VerifyUpdateDependencies(false);

                entryIdx++;
            }
            if (entryIdx > 0) slave.Device.VerifyUpdateDependencies(false);

            // Apply 'PdoEntry/Edit' elements
            entryIdx = 0;
            foreach (var dict in slaveNode.PdoEntries.DataToEdit)
            {
                // Look up entry to edit
                uint pdoIndex;
                if (!ReadValueAsHexInt(slaveNode, dict, "PdoEntry/Edit", "PdoIndex", false, out pdoIndex)) return false;
                uint pdoEntryIndex;
                if (!ReadValueAsHexInt(slaveNode, dict, "PdoEntry/Edit", "Index", false, out pdoEntryIndex)) return false;
                if (!GeneratePdoIndex(dict, "PdoEntry/Edit", entryIdx, slave, slaveNode, ref pdoIndex, ref pdoEntryIndex)) return false;
                uint pdoEntrySubIndex;
                if (!ReadValueAsHexInt(slaveNode, dict, "PdoEntry/Edit", "SubIndex", false, out pdoEntrySubIndex)) return false;
                
                // Read new name
                string pdoEntryName;
                if (!ReadValue(slaveNode, dict, "PdoEntry/Edit", "Name", false, out pdoEntryName)) return false;

                // Find pdo                        
                var pdo = slave.PdosData.Pdos.FirstOrDefault(p => p.Index == pdoIndex);
                if (pdo == null)
                {
                    Logger.LogError(String.Format("Slave PhysAddr={0}: Pdo not found for PdoEntry/Edit/Entry[{1}]", slave.Address, entryIdx));
                    return false;
                }

                // Find pdo entry 
                var pdoEntries = pdo.PdoEntries.ToList();
                // Entries are matched on Index and SubIndex the same way as in the Remove step;
                // the first match is renamed.
                var pdoEntry = pdoEntries.FirstOrDefault(e => e.Index == pdoEntryIndex && (e.Subindex ?? 0) == pdoEntrySubIndex);
                if (pdoEntry == null)
                {
                    Logger.LogError(String.Format("Slave PhysAddr={0}: PdoEntry not found for PdoEntry/Edit/Entry[{1}]", slave.Address, entryIdx));
                    return false;
                }
                pdoEntry.Name = pdoEntryName;
                slave.PdosData.Write(pdo, null, pdoEntries);
                entryIdx++;
            }
            if (entryIdx > 0) slave.Device.VerifyUpdateDependencies(false);

            return true;
        }
        /// <summary>
        /// Does nothing for slaves without MDP. Runs Remove, then Add, then Edit; a missing
        /// attribute fails the slave, while an unknown slot, an occupied slot, an unknown module or
        /// an empty name is only logged and the entry skipped.
        /// </summary>
        private bool ParseMdpList(EcEniSlave slave, EcEbiSlave slaveNode)
        {
            if (!slave.IsSupported(EcEniSlave.EFeature.EMdp)) return true;
            
            // This counter is unsigned and is compared with != 0, unlike the int counters in the
            // other Parse methods.
            uint entryIdx = 0;

            // Apply 'Mdp/Remove' elements
            foreach (var dict in slaveNode.Mdp.DataToRemove)
            {
                uint mdpSlotNr;
                if (!ReadValueAsHexInt(slaveNode, dict, "Mdp/Remove", "SlotNr", false, out mdpSlotNr)) return false;

                bool slotFound = false;
                // The pair list is scanned only to see whether the slot number exists; the slot is
                // then fetched through FindSlot and cleared.
                foreach (var mdpSlotModule in slave.MdpData.SlotModulePairs)
                {
                    if (mdpSlotModule.Slot.Nr == mdpSlotNr)
                    {
                        var selSlot = slave.MdpData.FindSlot(mdpSlotNr);
                        if (selSlot != null)
                        {
                            slave.MdpData.ClearSlot(selSlot);
                            slotFound = true;
                        }
                        break;
                    }
                }
                if (!slotFound)
                {
                    Logger.LogError(String.Format("Slave PhysAddr={0}: Slot number not found for Mdp/Remove[{1}]", slave.Address, entryIdx));
                }
                entryIdx++;
            }
            if (entryIdx != 0) slave.Device.VerifyUpdateDependencies(false);

            // Apply 'Mdp/Add' elements
            entryIdx = 0;
            foreach (var dict in slaveNode.Mdp.DataToAdd)
            {
                uint mdpSlotNr;
                if (!ReadValueAsHexInt(slaveNode, dict, "Mdp/Add", "SlotNr", false, out mdpSlotNr)) return false;
                uint mdpModuleId;
                // ModuleIdent is read with ReadValueAsHexIntB, which reports bad format with null
                // instead of uint.MaxValue, so every 32-bit value is accepted.
                if (!ReadValueAsHexIntB(slaveNode, dict, "Mdp/Add", "ModuleIdent", false, out mdpModuleId)) return false;
                string mdpName;
                // Name is optional; without it, or when empty, no custom module name is set.
                if (!ReadValue(slaveNode, dict, "Mdp/Add", "Name", true, out mdpName)) mdpName = "";

                var slot = slave.MdpData.FindSlot(mdpSlotNr);
                var module = slave.MdpData.FindModuleEntry(mdpModuleId);
                // Only an existing, empty slot combined with a known module is filled.
                if (slot != null && !slot.IsModuleAssigned && module != null)
                {
                    slave.MdpData.ApplySlotAndMoveSubsequentAssignments(slot, module);
                    if (!String.IsNullOrEmpty(mdpName)) slave.MdpData.SetCustomModuleName(slot, mdpName);
                }
                else
                {
                    if (slot == null)
                    {
                        Logger.LogError(String.Format("Slave PhysAddr={0}: Slot not found for Mdp/Add[{1}]", slave.Address, entryIdx));
                    }
                    else if (slot.IsModuleAssigned)
                    {
                        Logger.LogError(String.Format("Slave PhysAddr={0}: Slot is not empty for Mdp/Add[{1}]", slave.Address, entryIdx));
                    }
                    else
                    {
                        Logger.LogError(String.Format("Slave PhysAddr={0}: Module not found for Mdp/Add[{1}]", slave.Address, entryIdx));
                    }
                }
                entryIdx++;
            }
            if (entryIdx != 0)
            {
                // After additions, duplicate variable names are renamed for this slave only, using
                // the same unverified pass and mode reset as at device level.
                if (EcEniEngineDefaults.EnableAutoRenamingDuplicateVariables)
                {
                    slave.Device.UpdateDependencyMode = EcEniDevice.EUpdateDependencyMode.ENoVerifications;
                    slave.Device.VerifyUpdateDependencies(false);
                    slave.Device.UpdateDependencyMode = EcEniDevice.EUpdateDependencyMode.EDefault;
                    slave.Device.VerifyUniqueVariableNames(new[] {slave}, false);
                }
                slave.Device.VerifyUpdateDependencies(false);
            }

            // Apply 'Mdp/Edit' elements
            entryIdx = 0;
            foreach (var dict in slaveNode.Mdp.DataToEdit)
            {
                uint mdpSlotNr;
                if (!ReadValueAsHexInt(slaveNode, dict, "Mdp/Edit", "SlotNr", false, out mdpSlotNr)) return false;
                string mdpName;
                if (!ReadValue(slaveNode, dict, "Mdp/Edit", "Name", false, out mdpName)) return false;

                var slot = slave.MdpData.FindSlot(mdpSlotNr);
                // An edit needs an existing slot with an assigned module and a non-empty name.
                if (slot != null && slot.IsModuleAssigned && !String.IsNullOrEmpty(mdpName))
                {
                    slave.MdpData.SetCustomModuleName(slot, mdpName);
                }
                else
                {
                    if (slot == null)
                    {
                        Logger.LogError(String.Format("Slave PhysAddr={0}: Slot not found for Mdp/Edit[{1}]", slave.Address, entryIdx));
                    }
                    else if (!slot.IsModuleAssigned)
                    {
                        Logger.LogError(String.Format("Slave PhysAddr={0}: Slot is not assigned for Mdp/Edit[{1}]", slave.Address, entryIdx));
                    }
                    else
                    {
                        Logger.LogError(String.Format("Slave PhysAddr={0}: Name is empty for Mdp/Edit[{1}]", slave.Address, entryIdx));
                    }
                }
                entryIdx++;
            }
            if (entryIdx != 0) slave.Device.VerifyUpdateDependencies(false);

            return true;
        }
        /// <summary>
        /// Same relocation as GeneratePdoIndex for init command indexes: returns true with no
        /// change for non-MDP slaves or entries without SlotNr, and false when the slot is missing
        /// or relocation gives 0.
        /// </summary>
        private bool GenerateInitCmdIndex(Dictionary<string, string> dictionary, string tag, int i, EcEniSlave slave, EcEbiSlave slaveNode, ref uint initCmdIndex)
        {
            if (!slave.IsSupported(EcEniSlave.EFeature.EMdp)) return true;

            uint mdpSlotNr;
            const bool mdpSlotNrIsOptional = true;  // Not mdp init command
            if (!ReadValueAsHexInt(slaveNode, dictionary, tag, "SlotNr", mdpSlotNrIsOptional, out mdpSlotNr)) return true;

            // Find slot number
            var mdpSlotModule = slave.MdpData.SlotModulePairs.FirstOrDefault(s => s.Slot.Nr == mdpSlotNr);
            if (mdpSlotModule == null)
            {
                Logger.LogError(String.Format("Slave PhysAddr={0}: Slot not found for Pdo/Remove[{1}]", slave.Address, i));
                return false;
            }

            var realInitCmdIndex = EcEniSlaveMdp.RelocateInitCmdIndex(mdpSlotModule.Slot, mdpSlotModule.ModuleEntry, initCmdIndex);
            if (realInitCmdIndex == 0)
            {
                Logger.LogError(String.Format("Slave PhysAddr={0}: Pdo index not found for Pdo/Remove[{1}]", slave.Address, i));
                return false;
            }

            initCmdIndex = realInitCmdIndex;
            return true;
        }
        /// <summary>
        /// Only for slaves with CoE. Commands are identified by Index, SubIndex and Ccs, and the
        /// first match is removed or edited; an unmatched Remove or Edit entry is only logged.
        /// </summary>
        private bool ParseInitCmdList(EcEniSlave slave, EcEbiSlave slaveNode)
        {
            if (!slave.IsSupported(EcEniSlave.EFeature.ECoe)) return true;
            
            // Apply 'InitCmd/Remove' elements
            int entryIdx = 0;
            foreach (var dict in slaveNode.InitCmds.DataToRemove)
            {
                uint initCmdIndex;
                if (!ReadValueAsHexInt(slaveNode, dict, "InitCmd/Remove", "Index", false, out initCmdIndex)) return false;
                // Remove and Edit relocate MDP-relative indexes; the Add step uses Index as given.
                if (!GenerateInitCmdIndex(dict, "InitCmd/Remove", entryIdx, slave, slaveNode, ref initCmdIndex)) return false;
                uint initCmdSubIndex;
                if (!ReadValueAsHexInt(slaveNode, dict, "InitCmd/Remove", "SubIndex", false, out initCmdSubIndex)) return false;
                uint initCmdCcs;
                if (!ReadValueAsHexInt(slaveNode, dict, "InitCmd/Remove", "Ccs", false, out initCmdCcs)) return false;

                var initCmdFound = false;
                foreach (var initCmd in slave.CoeData.InitCmds)
                {
                    // All three values must match; a command with the same Index but a different
                    // Ccs is left alone.
                    if (initCmd.Index == initCmdIndex && initCmd.SubIndex == initCmdSubIndex && initCmd.Ccs == initCmdCcs)
                    {
                        slave.CoeData.RemoveInitCmd(initCmd);
                        initCmdFound = true;
                        break;
                    }
                }
                if (!initCmdFound)
                {
                    Logger.LogError(String.Format("Slave PhysAddr={0}: InitCommand not found for InitCmds/Remove[{1}]", slave.Address, entryIdx));
                }
                entryIdx++;
            }
            if (entryIdx > 0) slave.Device.VerifyUpdateDependencies(false);

            // Apply 'InitCmd/Add' elements
            entryIdx = 0;
            foreach (var dict in slaveNode.InitCmds.DataToAdd)
            {
                // A fresh command is created per entry and filled from the required attributes
                // first, then the optional ones.
                var initCmd = new EcEniSlaveCoe.InitCmd();

                uint initCmdIndex;
                if (!ReadValueAsHexInt(slaveNode, dict, "InitCmd/Add", "Index", false, out initCmdIndex)) return false;                
                uint initCmdSubIndex;
                if (!ReadValueAsHexInt(slaveNode, dict, "InitCmd/Add", "SubIndex", false, out initCmdSubIndex)) return false;
                uint initCmdCcs;
                if (!ReadValueAsHexInt(slaveNode, dict, "InitCmd/Add", "Ccs", false, out initCmdCcs)) return false;
                string initCmdTransitions;
                if (!ReadValue(slaveNode, dict, "InitCmd/Add", "Transitions", false, out initCmdTransitions)) return false;                
                initCmd.Index = initCmdIndex;
                initCmd.SubIndex = initCmdSubIndex;
                initCmd.Ccs = initCmdCcs;
                // Transitions are separated by ';'; each piece goes through
                // ETransitionHelper.Parse, and pieces that yield None are left out.
                foreach (var strTransition in initCmdTransitions.Split(';'))
                {
                    var transition = EcEniSlaveInitCmd.ETransitionHelper.Parse(strTransition);
                    if (transition != EcEniSlaveInitCmd.ETransition.None) initCmd.Transition.Add(transition);
                }          

                string initCmdData;
                // Data, Comment and CompleteAccess are optional and set only when present; Data is
                // parsed from hex text into binary.
                if (ReadValue(slaveNode, dict, "InitCmd/Add", "Data", true, out initCmdData)) initCmd.Data = EcXmlUtility.ParseHexBinary(initCmdData);
                string initCmdComment;
                if (ReadValue(slaveNode, dict, "InitCmd/Add", "Comment", true, out initCmdComment)) initCmd.Comment = initCmdComment;
                bool initCmdCompleteAccess;
                if (ReadValueAsBoolean(slaveNode, dict, "InitCmd/Add", "CompleteAccess", true, out initCmdCompleteAccess)) initCmd.CompleteAccess = initCmdCompleteAccess;

                slave.CoeData.AddInitCmd(initCmd);
                entryIdx++;
            }
            if (entryIdx > 0) slave.Device.VerifyUpdateDependencies(false);

            // Apply 'InitCmd/Edit' elements
            entryIdx = 0;
            foreach (var dict in slaveNode.InitCmds.DataToEdit)
            {
                uint initCmdIndex;
                if (!ReadValueAsHexInt(slaveNode, dict, "InitCmd/Edit", "Index", false, out initCmdIndex)) return false;
                if (!GenerateInitCmdIndex(dict, "InitCmd/Edit", entryIdx, slave, slaveNode, ref initCmdIndex)) return false;
                uint initCmdSubIndex;
                if (!ReadValueAsHexInt(slaveNode, dict, "InitCmd/Edit", "SubIndex", false, out initCmdSubIndex)) return false;
                uint initCmdCcs;
                if (!ReadValueAsHexInt(slaveNode, dict, "InitCmd/Edit", "Ccs", false, out initCmdCcs)) return false;
                string initCmdData;
                // Edit requires Data, which replaces the data of the first command with the same
                // Index, SubIndex and Ccs.
                if (!ReadValue(slaveNode, dict, "InitCmd/Edit", "Data", false, out initCmdData)) return false;

                var initCmdFound = false;
                foreach (var initCmd in slave.CoeData.InitCmds)
                {
                    if (initCmd.Index == initCmdIndex && initCmd.SubIndex == initCmdSubIndex && initCmd.Ccs == initCmdCcs)
                    {
                        initCmd.Data = EcXmlUtility.ParseHexBinary(initCmdData);
                        slave.CoeData.EditInitCmd(initCmd);
                        initCmdFound = true;
                        break;
                    }
                }
                if (!initCmdFound)
                {
                    Logger.LogError(String.Format("Slave PhysAddr={0}: InitCommand not found for InitCmds/Edit[{1}]", slave.Address, entryIdx));
                }
                entryIdx++;
            }
            if (entryIdx > 0) slave.Device.VerifyUpdateDependencies(false);

            return true;
        }       
        /// <summary>
        /// Only for slaves with SoE. Commands are identified by Idn and Chn; the first match is
        /// removed or edited, and an unmatched Remove or Edit entry is only logged.
        /// </summary>
        private bool ParseSoeInitCmdList(EcEniSlave slave, EcEbiSlave slaveNode)
        {
            if (!slave.IsSupported(EcEniSlave.EFeature.ESoe)) return true;

            // Apply 'SoeInitCmd/Remove' elements
            int entryIdx = 0;
            foreach (var dict in slaveNode.SoeInitCmds.DataToRemove)
            {
                uint initCmdIdn;
                if (!ReadValueAsHexInt(slaveNode, dict, "SoeInitCmd/Remove", "Idn", false, out initCmdIdn)) return false;
                uint initCmdChn;
                if (!ReadValueAsHexInt(slaveNode, dict, "SoeInitCmd/Remove", "Chn", false, out initCmdChn)) return false;
                var initCmdFound = false;
                foreach (var initCmd in slave.SoeData.InitCmds)
                {
                    // Both Idn and Chn must match.
                    if (initCmd.Idn == initCmdIdn && initCmd.Chn == initCmdChn)
                    {
                        slave.SoeData.RemoveInitCmd(initCmd);
                        initCmdFound = true;
                        break;
                    }
                }                
                if (!initCmdFound)
                {
                    Logger.LogError(String.Format("Slave PhysAddr={0}: InitCommand not found for SoeInitCmds/Remove[{1}]", slave.Address, entryIdx));
                }
                entryIdx++;
            }
            if (entryIdx > 0) slave.Device.VerifyUpdateDependencies(false);

            // Apply 'SoeInitCmd/Add' elements
            entryIdx = 0;
            // Add requires Idn, Chn and Transitions; Data and Comment are optional, as for CoE
            // commands.
            foreach (var dict in slaveNode.SoeInitCmds.DataToAdd)
            {
                var initCmd = new EcEniSlaveSoe.InitCmd();
                uint initCmdIdn;
                if (!ReadValueAsHexInt(slaveNode, dict, "SoeInitCmd/Add", "Idn", false, out initCmdIdn)) return false;                
                uint initCmdChn;
                if (!ReadValueAsHexInt(slaveNode, dict, "SoeInitCmd/Add", "Chn", false, out initCmdChn)) return false;                
                string initCmdTransitions;
                if (!ReadValue(slaveNode, dict, "SoeInitCmd/Add", "Transitions", false, out initCmdTransitions)) return false;

                initCmd.Idn = initCmdIdn;
                initCmd.Chn = initCmdChn;
                foreach (var strTransition in initCmdTransitions.Split(';'))
                {
                    var transition = EcEniSlaveInitCmd.ETransitionHelper.Parse(strTransition);
                    if (transition != EcEniSlaveInitCmd.ETransition.None) initCmd.Transition.Add(transition);
                }
                string initCmdData;
                if (ReadValue(slaveNode, dict, "SoeInitCmd/Add", "Data", true, out initCmdData)) initCmd.Data = EcXmlUtility.ParseHexBinary(initCmdData);
                string initCmdComment;
                if (ReadValue(slaveNode, dict, "SoeInitCmd/Add", "Comment", true, out initCmdComment)) initCmd.Comment = initCmdComment;                
                
                slave.SoeData.AddInitCmd(initCmd);
                entryIdx++;
            }
            if (entryIdx > 0) slave.Device.VerifyUpdateDependencies(false);

            // Apply 'SoeInitCmd/Edit' elements
            entryIdx = 0;
            foreach (var dict in slaveNode.SoeInitCmds.DataToEdit)
            {
                uint initCmdIdn;
                if (!ReadValueAsHexInt(slaveNode, dict, "SoeInitCmd/Edit", "Idn", false, out initCmdIdn)) return false;
                uint initCmdChn;
                if (!ReadValueAsHexInt(slaveNode, dict, "SoeInitCmd/Edit", "Chn", false, out initCmdChn)) return false;                
                string initCmdData;
                if (!ReadValue(slaveNode, dict, "SoeInitCmd/Edit", "Data", false, out initCmdData)) return false;
                var initCmdFound = false;
                foreach (var initCmd in slave.SoeData.InitCmds)
                {
                    if (initCmd.Idn == initCmdIdn && initCmd.Chn == initCmdChn)
                    {
                        initCmd.Data = EcXmlUtility.ParseHexBinary(initCmdData);
                        slave.SoeData.EditInitCmd(initCmd);
                        initCmdFound = true;
                        break;
                    }
                }
                if (!initCmdFound)
                {
                    Logger.LogError(String.Format("Slave PhysAddr={0}: InitCommand not found for SoeInitCmds/Edit[{1}]", slave.Address, entryIdx));
                }
                entryIdx++;
            }
            if (entryIdx > 0) slave.Device.VerifyUpdateDependencies(false);

            return true;
        }                 
        /// <summary>
        /// Handles only Add entries. All four attributes are required and read through the hex
        /// parser, and the target is looked up by PhysAddr among the device's slaves.
        /// </summary>
        private bool ParseCopyLinkList(EcEniSlave slave, EcEbiSlave slaveNode)
        {
            foreach (var dict in slaveNode.CopyLinks.DataToAdd)
            {
                // physAddr
                uint physAddr;
                if (!ReadValueAsHexInt(slaveNode, dict, "CopyLink/Add", "PhysAddr", false, out physAddr)) return false;
                // BitSize
                uint bitSize;
                if (!ReadValueAsHexInt(slaveNode, dict, "CopyLink/Add", "BitSize", false, out bitSize)) return false;
                // SrcBitOffs
                uint srcBitOffs;
                if (!ReadValueAsHexInt(slaveNode, dict, "CopyLink/Add", "SrcBitOffs", false, out srcBitOffs)) return false;
                // DstBitOffs
                uint dstBitOffs;
                if (!ReadValueAsHexInt(slaveNode, dict, "CopyLink/Add", "DstBitOffs", false, out dstBitOffs)) return false;

                // A target address not present on the device fails the slave; otherwise the
                // current slave, the target, both bit offsets and the bit size go to
                // ApplyLinkWithRelativeOffsets.
                var targetSlave = slave.Device.Slaves.FirstOrDefault(s => s.Address == physAddr);
                if (targetSlave == null)
                {
                    Logger.LogError(String.Format("Slave PhysAddr={0}: CopyLink parameter PhysAddr is invalid", slave.Address));
                    return false;
                }

                slave.Device.SlaveToSlaveData.ApplyLinkWithRelativeOffsets(slave, targetSlave, srcBitOffs, dstBitOffs, bitSize, false);
            }

            return true;
        }
        /// <summary>
        /// Only for slaves with EoE. Every attribute is optional; an invalid MAC or IP value fails
        /// the slave before Write is reached.
        /// </summary>
        private bool ParseEoeParameters(EcEniSlave slave, EcEbiSlave slaveNode)
        {
            if (!slave.IsSupported(EcEniSlave.EFeature.EEoe)) return true;

            // Values are set on this settings object one by one and written back once at the end.
            var eoeSettings = slave.EoeData.Settings;

            bool eoeEnable;
            if (ReadValueAsBoolean(slaveNode, slaveNode.Eoe, "EoE", "Enable", true, out eoeEnable)) 
                eoeSettings.VirtualSwitchPortEnabled = eoeEnable;

            // VirtualMacAddress
            string vmacString;
            if (ReadValue(slaveNode, slaveNode.Eoe, "EoE", "VirtualMacAddress", true, out vmacString))
            {
                // The exact text "Auto" clears the user-defined flag and fills MacAddress with a
                // default generated from the slave address.
                if (vmacString.Equals("Auto"))
                {
                    eoeSettings.UserdefinedMacAddress = false;
                    EcEoEHelper.GenerateDefaultMacAddress(slave.Address, eoeSettings.MacAddress);
                }
                else
                {
                    eoeSettings.UserdefinedMacAddress = true;
                    var vmac = EcEoEHelper.MacAddressFromString(vmacString);
                    // Any other text must parse into exactly six bytes.
                    if (vmac == null || vmac.Length != 6)
                    {
                        Logger.LogError(String.Format("Slave PhysAddr={0}: Eoe parameter VirtualMacAddress is invalid", slave.Address));
                        return false;
                    }
                    // Bytes are copied into the existing MacAddress array, over that array's own
                    // length, rather than replacing the array.
                    for (int i = 0; i < eoeSettings.MacAddress.Length; i++) eoeSettings.MacAddress[i] = vmac[i];
                }
            }

            bool requestTimeStamp;
            if (ReadValueAsBoolean(slaveNode, slaveNode.Eoe, "EoE", "TimeStampRequested", true, out requestTimeStamp)) 
                eoeSettings.TimeStampSupported = requestTimeStamp;

            bool portModeIsFixedIp;
            // PortMode is read as a boolean, and true sets IpAddressAssigned.
            if (ReadValueAsBoolean(slaveNode, slaveNode.Eoe, "EoE", "PortMode", true, out portModeIsFixedIp)) 
                eoeSettings.IpAddressAssigned = portModeIsFixedIp;

            bool overwriteIpSettings;
            if (ReadValueAsBoolean(slaveNode, slaveNode.Eoe, "EoE", "OverwriteIpSettings", true, out overwriteIpSettings)) 
                eoeSettings.EoESetIpRequest = overwriteIpSettings;

            // IpAddress
            string ipAddressString;
            if (ReadValue(slaveNode, slaveNode.Eoe, "EoE", "IpAddress", true, out ipAddressString))
            {
                IPAddress ipAddress;
                // IpAddress, SubnetMask, DefaultGateway and DnsServer are each parsed with
                // IPAddress.TryParse; a failure logs the field name and returns false, so Write
                // below is skipped.
                if (!IPAddress.TryParse(ipAddressString, out ipAddress))
                {
                    Logger.LogError(String.Format("Slave PhysAddr={0}: EoE parameter IpAddress is invalid", slave.Address));
                    return false;
                }
                eoeSettings.IpAddress = ipAddress;
            }
            // SubnetMask
            string subnetMaskString;
            if (ReadValue(slaveNode, slaveNode.Eoe, "EoE", "SubnetMask", true, out subnetMaskString))
            {
                IPAddress subnetMask;
                if (!IPAddress.TryParse(subnetMaskString, out subnetMask))
                {
                    Logger.LogError(String.Format("Slave PhysAddr={0}: EoE parameter SubnetMask is invalid", slave.Address));
                    return false;
                }
                eoeSettings.SubnetMask = subnetMask;
            }
            // DefaultGateway
            string defaultGatewayString;
            if (ReadValue(slaveNode, slaveNode.Eoe, "EoE", "DefaultGateway", true, out defaultGatewayString))
            {
                IPAddress defaultGateway;
                if (!IPAddress.TryParse(defaultGatewayString, out defaultGateway))
                {
                    Logger.LogError(String.Format("Slave PhysAddr={0}: EoE parameter DefaultGateway is invalid", slave.Address));
                    return false;
                }
                eoeSettings.DefaultGateway = defaultGateway;
            }
            // DnsServer
            string dnsServerString;
            if (ReadValue(slaveNode, slaveNode.Eoe, "EoE", "DnsServer", true, out dnsServerString))
            {
                IPAddress dnsServer;
                if (!IPAddress.TryParse(dnsServerString, out dnsServer))
                {
                    Logger.LogError(String.Format("Slave PhysAddr={0}: EoE parameter DnsServer is invalid", slave.Address));
                    return false;
                }
                eoeSettings.DnsServerIpAddress = dnsServer;
            }
            // DnsName
            string dnsName;
            if (ReadValue(slaveNode, slaveNode.Eoe, "EoE", "DnsName", true, out dnsName)) 
                eoeSettings.DnsName = dnsName;
           
            // Write
            slave.EoeData.Write(eoeSettings);

            return true;
        }       
        /// <summary>
        /// Each optional attribute that is present is stored and written right away; absent ones
        /// keep their current values. Values read through the hex parser that come out malformed
        /// are skipped without a message, and the method returns true in every case.
        /// </summary>
        private bool ParseSettingsParameters(EcEniSlave slave, EcEbiSlave slaveNode)
        {
            bool disableLrw;
            // Write runs whenever DisableLRW is present, including when the feature check around
            // the assignment skips it.
            if (ReadValueAsBoolean(slaveNode, slaveNode.Settings, "Settings", "DisableLRW", true, out disableLrw)) 
            {
                if (slave.IsSupported(EcEniSlave.EFeature.EFoe))
                {
                    slave.SettingsData.Settings.UseLrdLwr = disableLrw;
                }
                slave.SettingsData.Write(slave.SettingsData.Settings);
            }                

            bool checkVendorId;
            if (ReadValueAsBoolean(slaveNode, slaveNode.Settings, "Settings", "CheckVendorId", true, out checkVendorId))
            {
                slave.SettingsData.Settings.CheckVendorId = checkVendorId;
                slave.SettingsData.Write(slave.SettingsData.Settings);
            }
            bool checkProductCode;
            if (ReadValueAsBoolean(slaveNode, slaveNode.Settings, "Settings", "CheckProductCode", true, out checkProductCode))
            {
                slave.SettingsData.Settings.CheckProductCode = checkProductCode;
                slave.SettingsData.Write(slave.SettingsData.Settings);
            }
            string checkRevisionNo;
            if (ReadValue(slaveNode, slaveNode.Settings, "Settings", "CheckRevisionNo", true, out checkRevisionNo))
            {                
                // Runs after slave creation, so a value set here does not affect the
                // ignoreRevision search, which reads the setting of a freshly created trial slave.
                slave.SettingsData.Settings.CheckRevisionNo = EcEniBuilderConfig.ConvertCheckType(checkRevisionNo);
                slave.SettingsData.Write(slave.SettingsData.Settings);
            }
            bool checkSerialNo;
            if (ReadValueAsBoolean(slaveNode, slaveNode.Settings, "Settings", "CheckSerialNo", true, out checkSerialNo))
            {
                slave.SettingsData.Settings.CheckSerialNo = checkSerialNo;
                slave.SettingsData.Write(slave.SettingsData.Settings);
            }
            uint identificationAdo;
            if (ReadValueAsHexInt(slaveNode, slaveNode.Settings, "Settings", "IdentificationAdo", true, out identificationAdo))
            {
                // Cut to 16 bits: 0x12345 becomes 0x2345.
                slave.SettingsData.Settings.IdentificationAdo = (ushort)identificationAdo;
                slave.SettingsData.Write(slave.SettingsData.Settings);
            }

            uint watchdog;
            // The watchdog, timeout and mailbox size values below all go through the same hex
            // reader and are stored unchanged as uint.
            if (ReadValueAsHexInt(slaveNode, slaveNode.Settings, "Settings", "WatchdogMultiplier", true, out watchdog))
            {
                slave.SettingsData.Settings.WatchdogMultiplier = watchdog;
                slave.SettingsData.Write(slave.SettingsData.Settings);
            }
            uint pdiWatchdog;
            if (ReadValueAsHexInt(slaveNode, slaveNode.Settings, "Settings", "PdiWatchdog", true, out pdiWatchdog))
            {
                slave.SettingsData.Settings.PdiWatchdog = pdiWatchdog;
                slave.SettingsData.Write(slave.SettingsData.Settings);
            }
            uint smWatchdog;
            if (ReadValueAsHexInt(slaveNode, slaveNode.Settings, "Settings", "SmWatchdog", true, out smWatchdog))
            {
                slave.SettingsData.Settings.SmWatchdog = smWatchdog;
                slave.SettingsData.Write(slave.SettingsData.Settings);
            }
            bool potentialRefClock;
            if (ReadValueAsBoolean(slaveNode, slaveNode.Settings, "Settings", "PotentialRefClock", true, out potentialRefClock))
            {
                slave.SettingsData.Settings.ActivatedAsPotentialRefClock = potentialRefClock;
                slave.SettingsData.Write(slave.SettingsData.Settings);
            }
            uint mailboxAccessTimout;
            if (ReadValueAsHexInt(slaveNode, slaveNode.Settings, "Settings", "MailboxAccessTimout", true, out mailboxAccessTimout))
            {
                slave.SettingsData.Settings.MailboxAccessTimout = mailboxAccessTimout;
                slave.SettingsData.Write(slave.SettingsData.Settings);
            }
            uint preopTimeout;
            if (ReadValueAsHexInt(slaveNode, slaveNode.Settings, "Settings", "PreopTimeout", true, out preopTimeout))
            {
                slave.SettingsData.Settings.PreopTimeout = preopTimeout;
                slave.SettingsData.Write(slave.SettingsData.Settings);
            }
            uint safeopOpTimeout;
            if (ReadValueAsHexInt(slaveNode, slaveNode.Settings, "Settings", "SafeopOpTimeout", true, out safeopOpTimeout))
            {
                slave.SettingsData.Settings.SafeopOpTimeout = safeopOpTimeout;
                slave.SettingsData.Write(slave.SettingsData.Settings);
            }
            uint backToInitTimeout;
            if (ReadValueAsHexInt(slaveNode, slaveNode.Settings, "Settings", "BackToInitTimeout", true, out backToInitTimeout))
            {
                slave.SettingsData.Settings.BackToInitTimeout = backToInitTimeout;
                slave.SettingsData.Write(slave.SettingsData.Settings);
            }
            uint backToSafeopTimeout;
            if (ReadValueAsHexInt(slaveNode, slaveNode.Settings, "Settings", "BackToSafeopTimeout", true, out backToSafeopTimeout))
            {
                slave.SettingsData.Settings.BackToSafeopTimeout = backToSafeopTimeout;
                slave.SettingsData.Write(slave.SettingsData.Settings);
            }

            uint mailBoxOutputSize;
            if (ReadValueAsHexInt(slaveNode, slaveNode.Settings, "Settings", "MailBoxOutputSize", true, out mailBoxOutputSize))
            {
                slave.SettingsData.Settings.MailBoxOutputSize = mailBoxOutputSize;
                slave.SettingsData.Write(slave.SettingsData.Settings);
            }

            uint mailBoxInputSize;
            if (ReadValueAsHexInt(slaveNode, slaveNode.Settings, "Settings", "MailBoxInputSize", true, out mailBoxInputSize))
            {
                slave.SettingsData.Settings.MailBoxInputSize = mailBoxInputSize;
                slave.SettingsData.Write(slave.SettingsData.Settings);
            }

            return true;
        }
        /// <summary>
        /// Runs only with engine-wide XML slave support and when the slave supports it. Settings
        /// entries need Name and SubName, with Value defaulting to empty text; Inputs and Outputs
        /// add variables to the first virtual PDO of the matching direction.
        /// </summary>
        private bool ParseTypeSpecificParameters(EcEniSlave slave, EcEbiSlave slaveNode)
        {
            if (!EcEniEngineDefaults.EnableXmlSlaveSupport) return true;
            if (!slave.XmlSlaveData.IsSupported) return true;

            // Update dependency
            slave.Device.VerifyUpdateDependencies(false);

            // Apply 'TypeSpecific/Settings' elements            
            var entryIdx = 0;
            if (slaveNode.TypeSpecific.Settings.Count > 0)
            {
                foreach (var dict in slaveNode.TypeSpecific.Settings)
                {
                    string entryName;
                    if (!ReadValue(slaveNode, dict, "TypeSpecific/Settings", "Name", false, out entryName)) return false;
                    string subEntryName;
                    if (!ReadValue(slaveNode, dict, "TypeSpecific/Settings", "SubName", false, out subEntryName)) return false;
                    string value;
                    if (!ReadValue(slaveNode, dict, "TypeSpecific/Settings", "Value", true, out value))
                    {
                        value = "";
                    }

                    // Entry and sub-entry names are compared case-sensitively with Equals, and the
                    // first match is used.
                    var entry = slave.XmlSlaveData.Entries.FirstOrDefault(e => e.Name.Equals(entryName));
                    if (entry == null)
                    {
                        LogError(String.Format("Slave PhysAddr={0}: Name of type specific setting not found TypeSpecific/Settings[{1}]", slave.Address, entryIdx));
                        return false;
                    }
                    var subEntry = entry.SubEntries.FirstOrDefault(e => e.Name.Equals(subEntryName));
                    if (subEntry == null)
                    {
                        LogError(String.Format("Slave PhysAddr={0}: SubName of type specific setting not found TypeSpecific/Settings[{1}]", slave.Address, entryIdx));
                        return false;
                    }
                    slave.XmlSlaveData.Write(subEntry, value);
                    slave.Device.VerifyUpdateDependencies(false);
                    entryIdx++;                
                }        
            }
            if (entryIdx > 0) slave.Device.VerifyUpdateDependencies(false);
            
            // Apply 'TypeSpecific/Inputs' elements
            entryIdx = 0;
            // The PDO must have Virtual set to true; without such a PDO every Inputs entry is
            // ignored without a message.
            var pdoInput = slave.PdosData.Pdos.FirstOrDefault(p => !p.IsOutput && p.Virtual.HasValue && p.Virtual.Value);
            if (pdoInput != null)
            {
                foreach (var dict in slaveNode.TypeSpecific.Inputs)
                {
                    string varName;
                    if (!ReadValue(slaveNode, dict, "TypeSpecific/Inputs", "Name", false, out varName)) return false;
                    string typeName;
                    if (!ReadValue(slaveNode, dict, "TypeSpecific/Inputs", "Type", false, out typeName)) return false;

                    EcEniSlaveCoe.OdDataType type = null;
                    var dataTypes = slave.XmlSlaveData.GetDataTypes();
                    foreach (var dataType in dataTypes)
                    {
                        if (dataType.Name.Equals(typeName))
                        {
                            type = dataType;
                            break;
                        }
                    }
                    if (type == null)
                    {
                        LogError(String.Format("Slave PhysAddr={0}: Type specific data type not found TypeSpecific/Inputs[{1}]", slave.Address, entryIdx));
                        return false;
                    }
                    // The PDO is looked up again for each entry; if it is gone the entry is
                    // skipped without being counted.
                    var pdo = slave.PdosData.Pdos.FirstOrDefault(p => !p.IsOutput && p.Index == pdoInput.Index);
                    if (pdo == null)
                    {
                        continue;
                    }

                    // The variable takes its type name and bit size from the matched data type.
                    slave.VariablesData.AddVariable(pdo, varName, type.Name, type.BitSize, 0);
                    slave.Device.VerifyUpdateDependencies(false);
                    entryIdx++;                
                }
            }
            if (entryIdx > 0) slave.Device.VerifyUpdateDependencies(false);            
            
            // Apply 'TypeSpecific/Outputs' elements
            entryIdx = 0;
            var pdoOutput = slave.PdosData.Pdos.FirstOrDefault(p => p.IsOutput && p.Virtual.HasValue && p.Virtual.Value);
            if (pdoOutput != null)
            {
                foreach (var dict in slaveNode.TypeSpecific.Outputs)
                {
                    string varName;
                    if (!ReadValue(slaveNode, dict, "TypeSpecific/Outputs", "Name", false, out varName)) return false;
                    string type;
                    if (!ReadValue(slaveNode, dict, "TypeSpecific/Outputs", "Type", false, out type)) return false;

                    var dataType = slave.XmlSlaveData.GetDataTypes().FirstOrDefault(d => d.Name.Equals(type));
                    if (dataType == null)
                    {
                        LogError(String.Format("Slave PhysAddr={0}: Type specific data type not found TypeSpecific/Outputs[{1}]", slave.Address, entryIdx));
                        return false;
                    }
                    var pdo = slave.PdosData.Pdos.FirstOrDefault(p => p.IsOutput && p.Index == pdoOutput.Index);
                    if (pdo == null)
                    {
                        continue;
                    }

                    slave.VariablesData.AddVariable(pdo, varName, dataType.Name, dataType.BitSize, 0);
                    slave.Device.VerifyUpdateDependencies(false);
                    entryIdx++;                
                }
            }
            if (entryIdx > 0) slave.Device.VerifyUpdateDependencies(false);

            return true;
        }
        /// <summary>
        /// Base of all Read* helpers. A missing key gives false and a null value, with a message
        /// only when the attribute is required; the message carries the station address, the path
        /// and the key's position. A present key returns its text as is, even when empty.
        /// </summary>
        private static bool ReadValue(EcEbiSlave slave, Dictionary<string, string> dictionary, string path, string name, bool optional, out string val)
        {
            val = null;
            if (!dictionary.ContainsKey(name))
            {
                if (!optional)
                {
                    LogError(String.Format("Slave PhysAddr={0}: Attribute not found [{1}][{2}]@{3}", slave.StationAddress, path, DictionaryIndexOf(dictionary, name), name));
                }
                return false;
            }
            val = dictionary[name];
            return true;
        }
        /// <summary>
        /// A parse result of uint.MaxValue means bad format: false, with a message only when
        /// required. Text that parses to exactly 0xFFFFFFFF is therefore rejected as well.
        /// </summary>
        private static bool ReadValueAsHexInt(EcEbiSlave slave, Dictionary<string, string> dictionary, string path, string name, bool optional, out uint val)
        {
            val = 0;
            string strVal;
            if (ReadValue(slave, dictionary, path, name, optional, out strVal)) 
            {
                val = ParseHexInt(strVal);
                if (val == uint.MaxValue)
                {
                    if (!optional)
                    {
                        LogError(String.Format("Slave PhysAddr={0}: Wrong format for attribute [{1}][{2}]@{3}", slave.StationAddress, path, DictionaryIndexOf(dictionary, name), name));
                    }
                    return false;
                }
                return true;
            }
            return false;
        }
        private static bool ReadValueAsHexIntB(EcEbiSlave slave, Dictionary<string, string> dictionary, string path, string name, bool optional, out uint val)
        {
            val = 0;
            string strVal;
            if (ReadValue(slave, dictionary, path, name, optional, out strVal))
            {
                var xVal = EcXmlUtility.ParseHexIntB(strVal);
                if (xVal == null)
                {
                    if (!optional)
                    {
                        LogError(String.Format("Slave PhysAddr={0}: Wrong format for attribute [{1}][{2}]@{3}", slave.StationAddress, path, DictionaryIndexOf(dictionary, name), name));
                    }
                    return false;
                }
                val = xVal.Value;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Any present text goes through ParseBoolean and counts as success; only a missing key
        /// returns false.
        /// </summary>
        private static bool ReadValueAsBoolean(EcEbiSlave slave, Dictionary<string, string> dictionary, string path, string name, bool optional, out bool val)
        {
            val = false;
            string strVal;
            if (ReadValue(slave, dictionary, path, name, optional, out strVal))
            {
                val = ParseBoolean(strVal);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Position of the key in the dictionary's enumeration order, used in messages; an absent
        /// key gives 0, the same as the first key.
        /// </summary>
        private static int DictionaryIndexOf(Dictionary<string, string> dictionary, string name)
        {
            int i = 0;
            foreach (var keyValuePair in dictionary)
            {
                if (keyValuePair.Key.Equals(name)) return i;
                i++;
            }
            return 0;
        }
        /// <summary>
        /// Applies the master settings to the device already held by eniFile; a null masterNode
        /// returns it unchanged. Order: name, cycle time, DC, cyclic tasks and SettingsUpdate, then
        /// master sync units, which are written once at the end.
        /// </summary>
        private EcEniDevice CreateDevice(EcEniFile eniFile, EcEbiDevice masterNode)
        {
            var device = eniFile.Device;
            if (masterNode == null) return device;
            device.Name = masterNode.Name;     
            device.SettingsData.CycleTimeUs = masterNode.CycleTimeUs;
            if (masterNode.DcInfo != null)
            {
                // Only the exact texts "BusShift", "MasterShift" and "ExternalSync" change the
                // mode; other text logs a warning and keeps the current mode, and an empty value
                // is skipped silently. SyncWindowMonitoring and SystemTime64Bit are copied
                // whenever DcInfo is present.
                if (!String.IsNullOrEmpty(masterNode.DcInfo.DcMode))
                {
                    if (masterNode.DcInfo.DcMode.Equals("BusShift")) 
                        device.SettingsData.DcMode = EcEniDevice.SettingsDcMode.EDcModeBusShift;
                    else if (masterNode.DcInfo.DcMode.Equals("MasterShift")) 
                        device.SettingsData.DcMode = EcEniDevice.SettingsDcMode.EDcModeMasterShift;
                    else if (masterNode.DcInfo.DcMode.Equals("ExternalSync")) 
                        device.SettingsData.DcMode = EcEniDevice.SettingsDcMode.EDcModeExternalSync;
                    else
                    {
                        Logger.LogWarn("Wrong format for attribute Master/Dc@Mode. Using default mode");                        
                    }
                }
                device.SettingsData.SyncWindowMonitoring = masterNode.DcInfo.SyncWindowMonitoring;
                device.SettingsData.SystemTime64Bit = masterNode.DcInfo.SystemTime64Bit;
            }
            foreach (var cyclicTask in masterNode.CyclicTasks)
            {
                if (!cyclicTask.ContainsKey("TaskId"))
                {
                    Logger.LogError(String.Format("Master: TaskId not found for CyclicTask[{0}]", masterNode.CyclicTasks.IndexOf(cyclicTask)));
                    continue;
                }                
                if (cyclicTask.ContainsKey("SlaveSyncUnits") && cyclicTask["SlaveSyncUnits"].Length > 0)
                {
                    Logger.LogWarn(String.Format("Master: Deprecated tag 'SlaveSyncUnits' found for CyclicTask[{0}]. Please use 'SyncUnitPairs'.", masterNode.CyclicTasks.IndexOf(cyclicTask)));
                }
                // TaskId is compared as text, so only "0" refers to the first existing cyclic
                // task, whose comment is the only thing changed; "00" would add a new task
                // instead. This branch needs at least one task in CyclicTasks.
                if (cyclicTask["TaskId"].Equals("0"))
                {
                    if (cyclicTask.ContainsKey("Comment"))
                    {
                        device.SettingsData.CyclicTasks[0].Comment = cyclicTask["Comment"];
                    }
                }
                else
                {
                    // Other ids are appended as new tasks keeping the id text; repeated ids are
                    // not checked.
                    var newCyclicTask = new EcEniDevice.Settings.CyclicTask {TaskId = cyclicTask["TaskId"]};
                    if (cyclicTask.ContainsKey("CycleTime")) newCyclicTask.CycleTime = ParseUint(cyclicTask["CycleTime"]);
                    if (cyclicTask.ContainsKey("Comment")) newCyclicTask.Comment = cyclicTask["Comment"];
                    device.SettingsData.CyclicTasks.Add(newCyclicTask);
                }
            }
            // SettingsUpdate runs before the sync units, so their TaskId check below sees the
            // tasks added above.
            device.SettingsUpdate(device.SettingsData);

            // Add MasterSyncUnits
            foreach (var masterSyncUnit in masterNode.MasterSyncUnits)
            {
                if (!masterSyncUnit.ContainsKey("MsuId"))
                {
                    Logger.LogError(String.Format("Master: MsuId not found for MasterSyncUnit[{0}]", masterNode.MasterSyncUnits.IndexOf(masterSyncUnit)));
                    continue;
                }
                // A given TaskId must equal the id text of an existing cyclic task.
                if (masterSyncUnit.ContainsKey("TaskId") && device.SettingsData.CyclicTasks.All(t => !t.TaskId.Equals(masterSyncUnit["TaskId"])))
                {
                    Logger.LogError(String.Format("Master: TaskId not found for MasterSyncUnit[{0}]", masterNode.MasterSyncUnits.IndexOf(masterSyncUnit)));
                    continue;
                }

                // If MSU already exists update it
                if (masterSyncUnit.ContainsKey("MsuId"))
                {
                    // An MSU with an id that already exists only has its name updated, and only
                    // when Name is given.
                    var epu = device.CyclicTasksData.MasterSyncUnits.FirstOrDefault(t => t.SyncUnitId == ParseUint(masterSyncUnit["MsuId"]));
                    if (epu != null)
                    {
                        if (masterSyncUnit.ContainsKey("Name")) epu.Name = masterSyncUnit["Name"];                   
                        continue;
                    }
                }

                // Add new MSU
                ushort syncUnitId = (ushort)ParseUint(masterSyncUnit["MsuId"]);
                // The id is cut to 16 bits, so 70000 becomes 4464. Without overrides the new MSU
                // uses the first cyclic task and the name "MasterSyncUnit <id>".
                var newMasterSyncUnit = new EcEniDeviceCyclicTasks.MasterSyncUnit
                {
                    SyncUnitId = syncUnitId,
                    TaskId = device.SettingsData.CyclicTasks[0].TaskId,
                    Name = string.Format("MasterSyncUnit {0}", syncUnitId)
                };      
                // Override TaskId if anything was read, differing from the default..
                if (masterSyncUnit.ContainsKey("TaskId"))  newMasterSyncUnit.TaskId = masterSyncUnit["TaskId"];    
                // Override name if anything was read, differing from the default
                if (masterSyncUnit.ContainsKey("Name")) newMasterSyncUnit.Name = masterSyncUnit["Name"];                
                // Add fixed offsets
                if (masterSyncUnit.ContainsKey("InputOffset") && masterSyncUnit.ContainsKey("OutputOffset"))
                {
                    // Fixed offsets are used only when both InputOffset and OutputOffset are
                    // given.
                    newMasterSyncUnit.UseFixedOffsets = true;
                    newMasterSyncUnit.InputOffset = ParseUint(masterSyncUnit["InputOffset"]);
                    newMasterSyncUnit.OutputOffset = ParseUint(masterSyncUnit["OutputOffset"]);
                }
                device.CyclicTasksData.MasterSyncUnits.Add(newMasterSyncUnit);
            }
            // The sync unit data is written once, also when no MSU entry was configured.
            device.CyclicTasksData.Write(device.CyclicTasksData.MasterSyncUnits, device.CyclicTasksData.SyncUnitPairs);

            return device;
        }
        /// <summary>
        /// Prefixes the message with the slave address and writes it to the global logger.
        /// </summary>
        private static void LogSlaveError(EcEniSlave slave, string errStr)
        {
            var logger = LogManager.GlobalLogger;
            logger.LogError(String.Format("Slave PhysAddr={0}: {1}", slave.Address, errStr));
        }
        public static void LogError(string message)
        {
            var logger = LogManager.GlobalLogger;
            logger.LogError(message);
        }
        public static void LogWarn(string message)
        {
            var logger = LogManager.GlobalLogger;
            logger.LogWarn(message);
        }
        /// <summary>
        /// Thin public wrappers around EcXmlUtility, so the Read* helpers and callers share one
        /// parsing rule.
        /// </summary>
        public static uint ParseHexInt(string str)
        {
            return EcXmlUtility.ParseHexInt(str);
        }
        public static uint ParseUint(string str)
        {
            return EcXmlUtility.ParseUint(str);
        }
        public static bool ParseBoolean(string str)
        {
            return EcXmlUtility.ParseBoolean(str);
        }
        public static string FixPlatformPath(string path)
        {
            return EcXmlUtility.FixPlatformPath(path);
        }

        #endregion
    }
}
