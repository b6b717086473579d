/*
 * Exercises the ESI parser, the INI writer, the cache and the installer against the XML samples in
 * data/esi under the test output folder. Each test parses an ESI from a sample, or from a copy
 * edited by SampleWith. It then checks the parsed values, a device INI written and read back
 * through the Ini class, or an ESICache round-tripped through XML. Tests that write files get
 * their own folder from NewTempFolder, so they share no files. InstallsEsiSkippingCachedDevice
 * also sets the static EsiInstallOperator.ECAT_PROGRAM_DATA, which stays set for any later code in
 * the same process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Delta.ESIInstall;
using Delta.ESIPaser;
using Delta.ESIPaser.EsiCache;
using Delta.General.IO;
using Ini = Delta.IO.Ini;
using DevExpress.XtraSplashScreen;
using Xunit;

namespace Tests
{
    public class EsiTests
    {
        private static string Data(string name)
        {
            // Resolves against the application base directory rather than the working directory,
            // so the samples are found wherever the runner starts.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "esi", name);
        }

        private static string NewTempFolder()
        {
            // The "N" format gives 32 hex digits without hyphens, so each call yields a new, empty
            // folder.
            var folder = Path.Combine(Path.GetTempPath(), "esitests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void ParsesVendorGroupsDevicesPdosInitCmdsOpModesAndModules()
        {
            var esi = new ESI(Data("esi-sample.xml"));
            Assert.True(esi.ParseResult);
            Assert.Equal(0x1DDu, esi.Vendor.Id);
            Assert.Equal("IO", esi.Groups.Single().Type);
            var device = esi.Devices.Single();
            Assert.Equal(0x10305070u, device.ProductCode);
            Assert.Equal(2, device.RxPdos[0].PdoEntries.Count);
            Assert.Equal(new uint[] { 0x1A01 }, device.TxPdos[0].Excludes);
            Assert.Equal(0x6060u, device.InitCmd.Single().Index);
            Assert.Equal(new[] { "FreeRun", "DC" }, device.Dc.OpModes.Select(x => x.Name));
            // DefaultData is little-endian hex: "0800" is 8.
            Assert.Equal("8", device.Profile.Objects.Single(x => x.Index == 0x6060).ObjectInfoTypeInfo.DefaultData);

            var second = new ESI(Data("two-devices.xml"));
            Assert.True(second.ParseResult);
            Assert.Equal(2, second.Devices.Count);
            Assert.Equal("two-devices-diag.xml", second.Devices[0].Profile.DiagFile);
            Assert.Equal("UINT", second.Devices[0].Profile.Objects.Single().Type);
            Assert.Single(second.Devices[1].Slots.SlotList);
            var module = second.Modules.Single();
            Assert.Equal(0x4001u, module.ModuleIdent);
            Assert.True(module.RxPdos.Single().DependOnSlot);
        }

        /// <summary>The sample ESI with one piece of its text replaced, written to a new folder.</summary>
        private static string SampleWith(string oldText, string newText)
        {
            // Each call writes to a fresh folder, so edited copies never collide and the sample
            // itself stays unchanged; Replace changes every occurrence of oldText.
            var path = Path.Combine(NewTempFolder(), "esi-sample.xml");
            File.WriteAllText(path, File.ReadAllText(Data("esi-sample.xml")).Replace(oldText, newText));
            return path;
        }

        [Fact]
        public void ParsesThePdosAfterOneOverwrittenByModule()
        {
            // The inserted RxPdo, index 0x1601 and marked OverwrittenByModule, sits just before
            // the fixed one; the device must end with only 0x1600, so the marked PDO is dropped
            // and parsing still reaches the one after it.
            var esi = new ESI(SampleWith("<RxPdo Fixed", "<RxPdo OverwrittenByModule=\"1\"><Index>#x1601</Index><Name>Module</Name></RxPdo><RxPdo Fixed"));
            Assert.True(esi.ParseResult);
            Assert.Equal(0x1600u, esi.Devices[0].RxPdos.Single().Index);
        }

        [Fact]
        public void ReverseByteKeepsASingleByte()
        {
            // The double space between 02 and 03 is not kept, since the result has single spaces,
            // and a lone byte comes back unchanged.
            Assert.Equal("03 02 01", "01 02  03".ReverseByte());
            Assert.Equal("0A", "0A".ReverseByte());
        }

        [Fact]
        public void WritesDeviceIniAndReadsItBack()
        {
            var esi = new ESI(Data("esi-sample.xml"));
            var path = Path.Combine(NewTempFolder(), "device.ini");
            Assert.True(esi.WriteIni(path, esi.Devices[0]));

            var ini = new Ini(path);
            Assert.Equal("Sample Vendor", ini.ReadString("Vendor", "Name", ""));
            Assert.Equal(0x10305070, ini.ReadInteger("Device", "ProductCode", 0));
            Assert.Equal("Outputs", ini.ReadString("RxPdo_0", "Sm", "", 1024));
            // The second entry of the same name gets a sequence suffix.
            Assert.Equal("Status_1", ini.ReadString("RxPdo_0_Entry_1", "Name"));
            // The init command section name carries the object index in decimal, 0x6060 being
            // 24672, followed by _0.
            Assert.Equal("UINT", ini.ReadString("InitCmd_24672_0", "Type"));
            Assert.Equal("FreeRun,DC", ini.ReadString("OpMode", "NameList"));

            // Writing, saving and opening the file anew checks that a change made through Ini
            // reaches the disk and not only memory.
            ini.WriteString("RxPdo_0", "Symbol", "Out1");
            ini.SaveToFile();
            Assert.Equal("Out1", new Ini(path).ReadString("RxPdo_0", "Symbol"));
        }

        [Fact]
        public void WritesTheInitCmdTypeOfAnObjectWhoseTypeIsNotADataType()
        {
            // Removing the UINT DataType element leaves the object's type with no matching data
            // type entry; the written INI must still carry UINT as the init command type.
            var esi = new ESI(SampleWith("<DataType><Name>UINT</Name><BitSize>16</BitSize></DataType>", ""));
            var path = Path.Combine(NewTempFolder(), "device.ini");
            Assert.True(esi.WriteIni(path, esi.Devices[0]));
            Assert.Equal("UINT", new Ini(path).ReadString("InitCmd_24672_0", "Type"));
        }

        [Fact]
        public void FindsDeviceInCacheAlsoAfterSaveAndReload()
        {
            var esi = new ESI(Data("two-devices.xml"));
            var cache = new ESICache();
            // Only the second device and the first module go into the cache, so the first device
            // must not be found, and the one cached device is expected to report SupportMdp.
            esi.UpdateCache(cache, esi.Devices[1]);
            esi.UpdateCache(cache, esi.Modules[0]);
            Assert.True(esi.IsDeviceExistInEsiCache(cache, esi.Devices[1]));
            Assert.False(esi.IsDeviceExistInEsiCache(cache, esi.Devices[0]));
            Assert.True(cache.Devices.Single().SupportMdp);

            var folder = NewTempFolder();
            // The cache is saved as ESICache.xml, the file the folder overload of
            // IsDeviceExistInEsiCache below is pointed at by folder alone.
            File.WriteAllText(Path.Combine(folder, "ESICache.xml"), XmlObjectSerializer.Serialize(cache));
            var reloaded = new ESICache();
            Assert.True(reloaded.Parse(Path.Combine(folder, "ESICache.xml")));
            Assert.True(esi.IsDeviceExistInEsiCache(reloaded, esi.Devices[1]));
            // ModuleIndent holds the same 0x4001 that the first test reads from the module's
            // ModuleIdent.
            Assert.Equal(0x4001u, reloaded.Modules.Single().ModuleIndent);
            Assert.True(esi.IsDeviceExistInEsiCache(folder, esi.Devices[1]));
            Assert.False(esi.IsDeviceExistInEsiCache(folder, esi.Devices[0]));
        }

        [Fact]
        public void InstallsEsiSkippingCachedDevice()
        {
            var root = NewTempFolder();
            // Both folders must exist before installing, since the INI files are expected under
            // ESIIni and the copied XML files under EtherCAT.
            Directory.CreateDirectory(Path.Combine(root, "ENIBuilder", "ESIIni"));
            Directory.CreateDirectory(Path.Combine(root, "ENIBuilder", "EtherCAT"));
            // A static setting, so it stays pointed at this temporary root for the rest of the
            // run.
            EsiInstallOperator.ECAT_PROGRAM_DATA = root;

            var esi = new ESI(Data("two-devices.xml"));
            var cache = new ESICache();
            esi.UpdateCache(cache, esi.Devices[1]);
            // Asked already, so no message box comes up.
            var asked = true;
            Assert.True(EsiInstallOperator.InstallEsi(esi, cache, new HashSet<string>(), ref asked, new SplashScreenManager()));

            var iniFolder = Path.Combine(root, "ENIBuilder", "ESIIni");
            // Only one of the two device INIs is expected, while the cache grows from one device
            // and no modules to two devices and one module.
            Assert.True(File.Exists(Path.Combine(iniFolder, "477.512.1.ini")));
            Assert.False(File.Exists(Path.Combine(iniFolder, "477.768.2.ini")));
            Assert.Equal(2, cache.Devices.Count);
            Assert.Single(cache.Modules);
            var etherCat = Path.Combine(root, "ENIBuilder", "EtherCAT");
            // Besides the ESI itself, the files named after it with -dict and -diag are expected
            // in the EtherCAT folder.
            Assert.True(File.Exists(Path.Combine(etherCat, "two-devices.xml")));
            Assert.True(File.Exists(Path.Combine(etherCat, "two-devices-dict.xml")));
            Assert.True(File.Exists(Path.Combine(etherCat, "two-devices-diag.xml")));
        }
    }
}
