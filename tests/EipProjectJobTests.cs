using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using ECATBuilder;
using EIPBuilder.EIP;
using EIPBuilder.Forms;
using EIPBuilder.Utility;
using OfficeOpenXml;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 002's project file jobs from MainForm's menus on a network of the three test devices built from the product list:
    /// Export ENI (EniBuilder), Save (7za, lzma) and the program's start on the saved project, Export and Import of a .proj,
    /// the product catalogue's xlsx, the reset of the I/O symbols and Options (ESI files attached to the project).
    /// </summary>
    public class EipProjectJobTests
    {
        private readonly List<string> boxes = new List<string>();

        /// <summary>
        /// MainForm on a new project (EipHarness) with EniBuilder in the ECAT folder, as an installed program folder gives
        /// it, and the three test products double-clicked in the product list (each goes behind the one before).
        /// </summary>
        private MainForm StartWithThreeSlaves()
        {
            MainForm form = Start();
            foreach (string name in new[] { "EniBuilder.exe", "EniBuilder.exe.config", "EcEniEngine.dll" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), Path.Combine(ProjectInfo.EcatProjectPath, "ENIBuilder", name), true);
            var prodList = (ProdListForm)EipHarness.Call(form, "GetProdListForm");
            var tree = EipHarness.Get<TreeView>(prodList, "treeView_Product");
            foreach (TreeNode product in new[] { "SAMPLE-IO", "SAMPLE-DRV", "SAMPLE-COUPLER" }.Select(name => Products(tree.Nodes).First(n => n.Text == name)))
                EipHarness.Call(prodList, "treeView_Product_NodeMouseDoubleClick", tree, new TreeNodeMouseClickEventArgs(product, MouseButtons.Left, 2, 0, 0));
            EipHarness.Pump(200);
            Assert.Equal(3, Network().Count);
            return form;
        }

        /// <summary>MainForm on a new project; the message boxes it shows are kept in boxes.</summary>
        private MainForm Start(string name = "Demo")
        {
            NewProcess();
            MainForm form = EipHarness.Start(name);
            DevExpress.XtraEditors.XtraMessageBox.AnswerHook = (text, caption, buttons) =>
            {
                boxes.Add(caption + ": " + text);
                return EipHarness.Answer;
            };
            return form;
        }

        /// <summary>
        /// The network and I/O mapping are static: they are emptied as a new process has them (one process runs one
        /// MainForm; earlier tests and their closed windows leave theirs).
        /// </summary>
        private static void NewProcess()
        {
            ProjectInfo.GetOperator().SetNetwork(new EIPBuilder.NetworkNode.Network());
            TagForIsp.ClearIOMappingDic();
            EcatUtility.UndoRedoMemontoClear();
        }

        private static IEnumerable<TreeNode> Products(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Tag != null)
                    yield return node;
                foreach (TreeNode child in Products(node.Nodes))
                    yield return child;
            }
        }

        /// <summary>Each slave as "address name &lt;- previous address port", in the order of the chain.</summary>
        private static List<string> Network()
        {
            var op = ProjectInfo.GetOperator();
            return EcatUtility.GetAllSortNodeId().Select(op.GetNode).Where(n => !n.IsMaster).Select(n =>
            {
                var module = (ModuleECAT)n.CpuModule.ModuleBase;
                var previous = (ModuleECAT)op.GetCpuModule(module.PreviousInfo.NodeId).ModuleBase;
                return module.StationAddress + " " + n.NodeName + " <- " + previous.StationAddress + " " + module.PreviousInfo.Port;
            }).ToList();
        }

        /// <summary>
        /// Starts MainForm again on the project folder of this one, as the program started on it (with no network in
        /// memory, as in a new process).
        /// </summary>
        private static MainForm Restart(MainForm form)
        {
            form.Close();
            NewProcess();
            var again = new MainForm();
            again.Show();
            EipHarness.Pump(500);
            return again;
        }

        /// <summary>The PhysAddr of each slave and the PreviousPort (address, port) of those behind another.</summary>
        private static void AssertEniOfTheChain(XDocument eni)
        {
            var slaves = eni.Root.Element("Config").Elements("Slave").ToList();
            Assert.Equal(new[] { "1001", "1002", "1003" }, slaves.Select(s => s.Element("Info").Element("PhysAddr").Value));
            Assert.Equal(new[] { "1001 B", "1002 B" }, slaves.Skip(1).Select(s => s.Element("PreviousPort").Element("PhysAddr").Value + " " + s.Element("PreviousPort").Element("Port").Value));
        }

        [Fact]
        public void ExportEni_WritesTheEniOfTheNetwork()
        {
            MainForm form = StartWithThreeSlaves();
            try
            {
                string eniFile = Path.Combine(ProjectInfo.ProjectPath, "export.xml");
                EipHarness.AnswerFileDialog(eniFile);
                EipHarness.Call(form, "barBtn_ExportENI_ItemClick", null, null);

                Assert.Empty(boxes);
                XDocument eni = XDocument.Load(eniFile);
                AssertEniOfTheChain(eni);
                // The coupler's empty slots drop the modules its ESI puts there: no slot variables in the process image.
                var inputs = eni.Root.Element("Config").Element("ProcessImage").Element("Inputs").Elements("Variable").Select(v => v.Element("Name").Value).ToList();
                Assert.Contains(inputs, v => v.StartsWith("Slave_1001"));
                Assert.DoesNotContain(eni.Root.Element("Config").Element("ProcessImage").Element("Outputs").Elements("Variable"), v => v.Element("Name").Value.StartsWith("Slave_1003"));
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void Save_WritesProjectAndEni_AndTheProgramStartedAgainOpensTheNetwork()
        {
            MainForm form = StartWithThreeSlaves();
            List<string> network = Network();
            try
            {
                EipHarness.Call(form, "Menu_Save_ItemClick", null, null);

                Assert.Empty(boxes);
                string project = Path.Combine(ProjectInfo.ProjectPath, "Demo");
                Assert.True(File.Exists(project + ".ecatproj"));
                Assert.True(File.Exists(Path.Combine(ProjectInfo.ProjectPath, "IOMapping.ini")));
                // The .ecateni is a 32-byte header and the ENI packed by lzma.
                byte[] packed = File.ReadAllBytes(project + ".ecateni");
                string lzmaFile = Path.Combine(ProjectInfo.ProjectPath, "eni.lzma"), eniFile = Path.Combine(ProjectInfo.ProjectPath, "eni.xml");
                File.WriteAllBytes(lzmaFile, packed.Skip(32).ToArray());
                Assert.True((bool)EipHarness.Call(typeof(MainForm).Assembly.GetType("EIPBuilder.Utility.Compression"), "Decompress", lzmaFile, eniFile));
                AssertEniOfTheChain(XDocument.Load(eniFile));

                form = Restart(form);
                Assert.Empty(boxes);
                Assert.Equal(network, Network());
            }
            finally
            {
                form.Close();
            }
        }

        [Fact]
        public void ExportedProj_ImportedIntoAnotherProject_GivesTheNetwork()
        {
            MainForm form = StartWithThreeSlaves();
            List<string> network = Network();
            string projFile = Path.Combine(Path.GetTempPath(), "eipjob-" + Guid.NewGuid().ToString("N") + ".proj");
            try
            {
                EipHarness.AnswerFileDialog(projFile);
                EipHarness.Call(form, "Menu_Export_ItemClick", null, null);
                Assert.True(File.Exists(projFile));
                form.Close();

                form = Start("Other");
                Assert.Empty(Network());
                EipHarness.AnswerFileDialog(projFile);
                EipHarness.Call(form, "Menu_Import_ItemClick", null, null);

                Assert.Equal(new[] { "ECAT Builder: " + Resource.Resx.Main.OPEN_PROJECT_MESSAGE }, boxes);
                Assert.Equal(network, Network());
                Assert.True(File.Exists(Path.Combine(ProjectInfo.ProjectPath, "Other.ecatproj")));
            }
            finally
            {
                form.Close();
                File.Delete(projFile);
            }
        }

        [Fact]
        public void ProductCatalogue_ExportedToXlsx_ListsEachDeviceWithItsRevision()
        {
            MainForm form = Start();
            string xlsx = Path.Combine(Path.GetTempPath(), "eipjob-" + Guid.NewGuid().ToString("N") + ".xlsx");
            try
            {
                EipHarness.AnswerFileDialog(xlsx);
                EipHarness.Call(form, "barButtonItem4_ItemClick", null, null);
            }
            finally
            {
                form.Close();
            }
            using (var package = new ExcelPackage(new FileInfo(xlsx)))
            {
                ExcelWorksheet sheet = package.Workbook.Worksheets["catalog"];
                Assert.Equal("Product Name", sheet.Cells["A1"].Value);
                var products = Enumerable.Range(2, sheet.Dimension.End.Row - 1).Select(row => (string)sheet.Cells[row, 1].Value).ToList();
                Assert.Subset(new HashSet<string>(products), new HashSet<string> { "SAMPLE-COUPLER (0x2)", "SAMPLE-DRV (0x1)", "SAMPLE-IO (0x20000)" });
            }
            File.Delete(xlsx);
        }

        [Fact]
        public void ResetSymbol_NamesEachIoByStationAndEntry()
        {
            MainForm form = StartWithThreeSlaves();
            try
            {
                foreach (var io in TagForIsp.IoMappingDic.Values)
                    io.Symbol = "mine";
                EipHarness.Call(form, "Menu_ResetSymbol_ItemClick", null, null);

                Assert.Equal(new[] { "_1001_Inputs_In", "_1001_Outputs_Status", "_1001_Outputs_Status_1", "_1002_Control_Controlword" },
                    TagForIsp.IoMappingDic.Values.Select(io => io.Symbol).OrderBy(n => n, StringComparer.Ordinal));
                Assert.True(ProjectInfo.IsOperated);
            }
            finally
            {
                form.Close();
            }
        }

        /// <summary>Answers the Options dialog: "attach ESI files" set as given, then OK.</summary>
        private static void SetOptions(MainForm form, bool attachEsiFiles)
        {
            EipHarness.OnDialog<ECATBuilder.EIP.OptionForm>(options =>
            {
                EipHarness.Get<DevExpress.XtraEditors.CheckEdit>(options, "checkEditAttachESIFIle").Checked = attachEsiFiles;
                EipHarness.Get<DevExpress.XtraEditors.SimpleButton>(options, "button_OK").PerformClick();
            });
            EipHarness.Call(form, "Menu_Option_ItemClick", null, null);
        }

        [Fact]
        public void Options_AttachEsiFiles_DecidesWhetherSaveCopiesTheEsiFilesIntoTheProject()
        {
            MainForm form = StartWithThreeSlaves();
            string esiFolder = Path.Combine(ProjectInfo.ProjectPath, "ESI");
            try
            {
                SetOptions(form, false);
                EipHarness.Call(form, "Menu_Save_ItemClick", null, null);
                Assert.False(Directory.Exists(esiFolder));

                SetOptions(form, true);
                EipHarness.Call(form, "Menu_Save_ItemClick", null, null);
                Assert.Equal(new[] { "esi-sample.xml", "two-devices-diag.xml", "two-devices-dict.xml", "two-devices.xml" },
                    Directory.GetFiles(esiFolder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            }
            finally
            {
                form.Close();
            }
        }
    }
}
