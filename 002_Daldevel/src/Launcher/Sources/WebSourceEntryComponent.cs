using System;

namespace Daldevel.Launcher.Sources
{
    /// <summary>
    /// Added to a session opened from an entry of a web source: the entry's id, which the source's
    /// session logs name.
    /// </summary>
    public class WebSourceEntryComponent
    {
        public WebSourceEntryComponent(Guid entryId)
        {
            EntryId = entryId;
        }

        public Guid EntryId { get; }
    }
}
