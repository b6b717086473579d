using System;
using System.Collections.Generic;
using System.Linq;

namespace EcEniEngine
{
    /// <summary>
    /// A slave in the physical tree. Child slots 0..2 are the output ports D, B, C
    /// (EcEniPortInfo.ToOutName); a child sits in a slot only if its input physics is the
    /// physics of that port, so E-Bus slaves hang on E-Bus ports and Ethernet slaves on
    /// Ethernet ports.
    /// </summary>
    internal class EcSlaveNode : EcTreeNode<EcEniSlave>
    {
        public const int PortSlots = 3;

        protected EcSlaveNode(EcEniSlave slave)
            : base(slave)
        {
            EnsureSlots(PortSlots);
        }

        /// <summary>This node and its subtree, in frame processing order (A, D, B, C).</summary>
        public IEnumerable<EcSlaveNode> PreOrderTraversalEnumerator
        {
            get { return this.Cast<EcSlaveNode>(); }
        }

        public EcEniPortPhysics OutPhysics(int idx)
        {
            return Value.Port.GetPhysics(EcEniPortInfo.ToOutName(idx));
        }

        public void EnsureSlots(int count)
        {
            while (Children.Count < count) Children.Add(null);
        }

        /// <summary>True when the node sits in a slot of its parent.</summary>
        public bool IsAttached
        {
            get { return Parent != null && Parent.Children.Contains(this); }
        }

        public int GetFirstCompatiblePortIdx(EcEniPortPhysics inPhysics, bool freeOnly)
        {
            if (inPhysics == EcEniPortPhysics.EUnused) return -1;
            for (int i = 0; i < PortSlots; i++)
            {
                if (OutPhysics(i) == inPhysics && (!freeOnly || Children[i] == null)) return i;
            }
            return -1;
        }

        /// <summary>The slot for <paramref name="slave"/> on <paramref name="port"/> (any compatible port for EPortUndef), or -1.</summary>
        private int PortIdx(EcEniSlave slave, EcEniPort port, bool freeOnly)
        {
            var inPhysics = slave.Port.InPhysics;
            if (port == EcEniPort.EPortUndef) return GetFirstCompatiblePortIdx(inPhysics, freeOnly);
            int idx = EcEniPortHelper.ToIdx(port);
            if (idx < 0 || inPhysics == EcEniPortPhysics.EUnused || OutPhysics(idx) != inPhysics) return -1;
            return !freeOnly || Children[idx] == null ? idx : -1;
        }

        /// <summary>The first node of this subtree (frame order) with a free port for <paramref name="inPhysics"/>.</summary>
        public EcSlaveNode FindFreeHost(EcEniPortPhysics inPhysics)
        {
            return PreOrderTraversalEnumerator.FirstOrDefault(n => n.GetFirstCompatiblePortIdx(inPhysics, true) >= 0);
        }

        public bool CanAppend()
        {
            return Enumerable.Range(0, PortSlots).Any(i => Children[i] == null && OutPhysics(i) != EcEniPortPhysics.EUnused);
        }

        public bool CanAppend(EcEniSlave newSlave, EcEniPort port)
        {
            if (newSlave == null || newSlave.PhysicalTreeNode == null || newSlave.PhysicalTreeNode.IsAttached) return false;
            // a slave can't be put below itself
            if (newSlave.PhysicalTreeNode.Contains(this)) return false;
            return PortIdx(newSlave, port, true) >= 0;
        }

        public bool Append(EcEniSlave newSlave, EcEniPort port)
        {
            if (!CanAppend(newSlave, port)) return false;
            AppendChildNode(newSlave.PhysicalTreeNode, PortIdx(newSlave, port, true));
            return true;
        }

        /// <summary>Appends the first slave on <paramref name="port"/>, each further one not yet in a tree behind the one before it.</summary>
        public bool Append(List<EcEniSlave> newSlaves, EcEniPort port)
        {
            if (newSlaves == null || newSlaves.Count == 0) return false;
            if (!Append(newSlaves[0], port)) return false;
            for (int i = 1; i < newSlaves.Count; i++)
            {
                if (newSlaves[i].PhysicalTreeNode.IsAttached) continue;
                if (!newSlaves[i - 1].PhysicalTreeNode.Append(newSlaves[i], EcEniPort.EPortUndef)) return false;
            }
            return true;
        }

        public void AppendChildNode(EcSlaveNode child, int idx)
        {
            EnsureSlots(idx + 1);
            Children[idx] = child;
            child.Parent = this;
        }

