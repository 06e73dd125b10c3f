// Stand-in for the DevExpress WPF library: a node of the tree list (an item and its parent chain)
// and the row event arguments.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace DevExpress.Xpf.Grid
{
    public class TreeListNode
    {
        private readonly TreeListView view;

        internal TreeListNode(TreeListView view, object content, TreeListNode parentNode)
        {
            this.view = view;
            Content = content;
            ParentNode = parentNode;
        }

        public object Content { get; }

        public TreeListNode ParentNode { get; }

        /// <summary>
        /// Expanding a node whose row is not shown yet expands its parents first.
        /// </summary>
        public bool IsExpanded
        {
            get => Container?.IsExpanded == true;
            set
            {
                if (value && Container == null)
                {
                    if (ParentNode != null)
                    {
                        ParentNode.IsExpanded = true;
                    }

                    view.UpdateLayout();
                }

                TreeViewItem row = Container;
                if (row != null)
                {
                    row.IsExpanded = value;
                }
            }
        }

        /// <summary>
        /// Each read builds new TreeListNode objects for the children, so two reads never return
        /// the same instances, unlike DevExpress, which keeps one node object per row.
        /// </summary>
        public IList<TreeListNode> Nodes => (Children?.Cast<object>() ?? Enumerable.Empty<object>())
            .Select(child => new TreeListNode(view, child, this)).ToList();

        internal IEnumerable Children => string.IsNullOrEmpty(view.ChildNodesPath)
            ? null
            : TreeListControl.GetPathValue(Content, view.ChildNodesPath) as IEnumerable;

        internal TreeViewItem Container
        {
            get
            {
                ItemsControl parent = ParentNode == null ? view : ParentNode.Container;
                return parent?.ItemContainerGenerator.ContainerFromItem(Content) as TreeViewItem;
            }
        }

        public void CollapseAll()
        {
            foreach (TreeListNode node in Nodes)
            {
                node.CollapseAll();
            }

            IsExpanded = false;
        }
    }

    public class TreeListNodeAllowEventArgs : EventArgs
    {
        public TreeListNodeAllowEventArgs(TreeListNode node)
        {
            Node = node;
        }

        public TreeListNode Node { get; }
    }

    public class RowDoubleClickEventArgs : EventArgs
    {
    }
}
