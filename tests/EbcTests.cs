/*
 * Tests the EBC round trip and the EniBuilder program that runs on it. WriteEbc compiles the
 * repository's ConfigGenerator sources together with the EbcWriter code held in Writer, then runs
 * it to write a three-slave EBC; the first test reads that file back with EcEniBuilderConfig and
 * compares each value. The other tests use files under data/ebc: a schema check on broken.xml, and
 * runs of EniBuilder's Main through reflection. Those runs write the ENI and any stderr text into
 * a temporary folder that each test instance creates and Dispose deletes.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using EcEniEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The EBC file: what 002's ECATBuilder.ConfigGenerator writes, 003's EcEniBuilderConfig reads
    /// (for 005 EniBuilder), validated against ebiSchema.xsd; and EniBuilder's run on an EBC and
    /// an ESI folder (tests/data/ebc).
    /// </summary>
    public class EbcTests : IDisposable
    {
        /// <summary>
        /// A random name under the temp path gives each test instance a fresh folder of its own.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ebc-" + Path.GetRandomFileName());

        public EbcTests()
        {
            // Created up front because WriteEbc and RunEniBuilder write into it without creating
            // it.
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // Deletes recursively, removing the copied ESI files, the config and any ENI with it.
            Directory.Delete(_dir, true);
        }

        // 002 is not in the build yet: its ConfigGenerator is compiled here with the files it uses,
        // and driven by this code inside that assembly (as NWForm.GenerateEni does).
        private const string Writer = @"
namespace Delta.PLC.Common.Logger { class Log { } }
namespace ECATBuilder.ConfigGenerator
{
    public static class EbcWriter
    {
        public static bool Write(string fileName)
        {
            var config = new Configuration();
            config.Info.EsiPath = ""EtherCAT"";
            config.Info.EniFileName = ""eni.xml"";
            config.Master.CycleTimeUs = 1000;
            config.Master.Dc = new Master.MasterDc { DcMode = ""BusShift"" };

            var drive = new Slave(1001);
            drive.Description.VendorId = 0x2A1;
            drive.Description.ProductCode = 0x2001;
            drive.Description.RevisionNo = 1;
            drive.EditPdoEntry(0x1A00, 0x6000, 1, ""ActualPosition"");
            drive.AddInitCmd(0x8000, 2, 1, ""PS"", ""0500"", ""limit"", ""false"");
            drive.WriteSettings(new ECATBuilder.StartupChecking { CheckRevisionNo = ECATBuilder.CheckType.EEq });
            config.AddSlave(true, drive, 0, null);

            var input = new Slave(1002);
            input.Description.VendorId = 0x2A1;
            input.Description.ProductCode = 0x3001;
            input.Description.RevisionNo = 1;
            input.Dc = new Slave.SlaveDc { OperationMode = ""DcSync"" };
            config.AddSlave(false, input, 1001, ""B"");

            var drive2 = new Slave(1003);
            drive2.Description.VendorId = 0x2A1;
            drive2.Description.ProductCode = 0x2001;
            drive2.Description.RevisionNo = 1;
            config.AddSlave(false, drive2, 1002, ""B"");
            return config.CreateXml(fileName);
        }
    }
}";

        /// <summary>
        /// Walks up from the test output folder until a folder holds EIPBuilder.sln; at the
        /// file-system root GetDirectoryName returns null and the next Path.Combine throws, so the
        /// tests must run inside the repository tree.
        /// </summary>
        private static string RepoDir()
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "EIPBuilder.sln"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        /// <summary>Writes the EBC of a drive on the master, a DC input behind its port B and a drive behind that.</summary>
        internal static void WriteEbc(string fileName)
        {
            // The sources are the whole ConfigGenerator folder plus three single files, each read
            // as text, with Writer added as one more compilation unit.
            var src = Path.Combine(RepoDir(), "002_EIPBuilder", "src");
            var sources = Directory.GetFiles(Path.Combine(src, "ECATBuilder", "ConfigGenerator"), "*.cs")
                .Concat(new[] { Path.Combine(src, "ECATBuilder", "Structures.cs"), Path.Combine(src, "ECATBuilder", "SettingEnums.cs"), Path.Combine(src, "EIPBuilder", "NodeBase.cs") })
                .Select(File.ReadAllText).Concat(new[] { Writer }).ToArray();
            // Compiled in memory against System, System.Core, System.Xml and the assembly of the
            // Slot type that this project references.
            var parameters = new CompilerParameters(new[] { "System.dll", "System.Core.dll", "System.Xml.dll", typeof(Delta.ESIPaser.Slot).Assembly.Location }) { GenerateInMemory = true };
            var result = CodeDomProvider.CreateProvider("CSharp").CompileAssemblyFromSource(parameters, sources);
            // Only non-warning errors go into the failure message, and any error stops the test
            // before reflection would fail on a missing type.
            Assert.False(result.Errors.HasErrors, string.Join("\n", result.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).Select(e => e.ToString())));
            // EbcWriter is static, so Write is invoked with a null target and the file name as its
            // only argument; it returns the result of CreateXml.
            var write = result.CompiledAssembly.GetType("ECATBuilder.ConfigGenerator.EbcWriter").GetMethod("Write");
            Assert.True((bool)write.Invoke(null, new object[] { fileName }));
        }

        [Fact]
        public void EbcWrittenByTheProgramLoadsWithTheSameContent()
        {
            var file = Path.Combine(_dir, "config.xml");
            WriteEbc(file);

            var config = new EcEniBuilderConfig();
            // With false, broken.xml is rejected, so loading the generated file in that mode also
            // shows it passes that check.
            Assert.True(config.LoadConfiguration(file, false));
            Assert.Equal("eni.xml", config.EniFileName);
            Assert.Equal(1000u, config.Device.CycleTimeUs);
            Assert.Equal("BusShift", config.Device.DcInfo.DcMode);
            Assert.Equal(3, config.Slaves.Count);

            // Slaves come back in the order AddSlave was called: 1001, 1002, 1003.
            var drive = config.Slaves[0];
            Assert.Equal((ushort)1001, drive.StationAddress);
            Assert.Equal(new uint[] { 0x2A1, 0x2001, 1 }, new[] { drive.VendorId, drive.ProductCode, drive.RevisionNo });
            // 1001 was added as the first slave with parent 0, no port and no Dc, so both fields
            // are null.
            Assert.Null(drive.PreviousPort);
            Assert.Null(drive.DcInfo);
            var entry = drive.PdoEntries.DataToEdit.Single();
            // The edited PDO entry is kept as text; ParseHexInt turns each field back into the
            // numbers given to EditPdoEntry.
            Assert.Equal(new uint[] { 0x1A00, 0x6000, 1 }, new[] { "PdoIndex", "Index", "SubIndex" }.Select(k => EcXmlUtility.ParseHexInt(entry[k])));
            Assert.Equal("ActualPosition", entry["Name"]);
            // AddInitCmd's three numbers map to Index, SubIndex and Ccs, and its four strings to
            // Transitions, Data, Comment and CompleteAccess.
            var initCmd = drive.InitCmds.DataToAdd.Single();
            Assert.Equal(new uint[] { 0x8000, 2, 1 }, new[] { "Index", "SubIndex", "Ccs" }.Select(k => EcXmlUtility.ParseHexInt(initCmd[k])));
            Assert.Equal(new[] { "PS", "0500", "limit", "false" }, new[] { initCmd["Transitions"], initCmd["Data"], initCmd["Comment"], initCmd["CompleteAccess"] });
            // CheckType.EEq written through WriteSettings is read back as Exact.
            Assert.Equal("Exact", drive.Settings["CheckRevisionNo"]);

            // 1002 was added behind port B of 1001 with OperationMode DcSync.
            var input = config.Slaves[1];
            Assert.Equal((ushort)1002, input.StationAddress);
            Assert.Equal(1001u, input.PreviousPort.PhysAddr);
            Assert.Equal("B", input.PreviousPort.Port);
            Assert.Equal("DcSync", input.DcInfo.OperationMode);
            // 1003 hangs behind 1002, closing the line of three.
            Assert.Equal(1002u, config.Slaves[2].PreviousPort.PhysAddr);
        }

        [Fact]
        public void SchemaRejectsAnEbcWithoutStationAddress()
        {
            // This path is relative, so data/ebc is resolved against the working directory.
            var file = Path.Combine("data", "ebc", "broken.xml");
            Assert.False(new EcEniBuilderConfig().LoadConfiguration(file, false));
            // The same file loads with true, so only the false mode rejects a slave without a
            // station address.
            Assert.True(new EcEniBuilderConfig().LoadConfiguration(file, true));
        }

        /// <summary>
        /// Runs EniBuilder's Main on data/ebc/config.xml with the ENI named into the test folder,
        /// after edit changed the EBC text; returns what it wrote to stderr.
        /// </summary>
        private string RunEniBuilder(string configName, Func<string, string> edit)
        {
            // The ESI files are copied into an EtherCAT folder inside the test folder, beside
            // where the config is written.
            var esiDir = Path.Combine(_dir, "EtherCAT");
            Directory.CreateDirectory(esiDir);
            foreach (var file in Directory.GetFiles(Path.Combine("data", "ebc", "EtherCAT")))
                File.Copy(file, Path.Combine(esiDir, Path.GetFileName(file)));
            var config = Path.Combine(_dir, "config.xml");
            // EniFileName is redirected into the test folder by a plain text replace that only
            // matches the exact form <EniFileName>eni.xml<; edit then runs on the already replaced
            // text.
            File.WriteAllText(config, edit(File.ReadAllText(Path.Combine("data", "ebc", configName))
                .Replace("<EniFileName>eni.xml<", "<EniFileName>" + Path.Combine(_dir, "eni.xml") + "<")));

            // Console.Error is swapped for a StringWriter so the error lines Main writes are
            // captured, and it is restored in finally even when Main throws.
            var error = new StringWriter();
            var stderr = Console.Error;
            Console.SetError(error);
            try
            {
                // Main is non-public, so it is found by reflection in the assembly that holds
                // ProgramSettings.
                var main = typeof(EniBuilder.ProgramSettings).Assembly.GetType("EniBuilder.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
                // The arguments are the config path and /APPDATA= joined to the test folder;
                // exceptions from Main arrive wrapped in TargetInvocationException.
                main.Invoke(null, new object[] { new[] { config, "/APPDATA=" + _dir } });
            }
            finally
            {
                Console.SetError(stderr);
            }
            return error.ToString();
        }

        [Fact]
        public void EniBuilderWritesTheEniOfTheEbc()
        {
            // An empty stderr is the success condition of this run.
            Assert.Equal("", RunEniBuilder("config.xml", text => text));

            var config = XDocument.Load(Path.Combine(_dir, "eni.xml")).Root.Element("Config");
            var slaves = config.Elements("Slave").ToList();
            // The PhysAddr values keep the EBC station addresses, in order.
            Assert.Equal(new[] { "1001", "1002", "1003" }, slaves.Select(s => s.Element("Info").Element("PhysAddr").Value));
            Assert.Equal(new[] { "B", "1001" }, new[] { "Port", "PhysAddr" }.Select(n => slaves[1].Element("PreviousPort").Element(n).Value));
            Assert.NotNull(slaves[1].Element("DC"));
            // Index and SubIndex are written in decimal here: 32768 is 0x8000.
            var initCmd = slaves[0].Element("Mailbox").Element("CoE").Element("InitCmds").Elements("InitCmd").Single(c => c.Element("Index").Value == "32768" && c.Element("SubIndex").Value == "2");
            Assert.Equal(new[] { "PS", "0500" }, new[] { initCmd.Element("Transition").Value, initCmd.Element("Data").Value });
            // Input names are built as Slave_ plus the address, .Status. and the entry name, as
            // the two names checked show, including the renamed ActualPosition of 1001.
            var inputs = config.Element("ProcessImage").Element("Inputs").Elements("Variable").Select(v => v.Element("Name").Value).ToList();
            Assert.Contains("Slave_1001.Status.ActualPosition", inputs);
            Assert.Contains("Slave_1003.Status.Position", inputs);
        }

        [Theory]
        [InlineData("config.xml", "#x3001", "#x3999", "ERR | EniEngine: Slave 1002: no ESI device found")]
        [InlineData("broken.xml", "", "", "ERR | Configuration file")]
        public void EniBuilderEndsWithAnErrorAndNoEni(string configName, string oldText, string newText, string message)
        {
            // An empty oldText leaves the text unchanged; the first case swaps the product code
            // text #x3001 for #x3999, after which slave 1002 matches no ESI device.
            var error = RunEniBuilder(configName, text => oldText == "" ? text : text.Replace(oldText, newText));
            Assert.Contains(message, error);
            // Whichever error ends the run, no ENI may be left in the test folder.
            Assert.False(File.Exists(Path.Combine(_dir, "eni.xml")));
        }
    }
}
