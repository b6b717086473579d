using System;
using System.Collections.Generic;
using System.Linq;
using EcResources;

namespace EcEniEngine
{
    /// <summary>
    /// Generates an EniBuilder config from a device by comparing its slaves against slaves in default state.
    /// </summary>
    class EcEniBuilderConfigGenerator
    {
        /// <summary>
        /// Keeps track of the internal compare mode of pdo- and pdo entry lists.
        /// </summary>
        private enum EMode
        {
            EAdd = 0,
            ERemove = 1,
            EEdit = 2
        }

        private EcEniEngineApp _appInstance;
        private readonly EcEniBuilderConfig _config;

        private EcEniBuilderConfigGenerator()
        {
            _config = new EcEniBuilderConfig();
        }

        /// <summary>
        /// Generates an EniBuilder config to be injected in the ENI-Builder for further processing.
        /// </summary>
        /// <param name="device">Device, containing the original data from which to generate the EniBuilder config.</param>
        /// <returns>EniBuilder config.</returns>
        public static EcEniBuilderConfig Generate(EcEniDevice device)
        {
            if (EcResources.Logger.InternalError.Assert(device != null, "Generate: device is null!"))
                return null;
            EcEniBuilderConfigGenerator generator = new EcEniBuilderConfigGenerator();
            return generator.GenerateEniBuilderConfig(device);
        }

        /// <summary>
        /// Generates an EniBuilder config to be injected in the ENI-Builder for further processing.
        /// </summary>
        /// <param name="device">Device, containing the original data from which to generate the EniBuilder config.</param>
        /// <returns>EniBuilder config.</returns>
        private EcEniBuilderConfig GenerateEniBuilderConfig(EcEniDevice device)
        {
            _appInstance = device.AppInstance.EniEngine;
            try
            {
                GenerateEniBuilderConfigInt(device);
                return _config;
            }
            catch (Exception ex)
            {
                _appInstance.Notify(EcEniEngineCode.EDebug, ex);
                return null;
            }
        }

        /// <summary>
        /// Generates an EniBuilder config to be injected in the ENI-Builder for further processing.
        /// </summary>
        /// <param name="device">Device, containing the original data from which to generate the EniBuilder config.</param>
        private void GenerateEniBuilderConfigInt(EcEniDevice device)
        {
            _config.EniFileName = "eni.xml";
            EcConfigDeviceSettings settings = device.ConfigDevice.Settings;
            
            _config.Device.Name = device.ConfigDevice.Description;
            _config.Device.CycleTimeUs = settings.CycleTimeUs;

            //DC
            EcConfigDeviceDcSettings dc = settings.Dc;
            _config.Device.DcInfo.DcMode = EcConfigDeviceDcSettings.EcDcModeHelper.GetName(dc.DcMode);
            _config.Device.DcInfo.SyncWindowMonitoring = dc.SyncWindowMonitoring;
            _config.Device.DcInfo.SystemTime64Bit = dc.SystemTime64Bit;

            //Groups
            foreach (EcEniDevice.GroupMember grp in device.Groups)
            {
                String memberList = grp.HeadSlave.Address.ToString();
                foreach (EcEniSlave gs in grp.Slaves)
                    memberList += ";" + gs.Address;

                Dictionary<String, String> groupAttributes = new Dictionary<string, string>();
                groupAttributes["Name"] = grp.Name;
                groupAttributes["TaskId"] = grp.TaskId.ToString();
                groupAttributes["Members"] = memberList;

                if(grp.PinGroup)
                {
                    if(grp.UseSeparateInOutOffset)
                    {
                        groupAttributes["PinInputOffset"] = grp.PdiInOffset.ToString();
                        groupAttributes["PinOutputOffset"] = grp.PdiOutOffset.ToString();
                    }
                    else
                    {
                        groupAttributes["PinInputOffset"] = grp.PdiOffset.ToString();
                        groupAttributes["PinOutputOffset"] = grp.PdiOffset.ToString();
                    }
                }
                if(grp.HcIdentificationValue != null)
                    groupAttributes["HcIdentificationValue"] = grp.HcIdentificationValue.ToString();

                _config.Device.Groups.Add(groupAttributes);
            }

            //CycTasks
            foreach (EcConfigDeviceCyclicTask task in settings.CyclicTasks)
            {
                int index = settings.CyclicTasks.IndexOf(task);
                Dictionary<string, string> taskAttributes = new Dictionary<string, string>();
                taskAttributes["TaskId"] = index.ToString();
                if(index == 0)
                {
                    taskAttributes["Comment"] = task.Comment;
                    //cycle time still zero => disable first cyclic task
                    if (settings.CyclicTasks.Count == 1 && task.Comment.Equals("Task 0"))
                        continue;
                }
                else
                {
                    taskAttributes["CycleTime"] = task.CycleTime.ToString();
                    taskAttributes["Comment"] = task.Comment;
                }
                _config.Device.CyclicTasks.Add(taskAttributes);
            }

            //MSU
            foreach (EcConfigDeviceMasterSyncUnit msu in settings.MasterSyncUnits)
            {
                Dictionary<String, String> msuAttributes = new Dictionary<string, string>();
                msuAttributes["MsuId"] = msu.SyncUnitId.ToString();
                msuAttributes["TaskId"] = msu.TaskId;
                msuAttributes["Name"] = msu.Name;
                if(msu.UseFixedOffsets)
                {
                    msuAttributes["InputOffset"] = msu.InputOffset.ToString();
                    msuAttributes["OutputOffset"] = msu.OutputOffset.ToString();
                }
                _config.Device.MasterSyncUnits.Add(msuAttributes);
            }

            //SUP
            foreach (EcConfigDeviceSyncUnitPair sup in settings.SyncUnitPairs)
            {
                if(sup.SyncUnit < 1000)
                    continue;   //these are MSU SUs
                Dictionary<String, String> supAttributes = new Dictionary<string, string>();
                supAttributes["MsuId"] = sup.SyncUnit.ToString();
                supAttributes["PhysAddr"] = sup.SlaveAddress.ToString();
                supAttributes["SlaveSu"] = sup.SlaveSu.ToString();
                _config.Device.SyncUnitPairs.Add(supAttributes);
            }

            //slaves
            foreach (EcEniSlave slave in device.SlavesInBusOrder)
            {
                EcEbiSlave ebiSlave = CreateSlave(slave);
                if(ebiSlave == null)
                    continue;
                _config.Slaves.Add(ebiSlave);
            }
        }

