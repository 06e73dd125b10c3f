using System;

namespace Daldevel.Hub.Interoperability.Common
{
    /// <summary>
    /// A vault entry as the Hub holds it: its values are a list of properties keyed by their
    /// definition key.
    /// </summary>
    public class AssetEntry
    {
        public Guid ID { get; set; }

        public string Name { get; set; }

        public AssetProperty[] Properties { get; set; }

        public AssetCredentials Credentials { get; set; }
    }

    /// <summary>
    /// An entry held inside a property of another entry (e.g. a port forward of an SSH entry).
    /// </summary>
    public class AssetEmbeddedEntry
    {
        public AssetProperty[] Properties { get; set; }
    }

    /// <summary>
    /// One item of a property that holds entries.
    /// </summary>
    public class AssetEmbeddedOrReferencedEntry
    {
        public AssetEmbeddedEntry EmbeddedEntry { get; set; }
    }

    public class AssetCredentials
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public string Domain { get; set; }
    }
}
