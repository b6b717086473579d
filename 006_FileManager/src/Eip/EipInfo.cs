using System.Collections.Generic;
using System.Drawing;
using System.Xml.Linq;

namespace FileManager.Eip
{
    /// <summary>
    /// One EDS file as the wizard lists it: the Device fields, its catalog key and images.
    /// </summary>
    public class EipInfo
    {
        public string VendorName { get; set; }
        public string ProductType { get; set; }
        public string ProductName { get; set; }
        public string SourceFilePath { get; set; }
        public string ErrorMessage { get; set; }
        public string EdsFileName { get; set; }
        public string DefineSlotsInRack { get; set; }
        public string SlotWidth { get; set; }
        public string IconContent { get; set; }
        public int VendorCode { get; set; }
        public int ProductTypeCode { get; set; }
        public int ProductCode { get; set; }
        public int MajRev { get; set; }
        public int MinRev { get; set; }
        public List<EipChassisInfo> ChassisList { get; set; }
        public List<EdsParam> EdsParamList { get; set; }
        public Image NWimage { get; set; }
        public bool ImgChanged { get; set; }
        public XElement XmlElement { get; set; }

        /// <summary>
        /// The default network picture: a box with the product name, 99 pixels high like the pictures
        /// the user loads.
        /// </summary>
        public void CreateNwImage()
        {
            Bitmap bmp = new Bitmap(66, 99);
            using (Graphics g = Graphics.FromImage(bmp))
            using (Font font = new Font(FontFamily.GenericSansSerif, 7f))
            {
                g.Clear(Color.WhiteSmoke);
                g.DrawRectangle(Pens.DimGray, 0, 0, bmp.Width - 1, bmp.Height - 1);
                g.DrawString(ProductName ?? "", font, Brushes.Black, new RectangleF(2, 2, bmp.Width - 4, bmp.Height - 4));
            }
            NWimage = bmp;
        }

        /// <summary>A 32x32 icon picture made from the network picture.</summary>
        public Image CreateIconImage()
        {
            if (NWimage == null)
            {
                CreateNwImage();
            }
            return new Bitmap(NWimage, new Size(32, 32));
        }
    }
}
