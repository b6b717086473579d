/*
 * Moves master sync units and sync unit pairs between the device's configuration settings and
 * plain lists. Read copies them from the settings, and Write replaces the settings' contents and
 * then has the device update its dependencies unless told to skip it. The ReadGenerated methods
 * read the process image built by that update instead, optionally refreshing dependencies first.
 * The lists and the settings hold separate objects, so changes reach the other side only through
 * Read or Write.
 */
using System.Collections.Generic;
using System.Linq;

namespace EcEniEngine
{
    /// <summary>
    /// The master sync units of a device and the pairs that assign slave sync units to them, as
    /// configured (Read/Write) and as the last dependency update placed them (ReadGenerated*).
    /// </summary>
    public class EcEniDeviceCyclicTasks
    {
        public class MasterSyncUnit
        {
            public ushort SyncUnitId { get; set; }
            public string TaskId { get; set; }
            public string Name { get; set; }
            public bool UseFixedOffsets { get; set; }
            public uint InputOffset { get; set; }
            public uint OutputOffset { get; set; }
        }

        public class SyncUnitPair
        {
            /// <summary>The master sync unit (MasterSyncUnit.SyncUnitId).</summary>
            public uint SyncUnit { get; set; }
            public uint SlaveAddress { get; set; }
            /// <summary>The index of the slave's sync unit.</summary>
            public int SlaveSu { get; set; }
        }

        private readonly EcEniDevice _device;

        /// <summary>
        /// Instances come from Create, and both lists stay empty until Read is called.
        /// </summary>
        private EcEniDeviceCyclicTasks(EcEniDevice device)
        {
            _device = device;
            MasterSyncUnits = new List<MasterSyncUnit>();
            SyncUnitPairs = new List<SyncUnitPair>();
        }

        public List<MasterSyncUnit> MasterSyncUnits { get; private set; }
        public List<SyncUnitPair> SyncUnitPairs { get; private set; }

        private EcConfigDeviceSettings Settings
        {
            get { return _device.ConfigDevice.Settings; }
        }

        public static EcEniDeviceCyclicTasks Create(EcEniDevice device)
        {
            return new EcEniDeviceCyclicTasks(device);
        }

        public void Read()
        {
            // Replaces both lists with fresh copies of the settings' entries.
            MasterSyncUnits = Settings.MasterSyncUnits.Select(ToMasterSyncUnit).ToList();
            SyncUnitPairs = Settings.SyncUnitPairs.Select(ToSyncUnitPair).ToList();
        }

        public void Write(List<MasterSyncUnit> masterSyncUnits, List<SyncUnitPair> syncUnitPairs, bool skipUpdateDependencies = false)
        {
            // Copies into new configuration objects; the lists passed in are not kept, and
            // MasterSyncUnits and SyncUnitPairs stay as they were.
            var msus = masterSyncUnits.Select(m => new EcConfigDeviceMasterSyncUnit
            {
                SyncUnitId = m.SyncUnitId,
                TaskId = m.TaskId,
                Name = m.Name,
                UseFixedOffsets = m.UseFixedOffsets,
                InputOffset = m.InputOffset,
                OutputOffset = m.OutputOffset
            }).ToList();
            var pairs = syncUnitPairs.Select(p => new EcConfigDeviceSyncUnitPair { SyncUnit = p.SyncUnit, SlaveAddress = p.SlaveAddress, SlaveSu = p.SlaveSu }).ToList();
            // Clear and AddRange keep the settings' list instances and replace only their
            // contents.
            Settings.MasterSyncUnits.Clear();
            Settings.MasterSyncUnits.AddRange(msus);
            Settings.SyncUnitPairs.Clear();
            Settings.SyncUnitPairs.AddRange(pairs);
            // Skipping the update lets a caller batch several writes before a single dependency
            // update.
            if (!skipUpdateDependencies) _device.UpdateDependencies();
        }

        /// <summary>A master sync unit id used by no master sync unit and no group yet (from 1).</summary>
        public ushort GenerateMsuId()
        {
            // Ids of master sync units and groups all count as used, and the result is one above
            // the highest. With ids 1 and 3 plus a group using 2, the result is 4, and gaps are
            // never reused. With nothing used the result is 1, and a highest id of 65535 makes the
            // cast give 0.
            var used = Settings.MasterSyncUnits.Select(m => (uint)m.SyncUnitId)
                .Concat(_device.Groups.Select(g => (uint)g.MsuId)).ToList();
            return (ushort)(used.Count == 0 ? 1 : used.Max() + 1);
        }

        /// <summary>The master sync units with the offsets the process image gave them.</summary>
        public List<MasterSyncUnit> ReadGeneratedMasterSyncUnits(bool updateDependencies)
        {
            if (updateDependencies) _device.VerifyUpdateDependencies();
            var image = _device.ConfigDevice.Dependency.ProcessImage;
            // Before any process image exists, the result is an empty list.
            if (image == null) return new List<MasterSyncUnit>();
            return image.MasterSyncUnits.Select(m =>
            {
                var msu = ToMasterSyncUnit(m.Settings);
                // The offsets come from the process image and replace those copied from the unit's
                // settings.
                msu.InputOffset = m.InputOffset;
                msu.OutputOffset = m.OutputOffset;
                return msu;
            }).ToList();
        }

        /// <summary>The sync unit pairs the process image was built with.</summary>
        public List<SyncUnitPair> ReadGeneratedSyncUnitPairs(bool updateDependencies)
        {
            if (updateDependencies) _device.VerifyUpdateDependencies();
            var image = _device.ConfigDevice.Dependency.ProcessImage;
            if (image == null) return new List<SyncUnitPair>();
            // These are the pairs the image was built from, which can differ from the configured
            // ones after a Write that skipped the update.
            return image.MasterSyncUnitPairs.Select(ToSyncUnitPair).ToList();
        }

        private static MasterSyncUnit ToMasterSyncUnit(EcConfigDeviceMasterSyncUnit m)
        {
            return new MasterSyncUnit
            {
                SyncUnitId = m.SyncUnitId,
                TaskId = m.TaskId,
                Name = m.Name,
                UseFixedOffsets = m.UseFixedOffsets,
                InputOffset = m.InputOffset,
                OutputOffset = m.OutputOffset
            };
        }

        private static SyncUnitPair ToSyncUnitPair(EcConfigDeviceSyncUnitPair p)
        {
            return new SyncUnitPair { SyncUnit = p.SyncUnit, SlaveAddress = p.SlaveAddress, SlaveSu = p.SlaveSu };
        }
    }
}
