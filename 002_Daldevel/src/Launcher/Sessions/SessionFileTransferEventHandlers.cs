/*
 * Parameterless delegate types for the completed, cancelled and error events of IFileTransfer.
 */
namespace Daldevel.Launcher.Sessions
{
    public delegate void CompletedFileTransferEventHandler();
    public delegate void CancelFileTransferEventHandler();
    public delegate void ErrorFileTransferEventHandler();
}
