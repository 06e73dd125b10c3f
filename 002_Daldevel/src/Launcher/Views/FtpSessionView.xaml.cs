/*
 * Hosts an FTP session screen. The local shell tree, list and combo box share one
 * ShellControlConnector so that they navigate together. The view model receives the list control,
 * the connector and the session. A drop onto the local tree or list that carries the
 * "FTP_DATA_OBJECT" format becomes a download of those remote entries into the chosen local
 * folder. Dispose unhooks the drop handlers, disposes the remote views, the view model and the
 * shell controls, then stops the worker thread pool.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using Daldevel.Launcher.Api;
using Daldevel.Launcher.Sessions.FTP;
using Jam.Shell;
using Daldevel.Protocols;

namespace Daldevel.Launcher.Views
{
    public partial class FtpSessionView : IDisposable
    {
        private readonly BaseFtpSession session;
        private readonly ShellControlConnector shellControlConnector;

        /// <summary>
        /// Reads the tree's current selection on each access, so it always reflects the latest
        /// local node.
        /// </summary>
        public ShellTreeNode LocalItemSender => shellTreeView.SelectedNode;

        public FtpSessionView(BaseFtpSession session)
        {
            InitializeComponent();

            shellControlConnector = new ShellControlConnector()
            {
                Enabled = true,
            };

            localComboBox.ShellControlConnector = shellControlConnector;
            shellTreeView.ShellControlConnector = shellControlConnector;
            shellListView.ShellControlConnector = shellControlConnector;

            // The cast assumes the session's settings are DaldevelProtocolSettings. Any other
            // settings type throws InvalidCastException here.
            shellTreeView.ShowFiles = ((DaldevelProtocolSettings)session.SessionSettings).ShowLocalFiles;
            shellTreeView.RootedAt = ShellFolder.Desktop;
            shellTreeView.SpecialFolder = ShellFolder.MyComputer;

            viewModel.SetViewModel(shellListView.Control, shellControlConnector);
            viewModel.Session = session;

            this.session = session;

            // Both local shell controls send drops to the same handler, so dropping remote items
            // on either one starts a download.
            shellTreeView.Control.BeforeShellDrop += ControlOnBeforeShellDrop;
            shellListView.Control.BeforeShellDrop += ControlOnBeforeShellDrop;

            // The view menu sets its check marks as it opens.
            viewMenu.SubmenuOpened += (sender, args) => ViewMenu_OnSubmenuOpened(sender, new CancelEventArgs());

            // Scrolls the log box to the end whenever its text changes, so the newest entry stays
            // visible.
            txtLogs.TextChanged += (sender, args) =>
            {
                txtLogs.ScrollToEnd();
            };
        }

        private void ViewMenu_OnSubmenuOpened(object sender, CancelEventArgs e)
        {
            viewModel.FileViewMenuOpeningCommand.Execute(null);
        }

        private void ControlOnBeforeShellDrop(object sender, BeforeShellDropEventArgs beforeShellDropEventArgs)
        {
            // Drops without the FTP format, or whose payload is not a string array, return without
            // starting a download.
            if (!beforeShellDropEventArgs.DataObject.GetDataPresent("FTP_DATA_OBJECT"))
                return;

            var data = (string[])beforeShellDropEventArgs.DataObject.GetData("FTP_DATA_OBJECT");
            if (data == null)
                return;
            
            string parentPath;
            string parentName;

            // With no target item, the destination comes from the tree selection. A selected
            // folder is used directly; a selected file resolves to its parent folder's path and
            // name.
            if (beforeShellDropEventArgs.Target == null)
            {
                parentPath = shellTreeView.SelectedItemIdList.IsFolder ? shellTreeView.SelectedItemIdList.Path : shellTreeView.SelectedItemIdList.ParentPath;
                parentName = shellTreeView.SelectedItemIdList.IsFolder ? shellTreeView.SelectedItemIdList.Name : shellTreeView.SelectedItemIdList.Parent.Name;
            }
            else
            {
                parentPath = beforeShellDropEventArgs.Target.AbsoluteItemIdList.Path;
                parentName = beforeShellDropEventArgs.Target.AbsoluteItemIdList.Name;
            }

            // The local destination is wrapped as an FtpNode so that DownloadTo receives it in the
            // same node type the session works with.
            var ftpParent = new FtpNode(parentName, parentPath, null, true);
            this.session.DownloadTo(ftpParent, data.ToArray());
        }

        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            viewModel.RemotePathChangedCommand.Execute(null);
        }

        public void Dispose()
        {
            // Unhooks the drop handlers before the controls are torn down, so a late drop cannot
            // reach a disposed view.
            shellTreeView.Control.BeforeShellDrop -= ControlOnBeforeShellDrop;
            shellListView.Control.BeforeShellDrop -= ControlOnBeforeShellDrop;

            RemoteFtpListView.Dispose();
            RemoteFtpListView = null;
            CustomTreeView.Dispose();
            CustomTreeView = null;

            viewModel.Dispose();
            DataContext = null;

            shellControlConnector.Enabled = false;

            shellControlConnector?.Dispose();
            shellTreeView?.Dispose();
            shellTreeView = null;
            shellListView?.Dispose();
            shellListView = null;
            localComboBox = null;

            WorkerThreadPool.Instance.TerminateProcessing(true);
        }
    }
}
