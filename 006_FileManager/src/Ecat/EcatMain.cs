using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Delta.ESIInstall;
using Delta.ESIPaser;
using Delta.ESIPaser.EsiCache;
using Delta.General.IO;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using Resource.Resx;

namespace FileManager.Ecat
{
    /// <summary>
    /// Wizard backend for EtherCAT ESI files. Import parses each file, installs its devices through
    /// EsiInstallOperator (ini files, ESICache.xml, the copied ESI files); uninstall removes devices from
    /// the cache with their ini files; change image rewrites a device's picture in the cache.
    /// </summary>
    public class EcatMain : Base, IInstall, IUninstall, IImgChange
    {
        /// <summary>One device row: the parsed file it comes from, or the cache entry it shows.</summary>
        private class EcatItem
        {
            /// <summary>
            /// Never null, so rows from any source can show their columns.
            /// </summary>
            public ECATInfo Info = new ECATInfo();
            /// <summary>
            /// Null for files that failed to parse and for rows read from the cache; only rows with
            /// an ESI can install.
            /// </summary>
            public ESI Esi;
            /// <summary>
            /// Set only for rows read from the cache; imported rows find their entry by IniPath.
            /// </summary>
            public Device CacheDevice;
            /// <summary>
            /// "" means installable; code compares against "", so this must never be null.
            /// </summary>
            public string ErrorMessage = "";
        }

        /// <summary>
        /// Shared by install, uninstall and image change; each wizard path refills it.
        /// </summary>
        private List<EcatItem> EcatList = new List<EcatItem>();
        private List<string> ImportFiles = new List<string>();
        private ESICache Cache = new ESICache();

        /// <summary>
        /// Each order must match the order the tree adds its columns: the five device columns, then
        /// the extra ones.
        /// </summary>
        private enum TreeColumInstall { FILENAME, VENDOR, PRODCODE, REV, NAME, ERR, IMAGE, BTN }
        /// <summary>
        /// The check column is added first here, so the device columns start at 1.
        /// </summary>
        private enum TreeColumUninstall { CHECKBOX, FILENAME, VENDOR, PRODCODE, REV, NAME, IMAGE }
        private enum TreeColumChangeImage { FILENAME, VENDOR, PRODCODE, REV, NAME, IMAGE, BTN }

        private static string Root
        {
            get { return Utility.DescrFilePath["ECAT"]; }
        }

        private static string CachePath
        {
            get { return Root + "\\ESICache.xml"; }
        }

        #region IInstall
        string IInstall.GetLabelPreImportText()
        {
            return MultiLanguage.GetString("FileManager", "ESIPreImport") + ".";
        }

        string IInstall.GetLabelImportText()
        {
            return MultiLanguage.GetString("FileManager", "ESIImport") + "...";
        }

        string IInstall.GetLabelPreimportNoticeText()
        {
            return MultiLanguage.GetString("FileManager", "ESIImage") + ".";
        }

        string[] IInstall.GetInstallOption()
        {
            return new[] { MultiLanguage.GetString("FileManager", "EDS_Install_Option1"),
                           MultiLanguage.GetString("FileManager", "EDS_Install_Option2") };
        }

        string IInstall.GetExtensionName()
        {
            return "xml";
        }

        void IInstall.SetFilePaths(string[] paths)
        {
            ImportFiles.AddRange(paths);
        }

        int IInstall.GetFilePathsCount()
        {
            return ImportFiles.Count;
        }

        void IInstall.CleanFilePaths()
        {
            ImportFiles.Clear();
        }

        void IInstall.InitialFolder()
        {
            InitialFolder();
        }

        void IInstall.OnWizardPageBrosweShow()
        {
            ImportFiles.Clear();
            EcatList.Clear();
        }

