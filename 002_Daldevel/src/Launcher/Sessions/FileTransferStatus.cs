/*
 * The states of a file transfer; after OnGoing at 0, the values count up from Paused = 1 to Error
 * = 4.
 */
namespace Daldevel.Launcher.Sessions
{
    public enum FileTransferStatus
    {
        OnGoing = 0,
        Paused,
        Canceled,
        Completed,
        Error
    }
}
