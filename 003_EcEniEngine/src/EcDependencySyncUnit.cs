using System;
using System.Collections.Generic;
using System.Linq;

namespace EcEniEngine
{
    /// <summary>
    /// The PDOs of one direction of one sync unit of a slave, as placed in the process image.
    /// </summary>
    class EcDependencySyncUnit
    {
        public EcDependencySyncUnit(EcConfigSlave slaveCfg, int suIdx)
        {
            SlaveConfig = slaveCfg;
            SuIdx = suIdx;
            PdoList = new List<EcDependencyPdo>();
        }

        public EcConfigSlave SlaveConfig { get; private set; }
        /// <summary>Index of the sync unit in the slave's ESI information.</summary>
        public int SuIdx { get; private set; }
        public List<EcDependencyPdo> PdoList { get; set; }
        /// <summary>The slave maps this data with an FMMU, so logical commands reach it.</summary>
        public bool FmmuPresent { get; set; }
        /// <summary>The pair this unit was added to.</summary>
        public EcDependencySyncUnitPair SuPair { get; set; }

        public EcInfoSyncUnit Information
        {
            get { return SlaveConfig.Information.SyncUnits[SuIdx]; }
        }

        public EcPdoType Type
        {
            get { return PdoList[0].Information.Type; }
        }

        public uint BitLen
        {
            get { return (uint)PdoList.Sum(pdo => pdo.Information.BitLen); }
        }

        /// <summary>Bit offset in the process image (of its pair).</summary>
        public uint Offset
        {
            get { return SuPair == null ? 0 : SuPair.Offset; }
        }

        public bool HasSyncManager(int smIdx)
        {
            return PdoList.Any(pdo => pdo.Information.Sm == smIdx);
        }

        /// <summary>The largest bit length of an entry; 1 when all entries are single bits.</summary>
        public uint SearchMaximumVariableSize()
        {
            var sizes = PdoList.SelectMany(pdo => pdo.Information.PdoEntries).Where(e => e.Index != 0).Select(e => e.BitLen).ToList();
            return sizes.Count == 0 ? 0 : sizes.Max();
        }

        /// <summary>Sets the bit offsets of the entries, one after the other from the unit's offset.</summary>
        public void PlaceEntries()
        {
            var bitOffs = Offset;
            foreach (var pdo in PdoList)
            {
                foreach (var entry in pdo.PdoEntries)
                {
                    entry.BitOffs = bitOffs;
                    bitOffs += entry.Information.BitLen;
                }
            }
        }
    }

    /// <summary>
    /// One or two sync units (outputs first) exchanged by one command: with two, an LRW carries
    /// outputs and inputs at the same place of the image.
    /// </summary>
    class EcDependencySyncUnitPair
    {
        private readonly bool _useLrw;

        public EcDependencySyncUnitPair(bool useLrw = true)
        {
            _useLrw = useLrw;
            LogicalAddress = new EcDependencyLogicalAddress();
        }

        public EcDependencySyncUnit Su1 { get; private set; }
        public EcDependencySyncUnit Su2 { get; private set; }
        public EcProcessDataCommandType CommandType { get; set; }
        public EcDependencyLogicalAddress LogicalAddress { get; private set; }
        /// <summary>Bit offset in the process image.</summary>
        public uint Offset { get; set; }

        public EcConfigSlave SlaveConfig
        {
            get { return Su1.SlaveConfig; }
        }

        public uint BitLen
        {
            get { return Su2 == null ? Su1.BitLen : Math.Max(Su1.BitLen, Su2.BitLen); }
        }

        /// <summary>Data the slave maps with an FMMU is exchanged by logical commands, other data per slave.</summary>
        public bool UseLogicalCommand
        {
            get { return Su1.FmmuPresent; }
        }

        /// <summary>
        /// What this slave adds to the working counter of its command: 1 for a read or a write;
        /// with LRW 1 for reading and 2 for writing.
        /// </summary>
        public uint WkcIncrement
        {
            get
            {
                if (CommandType != EcProcessDataCommandType.ELrw) return 1;
                var units = Su2 == null ? new[] { Su1 } : new[] { Su1, Su2 };
                return (uint)((units.Any(su => su.Type == EcPdoType.EInput) ? 1 : 0) +
                              (units.Any(su => su.Type == EcPdoType.EOutput) ? 2 : 0));
            }
        }

        public void Add(EcDependencySyncUnit su)
        {
            if (Su1 == null) Su1 = su;
            else Su2 = su;
            su.SuPair = this;

            if (_useLrw && Su2 != null) CommandType = EcProcessDataCommandType.ELrw;
            else CommandType = Su1.Type == EcPdoType.EOutput ? EcProcessDataCommandType.ELwr : EcProcessDataCommandType.ELrd;
        }
    }

    /// <summary>
    /// A bit address in the logical address space of the EtherCAT segment.
    /// </summary>
    class EcDependencyLogicalAddress
    {
        public ulong StartAddress { get; set; }
    }

    /// <summary>
    /// A logical datagram (LRD, LWR or LRW) under construction: the pairs it carries, its length
    /// and expected working counter.
    /// </summary>
    class EcDependencyLogicalCommand
    {
        public EcDependencyLogicalCommand(EcProcessDataCommandType commandType, uint workingCounter)
        {
            CommandType = commandType;
            WorkingCounter = workingCounter;
            SyncUnitPairs = new List<EcDependencySyncUnitPair>();
        }

        public EcProcessDataCommandType CommandType { get; private set; }
        public uint WorkingCounter { get; set; }
        public uint BitLen { get; set; }
        public List<EcDependencySyncUnitPair> SyncUnitPairs { get; private set; }

        /// <summary>The logical address of the first pair, where the datagram starts.</summary>
        public EcDependencyLogicalAddress LogicalAddress
        {
            get { return SyncUnitPairs[0].LogicalAddress; }
        }

        /// <summary>The image offset of the first pair.</summary>
        public uint Offset
        {
            get { return SyncUnitPairs[0].Offset; }
        }
    }

    /// <summary>
    /// A PDO of a slave as it goes into the ENI.
    /// </summary>
    class EcDependencyPdo
    {
        public EcDependencyPdo(EcConfigSlave slaveCfg, EcInfoPdo info)
        {
            SlaveConfig = slaveCfg;
            Information = info;
            PdoEntries = info.PdoEntries.Select(e => new EcDependencyPdoEntry(e)).ToList();
        }

        public EcConfigSlave SlaveConfig { get; private set; }
        public EcInfoPdo Information { get; private set; }
        public List<EcDependencyPdoEntry> PdoEntries { get; private set; }
    }

    class EcDependencyPdoEntry
    {
        public EcDependencyPdoEntry(EcInfoPdoEntry info)
        {
            Information = info;
        }

        public EcInfoPdoEntry Information { get; private set; }
        /// <summary>Bit offset in the process image.</summary>
        public uint BitOffs { get; set; }
    }

    /// <summary>
    /// The assigned PDOs of a slave (those on a sync manager).
    /// </summary>
    class EcDependencyProcessData
    {
        public EcDependencyProcessData()
        {
            PdoList = new List<EcDependencyPdo>();
        }

        public List<EcDependencyPdo> PdoList { get; private set; }
    }
}
