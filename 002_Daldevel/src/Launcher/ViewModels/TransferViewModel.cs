/*
 * Wraps a Transfer and its protocols client for the transfers list and the file-transfer
 * interface. Update copies each progress report onto the Transfer, recomputes the percentage,
 * refreshes every bound property and raises the size event. It then raises an end event chosen by
 * status, once, guarded by the transfer's Completed flag. Cancel, Pause and Resume go to the
 * client by transfer id, and pause and resume need the client to implement the transfer-status
 * interface.
 */
using System;
using Daldevel.Launcher.Sessions;
using Daldevel.Launcher.Wpf;
using Daldevel.Protocols;

namespace Daldevel.Launcher.ViewModels
{
    /// <summary>
    /// A download or an upload of a file-transfer session, as the transfers list shows it and as
    /// the FileTransferManager keeps it until it ends. Progress and the end come from the
    /// session's transfer events (see TransfersViewModel).
    /// </summary>
    public class TransferViewModel : ObservableObject, IFileTransfer
    {
        private readonly Transfer transfer;
        private readonly IDaldevelProtocolsClient client;

        public TransferViewModel(Transfer transfer, IDaldevelProtocolsClient client)
        {
            this.transfer = transfer;
            this.client = client;
            // A new transfer counts as in progress until a report says otherwise.
            transfer.completionStatus = CompletionStatus.InProgress;
        }

        public event StartFileTransferEventHandler OnStart;
        public event PauseFileTransferEventHandler OnPause;
        public event CancelFileTransferEventHandler OnCancel;
        public event ResumeFileTransferEventHandler OnResume;
        public event ErrorFileTransferEventHandler OnError;
        public event CompletedFileTransferEventHandler OnCompleted;
        public event UpdateTransferSizeFileTransferEventHandler OnUpdateTransferedSize;

        public IntPtr Id => transfer.Id;

        public string Filename => transfer.Filename;

        public string Direction => transfer.Download ? "Download" : "Upload";

        public int Percentage => transfer.Percentage;

        public CompletionStatus Status => transfer.completionStatus;

        public string LocalPath { get => transfer.LocalPath; set { } }

        public string RemotePath { get => transfer.RemotePath; set { } }

        public bool IsDownload { get => transfer.Download; set { } }

        public ulong FileSize
        {
            get => transfer.Size;
            set => transfer.Size = value;
        }

        public ulong TransferedSize
        {
            get => transfer.Progress;
            set => transfer.Progress = value;
        }

        public void Cancel()
        {
            client.Abort(Id);
        }

        public void Pause()
        {
            // Only a client that implements the status interface and reports pause support can
            // pause. Otherwise nothing changes and no event is raised.
            if (client is IDaldevelProtocolsTransferStatus status && status.IsPauseTransferSupported)
            {
                status.PauseTransfer(Id);
                transfer.IsPaused = true;
                OnPause?.Invoke();
            }
        }

        public void Resume()
        {
            // Resume needs the status interface but not the pause-support flag. It acts only on a
            // transfer this object marked as paused.
            if (transfer.IsPaused && client is IDaldevelProtocolsTransferStatus status)
            {
                status.UnpauseTransfer(Id);
                transfer.IsPaused = false;
                OnResume?.Invoke();
            }
        }

        /// <summary>
        /// Takes a progress report; one whose status is not InProgress ends the transfer.
        /// </summary>
        public void Update(TransferProgress progress)
        {
            FileSize = progress.Size;
            TransferedSize = progress.Progress;
            // Success forces 100, and a zero size gives 0 instead of dividing by zero. Otherwise
            // this is integer division: 512 of 2048 bytes gives 51200 / 2048 = 25.
            transfer.Percentage = progress.Status == CompletionStatus.Success ? 100 : progress.Size == 0 ? 0 : (int)(progress.Progress * 100 / progress.Size);
            transfer.completionStatus = progress.Status;
            // An empty property name tells bindings that every property may have changed.
            InvokePropertyChanged(string.Empty);
            OnUpdateTransferedSize?.Invoke(progress.Progress);

            // Progress and completion reports both arrive here, so the Completed flag keeps the
            // end events from being raised twice.
            if (progress.Status == CompletionStatus.InProgress || transfer.Completed)
            {
                return;
            }

            transfer.Completed = true;
            if (progress.Status == CompletionStatus.Success)
            {
                OnCompleted?.Invoke();
            }
            else if (progress.Status == CompletionStatus.Aborted)
            {
                OnCancel?.Invoke();
            }
            else
            {
                // Any status other than InProgress, Success or Aborted counts as an error.
                OnError?.Invoke();
            }
        }
    }
}
