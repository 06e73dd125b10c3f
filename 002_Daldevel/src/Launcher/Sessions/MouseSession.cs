/*
 * Declares callback delegates for file transfers, plus two session enums: SessionPlatform, a flag
 * set of operating systems, and SessionState, the list of session lifecycle states.
 */
using Daldevel.Launcher.Input;
using System;
using System.Windows;
using System.Windows.Threading;

namespace Daldevel.Launcher.Sessions
{
    public delegate void OnNewFileTransferEventHandler(IFileTransfer fileTransfer);
    public delegate void StartFileTransferEventHandler();
    public delegate void ResumeFileTransferEventHandler();
    public delegate void PauseFileTransferEventHandler();
    public delegate void UpdateTransferSizeFileTransferEventHandler(ulong transferSize);

    /// <summary>
    /// Each platform is its own bit, so values combine with |: Windows | Linux is 5, and Unknown at
    /// 0 means no bit is set.
    /// </summary>
    [Flags]
	public enum SessionPlatform
	{
		Unknown = 0,
		Windows = 1,
		MacOS = 2,
		Linux = 4
	}

	/// <summary>
	/// No value is given explicitly, so each member's number is its position counted from Initial
	/// at 0.
	/// </summary>
	public enum SessionState
	{
        Initial,
        Opening,
        Initializing,
        Initialized,
        Connecting,
        Connected,
        Starting,
		Started,
		Opened,
        Closing,
        Reconnecting,
        Stopping,
        Stopped,
        Disconnecting,
        Disconnected,
		Uninitializing,
        Uninitialized,
        InitializationFailed,
        ConnectionFailed,
        StartFailed,
        StopFailed,
        DisconnectionFailed,
        UninitializationFailed,
        Cancelling,
        Cancelled,
        Closed
    }
}
