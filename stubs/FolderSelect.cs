// Stand-in for FolderSelect.FolderSelectDialog, which is not to be had here: a folder picker over FolderBrowserDialog.
using System.Windows.Forms;

namespace FolderSelect
{
    public class FolderSelectDialog
    {
        /// <summary>The folder chosen.</summary>
        public string FileName { get; private set; }

        /// <summary>True when the user chose a folder.</summary>
        public bool ShowDialog()
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return false;
                FileName = dialog.SelectedPath;
                return true;
            }
        }
    }
}
