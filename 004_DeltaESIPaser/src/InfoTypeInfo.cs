/*
 * Serializable record with four port descriptions, A to D, and three public object fields whose
 * content this type does not constrain; every member starts null.
 */
namespace Delta.ESIPaser
{
    using System;

    /// <summary>
    /// InfoType節點資訊
    /// </summary>
    [Serializable]
    public class InfoTypeInfo
    {
        public InfoTypePortInfo PortA { get; set; }
        public InfoTypePortInfo PortB { get; set; }
        public InfoTypePortInfo PortC { get; set; }
        public InfoTypePortInfo PortD { get; set; }
        public object DeviceFeature;
        public object VendorSpecific;
        public object ExecutionUnit;
    }
}
