/*
 * Serializable description of one port; RxDelay and TxDelay are nullable, so an absent delay stays
 * distinct from a delay of zero.
 */
namespace Delta.ESIPaser
{
    using System;

    /// <summary>
    /// InfoType-Port節點資訊
    /// </summary>
    [Serializable]
    public class InfoTypePortInfo
    {
        public PortType Type { get; set; }
        public string Connector { get; set; }
        public string Label { get; set; }
        public int? RxDelay { get; set; }
        public int? TxDelay { get; set; }
    }
}
