/*
 * Declares the contract for an install wizard: label texts and a file extension it supplies, a set
 * of selected file paths it keeps, preview and asynchronous install steps, and TreeList and
 * file-dialog event hooks.
 */
using System.Threading.Tasks;

using System.Windows.Forms;
using DevExpress.XtraTreeList.Nodes;

namespace FileManager
{
    public interface IInstall
    {
        /// <summary>匯入標籤的text</summary>
        string GetLabelPreImportText();
        /// <summary>匯入標籤的Text</summary>
        string GetLabelImportText();
        /// <summary>匯入標籤的Text</summary>
        string GetLabelPreimportNoticeText();
        /// <summary>副檔名</summary>
        string GetExtensionName();
        /// <summary>
        /// Returns the available install options as an array of strings.
        /// </summary>
        string[] GetInstallOption();
        /// <summary>
        /// Stores the chosen file paths; the count and clean members below report on and clear this
        /// same stored set.
        /// </summary>
        void SetFilePaths(string[] paths);
        int GetFilePathsCount();
        void CleanFilePaths();
        /// <summary>輸入欲比對的檔案</summary>
        void InitialFolder();
        /// <summary>預覽模式</summary>
        void OnWizardPageBrosweShow();
        /// <summary>安裝模式</summary>
        Task InstallAsync();
        /// <summary>退回按鈕處裡</summary>
        void Predecessor();
        /// <summary>創造執行TreeList</summary>
        void CreatReviewTreeList();
        /// <summary>檢視圖片</summary>
        void SetImage(TreeListNode node, System.Drawing.Image img);
        /// <summary>改變db欄位的RepositoryItem</summary>
        void treeList_ImportView_CustomNodeCellEdit(object sender, DevExpress.XtraTreeList.GetCustomNodeCellEditEventArgs e);
        /// <summary>瀏覽檔案</summary>
        void BrowseBtnClick(OpenFileDialog openFileDialog);
    }
}