        /// <summary>
        /// Creates an EniBuilder slave from an orignal slave object.
        /// </summary>
        /// <param name="slave">Original slave object.</param>
        /// <returns>EniBuilder slave object</returns>
        private EcEbiSlave CreateSlave(EcEniSlave slave)
        {
            String name = slave.SlaveConfig.Settings.CustomName;
            uint physAddr = slave.SlaveConfig.Settings.PhysAddr;
            String comment = "Slave " + physAddr + " (" + slave.SlaveConfig.Information.Name + ")";
            uint productCode = slave.SlaveConfig.Information.ProductCode;
            uint revisionNo = slave.SlaveConfig.Information.RevisionNo ?? 0U;
            EcEbiSlave ebiSlave = new EcEbiSlave {Name = name, StationAddress = (ushort) physAddr, Comment = comment, VendorId = slave.SlaveConfig.Id.VendorId, ProductCode = productCode, RevisionNo = revisionNo };

            //previous port
            if (slave.SlaveConfig.Settings.HasPreviousPort)
            {
                EcConfigPortConnection pp = slave.SlaveConfig.Settings.PreviousPort;
                ebiSlave.PreviousPort = new EcEbiSlave.SlavePreviousPort { PhysAddr = pp.PhysAddr, Port = EcPortNumberHelper.GetName(pp.Port) };
            }

            //DC-Info
            EcInfoDc dcInfo = slave.SlaveConfig.Information.Dc;
            if (dcInfo != null && slave.SlaveConfig.Information.DcSupported && dcInfo.DcEnabled())
            {
                ebiSlave.DcInfo = new EcEbiSlave.SlaveDcInfo { OperationMode = dcInfo.SelectedOpMode.Name };
            }

            //for comparison -> create default object
            EcEniDevice orgEniDevice = new EcEniDevice(slave.Device.AppInstance, null);
            EcEniSlave orgSlave = EcEniSlave.CreateSlave(orgEniDevice, slave.SlaveConfig.Id.VendorId, productCode, slave.SlaveConfig.Information.RevisionNo ?? 0, false);
            if (orgSlave == null || !orgSlave.IsEsiInfoValid)
                return null;    //this happens when a slave can be added but is not available in ESI
            orgEniDevice.AddSlave(orgSlave, false);
            orgEniDevice.VerifyUpdateDependencies(false);
            orgSlave = orgEniDevice.Slaves.FirstOrDefault(s => s.Address == orgSlave.Address);
            if(orgSlave == null)
                return null;

            //first clear all mdp data and build it up!
            WriteMdps(ebiSlave, slave, orgSlave);

            if (slave.IsSupported(EcEniSlave.EFeature.EMdp))
            {
                //clear slots here... seems to be tidy...
                foreach (EcEniSlaveMdp.SlotModule mdp in slave.MdpData.SlotModulePairs)
                {
                    EcEniSlaveMdp.Slot slot = orgSlave.MdpData.FindSlot(mdp.Slot.Nr);
                    if(slot == null)
                        continue;
                    if(!slot.IsModuleAssigned)
                        continue;
                    orgSlave.MdpData.ClearSlot(slot, null, false);
                }
                orgSlave.Device.VerifyUpdateDependencies(false);

                //cleared, now apply
                foreach (EcEniSlaveMdp.SlotModule mdp in slave.MdpData.SlotModulePairs)
                {
                    EcEniSlaveMdp.Slot slot = orgSlave.MdpData.FindSlot(mdp.Slot.Nr);
                    EcEniSlaveMdp.ModuleEntry module = orgSlave.MdpData.FindModuleEntry(mdp.ModuleEntry.ModuleIdent);
                    if(slot == null || module == null)
                        continue;
                    orgSlave.MdpData.ApplySlotAndMoveSubsequentAssignments(slot, module, null);
                    orgSlave.MdpData.SetCustomModuleName(slot, mdp.Name);
                }
                orgSlave.Device.VerifyUpdateDependencies(false);
            }
            WritePdos(ebiSlave, slave, orgSlave);
            WritePdoEntries(ebiSlave, slave, orgSlave);
            WritePdoExclude(ebiSlave, slave, orgSlave);
            WriteInitCmds(ebiSlave, slave, orgSlave);
            WriteSoeInitCmds(ebiSlave, slave, orgSlave);
            WriteCopyLink(ebiSlave, slave);
            WriteEoe(ebiSlave, slave);
            WriteSettings(ebiSlave, slave, orgSlave);
            WriteTypeSpecific(ebiSlave, slave, orgSlave);
            return ebiSlave;
        }

        /// <summary>
        /// Writes slave2Copylinks to be consumed by EniBuilder.
        /// </summary>
        /// <param name="ebiSlave">EniBuilder slave to write data into.</param>
        /// <param name="slave">Original slave.</param>
        private void WriteCopyLink(EcEbiSlave ebiSlave, EcEniSlave slave)
        {
            foreach (EcConfigSlaveToSlaveCopyLink copyLink in slave.SlaveConfig.Settings.SlaveToSlaveCopyLinks)
            {
                Dictionary<string, string> attribs = new Dictionary<string, string>
                {
                    {"PhysAddr", String.Format("{0}", copyLink.DstSlavePhysAddr)},
                    {"BitSize", String.Format("{0}", copyLink.BitSize)},
                    {"SrcBitOffs", String.Format("{0}", copyLink.SrcBitOffs)},
                    {"DstBitOffs", String.Format("{0}", copyLink.DstBitOffs)}
                };
                ebiSlave.CopyLinks.DataToAdd.Add(attribs);
            }
        }

        /// <summary>
        /// Writes eoe parameters to be consumed by EniBuilder.
        /// </summary>
        /// <param name="ebiSlave">EniBuilder slave to write data into.</param>
        /// <param name="slave">Original slave.</param>
        private void WriteEoe(EcEbiSlave ebiSlave, EcEniSlave slave)
        {
            if (slave.SlaveConfig.Information.Mailbox == null)
                return;
            if (slave.SlaveConfig.Information.Mailbox.EoE == null)
                return;

            EcInfoMailboxEoE eoe = slave.SlaveConfig.Information.Mailbox.EoE;
            ebiSlave.Eoe.Add("Enable", (eoe.VirtualSwitchPortEnabled ? "True" : "False"));
            ebiSlave.Eoe.Add("VirtualMacAddress", (!eoe.UserdefinedMacAddress ? "Auto" : EcEoEHelper.MacAddressToString(eoe.MacAddress)));
            ebiSlave.Eoe.Add("TimeStampRequested", (eoe.TimeStampSupported ? "True" : "False"));
            ebiSlave.Eoe.Add("PortMode", (eoe.IpAddressAssigned ? "True" : "False"));
            ebiSlave.Eoe.Add("OverwriteIpSettings", (eoe.EoESetIpRequest ? "True" : "False"));
            if (eoe.IpAddress != null)
                ebiSlave.Eoe.Add("IpAddress", eoe.IpAddress.ToString());
            if (eoe.SubnetMask != null)
                ebiSlave.Eoe.Add("SubnetMask", eoe.SubnetMask.ToString());
            if (eoe.DefaultGateway != null)
                ebiSlave.Eoe.Add("DefaultGateway", eoe.DefaultGateway.ToString());
            if (eoe.DnsServerIpAddress != null)
                ebiSlave.Eoe.Add("DnsServer", eoe.DnsServerIpAddress.ToString());
            if (!String.IsNullOrEmpty(eoe.DnsName))
                ebiSlave.Eoe.Add("DnsName", eoe.DnsName);
        }

