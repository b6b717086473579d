/*
 * Holds the operation modes read from a device's Dc element, as a list that starts empty.
 */
namespace Delta.ESIPaser
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Dc節點資訊
    /// </summary>
    [Serializable]
    public class DCInfo
    {
        public DCInfo()
        {
            this.OpModes = new List<OpModeInfo>();
        }

        public List<OpModeInfo> OpModes { get; set; }
    }
}
