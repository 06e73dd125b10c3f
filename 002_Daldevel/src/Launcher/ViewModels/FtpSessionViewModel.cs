/*
 * Drives a two-pane file transfer view: a local folder pane backed by a shell list view and a
 * remote FTP tree fed by a session, plus a log panel and a transfer list. Assigning Session
 * subscribes to its root, log, transfer and state events, and SetViewModel must run before any
 * local command because those commands use the stored shell list view. Local navigation keeps a
 * path stack in localPathHistory; remote navigation keeps remotePathHistory with a cursor that the
 * back and forward commands move. Renames and expansions are raised as events for the view to act
 * on.
 */
#region Using Directives

using Daldevel.Launcher.Managers;
using DevExpress.Mvvm;
using Daldevel.Launcher.Api;
using Daldevel.Launcher.Sessions;
using Daldevel.Launcher.Sessions.FTP;
using Daldevel.Launcher.Wpf;
using Daldevel.Protocols;
using Jam.Shell;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

#endregion

namespace Daldevel.Launcher.ViewModels
{
    public class FtpSessionViewModel : ObservableObject, IDisposable
    {
        /// <summary>
        /// Stack of visited local paths; the last entry is the current folder, and back pops one
        /// entry.
        /// </summary>
        private readonly List<string> localPathHistory = new List<string>();
        /// <summary>
        /// Remote folders in the order they were first visited. It receives the same appends as
        /// ListRemotePath, and both are cleared together.
        /// </summary>
        private readonly List<FtpNodeViewModel> remotePathHistory = new List<FtpNodeViewModel>();
        public bool isRemoteBackEnabled = false;
        public bool isRemoteForwardEnabled = false;
        public ObservableCollection<FtpNodeViewModel> ListRemotePath { get; set; } = new ObservableCollection<FtpNodeViewModel>();
        public Point StartPoint;
        private bool detailsIconChecked;
        private bool largeIconChecked;
        private bool listIconChecked;
        private bool localBackEnabled;
        private FtpNodeViewModel remoteListViewSelectedItem;
        /// <summary>
        /// Index into remotePathHistory of the folder currently shown; back and forward clamp it to
        /// the list bounds.
        /// </summary>
        private int remotePathPosition;
        private FtpNodeViewModel remotePathSelectedItem;
        private FtpNodeViewModel remoteRootNode;
        private FtpNodeViewModel remoteTreeViewSelectedItem;
        private BaseFtpSession session;
        private ShellListView shellListView;
        private bool tilesIconChecked;
        public ObservableCollection<FtpNodeViewModel> Nodes { get; } = new ObservableCollection<FtpNodeViewModel>();
        public ObservableCollection<FtpNodeViewModel> RemoteListViewSelectedItemList { get; set; } = new ObservableCollection<FtpNodeViewModel>();
        public ObservableCollection<FtpNodeViewModel> RemoteTreeViewSelectedItemList { get; set; } = new ObservableCollection<FtpNodeViewModel>();

        public TransfersViewModel TransfersView { get; } = new TransfersViewModel();

        /// <summary>
        /// Each read of a command property builds a new DelegateCommand around the same handler.
        /// </summary>
        public ICommand AddLocalFolderCommand => new DelegateCommand(AddLocalFolder);

        public ICommand ChangeFileViewDetailsCommand => new DelegateCommand(() => ChangeFileView(ViewState.Details));
        public ICommand ChangeFileViewLargeCommand => new DelegateCommand(() => ChangeFileView(ViewState.LargeIcon));
        public ICommand ChangeFileViewListCommand => new DelegateCommand(() => ChangeFileView(ViewState.List));
        public ICommand ChangeFileViewSmallCommand => new DelegateCommand(() => ChangeFileView(ViewState.SmallIcon));
        public ICommand ChangeFileViewTilesCommand => new DelegateCommand(() => ChangeFileView(ViewState.Tiles));
        public bool DetailsIconChecked
        {
            get => detailsIconChecked;
            set => SetValue(ref detailsIconChecked, value);
        }

        public ICommand FileViewMenuOpeningCommand => new DelegateCommand(OnOpeningFileViewMenu);

        public ICommand GoUpLocalCommand => new DelegateCommand(OnGoUpLocal);

        public bool IsRemoteBackEnabled
        {
            get => isRemoteBackEnabled;
            set => SetValue(ref isRemoteBackEnabled, value);
        }

        public bool IsRemoteForwardEnabled
        {
            get => isRemoteForwardEnabled;
            set => SetValue(ref isRemoteForwardEnabled, value);
        }

        public bool LargeIconChecked
        {
            get => largeIconChecked;
            set => SetValue(ref largeIconChecked, value);
        }