        /// <summary>
        /// Puts the slaves on <paramref name="port"/> (the first compatible port for EPortUndef);
        /// the slave that sat there moves behind the first of them.
        /// </summary>
        public bool InsertAfter(List<EcEniSlave> slaves, EcEniPort port)
        {
            if (slaves == null || slaves.Count == 0) return false;
            var top = slaves[0].PhysicalTreeNode;
            if (top.IsAttached || top.Contains(this)) return false;
            int idx = PortIdx(slaves[0], port, false);
            if (idx < 0) return false;
            var old = (EcSlaveNode)Children[idx];
            if (old == null) return Append(slaves, EcEniPortInfo.ToOutName(idx));

            Children[idx] = null;
            var host = Append(slaves, EcEniPortInfo.ToOutName(idx)) ? top.FindFreeHost(old.Value.Port.InPhysics) : null;
            if (host == null)
            {
                top.Detach();
                Children[idx] = old;
                return false;
            }
            host.AppendChildNode(old, host.GetFirstCompatiblePortIdx(old.Value.Port.InPhysics, true));
            return true;
        }

        /// <summary>Takes this node with its subtree out of its parent's slot.</summary>
        public void Detach()
        {
            var parent = Parent;
            Parent = null;
            if (parent == null) return;
            int idx = parent.Children.IndexOf(this);
            if (idx >= PortSlots) parent.Children.RemoveAt(idx);
            else if (idx >= 0) parent.Children[idx] = null;
        }
    }

    /// <summary>
    /// The root of the physical tree: the master. Its port B (slot 1) holds the first slave;
    /// the heads of detached hot-connect groups follow the port slots.
    /// </summary>
    internal class EcToplevelSlaveNode : EcSlaveNode, IDisposable
    {
        public EcToplevelSlaveNode(EcEniSlave rootSlave)
            : base(rootSlave)
        {
        }

        /// <summary>The slaves in the order of the ENI: frame processing order, detached groups last.</summary>
        public IEnumerable<EcSlaveNode> EniOrderEnumerator
        {
            get { return PreOrderTraversalEnumerator; }
        }

        /// <summary>Gives the master's port B the physics of the first slave's input.</summary>
        public void MakePortLayout()
        {
            EnsureSlots(PortSlots);
            var first = (EcSlaveNode)Children.Take(PortSlots).FirstOrDefault(c => c != null);
            if (first == null) return;
            var inPhysics = first.Value.Port.InPhysics;
            if (OutPhysics(1) != inPhysics && inPhysics != EcEniPortPhysics.EUnused)
                Value.ParsePortPhysics("Y" + EcEniPortHelper.GetId(inPhysics));
            int idx = Children.IndexOf(first);
            if (idx != 1)
            {
                Children[idx] = null;
                Children[1] = first;
            }
        }

        public void Dispose()
        {
            foreach (var child in Children.Where(c => c != null)) child.Parent = null;
            Children.Clear();
        }
    }

    /// <summary>
    /// A slave's node with the topology operations: E-Bus segments, hot-connect groups and the
    /// frame processing order.
    /// </summary>
    internal class EcEniPhysicalSlaveNode : EcSlaveNode
    {
        public EcEniPhysicalSlaveNode(EcEniSlave slave, EcSlaveNode parent)
            : base(slave)
        {
            // the parent the slave belongs behind; the node joins a slot only when appended
            Parent = parent;
        }

        /// <summary>Each used output port (node, port) in the order a frame passes them, the subtrees behind them in between.</summary>
        public IEnumerable<(EcEniPhysicalSlaveNode Node, EcEniPort Port)> FrameProcessingOrderEnumerator
        {
            get
            {
                for (int i = 0; i < PortSlots; i++)
                {
                    var port = EcEniPortInfo.ToOutName(i);
                    if (OutPhysics(i) != EcEniPortPhysics.EUnused) yield return (this, port);
                    var child = Children[i] as EcEniPhysicalSlaveNode;
                    if (child == null) continue;
                    foreach (var item in child.FrameProcessingOrderEnumerator) yield return item;
                }
            }
        }

        private EcToplevelSlaveNode Root
        {
            get
            {
                EcTreeNode<EcEniSlave> node = this;
                while (node.Parent != null) node = node.Parent;
                return node as EcToplevelSlaveNode;
            }
        }

        /// <summary>The port of this slave that <paramref name="child"/> is connected to.</summary>
        public EcEniPort Lookup(EcEniSlave child)
        {
            for (int i = 0; i < PortSlots; i++)
            {
                if (Children[i] != null && Children[i].Value == child) return EcEniPortInfo.ToOutName(i);
            }
            return EcEniPort.EPortUndef;
        }

        public bool IsDetachedHcNode()
        {
            return Parent is EcToplevelSlaveNode && Parent.Children.IndexOf(this) >= PortSlots;
        }

