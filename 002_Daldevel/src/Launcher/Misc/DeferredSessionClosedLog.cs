using System;

namespace Daldevel.Launcher.Misc
{
    /// <summary>
    /// A session close that could not be logged to its web source yet; kept in the settings until
    /// the same user signs in to the same URL again.
    /// </summary>
    public class DeferredSessionClosedLog
    {
        public string WebSourceUsername { get; set; }
        public string WebSourceUrl { get; set; }
        public Guid SessionID { get; set; }
        public Guid LogID { get; set; }
        public DateTime StartTime { get; set; }
    }
}
