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

        /// <summary>The patches of <paramref name="slave"/>; they live in its configuration settings.</summary>
        public EcEniSlavePatch(EcEniSlave slave)
        {
        }
    }
}
