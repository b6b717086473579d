/*
 * Builds an EtherCAT network configuration from a configured device and writes it out as XML.
 * EcDependencyEni.Update walks the configured slaves to assign addresses, group numbers and
 * mailbox status bits, then picks the DC reference clock, builds and allocates the process image,
 * and patches and merges the slave-to-slave copy information. The Create*Cmd methods append cyclic
 * commands to a frame: DC, mailbox-state, AL-status, trace, logical and fixed process-data
 * commands. Logical commands also record copy infos in a shared patch table that PatchCopyLinks
 * later adjusts. GenerateXml then writes the master, slaves, cyclic tasks and process image, with
 * the mailbox classes writing their own Send, Recv and protocol elements.
 */
namespace EcEniEngine
{
    using System;
    using System.Xml;
    using System.Xml.Schema;
    using System.Diagnostics;
    using System.Linq;
    using System.Collections.Generic;
    using EcResources;

    using AUXILIARY_ACCESS = System.UInt32;
    using CONFIGADDR = System.UInt32;
    using WORD = System.UInt16;
    using INDEX = System.UInt16;
    using SUBINDEX = System.Byte;
    using UINT16 = System.UInt16;
    using UINT8 = System.Byte;
    using UINT = System.UInt32;

    /// <summary>
    /// Holds the dependency model for one configured device and drives its recalculation and XML
    /// export; Update must run before the command builders or GenerateXml, because they read
    /// Slaves, FirstDcEnabledSlave and ProcessImage.
    /// </summary>
    class EcDependencyEni
    {
        /// <summary>
        /// Serves two roles: the group number of slaves outside any group, and the "no members
        /// pending" value of the group counter in NormalizeGroupHeads.
        /// </summary>
        public const UINT DefaultGroupNo = 0;



        public EcConfigDevice Configuration { get; set; }

        public EcDependencyMaster Master { get; set; }

        public List<EcDependencySlave> Slaves { get; set; }

        public EcDependencyProcessImage ProcessImage { get; set; }

        /// <summary>
        /// Set by UpdateDc to the first slave with DC enabled and reset to null at the start of
        /// each Update; the DC ARMW/APWR builders dereference it, so they are meant for a
        /// DC-enabled network only.
        /// </summary>
        public EcDependencySlave FirstDcEnabledSlave { get; set; }

        public List<EcDependencyTraceVariable> TraceVariables { get; set; }

        // Key: DstSlavePhysAddr
        // Value: List of attached CopyInfos
        private readonly Dictionary<UINT, List<EcDependencyCopyInfo>> _copyLinkPatchTable
            = new Dictionary<UINT, List<EcDependencyCopyInfo>>();




        public EcDependencyEni(EcConfigDevice cfg)
        {
            Configuration = cfg;
            Master = new EcDependencyMaster(Configuration);
            Slaves = new List<EcDependencySlave>();
            TraceVariables = new List<EcDependencyTraceVariable>();
        }



        /// <summary>
        /// Converts a process-image bit offset to a byte offset: the bit offset is aligned down,
        /// divided by 8, and reduced by 10 when the layout check for protocol headers or VLAN tag
        /// returns true. Example: an offset of 800 bits that ByteAlignDown leaves unchanged gives
        /// 100, or 90 with the flag.
        /// </summary>
        private UINT GetByteOffset(UINT offset)
        {
            return EcDependencyProcessImage.ByteAlignDown(offset) / 8
                   - (UINT)(Configuration.Settings.IsProcessImageLayoutFeatureSet(EcConfigDeviceSettings.EProcessImageLayout.EWithProtocolHeaders | EcConfigDeviceSettings.EProcessImageLayout.EWithVlanTag) ? 10 : 0);
        }



        /// <summary>
        /// Appends a NOP on register 0x900 in all three states with a 4-byte payload, tagged
        /// EDcRecvTime.
        /// </summary>
        public void CreateDcNopCmd                  (EcDependencyFrame frame)
        {
            EcDependencyCommand cmd = new EcDependencyCommand
            {
                State       = new List<EcStateType>{ EcStateType.EPreop, EcStateType.ESafeop, EcStateType.EOp },
                Comment     = "DC; NOP; Receive Time Port 1 Register",
                Cmd         = EcCommandType.ENop,
                Adp         = 0,
                Ado         = 0x900,
                DataLength  = sizeof(UINT),
                CmdId       = ECmdId.EDcRecvTime,
            };

            frame.Commands.AddCmd(cmd);
        }

        /// <summary>
        /// Appends an ARMW on the system time register of the reference clock. The negative
        /// auto-increment address is narrowed to 16 bits, so -2 becomes 0xFFFE (65534) in Adp.
        /// </summary>
        public void CreateDcArmwCmd(EcDependencyFrame frame)
        {
            EcDependencyCommand cmd = new EcDependencyCommand
            {
                State       = new List<EcStateType>{ EcStateType.EPreop, EcStateType.ESafeop, EcStateType.EOp },
                Comment     = "DC; ARMW; System Time Register",
                Cmd         = EcCommandType.EArmw,
                Adp         = (UINT)(UINT16)FirstDcEnabledSlave.AutoIncrementAddress,
                Ado         = 0x910,
                CmdId       = ECmdId.EDcSystemTime1,
            };

            frame.Commands.AddCmd(cmd);
        }

