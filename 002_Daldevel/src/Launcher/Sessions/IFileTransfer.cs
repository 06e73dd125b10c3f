/*
 * A single file transfer between LocalPath and RemotePath, with IsDownload giving the direction.
 * Progress is TransferedSize out of FileSize, both unsigned 64-bit. Events report each change of
 * state, and Cancel, Pause and Resume control the transfer.
 */
using System;

namespace Daldevel.Launcher.Sessions
{
    public interface IFileTransfer
    {
        event StartFileTransferEventHandler OnStart;

        event PauseFileTransferEventHandler OnPause;

        event CancelFileTransferEventHandler OnCancel;

        event ResumeFileTransferEventHandler OnResume;

        event ErrorFileTransferEventHandler OnError;

        event CompletedFileTransferEventHandler OnCompleted;

        event UpdateTransferSizeFileTransferEventHandler OnUpdateTransferedSize;

        string LocalPath { get; set; }

        string RemotePath { get; set; }

        bool IsDownload { get; set; }

        UInt64 FileSize { get; set; }

        UInt64 TransferedSize { get; set; }

        void Cancel();

        void Pause();

        void Resume();
    }
}
