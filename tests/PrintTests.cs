using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using EIPBuilder.Utility;
using Xunit;

namespace Tests
{
    /// <summary>The print report's templates filled, saved as PDFs and merged, read back with pdftotext.</summary>
    [Collection("Print")]
    public class PrintTests
    {
        private static string Templet(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReportTemplet", name);
        }

        private static string PdfText(string pdf, int page = 0)
        {
            ProcessStartInfo start = new ProcessStartInfo("pdftotext", (page > 0 ? "-f " + page + " -l " + page + " " : "") + "-layout \"" + pdf + "\" -")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (Process process = Process.Start(start))
            {
                string text = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return text;
            }
        }

        [Fact]
        public void SlaveTemplet_FilledAndSaved_PdfShowsTheSlavesValuesAndDropsDeletedRows()
        {
            string folder = Path.Combine(Path.GetTempPath(), "printtests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            DocumentHelper.CopyFile(Templet("Slave.templet"), folder + "\\~Slave.tmp");
            DocumentHelper.LoadDocx(folder + "\\~Slave.tmp");
            DocumentHelper.DeleteTableRow("{@key_9}");
            DocumentHelper.InsertValue("{@key_1}", "Unit Name");
            DocumentHelper.InsertValue("{@key_3}", "Vendor");
            DocumentHelper.InsertValue("{@key_4}", "Product Code");
            DocumentHelper.InsertValue("{@key_7}", "I/O Mapping");
            DocumentHelper.InsertValue("{@title_Picture}", "EtherCAT Configuration Diagram");
            using (Bitmap picture = new Bitmap(300, 120))
            {
                DocumentHelper.InsertPicture("{@Picture1}", picture, 1);
            }
            DocumentHelper.InsertValue("{@value_1}", "R1-EC5500D0[1001]");
            DocumentHelper.InsertValue("{@value_3}", "Contoso Drives");
            DocumentHelper.InsertValue("{@value_4}", "0x10305070 (271601776)");
            DocumentHelper.InsertValue("{@value_7}", "Drive[1001].Tx.Status UINT IN: 0 2 Status1 first \n"
                + "Drive[1001].Rx.Control UINT OUT: 0 2 Control1 second \n");
            DocumentHelper.SaveAsPdf(folder + "\\~Slave_1001.pdf");

            string text = PdfText(Path.Combine(folder, "~Slave_1001.pdf"));
            Assert.Contains("EtherCAT Configuration Diagram", text);
            Assert.Contains("R1-EC5500D0[1001]", text);
            Assert.Contains("Contoso Drives", text);
            Assert.Contains("0x10305070 (271601776)", text);
            Assert.Contains("Status1 first", text);
            Assert.Contains("Control1 second", text);
            Assert.DoesNotContain("{@key_9}", text);
            Assert.Contains("{@value_8}", text);   // rows not filled stay as they are
            Directory.Delete(folder, true);
        }

        [Fact]
        public void MasterAndSlavePdfs_Merged_MasterPageFirstAndEmptyTableGone()
        {
            string folder = Path.Combine(Path.GetTempPath(), "printtests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (string name in new[] { "Slave", "Master" })
            {
                DocumentHelper.CopyFile(Templet(name + ".templet"), folder + "\\~" + name + ".tmp");
                DocumentHelper.LoadDocx(folder + "\\~" + name + ".tmp");
                DocumentHelper.InsertValue("{@title_Grid}", name + " page");
                if (name == "Master")
                {
                    for (int i = 3; i > 0; i--)
                    {
                        DocumentHelper.DeleteTableRow(0, 0);
                    }
                    DocumentHelper.DeleteTableRow("{@key_4}");
                }
                DocumentHelper.SaveAsPdf(folder + "\\~" + name + ".pdf");
            }
            DocumentHelper.Merger(Directory.GetFiles(folder + "\\", "~*.pdf"), folder + "\\Report.pdf");
            DocumentHelper.DeleteDocument(folder + "\\", "~*.pdf");

            Assert.Equal(new[] { Path.Combine(folder, "Report.pdf") }, Directory.GetFiles(folder, "*.pdf"));
            string first = PdfText(Path.Combine(folder, "Report.pdf"), 1);
            Assert.Contains("Master page", first);
            Assert.DoesNotContain("{@value_", first);
            Assert.Contains("Slave page", PdfText(Path.Combine(folder, "Report.pdf"), 2));
            Directory.Delete(folder, true);
        }
    }
}
