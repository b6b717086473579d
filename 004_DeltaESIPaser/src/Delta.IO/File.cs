/*
 * Reports whether a file exists at a path, via System.IO.File.Exists.
 */
namespace Delta.IO
{
    /// <summary>
    /// 檔案工具
    /// </summary>
    public static class File
    {
        public static bool IsExist_File(string path)
        {
            return System.IO.File.Exists(path);
        }
    }
}
