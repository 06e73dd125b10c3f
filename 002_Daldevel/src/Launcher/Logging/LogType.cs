namespace Daldevel.Launcher.Logging
{
    /// <summary>
    /// The members take implicit values 0 to 4 in order, so inserting one shifts the numbers of
    /// those after it.
    /// </summary>
    public enum LogType
    {
        Debug,
        Message,
        Warning,
        Error,
        Exception
    }
}
