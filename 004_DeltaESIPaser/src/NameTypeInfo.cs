/*
 * Pairs a name with a nullable LcId, which stays null when no value is given.
 */
namespace Delta.ESIPaser
{
    using System;

    /// <summary>
    /// Name節點資訊
    /// </summary>
    [Serializable]
    public class NameTypeInfo
    {
        public int? LcId { get; set; }
        public string Name { get; set; }
    }
}
