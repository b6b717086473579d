namespace EcEniEngine
{
    /// <summary>
    /// The configuration of one EtherCAT device (master and slaves) between the ESI information
    /// and the ENI.
    /// </summary>
    public class EcConfigDevice
    {
    }
}
