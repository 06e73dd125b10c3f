/*
 * Code-behind for a DevExpress tree-list grid that shows the contents of a remote FTP folder,
 * driven by the FtpSessionViewModel found in DataContext. When DataContext changes, it moves its
 * rename handler to the new view model, and Dispose removes the handler again. Drops from outside
 * become uploads or moves through ViewModel.Session. Rows dragged out leave as arrays of remote
 * paths, and Delete removes the list selection. Double-clicking a folder passes it to the tree
 * side by setting RemoteTreeViewSelectedItem and requesting an expand.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Daldevel.Launcher.Helpers;
using Daldevel.Launcher.ViewModels;
using Daldevel.Protocols;

namespace Daldevel.Launcher.ProtocolControls
{
    public partial class RemoteFtpListView :IDisposable
    {
        public RemoteFtpListView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Read again on every access, so it always follows the current DataContext and is null
        /// when that is not an FtpSessionViewModel.
        /// </summary>
        private FtpSessionViewModel ViewModel => DataContext as FtpSessionViewModel;

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Moves the OnRenameEvent subscription from the old view model to the new one, so a
            // replaced session can no longer open this grid's edit form.
            if (e.Property == DataContextProperty)
            {
                // ReSharper disable once PossibleNullReferenceException
                if (e.OldValue is FtpSessionViewModel old)
                {
                    old.OnRenameEvent -= FtpViewModelOnRenameEvent;
                }

                if (e.NewValue is FtpSessionViewModel viewModel)
                {
                    viewModel.OnRenameEvent += FtpViewModelOnRenameEvent;
                }
            }
        }

        /// <summary>
        /// The flag picks which remote control reacts: this list view opens its edit form only when
        /// it is true, and the tree view reacts only to false.
        /// </summary>
        private void FtpViewModelOnRenameEvent(bool ftplistView)
        {
            if (ftplistView)
            {
                treeListView.ShowEditForm();
            }
        }
            

        private void TreeListView_OnDragRecordOver(object sender, DragRecordOverEventArgs e)
        {
            // Every effect is accepted here; the drop handler decides whether anything actually
            // happens.
            e.Effects = DragDropEffects.All;
        }

        private void TreeListView_OnDropRecord(object sender, DropRecordEventArgs e)
        {

            if (!(e.TargetRecord is FtpNodeViewModel) && ViewModel.RemoteTreeViewSelectedItem == null)
            {
                return;
            }
            // The row under the cursor is preferred; a drop outside any row falls back to the
            // folder selected in the tree view.
            var targetNode = (e.TargetRecord as FtpNodeViewModel)?.FtpNode ?? ViewModel.RemoteTreeViewSelectedItem?.FtpNode;
            
            if (targetNode == null)
                return;

            // This reads as Leaf || (neither Inside nor Append): a drop onto a file, or before or
            // after any row, retargets to that row's Parent, so dropping onto a file uploads into
            // the folder that holds it.
            if (targetNode.Leaf || !e.DropPosition.HasFlag(DropPosition.Inside) && !e.DropPosition.HasFlag(DropPosition.Append))
            {
                if (targetNode.Parent == null)
                {
                    // A top-level node has no folder above it, so the drop is left unhandled for
                    // the grid.
                    e.Handled = false;
                    return ;
                }
                targetNode = targetNode.Parent;
            }

            if (e.Data.GetDataPresent(typeof(RecordDragDropData)))
            {
                // internal node drag and drop are handled internally
                return;
            }

            // Data without the FTP format is read as a shell file drop, and its path array goes to
            // UploadTo for the resolved folder; FTP-format path arrays go to MoveTo instead.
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

        private void TreeListView_OnRowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // only open folder
            if (ViewModel.RemoteListViewSelectedItem.FtpNode.IsFolder)
            {
                // Selecting the same item in the tree lets the tree view carry out the navigation,
                // since it expands its selected rows when OnExpandEvent fires.
                ViewModel.RemoteTreeViewSelectedItem = ViewModel.RemoteListViewSelectedItem;
                ViewModel.InvokeOnExpandEvent();
            }
        }

        private void TreeListView_OnStartRecordDrag(object sender, StartRecordDragEventArgs e)
        {
            // The grid's built-in drag is switched off and replaced by a WPF drag that carries
            // only the remote paths, wrapped in FTPNodeTransferData, so no row objects leave the
            // grid.
            e.AllowDrag = false;
            var data = e.Records.Cast<FtpNodeViewModel>().Select(item => item.FtpNode.Path).ToArray();
            DragDrop.DoDragDrop((TreeListView) sender, new FTPNodeTransferData(data), DragDropEffects.All);
        }

        private void TreeViewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                // Deletes every row selected in this list, not the tree selection.
                ViewModel.Session.Delete(ViewModel.RemoteListViewSelectedItemList);
            }
        }

        private void TreeListView_OnCompleteRecordDragDrop(object sender, CompleteRecordDragDropEventArgs e)
        {
            // let original datagrid handle events
            e.Handled = false;
            e.Effects = DragDropEffects.None;
        }
        
        private void TreeListView_OnCustomColumnSort(object sender, DevExpress.Xpf.Grid.TreeList.TreeListCustomColumnSortEventArgs e)
        {

            // Only the Size column is sorted here, found by comparing its header text with the
            // localized resource; for other columns the event stays unhandled and the default sort
            // applies.
            if ((string)e.Column.Header != UIResources.gbSize)
            {
                return;
            }
            //parse file size to get value
            long newValue = FileHelper.GetFileSizeFromDisplay((string) e.Value1);
            long oldValue = FileHelper.GetFileSizeFromDisplay((string) e.Value2);
            // The displayed size strings are parsed back to numbers, so if they parse to 2048 and
            // 512 the Result is 1 and the larger size sorts after the smaller one in ascending
            // order, instead of being ordered as text.
            e.Handled = true;
            //sort by file size
            if (newValue > oldValue)
            {
                e.Result = 1;
            }
            else if (newValue < oldValue)
                {
                    e.Result = -1;
                }
                else
                {
                    e.Result = 0;
                }
            
        }

        public void Dispose()
        {
            // Unhooks the rename handler from the view model that is currently in DataContext.
            ViewModel.OnRenameEvent -= FtpViewModelOnRenameEvent;
        }
    }
}
