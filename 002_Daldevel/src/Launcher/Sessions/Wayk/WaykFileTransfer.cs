using System;
using Daldevel.Wayk.Net;

namespace Daldevel.Launcher.Sessions.Wayk
{
    /// <summary>
    /// One file transfer of a Wayk file-transfer channel. The session feeds it the sizes and the
    /// end of the transfer as the channel reports them.
    /// </summary>
    public class WaykFileTransfer : IFileTransfer
    {
        private readonly NowFileTransferChannel channel;
        private readonly NowFileTransferSession session;
        private ulong transferedSize;

        public WaykFileTransfer(NowFileTransferChannel channel, NowFileTransferSession session)
        {
            this.channel = channel;
            this.session = session;
        }

        public event StartFileTransferEventHandler OnStart;
        public event PauseFileTransferEventHandler OnPause;
        public event CancelFileTransferEventHandler OnCancel;
        public event ResumeFileTransferEventHandler OnResume;
        public event ErrorFileTransferEventHandler OnError;
        public event CompletedFileTransferEventHandler OnCompleted;
        public event UpdateTransferSizeFileTransferEventHandler OnUpdateTransferedSize;

        public string LocalPath { get; set; }

        public string RemotePath { get; set; }

        public bool IsDownload { get; set; }

        public ulong FileSize { get; set; }

        public ulong TransferedSize
        {
            get => transferedSize;
            set
            {
                transferedSize = value;
                OnUpdateTransferedSize?.Invoke(value);
            }
        }

        public void Cancel()
        {
            channel.Cancel(session);
        }

        /// <summary>
        /// A Wayk transfer cannot be paused or resumed, only cancelled.
        /// </summary>
        public void Pause()
        {
            throw new NotSupportedException();
        }

        public void Resume()
        {
            throw new NotSupportedException();
        }

        public void HandleCancel()
        {
            OnCancel?.Invoke();
        }

        public void HandleCompleted()
        {
            OnCompleted?.Invoke();
        }
    }
}