        /// <summary>
        /// Parses each chosen file. A file that doesn't parse, a device already in the cache and a
        /// device met twice are listed with their error and not installed.
        /// </summary>
        void IInstall.Predecessor()
        {
            GetInstallPredecessingProgressBar().Properties.Maximum = ImportFiles.Count;
            Cache = new ESICache();
            // Re-read so the check for installed devices sees what is on disk now.
            Cache.Parse(CachePath);
            foreach (string file in ImportFiles)
            {
                // The step comes before the extension check, so skipped files still move the bar
                // to its maximum.
                GetInstallPredecessingProgressBar().PerformStep();
                ((Control)GetInstallPredecessingProgressBar()).Update();
                // ToLower makes the test case-insensitive, so ".XML" is accepted.
                if (Path.GetExtension(file).ToLower() != ".xml")
                {
                    continue;
                }
                ESI esi = new ESI(file);
                if (!esi.ParseResult)
                {
                    EcatItem failed = new EcatItem { ErrorMessage = MultiLanguage.GetString("FileManager", "ESIPaser") };
                    failed.Info.ESIFileName = Path.GetFileName(file);
                    EcatList.Add(failed);
                    continue;
                }
                esi.ParseModuleInfoReferenceXML();
                foreach (DeviceInfo device in esi.Devices)
                {
                    EcatItem item = new EcatItem { Esi = esi };
                    item.Info.ESIFileName = Path.GetFileName(file);
                    item.Info.VendorId = esi.Vendor.Id.ToString();
                    item.Info.VendorName = esi.Vendor.Name;
                    // Eight upper-case hex digits, e.g. product code 26 gives "#x0000001A".
                    item.Info.ProductCode = "#x" + device.ProductCode.ToString("X8");
                    item.Info.RevisionNo = "#x" + device.RevisionNo.ToString("X8");
                    item.Info.Name = device.Name;
                    item.Info.Description = device.DetailName;
                    item.Info.ImageData16x14 = device.DeviceImageData16x14;
                    item.Info.DeviceImage = device.DeviceImageData16x14.ToImage();
                    // Identity of a device across rows and the cache; built from decimal values.
                    item.Info.IniPath = IniPath(esi.Vendor.Id, device.ProductCode, device.RevisionNo);
                    // The cache check comes first, so a device both installed and repeated is
                    // reported as already existing.
                    if (esi.IsDeviceExistInEsiCache(Cache, device))
                    {
                        item.ErrorMessage = MultiLanguage.GetString("FileManager", "ESIExist");
                    }
                    else if (EcatList.Any(x => x.Info.IniPath == item.Info.IniPath))
                    {
                        item.ErrorMessage = MultiLanguage.GetString("FileManager", "Duplicate");
                    }
                    EcatList.Add(item);
                }
            }
        }

        void IInstall.CreatReviewTreeList()
        {
            TreeList treeList = GetInstallReviewTree();
            treeList.Nodes.Clear();
            treeList.Columns.Clear();
            AddColumns(treeList);
            // Added after the device columns, matching ERR, IMAGE and BTN in TreeColumInstall.
            Utility.AddTreeColumn(treeList, MultiLanguage.GetString("FileManager", "ErrorMessage"));
            Utility.AddTreeColumn(treeList, MultiLanguage.GetString("FileManager", "SoftImage")).ColumnEdit = GetPictureColumnEdit();
            TreeListColumn columnChange = Utility.AddTreeColumn(treeList, MultiLanguage.GetString("FileManager", "ChangeImage"));
            columnChange.ColumnEdit = GetPictureBtnColumnEdit();
            columnChange.OptionsColumn.AllowEdit = true;

            treeList.BeginUpdate();
            foreach (EcatItem item in EcatList)
            {
                treeList.AppendNode(new object[] { item.Info.ESIFileName, item.Info.VendorName, item.Info.ProductCode, item.Info.RevisionNo,
                    item.Info.Name, item.ErrorMessage, item.Info.DeviceImage }, null).Tag = item;
            }
            treeList.BestFitColumns();
            treeList.EndUpdate();
        }