        /// <summary>
        /// Same register and addressing as the ARMW command, but APWR with the second system-time
        /// command id; both builders need FirstDcEnabledSlave to be set.
        /// </summary>
        public void CreateDcApwrCmd(EcDependencyFrame frame)
        {
            EcDependencyCommand cmd = new EcDependencyCommand
            {
                State       = new List<EcStateType>{ EcStateType.EPreop, EcStateType.ESafeop, EcStateType.EOp },
                Comment     = "DC; APWR; System Time Register (Bus-Shift)",
                Cmd         = EcCommandType.EApwr,
                Adp         = (UINT)(UINT16)FirstDcEnabledSlave.AutoIncrementAddress,
                Ado         = 0x910,
                CmdId       = ECmdId.EDcSystemTime2,
            };

            frame.Commands.AddCmd(cmd);
        }

        /// <summary>
        /// Appends a NOP on register 0x950 addressed to the slave whose physical address equals the
        /// configured external-sync slave address.
        /// </summary>
        public void CreateExternalFlag              (EcDependencyFrame frame)
        {
            EcDependencyCommand cmd = new EcDependencyCommand
            {
                State       = new List<EcStateType>{ EcStateType.EPreop, EcStateType.ESafeop, EcStateType.EOp },
                Comment     = "DC; NOP; System Time Register (External-Shift)",
                Cmd         = EcCommandType.ENop,
                Ado         = 0x950,
                CmdId       = ECmdId.EDcSystemTime2,
            };

            // All slaves are scanned without stopping, so if several match, the last match sets
            // Adp; if none match, Adp keeps the value the initializer left it.
            foreach (var sld in Slaves)
            {
                if (sld.Configuration.Settings.PhysAddr == Configuration.Settings.Dc.ExternalSyncSlaveAddress)
                {
                    cmd.Adp = (UINT)(UINT16)sld.AutoIncrementAddress;
                }
            }

            frame.Commands.AddCmd(cmd);
        }


        /// <summary>
        /// Adds nothing unless a DC-enabled slave exists and sync-window monitoring is configured;
        /// the command is limited to SafeOp and Op.
        /// </summary>
        public void CreateDcBrdCmd                  (EcDependencyFrame frame)
        {
            if (FirstDcEnabledSlave != null && Configuration.Settings.Dc.SyncWindowMonitoring)
            {

                EcDependencyCommand cmd = new EcDependencyCommand
                {
                    State       = new List<EcStateType>{ EcStateType.ESafeop, EcStateType.EOp },
                    Comment     = "DC; BRD; System Time Difference Register (Sync-Window-Monitoring)",
                    Cmd         = EcCommandType.EBrd,
                    Adp         = 0,
                    Ado         = 0x92C,
                    DataLength  = sizeof(UINT),
                    CmdId       = ECmdId.EDcSystemTimeDifference,
                };

                frame.Commands.AddCmd(cmd);
            }
        }

        /// <summary>
        /// Appends a logical read of the mailbox-state area; Update points Master.MailboxStates at
        /// the same start address 0x9000000, so the two must stay equal.
        /// </summary>
        public void CreateMboxstateCmd(EcDependencyFrame frame)
        {
            EcDependencyCommand cmd = new EcDependencyCommand
            {
                State   = new List<EcStateType> { EcStateType.EPreop, EcStateType.ESafeop, EcStateType.EOp },
                Comment = "MISC; LRD; Poll Mailbox State",
                Cmd     = EcCommandType.ELrd,
                Addr    = 0x9000000,
                CmdId   = ECmdId.EMboxState,
            };
            frame.Commands.AddCmd(cmd);
        }

        /// <summary>
        /// Broadcast read of the AL status register in all three states.
        /// </summary>
        public void CreateReadAlStatusCmd(EcDependencyFrame frame)
        {
            EcDependencyCommand cmd = new EcDependencyCommand
            {
                State       = new List<EcStateType> { EcStateType.EPreop, EcStateType.ESafeop, EcStateType.EOp },
                Comment     = "MISC; BRD; AL Status Register",
                Cmd         = EcCommandType.EBrd,
                Adp         = 0,
                Ado         = 0x130,
                DataLength  = sizeof(WORD),
                CmdId       = ECmdId.EAlStatus,
            };

            // Invisible slaves are left out of Cnt, matching Update, which gives them no
            // auto-increment address of their own.
            var visibleSlaveCnt = Slaves.Count(slave => !slave.Configuration.Information.Invisible);
            cmd.Cnt     = visibleSlaveCnt;

            frame.Commands.AddCmd(cmd);
        }

