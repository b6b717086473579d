/*
 * Declares an uninstall screen's contract: supplying its label text, loading the file list,
 * building a TreeList and performing the removal.
 */
using System.Windows.Forms;
using DevExpress.XtraTreeList.Nodes;

namespace FileManager
{
    public interface IUninstall
    {
        /// <summary>移除標籤的文字</summary>
        string GetLabelUninstallText();
        /// <summary>處理模組描述檔檔案名稱清單</summary>
        void LoadFileList();
        /// <summary>創造執行TreeList</summary>
        void CreatUninstallTreeList();
        /// <summary>解除安裝</summary>
        void Uninstall();
    }
}