        public bool ListIconChecked
        {
            get => listIconChecked;
            set => SetValue(ref listIconChecked, value);
        }
        public ICommand LocalBackCommand => new DelegateCommand(OnLocalBack);

        public bool LocalBackEnabled
        {
            get => localBackEnabled;
            set => SetValue(ref localBackEnabled, value);
        }
        private string logs;
        public string Logs
        {
            get => logs;
            set => SetValue(ref logs, value);
        }
        private bool showLogs;

        private GridLength logsHeight;

        public GridLength LogsHeight
        {
            get => logsHeight;
            set => SetValue(ref logsHeight, value);
        }
        public bool MediumIconChecked
        {
            get => mediumIconChecked;
            set => SetValue(ref mediumIconChecked, value);
        }
        private bool mediumIconChecked;

        public ICommand NewFolderListViewCommand => new DelegateCommand(OnNewFolder);

        public ICommand RefreshRemoteCommand => new DelegateCommand(OnRefreshRemote);

        public ICommand RemoteBackCommand => new DelegateCommand(OnRemoteBack);

        public string RemoteCurrentPath { get; set; }
        public ICommand RemoteForwardCommand => new DelegateCommand(OnRemoteForward);

        public FtpNodeViewModel RemoteListViewSelectedItem
        {
            get => remoteListViewSelectedItem;
            set => SetValue(ref remoteListViewSelectedItem, value);
        }

        public ICommand RemotePathChangedCommand => new DelegateCommand(OnRemotePathChanged);

        public FtpNodeViewModel RemotePathSelectedItem
        {
            get => remotePathSelectedItem;
            set => SetValue(ref remotePathSelectedItem, value);
        }

        public FtpNodeViewModel RemoteRootNode
        {
            get => remoteRootNode;
            set => SetValue(ref remoteRootNode, value);
        }

        public FtpNodeViewModel RemoteTreeViewSelectedItem
        {
            get => remoteTreeViewSelectedItem;
            set
            {
                // A null selection falls back to the path selector's item, so the tree never shows
                // nothing while a path is chosen.
                remoteTreeViewSelectedItem = value ?? RemotePathSelectedItem;
                // Only folders are recorded as navigation targets; selecting a file changes the
                // selection but not the history.
                if (value != null && value.FtpNode.IsFolder)
                {
                    AddRemotePath(value);
                }
                // Raised by hand on every set, even when the value is unchanged, because the
                // fallback above bypasses SetValue.
                InvokePropertyChanged(nameof(RemoteTreeViewSelectedItem));
            }
        }

        public ICommand RenameListViewCommand => new DelegateCommand(() => OnRename(true));

        public ICommand RenameTreeViewCommand => new DelegateCommand(() => OnRename());

        public BaseFtpSession Session
        {
            get => session;
            set
            {
                session = value;
                // The cast throws if the session settings are not DaldevelProtocolSettings. The
                // setter also throws on a null session, because it dereferences it before
                // subscribing.
                ShowLogs = ((DaldevelProtocolSettings)session.SessionSettings).CommandReplyLogEnabled;
                // Called after ShowLogs so the settings cast has already succeeded before any
                // handlers are attached.
                InitializeEvent();
            }
        }

        public bool ShowLogs
        {
            get => showLogs;
            set
            {
                showLogs = value;
                // Star height gives the log row the remaining space, and zero collapses it.
                LogsHeight = value
                    ? new GridLength(1, GridUnitType.Star)
                    : new GridLength(0);
                InvokePropertyChanged(nameof(ShowLogs));
            }
        }

        public bool TilesIconChecked
        {
            get => tilesIconChecked;
            set => SetValue(ref tilesIconChecked, value);
        }
        public void Dispose()
        {
            // Dispose detaches every handler InitializeEvent attached. It disposes only the node
            // view models in Nodes and drops the view's event subscribers.
            Session.ChangedRemoteRootNode -= OnChangedRemoteRootNode;
            Session.Log -= OnLog;
            Session.OnAddTransfer -= SessionOnOnAddTransfer;
            Session.OnProgressTransfer -= SessionOnOnProgressTransfer;
            Session.OnCompleteTransfer -= SessionOnOnCompleteTransfer;
            Session.OnStateChanged -= SessionOnOnStateChanged;
            foreach (var node in Nodes)
            {
                node.Dispose();
            }

            Nodes.Clear();
            localPathHistory.Clear();
            remotePathHistory.Clear();
            ListRemotePath.Clear();
            RemoteListViewSelectedItemList.Clear();
            RemoteTreeViewSelectedItemList.Clear();
            OnExpandEvent = null;
            OnRenameEvent = null;
        }

        /// <summary>
        /// Set to true, the view is asked to expand only the parent of the selection.
        /// </summary>
        public delegate void OnExpandItemEventDelegeate(bool expandParentOnly = false);

