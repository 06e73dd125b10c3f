using System;

namespace Daldevel.Launcher.Api
{
    /// <summary>
    /// Answer of a quick launch search: the entries that match.
    /// </summary>
    public class QuickLaunchQueryResult
    {
        public QuickLaunchEntry[] Entries { get; set; }
    }

    /// <summary>
    /// One entry found by a quick launch search, enough to show it and to open it by its id.
    /// </summary>
    public class QuickLaunchEntry
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public SessionType SessionType { get; set; }
        public string Hostname { get; set; }
    }
}
