/*
 * Plain serializable record for a group node: a type string, lists of names and comments as
 * NameTypeInfo, and three image strings. No member is initialized, so each starts null.
 */
namespace Delta.ESIPaser
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Group節點資訊
    /// </summary>
    [Serializable]
    public class GroupInfo
    {
        public string Type { get; set; }
        public List<NameTypeInfo> NameList { get; set; }
        public List<NameTypeInfo> CommentList { get; set; }
        public string Image16x14 { get; set; }
        public string ImageFile16x14 { get; set; }
        public string ImageData16x14 { get; set; }
    }
}
