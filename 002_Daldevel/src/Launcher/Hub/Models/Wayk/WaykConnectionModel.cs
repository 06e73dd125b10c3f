/*
 * Models a Wayk remote-connection asset as typed settings read from and written to hub properties,
 * then converts them into Api.WaykSettings for the launcher. Each getter returns a default when
 * its property is absent or empty, and enum-valued settings are stored as integers.
 * ToLauncherModel parses the string port and takes the password from the entry's credentials. It
 * maps the hub enums onto launcher enums through three private switch methods, whose default
 * branches supply a fallback for unlisted values.
 */
using Daldevel.Hub.Interoperability.Common;
using Daldevel.Launcher.Hub.Attributes;
using Newtonsoft.Json;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.Hub;

namespace Daldevel.Launcher.Hub.Models.Wayk
{
    /// <summary>
    /// Pairs the definition key "!WaykConnection" with the Wayk session type.
    /// </summary>
    [EntryDefinitionKey("!WaykConnection", Api.SessionType.Wayk)]
    public class WaykConnectionModel : BaseHubModel
    {
        private readonly string includePasswordInUrlKey = "!IncludePwdInUrl";
        private readonly string keyboardHookKey = "!KeyboardHook";
        private readonly string portKey = "!Port";
        private readonly string preferredAuthTypeKey = "!PrefAuthType";
        private readonly string qualityModeKey = "!QualityMode";
        private readonly string scaledKey = "!Scaled";
        private readonly string targetKey = "!Target";

        public WaykConnectionModel(AssetEntry entry) : base(entry) { }

        public DefaultBoolean IncludePasswordInUrl
        {
            get
            {
                var property = GetProperty(includePasswordInUrlKey);
                if (property == null || property.IntegerValues.Length == 0)
                    return DefaultBoolean.Default;

                // The stored long is cast straight to the enum, so any integer is accepted,
                // including values that match no member.
                return (DefaultBoolean)property.IntegerValues[0];
            }
            set 
            { 
                this.SetProperty(includePasswordInUrlKey, (long)value, AssetPropertyType.ConnectionType); 
            }
        }

        public KeyboardHook KeyboardHook
        {
            get
            {
                var property = GetProperty(keyboardHookKey);
                if (property == null || property.IntegerValues.Length == 0)
                    return KeyboardHook.OnTheLocalComputer;

                return (KeyboardHook)property.IntegerValues[0];
            }
            set 
            { 
                this.SetProperty(keyboardHookKey, (long)value, AssetPropertyType.KeyboardHook); 
            }
        }

        /// <summary>
        /// Kept as text rather than an integer; it is parsed only when the launcher settings are
        /// built.
        /// </summary>
        public string Port 
        {
            get
            {
                var property = GetProperty(portKey);

                if (property == null || property.StringValues.Length == 0)
                    return string.Empty;

                return property.StringValues[0];
            }
            set 
            { 
                this.SetProperty(portKey, value, AssetPropertyType.HostnameIPAddress); 
            }
        }
        public WaykAuthType PreferredAuthType 
        {
            get
            {
                var property = GetProperty(preferredAuthTypeKey);
                if (property == null || property.IntegerValues.Length == 0)
                    return WaykAuthType.Default;

                return (WaykAuthType)property.IntegerValues[0];
            }
            set 
            { 
                this.SetProperty(preferredAuthTypeKey, (long)value, AssetPropertyType.AuthenticationType); 
            }
        }

        public WaykQualityMode QualityMode 
        { 
            get
            {
                var property = GetProperty(qualityModeKey);
                if (property == null || property.IntegerValues.Length == 0)
                    return WaykQualityMode.Default;

                return (WaykQualityMode)property.IntegerValues[0];
            }
            set 
            { 
                this.SetProperty(qualityModeKey, (long)value, AssetPropertyType.PerformanceMode); 
            } 
        }

        public bool Scaled 
        { 
            get
            {
                var property = GetProperty(scaledKey);
                if (property == null || property.BooleanValues.Length == 0)
                    return false;

                return property.BooleanValues[0];
            }
            set 
            { 
                this.SetProperty(scaledKey, value, AssetPropertyType.YesNo); 
            } 
        }

        public string Target 
        {
            get
            {
                var property = GetProperty(targetKey);

                if (property == null || property.StringValues.Length == 0)
                    return string.Empty;

                return property.StringValues[0];
            }
            set
            {
                this.SetProperty(targetKey, value, AssetPropertyType.HostnameIPAddress);
            }
        }

        public override Api.SessionSettings ToLauncherModel()
        {
            // Used when Port is null or empty; for example, Port "" gives 4489 and Port "5000"
            // gives 5000.
            var port = 4489;

            if (string.IsNullOrEmpty(Port) == false)
                int.TryParse(Port, out port);

            return new Api.WaykSettings()
            {
                Port = port,
                Hostname = Target,
                Password = Api.SecureStringHelper.FromString(Credentials.Password),
                PreferredAuthType = ConvertWaykAuthType(PreferredAuthType),
                QualityMode = ConvertWaykQualityMode(QualityMode),
                Scaled = Scaled,
                KeyboardHook = ConvertKeyboardHook(KeyboardHook),
            };
        }

        /// <summary>
        /// Any value outside the three named members, such as an out-of-range stored integer, maps
        /// to LocalWhenFullscreen. This is the same result as the getter's default,
        /// OnTheLocalComputer.
        /// </summary>
        private static Api.KeyboardHook ConvertKeyboardHook(KeyboardHook keyboardHook)
        {
            switch (keyboardHook)
            {
                case KeyboardHook.OnTheLocalComputer:
                    return Api.KeyboardHook.LocalWhenFullscreen;
                case KeyboardHook.OnTheRemoteComputer:
                    return Api.KeyboardHook.AlwaysRemote;
                case KeyboardHook.InFullScreenMode:
                    return Api.KeyboardHook.AlwaysLocal;
                default:
                    return Api.KeyboardHook.LocalWhenFullscreen;
            }
        }

        /// <summary>
        /// Only PromptForPermission keeps its own mapping; Default and any other value resolve to
        /// SecureRemotePassword.
        /// </summary>
        private static Api.WaykAuthType ConvertWaykAuthType(WaykAuthType waykAuthType)
        {
            switch (waykAuthType)
            {
                case WaykAuthType.PromptForPermission:
                    return Api.WaykAuthType.PromptForPermission;
                case WaykAuthType.SecureRemotePassword:
                    return Api.WaykAuthType.SecureRemotePassword;
                default:
                    return Api.WaykAuthType.SecureRemotePassword;
            }
        }

        /// <summary>
        /// Low, Medium and High map to Speed, Balance and Quality. Default and unknown values fall
        /// back to Balance, the same as Medium.
        /// </summary>
        private static Api.WaykQualityMode ConvertWaykQualityMode(WaykQualityMode waykQualityMode)
        {
            switch (waykQualityMode)
            {
                case WaykQualityMode.Low:
                    return Api.WaykQualityMode.Speed;
                case WaykQualityMode.Medium:
                    return Api.WaykQualityMode.Balance;
                case WaykQualityMode.High:
                    return Api.WaykQualityMode.Quality;
                default:
                    return Api.WaykQualityMode.Balance;
            }
        }
    }
}
