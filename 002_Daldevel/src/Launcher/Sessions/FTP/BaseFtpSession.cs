/*
 * Wraps one protocol client in the session lifecycle. InitializeCore makes the client and hooks
 * its events. ConnectCore and DisconnectCore block until the client reports the change. StartCore
 * builds the root node, and UninitializeCore unhooks the events and drops pending callbacks. Each
 * remote command returns a transfer id: Track files a callback under it, and ClientOnCompleted
 * collects each finished result and runs its callback, usually to list the changed folders again.
 * Transfers also hand a TransferViewModel to the view through the transfer events and report
 * progress and completion the same way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Daldevel.Launcher.Api;
using Daldevel.Launcher.DaldevelProtocols.Factory;
using Daldevel.Launcher.Managers;
using Daldevel.Launcher.Misc;
using Daldevel.Launcher.ViewModels;
using Daldevel.Launcher.Views;
using Daldevel.Protocols;

namespace Daldevel.Launcher.Sessions.FTP
{
    /// <summary>
    /// A file-transfer session (FTP, SFTP, SCP, WebDAV) over the client that FtpFactory makes from
    /// its settings, shown by FtpSessionView. The remote folders are a tree of FtpNode from a root
    /// (the settings' directory, or the home folder); a folder is listed when its node asks for
    /// its children, and each command re-lists the folders it changed once it completes.
    /// </summary>
    public abstract class BaseFtpSession : InternalSession, IProtocolSession, IFileTransferSession
    {
        /// <summary>
        /// Gives the factory its input and supplies the start directory and the ShowFilesInTreeView
        /// flag to every node built here.
        /// </summary>
        private readonly DaldevelProtocolSettings settings;

        /// <summary>
        /// What to do with the result of each command still running, by transfer id.
        /// </summary>
        private readonly Dictionary<IntPtr, Action<IDaldevelProtocolsResult>> pending = new Dictionary<IntPtr, Action<IDaldevelProtocolsResult>>();

        /// <summary>
        /// Set by InitializeCore; every other core method and command reads it, so they assume
        /// initialization has run.
        /// </summary>
        private IDaldevelProtocolsClient client;
        /// <summary>
        /// Replaced by RefreshRoot, which disposes the previous tree; CreateFileTransfer uploads
        /// into it and MoveTo searches it.
        /// </summary>
        private FtpNode root;

        protected BaseFtpSession(DaldevelProtocolSettings settings)
            : base(settings)
        {
            this.settings = settings;
        }

        public event Action<FtpNode> ChangedRemoteRootNode;
        public event LogEventHandler Log;
        public event EventHandler<TransferViewModel> OnAddTransfer;
        public event EventHandler<TransferProgress> OnProgressTransfer;
        public event EventHandler<TransferProgress> OnCompleteTransfer;
        public event OnNewFileTransferEventHandler OnNewFileTransfer;

        public FrameworkElement Control { get; set; }

        public void CreateControl()
        {
            Control = new FtpSessionView(this);
        }

        /// <summary>
        /// Uploads a local file into the root folder.
        /// </summary>
        public IFileTransfer CreateFileTransfer(string fileName)
        {
            // The file goes to the root node's path, whatever folder the view shows.
            return UploadTo(root, new[] { fileName });
        }

        /// <summary>
        /// Starts again from a new root node; the view lists it.
        /// </summary>
        public void RefreshRoot()
        {
            // An empty or null Directory setting falls back to the client's home folder.
            string path = string.IsNullOrEmpty(settings.Directory) ? client.HomeDir : settings.Directory;
            root?.Dispose();
            // The root has no parent node, so commands that list a parent again do nothing for it.
            root = new FtpNode(path, path, OnRefreshChildren, settings.ShowFilesInTreeView);
            ChangedRemoteRootNode?.Invoke(root);
        }

        public void CreateNewFolder(FtpNodeViewModel parent, string name)
        {
            // When the selected node is a file (Leaf), the new folder is made beside it in its
            // parent; the name is appended directly to the folder's FormattedFolderPath.
            FtpNode folder = parent.FtpNode.Leaf ? parent.FtpNode.Parent : parent.FtpNode;
            Track(client.NewDir(folder.FormattedFolderPath + name), result => folder.RefreshChildren());
        }

        /// <summary>
        /// Downloads remote files and folders into a local folder (the target node's path).
        /// </summary>
        public TransferViewModel DownloadTo(FtpNode target, string[] remotePaths)
        {
            // target.Path is the local destination here; no node is listed again afterwards, so
            // the remote tree is left as it is.
            return StartTransfer(client.Download(remotePaths, target.Path), target.Path, remotePaths, true, null);
        }

        public TransferViewModel UploadTo(FtpNode target, string[] localPaths)
        {
            // A null list starts nothing and returns null.
            if (localPaths == null)
            {
                return null;
            }

            // After the upload completes, the target node is listed again to show the new files.
            return StartTransfer(client.Upload(localPaths, target.Path), target.Path, localPaths, false, target);
        }

        /// <summary>
        /// Moves remote items into a remote folder; the folder and the items' former folders are
        /// listed again.
        /// </summary>
        public void MoveTo(FtpNode target, string[] remotePaths)
        {
            // Parents are resolved now, while the tree still holds the moved items; Find only
            // searches children already loaded, so unknown paths give null.
            FtpNode[] sources = remotePaths.Select(path => Find(root, path)?.Parent).ToArray();
            Track(client.Move(remotePaths, target.Path), result =>
            {
                // Distinct lists a folder shared by several items only once, and the target is
                // added so the destination shows the items.
                foreach (FtpNode folder in sources.Append(target).Where(folder => folder != null).Distinct())
                {
                    folder.RefreshChildren();
                }
            });
        }

        public void Delete(IEnumerable<FtpNodeViewModel> items)
        {
            FtpNode[] nodes = items.Select(item => item.FtpNode).ToArray();
            // An empty selection sends no command.
            if (nodes.Length == 0)
            {
                return;
            }

            Track(client.Delete(nodes.Select(node => node.Path).ToArray()), result =>
            {
                // Each distinct parent of a deleted node is listed once; nodes without a parent
                // are skipped.
                foreach (FtpNode folder in nodes.Select(node => node.Parent).Where(folder => folder != null).Distinct())
                {
                    folder.RefreshChildren();
                }
            });
        }

        protected override Result InitializeCore()
        {
            // When the factory fails, no handlers are hooked and the error names the session's
            // DisplayName.
            if (!FtpFactory.TryCreateFtpControl(settings, out client))
            {
                return Result.FromError(MsgResources.ConnectionFailed, DisplayName);
            }

            client.Log += ClientOnLog;
            client.Progress += ClientOnProgress;
            client.Completed += ClientOnCompleted;
            client.Disconnected += ClientOnDisconnected;
            client.SshServerAuthentication += ClientOnSshServerAuthentication;
            client.SslCertificateVerify += ClientOnSslCertificateVerify;

            return base.InitializeCore();
        }

        protected override Result ConnectCore()
        {
            // Set by onConnected only; onDisconnected just releases the wait, so a refused
            // connection leaves it false.
            bool isConnected = false;
            var mre = new ManualResetEvent(false);

            void onConnected(object sender, EventArgs e)
            {
                isConnected = true;
                mre.Set();
            }

            void onDisconnected(object sender, EventArgs e) => mre.Set();

            // Both handlers are hooked before Connect so that an event raised right after the call
            // is not missed.
            client.Connected += onConnected;
            client.Disconnected += onDisconnected;

            // A connect refused at once raises no event.
            CompletionCode code = client.Connect();
            // Only a SUCCESS code waits; any other code raises no event, so waiting would never
            // end.
            if (code == CompletionCode.SUCCESS)
            {
                mre.WaitOne();
            }

            // Unhooked so later events of the long-lived client no longer touch this finished
            // wait.
            client.Connected -= onConnected;
            client.Disconnected -= onDisconnected;

            if (!isConnected)
            {
                // If the connect started and then dropped, the message comes from the client's
                // DisconnectionReason; otherwise from the code Connect returned.
                return Result.FromError(MsgResources.ConnectionFailed, (code == CompletionCode.SUCCESS ? client.DisconnectionReason : code).CompletionCodeToErrorMessage(DisplayName));
            }

            return Result.Success;
        }

        protected override Result StartCore()
        {
            // The root is built once connected, and ChangedRemoteRootNode lets the view show and
            // list it.
            RefreshRoot();
            return base.StartCore();
        }

        protected override Result DisconnectCore()
        {
            // An already disconnected client raises no Disconnected event, so it is not waited
            // for.
            if (client.State == ConnectionState.Disconnected)
            {
                return base.DisconnectCore();
            }

            var mre = new ManualResetEvent(false);

            void onDisconnected(object sender, EventArgs e) => mre.Set();

            // Hooked before Disconnect so the event cannot arrive unseen and leave WaitOne
            // blocked.
            client.Disconnected += onDisconnected;
            client.Disconnect();
            mre.WaitOne();
            client.Disconnected -= onDisconnected;

            return base.DisconnectCore();
        }

        protected override Result UninitializeCore()
        {
            client.Log -= ClientOnLog;
            client.Progress -= ClientOnProgress;
            client.Completed -= ClientOnCompleted;
            client.Disconnected -= ClientOnDisconnected;
            client.SshServerAuthentication -= ClientOnSshServerAuthentication;
            client.SslCertificateVerify -= ClientOnSslCertificateVerify;

            // Callbacks of commands that never completed are dropped, so none runs after this
            // point.
            lock (pending)
            {
                pending.Clear();
            }

            return base.UninitializeCore();
        }

        private static FtpNode Find(FtpNode node, string path)
        {
            // Depth-first over the loaded Children, matching Path exactly: with root /a holding
            // child /a/b, Find(root, "/a/b") returns the child, and a path not loaded returns
            // null.
            return node == null || node.Path == path ? node : node.Children.Select(child => Find(child, path)).FirstOrDefault(found => found != null);
        }

        private static CompletionStatus ToStatus(CompletionCode code)
        {
            // Any code other than SUCCESS and FAIL_ABORTED counts as a failure.
            return code == CompletionCode.SUCCESS ? CompletionStatus.Success
                : code == CompletionCode.FAIL_ABORTED ? CompletionStatus.Aborted
                : CompletionStatus.Fail;
        }

        private TransferViewModel StartTransfer(IntPtr transferId, string localPath, string[] paths, bool download, FtpNode refresh)
        {
            // A zero id means the client started no command; no event is raised and null is
            // returned.
            if (transferId == IntPtr.Zero)
            {
                return null;
            }

            // Only file names are kept for display: paths /x/a.txt and /x/b.txt give "a.txt,
            // b.txt", while the full paths are joined the same way for the Transfer.
            string filename = string.Join(", ", paths.Select(Path.GetFileName));
            var transfer = new TransferViewModel(new Transfer(transferId, localPath, string.Join(", ", paths), filename, download), client);
            // The view receives the transfer before it is tracked, so a completion can never be
            // reported for a transfer it has not seen.
            OnAddTransfer?.Invoke(this, transfer);
            OnNewFileTransfer?.Invoke(transfer);

            Track(transferId, result =>
            {
                // Completion carries the sizes the view model last held and the status mapped by
                // ToStatus; only uploads pass a node to list again.
                OnCompleteTransfer?.Invoke(this, new TransferProgress(transferId, transfer.TransferedSize, transfer.FileSize, ToStatus(result.Result)));
                refresh?.RefreshChildren();
            });
            return transfer;
        }

        /// <summary>
        /// Runs onCompleted with the command's result once it has completed. A result that came
        /// before the command was tracked is taken here at once.
        /// </summary>
        private void Track(IntPtr transferId, Action<IDaldevelProtocolsResult> onCompleted)
        {
            // A zero id is a command that did not start, and there is nothing to wait for.
            if (transferId == IntPtr.Zero)
            {
                return;
            }

            lock (pending)
            {
                // The indexer replaces any callback already filed under the same id.
                pending[transferId] = onCompleted;
            }

            // This can run onCompleted on the calling thread before Track returns.
            ClientOnCompleted(client, EventArgs.Empty);
        }

        private void OnRefreshChildren(object sender, EventArgs e)
        {
            // The node that asked for its children is the sender; its own path is listed.
            var node = (FtpNode)sender;
            Track(client.List(node.Path), result =>
            {
                // A failed listing leaves the node's children as they were.
                if (result.Result != CompletionCode.SUCCESS)
                {
                    return;
                }

                // Each directory or file entry becomes a child node whose path is the folder's
                // FormattedFolderPath plus the entry name, with its date formatted as a 24-hour
                // yyyy-MM-dd HH:mm.
                FtpNode[] children = result.GetList().Select(item => item.IsDirectory
                    ? new FtpNode(item.Name, node.FormattedFolderPath + item.Name, item.LastModified.ToString("yyyy-MM-dd HH:mm"), node, OnRefreshChildren, OnRename, settings.ShowFilesInTreeView)
                    : new FtpNode(item.Name, node.FormattedFolderPath + item.Name, node, item.Size, item.LastModified.ToString("yyyy-MM-dd HH:mm"), OnRefreshChildren, OnRename, settings.ShowFilesInTreeView)).ToArray();

                // The rows follow the nodes on the UI thread.
                LauncherApp.Current.Get<ThreadManager>().InvokeOnMainThread(() => node.RefreshChildren(children));
            });
        }

        private void OnRename(object sender, FtpNode.RenameEventArgs e)
        {
            var node = (FtpNode)sender;
            // After a rename the parent folder is listed again; the root has no parent, so nothing
            // is listed for it.
            Track(client.Rename(node.Path, e.NewName), result => node.Parent?.RefreshChildren());
        }

        private void ClientOnCompleted(object sender, EventArgs e)
        {
            KeyValuePair<IntPtr, Action<IDaldevelProtocolsResult>>[] waiting;
            lock (pending)
            {
                // A snapshot is taken because callbacks may call Track, which locks pending and
                // re-enters this method while the loop runs.
                waiting = pending.ToArray();
            }

            foreach (var command in waiting)
            {
                // Only one caller gets a given result: the client hands it out once.
                IDaldevelProtocolsResult result = client.GetCompletedTransfer(command.Key);
                // A null result means the command has not finished; it stays pending for a later
                // Completed event.
                if (result == null)
                {
                    continue;
                }

                lock (pending)
                {
                    // Removed before the callback runs, so a re-entrant pass from that callback
                    // does not see it again.
                    pending.Remove(command.Key);
                }

                if (result.Result != CompletionCode.SUCCESS)
                {
                    // Failures are logged with the command type and code, and the callback still
                    // receives the result.
                    Log?.Invoke(this, LogType.LOG_TYPE_MESSAGE, $"{result.DaldevelProtocolsCommandType}: {result.Result}{Environment.NewLine}");
                }

                command.Value(result);
            }
        }

        private void ClientOnProgress(object sender, IntPtr transferId, ulong progress, ulong size)
        {
            OnProgressTransfer?.Invoke(this, new TransferProgress(transferId, progress, size));
        }

        private void ClientOnLog(object sender, LogType type, string message)
        {
            Log?.Invoke(this, type, message);
        }

        /// <summary>
        /// A connection the server drops closes the session.
        /// </summary>
        private void ClientOnDisconnected(object sender, EventArgs e)
        {
            // Only a started session closes itself; Close runs on a pool thread instead of inside
            // the client's event.
            if (State == SessionState.Started)
            {
                Task.Run(() => Close());
            }
        }

        private static SshServerAuthenticationResponse ClientOnSshServerAuthentication(object sender, SshServerAuthenticationCode code, string fingerprint)
        {
            // Blocks the client's calling thread until the user answers the sheet shown on the UI
            // thread.
            return LauncherApp.Current.Get<ThreadManager>().InvokeOnMainThread(async () =>
            {
                return await LauncherApp.Current.Get<WindowsUIManager>().ShowSshServerAuthActionSheetAsync(fingerprint);
            }).Result;
        }

        /// <summary>
        /// The certificate is asked about like a host key, by its hash; both answers share their
        /// values (abort, one time, remember).
        /// </summary>
        private static SslCertificateVerifyResponse ClientOnSslCertificateVerify(object sender, SslCertificateVerifyCode code, System.Security.Cryptography.X509Certificates.X509Certificate certificate)
        {
            // The code passed on is always SSH_SERVER_AUTHENTICATION_NOT_KNOWN, whatever code the
            // certificate check reported.
            return (SslCertificateVerifyResponse)ClientOnSshServerAuthentication(sender, SshServerAuthenticationCode.SSH_SERVER_AUTHENTICATION_NOT_KNOWN, certificate.GetCertHashString());
        }
    }
}
