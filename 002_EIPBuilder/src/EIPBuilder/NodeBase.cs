using System;

namespace EIPBuilder
{
    /// <summary>
    /// Communication settings of a network node; the protocol types derive from it
    /// (NodeECAT holds the ECAT master settings). A plain node has none.
    /// </summary>
    [Serializable]
    public class NodeBase
    {
        public NodeBase()
        {
        }
    }

    [Serializable]
    public class NodeEIP : NodeBase
    {
        public NodeEIP()
            : base()
        {
        }
    }
}
