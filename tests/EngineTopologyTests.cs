using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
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

        private static void AssertValid(EcEniDevice device)
        {
            EcEniSlave slave;
            string rule;
            Assert.True(device.VerifyValidTopology(out slave, out rule), rule);
        }

        [Fact]
        public void SlavesAddedMovedAndRemovedKeepAValidPortTopology()
        {
            var device = _file.Device;
            var coupler = Create(Coupler);
            var t1 = Create(Terminal);
            var t2 = Create(Terminal);
            var coupler2 = Create(Coupler);
            Assert.True(device.AddSlave(coupler));
            Assert.True(device.AddSlave(coupler, null, t1));
            // an E-Bus terminal does not go on the coupler's Ethernet port B, nor on the master
            Assert.False(coupler.AppendSlave(t2, EcEniSlave.SlavePort.PortName.EPortB, true));
            Assert.False(coupler.AppendSlave(t2, EcEniSlave.SlavePort.PortName.EPortB));
            Assert.True(device.AddSlave(t1, null, t2));
            Assert.True(device.AddSlave(coupler, null, coupler2));
            // frame order A, D, B, C: the second coupler on port B comes before the terminals on port C
            Assert.Equal("1<M 4<1 2<1 3<2", Topology(device));
            AssertValid(device);

            // t2 moved in front of t1: the E-Bus chain of the coupler becomes t2, t1
            Assert.True(t2.MoveSlave(t1, true));
            Assert.Equal("1<M 4<1 3<1 2<3", Topology(device));
            AssertValid(device);

            // t2 removed: t1 takes its place on the coupler's E-Bus port
            Assert.True(device.RemoveSlave(t2));
            Assert.Equal("1<M 4<1 2<1", Topology(device));
            AssertValid(device);

            // the coupler removed: the second coupler (on its Ethernet port) moves up to the master,
            // the terminal goes with the removed coupler
            Assert.True(device.RemoveSlave(coupler));
            Assert.Equal("4<M", Topology(device));
            AssertValid(device);
        }

        [Fact]
        public void RelinkToAnOccupiedPortPutsTheOccupantInTheSlotTheSlaveLeft()
        {
            var device = _file.Device;
            var coupler = Create(Coupler);
            var t1 = Create(Terminal);
            var t2 = Create(Terminal);
            var coupler2 = Create(Coupler);
            var t3 = Create(Terminal);
            Assert.True(device.AddSlave(coupler));
            Assert.True(device.AddSlave(coupler, null, t1));
            Assert.True(device.AddSlave(t1, null, t2));
            Assert.True(device.AddSlave(coupler, null, coupler2));
            Assert.Equal("1<M 4<1 2<1 3<2", Topology(device));
            // t2 (on t1's port B) lists the second coupler's port C while it is free; then t3 takes it
            Assert.Contains(t2.ParentLinks, l => l.Slave == coupler2 && l.PortName == EcEniSlave.SlavePort.PortName.EPortC);
            Assert.True(device.AddSlave(coupler2, null, t3));

            t2.OpChangeParentLink(coupler2.Address, EcEniSlave.SlavePort.PortName.EPortC);
            Assert.Equal("1<M 4<1 3<4 2<1 5<2", Topology(device));
            Assert.Same(t3, t1.Ports.Single(p => p.Name == EcEniSlave.SlavePort.PortName.EPortB).ConnectedSlave);
            AssertValid(device);
            Assert.True(device.RemoveSlave(t3));
            Assert.Equal("1<M 4<1 3<4 2<1", Topology(device));
        }

        [Fact]
        public void CoeInitCommandAddedThroughTheFacadeReachesTheEni()
        {
            var device = _file.Device;
            var coupler = Create(Coupler);
            var terminal = Create(Terminal);
            Assert.True(device.AddSlave(coupler));
            Assert.True(device.AddSlave(coupler, null, terminal));
            device.VerifyUpdateDependencies();

            var cmd = new EcEniSlaveCoe.InitCmd { Index = 0x8000, SubIndex = 2, Data = new byte[] { 0x34, 0x12 }, Comment = "limit" };
            cmd.Transition.Add(EcEniSlaveInitCmd.ETransitionHelper.Parse("PS"));
            Assert.True(terminal.CoeData.AddInitCmd(cmd));

            var eni = Path.Combine(_dir, "eni.xml");
            Assert.True(device.GenerateEni(eni));
            var initCmds = XDocument.Load(eni).Descendants("Slave").Single(s => s.Element("Info").Element("PhysAddr").Value == terminal.Address.ToString())
                .Element("Mailbox").Element("CoE").Element("InitCmds").Elements("InitCmd")
                .Select(c => string.Join(" ", new[] { "Transition", "Index", "SubIndex", "Data", "Comment" }.Select(n => c.Element(n).Value)));
            Assert.Contains("PS 32768 2 3412 limit", initCmds);
            Assert.Single(terminal.CoeData.InitCmds, c => c.Index == 0x8000 && c.SubIndex == 2);
        }

        [Fact]
        public void EniWrittenByTheEngineImportsBackWithTheSameSlavesAndPdos()
        {
            var device = _file.Device;
            var coupler = Create(Coupler);
            var t1 = Create(Terminal);
            var t2 = Create(Terminal);
            var coupler2 = Create(Coupler);
            Assert.True(device.AddSlave(coupler));
            Assert.True(device.AddSlave(coupler, null, t1));
            Assert.True(device.AddSlave(t1, null, t2));
            // ENI order 1, 4, 2, 3: the E-Bus terminals belong behind the first coupler, not the one before them
            Assert.True(device.AddSlave(coupler, null, coupler2));
            var eni = Path.Combine(_dir, "eni.xml");
            Assert.True(device.GenerateEni(eni));

            using (var imported = new EcEniFile())
            {
                Assert.True(imported.Device.ImportEni(eni));
                Assert.Equal(Describe(device), Describe(imported.Device));
                Assert.Equal(Topology(device), Topology(imported.Device));
            }
        }

        private static string[] Describe(EcEniDevice device)
        {
            device.VerifyUpdateDependencies();
            return device.Slaves.Select(s => string.Format("{0} {1:X} {2} in:{3} out:{4}", s.Address, s.ProductCode, s.Name,
                string.Join(",", s.PdosData.InputPdos.Select(p => p.Index.ToString("X"))),
                string.Join(",", s.PdosData.OutputPdos.Select(p => p.Index.ToString("X"))))).ToArray();
        }
    }
}
