/*
 * Keeps one open Word document in a shared static field, so calls must come in order: LoadDocx
 * first, then any of InsertValue, InsertPicture and DeleteTableRow, then SaveAsPdf. SaveAsPdf
 * saves the document, sends its top-level paragraphs and tables through the nested page writer,
 * then disposes the document and clears the field, so the next report starts with LoadDocx again.
 * The writer draws with PDFsharp, using the font resolver the static constructor installs once,
 * which reads font files from fixed system paths. Merger, CopyFile and the delete helpers work on
 * files alone and need no loaded document.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;

namespace EIPBuilder.Utility
{
    /// <summary>
    /// Fills the report templates (Word documents holding "{@...}" marks) and turns them into PDFs.
    /// One document is worked on at a time: LoadDocx opens it, InsertValue/InsertPicture/DeleteTableRow
    /// change it, SaveAsPdf saves and closes it and writes its paragraphs, tables and pictures as a PDF.
    /// </summary>
    public static class DocumentHelper
    {
        private const double PageWidth = 595.3, PageHeight = 841.9, Margin = 56.7;   // A4, 2 cm margins, in points
        /// <summary>
        /// 595.3 − 2 × 56.7 = 481.9 points: the width text is wrapped to, tables are spread over
        /// and pictures are fitted to.
        /// </summary>
        private const double ContentWidth = PageWidth - 2 * Margin;
        private const double CellPadding = 3;

        /// <summary>
        /// Replaced by LoadDocx and set to null by SaveAsPdf; the page writer also reads picture
        /// data from it.
        /// </summary>
        private static WordprocessingDocument document;

        static DocumentHelper()
        {
            // Every XFont made here names FileFontResolver.Family, which this resolver maps to its
            // Regular or Bold file.
            GlobalFontSettings.FontResolver = new FileFontResolver();
        }

        private static Body Body
        {
            // Needs a document loaded by LoadDocx; with the field null this throws.
            get { return document.MainDocumentPart.Document.Body; }
        }

        public static void CopyFile(string sourceFile, string targetFile)
        {
            File.Copy(sourceFile, targetFile, true);
        }

        /// <summary>
        /// Deletes the owner files ("~$...") Word leaves beside a document it has open.
        /// </summary>
        public static void DeleteWordTempFile(string documentFile)
        {
            // Backslashes become the platform separator, so a Windows-style path is also split
            // into folder and name on Linux.
            documentFile = documentFile.Replace('\\', Path.DirectorySeparatorChar);
            // For "C:\r\report.docx" this deletes every "~$*.docx" in C:\r, not only the owner
            // file of this one document.
            DeleteDocument(Path.GetDirectoryName(documentFile), "~$*" + Path.GetExtension(documentFile));
        }

        public static void LoadDocx(string documentFile)
        {
            // Releases the file of the previous document before the next one is opened.
            if (document != null)
            {
                document.Dispose();
            }
            // Opened for editing, so the changes are written into documentFile itself.
            document = WordprocessingDocument.Open(documentFile, true);
        }

        /// <summary>
        /// Replaces every occurrence of mark in the document's text by value. Each "\n" in value
        /// becomes a line break.
        /// </summary>
        public static void InsertValue(string mark, string value)
        {
            // ToList takes the matches before the loop inserts new Text elements; a mark is found
            // only when it lies whole in one Text element.
            foreach (Text text in Body.Descendants<Text>().Where(t => t.Text.Contains(mark)).ToList())
            {
                // For "Name: {@N}" with value "A\nB" the element keeps "Name: A", and a Break and
                // a Text "B" follow it in the same run.
                string[] lines = text.Text.Replace(mark, value).Split('\n');
                text.Text = lines[0];
                // Preserve keeps leading and trailing spaces the replacement leaves, which Word
                // would otherwise drop.
                text.Space = SpaceProcessingModeValues.Preserve;
                OpenXmlElement last = text;
                for (int i = 1; i < lines.Length; i++)
                {
                    // last moves to the newest element so each Break and Text pair lands after the
                    // previous one, keeping line order.
                    last = last.InsertAfterSelf(new Break());
                    last = last.InsertAfterSelf(new Text(lines[i]) { Space = SpaceProcessingModeValues.Preserve });
                }
            }
        }

        /// <summary>
        /// Puts the image where mark stands. scale 0 fits the image to the page width; otherwise it is
        /// scale times its size at 96 dpi, made smaller where it is wider than the page.
        /// </summary>
        public static void InsertPicture(string mark, Image image, float scale = 0)
        {
            // Only the first Text holding the mark is used; later occurrences keep their mark.
            Text text = Body.Descendants<Text>().FirstOrDefault(t => t.Text.Contains(mark));
            if (text == null)
            {
                return;
            }
            // The mark is removed even with no image, so a missing picture leaves only the text
            // around it.
            text.Text = text.Text.Replace(mark, "");
            if (image == null)
            {
                return;
            }

            // The PNG part's relationship id, from GetIdOfPart below, is what the Blip points at.
            ImagePart imagePart = document.MainDocumentPart.AddImagePart(ImagePartType.Png);
            using (MemoryStream stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                imagePart.FeedData(stream);
            }

            // Pixels to points at 96 dpi: a 960 × 480 px image is 720 × 360 pt.
            double width = image.Width * 72.0 / 96.0, height = image.Height * 72.0 / 96.0;
            // For that image, scale 0 gives 481.9 / 720 ≈ 0.669; scale 0.5 gives min(0.5, 0.669) =
            // 0.5.
            double zoom = scale > 0 ? Math.Min(scale, ContentWidth / width) : ContentWidth / width;
            // Height is held to 60% of the printable height, (841.9 − 113.4) × 0.6 ≈ 437.1 pt; for
            // 360 pt the limit 1.214 does not apply.
            zoom = Math.Min(zoom, (PageHeight - 2 * Margin) * 0.6 / height);
            // 12700 EMU per point: 481.9 pt becomes 6,120,130 EMU.
            long cx = (long)(width * zoom * 12700), cy = (long)(height * zoom * 12700);   // EMU

            // The page writer sizes the picture in the PDF from this Inline's Extent, not from the
            // image's pixels.
            Drawing drawing = new Drawing(
                new DW.Inline(
                    new DW.Extent() { Cx = cx, Cy = cy },
                    new DW.DocProperties() { Id = 1U, Name = mark },
                    new A.Graphic(new A.GraphicData(
                        new PIC.Picture(
                            new PIC.NonVisualPictureProperties(
                                new PIC.NonVisualDrawingProperties() { Id = 0U, Name = "picture.png" },
                                new PIC.NonVisualPictureDrawingProperties()),
                            new PIC.BlipFill(
                                new A.Blip() { Embed = document.MainDocumentPart.GetIdOfPart(imagePart) },
                                new A.Stretch(new A.FillRectangle())),
                            new PIC.ShapeProperties(
                                new A.Transform2D(new A.Offset() { X = 0L, Y = 0L }, new A.Extents() { Cx = cx, Cy = cy }),
                                new A.PresetGeometry(new A.AdjustValueList()) { Preset = A.ShapeTypeValues.Rectangle })))
                    { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" })));
            // The new run follows the run that held the mark (its parent), in the same paragraph,
            // after any text left in that run.
            text.Parent.InsertAfterSelf(new Run(drawing));
        }

        /// <summary>
        /// Deletes the table row holding mark and the rows after it, count rows in all.
        /// </summary>
        public static void DeleteTableRow(string mark, int count = 1)
        {
            // Rows of every table are searched, nested tables included; the first row with the
            // mark in any of its texts is taken.
            TableRow row = Body.Descendants<TableRow>().FirstOrDefault(r => r.Descendants<Text>().Any(t => t.Text.Contains(mark)));
            for (int i = 0; i < count && row != null; i++)
            {
                // The next row is fetched before the removal; count 3 from row 2 of 5 removes rows
                // 2 to 4, and the loop stops early at the table's last row.
                TableRow next = row.NextSibling<TableRow>();
                RemoveRow(row);
                row = next;
            }
        }

        /// <summary>
        /// Deletes row rowIndex of the document's table tableIndex (both counted from 0).
        /// </summary>
        public static void DeleteTableRow(int tableIndex, int rowIndex)
        {
            // Only tables directly in the body are counted, so a table nested in a cell has no
            // index here.
            Table table = Body.Elements<Table>().ElementAtOrDefault(tableIndex);
            TableRow row = table?.Elements<TableRow>().ElementAtOrDefault(rowIndex);
            if (row != null)
            {
                RemoveRow(row);
            }
        }

        // A table left without rows goes as well: Word cannot open an empty table.
        private static void RemoveRow(TableRow row)
        {
            Table table = (Table)row.Parent;
            row.Remove();
            // Removing the last row takes the table with it.
            if (!table.Elements<TableRow>().Any())
            {
                table.Remove();
            }
        }

        /// <summary>
        /// Saves and closes the loaded document, then writes it to pdfFile: paragraphs as text,
        /// tables as ruled grids, pictures at their size in the document, new pages where one is full.
        /// </summary>
        public static void SaveAsPdf(string pdfFile)
        {
            // The changes are saved into the docx before rendering; Body is still read from the
            // open document after the save.
            document.Save();
            using (PdfDocument pdf = new PdfDocument())
            {
                PdfPageWriter writer = new PdfPageWriter(pdf);
                // Only direct children of the body are drawn; section properties and any other
                // element kinds are skipped.
                foreach (OpenXmlElement element in Body.Elements())
                {
                    if (element is Paragraph)
                    {
                        writer.WriteParagraph((Paragraph)element);
                    }
                    else if (element is Table)
                    {
                        writer.WriteTable((Table)element);
                    }
                }
                // Disposes the graphics of the last page before the PDF is saved.
                writer.Close();
                pdf.Save(pdfFile);
            }
            // Without a document, the next fill needs LoadDocx again.
            document.Dispose();
            document = null;
        }

        /// <summary>
        /// Joins the pages of files, in the order of their names, into targetFile; with no pages no file is written.
        /// </summary>
        public static void Merger(string[] files, string targetFile)
        {
            using (PdfDocument target = new PdfDocument())
            {
                // Sorted by file name only, ignoring case and folder: "b\01.pdf" comes before
                // "a\02.pdf".
                foreach (string file in files.OrderBy(f => Path.GetFileName(f.Replace('\\', '/')), StringComparer.OrdinalIgnoreCase))
                {
                    // Import mode lets the pages be added to the target document.
                    using (PdfDocument source = PdfReader.Open(file, PdfDocumentOpenMode.Import))
                    {
                        foreach (PdfPage page in source.Pages)
                        {
                            target.AddPage(page);
                        }
                    }
                }
                if (target.PageCount > 0)
                {
                    target.Save(targetFile);
                }
            }
        }

        public static void DeleteDocument(string directory, string searchPattern)
        {
            // Files in subfolders that match the pattern are kept.
            foreach (string file in Directory.GetFiles(directory, searchPattern, SearchOption.TopDirectoryOnly))
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Lays out the document's blocks top to bottom on A4 pages.
        /// </summary>
        private class PdfPageWriter
        {
            private readonly PdfDocument pdf;
            private XGraphics gfx;
            /// <summary>
            /// Top of the next block, in points from the page's top edge; each new page starts it
            /// at Margin.
            /// </summary>
            private double y;

            public PdfPageWriter(PdfDocument pdf)
            {
                this.pdf = pdf;
                // A first page is opened at once, so gfx is set for measuring and drawing from the
                // start.
                NewPage();
            }

            private void NewPage()
            {
                // The graphics of the page before are disposed before the new page's graphics are
                // made.
                Close();
                gfx = XGraphics.FromPdfPage(pdf.AddPage(new PdfPage(pdf) { Width = XUnit.FromPoint(PageWidth), Height = XUnit.FromPoint(PageHeight) }));
                y = Margin;
            }

            public void Close()
            {
                if (gfx != null)
                {
                    gfx.Dispose();
                    gfx = null;
                }
            }

            // Room for height points on this page, or a new page.
            private void Reserve(double height)
            {
                // Bottom limit is 841.9 − 56.7 = 785.2: at y 780 a 14 pt block opens a new page.
                // The y > Margin test draws a block taller than a page on a fresh page instead of
                // opening another.
                if (y + height > PageHeight - Margin && y > Margin)
                {
                    NewPage();
                }
            }

            public void WriteParagraph(Paragraph paragraph)
            {
                XFont font = FontOf(paragraph);
                // Pictures are drawn before the paragraph's text, each at the left margin,
                // whatever their place among the runs.
                foreach (A.Blip blip in paragraph.Descendants<A.Blip>())
                {
                    // Back from EMU to points: 6,120,130 / 12700 = 481.9 pt.
                    DW.Extent extent = blip.Ancestors<DW.Inline>().First().Extent;
                    double width = extent.Cx.Value / 12700.0, height = extent.Cy.Value / 12700.0;
                    Reserve(height);
                    // Reads the picture data through the static document, which must still be open
                    // here.
                    using (Stream stream = document.MainDocumentPart.GetPartById(blip.Embed.Value).GetStream())
                    using (XImage image = XImage.FromStream(stream))
                    {
                        gfx.DrawImage(image, Margin, y, width, height);
                    }
                    y += height;
                }
                foreach (string line in Wrap(TextOf(paragraph), font, ContentWidth))
                {
                    Reserve(font.GetHeight());
                    gfx.DrawString(line, font, XBrushes.Black, Margin, y, XStringFormats.TopLeft);
                    y += font.GetHeight();
                }
                // A third of a line is left after each paragraph; an empty paragraph still takes
                // one empty line, as Wrap returns one "" line.
                y += font.GetHeight() / 3;
            }

            public void WriteTable(Table table)
            {
                // Grid widths are used only as proportions, so their unit does not matter.
                List<double> widths = table.Elements<TableGrid>().SelectMany(g => g.Elements<GridColumn>())
                    .Select(c => double.Parse(c.Width.Value)).ToList();
                foreach (TableRow row in table.Elements<TableRow>())
                {
                    List<TableCell> cells = row.Elements<TableCell>().ToList();
                    // With a cell count other than the grid's, the columns become equal; that list
                    // is kept for the rows after.
                    if (widths.Count != cells.Count)
                    {
                        widths = cells.Select(c => 1.0).ToList();
                    }
                    // Grid widths 2000 and 6000 give 481.9 × 2000 / 8000 ≈ 120.5 and 361.4 pt.
                    double[] columnWidths = widths.Select(w => w * ContentWidth / widths.Sum()).ToArray();
                    // A cell without a paragraph gets FontOf(null): regular, 10 pt.
                    XFont[] fonts = cells.Select(c => FontOf(c.Elements<Paragraph>().FirstOrDefault())).ToArray();
                    // A cell's paragraphs become lines joined by "\n"; trailing empty paragraphs
                    // are trimmed so they add no lines.
                    List<string>[] lines = cells.Select((c, i) => Wrap(string.Join("\n", c.Elements<Paragraph>().Select(TextOf)).TrimEnd('\n'),
                        fonts[i], columnWidths[i] - 2 * CellPadding)).ToArray();
                    // All cells of a row share the tallest line height, and the row is as tall as
                    // its cell with most lines.
                    double lineHeight = fonts.Max(f => f.GetHeight());
                    int lineCount = lines.Max(l => l.Count);

                    // A row taller than what is left of the page goes on over the next pages.
                    for (int first = 0; first < lineCount;)
                    {
                        Reserve(lineHeight + 2 * CellPadding);
                        int count = Math.Max(1, Math.Min(lineCount - first, (int)((PageHeight - Margin - y - 2 * CellPadding) / lineHeight)));
                        double height = count * lineHeight + 2 * CellPadding, x = Margin;
                        for (int i = 0; i < cells.Count; i++)
                        {
                            gfx.DrawRectangle(XPens.Black, x, y, columnWidths[i], height);
                            // A cell with fewer lines leaves its box empty in the later pieces of
                            // the row.
                            for (int j = first; j < Math.Min(first + count, lines[i].Count); j++)
                            {
                                gfx.DrawString(lines[i][j], fonts[i], XBrushes.Black, x + CellPadding, y + CellPadding + (j - first) * lineHeight, XStringFormats.TopLeft);
                            }
                            x += columnWidths[i];
                        }
                        y += height;
                        first += count;
                    }
                }
                // A fixed 6 pt gap follows each table.
                y += 6;
            }

            /// <summary>
            /// Breaks at spaces by measured width and starts a line at each "\n"; a word wider than
            /// width stays whole on a line of its own. Measuring uses gfx, so a page must be open.
            /// </summary>
            private List<string> Wrap(string text, XFont font, double width)
            {
                List<string> lines = new List<string>();
                foreach (string part in text.Split('\n'))
                {
                    string line = "";
                    foreach (string word in part.Split(' '))
                    {
                        string longer = line.Length == 0 ? word : line + " " + word;
                        // The first word of a line is always taken, even when it alone is too
                        // wide.
                        if (line.Length > 0 && gfx.MeasureString(longer, font).Width > width)
                        {
                            lines.Add(line);
                            line = word;
                        }
                        else
                        {
                            line = longer;
                        }
                    }
                    lines.Add(line);
                }
                return lines;
            }

            private static string TextOf(Paragraph paragraph)
            {
                // Breaks become "\n", tabs a space; other elements add nothing.
                return string.Concat(paragraph.Descendants().Select(e => e is Text ? ((Text)e).Text : e is Break ? "\n" : e is TabChar ? " " : ""));
            }

            // The paragraph's first run gives the font: bold or not, and its size (in half points, 10 pt if none).
            private static XFont FontOf(Paragraph paragraph)
            {
                RunProperties properties = paragraph?.Descendants<RunProperties>().FirstOrDefault();
                // Sizes are in half points: "24" gives 12 pt.
                double size = properties?.FontSize != null ? double.Parse(properties.FontSize.Val.Value) / 2 : 10;
                // Only bold and size come from the document; italics, colours and font names are
                // not carried over.
                return new XFont(FileFontResolver.Family, size, properties?.Bold != null ? XFontStyleEx.Bold : XFontStyleEx.Regular);
            }
        }

        /// <summary>
        /// Gives PDFsharp a sans-serif TrueType font from the system's font files: Arial on Windows,
        /// DejaVu Sans (or Liberation Sans) on Linux.
        /// </summary>
        private class FileFontResolver : IFontResolver
        {
            public const string Family = "Sans";

            private static readonly string[] RegularFiles =
            {
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Fonts", "arial.ttf"),
                "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf",
                "/usr/share/fonts/truetype/liberation/LiberationSans-Regular.ttf",
            };
            private static readonly string[] BoldFiles =
            {
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Fonts", "arialbd.ttf"),
                "/usr/share/fonts/truetype/dejavu/DejaVuSans-Bold.ttf",
                "/usr/share/fonts/truetype/liberation/LiberationSans-Bold.ttf",
            };

            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
            {
                // Every family and italic request maps to one of two face names; italic has no
                // face of its own.
                return new FontResolverInfo(isBold ? "Bold" : "Regular");
            }

            public byte[] GetFont(string faceName)
            {
                // The first listed file that exists wins; if none exists, First throws
                // InvalidOperationException.
                return File.ReadAllBytes((faceName == "Bold" ? BoldFiles : RegularFiles).First(File.Exists));
            }
        }
    }
}
