namespace Daldevel.Launcher.Sessions
{
    /// <summary>
    /// Lets the launcher tell Apple sessions apart so it can handle them separately.
    /// </summary>
    public interface IAppleSession
    {
        /// <summary>
        /// Indicates this is an Apple session.
        /// </summary>
        bool IsAppleSession { get; }
    }
}