        /// <summary>
        /// Takes this slave out of the tree. Its first child that fits the port it sat on takes its
        /// place; the other children leave with it. Returns the slave, or null if it was not in a tree.
        /// </summary>
        public EcEniSlave CutUntilCompatibleOwnChild()
        {
            var parent = (EcSlaveNode)Parent;
            if (parent == null) return null;
            int idx = parent.Children.IndexOf(this);
            if (idx < 0) return null;

            var heir = (EcSlaveNode)Children.Take(PortSlots)
                .FirstOrDefault(c => c != null && c.Value.Port.InPhysics == Value.Port.InPhysics);
            if (heir != null)
            {
                Children[Children.IndexOf(heir)] = null;
                parent.Children[idx] = heir;
                heir.Parent = parent;
                Parent = null;
            }
            else
            {
                Detach();
            }
            return Value;
        }

        /// <summary>This slave and the slaves behind it.</summary>
        public IEnumerable<EcSlaveNode> SelectToBeRemoved()
        {
            return PreOrderTraversalEnumerator;
        }

        public bool CanInsertBefore(EcEniSlave insertTopSlave)
        {
            return InsertBefore(insertTopSlave, true);
        }

        /// <summary>Puts <paramref name="insertTopSlave"/> in this slave's place and this slave behind it.</summary>
        public bool InsertBefore(EcEniSlave insertTopSlave)
        {
            return InsertBefore(insertTopSlave, false);
        }

        private bool InsertBefore(EcEniSlave insertTopSlave, bool tryOnly)
        {
            var parent = (EcSlaveNode)Parent;
            if (insertTopSlave == null || parent == null) return false;
            int idx = parent.Children.IndexOf(this);
            var topNode = insertTopSlave.PhysicalTreeNode;
            if (idx < 0 || topNode.IsAttached || topNode.Contains(this)) return false;
            if (idx < PortSlots && parent.OutPhysics(idx) != insertTopSlave.Port.InPhysics) return false;
            var host = topNode.FindFreeHost(Value.Port.InPhysics);
            if (host == null) return false;
            if (tryOnly) return true;

            parent.Children[idx] = topNode;
            topNode.Parent = parent;
            host.AppendChildNode(this, host.GetFirstCompatiblePortIdx(Value.Port.InPhysics, true));
            return true;
        }

        /// <summary>Connects this slave (with the slaves behind it) to <paramref name="port"/> of <paramref name="newParent"/>.</summary>
        public bool ChangeParentLink(EcEniPort port, EcEniSlave newParent)
        {
            int idx = EcEniPortHelper.ToIdx(port);
            if (idx < 0 || newParent == null || this.Contains(newParent.PhysicalTreeNode)) return false;
            Detach();
            newParent.PhysicalTreeNode.AppendChildNode(this, idx);
            return true;
        }

        /// <summary>The slaves behind this slave's E-Bus ports, and behind theirs.</summary>
        public IEnumerable<EcSlaveNode> SelectEbusChildren()
        {
            for (int i = 0; i < PortSlots; i++)
            {
                var child = Children[i] as EcEniPhysicalSlaveNode;
                if (child == null || OutPhysics(i) != EcEniPortPhysics.EEbus) continue;
                yield return child;
                foreach (var node in child.SelectEbusChildren()) yield return node;
            }
        }

        /// <summary>A slave that heads an E-Bus segment (an E-Bus output, no E-Bus input) may be copied with it.</summary>
        public bool IsCopyEbusAllowed()
        {
            return Value.Port.InPhysics != EcEniPortPhysics.EEbus
                   && Enumerable.Range(0, PortSlots).Any(i => OutPhysics(i) == EcEniPortPhysics.EEbus);
        }

        /// <summary>Copies the slave and puts the copy behind <paramref name="position"/> (the slave there moves behind the copy).</summary>
        public EcEniSlave Copy(EcSlaveNode position)
        {
            var copy = Value.Copy();
            if (copy == null) return null;
            if (!(position ?? this).InsertAfter(new List<EcEniSlave> { copy }, EcEniPort.EPortUndef)) return null;
            Value.Device.UpdateDependencies();
            return copy;
        }

        /// <summary>Copies the slave, and the slaves behind it that <paramref name="filter"/> accepts, into a new subtree.</summary>
        public EcEniSlave Copy(Predicate<EcTreeNode<EcEniSlave>> filter)
        {
            var copy = Value.Copy();
            if (copy == null) return null;
            for (int i = 0; i < PortSlots; i++)
            {
                var child = Children[i] as EcEniPhysicalSlaveNode;
                if (child == null || filter == null || !filter(child)) continue;
                var childCopy = child.Copy(filter);
                if (childCopy != null) copy.PhysicalTreeNode.AppendChildNode(childCopy.PhysicalTreeNode, i);
            }
            return copy;
        }

