namespace FileManager.Eip
{
    /// <summary>A ParamN entry of an EDS file; IsCombox when an EnumN with the same number exists.</summary>
    public class EdsParam
    {
        public uint No { get; set; }
        public bool IsCombox { get; set; }
    }
}
