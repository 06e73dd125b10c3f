namespace Daldevel.Protocols
{
    /// <summary>
    /// Represents a command completion and connection state code.
    /// It is too shared for commands operation.
    /// </summary>
    public enum CompletionStatus
    {
        /// <summary>
        /// InProgress means the command has not finished yet.
        /// </summary>
        Success,
        Fail,
        Aborted,
        InProgress
    }
}
