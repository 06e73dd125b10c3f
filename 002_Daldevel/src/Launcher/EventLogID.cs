/*
 * Event log identifiers start at 1, so the value 0 names no member.
 */
namespace Daldevel.Launcher
{
    public enum EventLogID
    {
        Installation = 1,
        FailedToLogToFile = 2,
        FailedToLogToFileWithException = 3
    }
}
