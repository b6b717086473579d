using System.Collections.Generic;
using System.IO;
using System.Linq;
using EcEniEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 003 engine facade (EcEniFile, EcEniDevice, EcEniSlave) over the ESI files in
    /// tests/data/engine4/esi: a coupler (Ethernet in and out, E-Bus out) and an E-Bus terminal with
    /// PDOs and a CoE mailbox.
    /// </summary>
    public class EngineTopologyTests : System.IDisposable
    {
        private const uint Vendor = 0x2A4;
        private const uint Coupler = 0x4001;
        private const uint Terminal = 0x4002;

        private readonly string _dir;
        private readonly EcEniFile _file;

        public EngineTopologyTests()
        {
            _dir = Path.Combine(Path.GetTempPath(), "engine4-" + Path.GetRandomFileName());
            var esiDir = Path.Combine(_dir, "EtherCAT");
            Directory.CreateDirectory(esiDir);
            foreach (var file in Directory.GetFiles(Path.Combine("data", "engine4", "esi")))
                File.Copy(file, Path.Combine(esiDir, Path.GetFileName(file)));
            EcEniFile.GlobalIoManager = new EcDefaultFileIo { EsiPath = esiDir + Path.DirectorySeparatorChar, EsiCacheFilename = Path.Combine(_dir, "ESICache.xml") };
            _file = new EcEniFile();
            Assert.True(_file.EsiManager.LoadCache());
        }

        public void Dispose()
        {
            _file.Dispose();
            Directory.Delete(_dir, true);
        }

        private EcEniSlave Create(uint productCode)
        {
            var slave = _file.Device.CreateSlave(Vendor, productCode, 1);
            Assert.True(slave.IsEsiInfoValid);
            return slave;
        }

        private static string Topology(EcEniDevice device)
        {
            device.VerifyUpdateDependencies();
            return string.Join(" ", device.Slaves.Select(s => s.Address + "<" + (s.Parent == null ? "-" : s.Parent.IsRootSlave ? "M" : s.Parent.Address.ToString())));
        }

        [Fact]
        public void Explore()
        {
            var device = _file.Device;
            var coupler = Create(Coupler);
            Assert.True(device.AddSlave(coupler));
            var t1 = Create(Terminal);
            Assert.True(device.AddSlave(coupler, null, t1));
            var path = Path.Combine(_dir, "eni.xml");
            Assert.True(device.GenerateEni(path));
            System.Console.WriteLine(Topology(device));
            System.Console.WriteLine(File.ReadAllText(path));
        }
    }
}