        /// <summary>
        /// The payload length is taken from the caller as is; Cnt 0 is set explicitly.
        /// </summary>
        public void CreateTraceDataCmd(EcDependencyFrame frame, UINT traceDataByteLen)
        {
            EcDependencyCommand cmd = new EcDependencyCommand
            {
                State       = new List<EcStateType> { EcStateType.EPreop, EcStateType.ESafeop, EcStateType.EOp },
                Comment     = "PD; NOP; Trace Data",
                Cmd         = EcCommandType.ENop,
                Adp         = 0,
                Ado         = 0x4154,
                DataLength  = traceDataByteLen,
                Cnt         = 0,
                CmdId       = ECmdId.ETraceData,
            };

            frame.Commands.AddCmd(cmd);
        }

        /// <summary>
        /// Moves each copy-link destination offset from slave-relative to image-relative. For each
        /// writing sync unit (LWR or LRW), every copy info whose destination is that slave has the
        /// sync unit's Offset added.
        /// </summary>
        private void PatchCopyLinks()
        {
            var query = from su in ProcessImage.SyncUnitPairs
                        where su.CommandType == EcProcessDataCommandType.ELwr
                              || su.CommandType == EcProcessDataCommandType.ELrw
                        select su;
            foreach (var su in query)
            {
                var physAddr = su.SlaveConfig.Settings.PhysAddr;
                List<EcDependencyCopyInfo> copyInfos;
                // The entries are the same objects PduCmdAttachCopyInfos placed in the commands'
                // CopyInfos, so this changes the commands directly. Update clears the table first,
                // because an entry patched in a second pass would get the offset added twice.
                if (_copyLinkPatchTable.TryGetValue(physAddr, out copyInfos))
                    foreach (var ci in copyInfos)
                    {
                        ci.DstBitOffs += su.Offset;
                    }
            }
        }

