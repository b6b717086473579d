/*
 * Drives the FileManager wizard through reflection, calling MainForm's non-public click handlers
 * and setting its non-public properties as the UI would. It then checks the ESI cache, INI files,
 * EDS catalog and images left on disk. Start clears the shared DescrFilePath map, registers one
 * key with a root folder, sets the action and moves past the first page; Next then waits while the
 * installing page is shown. The tests share the FileManager collection, so xUnit does not run them
 * in parallel with each other.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Delta.ESIPaser;
using Delta.ESIPaser.EsiCache;
using Delta.General.IO;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraWizard;
using Xunit;

namespace Tests
{
    /// <summary>FileManager's wizard, driven through MainForm's own handlers as its buttons would.</summary>
    [Collection("FileManager")]
    public class FileManagerTests
    {
        /// <summary>
        /// Values for the form's Action property: import, uninstall and change image.
        /// </summary>
        private const int IMPORT = 0, UNINSTALL = 1, IMAGE = 2;

        private static string Data(string folder, string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", folder, name);
        }

        public FileManagerTests()
        {
            EipHarness.DisposeOpenForms();
        }

        private static string NewFolder()
        {
            // A GUID-based name gives each call its own empty folder.
            string folder = Path.Combine(Path.GetTempPath(), "fmtests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static T Get<T>(object form, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            FieldInfo field = form.GetType().GetField(name, flags);
            // A field of that name is tried first, then a property. If neither exists, GetProperty
            // returns null and the GetValue call throws.
            return (T)(field != null ? field.GetValue(form) : form.GetType().GetProperty(name, flags).GetValue(form));
        }

        private static void Set(object form, string name, object value)
        {
            // Only non-public instance properties are searched, so a public property or a field of
            // that name is not found.
            form.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, value);
        }

        /// <summary>The wizard's Next button on the page shown, then waits for the pages that work to finish.</summary>
        private static void Next(FileManager.MainForm form)
        {
            WizardControl wizard = Get<WizardControl>(form, "wizardControl");
            // Calling the handler with the current page in the event args matches a Next click on
            // that page.
            form.GetType().GetMethod("wizardControl_NextClick", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(form, new object[] { wizard, new WizardCommandButtonClickEventArgs(wizard.SelectedPage) });
            // While the installing page is shown, the loop pumps the message queue every 20 ms. It
            // stops when the wizard moves on or after 30 seconds, and a page still stuck there is
            // caught by later asserts.
            DateTime end = DateTime.Now.AddSeconds(30);
            while (wizard.SelectedPage == Get<BaseWizardPage>(form, "wizardPage_Installing") && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        private static FileManager.MainForm Start(string key, string folder, int action)
        {
            // DescrFilePath is static, so it is cleared first; only this test's key and folder are
            // then present.
            FileManager.Utility.DescrFilePath.Clear();
            FileManager.Utility.DescrFilePath[key] = folder;
            var form = new FileManager.MainForm();
            // Action must be set before the first Next, because that step leaves the start page
            // for the chosen action's page.
            Set(form, "Action", action);
            Next(form);
            return form;
        }

        private static void ImportFolder(string key, string root, string source)
        {
            using (var form = Start(key, root, IMPORT))
            {
                // Folder import: ImportOption 1 with the source folder in textBox_directory. The
                // two Next calls pass the review and install steps, and the completion page must
                // follow.
                Set(form, "ImportOption", 1);
                Get<TextBox>(form, "textBox_directory").Text = source;
                Next(form);
                Next(form);
                Assert.Same(Get<BaseWizardPage>(form, "completionWizardPage"), Get<WizardControl>(form, "wizardControl").SelectedPage);
            }
        }

        private static ESICache Cache(string root)
        {
            var cache = new ESICache();
            Assert.True(cache.Parse(Path.Combine(root, "ESICache.xml")));
            return cache;
        }

        [Fact]
        public void ImportsEsiFilesAndReportsADeviceAlreadyInstalled()
        {
            // first holds only the sample ESI. second holds it again, plus two-devices with its
            // dictionary and diagnostics files and a renamed copy of two-devices.
            string root = NewFolder(), first = NewFolder(), second = NewFolder();
            File.Copy(Data("esi", "esi-sample.xml"), Path.Combine(first, "esi-sample.xml"));
            foreach (string name in new[] { "esi-sample.xml", "two-devices.xml", "two-devices-dict.xml", "two-devices-diag.xml" })
                File.Copy(Data("esi", name), Path.Combine(second, name));
            File.Copy(Data("esi", "two-devices.xml"), Path.Combine(second, "two-devices-copy.xml"));
            ImportFolder("ECAT", root, first);
            Assert.Single(Cache(root).Devices);

            using (var form = Start("ECAT", root, IMPORT))
            {
                Set(form, "ImportOption", 1);
                Get<TextBox>(form, "textBox_directory").Text = second;
                Next(form);
                TreeList review = Get<TreeList>(form, "treeList_ImportView");
                TreeListNode sample = review.Nodes.Single(n => (string)n.GetValue(0) == "esi-sample.xml");
                // Column 5 of the review tree shows the ESIExist text for the sample installed by
                // the first import, and the Duplicate text for at least one other file.
                Assert.Equal(Resource.Resx.MultiLanguage.GetString("FileManager", "ESIExist"), sample.GetValue(5));
                Assert.Contains(review.Nodes, n => (string)n.GetValue(5) == Resource.Resx.MultiLanguage.GetString("FileManager", "Duplicate"));
                Next(form);
            }
            ESICache cache = Cache(root);
            // Three devices: the sample's one plus the two from two-devices. Neither the
            // re-imported sample nor the copy adds an entry.
            Assert.Equal(3, cache.Devices.Count);
            Assert.Single(cache.Modules);
            foreach (Device device in cache.Devices)
                Assert.True(File.Exists(root + device.IniPath.Replace('\\', '/')));
            Assert.True(File.Exists(Path.Combine(root, "ENIBuilder", "EtherCAT", "two-devices-dict.xml")));
        }

        [Fact]
        public void UninstallsACheckedDeviceWithItsIni()
        {
            string root = NewFolder();
            ImportFolder("ECAT", root, Path.GetDirectoryName(Data("esi", "two-devices.xml")));
            ESICache before = Cache(root);
            using (var form = Start("ECAT", root, UNINSTALL))
            {
                TreeList list = Get<TreeList>(form, "treeList_Uninstall");
                Assert.Equal(before.Devices.Count, list.Nodes.Count());
                // Column 0 is the check value. The test relies on the first list node being the
                // first cache device, which is checked as removed below.
                list.Nodes.First().SetValue(0, true);
                Next(form);
            }
            ESICache after = Cache(root);
            Assert.Equal(before.Devices.Count - 1, after.Devices.Count);
            Device removed = before.Devices.First();
            Assert.DoesNotContain(after.Devices, d => d.IniPath == removed.IniPath);
            Assert.False(File.Exists(root + removed.IniPath.Replace('\\', '/')));
        }

        [Fact]
        public void ChangesADevicePictureInTheCache()
        {
            string root = NewFolder();
            ImportFolder("ECAT", root, Path.GetDirectoryName(Data("esi", "two-devices.xml")));
            using (var form = Start("ECAT", root, IMAGE))
            {
                TreeListNode node = Get<TreeList>(form, "treeList_ChangeImg").Nodes.First();
                var operatorForm = Get<FileManager.IImgChange>(form, "FileOperator");
                // A 32x28 bitmap is set on the first device; the cache keeps a 16x14 image, half
                // of each side, as asserted below.
                operatorForm.SetImage(node, new Bitmap(32, 28));
                Next(form);
            }
            Image image = Cache(root).Devices.First().DeviceImage.ToImage();
            Assert.Equal(new Size(16, 14), image.Size);
        }

        /// <summary>
        /// The builder's "EDS Importer" starts the wizard on its ECAT folder; when the wizard finishes, the builder's
        /// window gets message 1229 and reloads its product list.
        /// </summary>
        [Fact]
        public void FinishedWizardMakesTheBuilderReloadItsProductList()
        {
            EIPBuilder.EIP.MainForm builder = EipHarness.Start();
            try
            {
                var products = EipHarness.Get<EIPBuilder.Forms.ProdListForm>(builder, "m_prodListForm");
                // Counts the nodes two levels below the product tree's roots, summing the children
                // of every second-level node.
                Func<int> deviceCount = () => products.GetProductList().Nodes.Cast<TreeNode>()
                    .SelectMany(v => v.Nodes.Cast<TreeNode>()).Sum(g => g.Nodes.Count);
                int before = deviceCount();
                string source = NewFolder();
                File.Copy(Data("engine", "esi/TestDrive.xml"), Path.Combine(source, "TestDrive.xml"));
                // Importing into the builder's own ECAT project path lets the builder's reload
                // find the new device.
                using (var form = Start("ECAT", EIPBuilder.Utility.ProjectInfo.EcatProjectPath, IMPORT))
                {
                    Set(form, "ImportOption", 1);
                    Get<TextBox>(form, "textBox_directory").Text = source;
                    Next(form);
                    Next(form);
                    WizardControl wizard = Get<WizardControl>(form, "wizardControl");
                    // Without the builder's argument the wizard's form closes itself once loaded (the test process
                    // has none), so it is never shown and has no window of its own to send from.
                    Get<FileManager.Base>(form, "FileOperator").GetHandle = () => builder.Handle;
                    // Finish is invoked directly on the handler, as Next is elsewhere, with a
                    // fresh CancelEventArgs.
                    form.GetType().GetMethod("wizardControl_FinishClick", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(form, new object[] { wizard, new System.ComponentModel.CancelEventArgs() });
                }
                // The builder's messages are pumped before counting again, so the reload started
                // by the finished wizard has run.
                EipHarness.Pump(1000);
                Assert.Equal(before + 1, deviceCount());
            }
            finally
            {
                builder.Close();
            }
        }

        [Fact]
        public void ImportsAnEdsFileIntoTheCatalog()
        {
            string root = NewFolder(), source = NewFolder();
            File.Copy(Data("filemanager", "demo.eds"), Path.Combine(source, "demo.eds"));
            ImportFolder("EIP", root, source);
            // The EDS is stored, indexed and given its icon under this key.
            string key = "0100000C000500020003";
            Assert.True(File.Exists(Path.Combine(root, "EIP_EDS", key + ".eds")));
            // The catalog is XML with one element per EDS, named "EdsName" plus the key, holding
            // the product name and EDSParam attributes.
            var catalog = System.Xml.Linq.XElement.Load(Path.Combine(root, "EIP_EDS", "Index_Table", "ProdCatalog.edsit"));
            var eds = catalog.Descendants("EdsName" + key).Single();
            Assert.Equal("Demo Adapter", (string)eds.Attribute("ProdName"));
            Assert.Equal("1", (string)eds.Element("EDSParam").Attribute("No"));
            Assert.Equal("1", (string)eds.Element("EDSParam").Attribute("IsCombobox"));
            Assert.True(File.Exists(Path.Combine(root, "EIP_EDS", "Image", "ProdNetIcon", key + ".png")));
        }
    }
}