        /// <summary>
        /// Set to true, the rename applies to the list view selection rather than the tree.
        /// </summary>
        public delegate void OnRenameEventDelegeate(bool listView = false);

        public event OnExpandItemEventDelegeate OnExpandEvent;

        public event OnRenameEventDelegeate OnRenameEvent;

        public void InvokeOnExpandEvent(bool expandParentOnly = false)
        {
            OnExpandEvent?.Invoke(expandParentOnly);
        }

        public void SetViewModel(ShellListView shellListViews, ShellControlConnector shellControlConnector)
        {
            shellListView = shellListViews;
            shellControlConnector.FolderChanged += ShellControlConnector_FolderOrFileChanged;
            shellControlConnector.FileChanged += ShellControlConnector_FolderOrFileChanged;
            // Seeds the stack with the starting folder, so the first navigation leaves two entries
            // and enables back.
            localPathHistory.Add(shellListView.Path);
        }

        private void AddLocalFolder()
        {
            shellListView.CreateDir(UIResources.lblNewFolder, true);
        }

        private void AddRemotePath(FtpNodeViewModel valuePath)
        {
            // Visiting a folder already in the list does not append or move the cursor, only
            // reselects it. Example: visiting A, B, C gives [A, B, C] at position 2; going to B
            // again keeps that list and position.
            if (!ListRemotePath.Contains(valuePath))
            {
                ListRemotePath.Add(valuePath);
                remotePathHistory.Add(valuePath);
                // A new folder always moves the cursor to the end, so forward is disabled after
                // it.
                remotePathPosition = remotePathHistory.Count - 1;
            }

            RemotePathSelectedItem = valuePath;
            SetControlState();
        }

        private void ChangeFileView(ViewState fileViewState)
        {
            shellListView.ViewState = fileViewState;
        }

        private void InitializeEvent()
        {
            // Removing before adding keeps a single subscription per handler when the setter runs
            // again with the same session.
            Session.ChangedRemoteRootNode -= OnChangedRemoteRootNode;
            Session.ChangedRemoteRootNode += OnChangedRemoteRootNode;

            Session.Log -= OnLog;
            Session.Log += OnLog;

            Session.OnAddTransfer -= SessionOnOnAddTransfer;
            Session.OnAddTransfer += SessionOnOnAddTransfer;
            Session.OnProgressTransfer -= SessionOnOnProgressTransfer;
            Session.OnProgressTransfer += SessionOnOnProgressTransfer;
            Session.OnCompleteTransfer -= SessionOnOnCompleteTransfer;
            Session.OnCompleteTransfer += SessionOnOnCompleteTransfer;
            Session.OnStateChanged -= SessionOnOnStateChanged;
            Session.OnStateChanged += SessionOnOnStateChanged;
        }

        private void OnChangedRemoteRootNode(FtpNode node)
        {
            // RemoteRootNode and the entry inserted into Nodes are two separate view models
            // wrapping the same node.
            RemoteRootNode = new FtpNodeViewModel(node, session);

            // The clear and the insert are each sent to the main thread because Nodes is bound to
            // the UI and this handler may run on another thread.
            LauncherApp.Current.Get<ThreadManager>().InvokeOnMainThread(() =>
            {
                Nodes.Clear();
            });

            LauncherApp.Current.Get<ThreadManager>().InvokeOnMainThread(() =>
            {
                Nodes.Insert(0, new FtpNodeViewModel(node, session));
            });

            // Children are requested after both UI updates have been queued.
            node.RefreshChildren();
        }
        
        private void OnGoUpLocal()
        {
            shellListView.GoUp();
        }

        private void OnLocalBack()
        {
            // With one entry there is no earlier folder to return to.
            if (localPathHistory.Count < 2)
            {
                return;
            }

            // Pops the current folder and shows the one below it. If setting Path raises
            // FolderChanged, the change handler finds that path already last and does not push it
            // again.
            localPathHistory.RemoveAt(localPathHistory.Count - 1);
            shellListView.Path = localPathHistory[localPathHistory.Count - 1];
            LocalBackEnabled = localPathHistory != null && localPathHistory.Count > 1;
        }

        private void OnLog(object o, LogType type, string message)
        {
            // The message is appended as given, with no separator added, and on the main thread
            // because Logs is bound.
            LauncherApp.Current.Get<ThreadManager>().InvokeOnMainThread(() =>
            {
                Logs += message;
            });

            // File logging runs on the calling thread and only when the settings are
            // DaldevelProtocolSettings with LogToFile enabled.
            if (session.SessionSettings is DaldevelProtocolSettings settings && settings.LogToFile)
            {
                LauncherApp.Current.Get<LogManager>().LogToFile(settings.LogPath, message);
            }
        }