        /// <summary>
        /// Installs the devices without an error through the queued install, runs the cache updates it
        /// queues, and saves the cache.
        /// </summary>
        async Task IInstall.InstallAsync()
        {
            // Only rows without an error are installed, so the bar counts just those.
            GetInstallingProgressBar().Properties.Maximum = EcatList.Count(x => x.ErrorMessage == "");
            await Task.Run(() =>
            {
                try
                {
                    // Devices already in the cache are marked as handled, so the install skips them; a "Duplicate"
                    // row is not marked, as its ini path is that of the valid row, which installs once.
                    HashSet<string> handled = new HashSet<string>(EcatList
                        .Where(x => x.Esi != null && x.ErrorMessage == MultiLanguage.GetString("FileManager", "ESIExist"))
                        .Select(x => EsiInstallOperator.ECAT_PROGRAM_DATA + x.Info.IniPath));
                    ConcurrentBag<Action> updateCacheTasks = new ConcurrentBag<Action>();
                    int count = 0;
                    // Devices of one file share one ESI object, so Distinct installs each file
                    // once.
                    foreach (ESI esi in EcatList.Where(x => x.Esi != null && x.ErrorMessage == "").Select(x => x.Esi).Distinct())
                    {
                        EsiInstallOperator.InstallEsi(esi, Cache, handled, updateCacheTasks, ref count, n => OnInstallingBarThread(() => GetInstallingProgressBar().PerformStep()));
                    }
                    // Cache updates run after every file is installed, one after another on this
                    // thread.
                    foreach (Action task in updateCacheTasks)
                    {
                        task();
                    }
                    // Must follow the cache updates: imported rows find their cache entry by
                    // IniPath, and it exists only once those updates have run.
                    foreach (EcatItem item in EcatList.Where(x => x.ErrorMessage == "" && x.Info.ImgChanged))
                    {
                        SetCacheImage(item);
                    }
                    SaveCache();
                }
                catch (Exception ex)
                {
                    // Any failure skips the save, so ESICache.xml stays as it was.
                    MessageBox.Show(ex.Message, MultiLanguage.GetString("FileManager", "Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            });
        }

        void IInstall.SetImage(TreeListNode node, Image img)
        {
            SetImage(node, img, (int)TreeColumInstall.IMAGE);
        }

        void IInstall.treeList_ImportView_CustomNodeCellEdit(object sender, GetCustomNodeCellEditEventArgs e)
        {
            if (e.Column.AbsoluteIndex == (int)TreeColumInstall.BTN)
            {
                object message = e.Node.GetValue((int)TreeColumInstall.ERR);
                // Rows with an error get a disabled button, so their picture can't be changed.
                e.RepositoryItem = message != null && (string)message != "" ? GetDisablePictureBtnColumnEdit() : GetPictureBtnColumnEdit();
            }
        }

        void IInstall.BrowseBtnClick(OpenFileDialog openFileDialog)
        {
            openFileDialog.Filter = "ESI File (.xml)|*.xml";
            openFileDialog.Multiselect = true;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                // Adds to paths already chosen; a file picked twice has its devices marked as
                // duplicates.
                ImportFiles.AddRange(openFileDialog.FileNames);
            }
        }
        #endregion

        #region IUninstall
        string IUninstall.GetLabelUninstallText()
        {
            return MultiLanguage.GetString("FileManager", "ESIUninstalling") + ".";
        }

        void IUninstall.LoadFileList()
        {
            LoadFileListFromCache();
        }

        void IUninstall.CreatUninstallTreeList()
        {
            TreeList treeList = GetUninstallReviewTree();
            treeList.Nodes.Clear();
            treeList.Columns.Clear();
            TreeListColumn checkColumn = Utility.AddTreeColumn(treeList, MultiLanguage.GetString("FileManager", "Uninstall"));
            checkColumn.ColumnEdit = GetUninstallCheckColumnEdit();
            checkColumn.OptionsColumn.AllowEdit = true;
            AddColumns(treeList);
            Utility.AddTreeColumn(treeList, MultiLanguage.GetString("FileManager", "SoftImage")).ColumnEdit = GetPictureColumnEdit();

            treeList.BeginUpdate();
            foreach (EcatItem item in EcatList)
            {
                treeList.AppendNode(new object[] { false, item.Info.ESIFileName, item.Info.VendorName, item.Info.ProductCode, item.Info.RevisionNo,
                    item.Info.Name, item.Info.DeviceImage }, null).Tag = item;
            }
            treeList.BestFitColumns();
            treeList.EndUpdate();
        }

        /// <summary>Removes the checked devices from the cache and deletes their ini files.</summary>
        void IUninstall.Uninstall()
        {
            // The bar counts every row, and steps before the checkbox test so it reaches its
            // maximum.
            GetUninstallingProgressBar().Properties.Maximum = GetUninstallReviewTree().Nodes.Count;
            foreach (TreeListNode node in GetUninstallReviewTree().Nodes)
            {
                GetUninstallingProgressBar().PerformStep();
                ((Control)GetUninstallingProgressBar()).Update();
                EcatItem item = (EcatItem)node.Tag;
                if (!(bool)node.GetValue((int)TreeColumUninstall.CHECKBOX))
                {
                    continue;
                }
                // The entry is removed even if its ini file can't be deleted; a delete error is
                // ignored.
                Cache.Devices.Remove(item.CacheDevice);
                try
                {
                    // IniPath starts with a backslash, so it is joined to Root directly.
                    if (File.Exists(Root + item.CacheDevice.IniPath))
                    {
                        File.Delete(Root + item.CacheDevice.IniPath);
                    }
                }
                catch
                {
                }
            }
            // Saved once after all checked rows are handled.
            SaveCache();
        }
        #endregion

        #region IImgChange
        void IImgChange.InitialFolder()
        {
            InitialFolder();
        }

        void IImgChange.LoadFileList()
        {
            LoadFileListFromCache();
        }

        void IImgChange.CreatImgChangeTreeList()
        {
            TreeList treeList = GetImgChangeTree();
            treeList.Nodes.Clear();
            treeList.Columns.Clear();
            AddColumns(treeList);
            Utility.AddTreeColumn(treeList, MultiLanguage.GetString("FileManager", "SoftImage")).ColumnEdit = GetPictureColumnEdit();
            TreeListColumn columnChange = Utility.AddTreeColumn(treeList, MultiLanguage.GetString("FileManager", "ChangeImage"));
            columnChange.ColumnEdit = GetLoadImgColumnEdit();
            columnChange.OptionsColumn.AllowEdit = true;

            treeList.BeginUpdate();
            foreach (EcatItem item in EcatList)
            {
                treeList.AppendNode(new object[] { item.Info.ESIFileName, item.Info.VendorName, item.Info.ProductCode, item.Info.RevisionNo,
                    item.Info.Name, item.Info.DeviceImage, "" }, null).Tag = item;
            }
            treeList.BestFitColumns();
            treeList.EndUpdate();
        }

        /// <summary>Only pictures replaced in this session are written into the cache.</summary>
        void IImgChange.ChangeImage()
        {
            foreach (EcatItem item in EcatList.Where(x => x.Info.ImgChanged))
            {
                SetCacheImage(item);
            }
            SaveCache();
        }

        void IImgChange.SetImage(TreeListNode node, Image img)
        {
            SetImage(node, img, (int)TreeColumChangeImage.IMAGE);
        }
        #endregion

        #region Private function
        private static void InitialFolder()
        {
            // Install code builds paths from this value, and InstallAsync prefixes it to ini
            // paths, so it must be set before installing.
            EsiInstallOperator.ECAT_PROGRAM_DATA = Root;
            // Creates Root as well when missing, and does nothing for folders that exist.
            Directory.CreateDirectory(Root + "\\ENIBuilder\\ESIIni");
            Directory.CreateDirectory(Root + "\\ENIBuilder\\EtherCAT");
        }

        private static string IniPath(uint vendorId, uint productCode, uint revisionNo)
        {
            // E.g. vendor 2, product 26, revision 1 gives "\ENIBuilder\ESIIni\2.26.1.ini".
            return "\\ENIBuilder\\ESIIni\\" + vendorId + "." + productCode + "." + revisionNo + ".ini";
        }

        /// <summary>The device columns the three trees share.</summary>
        private static void AddColumns(TreeList treeList)
        {
            Utility.AddTreeColumn(treeList, MultiLanguage.GetString("FileManager", "ESIFile"));
            Utility.AddTreeColumn(treeList, MultiLanguage.GetString("FileManager", "VendorName"));
            Utility.AddTreeColumn(treeList, MultiLanguage.GetString("FileManager", "Pro"));
            Utility.AddTreeColumn(treeList, MultiLanguage.GetString("FileManager", "Rev"));
            Utility.AddTreeColumn(treeList, MultiLanguage.GetString("FileManager", "ProName"));
        }

        /// <summary>Lists the installed devices from ESICache.xml.</summary>
        private void LoadFileListFromCache()
        {
            EcatList.Clear();
            Cache = new ESICache();
            Cache.Parse(CachePath);
            foreach (Device device in Cache.Devices)
            {
                EcatItem item = new EcatItem { CacheDevice = device };
                item.Info.ESIFileName = Path.GetFileName(device.XmlPath);
                item.Info.VendorId = device.VendorID.ToString();
                // Null when the cache has no vendor with this id.
                item.Info.VendorName = Cache.Vendors.Where(v => v.VendorID == device.VendorID).Select(v => v.VendorName).FirstOrDefault();
                item.Info.ProductCode = "#x" + device.ProductCode.ToString("X8");
                item.Info.RevisionNo = "#x" + device.RevisionNo.ToString("X8");
                item.Info.Name = device.Name;
                item.Info.Description = device.Description;
                item.Info.ImageData16x14 = device.DeviceImage;
                item.Info.DeviceImage = device.DeviceImage.ToImage();
                item.Info.IniPath = device.IniPath;
                EcatList.Add(item);
            }
        }

        /// <summary>Shows the chosen picture at the ESI picture size (16x14).</summary>
        private void SetImage(TreeListNode node, Image img, int imageColumn)
        {
            EcatItem item = node.Tag as EcatItem;
            if (item == null)
            {
                return;
            }
            // Stretched to 16x14 whatever its proportions.
            item.Info.DeviceImage = new Bitmap(img, new Size(16, 14));
            item.Info.ImgChanged = true;
            node.SetValue(imageColumn, item.Info.DeviceImage);
        }

        /// <summary>Writes the item's picture into its cache entry as hex bitmap data, as ESI files hold it.</summary>
        private void SetCacheImage(EcatItem item)
        {
            // A row whose device is not in the cache is skipped without notice.
            Device device = item.CacheDevice ?? Cache.Devices.FirstOrDefault(x => x.IniPath == item.Info.IniPath);
            if (device == null)
            {
                return;
            }
            using (MemoryStream stream = new MemoryStream())
            {
                // Whole BMP file bytes, two upper-case hex digits each, e.g. byte 66 gives "42".
                item.Info.DeviceImage.Save(stream, ImageFormat.Bmp);
                StringBuilder hex = new StringBuilder();
                foreach (byte b in stream.ToArray())
                {
                    hex.Append(b.ToString("X2"));
                }
                device.DeviceImage = hex.ToString();
            }
        }

        private void SaveCache()
        {
            // Rewrites the whole file from the in-memory cache.
            File.WriteAllText(CachePath, XmlObjectSerializer.Serialize(Cache));
        }
        #endregion

        #region info options
        public override string[] GetActionOption()
        {
            return new[] { MultiLanguage.GetString("FileManager", "EDS_Action1"),
                           MultiLanguage.GetString("FileManager", "EDS_Action2"),
                           MultiLanguage.GetString("FileManager", "EDS_Action3") };
        }
        #endregion

        /// <summary>Tells the builder to reload its ESI cache and product list.</summary>
        public override void OnWizardComplete()
        {
            FindWindowsWithText("ECAT Builder", 1229);
        }
    }
}
