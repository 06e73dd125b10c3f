/*
 * Wraps an asset entry that describes a VNC connection, exposing its stored display, input,
 * compression and connection options as typed properties and converting them into VncSettings for
 * the launcher. Each getter looks up its key with GetProperty and returns the first stored value,
 * or a fixed fallback when the property is missing or empty; each setter writes through
 * SetProperty. ToLauncherModel copies the host, port, proxy host and view-only flag, the converted
 * encoding and an authentication type chosen from UseVNCPassword into VncSettings, together with
 * the username and password from Credentials.
 */
using System;
using System.Text;
using System.Windows;
using Daldevel.Launcher.Api;
using Daldevel.Launcher.Hub.Attributes;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.Hub;
using KeyboardHook = Daldevel.Hub.KeyboardHook;

namespace Daldevel.Launcher.Hub.Models.VNC
{
    /// <summary>
    /// The attribute ties this model to the "!VNCConnection" definition key and to SessionType.VNC.
    /// </summary>
    [Daldevel.Launcher.Hub.Attributes.EntryDefinitionKey("!VNCConnection", SessionType.VNC)]
    public class VNCConnectionModel : BaseHubModel
    {
        /// <summary>
        /// The entry passed to the base constructor holds every setting; this class itself stores
        /// only the key strings.
        /// </summary>
        public VNCConnectionModel(AssetEntry entry) : base(entry)
        {
        }

        #region JsonKeys

        /// <summary>
        /// Each key is read and written only by its matching property. Some strings, such as
        /// "!Host" and "!ProxyHost", match the Telnet model's keys, while the port here uses
        /// "!Port" rather than the Telnet "!HostPort".
        /// </summary>
        private readonly string colorDepthKey = "!ColorDepth";
        private readonly string cursorModeKey = "!CursorMode";
        private readonly string customCompressionLevelKey = "!CusCompLvl";
        private readonly string disableClipboardKey = "!DisClip";
        private readonly string emulateThreeButtonKey = "!Emul3BTN";
        private readonly string fullScreenKey = "!Fullscreen";
        private readonly string hideToolStripKey = "!HideToolStrip";
        private readonly string hostKey = "!Host";
        private readonly string jpegCompressionLevelKey = "!JpegCompLvl";
        private readonly string keyboardKey = "!Keyboard";
        private readonly string portKey = "!Port";
        private readonly string preferredEncodingKey = "!Encoding";
        private readonly string proxyHostKey = "!ProxyHost";
        private readonly string requestSharedSessionKey = "!ReqSSession";
        private readonly string scaledKey = "!Scaled";
        private readonly string showStatusWindowKey = "!ShowStatWd";
        private readonly string swapMouseButtonsKey = "!SwapButtons";
        private readonly string trackMouseMovementKey = "!TrMouseMove";
        private readonly string useVNCPasswordKey = "!UseVNCPwd";
        private readonly string viewOnlyKey = "!ViewOnly";

        #endregion

        #region Properties

        public VNCColorDepth ColorDepth
        {
            get
            {
                AssetProperty property = GetProperty(colorDepthKey);
                if (property == null || property.IntegerValues.Length == 0)
                {
                    // An unset color depth reads as C256; stored integers are cast to the enum
                    // without a range check.
                    return VNCColorDepth.C256;
                }

                return (VNCColorDepth)property.IntegerValues[0];
            }
            set
            {
                SetProperty(colorDepthKey, value, (AssetPropertyType)0x220302);
            }
        }

        public VNCCursorMode CursorMode
        {
            get
            {
                AssetProperty property = GetProperty(cursorModeKey);
                if (property == null || property.IntegerValues.Length == 0)
                {
                    // An unset cursor mode reads as DontShowRemote; as with the other enum
                    // settings, a stored number is cast unchecked.
                    return VNCCursorMode.DontShowRemote;
                }

                return (VNCCursorMode)property.IntegerValues[0];
            }
            set
            {
                SetProperty(cursorModeKey, value, (AssetPropertyType)0x200302);
            }
        }

