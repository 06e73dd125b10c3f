using Newtonsoft.Json;

namespace Daldevel.Launcher.Api.Serialization
{
    /// <summary>
    /// Reads launcher JSON: session settings as the subclass their SessionType names, and
    /// secure strings from plain strings.
    /// </summary>
    public static class LauncherSerializer
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { new SessionSettingsConverter(), new SecureStringConverter() }
        };

        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, settings);
        }
    }
}
