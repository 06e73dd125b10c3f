// Stand-in for the DevExpress data library: the node filter event arguments of the tree list.
using System;
using DevExpress.Xpf.Grid;

namespace DevExpress.Data.TreeList
{
    /// <summary>
    /// A handler that sets Handled decides with Visible whether the node's row is shown.
    /// </summary>
    public class TreeListNodeFilterEventArgs : EventArgs
    {
        public TreeListNodeFilterEventArgs(TreeListNode node)
        {
            Node = node;
        }

        public TreeListNode Node { get; }

        public bool Visible { get; set; } = true;

        public bool Handled { get; set; }
    }
}