        /// <summary>
        /// Both compression levels read 0 when unset, and no range is enforced when they are read
        /// or written here.
        /// </summary>
        public int CustomCompressionLevel
        {
            get
            {
                AssetProperty property = GetProperty(customCompressionLevelKey);
                if (property == null || property.IntegerValues.Length == 0)
                {
                    return 0;
                }

                return (int)property.IntegerValues[0];
            }
            set
            {
                SetProperty(customCompressionLevelKey, value, AssetPropertyType.Integer);
            }
        }

        public bool DisableClipboard
        {
            get
            {
                AssetProperty property = GetProperty(disableClipboardKey);
                // Boolean settings read false unless the property exists and holds at least one
                // value; only the first element counts. The null and length checks come first so
                // that indexing never runs on a missing or empty array.
                return property != null &&  property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }
            set
            {
                SetProperty(disableClipboardKey, value, AssetPropertyType.Boolean);
            }
        }

        public bool EmulateThreeButton
        {
            get
            {
                AssetProperty property = GetProperty(emulateThreeButtonKey);
                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }
            set
            {
                SetProperty(emulateThreeButtonKey, value, AssetPropertyType.Boolean);
            }
        }

        public bool FullScreen
        {
            get
            {
                AssetProperty property = GetProperty(fullScreenKey);
                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }
            set
            {
                SetProperty(fullScreenKey, value, AssetPropertyType.Boolean);
            }
        }

        public bool HideToolStrip
        {
            get
            {
                AssetProperty property = GetProperty(hideToolStripKey);
                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }
            set
            {
                SetProperty(hideToolStripKey, value, AssetPropertyType.Boolean);
            }
        }

        public string Host
        {
            get
            {
                AssetProperty property = GetProperty(hostKey);
                // An unset host reads as string.Empty rather than null, and that empty string is
                // what VncSettings.Hostname receives.
                if (property == null || property.StringValues.Length == 0)
                {
                    return string.Empty;
                }

                return property.StringValues[0];
            }
            set
            {
                SetProperty(hostKey, value, AssetPropertyType.String);
            }
        }

        public int JpegCompressionLevel
        {
            get
            {
                AssetProperty property = GetProperty(jpegCompressionLevelKey);
                if (property == null || property.IntegerValues.Length == 0)
                {
                    return 0;
                }

                return (int)property.IntegerValues[0];
            }
            set
            {
                SetProperty(jpegCompressionLevelKey, value, AssetPropertyType.Integer);
            }
        }

        /// <summary>
        /// KeyboardHook here is the alias to Daldevel.Hub.KeyboardHook declared at the top of the
        /// file; an unset value reads as OnTheLocalComputer.
        /// </summary>
        public KeyboardHook Keyboard
        {
            get
            {
                AssetProperty property = GetProperty(keyboardKey);
                if (property == null || property.IntegerValues.Length == 0)
                {
                    return KeyboardHook.OnTheLocalComputer;
                }

                return (KeyboardHook)property.IntegerValues[0];
            }
            set
            {
                SetProperty(keyboardKey, value, (AssetPropertyType)0xD0302);
            }
        }

        public int Port
        {
            get
            {
                AssetProperty property = GetProperty(portKey);
                if (property == null || property.IntegerValues.Length == 0)
                {
                    // When no port is stored the getter returns 5900, the usual VNC port, so a new
                    // entry converts with Port = 5900.
                    return 5900;
                }

                return (int)property.IntegerValues[0];
            }
            set
            {
                SetProperty(portKey, value, AssetPropertyType.Integer);
            }
        }

        public VNCEncoding PreferredEncoding
        {
            get
            {
                AssetProperty property = GetProperty(preferredEncodingKey);
                if (property == null || property.IntegerValues.Length == 0)
                {
                    // An unset encoding reads as VNCEncoding.Default. Convert turns that into
                    // Hextile, because it reaches either the Hextile case or the default branch.
                    return VNCEncoding.Default;
                }

                return (VNCEncoding)property.IntegerValues[0];
            }
            set
            {
                SetProperty(preferredEncodingKey, value, (AssetPropertyType)0x210302);
            }
        }

