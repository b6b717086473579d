namespace Delta.ESIPaser
{
    using System;

    /// <summary>
    /// Object Info SubItem節點資訊
    /// </summary>
    [Serializable]
    public class ObjectInfoTypeSubItemInfo
    {
        public string Name { get; set; }

        public ObjectInfoTypeInfo ObjectInfoTypeInfo { get; set; }
    }
}
