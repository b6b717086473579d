/*
 * Serializable record of a file's name, begin position and size.
 */
using System;

namespace ECATBuilder
{
    [Serializable]
    public class ProjectFileInfo
    {
        public string FileName { get; set; }
        public UInt32 BeginPostion { get; set; }
        public UInt32 FileSize { get; set; }
    }
}