        /// <summary>A hot-connect group can start at a slave that is plugged by Ethernet (never inside an E-Bus segment).</summary>
        public bool IsHcGroupAllowed(bool checkMembership)
        {
            var inPhysics = Value.Port.InPhysics;
            if (Value.IsRootSlave || inPhysics == EcEniPortPhysics.EEbus || inPhysics == EcEniPortPhysics.EUnused) return false;
            return !checkMembership || (IsAttached && !Value.IsMemberOfGroup());
        }

        public bool IsHcRemovalAllowed()
        {
            return IsDetachedHcNode() || Value.SlaveConfig.Settings.GroupSettings.HotConnectGroupSettings != null;
        }

        /// <summary>The last slave in frame order outside this subtree with a free port for this slave.</summary>
        private EcSlaveNode FindLastHost()
        {
            var root = Root;
            if (root == null) return null;
            var own = new HashSet<EcTreeNode<EcEniSlave>>(this);
            return root.Children.Take(PortSlots).Where(c => c != null).Cast<EcSlaveNode>()
                .SelectMany(c => c.PreOrderTraversalEnumerator)
                .LastOrDefault(n => !own.Contains(n) && n.GetFirstCompatiblePortIdx(Value.Port.InPhysics, true) >= 0);
        }

        /// <summary>Connects a detached hot-connect group again, behind the last slave that fits it.</summary>
        public bool RemoveHcGroup(bool tryOnly)
        {
            if (!IsDetachedHcNode()) return true;
            var host = FindLastHost();
            if (host == null) return false;
            if (tryOnly) return true;
            Detach();
            host.AppendChildNode(this, host.GetFirstCompatiblePortIdx(Value.Port.InPhysics, true));
            return true;
        }

        /// <summary>Moves this group (the slave and those behind it) to the end of the bus, or detaches it from the bus.</summary>
        public void MoveHcGroupToEnd(bool detachHcNode)
        {
            var root = Root;
            if (root == null) return;
            var host = detachHcNode ? null : FindLastHost();
            Detach();
            if (host != null)
            {
                host.AppendChildNode(this, host.GetFirstCompatiblePortIdx(Value.Port.InPhysics, true));
            }
            else
            {
                root.Children.Add(this);
                Parent = root;
            }
        }

        /// <summary>This slave and the slaves after it in frame order up to the next group head.</summary>
        public IEnumerable<EcSlaveNode> SelectUntilNextGroup()
        {
            var root = Root;
            if (root == null) return new List<EcSlaveNode> { this };
            return root.PreOrderTraversalEnumerator.SkipWhile(n => n != this)
                .TakeWhile(n => n == this || !n.Value.IsHeadOfGroup()).ToList();
        }

        /// <summary>
        /// Builds the tree from the slaves' previous ports (station address and port of the slave
        /// before them). A slave without one goes on the master if the master has none yet, else
        /// behind the slave before it in the list, else it heads a detached hot-connect group.
        /// </summary>
        public static void BuildTree(List<EcEniSlave> slaveList, EcToplevelSlaveNode root)
        {
            foreach (var slave in slaveList)
            {
                var node = slave.PhysicalTreeNode;
                node.Parent = null;
                for (int i = 0; i < node.Children.Count; i++) node.Children[i] = null;
            }

            for (int i = 0; i < slaveList.Count; i++)
            {
                var slave = slaveList[i];
                var settings = slave.SlaveConfig.Settings;
                if (settings.HasPreviousPort)
                {
                    var parent = slaveList.FirstOrDefault(s => s != slave && s.Address == settings.PreviousPort.PhysAddr);
                    if (parent != null && parent.PhysicalTreeNode.Append(slave, ToEcEniPort(settings.PreviousPort.Port))) continue;
                }

                root.EnsureSlots(PortSlots);
                if (root.Children.Take(PortSlots).All(c => c == null))
                    root.AppendChildNode(slave.PhysicalTreeNode, 1);
                else if (i == 0 || !slaveList[i - 1].PhysicalTreeNode.Append(slave, EcEniPort.EPortUndef))
                    root.AppendChildNode(slave.PhysicalTreeNode, root.Children.Count);
            }
        }

        private static EcEniPort ToEcEniPort(EcPortNumber port)
        {
            switch (port)
            {
                case EcPortNumber.EPortB: return EcEniPort.EPortB;
                case EcPortNumber.EPortC: return EcEniPort.EPortC;
                case EcPortNumber.EPortD: return EcEniPort.EPortD;
                default: return EcEniPort.EPortUndef;
            }
        }
    }
}
