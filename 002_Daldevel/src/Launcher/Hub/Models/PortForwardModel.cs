/*
 * Presents a port-forwarding rule stored as five hub properties: source and destination hosts,
 * their ports, and a direction mode. Each getter falls back to an empty string, zero or
 * LocalToRemote when the property is missing or holds no value. Each setter writes through the
 * base SetProperty overloads. Unlike the other models, it can be built from either a top-level or
 * an embedded entry.
 */
using Daldevel.Hub.Interoperability.Common;
using Daldevel.Launcher.Api;
using Daldevel.Launcher.Hub.Attributes;
using Newtonsoft.Json;
using Daldevel.Hub.Interoperability.Common;

namespace Daldevel.Launcher.Hub.Models
{
    public class PortForwardModel : BaseHubModel
    {
        /// <summary>
        /// Property definition keys. A getter and its setter must use the same key for a value to
        /// round-trip.
        /// </summary>
        private readonly string destinationKey = "!Destination";
        private readonly string destinationPortKey = "!DestinationPort";
        private readonly string modeKey = "!Mode";
        private readonly string sourceKey = "!Src";
        private readonly string sourcePortKey = "!SrcPort";

        public PortForwardModel(AssetEntry entry) : base(entry) { }
        public PortForwardModel(AssetEmbeddedEntry embeddedEntry) : base(embeddedEntry) { }

        public string Destination
        {
            get
            {
                var property = GetProperty(destinationKey);

                if (property == null || property.StringValues.Length == 0)
                    return string.Empty;

                return property.StringValues[0];
            }
            set { this.SetProperty(destinationKey, value, AssetPropertyType.HostnameIPAddress); }
        }

        public int DestinationPort
        {
            get
            {
                var property = GetProperty(destinationPortKey);

                if (property == null || property.IntegerValues.Length == 0)
                    return 0;

                // Stored as a long. The setter widens with (long)value, so this property only
                // writes values in int range.
                return (int)property.IntegerValues[0];
            }
            set { this.SetProperty(destinationPortKey, (long)value, AssetPropertyType.PortNumber); }
        }

        public PortForwardMode Mode 
        {
            get
            {
                var property = GetProperty(modeKey);

                if (property == null || property.IntegerValues.Length == 0)
                    return PortForwardMode.LocalToRemote;

                // The long is narrowed to int before the enum cast; for example, a stored 1
                // becomes the PortForwardMode member whose value is 1.
                return (PortForwardMode)(int)property.IntegerValues[0];
            }
            // Stored as an integer under the Custom property type.
            set { this.SetProperty(modeKey, (long)value, AssetPropertyType.Custom); }
        }


        public string Source
        {
            get
            {
                var property = GetProperty(sourceKey);
                if (property == null || property.StringValues.Length == 0)
                    return string.Empty;

                return property.StringValues[0];
            }
            set { this.SetProperty(sourceKey, value, AssetPropertyType.HostnameIPAddress); }
        }

        public int SourcePort
        {
            get
            {
                var property = GetProperty(sourcePortKey);

                if (property == null || property.IntegerValues.Length == 0)
                    return 0;

                return (int)property.IntegerValues[0];
            }
            set { this.SetProperty(sourcePortKey, (long)value, AssetPropertyType.PortNumber); }
        }

        public override SessionSettings ToLauncherModel()
        {
            return null;
        }
    }
}