        public string ProxyHost
        {
            get
            {
                AssetProperty property = GetProperty(proxyHostKey);
                // The proxy host follows the string pattern and is copied straight into
                // VncSettings.ProxyHost, empty when unset.
                if (property == null || property.StringValues.Length == 0)
                {
                    return string.Empty;
                }

                return property.StringValues[0];
            }
            set
            {
                SetProperty(proxyHostKey, value, AssetPropertyType.String);
            }
        }

        /// <summary>
        /// The flags from here through TrackMouseMovement all read false when their property is
        /// missing or empty.
        /// </summary>
        public bool RequestSharedSession
        {
            get
            {
                AssetProperty property = GetProperty(requestSharedSessionKey);
                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }
            set
            {
                SetProperty(requestSharedSessionKey, value, AssetPropertyType.Boolean);
            }
        }

        public bool Scaled
        {
            get
            {
                AssetProperty property = GetProperty(scaledKey);
                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }
            set
            {
                SetProperty(scaledKey, value, AssetPropertyType.Boolean);
            }
        }

        public bool ShowStatusWindow
        {
            get
            {
                AssetProperty property = GetProperty(showStatusWindowKey);
                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }
            set
            {
                SetProperty(showStatusWindowKey, value, AssetPropertyType.Boolean);
            }
        }

        public bool SwapMouseButtons
        {
            get
            {
                AssetProperty property = GetProperty(swapMouseButtonsKey);
                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }
            set
            {
                SetProperty(swapMouseButtonsKey, value, AssetPropertyType.Boolean);
            }
        }

        public bool TrackMouseMovement
        {
            get
            {
                AssetProperty property = GetProperty(trackMouseMovementKey);
                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }
            set
            {
                SetProperty(trackMouseMovementKey, value, AssetPropertyType.Boolean);
            }
        }

        public bool UseVNCPassword
        {
            get
            {
                // This flag selects the authentication type in ToLauncherModel: true gives
                // VncAuthentication, while false or unset gives MSLogonII.
                AssetProperty property = GetProperty(useVNCPasswordKey);
                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }
            set
            {
                SetProperty(useVNCPasswordKey, value, AssetPropertyType.Boolean);
            }
        }

        public bool ViewOnly
        {
            get
            {
                // ViewOnly reads false when unset and is copied unchanged into
                // VncSettings.ViewOnly.
                AssetProperty property = GetProperty(viewOnlyKey);
                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }
            set
            {
                SetProperty(viewOnlyKey, value, AssetPropertyType.Boolean);
            }
        }

        #endregion

        /// <summary>
        /// Builds new VncSettings for SessionType.VNC on each call from the currently stored
        /// values. For an empty entry the result has port 5900, Hextile encoding, MSLogonII
        /// authentication, view-only off, and empty host and proxy host. The Credentials password
        /// is wrapped with SecureStringHelper.FromString, and the username is passed as it is.
        /// </summary>
        public override SessionSettings ToLauncherModel()
        {
            return new VncSettings(SessionType.VNC)
            {
                Encoding = Convert(PreferredEncoding),
                Hostname = Host,
                Password = SecureStringHelper.FromString(Credentials.Password),
                Port = Port,
                ProxyHost = ProxyHost,
                AuthenticationType = UseVNCPassword ? VncAuthenticationType.VncAuthentication : VncAuthenticationType.MSLogonII,
                Username = Credentials.Username,
                ViewOnly = ViewOnly
            };
        }

        /// <summary>
        /// Each of the five named encodings maps to its counterpart with the same name. Every other
        /// value, including Default and any undefined number cast from storage, becomes Hextile, so
        /// the result is always one of these five.
        /// </summary>
        private static VncEncoding Convert(VNCEncoding encoding)
        {
            switch (encoding)
            {
                case VNCEncoding.Hextile:
                    return VncEncoding.Hextile;
                case VNCEncoding.Raw:
                    return VncEncoding.Raw;
                case VNCEncoding.Tight:
                    return VncEncoding.Tight;
                case VNCEncoding.Zlib:
                    return VncEncoding.Zlib;
                case VNCEncoding.Zrle:
                    return VncEncoding.Zrle;
                default:
                    return VncEncoding.Hextile;
            }
        }
    }
}
