/*
 * Builds EtherCAT configurations with EcEniEngine from test ESI files, writes them as ENI XML and
 * checks selected elements: slave addresses and init commands, CoE init commands, cyclic frame
 * commands, trace data length and the process image. The constructor copies the ESI files into a
 * new temporary folder and points the global IO manager at that folder and at a cache file inside
 * it, and Dispose deletes the folder. AddSlave and EniConfig are the shared steps: a slave is
 * looked up in the ESI cache by vendor and product and given its defaults and station address,
 * then the device's dependencies are updated before the ENI is written to memory and parsed.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EcEniEngine;
using Xunit;

// The engine's ESI cache and its IO manager are process-wide, so tests using them run one by one.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// ENI generation (003 EcConfigDevice/EcDependencyEni) for a device of two slaves read from the
    /// ESI files in tests/data/engine/esi: a drive with PDOs and a CoE init command, and an input
    /// terminal with distributed clocks.
    /// </summary>
    public class EngineEniTests : System.IDisposable
    {
        /// <summary>
        /// The temporary folder for the ESI copies and the cache file; Dispose removes it with
        /// everything in it.
        /// </summary>
        private readonly string _dir;

        public EngineEniTests()
        {
            _dir = Path.Combine(Path.GetTempPath(), "engine-" + Path.GetRandomFileName());
            var esiDir = Path.Combine(_dir, "EtherCAT");
            Directory.CreateDirectory(esiDir);
            foreach (var file in Directory.GetFiles(Path.Combine("data", "engine", "esi")))
                File.Copy(file, Path.Combine(esiDir, Path.GetFileName(file)));
            // Each test instance replaces the process-wide manager, so every test reads the ESI
            // files and the cache in its own folder.
            EcEniFile.GlobalIoManager = new EcDefaultFileIo { EsiPath = esiDir + Path.DirectorySeparatorChar, EsiCacheFilename = Path.Combine(_dir, "ESICache.xml") };
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private static EcConfigSlave AddSlave(EcConfigDevice device, EcEsiManager esi, uint productCode, uint physAddr)
        {
            // The row found gives the ESI file id and the device index within that file, which the
            // next two lookups use.
            var row = esi.FindFirstDevice(0x2A1, productCode, 1);
            var slave = new EcConfigSlave(device);
            slave.Id.VendorId = 0x2A1;
            slave.Id.EsiFileName = esi.FindEsiFileNameByFileId(row.FileId);
            slave.Id.DeviceData = esi.HitDevice(slave.Id.EsiFileName, row.DeviceIdx);
            slave.LoadEsiDefaults("1033", false);
            // Set after the defaults are loaded; this is the station address the ENI later reports
            // as PhysAddr.
            slave.Settings.PhysAddr = physAddr;
            slave.UpdateDependency();
            device.Slaves.Add(slave);
            return slave;
        }

        /// <summary>The Config element of the ENI the device writes, its dependencies updated first.</summary>
        private static XElement EniConfig(EcConfigDevice device)
        {
            // Dependencies are updated before WriteEni so the ENI covers every slave added; the
            // stream is decoded as UTF-8 and parsed to reach Config.
            device.UpdateDependencies();
            var stream = new MemoryStream();
            Assert.True(device.WriteEni(stream));
            return XDocument.Parse(System.Text.Encoding.UTF8.GetString(stream.ToArray())).Root.Element("Config");
        }

        [Fact]
        public void DeviceOfTwoSlavesWritesTheEni()
        {
            var app = new EcEniEngineApp();
            var esi = EcEsiManager.Create(app);
            Assert.True(esi.LoadCache());
            var device = app.CreateDevice();
            device.Description = "Test Master";
            device.Settings.CycleTimeUs = 1000;
            AddSlave(device, esi, 0x2001, 1001);
            AddSlave(device, esi, 0x3001, 1002);

            var config = EniConfig(device);

            Assert.Equal("Test Master", (string)config.Element("Master").Element("Info").Element("Name"));
            var slaves = config.Elements("Slave").ToList();
            // Each pair is PhysAddr/AutoIncAddr: the first slave has auto-increment address 0 and
            // the second -1, following their order in device.Slaves.
            Assert.Equal(new[] { "1001/0", "1002/-1" }, slaves.Select(s => s.Element("Info").Element("PhysAddr").Value + "/" + s.Element("Info").Element("AutoIncAddr").Value));

            // Per transition: the station address and mailbox in IP, process data SMs and FMMUs
            // (logical 0x10000800, 2 bytes, from SM2 written / SM3 read) in PS, DC activation in SO.
            Assert.Equal(new[]
            {
                "IP 16 E903", "IP 2048 0010800026000100", "IP 2056 8010800022000100",
                "PS 2064 0011020064000100", "PS 2072 8011020020000100",
                "PS 1536 00080010020000070011000201000000", "PS 1552 00080010020000078011000101000000",
                "IP 1568 00000009010000000D08030101000000"
            }, InitCmds(slaves[0]));
            Assert.Equal(new[] { "IP 16 EA03", "PS 2048 0010010020000100", "PS 1536 00000010010000070010000101000000", "PS 2464 40420F00", "SO 2432 0003" }, InitCmds(slaves[1]));
            // Only CoE commands with SubIndex 1 are compared, and Index is in decimal: 7186 and
            // 7187 are 0x1C12 and 0x1C13, the standard SM2 and SM3 PDO assignment objects.
            Assert.Equal(new[] { "7186 1 0016", "7187 1 001A", "32768 1 0A00" },
                slaves[0].Descendants("CoE").Single().Descendants("InitCmd").Where(c => c.Element("SubIndex").Value == "1")
                    .Select(c => c.Element("Index").Value + " " + c.Element("SubIndex").Value + " " + c.Element("Data").Value));
            // The input terminal, the slave with distributed clocks, is the reference clock.
            Assert.Equal("true", (string)slaves[1].Element("DC").Element("ReferenceClock"));

            // Cyclic frame: the input terminal by LRD (WKC 1), the drive by LRW (WKC 1 read + 2 write).
            var pd = config.Element("Cyclic").Element("Frame").Elements("Cmd").Where(c => c.Element("Addr") != null && c.Element("Cnt") != null)
                .Select(c => string.Join(" ", new[] { "Cmd", "Addr", "DataLength", "Cnt", "InputOffs" }.Select(n => c.Element(n).Value)));
            // Only commands that have both Addr and Cnt are kept; 268435456 and 268437504 are
            // 0x10000000 and 0x10000800, and the drive's InputOffs of 1 puts it after the
            // terminal's single byte.
            Assert.Equal(new[] { "10 268435456 1 1 0", "12 268437504 2 3 1" }, pd);

            var image = config.Element("ProcessImage");
            // Each variable is given as Name@BitOffs within its input or output area.
            Assert.Equal(new[] { "Test DC Input.Channel 1.Value@0", "Test Drive.Status.Position@8" }, Variables(image.Element("Inputs")));
            Assert.Equal(new[] { "Test Drive.Control.Setpoint@8" }, Variables(image.Element("Outputs")));
        }

        [Fact]
        public void TraceDataCoversThePaddingBeforeByteSizedVariables()
        {
            var app = new EcEniEngineApp();
            var esi = EcEsiManager.Create(app);
            Assert.True(esi.LoadCache());
            var device = app.CreateDevice();
            AddSlave(device, esi, 0x3001, 1001);
            foreach (var bits in new uint[] { 1, 8, 1, 8 })
                device.Settings.TraceVariables.Add(new EcConfigDeviceTraceVariable { Name = "T" + device.Settings.TraceVariables.Count, BitSize = bits });

            var config = EniConfig(device);

            // 1 bit, 7 bits padding, 8 bits, 1 bit, 7 bits padding, 8 bits: the last variable ends at byte 4
            var trace = config.Element("Cyclic").Element("Frame").Elements("Cmd").Single(c => (string)c.Element("Comment") == "PD; NOP; Trace Data");
            Assert.Equal("4", trace.Element("DataLength").Value);
        }

        [Fact]
        public void EniOfADriveWithPdoAssignmentImportsBackWithTheSameCoeInitCmds()
        {
            using (var file = new EcEniFile())
            {
                Assert.True(file.EsiManager.LoadCache());
                // A drive of vendor 0x2A1 with product code 0x2001, created and added in one step
                // through the file's own device.
                Assert.True(file.Device.AddSlave(file.Device.CreateSlave(0x2A1, 0x2001, 1)));
                var eni = Path.Combine(_dir, "eni.xml");
                var eni2 = Path.Combine(_dir, "eni2.xml");
                Assert.True(file.Device.GenerateEni(eni));
                using (var imported = new EcEniFile())
                {
                    // the generated PDO assignment commands (fixed) are not taken over a second time
                    Assert.True(imported.Device.ImportEni(eni));
                    Assert.True(imported.Device.GenerateEni(eni2));
                }
                // Both files give the same CoE list in the same order, which shows the import did
                // not add the PDO assignment commands a second time.
                Assert.Equal(CoeInitCmds(eni), CoeInitCmds(eni2));
            }
        }

        private static string[] CoeInitCmds(string eni)
        {
            // Each CoE InitCmd becomes "Index:SubIndex Data"; Single requires exactly one CoE
            // element in the file.
            return XDocument.Load(eni).Descendants("CoE").Single().Descendants("InitCmd")
                .Select(c => c.Element("Index").Value + ":" + c.Element("SubIndex").Value + " " + c.Element("Data").Value).ToArray();
        }

        [Fact]
        public void SlaveWithoutFmmuIsReadByStationAddress()
        {
            var app = new EcEniEngineApp();
            var esi = EcEsiManager.Create(app);
            Assert.True(esi.LoadCache());
            var device = app.CreateDevice();
            // Clearing the slave's FMMUs before the ENI is written is what leads to the
            // station-addressed read checked below.
            AddSlave(device, esi, 0x3001, 1002).Information.Fmmus.Clear();

            var config = EniConfig(device);

            // Without an FMMU the input SM (0x1000) is read by FPRD (4) at the station address.
            var pd = config.Element("Cyclic").Element("Frame").Elements("Cmd").Where(c => (string)c.Element("Adp") == "1002")
                .Select(c => string.Join(" ", new[] { "Cmd", "Adp", "Ado", "DataLength" }.Select(n => c.Element(n).Value)));
            // Cmd 4 at Adp 1002, the slave's station address, with Ado 4096 (0x1000) and one byte
            // of data.
            Assert.Equal(new[] { "4 1002 4096 1" }, pd);
        }

        private static string[] InitCmds(XElement slave)
        {
            // Each init command becomes "Transition Ado Data", in document order.
            return slave.Element("InitCmds").Elements("InitCmd")
                .Select(c => c.Element("Transition").Value + " " + c.Element("Ado").Value + " " + c.Element("Data").Value).ToArray();
        }

        private static string[] Variables(XElement area)
        {
            return area.Elements("Variable").Select(v => v.Element("Name").Value + "@" + v.Element("BitOffs").Value).ToArray();
        }
    }
}