        /// <summary>
        /// Writes settings and options to be considered by EniBuilder.
        /// </summary>
        /// <param name="ebiSlave">EniBuilder slave to write data into.</param>
        /// <param name="slave">Original slave.</param>
        /// <param name="orgSlave">The comparing slave in default state.</param>
        private void WriteSettings(EcEbiSlave ebiSlave, EcEniSlave slave, EcEniSlave orgSlave)
        {
            if (slave.IsSupported(EcEniSlave.EFeature.EChangeProcessDataMode) && slave.VariablesData.Variables.Any(v => v.IsInput) && slave.VariablesData.Variables.Any(v => !v.IsInput))
            {
                ebiSlave.Settings.Add("DisableLRW",slave.SettingsData.Settings.UseLrdLwr ? "True" : "False");
            }
            //write the default diff stuff

            //CheckVendorId, CheckProductCode
            if (slave.SettingsData.Settings.CheckVendorId != orgSlave.SettingsData.Settings.CheckVendorId)
            {
                ebiSlave.Settings.Add("CheckVendorId", slave.SettingsData.Settings.CheckVendorId ? "True" : "False");
            }
            if (slave.SettingsData.Settings.CheckProductCode != orgSlave.SettingsData.Settings.CheckProductCode)
            {
                ebiSlave.Settings.Add("CheckProductCode", slave.SettingsData.Settings.CheckProductCode ? "True" : "False");
            }
            //CheckRevNo
            if (slave.SettingsData.Settings.CheckRevisionNo != orgSlave.SettingsData.Settings.CheckRevisionNo)
            {
                ebiSlave.Settings.Add("CheckRevisionNo", EcEniBuilderConfig.ConvertCheckType(slave.SettingsData.Settings.CheckRevisionNo));
            }
            //CheckSerNo
            if (slave.SettingsData.Settings.CheckSerialNo != orgSlave.SettingsData.Settings.CheckSerialNo)
            {
                ebiSlave.Settings.Add("CheckSerialNo", slave.SettingsData.Settings.CheckSerialNo ? "True" : "False");
            }
            //IdentificationAdo
            if (slave.SettingsData.Settings.IdentificationAdo != orgSlave.SettingsData.Settings.IdentificationAdo)
            {
                ebiSlave.Settings.Add("IdentificationAdo", String.Format("{0}", slave.SettingsData.Settings.IdentificationAdo));
            }
            //WatchdogMultiplier
            if (slave.SettingsData.Settings.WatchdogMultiplier != null && slave.SettingsData.Settings.WatchdogMultiplier != orgSlave.SettingsData.Settings.WatchdogMultiplier)
            {
                ebiSlave.Settings.Add("WatchdogMultiplier", String.Format("{0}", slave.SettingsData.Settings.WatchdogMultiplier.Value));
            }
            //PdiWatchdog
            if (slave.SettingsData.Settings.PdiWatchdog != null && slave.SettingsData.Settings.PdiWatchdog != orgSlave.SettingsData.Settings.PdiWatchdog)
            {
                ebiSlave.Settings.Add("PdiWatchdog", String.Format("{0}", slave.SettingsData.Settings.PdiWatchdog.Value));
            }
            //SmWatchdog
            if (slave.SettingsData.Settings.SmWatchdog != null && slave.SettingsData.Settings.SmWatchdog != orgSlave.SettingsData.Settings.SmWatchdog)
            {
                ebiSlave.Settings.Add("SmWatchdog", String.Format("{0}", slave.SettingsData.Settings.SmWatchdog.Value));
            }
            //PRC
            if (slave.SettingsData.Settings.ActivatedAsPotentialRefClock != orgSlave.SettingsData.Settings.ActivatedAsPotentialRefClock)
            {
                ebiSlave.Settings.Add("PotentialRefClock", (slave.SettingsData.Settings.ActivatedAsPotentialRefClock.ToString()??""));
            }
            //TimeOuts
            //MailboxAccessTimout
            if (slave.SettingsData.Settings.MailboxAccessTimout != orgSlave.SettingsData.Settings.MailboxAccessTimout)
            {
                ebiSlave.Settings.Add("MailboxAccessTimout", String.Format("{0}", slave.SettingsData.Settings.MailboxAccessTimout));
            }
            //PreopTimeout
            if (slave.SettingsData.Settings.PreopTimeout != orgSlave.SettingsData.Settings.PreopTimeout)
            {
                ebiSlave.Settings.Add("PreopTimeout", String.Format("{0}", slave.SettingsData.Settings.PreopTimeout));
            }
            //SafeopOpTimeout
            if (slave.SettingsData.Settings.SafeopOpTimeout != orgSlave.SettingsData.Settings.SafeopOpTimeout)
            {
                ebiSlave.Settings.Add("SafeopOpTimeout", String.Format("{0}", slave.SettingsData.Settings.SafeopOpTimeout));
            }
            //BackToInitTimeout
            if (slave.SettingsData.Settings.BackToInitTimeout != orgSlave.SettingsData.Settings.BackToInitTimeout)
            {
                ebiSlave.Settings.Add("BackToInitTimeout", String.Format("{0}", slave.SettingsData.Settings.BackToInitTimeout));
            }
            //BackToSafeopTimeout
            if (slave.SettingsData.Settings.BackToSafeopTimeout != orgSlave.SettingsData.Settings.BackToSafeopTimeout)
            {
                ebiSlave.Settings.Add("BackToSafeopTimeout", String.Format("{0}", slave.SettingsData.Settings.BackToSafeopTimeout));
            }
            //MailBoxOutputSize
            if (slave.SettingsData.Settings.MailBoxOutputSize != null && slave.SettingsData.Settings.MailBoxOutputSize != orgSlave.SettingsData.Settings.MailBoxOutputSize)
            {
                ebiSlave.Settings.Add("MailBoxOutputSize", String.Format("{0}", slave.SettingsData.Settings.MailBoxOutputSize.Value));
            }
            //MailBoxInputSize
            if (slave.SettingsData.Settings.MailBoxInputSize != null && slave.SettingsData.Settings.MailBoxInputSize != orgSlave.SettingsData.Settings.MailBoxInputSize)
            {
                ebiSlave.Settings.Add("MailBoxInputSize", String.Format("{0}", slave.SettingsData.Settings.MailBoxInputSize.Value));
            }
        }

        /// <summary>
        /// Writes type specific commands. Therefore all type specific entries will be reported as changed by one entry in the namespace type specific.
        /// </summary>
        /// <param name="ebiSlave">EniBuilder slave to write data into.</param>
        /// <param name="slave">Original slave.</param>
        /// <param name="orgSlave">The comparing slave in default state.</param>
        private void WriteTypeSpecific(EcEbiSlave ebiSlave, EcEniSlave slave, EcEniSlave orgSlave)
        {
            if (!EcEniEngineDefaults.EnableXmlSlaveSupport)
                return;
            if (!slave.XmlSlaveData.IsSupported)
                return;
            if (!slave.XmlSlaveData.IsActivated)
                return;

            for (int i = 0; i < slave.XmlSlaveData.Entries.Count; i++)
            {
                EcEniSlaveXml.Entry selEntry = slave.XmlSlaveData.Entries[i];
                EcEniSlaveXml.Entry orgEntry = orgSlave.XmlSlaveData.Entries.Count > i ? orgSlave.XmlSlaveData.Entries[i] : null;
                for (int j = 0; j < selEntry.SubEntries.Count; j++)
                {
                    EcEniSlaveXml.SubEntry selSubEntry = selEntry.SubEntries[j];
                    if(selSubEntry.ReadOnly)
                        continue;
                    if(orgEntry == null || !selSubEntry.ValueAsString.Equals(orgEntry.SubEntries[j].ValueAsString))
                    {
                        Dictionary<string, string> attribs = new Dictionary<string, string>();
                        attribs.Add("Name", selEntry.Name);
                        attribs.Add("SubName", selSubEntry.Name);
                        attribs.Add("Value",selSubEntry.ValueAsString);
                        ebiSlave.TypeSpecific.Settings.Add(attribs);
                    }
                }
            }
            List<EcEniSlaveCoe.OdDataType> dataTypes = slave.XmlSlaveData.GetDataTypes();

            //inputs/outputs
            foreach (EcEniSlaveVariables.Variable variable in slave.VariablesData.Variables)
            {
                //ignore align entry...
                if (variable.IsAlignmentEntry)
                    continue;

                EcEniSlavePdo.Pdo changedPdo = orgSlave.PdosData.Pdos.FirstOrDefault(p => p.IsOutput == variable.Pdo.IsOutput && p.Index == variable.Pdo.Index);
                if(changedPdo != null)
                    continue;   //slot assignment should be changed, too
                //search data type
                EcEniSlaveCoe.OdDataType odDataType = dataTypes.FirstOrDefault(d => d.BitSize == variable.Size && d.Name.Equals(variable.DataType));
                if(odDataType == null)
                    continue;
                Dictionary<string, string> attribs = new Dictionary<string, string>();
                attribs.Add("Name", variable.Name);
                attribs.Add("Type", odDataType.Name);

                if (variable.IsInput)
                    ebiSlave.TypeSpecific.Inputs.Add(attribs);
                else
                    ebiSlave.TypeSpecific.Outputs.Add(attribs);
            }
        }

