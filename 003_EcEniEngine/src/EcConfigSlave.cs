namespace EcEniEngine
{
    /// <summary>
    /// The configuration of one slave of an EcConfigDevice.
    /// </summary>
    public class EcConfigSlave
    {
    }
}
