/*
 * Connection fault kinds: duplicate IP address or failed data exchange.
 */
namespace EIPBuilder.EIP
{
    public enum ConnectionStatus
    {
        IPDup,
        DataEXFailed
    }
}