        /// <summary>
        /// This method reports the changed mdp configuration. May be done by appending, changing and removing modules.
        /// </summary>
        /// <param name="ebiSlave">EniBuilder slave to write data into.</param>
        /// <param name="slave">Original slave.</param>
        /// <param name="orgSlave">The comparing slave in default state.</param>
        private void WriteMdps(EcEbiSlave ebiSlave, EcEniSlave slave, EcEniSlave orgSlave)
        {
            if (!slave.SlaveConfig.Information.MdpSupported ||slave.SlaveConfig.Information.Slots == null || slave.SlaveConfig.Information.Modules == null)
                return;
            
            EcConfigSlotModulePairList selPairList = slave.SlaveConfig.Settings.SlotModulePairs;
            EcConfigSlotModulePairList orgPairList = orgSlave.SlaveConfig.Settings.SlotModulePairs;

            List<EcConfigSlotModulePair> diffPairList = new List<EcConfigSlotModulePair>();
            CompareSlotModulePairs(selPairList, orgPairList, false, diffPairList);

            List<EcConfigSlotModulePair> diffPairListEdit = new List<EcConfigSlotModulePair>();
            CompareSlotModulePairs(orgPairList, selPairList, true, diffPairListEdit);

            List<EcConfigSlotModulePair> diffPairListRemove = new List<EcConfigSlotModulePair>();
            CompareSlotModulePairs(orgPairList, selPairList, false, diffPairListRemove);

            foreach (EcConfigSlotModulePair pair in diffPairList)
            {
                Dictionary<string,string> attribs = new Dictionary<string, string>();
                attribs.Add("SlotNr", String.Format("{0}", pair.UsedSlotNumber));
                attribs.Add("ModuleIdent", String.Format("#x{0:x}", pair.Module.ModuleIdent));
                if (!pair.CustomModuleName.StartsWith("Module "))
                    attribs.Add("Name", pair.CustomModuleName);
                ebiSlave.Mdp.DataToAdd.Add(attribs);
            }
            foreach (EcConfigSlotModulePair pair in diffPairListEdit)
            {
                if(pair.CustomModuleName.StartsWith("Module "))
                    continue;
                Dictionary<string, string> attribs = new Dictionary<string, string>();
                attribs.Add("SlotNr", String.Format("{0}", pair.UsedSlotNumber));
                attribs.Add("Name", pair.CustomModuleName);
                ebiSlave.Mdp.DataToEdit.Add(attribs);
            }
            foreach (EcConfigSlotModulePair pair in diffPairListRemove)
            {
                Dictionary<string, string> attribs = new Dictionary<string, string>();
                attribs.Add("SlotNr", String.Format("{0}", pair.UsedSlotNumber));
                ebiSlave.Mdp.DataToRemove.Add(attribs);
            }
        }

        /// <summary>
        /// This method reports the changed init commands list.
        /// </summary>
        /// <param name="ebiSlave">EniBuilder slave to write data into.</param>
        /// <param name="slave">Original slave.</param>
        /// <param name="orgSlave">The comparing slave in default state.</param>
        private void WriteInitCmds(EcEbiSlave ebiSlave, EcEniSlave slave, EcEniSlave orgSlave)
        {
            if(EcEniEngineDefaults.EnableXmlSlaveSupport && slave.XmlSlaveData.IsSupported && slave.XmlSlaveData.IsActivated)
                return;
            if (slave.SlaveConfig.Dependency.Mailbox == null || slave.SlaveConfig.Dependency.Mailbox.CoE == null || slave.SlaveConfig.Dependency.Mailbox.CoE.CoEInitCommands == null)
                return;
            if(orgSlave.SlaveConfig.Information.Mailbox == null || orgSlave.SlaveConfig.Information.Mailbox.CoE == null || orgSlave.SlaveConfig.Information.Mailbox.CoE.CoEInitCommands == null)
                return;

            List<EcDependencyCoEInitCommand> selList = slave.SlaveConfig.Dependency.Mailbox.CoE.CoEInitCommands;
            List<EcDependencyCoEInitCommand> orgList = orgSlave.SlaveConfig.Dependency.Mailbox.CoE.CoEInitCommands;

            List<EcDependencyCoEInitCommand> diffList = new List<EcDependencyCoEInitCommand>();
            CompareInitCmdList(selList, orgList, diffList);

            List<EcDependencyCoEInitCommand> removeList = new List<EcDependencyCoEInitCommand>();
            CompareInitCmdList(orgList, selList, removeList);

            List<EcDependencyCoEInitCommand> diffListEdit = new List<EcDependencyCoEInitCommand>();
            CompareInitCmdListForEdit(orgList, selList, diffListEdit);
            
            //diff:
            foreach (EcDependencyCoEInitCommand initCmd in diffList)
            {
                Dictionary<string, string> attribs = new Dictionary<string, string>();
                attribs.Add("Index", String.Format("#x{0:x}", initCmd.Information.Index));
                attribs.Add("SubIndex", String.Format("{0}", initCmd.Information.SubIndex));
                attribs.Add("Ccs", String.Format("{0}", initCmd.Information.Ccs));
                attribs.Add("CompleteAccess", String.Format("{0}", initCmd.Information.CompleteAccess));
                string tmp = "";
                foreach (EcTransitionType trs in initCmd.Information.Transition)
                {
                    tmp += EcTransitionTypeHelper.GetName(trs);
                    tmp += ";";
                }
                attribs.Add("Transitions", tmp);
                attribs.Add("Data", EcXmlUtility.ToHexBinary(initCmd.Information.Data));
                attribs.Add("Comment", initCmd.Information.Comment);
                ebiSlave.InitCmds.DataToAdd.Add(attribs);
            }
            foreach (EcDependencyCoEInitCommand initCmd in removeList)
            {
                Dictionary<string, string> attribs = new Dictionary<string, string>();
                attribs.Add("Index", String.Format("#x{0:x}", initCmd.Information.Index));
                attribs.Add("SubIndex", String.Format("{0}", initCmd.Information.SubIndex));
                attribs.Add("Ccs", String.Format("{0}", initCmd.Information.Ccs));
                ebiSlave.InitCmds.DataToRemove.Add(attribs);
            }
            foreach (EcDependencyCoEInitCommand initCmd in diffListEdit)
            {
                Dictionary<string, string> attribs = new Dictionary<string, string>();
                attribs.Add("Index", String.Format("#x{0:x}", initCmd.Information.Index));
                attribs.Add("SubIndex", String.Format("{0}", initCmd.Information.SubIndex));
                attribs.Add("Ccs", String.Format("{0}", initCmd.Information.Ccs));
                attribs.Add("Data", String.Format("{0}", EcXmlUtility.ToHexBinary(initCmd.Information.Data)));
                ebiSlave.InitCmds.DataToEdit.Add(attribs);
            }

            if (slave.IsSupported(EcEniSlave.EFeature.EMdp))
            {
                //patch the modular indicies...
                List<Dictionary<String, String>> patchList = new List<Dictionary<string, string>>();
                patchList.AddRange(ebiSlave.InitCmds.DataToEdit);
                patchList.AddRange(ebiSlave.InitCmds.DataToRemove);

                PatchInitCmdIndex(slave, patchList);
            }
        }

