using System.Collections.Generic;
using System.Windows.Forms;

namespace ECATBuilder.ECAT.Extension
{
    public static class TreeViewExtension
    {
        /// <summary>
        /// Every node of the tree, each parent before its children, in display order.
        /// </summary>
        public static IEnumerable<TreeNode> FlattenTree(this TreeView treeView)
        {
            return FlattenNodes(treeView.Nodes);
        }

        private static IEnumerable<TreeNode> FlattenNodes(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                yield return node;
                foreach (TreeNode child in FlattenNodes(node.Nodes))
                {
                    yield return child;
                }
            }
        }
    }
}
