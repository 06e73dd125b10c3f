using System;

namespace Daldevel.Launcher.Api
{
    /// <summary>
    /// Marks a session class as the one that opens settings of the given kind. A class may carry
    /// several, one per kind it opens.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class SessionTypeAttribute : Attribute
    {
        public SessionTypeAttribute(SessionType sessionType) : this(sessionType, sessionType.ToString())
        { }

        public SessionTypeAttribute(SessionType sessionType, string displayName)
        {
            SessionType = sessionType;
            DisplayName = displayName;
        }

        public SessionType SessionType { get; }

        public string DisplayName { get; }
    }
}
