// Stand-in for the DevExpress WPF library: the tree list's view, a WPF TreeView whose rows are
// the control's items. It raises the row events where a plain tree view can: expanding and
// collapsing, double click, drag start, drag over and drop, row loading (filter), sorting.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Data.TreeList;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid.TreeList;

namespace DevExpress.Xpf.Grid
{
    /// <summary>
    /// Imitates the grid library's tree list view with a WPF TreeView whose row containers are
    /// TreeViewItems, linked through Owner to its TreeListControl, whose Rebuild runs whenever
    /// ChildNodesPath changes. Mouse, selection and drag-and-drop input become the library's
    /// events. Node objects are built anew on every lookup, by walking ItemsSource or the chain of
    /// parent containers. The selecting flag keeps Select, OnSelectedItemChanged and OnRowLoaded
    /// from feeding selection changes back into one another.
    /// </summary>
    public class TreeListView : TreeView
    {
        private string childNodesPath;
        private TreeViewItem dragRow;
        private Point dragStart;
        private bool selecting;

        public TreeListView()
        {
            AllowDrop = true;
            // NodeExpanding and NodeCollapsing fire only after TreeViewItem's Expanded or
            // Collapsed event, and the event args are dropped after the call, so a handler that
            // sets Allow to false changes nothing here; in DevExpress these events come before the
            // change, and Allow false cancels it.
            AddHandler(TreeViewItem.ExpandedEvent, new RoutedEventHandler((sender, e) =>
                NodeExpanding?.Invoke(this, new TreeListNodeAllowEventArgs(NodeOf((TreeViewItem)e.OriginalSource)))));
            AddHandler(TreeViewItem.CollapsedEvent, new RoutedEventHandler((sender, e) =>
                NodeCollapsing?.Invoke(this, new TreeListNodeAllowEventArgs(NodeOf((TreeViewItem)e.OriginalSource)))));

            var rowStyle = new Style(typeof(TreeViewItem));
            rowStyle.Setters.Add(new EventSetter(LoadedEvent, new RoutedEventHandler(OnRowLoaded)));
            ItemContainerStyle = rowStyle;
        }

        public event EventHandler<DragRecordOverEventArgs> DragRecordOver;

        public event EventHandler<DropRecordEventArgs> DropRecord;

        public event EventHandler<StartRecordDragEventArgs> StartRecordDrag;

        public event EventHandler<CompleteRecordDragDropEventArgs> CompleteRecordDragDrop;

        public event EventHandler<RowDoubleClickEventArgs> RowDoubleClick;

        public event EventHandler<TreeListCustomColumnSortEventArgs> CustomColumnSort;

        public event EventHandler<TreeListNodeAllowEventArgs> NodeExpanding;

        public event EventHandler<TreeListNodeAllowEventArgs> NodeCollapsing;

        public event EventHandler<TreeListNodeFilterEventArgs> CustomNodeFilter;

        /// <summary>
        /// The item property (path) that holds a row's child items; none makes a flat list.
        /// </summary>
        public string ChildNodesPath
        {
            get => childNodesPath;
            set
            {
                childNodesPath = value;
                Owner?.Rebuild();
            }
        }

        internal TreeListControl Owner { get; set; }

        public TreeListRowInfo[] GetSelectedRows()
        {
            TreeListNode node = FindNode(Owner?.CurrentItem);
            return node == null ? new TreeListRowInfo[0] : new[] { new TreeListRowInfo(node) };
        }

        /// <summary>
        /// Edits the current row's writable column fields in a small dialog; OK writes them back.
        /// </summary>
        public void ShowEditForm()
        {
            object item = Owner?.CurrentItem;
            if (item == null)
            {
                return;
            }

            var fields = new StackPanel { Margin = new Thickness(8) };
            var boxes = new List<TextBox>();
            foreach (TreeListColumn column in Owner.Columns)
            {
                if (string.IsNullOrEmpty(column.FieldName) || item.GetType().GetProperty(column.FieldName)?.CanWrite != true)
                {
                    continue;
                }

                var box = new TextBox { MinWidth = 240 };
                box.SetBinding(TextBox.TextProperty, new Binding(column.FieldName) { Source = item, UpdateSourceTrigger = UpdateSourceTrigger.Explicit });
                fields.Children.Add(new Label { Content = column.Header });
                fields.Children.Add(box);
                boxes.Add(box);
            }

            if (boxes.Count == 0)
            {
                return;
            }

            var window = new Window
            {
                Content = fields,
                Owner = Window.GetWindow(this),
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 75, Margin = new Thickness(0, 8, 0, 0) };
            ok.Click += (sender, e) => window.DialogResult = true;
            fields.Children.Add(ok);
            fields.Children.Add(new Button { Content = "Cancel", IsCancel = true, MinWidth = 75, Margin = new Thickness(0, 4, 0, 0) });
            boxes[0].Loaded += (sender, e) => boxes[0].Focus();

            if (window.ShowDialog() == true)
            {
                foreach (TextBox box in boxes)
                {
                    box.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
                }
            }
        }

        internal void OnCustomColumnSort(TreeListCustomColumnSortEventArgs e)
        {
            CustomColumnSort?.Invoke(this, e);
        }

