/*
 * Drives the print report end to end and reads the resulting PDFs back with the command-line tools
 * pdftotext and pdfimages, started by bare name and so looked up on the path. The first test adds
 * two stations and answers the print dialog through EipHarness handlers registered before the menu
 * handler runs. It then checks the merged Report.pdf page by page. The second passes an edited
 * station INI straight to the print form's init command formatter. The third calls DocumentHelper
 * directly: it loads, fills, trims and saves each template as a PDF in turn, because its calls
 * take no document and act on the one loaded last, then merges the PDFs and removes the
 * temporaries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using ECATBuilder;
using ECATBuilder.ECAT.Extension;
using EIPBuilder.EIP;
using EIPBuilder.Utility;
using Xunit;

namespace Tests
{
    /// <summary>The print report: the job through the menu, and its templates filled, saved as PDFs and merged,
    /// read back with pdftotext.</summary>
    public class PrintTests
    {
        [Fact]
        public void Print_MasterAndTwoSlaves_WritesReportPdfAndShowsItsPages()
        {
            // Start returns the main form; the finally block closes it even when an assertion
            // fails.
            MainForm form = EipHarness.Start();
            try
            {
                // The IO and the drive of the product list, as dropped on the network (station addresses 1001, 1002).
                foreach (TreeNode product in form.GetProdListForm().GetProductList().FlattenTree().Where(n => n.Tag is Dictionary<string, string>).Take(2).ToList())
                    form.AddStation(product);
                int pages = 0;
                // The project path is held with backslashes; replacing them lets the same path
                // work where the separator differs.
                string report = ProjectInfo.ProjectPath.Replace('\\', Path.DirectorySeparatorChar) + "/Report.pdf";
                bool reportWithNothingChosen = true, waitFormLeft = true;
                // Registered before the menu item is invoked, so it runs once the print dialog
                // opens and makes both print clicks from inside it.
                EipHarness.OnDialog<PrintForm>(print =>
                {
                    // Print with nothing chosen writes no report and closes the wait form, as a print does.
                    EipHarness.OnDialog<PrintPreviewForm>(preview => { });
                    EipHarness.Get<SimpleButton>(print, "btnPrint").PerformClick();
                    // Read right after the first click and before any box is ticked, so these two
                    // flags reflect the empty print alone.
                    reportWithNothingChosen = File.Exists(report);
                    waitFormLeft = EipHarness.Get<DevExpress.XtraSplashScreen.SplashScreenManager>(print, "splashScreenManager").IsSplashFormVisible;
                    foreach (string box in new[] { "checkEdit_Topology", "checkEdit_MasterConfiguration", "checkEdit_SlaveConfiguration" })
                        EipHarness.Get<CheckEdit>(print, box).Checked = true;
                    // Init commands are switched off, so the drive page must lack that section, as
                    // asserted at the end.
                    EipHarness.Get<CheckEdit>(print, "checkEdit_InitCommands").Checked = false;
                    // The page count is the number of controls in the preview's panelPages panel
                    // when the second print opens it.
                    EipHarness.OnDialog<PrintPreviewForm>(preview => pages = EipHarness.Get<FlowLayoutPanel>(preview, "panelPages").Controls.Count);
                    EipHarness.Get<SimpleButton>(print, "btnPrint").PerformClick();
                });
                // The menu handler is invoked by name with null sender and arguments; the dialog
                // handlers above run during this call.
                EipHarness.Call(form, "Menu_PrintScreen_ItemClick", null, null);

                Assert.False(reportWithNothingChosen);
                Assert.False(waitFormLeft);
                Assert.Equal(3, pages);
                // Only the merged Report.pdf may remain, and no ~*.tmp working copy may be left
                // beside it.
                Assert.Equal(new[] { "Report.pdf" }, Directory.GetFiles(Path.GetDirectoryName(report), "*.pdf").Select(Path.GetFileName));
                Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(report), "~*.tmp"));
                // In pdfimages -list output each row starts with the page and the image number, so
                // this row means page 1 holds an image numbered 0.
                Assert.Contains("\n   1     0 image", Run("pdfimages", "-list -f 1 -l 1 \"" + report + "\""));
                string master = PdfText(report, 1);
                Assert.Contains("Cycle Time", master);
                Assert.Contains("SAMPLE-DRV[1002].Control.Controlword UINT OUT: 4 2", master);
                // Page 2 is the IO and page 3 the drive, the order in which the stations were
                // added.
                string io = PdfText(report, 2), drive = PdfText(report, 3);
                Assert.Contains("Slave - SAMPLE-IO[1001]", io);
                // Numbers are printed as hex followed by decimal in parentheses, e.g. 0x10305070
                // and 271601776.
                Assert.Contains("0x10305070 (271601776)", io);
                Assert.Contains("0x20000 (131072)", io);
                Assert.Contains("SAMPLE-IO[1001].Inputs. IN: 2 1", io);   // its gap entry (index 0), which has no row in TagForIsp.IoMappingDic
                Assert.Contains("Slave - SAMPLE-DRV[1002]", drive);
                Assert.Contains("Sample Vendor", drive);
                Assert.Contains("0x200 (512)", drive);
                // The same Controlword entry is expected at 4 on the master page and at 0 on the
                // drive's own page.
                Assert.Contains("SAMPLE-DRV[1002].Control.Controlword UINT OUT: 0 2", drive);
                Assert.Contains("Distributed Clock", drive);
                Assert.DoesNotContain("Init Commands", drive);   // its box unchecked: the row is deleted
            }
            finally { form.Close(); }
        }

        /// <summary>An init command whose data type the device's profile does not list is printed with its value.</summary>
        [Fact]
        public void InitCommandOfATypeNotInTheProfile_IsPrinted()
        {
            MainForm form = EipHarness.Start();
            try
            {
                form.AddStation(form.GetProdListForm().GetProductList().FlattenTree().First(n => n.Text == "SAMPLE-DRV"));
                // The first node that is not the master is the drive just added.
                EIPBuilder.NetworkNode.NodeInfo node = ProjectInfo.GetOperator().GetAllNodeId().Select(id => ProjectInfo.GetOperator().GetNode(id)).First(n => !n.IsMaster);
                // The station's INI is named after the module's CreateTime with a ~ prefix; it is
                // edited in memory and handed straight to GetSlaveInitCmd, never saved.
                var ini = new Delta.IO.Ini(ProjectInfo.ProjectPath + "\\~" + node.CpuModule.CreateTime + ".ini", (System.Text.Encoding)null, true);
                // InitCmdSections is a comma-separated list of section names; only the first
                // section is changed.
                ini.WriteString(ini.ReadString("Device", "InitCmdSections", "").Split(',')[0], "Type", "UDINT");
                using (PrintForm print = new PrintForm(form.GetNWForm(), form))
                    Assert.Contains("CoE 0x6060:000 ", (string)EipHarness.Call(print, "GetSlaveInitCmd", node.CpuModule.ModuleBase, ini));
                // An enum type with gapped values (Enum 0 "Off", Enum 2 "On"): value 2 prints "On".
                ini.WriteString(ini.ReadString("Device", "InitCmdSections", "").Split(',')[0], "Type", "DT_GAP");
                ini.WriteString(ini.ReadString("Device", "InitCmdSections", "").Split(',')[0], "Data", "02");
                using (PrintForm print = new PrintForm(form.GetNWForm(), form))
                    Assert.Contains("CoE 0x6060:000 On ", (string)EipHarness.Call(print, "GetSlaveInitCmd", node.CpuModule.ModuleBase, ini));
            }
            finally { form.Close(); }
        }

        private static string Templet(string name)
        {
            // Templates are read from ReportTemplet under the application base directory.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReportTemplet", name);
        }

        private static string Run(string tool, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(tool, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (Process process = Process.Start(start))
            {
                // Output is read to its end before WaitForExit, because waiting first could hang
                // once the tool fills the redirected output buffer.
                string text = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return text;
            }
        }

        private static string PdfText(string pdf, int page = 0)
        {
            // Page 0 extracts the whole file, while a page above 0 limits -f and -l to it, e.g.
            // page 2 gives -f 2 -l 2 -layout "x.pdf" -, where the final - sends the text to
            // standard output.
            return Run("pdftotext", (page > 0 ? "-f " + page + " -l " + page + " " : "") + "-layout \"" + pdf + "\" -");
        }

        [Fact]
        public void MasterRowsDeletedByIndex_PdfsMergedInNameOrder_MasterPageFirst()
        {
            // A folder of its own, so the ~*.pdf patterns below match only this test's files.
            string folder = Path.Combine(Path.GetTempPath(), "printtests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (string name in new[] { "Slave", "Master" })
            {
                // The template is copied to a ~name.tmp working file and loaded, and the calls
                // that follow act on it until SaveAsPdf.
                DocumentHelper.CopyFile(Templet(name + ".templet"), folder + "\\~" + name + ".tmp");
                DocumentHelper.LoadDocx(folder + "\\~" + name + ".tmp");
                DocumentHelper.InsertValue("{@title_Grid}", name + " page");
                if (name == "Master")
                {
                    // Three deletions at (0, 0) remove rows by position, and one more removes the
                    // row holding {@key_4}; page 1 must then show no {@value_ placeholder.
                    for (int i = 3; i > 0; i--)
                    {
                        DocumentHelper.DeleteTableRow(0, 0);
                    }
                    DocumentHelper.DeleteTableRow("{@key_4}");
                }
                DocumentHelper.SaveAsPdf(folder + "\\~" + name + ".pdf");
            }
            // The order from GetFiles sets the page order, and ~Master.pdf is expected first
            // although it was written after ~Slave.pdf.
            DocumentHelper.Merger(Directory.GetFiles(folder + "\\", "~*.pdf"), folder + "\\Report.pdf");
            // Removes the per-template PDFs, so afterwards only Report.pdf matches *.pdf.
            DocumentHelper.DeleteDocument(folder + "\\", "~*.pdf");

            Assert.Equal(new[] { Path.Combine(folder, "Report.pdf") }, Directory.GetFiles(folder, "*.pdf"));
            string first = PdfText(Path.Combine(folder, "Report.pdf"), 1);
            Assert.Contains("Master page", first);
            Assert.DoesNotContain("{@value_", first);
            Assert.Contains("Slave page", PdfText(Path.Combine(folder, "Report.pdf"), 2));
            // Only reached when every assertion before it passes.
            Directory.Delete(folder, true);
        }
    }
}
