namespace FileManager.Eip
{
    /// <summary>A rack of a chassis EDS: the key of the rack's EDS and its slot numbers.</summary>
    public class EipChassisInfo
    {
        public string SlotNo { get; set; }
        public string EdsFileName { get; set; }
    }
}
