/*
 * Converts the project's Report.pdf into PNG images with the external pdftoppm tool, writing them
 * into a temporary folder. The images are loaded into memory and the folder is deleted. The pages
 * are then stacked top-down, one picture box each, in a scrolling gray panel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EIPBuilder.Utility;

namespace EIPBuilder.EIP
{
    /// <summary>
    /// Shows the project's Report.pdf, each page as a picture, one below the other. Stands in for a
    /// PDF viewer control: the pages are rendered by pdftoppm (poppler-utils).
    /// </summary>
    public class PrintPreviewForm : DevExpress.XtraEditors.XtraForm
    {
        private readonly FlowLayoutPanel panelPages = new FlowLayoutPanel();

        public PrintPreviewForm()
        {
            this.Text = "Report.pdf";
            this.Size = new Size(860, 900);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.panelPages.Dock = DockStyle.Fill;
            this.panelPages.AutoScroll = true;
            this.panelPages.FlowDirection = FlowDirection.TopDown;
            this.panelPages.WrapContents = false;
            this.panelPages.BackColor = Color.Gray;
            this.Controls.Add(this.panelPages);
            // Rendering runs synchronously in the constructor, so the form appears only once every
            // page has been converted.
            foreach (Image page in RenderPages(ProjectInfo.ProjectPath + "\\Report.pdf"))
            {
                this.panelPages.Controls.Add(new PictureBox() { Image = page, SizeMode = PictureBoxSizeMode.AutoSize, Margin = new Padding(10) });
            }
        }

        private static List<Image> RenderPages(string pdfFile)
        {
            // A new GUID in the folder name keeps each call's images apart from any earlier ones.
            string folder = Path.Combine(Path.GetTempPath(), "ReportPages_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // Renders PNG at 96 dpi, with output file names starting with "page" inside the
            // temporary folder. Backslashes in the path are swapped for the platform's separator.
            ProcessStartInfo start = new ProcessStartInfo("pdftoppm",
                "-png -r 96 \"" + pdfFile.Replace('\\', Path.DirectorySeparatorChar) + "\" \"" + Path.Combine(folder, "page") + "\"")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
            };
            using (Process process = Process.Start(start))
            {
                // Waits until the tool has written every page before the folder is listed.
                process.WaitForExit();
            }
            List<Image> pages = new List<Image>();
            // An ordinal sort by file name keeps the order independent of the current culture. If
            // no PNG was written, no pages are shown.
            foreach (string file in Directory.GetFiles(folder, "*.png").OrderBy(f => f, StringComparer.Ordinal))
            {
                using (Image image = Image.FromFile(file))
                {
                    // Copying into a new Bitmap releases the file that Image.FromFile holds open,
                    // which lets the folder be deleted below.
                    pages.Add(new Bitmap(image));
                }
            }
            // Deletes the temporary folder and its images; only the in-memory copies remain.
            Directory.Delete(folder, true);
            return pages;
        }
    }
}
