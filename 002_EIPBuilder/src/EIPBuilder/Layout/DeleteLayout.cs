/*
 * Lists the saved layout files and deletes the one the user selects. On load, the list is filled
 * with the base names of the top-level "*.lau" files in ProjectInfo.LAYOUT_PATH. On delete, the
 * full path is rebuilt from the selected name, the file and its list entry are removed, and the
 * selection moves to the preceding entry.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace EIPBuilder.Layout
{
    public partial class DeleteLayout : DevExpress.XtraEditors.XtraForm
    {
        public DeleteLayout()
        {
            InitializeComponent();
            
        }

        private void DeleteLayout_Load(object sender, EventArgs e)
        {
            // Clearing first means the list shows only what is currently on disk.
            listBox.Items.Clear();

            string UserAppDataPath = EIPBuilder.Utility.ProjectInfo.LAYOUT_PATH;

            if (System.IO.Directory.Exists(UserAppDataPath))
            {
                string[] LayoutFiles = System.IO.Directory.GetFiles(UserAppDataPath + "\\", "*.lau", System.IO.SearchOption.TopDirectoryOnly);

                foreach( var file in LayoutFiles)
                {
                    // Only the name without extension is stored, so the delete handler must append
                    // ".lau" again to find the file.
                    listBox.Items.Add(System.IO.Path.GetFileNameWithoutExtension(file));
                }
            }

            if (listBox.Items.Count > 0)
            {
                listBox.SelectedIndex = 0;
            }
        }

        private void button_Delete_Click(object sender, EventArgs e)
        {
            if (listBox.SelectedItem == null)
            {
                return;
            }

            // The index is chosen before removal. For example, deleting item 3 leaves item 2
            // selected, and deleting item 0 selects the entry that moves up into slot 0.
            int nIndex = 0;
            if (listBox.SelectedIndex != 0)
            {
                nIndex = listBox.SelectedIndex-1;
            }

            string LayoutStr = listBox.SelectedItem.ToString();

            string UserAppDataPath = EIPBuilder.Utility.ProjectInfo.LAYOUT_PATH + "\\" + LayoutStr + ".lau";

            // If the file has already gone from disk, its entry stays in the list.
            if (System.IO.File.Exists(UserAppDataPath))
            {
                System.IO.File.Delete(UserAppDataPath);
                listBox.Items.Remove(listBox.SelectedItem);
            }

            if (listBox.Items.Count > 0)
            {
                listBox.SelectedIndex = nIndex;
            }
        }
    }
}
