/*
 * A session that announces new transfers by event and creates one for a given file name.
 */
namespace Daldevel.Launcher.Sessions
{
    public interface IFileTransferSession
    {
        event OnNewFileTransferEventHandler OnNewFileTransfer;
        IFileTransfer CreateFileTransfer(string fileName);
    }
}