        /// <summary>
        /// The dialog is awaited. An empty or null answer, or no selected tree folder to act as
        /// parent, creates nothing.
        /// </summary>
        private async void OnNewFolder()
        {
            var result = await LauncherApp.Current.Get<WindowsUIManager>().GetInputAsync(UIResources.lblNewFolder, UIResources.gbCreateANewFolder);
            if (!string.IsNullOrEmpty(result) && RemoteTreeViewSelectedItem != null)
            {
                session.CreateNewFolder(RemoteTreeViewSelectedItem, result);
            }
        }

        private void OnOpeningFileViewMenu()
        {
            // SmallIcon maps to the medium-icon flag. Only the flag for the current state is set
            // here; the other flags keep their values.
            switch (shellListView.ViewState)
            {
                case ViewState.Details:
                    DetailsIconChecked = true;
                    break;
                case ViewState.SmallIcon:
                    MediumIconChecked = true;
                    break;
                case ViewState.LargeIcon:
                    LargeIconChecked = true;
                    break;
                case ViewState.List:
                    ListIconChecked = true;
                    break;
                case ViewState.Tiles:
                    TilesIconChecked = true;
                    break;
            }
        }

        private void OnRefreshRemote()
        {
            // The tree is emptied first; the session's new root is expected to come back through
            // ChangedRemoteRootNode, which repopulates Nodes.
            Nodes.Clear();
            session.RefreshRoot();
        }

        private void OnRemoteBack()
        {
            // Clamped at 0, so back from the first folder reselects it. Example: at position 1 of
            // [A, B, C], back moves to 0 and selects A.
            remotePathPosition--;
            if (remotePathPosition < 0)
            {
                remotePathPosition = 0;
            }

            RemotePathSelectedItem = remotePathHistory[remotePathPosition];
            SetControlState();
        }

        private void OnRemoteForward()
        {
            remotePathPosition++;
            // Clamped at the last index, so forward from the newest folder reselects it.
            if (remotePathPosition > remotePathHistory.Count - 1)
            {
                remotePathPosition = remotePathHistory.Count - 1;
            }

            RemotePathSelectedItem = remotePathHistory[remotePathPosition];
            SetControlState();
        }

        private void OnRemotePathChanged()
        {
            // Feeds the path selector's choice through the tree setter, so a folder chosen there
            // is recorded like a tree click, then asks the view to expand its parent.
            RemoteTreeViewSelectedItem = remotePathSelectedItem;
            InvokeOnExpandEvent(true);
        }

        private void OnRename(bool ftpListView = false)
        {
            OnRenameEvent?.Invoke(ftpListView);
        }

        /// <summary>
        /// These three handlers forward session transfer events unchanged to TransfersView.
        /// </summary>
        private void SessionOnOnAddTransfer(object o, TransferViewModel transfer)
        {
            TransfersView.AddTransfer(transfer);
        }

        private void SessionOnOnCompleteTransfer(object o, TransferProgress transferProgress)
        {
            TransfersView.OnCompleteTransfer(transferProgress);
        }

        private void SessionOnOnProgressTransfer(object o, TransferProgress transferProgress)
        {
            TransfersView.OnProgressTransfer(transferProgress);
        }

        private void SessionOnOnStateChanged(Sessions.Session sessions, SessionState state)
        {
            // On reconnect the remote tree and the whole remote history are discarded because the
            // old nodes no longer match the new connection.
            if (state == SessionState.Reconnecting)
            {
                LauncherApp.Current.Get<ThreadManager>().InvokeOnMainThread(() =>
                {
                    Nodes.Clear();
                    // Setting null makes the setter fall back to RemotePathSelectedItem, which
                    // this block does not clear.
                    RemoteTreeViewSelectedItem = null;
                    remotePathHistory.Clear();
                    remotePathPosition = 0;
                    ListRemotePath.Clear();
                    SetControlState();
                });
            }
        }

        private void SetControlState()
        {
            // Back is enabled past the first entry and forward before the last. Example: with
            // three entries at position 1, both are enabled; at position 2, only back is.
            IsRemoteBackEnabled = remotePathHistory != null && remotePathPosition > 0;
            IsRemoteForwardEnabled = remotePathHistory != null && remotePathPosition < remotePathHistory.Count - 1;
        }

        private void ShellControlConnector_FolderOrFileChanged(object o, EventArgs e)
        {
            // Pushes the path unless it already equals the last entry. Example: for [C:\, C:\A],
            // returning to C:\ gives a last index of 0, not 1, so C:\ is pushed again.
            if (localPathHistory != null && localPathHistory.LastIndexOf(shellListView.Path) != localPathHistory.Count - 1)
            {
                localPathHistory.Add(shellListView.Path);
            }

            LocalBackEnabled = localPathHistory != null && localPathHistory.Count > 1;
        }
    }
}
