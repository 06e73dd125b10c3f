// Stand-in for the DevExpress WPF library: a tree list that shows its items as rows of columns
// (a header row of column buttons above a TreeListView). No theming, no editors.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using DevExpress.Xpf.Grid.TreeList;

namespace DevExpress.Xpf.Grid
{
    [ContentProperty(nameof(Columns))]
    public class TreeListControl : Decorator
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            nameof(ItemsSource), typeof(IEnumerable), typeof(TreeListControl),
            new PropertyMetadata(null, (d, e) => ((TreeListControl)d).OnItemsSourceChanged()));

        /// <summary>
        /// The focused row's item; binds two-way by default.
        /// </summary>
        public static readonly DependencyProperty CurrentItemProperty = DependencyProperty.Register(
            nameof(CurrentItem), typeof(object), typeof(TreeListControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((TreeListControl)d).OnCurrentItemChanged(e.NewValue)));

        /// <summary>
        /// A list that the control keeps filled with the selected items (single selection: the
        /// current item).
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(
            nameof(SelectedItems), typeof(IList), typeof(TreeListControl));

        private readonly DockPanel panel = new DockPanel();
        private readonly StackPanel header = new StackPanel { Orientation = Orientation.Horizontal };
        private TreeListView view;
        private TreeListColumn sortColumn;
        private bool sortDescending;

        public TreeListControl()
        {
            DockPanel.SetDock(header, Dock.Top);
            panel.Children.Add(header);
            Child = panel;
            Columns.CollectionChanged += (sender, e) => Rebuild();
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public object CurrentItem
        {
            get => GetValue(CurrentItemProperty);
            set => SetValue(CurrentItemProperty, value);
        }

        public IList SelectedItems
        {
            get => (IList)GetValue(SelectedItemsProperty);
            set => SetValue(SelectedItemsProperty, value);
        }

        public ObservableCollection<TreeListColumn> Columns { get; } = new ObservableCollection<TreeListColumn>();

        public TreeListView View
        {
            get => view;
            set
            {
                if (view != null)
                {
                    panel.Children.Remove(view);
                    view.Owner = null;
                }

                view = value;
                if (view != null)
                {
                    view.Owner = this;
                    view.ItemsSource = ItemsSource;
                    panel.Children.Add(view);
                }

                Rebuild();
            }
        }

        /// <summary>
        /// Follows a property path ("A.B") from an item; null where a step is missing.
        /// </summary>
        internal static object GetPathValue(object item, string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return item;
            }

            foreach (string name in path.Split('.'))
            {
                item = item?.GetType().GetProperty(name)?.GetValue(item);
            }

            return item;
        }

        /// <summary>
        /// Builds the header buttons and the row template from the columns.
        /// </summary>
        internal void Rebuild()
        {
            header.Children.Clear();
            var row = new FrameworkElementFactory(typeof(StackPanel));
            row.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

            foreach (TreeListColumn column in Columns)
            {
                var button = new Button { Content = column.Header, Width = column.Width };
                button.Click += (sender, e) => Sort(column);
                header.Children.Add(button);

                var cell = new FrameworkElementFactory(typeof(TextBlock));
                cell.SetBinding(TextBlock.TextProperty, new Binding(column.FieldName));
                cell.SetValue(WidthProperty, column.Width);
                row.AppendChild(cell);
            }

            if (Columns.Count == 0)
            {
                var cell = new FrameworkElementFactory(typeof(TextBlock));
                cell.SetBinding(TextBlock.TextProperty, new Binding());
                row.AppendChild(cell);
            }

            view?.SetRowTemplate(row);
        }

        private void OnItemsSourceChanged()
        {
            sortColumn = null;
            if (view != null)
            {
                view.ItemsSource = ItemsSource;
            }
        }

        private void OnCurrentItemChanged(object item)
        {
            if (SelectedItems != null)
            {
                SelectedItems.Clear();
                if (item != null)
                {
                    SelectedItems.Add(item);
                }
            }

            view?.Select(item);
        }

        /// <summary>
        /// A header click sorts the top-level rows by that column, the other way round on a second
        /// click; the view's CustomColumnSort may decide each comparison.
        /// </summary>
        private void Sort(TreeListColumn column)
        {
            if (view == null || !(CollectionViewSource.GetDefaultView(ItemsSource) is ListCollectionView items))
            {
                return;
            }

            // This stub reorders only the top-level items, through the default collection view of
            // ItemsSource, whereas the DevExpress tree list also sorts the child nodes within
            // every level.
            sortDescending = sortColumn == column && !sortDescending;
            sortColumn = column;
            items.CustomSort = new ColumnComparer(view, column, sortDescending);
        }

        private class ColumnComparer : IComparer
        {
            private readonly TreeListView view;
            private readonly TreeListColumn column;
            private readonly bool descending;

            public ColumnComparer(TreeListView view, TreeListColumn column, bool descending)
            {
                this.view = view;
                this.column = column;
                this.descending = descending;
            }

            public int Compare(object x, object y)
            {
                var e = new TreeListCustomColumnSortEventArgs(column, GetPathValue(x, column.FieldName), GetPathValue(y, column.FieldName));
                view.OnCustomColumnSort(e);

                int result;
                if (e.Handled)
                {
                    result = e.Result;
                }
                else if (e.Value1 is IComparable && e.Value1.GetType() == e.Value2?.GetType())
                {
                    result = Comparer.Default.Compare(e.Value1, e.Value2);
                }
                else
                {
                    result = string.Compare(e.Value1?.ToString(), e.Value2?.ToString(), StringComparison.CurrentCulture);
                }

                return descending ? -result : result;
            }
        }
    }

    /// <summary>
    /// A column: its header and the item property (path) its cells show.
    /// </summary>
    public class TreeListColumn
    {
        public object Header { get; set; }

        public string FieldName { get; set; }

        public double Width { get; set; } = 120;
    }
}
