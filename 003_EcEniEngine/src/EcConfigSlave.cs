namespace EcEniEngine
{
    /// <summary>
    /// The configuration of one slave of an EcConfigDevice.
    /// </summary>
    public class EcConfigSlave
    {
        internal EcConfigSlaveId Id { get; private set; } = new EcConfigSlaveId();
    }
}
