/*
 * Exercises the node network held by a BaseOperator: adding and inserting nodes, writing the
 * network to a file and reading it back in both plain and security modes, and taking undo and redo
 * snapshots with NetworkMemonto. Each test builds its own operator through NewNetwork, so its
 * nodes are the only ones in the network. The save test swaps in an empty Network between Save and
 * Load, so whatever it finds afterwards can only have come from the file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ECATBuilder;
using EIPBuilder.NetworkNode;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 002's network model: BaseOperator's node add/insert, the ecat.nwk XML round trip and the
    /// undo snapshots. One class, since BaseOperator's network is shared by all operators.
    /// </summary>
    public class EipTests
    {
        private static BaseOperator NewNetwork()
        {
            // The operator gets a new, empty Network before any node is added, so ids and node
            // order in each test come only from its own calls.
            BaseOperator op = new BaseOperator();
            op.SetNetwork(new Network());
            return op;
        }

        [Fact]
        public void InsertSlaveNode_PlacesTheNodeAfterItsPredecessor()
        {
            BaseOperator op = NewNetwork();
            List<NwEventArgs.Event> events = new List<NwEventArgs.Event>();
            int a = op.AddNode("a.ini", null);
            int b = op.AddNode("b.ini", null);
            // c is inserted with a as its predecessor, so the expected order is a, c, b even
            // though c was added last.
            int c = op.InsertSlaveNode("c.ini", a, ModuleInfo.CPU_MOUDLE_ID, Port.DEFAULT);

            Assert.Equal(new[] { a, c, b }, op.GetAllNodeId());
            Assert.Equal("c.ini", op.GetNode(c).CpuModule.DescFilePath);
            // A predecessor id that no node has (99) gives -1 rather than an inserted node.
            Assert.Equal(-1, op.InsertSlaveNode("d.ini", 99, ModuleInfo.CPU_MOUDLE_ID, Port.DEFAULT));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SaveAndLoad_GiveBackTheNetwork(bool isSecurity)
        {
            BaseOperator op = NewNetwork();
            int master = op.AddNode("master.ini", null);
            int slave = op.AddNode("slave.ini", null);
            op.SetNodeName(master, "Master");
            op.SetCpuModulePortNum(master, 1);
            // One connection from the master's CPU module on port 0 to a new line, so after Load
            // GetAllConnectionFromNode finds exactly one.
            op.AddConnection(op.AddLine(), master, ModuleType.CPU, 0);
            // The file name carries isSecurity, so the two theory cases write separate files, and
            // the same flag is passed to both Save and Load.
            string file = Path.Combine(Path.GetTempPath(), "EipTests" + isSecurity + ".nwk");
            Assert.True(op.Save(file, isSecurity));
            op.SetNetwork(new Network());

            Assert.True(op.Load(file, isSecurity));

            Assert.Equal(new[] { master, slave }, op.GetAllNodeId());
            Assert.Equal("Master", op.GetNode(master).NodeName);
            Assert.IsType<EIPBuilder.NodeBase>(op.GetNode(master).NodeBase);
            Assert.Single(op.GetAllConnectionFromNode(master));
            // After Load the next AddNode id is slave + 1, so ids read from the file are not
            // handed out again.
            Assert.Equal(slave + 1, op.AddNode());
        }

        [Fact]
        public void Undo_ReturnsTheEarlierSnapshot()
        {
            BaseOperator op = NewNetwork();
            int id = op.AddNode("a.ini", null);
            op.SetNodeName(id, "First");
            NetworkMemonto memento = new NetworkMemonto();
            // Each Push stores a snapshot of the network as it is at that moment; here the node is
            // still named "First".
            memento.Push(op.GetNetwork(), id, ModuleInfo.CPU_MOUDLE_ID, true);
            op.SetNodeName(id, "Second");
            memento.Push(op.GetNetwork(), id, ModuleInfo.CPU_MOUDLE_ID, true);
            op.SetNodeName(id, "Third");

            // Undo gives the earlier snapshot ("First"), and Redo then steps forward to "Second";
            // "Third" was never pushed, so it is in neither.
            NetworkState state = memento.Undo();

            Assert.Equal("First", state.Network.Nodes.Single().NodeName);
            Assert.Equal("Second", memento.Redo().Network.Nodes.Single().NodeName);
        }
    }
}
