/*
 * Code-behind for the DevExpress tree-list that shows the remote FTP folder hierarchy of the
 * FtpSessionViewModel in DataContext. When DataContext changes, it moves its rename and expand
 * handlers to the new view model, and Dispose removes them from the current one. Expanding a
 * folder makes each non-leaf child refresh its own children, and collapsing a node collapses its
 * whole subtree. A custom filter shows nodes according to their IsFileVisible value. Drops become
 * uploads or moves through ViewModel.Session, dragged rows leave as path arrays, and Delete
 * removes the tree selection.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DevExpress.Data.TreeList;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using Daldevel.Launcher.Helpers;
using Daldevel.Launcher.ViewModels;
using Daldevel.Protocols;

namespace Daldevel.Launcher.ProtocolControls
{
    /// <summary>
    /// Interaction logic for RemoteFtpTreeView.xaml
    /// </summary>
    public partial class RemoteFtpTreeView :IDisposable
    {
        public RemoteFtpTreeView()
        {
            InitializeComponent();
        }

        private FtpSessionViewModel ViewModel => DataContext as FtpSessionViewModel;

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            
            if (e.Property == DataContextProperty)
            {
                // ReSharper disable once PossibleNullReferenceException
                if (e.OldValue is FtpSessionViewModel old)
                {
                    old.OnRenameEvent -= FtpViewModelOnRenameEvent;
                    old.OnExpandEvent -= FtpOnExpandEvent;
                }

                if (e.NewValue is FtpSessionViewModel viewModel)
                {
                    viewModel.OnRenameEvent += FtpViewModelOnRenameEvent;
                    viewModel.OnExpandEvent += FtpOnExpandEvent;
                }
            }
        }

        /// <summary>
        /// Brings the selected rows into view: a collapsed parent is opened first, and then the row
        /// itself unless expandParentOnly is set. The list view's folder double-click selects that
        /// folder in the tree before an expand is requested.
        /// </summary>
        private void FtpOnExpandEvent(bool expandParentOnly = false)
        {
            foreach (TreeListRowInfo rowHandle in treeListView.GetSelectedRows())
            {
                if (rowHandle.Node.ParentNode != null && !rowHandle.Node.ParentNode.IsExpanded)
                {
                    rowHandle.Node.ParentNode.IsExpanded = true;
                }

                if (!expandParentOnly)
                {
                    rowHandle.Node.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// Opens this tree's edit form only for a false flag; a true flag belongs to the list view.
        /// </summary>
        private void FtpViewModelOnRenameEvent(bool ftpListView)
        {
            if (!ftpListView)
            {
                treeListView.ShowEditForm();
            }
        }

        private void TreeListView_OnCustomNodeFilter(object sender, TreeListNodeFilterEventArgs e)
        {
            // ReSharper disable once PossibleNullReferenceException
            if (e.Node.Content is FtpNodeViewModel model)
            {
                e.Visible = model.IsFileVisible;
            }
            // Handled is set for every node, so the grid's own filtering never decides; nodes
            // whose content is not an FtpNodeViewModel keep the Visible value the event arrived
            // with.
            e.Handled = true;
        }

        private void TreeListView_OnDragRecordOver(object sender, DragRecordOverEventArgs e)
        {
            // Every effect is accepted here; the drop handler below decides whether anything
            // happens.
            e.Effects = DragDropEffects.All;
        }

        private void TreeListView_OnDropRecord(object sender, DropRecordEventArgs e)
        {
            if (!(e.TargetRecord is FtpNodeViewModel) && ViewModel.RemoteTreeViewSelectedItem == null)
            {
                return;
            }

            // Unlike the list view, this check runs before the target is resolved, so the grid's
            // own row drags return before any lookup.
            if (e.Data.GetDataPresent(typeof(RecordDragDropData)))
            {
                // internal node drag and drop are handled internally
                return;
            }

            // The row under the cursor is preferred; a drop on empty space falls back to the
            // selected tree item.
            var targetNode = (e.TargetRecord as FtpNodeViewModel)?.FtpNode ?? ViewModel.RemoteTreeViewSelectedItem?.FtpNode;
            
            if (targetNode == null)
                return;

            // This reads as Leaf || (neither Inside nor Append): a drop onto a file, or before or
            // after a row, goes into that row's Parent; a root node has no Parent, so nothing
            // happens.
            if (targetNode.Leaf || !e.DropPosition.HasFlag(DropPosition.Inside) && !e.DropPosition.HasFlag(DropPosition.Append))
            {
                if (targetNode.Parent == null)
                    return;

                targetNode = targetNode.Parent;
            }

            // Anything without the FTP format is read as a shell file drop and uploaded, while
            // FTP-format path arrays are moved instead.
            if (!e.Data.GetDataPresent("FTP_DATA_OBJECT"))
            {
                var data = (string[]) e.Data.GetData(DataFormats.FileDrop);
                ViewModel.Session.UploadTo(targetNode, data);
            }
            else
            {
                // handles move from local to remote
                var data = (string[]) e.Data.GetData("FTP_DATA_OBJECT");
                if (data == null)
                    return;
                ViewModel.Session.MoveTo(targetNode, data);
            }
        }

        private void TreeListView_OnNodeExpanding(object sender, TreeListNodeAllowEventArgs e)
        {
            if (!(e.Node.Content is FtpNodeViewModel node))
                return;

            // Files have no children to prepare.
            if (!node.FtpNode.IsFolder)
            {
                return;
            }
            
            // Refreshing each non-leaf child loads one level ahead: opening a folder fetches the
            // contents of each subfolder before that subfolder is itself opened.
            foreach (FtpNodeViewModel child in node.Children)
            {
                if (!child.FtpNode.Leaf)
                {
                    child.FtpNode.RefreshChildren();
                }
            }
        }

        private void TreeListView_OnStartRecordDrag(object sender, StartRecordDragEventArgs e)
        {
            // The grid's built-in drag is switched off and replaced by a WPF drag that carries
            // only the selected remote paths in FTPNodeTransferData.
            e.AllowDrag = false;

            var data = e.Records.Cast<FtpNodeViewModel>().Select(item => item.FtpNode.Path).ToArray();
            DragDrop.DoDragDrop((TreeListView) sender, new FTPNodeTransferData(data), DragDropEffects.All);
        }

        private void TreeViewOnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                // Uses the tree's selection list, whereas the list view deletes its own list
                // selection.
                ViewModel.Session.Delete(ViewModel.RemoteTreeViewSelectedItemList);
            }
        }

        private void TreeListView_OnCompleteRecordDragDrop(object sender, CompleteRecordDragDropEventArgs e)
        {
            // let original datagrid handle events
            e.Handled = false;
            e.Effects = DragDropEffects.None;
        }

        public void Dispose()
        {
            // Both handlers are removed from the view model that is currently in DataContext.
            ViewModel.OnRenameEvent -= FtpViewModelOnRenameEvent;
            ViewModel.OnExpandEvent -= FtpOnExpandEvent;
        }

        private void TreeListView_NodeCollapsing(object sender, TreeListNodeAllowEventArgs e)
        {
            // Collapsing each child's subtree means that reopening this node shows its children
            // folded, not as they were left.
            foreach (var childNode in e.Node.Nodes)
            {
                childNode.CollapseAll();
            }
        }
    }
}