        /// <summary>
        /// This method reports the changed soe init commands list.
        /// </summary>
        /// <param name="ebiSlave">EniBuilder slave to write data into.</param>
        /// <param name="slave">Original slave.</param>
        /// <param name="orgSlave">The comparing slave in default state.</param>
        private void WriteSoeInitCmds(EcEbiSlave ebiSlave, EcEniSlave slave, EcEniSlave orgSlave)
        {
            if (EcEniEngineDefaults.EnableXmlSlaveSupport && slave.XmlSlaveData.IsSupported && slave.XmlSlaveData.IsActivated)
                return;
            if (slave.SlaveConfig.Dependency.Mailbox == null || slave.SlaveConfig.Dependency.Mailbox.SoE == null || slave.SlaveConfig.Dependency.Mailbox.SoE.SoEInitCommands == null)
                return;
            if (orgSlave.SlaveConfig.Information.Mailbox == null || orgSlave.SlaveConfig.Information.Mailbox.SoE == null || orgSlave.SlaveConfig.Information.Mailbox.SoE.SoEInitCommands == null)
                return;

            List<EcDependencySoEInitCommand> selList = slave.SlaveConfig.Dependency.Mailbox.SoE.SoEInitCommands;
            List<EcDependencySoEInitCommand> orgList = orgSlave.SlaveConfig.Dependency.Mailbox.SoE.SoEInitCommands;

            List<EcDependencySoEInitCommand> diffList = new List<EcDependencySoEInitCommand>();
            CompareSoeInitCmdList(selList, orgList, diffList);

            List<EcDependencySoEInitCommand> removeList = new List<EcDependencySoEInitCommand>();
            CompareSoeInitCmdList(orgList, selList, removeList);

            List<EcDependencySoEInitCommand> diffListEdit = new List<EcDependencySoEInitCommand>();
            CompareSoeInitCmdListForEdit(orgList, selList, diffListEdit);

            
            //diff:
            foreach (EcDependencySoEInitCommand initCmd in diffList)
            {
                Dictionary<string, string> attribs = new Dictionary<string, string>();
                attribs.Add("Idn", String.Format("#x{0:x}", initCmd.Information.Idn));
                attribs.Add("Chn", String.Format("{0}", initCmd.Information.Chn));
                string tmp = "";
                foreach (EcTransitionType trs in initCmd.Information.Transition)
                {
                    tmp += EcTransitionTypeHelper.GetName(trs);
                    tmp += ";";
                }
                attribs.Add("Transitions", tmp);
                attribs.Add("Data", EcXmlUtility.ToHexBinary(initCmd.Information.Data));
                attribs.Add("Comment", initCmd.Information.Comment);
                ebiSlave.SoeInitCmds.DataToAdd.Add(attribs);
            }
            foreach (EcDependencySoEInitCommand initCmd in removeList)
            {
                Dictionary<string, string> attribs = new Dictionary<string, string>();
                attribs.Add("Idn", String.Format("#x{0:x}", initCmd.Information.Idn));
                attribs.Add("Chn", String.Format("{0}", initCmd.Information.Chn));
                ebiSlave.SoeInitCmds.DataToRemove.Add(attribs);
            }
            foreach (EcDependencySoEInitCommand initCmd in diffListEdit)
            {
                Dictionary<string, string> attribs = new Dictionary<string, string>();
                attribs.Add("Idn", String.Format("#x{0:x}", initCmd.Information.Idn));
                attribs.Add("Chn", String.Format("{0}", initCmd.Information.Chn));
                attribs.Add("Data", String.Format("{0}", EcXmlUtility.ToHexBinary(initCmd.Information.Data)));
                ebiSlave.SoeInitCmds.DataToEdit.Add(attribs);
            }
        }