        internal void SetRowTemplate(FrameworkElementFactory row)
        {
            // Child rows take the template and the row style from their parent row.
            var template = new HierarchicalDataTemplate { VisualTree = row };
            if (!string.IsNullOrEmpty(ChildNodesPath))
            {
                template.ItemsSource = new Binding(ChildNodesPath);
            }

            ItemTemplate = template;
        }

        /// <summary>
        /// Finds an item among the rows and their children, with its chain of parent nodes.
        /// </summary>
        internal TreeListNode FindNode(object item)
        {
            return item == null ? null : FindNode(ItemsSource, null, item);
        }

        /// <summary>
        /// Selects the row of an item when it is shown; an item whose row is not shown yet is
        /// selected once its row loads.
        /// </summary>
        internal void Select(object item)
        {
            if (selecting)
            {
                return;
            }

            selecting = true;
            TreeViewItem row = FindNode(item)?.Container ?? FindNode(SelectedItem)?.Container;
            if (row != null)
            {
                row.IsSelected = item != null && Equals(ItemOf(row), item);
            }

            selecting = false;
        }

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);
            if (!selecting && Owner != null)
            {
                selecting = true;
                Owner.CurrentItem = SelectedItem;
                selecting = false;
            }
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (RowAt(e.OriginalSource) != null)
            {
                RowDoubleClick?.Invoke(this, new RowDoubleClickEventArgs());
            }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            dragRow = RowAt(e.OriginalSource);
            dragStart = e.GetPosition(this);
        }

        /// <summary>
        /// Moving a pressed row starts a drag: StartRecordDrag may take it over (AllowDrag false);
        /// otherwise the rows are dragged as RecordDragDropData and CompleteRecordDragDrop follows.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (dragRow == null || e.LeftButton != MouseButtonState.Pressed)
            {
                dragRow = null;
                return;
            }

            Vector moved = e.GetPosition(this) - dragStart;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            object[] records = { ItemOf(dragRow) };
            dragRow = null;
            var start = new StartRecordDragEventArgs(records);
            StartRecordDrag?.Invoke(this, start);
            if (!start.AllowDrag)
            {
                return;
            }

            DragDropEffects effects = DragDrop.DoDragDrop(this, new DataObject(new RecordDragDropData(records)), DragDropEffects.Copy | DragDropEffects.Move);
            CompleteRecordDragDrop?.Invoke(this, new CompleteRecordDragDropEventArgs(effects));
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            var args = new DragRecordOverEventArgs(e.Effects);
            DragRecordOver?.Invoke(this, args);
            e.Effects = args.Effects;
            e.Handled = true;
        }

        /// <summary>
        /// The top quarter of a row drops before it, the bottom quarter after it, the rest inside;
        /// a drop below the rows appends.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            TreeViewItem row = RowAt(e.OriginalSource);
            object target = null;
            DropPosition position = DropPosition.Append;
            if (row != null)
            {
                target = ItemOf(row);
                var rowHeader = row.Template?.FindName("PART_Header", row) as FrameworkElement ?? row;
                double y = e.GetPosition(rowHeader).Y;
                double height = rowHeader.ActualHeight;
                position = y < height / 4 ? DropPosition.Before : y > height * 3 / 4 ? DropPosition.After : DropPosition.Inside;
            }

            var args = new DropRecordEventArgs(target, position, e.Data);
            DropRecord?.Invoke(this, args);
            e.Handled = args.Handled;
        }

        private static object ItemOf(TreeViewItem row)
        {
            return ItemsControlFromItemContainer(row)?.ItemContainerGenerator.ItemFromContainer(row);
        }

        private TreeListNode FindNode(IEnumerable items, TreeListNode parent, object item)
        {
            if (items == null)
            {
                return null;
            }

            foreach (object content in items)
            {
                var node = new TreeListNode(this, content, parent);
                TreeListNode found = Equals(content, item) ? node : FindNode(node.Children, node, item);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        private TreeListNode NodeOf(TreeViewItem row)
        {
            var parentRow = ItemsControlFromItemContainer(row) as TreeViewItem;
            return new TreeListNode(this, ItemOf(row), parentRow == null ? null : NodeOf(parentRow));
        }

        /// <summary>
        /// The innermost row that holds an element of the view.
        /// </summary>
        private TreeViewItem RowAt(object source)
        {
            var element = source as DependencyObject;
            while (element != null && element != this && !(element is TreeViewItem))
            {
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }

            return element as TreeViewItem;
        }

        /// <summary>
        /// A row that loads is filtered by CustomNodeFilter and selected if it is the current item.
        /// </summary>
        private void OnRowLoaded(object sender, RoutedEventArgs e)
        {
            var row = (TreeViewItem)sender;
            // CustomNodeFilter runs only when a row container loads, so a filter change shows only
            // on rows that load again, and rows not yet created are not filtered; DevExpress runs
            // it each time the tree list filters its nodes.
            var filter = new TreeListNodeFilterEventArgs(NodeOf(row));
            CustomNodeFilter?.Invoke(this, filter);
            if (filter.Handled)
            {
                row.Visibility = filter.Visible ? Visibility.Visible : Visibility.Collapsed;
            }

            if (Owner?.CurrentItem != null && !row.IsSelected && Equals(ItemOf(row), Owner.CurrentItem))
            {
                selecting = true;
                row.IsSelected = true;
                selecting = false;
            }
        }
    }
}
