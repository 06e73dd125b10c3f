using System.Collections.Generic;
using Daldevel.Launcher.DependencyServices;
using Daldevel.Launcher.Sessions;

namespace Daldevel.Launcher.Managers
{
    /// <summary>
    /// Keeps the file transfers that the sessions start until each one completes, fails or is
    /// cancelled.
    /// </summary>
    [DependencyService(typeof(FileTransferManager))]
    public class FileTransferManager : Manager
    {
        private readonly List<IFileTransfer> fileTransfers = new List<IFileTransfer>();

        public IFileTransfer[] FileTransfers
        {
            get
            {
                lock (this.fileTransfers)
                {
                    // Returns a copy, so callers can iterate while transfers are added or removed
                    // on other threads.
                    return this.fileTransfers.ToArray();
                }
            }
        }

        public void AddFileTransfer(IFileTransfer fileTransfer)
        {
            lock (this.fileTransfers)
            {
                this.fileTransfers.Add(fileTransfer);
            }

            // Any of the three end events removes the transfer. If a second event fires,
            // List.Remove just returns false.
            fileTransfer.OnCompleted += () => RemoveFileTransfer(fileTransfer);
            fileTransfer.OnCancel += () => RemoveFileTransfer(fileTransfer);
            fileTransfer.OnError += () => RemoveFileTransfer(fileTransfer);
        }

        private void RemoveFileTransfer(IFileTransfer fileTransfer)
        {
            lock (this.fileTransfers)
            {
                this.fileTransfers.Remove(fileTransfer);
            }
        }
    }
}