        /// <summary>
        /// Subindices of mdp data need to be patched, since a diversion between the generated and the
        /// user flavor of the eni exists.
        /// </summary>
        /// <param name="slave">Original slave data.</param>
        /// <param name="nodes">Nodes to patch the modular indicies for.</param>
        /// <remarks>The modular indicies for a slot are created dynamically by the EcEniSlaveMdp.
        /// So the original nodes do not contain any valid node. This needs to be corrected afterwards.</remarks>
        private void PatchInitCmdIndex(EcEniSlave slave, List<Dictionary<String, String>> nodes)
        {
            foreach (var node in nodes)
            {
                uint index = EcXmlUtility.ParseHexUInt32(node["Index"]);
                foreach (EcEniSlaveMdp.SlotModule mdp in slave.MdpData.SlotModulePairs)
                {
                    foreach (EcInfoCoEInitCommand initCmd  in mdp.ModuleEntry.EcEniModuleEntry.ModuleType.CoEInitCommands)
                    {
                        uint modInx = EcEniSlaveMdp.RelocateInitCmdIndex(mdp.Slot, initCmd);
                        if(modInx != index)
                            continue;
                        node.Remove("Index");
                        node.Add("Index", String.Format("#x{0:x}", initCmd.Index));
                        node.Add("SlotNr", String.Format("{0}", mdp.Slot.Nr));
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// This method reports the changed pdo exclude list list.
        /// </summary>
        /// <param name="ebiSlave">EniBuilder slave to write data into.</param>
        /// <param name="slave">Original slave.</param>
        /// <param name="orgSlave">The comparing slave in default state.</param>
        private void WritePdoExclude(EcEbiSlave ebiSlave, EcEniSlave slave, EcEniSlave orgSlave)
        {
            if (EcEniEngineDefaults.EnableXmlSlaveSupport && slave.XmlSlaveData.IsSupported && slave.XmlSlaveData.IsActivated)
                return;

            List<EcInfoPdo> diffPdoList = new List<EcInfoPdo>();
            ComparePdoExcludeList(slave.SlaveConfig.Settings.InputPdos, orgSlave.SlaveConfig.Information.InputPdos, diffPdoList, false);
            ComparePdoExcludeList(slave.SlaveConfig.Settings.OutputPdos, orgSlave.SlaveConfig.Information.OutputPdos, diffPdoList, false);

            List<EcInfoPdo> diffPdoListRemove = new List<EcInfoPdo>();
            ComparePdoExcludeList(orgSlave.SlaveConfig.Information.InputPdos, slave.SlaveConfig.Settings.InputPdos, diffPdoListRemove, true);
            ComparePdoExcludeList(orgSlave.SlaveConfig.Information.OutputPdos, slave.SlaveConfig.Settings.OutputPdos, diffPdoListRemove, true);

            int inputSmCnt = slave.SlaveConfig.Information.SyncManagers.Count(s => s.Type == EcSyncManagerType.EInputs);
            int outputSmCnt = slave.SlaveConfig.Information.SyncManagers.Count(s => s.Type == EcSyncManagerType.EOutputs);

            foreach (EcInfoPdo pdo in diffPdoList)
            {
                Dictionary<string, string> attribs = new Dictionary<string, string>();
                attribs.Add("Index", String.Format("#x{0:x}", pdo.Index));
                ebiSlave.ExcludePdos.DataToAdd.Add(attribs);
            }

            foreach (EcInfoPdo pdo in diffPdoListRemove)
            {
                Dictionary<string, string> attribs = new Dictionary<string, string>();
                attribs.Add("Index", String.Format("#x{0:x}", pdo.Index));
                if(pdo.Sm != null)
                {
                    //see config generator for code... only add SyncManagerIndex if multiple sm of slave type exists
                    int num = slave.SlaveConfig.Information.InputPdos.Contains(pdo) ? inputSmCnt : outputSmCnt;
                    if(num > 1)
                        attribs.Add("SyncManager", pdo.Sm.Value.ToString());
                }
                ebiSlave.ExcludePdos.DataToRemove.Add(attribs);
            }

            if (slave.IsSupported(EcEniSlave.EFeature.EMdp))
            {
                //patch the modular indicies...
                List<Dictionary<String, String>> patchList = new List<Dictionary<string, string>>();
                patchList.AddRange(ebiSlave.ExcludePdos.DataToAdd);
                patchList.AddRange(ebiSlave.ExcludePdos.DataToRemove);

                PatchPdoIndex(slave, patchList, true);
            }

        }

        /// <summary>
        /// This method reports the changed pdo entry list.
        /// </summary>
        /// <param name="ebiSlave">EniBuilder slave to write data into.</param>
        /// <param name="slave">Original slave.</param>
        /// <param name="orgSlave">The comparing slave in default state.</param>
        private void WritePdoEntries(EcEbiSlave ebiSlave, EcEniSlave slave, EcEniSlave orgSlave)
        {
            if (EcEniEngineDefaults.EnableXmlSlaveSupport && slave.XmlSlaveData.IsSupported && slave.XmlSlaveData.IsActivated)
                return;

            List<EcInfoPdo> selPdoList = slave.IsSupported(EcEniSlave.EFeature.EMdp) ? MergePdoLists(slave.SlaveConfig.Settings.InputPdos, slave.SlaveConfig.Settings.OutputPdos) : MergePdoLists(slave.SlaveConfig.Information.InputPdos, slave.SlaveConfig.Information.OutputPdos);
            List<EcInfoPdo> orgPdoList = slave.IsSupported(EcEniSlave.EFeature.EMdp) ? MergePdoLists(orgSlave.SlaveConfig.Settings.InputPdos, orgSlave.SlaveConfig.Settings.OutputPdos) : MergePdoLists(orgSlave.SlaveConfig.Information.InputPdos, orgSlave.SlaveConfig.Information.OutputPdos);

            List<EcInfoPdoEntry> diffPdoList = new List<EcInfoPdoEntry>();
            ComparePdoEntryList(selPdoList, orgPdoList, EMode.EAdd, diffPdoList);

            List<EcInfoPdoEntry> diffPdoListRemove = new List<EcInfoPdoEntry>();
            ComparePdoEntryList(orgPdoList, selPdoList, EMode.ERemove, diffPdoListRemove);

            List<EcInfoPdoEntry> diffPdoListEdit = new List<EcInfoPdoEntry>();
            ComparePdoEntryList(orgPdoList, selPdoList, EMode.EEdit, diffPdoListEdit);

            foreach (EcInfoPdoEntry diffPdo in diffPdoList)
            {
                Dictionary<string, string> attribs = new Dictionary<string, string>();
                attribs.Add("PdoIndex", String.Format("#x{0:x}", FindPdoIndexByEntry(slave.SlaveConfig, orgSlave.SlaveConfig, diffPdo)));
                attribs.Add("Name", diffPdo.Name);
                attribs.Add("Index", String.Format("#x{0:x}", diffPdo.Index));
                attribs.Add("SubIndex", String.Format("{0}", diffPdo.Subindex ?? 0));
                attribs.Add("DataType", diffPdo.Datatype);
                attribs.Add("Size", String.Format("#x{0:x}", diffPdo.BitLen));
                ebiSlave.PdoEntries.DataToAdd.Add(attribs);
            }

            foreach (EcInfoPdoEntry diffPdoRemove in diffPdoListRemove)
            {
                Dictionary<string, string> attribs = new Dictionary<string, string>();
                attribs.Add("PdoIndex", String.Format("#x{0:x}", FindPdoIndexByEntry(slave.SlaveConfig, orgSlave.SlaveConfig, diffPdoRemove)));
                attribs.Add("Index", String.Format("#x{0:x}", diffPdoRemove.Index));
                attribs.Add("SubIndex", String.Format("{0}", diffPdoRemove.Subindex ?? 0));
                ebiSlave.PdoEntries.DataToRemove.Add(attribs);
            }

            foreach (EcInfoPdoEntry diffPdoEdit in diffPdoListEdit)
            {
                Dictionary<string, string> attribs = new Dictionary<string, string>();
                attribs.Add("PdoIndex", String.Format("#x{0:x}", FindPdoIndexByEntry(slave.SlaveConfig, orgSlave.SlaveConfig, diffPdoEdit)));
                attribs.Add("Index", String.Format("#x{0:x}", diffPdoEdit.Index));
                attribs.Add("SubIndex", String.Format("{0}", diffPdoEdit.Subindex ?? 0));
                attribs.Add("Name", diffPdoEdit.Name);
                ebiSlave.PdoEntries.DataToEdit.Add(attribs);
            }

            if (slave.IsSupported(EcEniSlave.EFeature.EMdp))
            {
                //patch the modular indicies...
                List<Dictionary<String, String>> patchList = new List<Dictionary<string, string>>();
                patchList.AddRange(ebiSlave.PdoEntries.DataToAdd);
                patchList.AddRange(ebiSlave.PdoEntries.DataToRemove);
                patchList.AddRange(ebiSlave.PdoEntries.DataToEdit);

                PatchPdoIndex(slave, patchList, false);
            }
        }

        /// <summary>
        /// This method reports the changed pdo list.
        /// </summary>
        /// <param name="ebiSlave">EniBuilder slave to write data into.</param>
        /// <param name="slave">Original slave.</param>
        /// <param name="orgSlave">The comparing slave in default state.</param>
        private void WritePdos(EcEbiSlave ebiSlave, EcEniSlave slave, EcEniSlave orgSlave)
        {
            if (EcEniEngineDefaults.EnableXmlSlaveSupport && slave.XmlSlaveData.IsSupported && slave.XmlSlaveData.IsActivated)
                return;

            List<EcInfoPdo> selPdoList = slave.IsSupported(EcEniSlave.EFeature.EMdp) ? MergePdoLists(slave.SlaveConfig.Settings.InputPdos, slave.SlaveConfig.Settings.OutputPdos) : MergePdoLists(slave.SlaveConfig.Information.InputPdos, slave.SlaveConfig.Information.OutputPdos);
            List<EcInfoPdo> orgPdoList = slave.IsSupported(EcEniSlave.EFeature.EMdp) ? MergePdoLists(orgSlave.SlaveConfig.Settings.InputPdos, orgSlave.SlaveConfig.Settings.OutputPdos) : MergePdoLists(orgSlave.SlaveConfig.Information.InputPdos, orgSlave.SlaveConfig.Information.OutputPdos);

            List<EcInfoPdo> diffPdoList = new List<EcInfoPdo>();
            ComparePdoList(selPdoList, orgPdoList, diffPdoList);

            List<EcInfoPdo> diffPdoListRemove = new List<EcInfoPdo>();
            ComparePdoList(orgPdoList, selPdoList, diffPdoListRemove);

            List<EcInfoPdo> diffPdoListEdit = new List<EcInfoPdo>();
            ComparePdoList(orgPdoList, selPdoList, diffPdoListEdit, true);

            foreach (EcInfoPdo diffPdo in diffPdoList)
            {
                Dictionary<string, string> attribs = new Dictionary<string, string>();
                attribs.Add("Name", diffPdo.Name);
                attribs.Add("Index", String.Format("#x{0:x}", diffPdo.Index));
                attribs.Add("Type", (diffPdo.Type == EcPdoType.EOutput ? "Rx" : "Tx"));
                ebiSlave.Pdos.DataToAdd.Add(attribs);
            }

            foreach (EcInfoPdo diffPdoRemove  in diffPdoListRemove)
            {
                Dictionary<string, string> attribs = new Dictionary<string, string>();
                attribs.Add("Index", String.Format("#x{0:x}", diffPdoRemove.Index));
                ebiSlave.Pdos.DataToRemove.Add(attribs);
            }

            foreach (EcInfoPdo diffPdoEdit in diffPdoListEdit)
            {
                Dictionary<string, string> attribs = new Dictionary<string, string>();
                attribs.Add("Index", String.Format("#x{0:x}", diffPdoEdit.Index));
                if (slave.IsSupported(EcEniSlave.EFeature.EMdp))
                {
                    string name = diffPdoEdit.Name.Substring(diffPdoEdit.Name.LastIndexOf('.') + 1);
                    attribs.Add("Name", name);
                }
                else 
                {
                    attribs.Add("Name", diffPdoEdit.Name);
                }
                attribs.Add("Type", (diffPdoEdit.Type == EcPdoType.EOutput ? "Rx" : "Tx"));
                ebiSlave.Pdos.DataToEdit.Add(attribs);
            }

            if (slave.IsSupported(EcEniSlave.EFeature.EMdp))
            {
                //patch the modular indicies...
                List<Dictionary<String, String>> patchList = new List<Dictionary<string, string>>();
                patchList.AddRange(ebiSlave.Pdos.DataToEdit);

                PatchPdoIndex(slave, patchList, true);
            }

        }

        /// <summary>
        /// Finds the pdo index by an arbitrary pdo entry.
        /// </summary>
        /// <param name="pdoList">List to look in.</param>
        /// <param name="pdoEntry">PdoEntry to look for.</param>
        /// <returns>Index of pdo or 0.</returns>
        private uint FindPdoIndexByEntry(IEnumerable<EcInfoPdo> pdoList, EcInfoPdoEntry pdoEntry)
        {
            foreach (EcInfoPdo pdo in pdoList)
            {
                foreach (EcInfoPdoEntry entry in pdo.PdoEntries)
                {
                    if (entry == pdoEntry)
                        return pdo.Index;
                }
            }
            return 0;
        }

        /// <summary>
        /// Finds the pdo index by an arbitrary pdo entry.
        /// </summary>
        /// <param name="slaveConfig">Original slaveConfig.</param>
        /// <param name="orgSlaveConfig">SlaveConfig in default state.</param>
        /// <param name="pdoEntry">PdoEntry to look for.</param>
        /// <returns>Index of pdo or 0.</returns>
        private uint FindPdoIndexByEntry(EcConfigSlave slaveConfig, EcConfigSlave orgSlaveConfig, EcInfoPdoEntry pdoEntry)
        {
            uint inx = FindPdoIndexByEntry(slaveConfig.Settings.InputPdos, pdoEntry);
            if (inx != 0)
                return inx;
            inx = FindPdoIndexByEntry(slaveConfig.Settings.OutputPdos, pdoEntry);
            if (inx != 0)
                return inx;
            inx = FindPdoIndexByEntry(slaveConfig.Information.InputPdos, pdoEntry);
            if (inx != 0)
                return inx;
            inx = FindPdoIndexByEntry(slaveConfig.Information.OutputPdos, pdoEntry);
            if (inx != 0)
                return inx;

            inx = FindPdoIndexByEntry(orgSlaveConfig.Settings.InputPdos, pdoEntry);
            if (inx != 0)
                return inx;
            inx = FindPdoIndexByEntry(orgSlaveConfig.Settings.OutputPdos, pdoEntry);
            if (inx != 0)
                return inx;
            inx = FindPdoIndexByEntry(orgSlaveConfig.Information.InputPdos, pdoEntry);
            if (inx != 0)
                return inx;
            inx = FindPdoIndexByEntry(orgSlaveConfig.Information.OutputPdos, pdoEntry);
            if (inx != 0)
                return inx;
            return 0;
        }

        /// <summary>
        /// Subindices of mdp data need to be patched, since a diversion between the generated and the
        /// user flavor of the eni exists.
        /// </summary>
        /// <param name="slave">Original slave data.</param>
        /// <param name="nodes">Nodes to patch the modular indicies for.</param>
        /// <param name="exclude">Indicates if pdo exclusions will be scanned or not pdo entries.</param>
        /// <remarks>The modular indicies for a slot are created dynamically by the EcEniSlaveMdp.
        /// So the original nodes do not contain any valid node. This needs to be corrected afterwards.</remarks>
        private void PatchPdoIndex(EcEniSlave slave, List<Dictionary<String, String>> nodes, bool exclude)
        {
            foreach (var node in nodes)
            {
                string valStr = exclude ? node["Index"] : node["PdoIndex"];
                uint index = EcXmlUtility.ParseHexUInt32(valStr);
                foreach (EcEniSlaveMdp.SlotModule mdp in slave.MdpData.SlotModulePairs)
                {
                    var pdoList = new List<EcInfoPdo>();
                    pdoList.AddRange(mdp.ModuleEntry.EcEniModuleEntry.ModuleType.RxPdo);
                    pdoList.AddRange(mdp.ModuleEntry.EcEniModuleEntry.ModuleType.TxPdo);

                    foreach (EcInfoPdo pdo in pdoList)
                    {
                        uint modInx = EcEniSlaveMdp.RelocatePdoIndex(mdp.Slot, pdo);
                        if(modInx != index)
                            continue;
                        node.Remove(exclude ? "Index" : "PdoIndex");
                        node.Add(exclude ? "Index" : "PdoIndex", String.Format("#x{0:x}", pdo.Index));
                        node.Add("SlotNr", String.Format("{0}", mdp.Slot.Nr));

                        if (!exclude)
                        {
                            uint subInx = EcXmlUtility.ParseHexUInt32(node["Index"]);
                            foreach (EcInfoPdoEntry entry in pdo.PdoEntries)
                            {
                                uint modSubInx = EcEniSlaveMdp.RelocatePdoEntryIndex(mdp.Slot, mdp.ModuleEntry, entry);
                                if(modSubInx != subInx)
                                    continue;
                                node.Remove("Index");
                                node.Add("Index", String.Format("#x{0:x}", entry.Index));
                                break;
                            }
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// This method retrieves the changed init commands list to export to Builder.
        /// </summary>
        /// <param name="list1">List to compare.</param>
        /// <param name="list2">List to compare against.</param>
        /// <param name="diffList">List of changed commands returned.</param>
        private void CompareInitCmdList(IEnumerable<EcDependencyCoEInitCommand> list1, List<EcDependencyCoEInitCommand> list2, List<EcDependencyCoEInitCommand> diffList)
        {
            foreach (EcDependencyCoEInitCommand initCmd1 in list1)
            {
                if(initCmd1.Information.Fixed)
                    continue;

                bool found = false;
                foreach (EcDependencyCoEInitCommand initCmd2 in list2)
                {
                    if (initCmd1.Information.Index == initCmd2.Information.Index && initCmd1.Information.SubIndex == initCmd2.Information.SubIndex && initCmd1.Information.Ccs == initCmd2.Information.Ccs)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    diffList.Add(initCmd1);
                }
            }
        }

        /// <summary>
        /// This method retrieves the changed init commands list for commands to edit.
        /// </summary>
        /// <param name="list1">List to compare.</param>
        /// <param name="list2">List to compare against.</param>
        /// <param name="diffList">List of changed commands returned.</param>
        private void CompareInitCmdListForEdit(IEnumerable<EcDependencyCoEInitCommand> list1, List<EcDependencyCoEInitCommand> list2, List<EcDependencyCoEInitCommand> diffList)
        {
            foreach (EcDependencyCoEInitCommand initCmd1 in list1)
            {
                if (initCmd1.Information.Fixed)
                    continue;

                foreach (EcDependencyCoEInitCommand initCmd2 in list2)
                {
                    if (initCmd1.Information.Index == initCmd2.Information.Index && initCmd1.Information.SubIndex == initCmd2.Information.SubIndex && initCmd1.Information.Ccs == initCmd2.Information.Ccs)
                    {
                        byte[] data1 = initCmd1.Information.Data ?? new byte[0];
                        byte[] data2 = initCmd2.Information.Data ?? new byte[0];
                        if (!data1.SequenceEqual(data2))
                            diffList.Add(initCmd2);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// This method retrieves the changed soe init commands list to export to Builder.
        /// </summary>
        /// <param name="list1">List to compare.</param>
        /// <param name="list2">List to compare against.</param>
        /// <param name="diffList">List of changed commands returned.</param>
        private void CompareSoeInitCmdList(IEnumerable<EcDependencySoEInitCommand> list1, List<EcDependencySoEInitCommand> list2, List<EcDependencySoEInitCommand> diffList)
        {
            foreach (EcDependencySoEInitCommand initCmd1 in list1)
            {
                if (initCmd1.Information.Fixed)
                    continue;

                bool found = false;
                foreach (EcDependencySoEInitCommand initCmd2 in list2)
                {
                    if (initCmd1.Information.Idn == initCmd2.Information.Idn && initCmd1.Information.Chn == initCmd2.Information.Chn)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    diffList.Add(initCmd1);
                }
            }
        }

        /// <summary>
        /// This method retrieves the changed soe init commands list for commands to edit.
        /// </summary>
        /// <param name="list1">List to compare.</param>
        /// <param name="list2">List to compare against.</param>
        /// <param name="diffList">List of changed commands returned.</param>
        private void CompareSoeInitCmdListForEdit(IEnumerable<EcDependencySoEInitCommand> list1, List<EcDependencySoEInitCommand> list2, List<EcDependencySoEInitCommand> diffList)
        {
            foreach (EcDependencySoEInitCommand initCmd1 in list1)
            {
                if (initCmd1.Information.Fixed)
                    continue;

                foreach (EcDependencySoEInitCommand initCmd2 in list2)
                {
                    if (initCmd1.Information.Idn == initCmd2.Information.Idn && initCmd1.Information.Chn == initCmd2.Information.Chn)
                    {
                        byte[] data1 = initCmd1.Information.Data ?? new byte[0];
                        byte[] data2 = initCmd2.Information.Data ?? new byte[0];
                        if (!data1.SequenceEqual(data2))
                            diffList.Add(initCmd2);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// This method retrieves the changed mdp configuration to export to Builder.
        /// </summary>
        /// <param name="list1">List to compare.</param>
        /// <param name="list2">List to compare against.</param>
        /// <param name="diffList">List of changed commands returned.</param>
        /// <param name="edit">Indicates if special compare rules are in place when editing.</param>
        private void CompareSlotModulePairs(IEnumerable<EcConfigSlotModulePair> list1, EcConfigSlotModulePairList list2, bool edit, List<EcConfigSlotModulePair> diffList)
        {
            foreach (EcConfigSlotModulePair pair1 in list1)
            {
                bool found = false;
                foreach (EcConfigSlotModulePair pair2 in list2)
                {
                    if (pair1.UsedSlotNumber != pair2.UsedSlotNumber)
                        continue;
                    if (pair1.Module.ModuleIdent != pair2.Module.ModuleIdent)
                        continue;
                    found = true;
                    if(edit)
                        diffList.Add(pair2);
                    break;
                }
                if (!found)
                {
                    diffList.Add(pair1);
                }
            }
        }

        /// <summary>
        /// This method retrieves the changed pdo list to export to Builder.
        /// </summary>
        /// <param name="list1">List to compare.</param>
        /// <param name="list2">List to compare against.</param>
        /// <param name="diffList">List of changed commands returned.</param>
        /// <param name="edit">Indicates if special compare rules are in place when editing.</param>
        private void ComparePdoList(IEnumerable<EcInfoPdo> list1, List<EcInfoPdo> list2, List<EcInfoPdo> diffList, bool edit = false)
        {
            foreach (EcInfoPdo pdoInfo1 in list1)
            {
                bool found = false;
                foreach (EcInfoPdo pdoInfo2 in list2)
                {
                    if (pdoInfo1.Index != pdoInfo2.Index)
                        continue;
                    found = true;
                    if (edit)
                    {
                        if (!pdoInfo1.Name.Equals(pdoInfo2.Name))
                        {
                            diffList.Add(pdoInfo2);
                        }
                    }
                    break;
                }
                if (!edit && !found)
                {
                    diffList.Add(pdoInfo1);
                }
            }
        }

        /// <summary>
        /// This method retrieves the changed pdo exclude list to export to Builder.
        /// </summary>
        /// <param name="list1">List to compare.</param>
        /// <param name="list2">List to compare against.</param>
        /// <param name="diffList">List of changed commands returned.</param>
        /// <param name="forRemove">Indicates if this method is called for removal. Some rules then apply...</param>
        private void ComparePdoExcludeList(IEnumerable<EcInfoPdo> list1, List<EcInfoPdo> list2, List<EcInfoPdo> diffList, bool forRemove)
        {
            foreach (EcInfoPdo pdoInfo1 in list1)
            {
                foreach (EcInfoPdo pdoInfo2 in list2)
                {
                    //searching for the origin pdo and its configuration
                    if(pdoInfo1.Index != pdoInfo2.Index)
                        continue;

                    //index found:
                    //now compare the sm settings...
                    if (!pdoInfo1.Sm.HasValue && pdoInfo2.Sm.HasValue)
                    {
                        diffList.Add(pdoInfo2);
                    }
                    else if(forRemove && pdoInfo1.Sm.HasValue && pdoInfo2.Sm.HasValue && pdoInfo1.Sm.Value != pdoInfo2.Sm.Value)
                    {
                        diffList.Add(pdoInfo2);
                    }
                }
            }
        }

        /// <summary>
        /// This method merges two pdo lists to one.
        /// </summary>
        /// <param name="list1">First list.</param>
        /// <param name="list2">Second list.</param>
        /// <returns>Merged list</returns>
        private List<EcInfoPdo> MergePdoLists(IEnumerable<EcInfoPdo> list1, IEnumerable<EcInfoPdo> list2)
        {
            List<EcInfoPdo> mergeList = new List<EcInfoPdo>();
            mergeList.AddRange(list1);
            mergeList.AddRange(list2);
            return mergeList;
        }

        /// <summary>
        /// This method retrieves the changed pdo entry list to export to Builder.
        /// </summary>
        /// <param name="list1">List to compare.</param>
        /// <param name="list2">List to compare against.</param>
        /// <param name="mode">The compare mode used.</param>
        /// <param name="diffList">List of changed commands returned.</param>
        private void ComparePdoEntryList(IEnumerable<EcInfoPdo> list1, List<EcInfoPdo> list2, EMode mode, List<EcInfoPdoEntry> diffList)
        {
            foreach (EcInfoPdo pdo in list1)
            {
                foreach (EcInfoPdoEntry entry1 in pdo.PdoEntries)
                {
                    //avoid gaps -> no name
                    if(entry1.Name == null)
                        continue;

                    bool found = false; //pdo flavor
                    bool foundPdo = false;  //entry flavor
                    foreach (EcInfoPdo candidate in list2)
                    {
                        if(pdo.Index != candidate.Index)
                            continue;
                        foundPdo = true;
                        foreach (EcInfoPdoEntry entry2 in candidate.PdoEntries)
                        {
                            if(entry2.Name == null)
                                continue;
                            if (entry1.Index == entry2.Index && entry1.Subindex == entry2.Subindex)
                            {
                                if (mode == EMode.EEdit)
                                {
                                    if (!entry1.Name.Equals(entry2.Name))
                                    {
                                        diffList.Add(entry2);
                                    }
                                }
                                else
                                {
                                    found = true;
                                }
                                break;
                            }
                        }
                    }
                    if (mode != EMode.EEdit)
                    {
                        if (mode == EMode.ERemove && !found && !foundPdo)
                            found = true;

                        if (!found)
                        {
                            diffList.Add(entry1);
                        }
                    }
                }
            }
        }
    }
}
