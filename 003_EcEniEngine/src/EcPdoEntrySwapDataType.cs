namespace EcEniEngine
{
    /// <summary>
    /// Byte order swap of a PDO entry, with the values of EcEniSlavePdo.ESwapDataType.
    /// </summary>
    public enum EcPdoEntrySwapDataType
    {
        ENoSwap = 0,
        ESwapHbLb = 1,
        ESwapHwLw = 2,
        ESwapBoth = 3
    }
}
