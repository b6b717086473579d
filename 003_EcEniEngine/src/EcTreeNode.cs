using System.Collections;
using System.Collections.Generic;

namespace EcEniEngine
{
    /// <summary>
    /// A node of a tree holding a value. Children are slots that may be empty (null), e.g. the
    /// ports of a slave. Enumerating a node yields it and then its subtree, depth first, in slot
    /// order, skipping empty slots.
    /// </summary>
    public class EcTreeNode<T> : IEnumerable<EcTreeNode<T>>
    {
        public EcTreeNode(T value)
        {
            Value = value;
            Children = new List<EcTreeNode<T>>();
        }

        public T Value { get; set; }
        public EcTreeNode<T> Parent { get; set; }
        public List<EcTreeNode<T>> Children { get; private set; }

        public IEnumerator<EcTreeNode<T>> GetEnumerator()
        {
            yield return this;
            foreach (var child in Children)
            {
                if (child == null) continue;
                foreach (var node in child) yield return node;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
