using System;
using Daldevel.Launcher.Api;

namespace Daldevel.Launcher.Hub.Attributes
{
    /// <summary>
    /// Marks a Hub model as the wrapper of the vault entries with the given definition key, and
    /// names the session type its launcher settings open.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class EntryDefinitionKeyAttribute : Attribute
    {
        public EntryDefinitionKeyAttribute(string definitionKey, SessionType sessionType)
        {
            DefinitionKey = definitionKey;
            SessionType = sessionType;
        }

        public string DefinitionKey { get; }

        public SessionType SessionType { get; }
    }
}
