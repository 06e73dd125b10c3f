// Stand-in for the DevExpress WPF library: a selected row and the column sort event arguments.
using System;

namespace DevExpress.Xpf.Grid.TreeList
{
    public class TreeListRowInfo
    {
        public TreeListRowInfo(TreeListNode node)
        {
            Node = node;
        }

        public TreeListNode Node { get; }
    }

    /// <summary>
    /// One comparison of two cell values while sorting; a handler that sets Handled gives Result
    /// (below, at or above zero).
    /// </summary>
    public class TreeListCustomColumnSortEventArgs : EventArgs
    {
        public TreeListCustomColumnSortEventArgs(TreeListColumn column, object value1, object value2)
        {
            Column = column;
            Value1 = value1;
            Value2 = value2;
        }

        public TreeListColumn Column { get; }

        public object Value1 { get; }

        public object Value2 { get; }

        public bool Handled { get; set; }

        public int Result { get; set; }
    }
}
