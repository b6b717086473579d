/*
 * Serializable record for one operating mode: name, description, an AssignActivate value and two
 * latch flags, all left at language defaults.
 */
namespace Delta.ESIPaser
{
    using System;

    /// <summary>
    /// OpMode節點資訊
    /// </summary>
    [Serializable]
    public class OpModeInfo
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public uint AssignActivate { get; set; }

        public bool Latch0Enabled { get; set; }

        public bool Latch1Enabled { get; set; }
    }
}