        /// <summary>
        /// Joins copy infos of each cyclic command that are contiguous in both source and
        /// destination into one larger copy, after sorting them by source bit offset.
        /// </summary>
        private void MergeCopyInfos()
        {
            foreach (var task in ProcessImage.CyclicTasks)
            {
                foreach (var frame in task.Frames)
                {
                    foreach (var cmd in frame.Commands)
                    {
                        cmd.CopyInfos = (from ci in cmd.CopyInfos orderby (int)ci.SrcBitOffs ascending select ci).ToList();
                        // Example: A (src 0, dst 100, size 8) and B (src 8, dst 108, size 4) merge
                        // into A with size 12 and B is removed. The i-- makes the loop test the
                        // enlarged A against its new neighbour, so runs of three or more also
                        // collapse.
                        for (int i = 0; i < cmd.CopyInfos.Count; i++)
                        {
                            if (i + 1 >= cmd.CopyInfos.Count)
                                break;
                            EcDependencyCopyInfo curCi = cmd.CopyInfos[i];
                            EcDependencyCopyInfo nextCi = cmd.CopyInfos[i + 1];
                            // Both the source and the destination must continue exactly where the
                            // current entry ends; a gap in either keeps the entries separate.
                            if (curCi.SrcBitOffs + curCi.BitSize != nextCi.SrcBitOffs)
                                continue;
                            if (curCi.DstBitOffs + curCi.BitSize != nextCi.DstBitOffs)
                                continue;
                            curCi.BitSize += nextCi.BitSize;
                            cmd.CopyInfos.RemoveAt(i + 1);
                            i--;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only LRD and LRW commands, which bring data back to the master, get copy infos. For each
        /// sync unit of the logical command, each slave-to-slave link becomes one copy info.
        /// </summary>
        private void PduCmdAttachCopyInfos(EcDependencyLogicalCommand lcmd, EcDependencyCommand cmd)
        {
            if (cmd.Cmd != EcCommandType.ELrd && cmd.Cmd != EcCommandType.ELrw)
                return;

            foreach (var su in lcmd.SyncUnitPairs)
            {
                foreach (var link in su.SlaveConfig.Settings.SlaveToSlaveCopyLinks)
                {
                    // The source offset is made image-relative here by adding the sync unit's
                    // Offset. The destination offset stays link-relative until PatchCopyLinks adds
                    // the destination slave's writing sync unit offset.
                    var copyInfo = new EcDependencyCopyInfo
                    {
                        BitSize     = link.BitSize,
                        SrcBitOffs  = su.Offset + link.SrcBitOffs,
                        DstBitOffs  = link.DstBitOffs,
                    };
                    cmd.CopyInfos.Add(copyInfo);

                    // Groups the copy infos by destination physical address so PatchCopyLinks can
                    // find them once the process image offsets are known.
                    if (!_copyLinkPatchTable.ContainsKey(link.DstSlavePhysAddr))
                        _copyLinkPatchTable[link.DstSlavePhysAddr] = new List<EcDependencyCopyInfo>();
                    _copyLinkPatchTable[link.DstSlavePhysAddr].Add(copyInfo);
                }
            }
        }

        /// <summary>
        /// Turns one logical process-data command into an LRW, LRD or LWR command in SafeOp and Op,
        /// copies its sync unit pairs, converts its bit addresses to bytes and attaches copy infos.
        /// A null input adds nothing.
        /// </summary>
        internal void CreateLogicalPduCmd(EcDependencyFrame frame, EcDependencyLogicalCommand lcmd)
        {
            if (lcmd == null)
                return;
            var laddr = lcmd.LogicalAddress;

            var cmd = new EcDependencyCommand()
            {
                SuPairs = new List<EcDependencySyncUnitPair>(),
                State   = new List<EcStateType> { EcStateType.ESafeop, EcStateType.EOp },
            };
            cmd.SuPairs.AddRange(lcmd.SyncUnitPairs);

            switch (lcmd.CommandType)
            {
                case EcProcessDataCommandType.ELrw:
                    cmd.Cmd = EcCommandType.ELrw;
                    break;
                case EcProcessDataCommandType.ELrd:
                    cmd.Cmd = EcCommandType.ELrd;
                    break;
                case EcProcessDataCommandType.ELwr:
                    cmd.Cmd = EcCommandType.ELwr;
                    break;
                // Any other command type only fires a debug assertion and leaves Cmd as
                // initialized, so the command is still added.
                default:
                    Debug.Assert(false, "Unknowm EcProcessDataCommandType");
                    break;
            }

            cmd.Comment     = "PD; " + EcCommandTypeHelper.GetName(cmd.Cmd) + ";";
            
            // The logical start address is kept in bits and must be byte-aligned before it is
            // divided; for example, 2048 bits gives Addr 256.
            Debug.Assert(laddr.StartAddress % 8 == 0, "laddr.StartAddress % 8 == 0");
            cmd.Addr        = (UINT)(laddr.StartAddress / 8);
            cmd.DataLength  = EcDependencyProcessImage.ByteAlignUp(lcmd.BitLen) / 8;
            // Cnt takes the working counter computed for the logical command.
            cmd.Cnt         = (int)lcmd.WorkingCounter;
            cmd.InputOffs   = GetByteOffset(lcmd.Offset);
            // Input and output share one offset because a single logical command covers both
            // directions of its sync units.
            cmd.OutputOffs  = cmd.InputOffs;
            cmd.CmdId       = ECmdId.EPdLogical;

            PduCmdAttachCopyInfos(lcmd, cmd);

            frame.Commands.AddCmd(cmd);
        }

        /// <summary>
        /// Builds a fixed-address command for one sync unit pair, using only Su1 and the sync
        /// manager of its first PDO as the register address.
        /// </summary>
        internal void CreateFixedPduCmd(EcDependencyFrame frame, EcDependencySyncUnitPair suPair)
        {
            var cmd = new EcDependencyCommand
            {
                SuPairs     = new List<EcDependencySyncUnitPair> { suPair },
                State       = new List<EcStateType> { EcStateType.ESafeop, EcStateType.EOp },
            };

            var su = suPair.Su1;
            var pdo = su.PdoList.FirstOrDefault();
            // If the unit has no PDO, or its PDO names no sync manager or one beyond the slave's
            // list, the command is dropped and the frame is unchanged.
            if (pdo == null)
                return;
            if (pdo.Information.Sm == null || pdo.Information.Sm >= su.SlaveConfig.Information.SyncManagers.Count)
                return;
            var psm = su.SlaveConfig.Information.SyncManagers[(int)pdo.Information.Sm];
            UINT pdoSmAddr = psm.StartAddress;

            // Output data is written to the slave with FPWR. Input data is read from it with FPRD.
            // Only one slave answers, so Cnt is 1.
            cmd.Cmd     = su.Type == EcPdoType.EOutput ? EcCommandType.EFpwr : EcCommandType.EFprd;
            cmd.Comment = "PD, " + EcCommandTypeHelper.GetName(cmd.Cmd) + ";";
            
            cmd.Adp         = su.SlaveConfig.Settings.PhysAddr;
            cmd.Ado         = pdoSmAddr;

            cmd.DataLength  = EcDependencyProcessImage.ByteAlignUp(su.BitLen) / 8;
            // The fixed address reaches only one slave, so Cnt is 1 regardless of direction.
            cmd.Cnt         = 1;

            cmd.InputOffs   = GetByteOffset(su.Offset);
            cmd.OutputOffs  = cmd.InputOffs;
            cmd.CmdId       = ECmdId.EPdFixed;

            frame.Commands.AddCmd(cmd);
        }

        /// <summary>
        /// Assigns group numbers in list order. A slave with a nonzero GroupMemberCnt opens a new
        /// group, and it plus the following slaves, up to that count, get the group's number.
        /// Example: counts 3,0,0,0 give groups 1,1,1,0.
        /// </summary>
        private void NormalizeGroupHeads(EcDependencySlave depSlave)
        {
            EcConfigSlave cfgSlave = depSlave.Configuration;
            EcConfigSlaveGroupSettings grpSettings = cfgSlave.Settings.GroupSettings;
            UINT grpMemberCount = grpSettings.GroupMemberCnt;

            if (grpMemberCount != DefaultGroupNo)
            {
                // Returns without setting GroupNo when the assertion helper returns true for the
                // check that no members of an earlier group are still pending.
                if (Logger.InternalError.DebugAssert(_grpMembersLeft == DefaultGroupNo))
                    return;

                _currentGrpNo++;

                _grpMembersLeft = grpMemberCount;
            }

            depSlave.GroupNo = _grpMembersLeft == 0 ? DefaultGroupNo : _currentGrpNo;
            if (_grpMembersLeft != 0)
                _grpMembersLeft--;
        }


        /// <summary>
        /// State shared with NormalizeGroupHeads across one Update loop; Update resets both before
        /// the loop so numbering starts at 1 each time.
        /// </summary>
        private UINT _grpMembersLeft;
        private UINT _currentGrpNo;

        /// <summary>
        /// Rebuilds all derived state from Configuration in a fixed order. Slaves are addressed and
        /// grouped first, then the DC reference clock is chosen, then the process image is built
        /// and allocated. Only after each slave's PDI update are the working counters, copy links
        /// and sync units patched.
        /// </summary>
        public void Update()
        {
            EcConfigDevice cfgDevice = Configuration;
            Debug.Assert(cfgDevice != null, "cfg != null");

            if (Master != null)
            {
                Master.Update();
            }


            // Slaves and the copy-link table are rebuilt from scratch so repeated Updates do not
            // add duplicates.
            Slaves.Clear();
            _copyLinkPatchTable.Clear();
            int absSlaveIdx = 0;

            UINT mailboxStateBitCnt = 0;
            UINT mailboxSmCnt = 0;
            UINT mboxPortCnt = 0;

            FirstDcEnabledSlave = null;

            _grpMembersLeft = DefaultGroupNo + 0;
            _currentGrpNo = DefaultGroupNo + 0;

            foreach (var cfgSlave in cfgDevice.Slaves)
            {
                EcDependencySlave depSlave = cfgSlave.Dependency;
                Debug.Assert(depSlave != null, "depSlave != null");

                // Counts slaves whose FMMU list has a mailbox-state entry; LookupFirstOf returns
                // -1 when there is none.
                if (EcInfoFmmu.LookupFirstOf(cfgSlave.Information.Fmmus, EcFmmuType.EMboxstate) != -1)
                {
                    mailboxSmCnt++;
                }

                NormalizeGroupHeads(depSlave);

                if (cfgSlave.Information.MailboxSupported && cfgSlave.Information.Mailbox.EoE != null && cfgSlave.Information.Mailbox.EoE.VirtualSwitchPortEnabled)
                    mboxPortCnt++;

                if (!depSlave.Configuration.Information.Invisible)
                {
                    // Visible slaves get 0, -1, -2 and so on in list order. Invisible slaves keep
                    // whatever address they had and do not use up a number.
                    depSlave.AutoIncrementAddress = absSlaveIdx--;
                }

                depSlave.UpdateNoPdi();

                if (depSlave.Configuration.Information.MailboxSupported)
                {
                    // Only slaves in mailbox-state mode get consecutive status bits 0, 1, 2 and so
                    // on; polling slaves have the bit cleared, so their Recv element writes no
                    // StatusBitAddr.
                    if (depSlave.Configuration.Settings.MailboxStateMode == EcMboxStateModeType.EMboxState)
                    {
                        depSlave.Configuration.Dependency.Mailbox.Recv.StatusBitAddr = mailboxStateBitCnt++;
                    }
                    else
                    {
                        depSlave.Configuration.Dependency.Mailbox.Recv.StatusBitAddr = null;
                    }
                }

                Slaves.Add(depSlave);
            }

            UpdateDc();

            ProcessImage = EcDependencyProcessImage.CreateImage(cfgDevice);

            Debug.Assert(ProcessImage != null, "ProcessImage == null");
            var img = ProcessImage;
            // The image is allocated with the mailbox-state count before the slaves use it in
            // UpdateWithPdi.
            img.Allocate(mailboxSmCnt);

            // Each slave is given the shared image before its PDI update, and working counters are
            // recalculated only after all slaves are done.
            foreach (var depSlave in Slaves)
            {
                depSlave.ProcessImage = img;
                depSlave.UpdateWithPdi();
            }
            img.RecalcWkc();

            PatchCopyLinks();

            MergeCopyInfos();

            EcDependencyMasterSyncUnit.PatchSyncUnitsOfPdos(img);

            Debug.Assert(Master != null);
            // The master's mailbox-state block exists only while at least one slave has a
            // mailbox-state FMMU; otherwise it is removed so it is not exported.
            if (mailboxSmCnt != 0)
            {
                if (Master.MailboxStates == null)
                {
                    Master.MailboxStates = new EcDependencyMailboxStates();
                }
                Master.MailboxStates.Count = mailboxSmCnt;
                Master.MailboxStates.StartAddr = 0x9000000;
            }
            else
            {
                Master.MailboxStates = null;
            }

            // Init runs first, and each virtual switch port then adds one port and 20 frames on
            // top of what it sets. For example, 2 ports add 2 ports and 40 frames.
            if (mboxPortCnt != 0)
            {
                if (Master.EoE == null)
                {
                    Master.EoE = new EcDependencyEoE();
                }

                Master.EoE.Init();

                Master.EoE.MaxPorts     += mboxPortCnt;
                Master.EoE.MaxFrames    += 20 * mboxPortCnt;
            }
            else
            {
                Master.EoE = null;
            }
        }

        /// <summary>
        /// Makes the first slave in list order with DC enabled the reference clock; later DC slaves
        /// are not marked by this method.
        /// </summary>
        private void UpdateDc()
        {
            bool firstEnabledFound = false;
            foreach (var depSlave in Slaves)
            {
                if (!firstEnabledFound
                    && depSlave.Dc != null
                    && depSlave.Dc.DcEnabled())
                {
                    depSlave.Dc.ReferenceClock = true;
                    firstEnabledFound = true;
                    FirstDcEnabledSlave = depSlave;

                    // The reference clock and FirstDcEnabledSlave are already set when the error
                    // is reported, and the loop stops there.
                    if (!Configuration.Settings.Dc.DcSupported)
                    {
                        Configuration.EniEngine.Notify(EcEniEngineCode.EErrMasterHasNoDcSupport, depSlave.Configuration.Settings.CustomName);
                        break;
                    }

                    // This is only a warning; the slave stays the reference clock.
                    if (!depSlave.Configuration.Settings.IsMdpFeatureDisabled() && depSlave.Configuration.Dependency.DcOperationModeDependentPdos)
                    {
                        Configuration.EniEngine.Notify(EcEniEngineCode.EWrnDcOversamplingNotSupported, depSlave.Configuration.Settings.CustomName);
                    }
                }
            }
        }


        /// <summary>
        /// Writes the document prologue, a creator comment that includes the assembly version only
        /// when configured to, and the root attributes, followed by the master, slaves, cyclic
        /// tasks and process image under Config in that order.
        /// </summary>
        public void GenerateXml(XmlWriter writer)
        {
            writer.WriteStartDocument();
            writer.WriteComment(EcEniEngineDefaults.WriteVersionStringToEni
                ? string.Format(" Created with EniEngine {0} ", EcEniEngineDefaults.AssemblyVersionString)
                : " Created with EniEngine ");
            writer.WriteStartElement("EtherCATConfig");
            writer.WriteAttributeString("xsi", "noNamespaceSchemaLocation", "http://www.w3.org/2001/XMLSchema-instance", "EtherCATConfig.xsd");
            writer.WriteAttributeString("Version", "1.3");

            writer.WriteStartElement("Config");

            Master.GenerateXml(writer);

            foreach (var slave in Slaves)
            {
                slave.GenerateXml(writer);
            }

            foreach (var task in ProcessImage.CyclicTasks)
            {
                task.GenerateXml(writer);
            }

            ProcessImage.GenerateXml(writer);

            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Collects the ESI sync units and dependency sync unit pairs of one slave group.
    /// </summary>
    class EcSyncUnitGroup
    {
        public EcConfigSlaveGroupSettings GroupSettings { get; set; }

        public UINT GroupNo { get; set; }

        public List<EcConfigSlave> Slaves
        {
            // Computed on every read as a new list of the distinct slave configurations behind the
            // ESI sync units; changes to the returned list are not kept.
            get { return EsiSyncUnits.Select(su => su.InformationSlave.Configuration).Distinct().ToList(); }
        }

        public List<EcInfoSyncUnit> EsiSyncUnits { get; set; }

        public List<EcDependencySyncUnitPair> SyncUnitPairs { get; set; }

        /// <summary>
        /// Returns the Offset of the first pair whose Su1 has the requested direction. It returns
        /// null when no pair matches, or when the assertion helper returns true for a bad type or a
        /// missing pair list.
        /// </summary>
        public UInt32? GetPinnedOffset(EcPdoType type)
        {
            if (Logger.InternalError.AssertArgument(type == EcPdoType.EInput || type == EcPdoType.EOutput, "GetPinnedOffset: type not EInput or EOutput")) return null;
            if (Logger.InternalError.Assert(SyncUnitPairs != null, "GetPinnedOffset: SyncUnitPairs is null")) return null;

            var suP = SyncUnitPairs.FirstOrDefault(suPair => suPair != null && suPair.Su1 != null && suPair.Su1.Type == type);
            return (suP == null) ? (UINT?)null : suP.Offset;
        }
    };

    /// <summary>
    /// One cyclic frame: its command list, which is given a reference back to this frame, and the
    /// process image used to label commands in the XML.
    /// </summary>
    class EcDependencyFrame
    {
        public EcDependencyCommandList Commands { get; set; }

        public UINT     Length              { get; set; }

        public EcDependencyProcessImage ProcessImage { get; set; }





        public EcDependencyFrame(EcDependencyProcessImage processImage)
        {
            ProcessImage = processImage;
            Length      = 2;
            Commands    = new EcDependencyCommandList(this);
        }

        public void GenerateXml(XmlWriter writer)
        {
            writer.WriteStartElement("Frame");

            foreach (EcDependencyCommand cmd in Commands)
            {
                // Compares references, so a command is labelled only if a master sync unit holds
                // this exact command object; the lookup is repeated for every command.
                EcDependencyMasterSyncUnit msu = ProcessImage.MasterSyncUnits.FirstOrDefault(m => m.Commands.Any(c => (object)c.Command == (object)cmd));
                if (msu != null)
                {
                    writer.WriteComment(string.Format(" MSU Id {0}: {1} ", msu.Settings.SyncUnitId, msu.Settings.Name));
                }

                cmd.GenerateXml(writer);
            }

            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Holds a slave's mailbox areas, its optional bootstrap areas from the EEPROM, and one object
    /// per supported mailbox protocol.
    /// </summary>
    class EcDependencyMailbox
    {
        public EcInfoMailbox                Information         { get; set; }

        public EcDependencyMailboxSendInfo  Send                { get; set; }

        public EcDependencyMailboxRecvInfo  Recv                { get; set; }

        public EcDependencyMailboxSendInfo  BootstrapSend       { get; set; }

        public EcDependencyMailboxRecvInfo  BootstrapRecv       { get; set; }

        public EcDependencyMailboxCoE       CoE                 { get; set; }

        public EcDependencyMailboxSoE       SoE                 { get; set; }

        public EcDependencyMailboxAoE       AoE                 { get; set; }

        public EcDependencyMailboxEoE       EoE                 { get; set; }

        public EcDependencyMailboxFoE       FoE                 { get; set; }

        public EcDependencyMailboxVoE       VoE                 { get; set; }



        public EcDependencyMailbox(EcInfoMailbox info)
        {
            Information         = info;

            Recv                = new EcDependencyMailboxRecvInfo();
            Send                = new EcDependencyMailboxSendInfo();
        }

        /// <summary>
        /// Refreshes the mailbox areas from the slave's sync managers and settings, then creates,
        /// updates or drops each protocol object to match the ESI information.
        /// </summary>
        public void Update()
        {
            var engine = Information.Configuration.ConfigurationDevice.EniEngine;
            var cfgSettings = Information.Configuration.Settings;
            var infSlave = Information.Configuration.Information;

            var smList = infSlave.SyncManagers;
            int outIdx = EcInfoSyncManager.LookupFirstOf(smList, EcSyncManagerType.EMboxOut);
            // A missing mailbox-out or mailbox-in sync manager is reported and the method returns
            // early. The previous bootstrap and protocol objects are left unchanged.
            if (outIdx == -1)
            {
                engine.Notify(EcEniEngineCode.EErrNoMailboxOutSyncMgrConfigured, Information.Configuration.Settings.PhysAddr);
                return;
            }
            int inIdx = EcInfoSyncManager.LookupFirstOf(smList, EcSyncManagerType.EMboxIn);
            if (inIdx == -1)
            {
                engine.Notify(EcEniEngineCode.EErrNoMailboxInSyncMgrConfigured, Information.Configuration.Settings.PhysAddr);
                return;
            }

            Send.Start      = smList[outIdx].StartAddress;
            Send.Length     = (UINT)(smList[outIdx].DefaultSize ?? 0);
            Recv.Start      = smList[inIdx].StartAddress;
            Recv.Length     = (UINT)(smList[inIdx].DefaultSize ?? 0);
            // A configured output size overrides the sync manager size and pushes the receive area
            // past the end of the send area. Example: send at 0x1000 with 128 bytes moves a
            // receive start below 0x1080 to 0x1080.
            if (cfgSettings.MailBoxOutputSize         != null)
            {
                Send.Length         = (UINT)cfgSettings.MailBoxOutputSize;
                if (Recv.Start < Send.Start + Send.Length) Recv.Start = Send.Start + Send.Length;
            }
            if (cfgSettings.MailBoxInputSize          != null) Recv.Length         = (UINT)cfgSettings.MailBoxInputSize;
            Recv.PollTime   = null;
            // PollTime is reset first and set only in polling mode, so it is written to XML only
            // for polling slaves.
            if (cfgSettings.MailboxStateMode == EcMboxStateModeType.EPolling)
            {
                Recv.PollTime = cfgSettings.MailboxPollPeriod;
            }

            var eep = infSlave.Eeprom;
            if (eep != null && eep.BootStrap != null)
            {
                if (BootstrapSend == null)
                {
                    BootstrapSend = new EcDependencyMailboxSendInfo();
                }
                // Each bootstrap value is a little-endian 16-bit pair of EEPROM bytes; for
                // example, bytes 0x00 and 0x10 give a start of 0x1000.
                BootstrapSend.Start = (UINT)(((UINT)eep.BootStrap[1] << 8) | (UINT)eep.BootStrap[0]);
                BootstrapSend.Length = (UINT)(((UINT)eep.BootStrap[3] << 8) | (UINT)eep.BootStrap[2]);


                if (BootstrapRecv == null)
                {
                    BootstrapRecv = new EcDependencyMailboxRecvInfo();
                }
                BootstrapRecv.Start = (UINT)(((UINT)eep.BootStrap[5] << 8) | (UINT)eep.BootStrap[4]);
                BootstrapRecv.Length = (UINT)(((UINT)eep.BootStrap[7] << 8) | (UINT)eep.BootStrap[6]);
            }
            else
            {
                // Both bootstrap areas are cleared together, which GenerateXml relies on when it
                // checks only BootstrapSend.
                BootstrapSend = null;
                BootstrapRecv = null;
            }

            // Each protocol object is created on first need and reused on later Updates, so it
            // keeps its state, and is set to null when the ESI no longer lists that protocol.
            if (Information.CoE != null)
            {
                if (CoE == null)
                {
                    CoE = new EcDependencyMailboxCoE(Information.CoE);
                }
                CoE.Update();
            }
            else
            {
                CoE = null;
            }

            if (Information.SoE != null)
            {
                if (SoE == null)
                {
                    SoE = new EcDependencyMailboxSoE(Information.SoE);
                }
                SoE.Update();
            }
            else
            {
                SoE = null;
            }

            if (Information.AoE != null)
            {
                if (AoE == null)
                {
                    AoE = new EcDependencyMailboxAoE(Information.AoE);
                }
                AoE.Update();
            }
            else
            {
                AoE = null;
            }

            if (Information.EoE != null)
            {
                if (EoE == null)
                {
                    EoE = new EcDependencyMailboxEoE(Information.EoE);
                }
                EoE.Update();
            }
            else
            {
                EoE = null;
            }

            if (Information.FoE != null)
            {
                if (FoE == null)
                {
                    FoE = new EcDependencyMailboxFoE(Information.FoE);
                }
                FoE.Update();
            }
            else
            {
                FoE = null;
            }

            if (Information.VoE != null)
            {
                if (VoE == null)
                {
                    VoE = new EcDependencyMailboxVoE(Information.VoE);
                }
                VoE.Update();
            }
            else
            {
                VoE = null;
            }
        }

        /// <summary>
        /// Writes the Send and Recv areas, the optional BootStrap pair, and a Protocol name for
        /// each present protocol, followed by the protocols' own elements. Protocol names and
        /// details are written in different orders, and changing either order changes the output.
        /// </summary>
        public void GenerateXml(XmlWriter writer)
        {
            //  Mailbox
            writer.WriteStartElement("Mailbox");

            // The attribute is written only when the ESI specifies the value.
            if (Information.DataLinkLayer != null) writer.WriteAttributeString("DataLinkLayer", Information.DataLinkLayer.Value ? "true" : "false");

            Send.GenerateXml(writer);
            Recv.GenerateXml(writer);

            if (BootstrapSend != null)
            {
                writer.WriteStartElement("BootStrap");
                BootstrapSend.GenerateXml(writer);
                BootstrapRecv.GenerateXml(writer);
                writer.WriteEndElement();
            }

            if (AoE != null) writer.WriteElementString("Protocol", "AoE");
            if (EoE != null) writer.WriteElementString("Protocol", "EoE");
            if (CoE != null) writer.WriteElementString("Protocol", "CoE");
            if (SoE != null) writer.WriteElementString("Protocol", "SoE");
            if (FoE != null) writer.WriteElementString("Protocol", "FoE");
            if (VoE != null) writer.WriteElementString("Protocol", "VoE");

            if (CoE != null) CoE.GenerateXml(writer);
            if (SoE != null) SoE.GenerateXml(writer);
            if (AoE != null) AoE.GenerateXml(writer);
            if (EoE != null) EoE.GenerateXml(writer);
            if (FoE != null) FoE.GenerateXml(writer);
            if (VoE != null) VoE.GenerateXml(writer);

            writer.WriteEndElement();
        }
    };

    /// <summary>
    /// Start and Length of the mailbox area the master writes, as filled in by
    /// EcDependencyMailbox.Update.
    /// </summary>
    class EcDependencyMailboxSendInfo
    {
        public UINT Start { get; set; }

        public UINT Length { get; set; }

        public void GenerateXml(XmlWriter writer)
        {
            writer.WriteStartElement("Send");

            // Values are written as decimal text.
            writer.WriteElementString("Start", Start.ToString());
            writer.WriteElementString("Length", Length.ToString());

            writer.WriteEndElement();
        }
    };

    /// <summary>
    /// Receive area of the mailbox; PollTime and StatusBitAddr are optional and are written only
    /// when set.
    /// </summary>
    class EcDependencyMailboxRecvInfo
    {
        public UINT Start { get; set; }

        public UINT Length { get; set; }

        public UINT? PollTime { get; set; }

        public UINT? StatusBitAddr { get; set; }

        public void GenerateXml(XmlWriter writer)
        {
            writer.WriteStartElement("Recv");
            writer.WriteElementString("Start", Start.ToString());
            writer.WriteElementString("Length", Length.ToString());

            // Set only for polling slaves and StatusBitAddr only for mailbox-state slaves, so a
            // slave normally writes at most one of the two.
            if (PollTime != null)
            {
                writer.WriteElementString("PollTime", PollTime.ToString());
            }

            if (StatusBitAddr != null)
            {
                writer.WriteElementString("StatusBitAddr", StatusBitAddr.ToString());
            }

            writer.WriteEndElement();
        }
    };
}
