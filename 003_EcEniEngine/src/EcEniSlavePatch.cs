namespace EcEniEngine
{
    /// <summary>
    /// Patches of a slave's configuration; EcConfigSlaveSettings keeps their entries.
    /// </summary>
    public class EcEniSlavePatch
    {
        public class Entry
        {
        }
    }
}
