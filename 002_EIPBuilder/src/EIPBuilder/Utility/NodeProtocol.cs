/*
 * Protocol kind of a node, one of three listed values.
 */
using EIPBuilder.NetworkNode;

namespace EIPBuilder.Utility
{
    public enum NodeProtocol
    {
        BASE,
        EIP,
        ECAT
    }
}
