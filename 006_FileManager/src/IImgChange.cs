/*
 * Declares the contract for an image-replacement screen built on DevExpress TreeList nodes; each
 * image is shown by pairing a TreeListNode with an Image.
 */
using DevExpress.XtraTreeList.Nodes;

namespace FileManager
{
    public interface IImgChange
    {
        /// <summary>輸入欲比對的檔案</summary>
        void InitialFolder();
        /// <summary>處理模組描述檔檔案名稱清單</summary>
        void LoadFileList();
        /// <summary>創造執行TreeList</summary>
        void CreatImgChangeTreeList();
        /// <summary>匯入圖片</summary>
        void ChangeImage();
        /// <summary>檢視圖片</summary>
        void SetImage(TreeListNode node, System.Drawing.Image img);
    }
}
