/*
 * Tests EcEsiManager's ESI cache over a temporary copy of an ESI folder: building the cache,
 * reading device descriptions back into EcInfoSlave objects, reusing the cache until an ESI file
 * changes, and skipping a malformed file. The constructor installs a counting IO wrapper as
 * EcEniFile.GlobalIoManager before the manager is created. It also collects the app's
 * notifications, so each test can check how often the cache file was written and which warnings
 * were raised.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EcEniEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The engine's ESI cache (003 EcEsiCache through EcEsiManager) over a folder of two ESI files
    /// (tests/data/esicache/esi): an IO device with DC and a modular device with a dictionary.
    /// </summary>
    public class EsiCacheTests : System.IDisposable
    {
        /// <summary>Counts how often the cache file is written.</summary>
        private class CountingIo : IEcDataIo
        {
            /// <summary>
            /// The wrapped default IO, which does the real work. Tests read its EsiPath and
            /// EsiCacheFilename to reach the files on disk.
            /// </summary>
            public readonly EcDefaultFileIo Files;
            /// <summary>
            /// Incremented each time a write stream for the cache file is requested, so it counts
            /// cache saves.
            /// </summary>
            public int CacheWrites;
            public CountingIo(EcDefaultFileIo files) { Files = files; }
            public IList<string> GetEsiSet() { return Files.GetEsiSet(); }
            public Stream GetReadEsiStream(string esiName) { return Files.GetReadEsiStream(esiName); }
            public Stream GetReadRelativeFileStream(string reference, string referer) { return Files.GetReadRelativeFileStream(reference, referer); }
            public Stream GetReadEsiCacheStream() { return Files.GetReadEsiCacheStream(); }
            public Stream GetWriteEsiCacheStream() { CacheWrites++; return Files.GetWriteEsiCacheStream(); }
            /// <summary>
            /// The schema members return null instead of delegating to Files, unlike the other
            /// members.
            /// </summary>
            public string GetSchemaPath() { return null; }
            public Stream GetReadSchemaStream(string fileName) { return null; }
            public string GetLogFileName() { return Files.GetLogFileName(); }
            public void ReleaseStream(Stream stream) { Files.ReleaseStream(stream); }
        }

        /// <summary>
        /// Every notification code with its arguments, in arrival order, filled by the handler
        /// added in the constructor.
        /// </summary>
        private readonly List<KeyValuePair<EcEniEngineCode, object[]>> _notes = new List<KeyValuePair<EcEniEngineCode, object[]>>();
        private readonly CountingIo _io;
        private readonly EcEsiManager _manager;
        private readonly string _dir;

        public EsiCacheTests()
        {
            // A random folder per test instance keeps tests from sharing ESI copies or a cache
            // file.
            var dir = _dir = Path.Combine(Path.GetTempPath(), "esicache-" + Path.GetRandomFileName());
            var esiDir = Path.Combine(dir, "EtherCAT");
            Directory.CreateDirectory(esiDir);
            foreach (var file in Directory.GetFiles(Path.Combine("data", "esicache", "esi")))
                File.Copy(file, Path.Combine(esiDir, Path.GetFileName(file)));

            // EsiPath is given with a trailing separator. The cache file lives in the parent
            // folder, beside the ESI folder rather than inside it.
            _io = new CountingIo(new EcDefaultFileIo { EsiPath = esiDir + Path.DirectorySeparatorChar, EsiCacheFilename = Path.Combine(dir, "ESICache.xml") });
            // Assigned before EcEsiManager.Create, so the manager built next reads and writes
            // through the counting wrapper.
            EcEniFile.GlobalIoManager = _io;
            var app = new EcEniEngineApp();
            app.NotificationEvent += (code, args) => _notes.Add(new KeyValuePair<EcEniEngineCode, object[]>(code, args));
            _manager = EcEsiManager.Create(app);
        }

        public void Dispose()
        {
            // Removes the ESI copies and the cache file together.
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Finds the first cache row for vendor 0x2A0 with the given product code and revision,
        /// then maps its FileId back to an ESI file name. It fetches that device's XML by DeviceIdx
        /// and deserializes it with language tag 1033 and an empty module type list.
        /// </summary>
        private EcInfoSlave ReadInfo(uint productCode, uint revisionNo)
        {
            var row = _manager.FindFirstDevice(0x2A0, productCode, revisionNo);
            Assert.NotNull(row);
            var data = _manager.HitDevice(_manager.FindEsiFileNameByFileId(row.FileId), row.DeviceIdx);
            var info = new EcInfoSlave();
            info.DeserializeXml(new EcSerializationInfo { LanguageTag = "1033", SlaveConfiguration = new EcConfigSlave() }, data, new Dictionary<string, EcInfoModuleTypeList>());
            return info;
        }

        [Fact]
        public void CacheBuiltFromFolderFindsDevicesWithPdosSmsAndDcModes()
        {
            // With no cache file present yet, LoadCache builds the cache from the folder and
            // writes the file.
            Assert.True(_manager.LoadCache());
            Assert.True(File.Exists(_io.Files.EsiCacheFilename));

            var io = ReadInfo(0x1001, 0x10000);
            Assert.Equal("Test IO 4DI/4DO", io.Name);
            Assert.Equal(new[] { EcSyncManagerType.EOutputs, EcSyncManagerType.EInputs }, io.SyncManagers.Select(sm => sm.Type).ToArray());
            Assert.Equal(0x1000u, io.SyncManagers[0].StartAddress);
            Assert.Equal(0x1600u, io.OutputPdos.Single().Index);
            Assert.Equal(8u, io.OutputPdos[0].BitLen);
            Assert.Equal(0x6000u, io.InputPdos.Single().PdoEntries.Single().Index);
            Assert.Equal(new[] { "FreeRun", "DcSync" }, io.Dc.OpModes.Select(o => o.Name));
            var sync = io.Dc.OpModes[1];
            Assert.True(sync.Sync0Enabled && sync.SyncOutEnabled && !sync.Sync1Enabled);
            // The Sync0 shift time is kept as a negative value, not clamped to zero.
            Assert.Equal(-1000, sync.ShiftTimeSync0);
            Assert.Equal(1, sync.FactorCycleTimeSync0);

            var modular = ReadInfo(0x2001, 0x1);
            Assert.True(modular.MdpSupported);
            Assert.True(modular.Mailbox.MboxStateSupported);
            Assert.Equal(EcTransitionType.EPs, modular.Mailbox.CoE.CoEInitCommands.Single().Transition.Single());
            Assert.Equal(new byte[] { 1, 0 }, modular.Mailbox.CoE.CoEInitCommands[0].Data);
            var slot = modular.Slots.Single();
            // ModuleAllowed gives true for the first module and false for the second, so the slot
            // accepts only the first.
            Assert.Equal(new[] { true, false }, modular.Modules.Select(m => slot.ModuleAllowed(m)));
            Assert.True(modular.Modules[0].TxPdo.Single().DependOnSlot);
            Assert.Equal("Setting", modular.FirstProfile.ObjectDictionary.Objects[0x8000].Name);
        }

        [Fact]
        public void CacheReloadedUntilAnEsiFileChanges()
        {
            // The second LoadCache finds the cache current and does not rewrite it, so exactly one
            // write is counted.
            _manager.LoadCache();
            _manager.LoadCache();
            Assert.Equal(1, _io.CacheWrites);
            Assert.NotNull(_manager.FindFirstDevice(0x2A0, 0x2001, 0x1));

            // Changing one ESI file on disk, without touching its devices, is enough to make the
            // next LoadCache write the cache again.
            File.AppendAllText(Path.Combine(_io.Files.EsiPath, "TestIo.xml"), "<!-- changed -->");
            _manager.LoadCache();
            Assert.Equal(2, _io.CacheWrites);
        }

        [Fact]
        public void MalformedEsiReportedAndSkipped()
        {
            File.Copy(Path.Combine("data", "esicache", "Broken.xml"), Path.Combine(_io.Files.EsiPath, "Broken.xml"));
            _manager.LoadCache();

            // The warning's first argument is the bare file name of the broken ESI.
            Assert.Contains(_notes, n => n.Key == EcEniEngineCode.EWrnParsingEsiFileFailed && (string)n.Value[0] == "Broken.xml");
            Assert.NotNull(_manager.FindFirstDevice(0x2A0, 0x1001, 0x10000));
            // Only the two valid files contribute devices; the broken file adds none.
            Assert.Equal(2, _manager.Devices.Device.Count());
        }
    }
}
