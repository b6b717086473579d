/*
 * Saves the current bar and dock layout to "<name>.lau" in ProjectInfo.LAYOUT_PATH, using a name
 * typed or picked in the combo box. On load, the combo box lists existing layout names and
 * preselects the first, so reusing a name targets that same file. Before saving, each tagged dock
 * panel's caption is toggled to include its Tag. After saving it is toggled back, and the whole
 * sequence is wrapped in DockManager.BeginUpdate/EndUpdate.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace EIPBuilder.Layout
{
    public partial class SaveLayout : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// The caller's bar manager writes the layout XML. The dock manager's panels get their
        /// captions changed around the save.
        /// </summary>
        private DevExpress.XtraBars.BarManager MyBarManager;
        private DevExpress.XtraBars.Docking.DockManager DockManager;
        public SaveLayout(DevExpress.XtraBars.BarManager myBarManager, DevExpress.XtraBars.Docking.DockManager dockmanage)
        {
            InitializeComponent();
            MyBarManager = myBarManager;
            DockManager = dockmanage;
        }

        private void button_OK_Click(object sender, EventArgs e)
        {
            string UserAppDataPath = EIPBuilder.Utility.ProjectInfo.LAYOUT_PATH;

            // The folder is created on demand so the first save works even when no layout exists
            // yet.
            if(!System.IO.Directory.Exists(UserAppDataPath))
            {
                System.IO.Directory.CreateDirectory(UserAppDataPath);
            }

            if(IsFilenameValid(comboBox1.Text))
            {
                DockManager.BeginUpdate();
                // The first call appends each panel's Tag to its caption, so the saved layout
                // carries the tagged captions. For example, Text "Output" with Tag " A" becomes
                // "Output A".
                ChangeDockPanelName();
                MyBarManager.SaveLayoutToXml(UserAppDataPath + "\\" + comboBox1.Text + ".lau");
                // The second call sees that the Tag is now in the caption and strips it, restoring
                // "Output".
                ChangeDockPanelName();
                DockManager.EndUpdate();
                // The dialog closes only after a successful save. An invalid name shows the error
                // and keeps the dialog open.
                this.Close();
            }
            else
            {
                DevExpress.XtraEditors.XtraMessageBox.Show(Resource.Resx.MultiLanguage.GetString("Layout", "FILENAME_FORMAT_ERR"), Resource.Resx.MultiLanguage.GetString("Common", "ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void SaveLayout_Load(object sender, EventArgs e)
        {
            comboBox1.Properties.Items.Clear();

            string UserAppDataPath = EIPBuilder.Utility.ProjectInfo.LAYOUT_PATH;

            if (System.IO.Directory.Exists(UserAppDataPath))
            {
                string[] LayoutFiles = System.IO.Directory.GetFiles(UserAppDataPath + "\\", "*.lau", System.IO.SearchOption.TopDirectoryOnly);

                foreach (var file in LayoutFiles)
                {
                    comboBox1.Properties.Items.Add(System.IO.Path.GetFileNameWithoutExtension(file));
                }
            }

            if(comboBox1.Properties.Items.Count!=0)
            {
                comboBox1.Text = comboBox1.Properties.Items[0].ToString();
            }
        }

        /// <summary>
        /// Rejects null, names ending in ".", empty names, names longer than 245 characters, and
        /// names containing any character from Path.GetInvalidFileNameChars. The null test must
        /// come first because every later check dereferences the string.
        /// </summary>
        bool IsFilenameValid(string filename)
        {
            if (filename == null) return false;
            if (filename.EndsWith(".")) return false;
            if (filename.Length == 0) return false;
            if (filename.Length > 245) return false;
            return System.IO.Path.GetInvalidFileNameChars().All(c => !filename.Contains(c));
        }

        private void ChangeDockPanelName()
        {
            foreach(DevExpress.XtraBars.Docking.DockPanel dockpanel in DockManager.Panels)
            {
                // Panels without a Tag are left untouched. A non-null Tag is cast to string, so it
                // must hold a string.
                if(dockpanel.Tag!=null)
                {
                    if(!dockpanel.Text.Contains((string)dockpanel.Tag))
                    {
                        dockpanel.Text+= (string)dockpanel.Tag;
                    }
                    else
                    {
                        // Replace removes every occurrence of the Tag, not only the trailing one.
                        string newName = dockpanel.Text.Replace((string)dockpanel.Tag, "");
                        dockpanel.Text = newName;
                    }
                }

            }
        }
    }
}
