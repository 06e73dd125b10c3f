/*
 * Presents a stored RDP connection entry as typed properties and converts it into launcher session
 * settings. Each getter looks up a property by its string key, reads the first element of one
 * typed value array (BooleanValues, IntegerValues or StringValues), and falls back to a fixed
 * default when the property is null or that array is empty. Each setter writes the value back
 * through SetProperty with a matching type. The model keeps no values of its own beyond the key
 * strings and one static regex; all reads and writes go through GetProperty and SetProperty of the
 * base class. ToLauncherModel is the exit path: it copies the properties and credentials into an
 * RdpSettings, gets the performance flags from HandlePerformanceFlags and the screen mode and size
 * from GetScreenSizeMode, and adds the Azure fields only for the Azure connection type.
 */
using Daldevel.Hub;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.Launcher.Api;
using Daldevel.Launcher.Hub.Attributes;
using System.Text.RegularExpressions;
using KeyboardHook = Daldevel.Hub.KeyboardHook;

namespace Daldevel.Launcher.Hub.Models.RDP
{
    /// <summary>
    /// The attribute pairs this model with the entry key "!RDPConnection" and SessionType.RDP.
    /// </summary>
    [EntryDefinitionKey("!RDPConnection", SessionType.RDP)]
    public class RDPConnectionModel : BaseHubModel
    {
        /// <summary>
        /// Each string below is the lookup key for one stored property, used by exactly one getter
        /// and its setter. Renaming a string changes which stored property the getter finds, so
        /// values already saved under the old key would read back as the getter's default.
        /// </summary>
        private readonly string adminModeKey = "!AdminMode";
        private readonly string allowBackgroundInputKey = "!AllowBGInpt";
        private readonly string animationsKey = "!Animations";
        private readonly string authentificationLevelKey = "!AuthLevel";
        private readonly string autoReconnectionKey = "!AutoRecon";
        private readonly string azureInstanceIDKey = "!AzureInstID";
        private readonly string azureRoleNameKey = "!AzureRoleName";
        private readonly string bandwidthAutoDetectKey = "!BandWidthAutoDe";
        private readonly string barPinnedKey = "!BarPinned";
        private readonly string compressionKey = "!Compression";
        private readonly string customHeightKey = "!CustomHeight";
        private readonly string customWidthKey = "!CustomWidth";
        private readonly string desktopBackgroundKey = "!DesktopBackgrou";
        private readonly string desktopCompositionKey = "!DesktopComposit";
        private readonly string displayConnectionBarKey = "!DisplayConnecti";
        private readonly string enableCredSSPSupportKey = "!EnableCredSSPSu";
        private readonly string enableSuperPanKey = "!EnableSuperPan";
        private readonly string fontSmoothingKey = "!FontSmoothing";
        private readonly string gatewayAccessTokenKey = "!GwAccessTo";
        private readonly string gatewaybypasslocalKey = "!GwBypassLocal";
        private readonly string gatewayCredentialConnectionIDKey = "!GwCredConnID";
        private readonly string gatewayCredentialsSourceKey = "!GwCredSource";
        private readonly string gatewayDomainKey = "!GwDomain";
        private readonly string gatewayHostnameKey = "!GwHostname";
        private readonly string gatewayPasswordKey = "!GwPassword";
        private readonly string gatewayUsernameKey = "!GwUsername";
        private readonly string hostnameKey = "!Hostname";
        private readonly string hyperVInstanceIDKey = "!HyperVInstID";
        private readonly string keepAliveInternalKey = "!KeepAliveIntern";
        private readonly string keyboardHookKey = "!KeybrdHook";
        private readonly string keyboardLayoutKey = "!KeyboardLayout";
        private readonly string loadBalanceInfoKey = "!LoadBalanceInfo";
        private readonly string minimalInputSendIntervalKey = "!MinInputSendInt";
        private readonly string networkLevelAuthenticationKey = "!NwLvlAuth";
        private readonly string persistentBitmapCachingKey = "!PersBitmapCache";
        private readonly string pingForGatewayKey = "!PingForGateway";
        private readonly string portKey = "!Port";
        private readonly string promptCredentialOnceKey = "!PromptCredOnce";
        private readonly string publicModeKey = "!PublicMode";
        private readonly string rdpTypeKey = "!RdpType";
        private readonly string restrictedAdminModeKey = "!RestrAdminMode";
        private readonly string screenColorKey = "!ScreenColor";
        private readonly string screenSizeKey = "!ScrSize";
        private readonly string screenSizingModeKey = "!ScrSizingMode";
        private readonly string showContentWhileDraggingKey = "!ShowContentDrag";
        private readonly string soundHookKey = "!SoundHook";
        private readonly string usesClipboardKey = "!UsesClipboard";
        private readonly string usesDevicesKey = "!UsesDevices";
        private readonly string usesHardDrivesKey = "!UsesHardDrives";
        private readonly string usesPrintersKey = "!UsesPrinters";
        private readonly string usesSerialPortsKey = "!UsesSerialPorts";
        private readonly string usesSmartDevicesKey = "!UsesSmartDvcs";
        private readonly string visualStylesKey = "!VisualStyles";

        /// <summary>
        /// Pulls the width and height digits out of a fixed-resolution ScreenSize member name such
        /// as "R1024x768". It is shared and static because the pattern never changes. It is only
        /// used in GetScreenSizeMode.
        /// </summary>
        private static readonly Regex screenSizeRegex = new Regex(@"R(\d+)x(\d+)");

        /// <summary>
        /// All stored values are read from and written to the entry handed to the base class; the
        /// constructor adds nothing of its own.
        /// </summary>
        public RDPConnectionModel(AssetEntry entry)
            : base(entry)
        {
        }

        /// <summary>
        /// Stored as a boolean; it reaches the launcher settings as RdpSettings.ConsoleMode in
        /// ToLauncherModel.
        /// </summary>
        public bool AdminMode
        {
            get
            {
                var property = this.GetProperty(this.adminModeKey);

                // The && chain is ordered so each test guards the next: the null check protects
                // the Length read, and the Length check protects the index. As a result, a missing
                // property or an empty array reads as false instead of throwing.
                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }

            // The type passed here matches the array the getter reads, BooleanValues. Every bool
            // property below repeats this same get and set shape with its own key.
            set => this.SetProperty(this.adminModeKey, value, AssetPropertyType.Boolean);
        }

        /// <summary>
        /// Copied to RdpSettings.AllowBackgroundInput in ToLauncherModel; false when nothing is
        /// stored.
        /// </summary>
        public bool AllowBackroundInput
        {
            get
            {
                var property = this.GetProperty(this.allowBackgroundInputKey);

                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }

            set => this.SetProperty(this.allowBackgroundInputKey, value, AssetPropertyType.Boolean);
        }

        /// <summary>
        /// Read inverted in HandlePerformanceFlags: when this is false or unset, the NoAnimations
        /// flag is added.
        /// </summary>
        public bool Animations
        {
            get
            {
                var property = this.GetProperty(this.animationsKey);

                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }

            set => this.SetProperty(this.animationsKey, value, AssetPropertyType.Boolean);
        }

        /// <summary>
        /// Enum-valued setting kept as an integer in the entry and cast back to
        /// AuthentificationLevel on read.
        /// </summary>
        public AuthentificationLevel AuthentificationLevel
        {
            get
            {
                var property = this.GetProperty(this.authentificationLevelKey);

                // A null property or empty integer array gives ConnectDontWarnMe, not whatever
                // member has the value zero.
                if (property == null || property.IntegerValues.Length == 0)
                {
                    return AuthentificationLevel.ConnectDontWarnMe;
                }

                // The stored integer is cast straight to the enum without checking it against the
                // defined members, so any number saved under this key comes back as an
                // AuthentificationLevel value.
                return (AuthentificationLevel)property.IntegerValues[0];
            }

            // The type code is a numeric literal cast to AssetPropertyType rather than a named
            // member. Each enum-valued property passes its own literal, and each getter reads the
            // value back from IntegerValues.
            set => this.SetProperty(this.authentificationLevelKey, value, (AssetPropertyType)0x110302);
        }

        public bool AutoReconnection
        {
            get
            {
                var property = this.GetProperty(this.autoReconnectionKey);

                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }

            set => this.SetProperty(this.autoReconnectionKey, value, AssetPropertyType.Boolean);
        }

        /// <summary>
        /// Reads 0 when nothing is stored. ToLauncherModel copies it into the settings only when
        /// RdpType is Azure.
        /// </summary>
        public int AzureInstanceID
        {
            get
            {
                var property = this.GetProperty(this.azureInstanceIDKey);

                // The null check comes first so a missing property never reaches the IntegerValues
                // read.
                if (property == null || property.IntegerValues.Length == 0)
                {
                    return 0;
                }

                return (int)property.IntegerValues[0];
            }

            set => this.SetProperty(this.azureInstanceIDKey, value, AssetPropertyType.Integer);
        }

        /// <summary>
        /// Returns string.Empty when unset. Like AzureInstanceID, it is copied into the settings
        /// only for the Azure connection type.
        /// </summary>
        public string AzureRoleName
        {
            get
            {
                var property = this.GetProperty(this.azureRoleNameKey);

                if (property == null || property.StringValues.Length == 0)
                {
                    return string.Empty;
                }

                return property.StringValues[0];
            }

            set => this.SetProperty(this.azureRoleNameKey, value, AssetPropertyType.String);
        }

        /// <summary>
        /// Copied to RdpSettings.BandWithAutoDetect in ToLauncherModel.
        /// </summary>
        public bool BandwidthAutoDetect
        {
            get
            {
                var property = this.GetProperty(this.bandwidthAutoDetectKey);

                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }

            set => this.SetProperty(this.bandwidthAutoDetectKey, value, AssetPropertyType.Boolean);
        }

        public bool BarPinned
        {
            get
            {
                var property = this.GetProperty(this.barPinnedKey);

                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }

            set => this.SetProperty(this.barPinnedKey, value, AssetPropertyType.Boolean);
        }

        /// <summary>
        /// Copied to RdpSettings.Compression; false when unset.
        /// </summary>
        public bool Compression
        {
            get
            {
                var property = this.GetProperty(this.compressionKey);

                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }

            set => this.SetProperty(this.compressionKey, value, AssetPropertyType.Boolean);
        }

        /// <summary>
        /// The fallback height for GetScreenSizeMode. It is handed to the settings unchanged
        /// whenever the chosen ScreenSize is not one of the fixed R…x… resolutions.
        /// </summary>
        public int CustomHeight
        {
            get
            {
                var property = this.GetProperty(this.customHeightKey);

                if (property == null || property.IntegerValues.Length == 0)
                {
                    return 0;
                }

                return (int)property.IntegerValues[0];
            }

            set => this.SetProperty(this.customHeightKey, value, AssetPropertyType.Integer);
        }

        /// <summary>
        /// The fallback width, handled the same way as CustomHeight in GetScreenSizeMode. Both read
        /// 0 when nothing is stored.
        /// </summary>
        public int CustomWidth
        {
            get
            {
                var property = this.GetProperty(this.customWidthKey);

                if (property == null || property.IntegerValues.Length == 0)
                {
                    return 0;
                }

                return (int)property.IntegerValues[0];
            }

            set => this.SetProperty(this.customWidthKey, value, AssetPropertyType.Integer);
        }

        /// <summary>
        /// Read inverted in HandlePerformanceFlags: false or unset adds NoDesktopBackground.
        /// </summary>
        public bool DesktopBackground
        {
            get
            {
                var property = this.GetProperty(this.desktopBackgroundKey);

                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }

            set => this.SetProperty(this.desktopBackgroundKey, value, AssetPropertyType.Boolean);
        }

        /// <summary>
        /// Read directly in HandlePerformanceFlags: true adds DesktopComposition.
        /// </summary>
        public bool DesktopComposition
        {
            get
            {
                var property = this.GetProperty(this.desktopCompositionKey);

                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }

            set => this.SetProperty(this.desktopCompositionKey, value, AssetPropertyType.Boolean);
        }

        public bool DisplayConnectionBar
        {
            get
            {
                var property = this.GetProperty(this.displayConnectionBarKey);

                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }

            set => this.SetProperty(this.displayConnectionBarKey, value, AssetPropertyType.Boolean);
        }

        public bool EnableCredSSPSupport
        {
            get
            {
                var property = this.GetProperty(this.enableCredSSPSupportKey);

                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }

            set => this.SetProperty(this.enableCredSSPSupportKey, value, AssetPropertyType.Boolean);
        }

        public bool EnableSuperPan
        {
            get
            {
                var property = this.GetProperty(this.enableSuperPanKey);

                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }

            set => this.SetProperty(this.enableSuperPanKey, value, AssetPropertyType.Boolean);
        }

        /// <summary>
        /// Read directly in HandlePerformanceFlags: true adds FontSmoothing, the first flag
        /// considered there.
        /// </summary>
        public bool FontSmoothing
        {
            get
            {
                var property = this.GetProperty(this.fontSmoothingKey);

                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }

            set => this.SetProperty(this.fontSmoothingKey, value, AssetPropertyType.Boolean);
        }

        /// <summary>
        /// String settings follow one pattern: string.Empty when the property is null or has no
        /// string values, otherwise the first string.
        /// </summary>
        public string GatewayAccessToken
        {
            get
            {
                var property = this.GetProperty(this.gatewayAccessTokenKey);

                if (property == null || property.StringValues.Length == 0)
                {
                    return string.Empty;
                }

                return property.StringValues[0];
            }

            set => this.SetProperty(this.gatewayAccessTokenKey, value, AssetPropertyType.String);
        }

        /// <summary>
        /// Copied to RdpSettings.GatewayBypassLocal in ToLauncherModel.
        /// </summary>
        public bool Gatewaybypasslocal
        {
            get
            {
                var property = this.GetProperty(this.gatewaybypasslocalKey);

                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }

            set => this.SetProperty(this.gatewaybypasslocalKey, value, AssetPropertyType.Boolean);
        }

        public string GatewayCredentialConnectionID
        {
            get
            {
                var property = this.GetProperty(this.gatewayCredentialConnectionIDKey);

                if (property == null || property.StringValues.Length == 0)
                {
                    return string.Empty;
                }

                return property.StringValues[0];
            }

            set => this.SetProperty(this.gatewayCredentialConnectionIDKey, value, AssetPropertyType.String);
        }

        /// <summary>
        /// Enum-valued like AuthentificationLevel; with nothing stored it reads as AskMeLater.
        /// </summary>
        public RDPGatewayCredentialsSource GatewayCredentialsSource
        {
            get
            {
                var property = this.GetProperty(this.gatewayCredentialsSourceKey);

                if (property == null || property.IntegerValues.Length == 0)
                {
                    return RDPGatewayCredentialsSource.AskMeLater;
                }

                return (RDPGatewayCredentialsSource)property.IntegerValues[0];
            }

            // Uses its own numeric type code, different from the other enum-valued properties; the
            // value is still read back from IntegerValues.
            set => this.SetProperty(this.gatewayCredentialsSourceKey, value, (AssetPropertyType)0x1B0302);
        }

        public string GatewayDomain
        {
            get
            {
                var property = this.GetProperty(this.gatewayDomainKey);

                if (property == null || property.StringValues.Length == 0)
                {
                    return string.Empty;
                }

                return property.StringValues[0];
            }

            set => this.SetProperty(this.gatewayDomainKey, value, AssetPropertyType.String);
        }

        public string GatewayHostname
        {
            get
            {
                var property = this.GetProperty(this.gatewayHostnameKey);

                if (property == null || property.StringValues.Length == 0)
                {
                    return string.Empty;
                }

                return property.StringValues[0];
            }

            set => this.SetProperty(this.gatewayHostnameKey, value, AssetPropertyType.String);
        }

        /// <summary>
        /// Held as a plain string here. ToLauncherModel passes it through
        /// SecureStringHelper.FromString before assigning RdpSettings.GatewayPassword.
        /// </summary>
        public string GatewayPassword
        {
            get
            {
                var property = this.GetProperty(this.gatewayPasswordKey);

                if (property == null || property.StringValues.Length == 0)
                {
                    return string.Empty;
                }

                return property.StringValues[0];
            }

            set => this.SetProperty(this.gatewayPasswordKey, value, AssetPropertyType.String);
        }

        public string GatewayUsername
        {
            get
            {
                var property = this.GetProperty(this.gatewayUsernameKey);

                if (property == null || property.StringValues.Length == 0)
                {
                    return string.Empty;
                }

                return property.StringValues[0];
            }

            set => this.SetProperty(this.gatewayUsernameKey, value, AssetPropertyType.String);
        }

        /// <summary>
        /// The connection target, copied to RdpSettings.Hostname; empty when unset.
        /// </summary>
        public string Hostname
        {
            get
            {
                var property = this.GetProperty(this.hostnameKey);

                if (property == null || property.StringValues.Length == 0)
                {
                    return string.Empty;
                }

                return property.StringValues[0];
            }

            set => this.SetProperty(this.hostnameKey, value, AssetPropertyType.String);
        }

        public string HyperVInstanceID
        {
            get
            {
                var property = this.GetProperty(this.hyperVInstanceIDKey);

                if (property == null || property.StringValues.Length == 0)
                {
                    return string.Empty;
                }

                return property.StringValues[0];
            }

            set => this.SetProperty(this.hyperVInstanceIDKey, value, AssetPropertyType.String);
        }

        /// <summary>
        /// Copied to RdpSettings.KeepAliveInterval in ToLauncherModel; 0 when unset.
        /// </summary>
        public int KeepAliveInternal
        {
            get
            {
                var property = this.GetProperty(this.keepAliveInternalKey);

                if (property == null || property.IntegerValues.Length == 0)
                {
                    return 0;
                }

                return (int)property.IntegerValues[0];
            }

            set => this.SetProperty(this.keepAliveInternalKey, value, AssetPropertyType.Integer);
        }

        /// <summary>
        /// KeyboardHook is the alias declared among the usings for Daldevel.Hub.KeyboardHook.
        /// Because the property and the type share a name, C# resolves
        /// KeyboardHook.OnTheLocalComputer below to the enum member.
        /// </summary>
        public KeyboardHook KeyboardHook
        {
            get
            {
                var property = this.GetProperty(this.keyboardHookKey);

                if (property == null || property.IntegerValues.Length == 0)
                {
                    // The default when nothing is stored is OnTheLocalComputer.
                    return KeyboardHook.OnTheLocalComputer;
                }

                return (KeyboardHook)property.IntegerValues[0];
            }

            set => this.SetProperty(this.keyboardHookKey, value, (AssetPropertyType)0x0D0302);
        }

        /// <summary>
        /// Kept as a string and copied to RdpSettings.KeyboardLayoutStr.
        /// </summary>
        public string KeyboardLayout
        {
            get
            {
                var property = this.GetProperty(this.keyboardLayoutKey);

                if (property == null || property.StringValues.Length == 0)
                {
                    return string.Empty;
                }

                return property.StringValues[0];
            }

            set => this.SetProperty(this.keyboardLayoutKey, value, AssetPropertyType.String);
        }

        public string LoadBalanceInfo
        {
            get
            {
                var property = this.GetProperty(this.loadBalanceInfoKey);

                if (property == null || property.StringValues.Length == 0)
                {
                    return string.Empty;
                }

                return property.StringValues[0];
            }

            set => this.SetProperty(this.loadBalanceInfoKey, value, AssetPropertyType.String);
        }

        /// <summary>
        /// Copied to RdpSettings.MinInputSendInterval; 0 when unset.
        /// </summary>
        public int MinimalInputSendInterval
        {
            get
            {
                var property = this.GetProperty(this.minimalInputSendIntervalKey);

                if (property == null || property.IntegerValues.Length == 0)
                {
                    return 0;
                }

                return (int)property.IntegerValues[0];
            }

            set => this.SetProperty(this.minimalInputSendIntervalKey, value, AssetPropertyType.Integer);
        }

        /// <summary>
        /// Copied to RdpSettings.EnableNetworkLevelAuthentication in ToLauncherModel.
        /// </summary>
        public bool NetworkLevelAuthentication
        {
            get
            {
                var property = this.GetProperty(this.networkLevelAuthenticationKey);

                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }

            set => this.SetProperty(this.networkLevelAuthenticationKey, value, AssetPropertyType.Boolean);
        }

        /// <summary>
        /// Read directly in HandlePerformanceFlags: true adds PersistentBitmAcaching.
        /// </summary>
        public bool PersistentBitmapCaching
        {
            get
            {
                var property = this.GetProperty(this.persistentBitmapCachingKey);

                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }

            set => this.SetProperty(this.persistentBitmapCachingKey, value, AssetPropertyType.Boolean);
        }

        public bool PingForGateway
        {
            get
            {
                var property = this.GetProperty(this.pingForGatewayKey);

                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }

            set => this.SetProperty(this.pingForGatewayKey, value, AssetPropertyType.Boolean);
        }

        /// <summary>
        /// The only integer property with a nonzero fallback.
        /// </summary>
        public int Port
        {
            get
            {
                var property = this.GetProperty(this.portKey);

                if (property == null || property.IntegerValues.Length == 0)
                {
                    // 3389 is the well-known RDP port. An entry without a stored port still yields
                    // a usable RdpSettings.Port.
                    return 3389;
                }

                return (int)property.IntegerValues[0];
            }

            set => this.SetProperty(this.portKey, value, AssetPropertyType.Integer);
        }

        public bool PromptCredentialOnce
        {
            get
            {
                var property = this.GetProperty(this.promptCredentialOnceKey);

                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }

            set => this.SetProperty(this.promptCredentialOnceKey, value, AssetPropertyType.Boolean);
        }

        public bool PublicMode
        {
            get
            {
                var property = this.GetProperty(this.publicModeKey);

                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }

            set => this.SetProperty(this.publicModeKey, value, AssetPropertyType.Boolean);
        }

        /// <summary>
        /// Chooses the connection flavour. ToLauncherModel compares it with RDPType.Azure to decide
        /// whether the Azure fields are copied.
        /// </summary>
        public RDPType RdpType
        {
            get
            {
                var property = this.GetProperty(this.rdpTypeKey);

                if (property == null || property.IntegerValues.Length == 0)
                {
                    // Unset entries are treated as Normal, so the Azure fields are left out of the
                    // settings.
                    return RDPType.Normal;
                }

                return (RDPType)property.IntegerValues[0];
            }

            set => this.SetProperty(this.rdpTypeKey, value, (AssetPropertyType)0x190302);
        }

        public bool RestrictedAdminMode
        {
            get
            {
                var property = this.GetProperty(this.restrictedAdminModeKey);

                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }

            set => this.SetProperty(this.restrictedAdminModeKey, value, AssetPropertyType.Boolean);
        }

        /// <summary>
        /// Enum-valued with a fallback of C15Bits when nothing is stored.
        /// </summary>
        public ScreenColor ScreenColor
        {
            get
            {
                var property = this.GetProperty(this.screenColorKey);

                if (property == null || property.IntegerValues.Length == 0)
                {
                    return ScreenColor.C15Bits;
                }

                return (ScreenColor)property.IntegerValues[0];
            }

            set => this.SetProperty(this.screenColorKey, value, (AssetPropertyType)0x180302);
        }

        /// <summary>
        /// Drives the switch in GetScreenSizeMode. The fallback ScreenSize.Default leads to
        /// ScreenSizeMode.Default there.
        /// </summary>
        public ScreenSize ScreenSize
        {
            get
            {
                var property = this.GetProperty(this.screenSizeKey);

                if (property == null || property.IntegerValues.Length == 0)
                {
                    return ScreenSize.Default;
                }

                // As with the other enum properties, the stored number is cast without a range
                // check. A value matching no case in GetScreenSizeMode ends in
                // ScreenSizeMode.Custom.
                return (ScreenSize)property.IntegerValues[0];
            }

            set => this.SetProperty(this.screenSizeKey, value, (AssetPropertyType)0x160302);
        }

        /// <summary>
        /// Enum-valued with a fallback of RDPScreenSizingMode.Default.
        /// </summary>
        public RDPScreenSizingMode ScreenSizingMode
        {
            get
            {
                var property = this.GetProperty(this.screenSizingModeKey);

                if (property == null || property.IntegerValues.Length == 0)
                {
                    return RDPScreenSizingMode.Default;
                }

                return (RDPScreenSizingMode)property.IntegerValues[0];
            }

            set => this.SetProperty(this.screenSizingModeKey, value, (AssetPropertyType)0x170302);
        }

        /// <summary>
        /// Read inverted in HandlePerformanceFlags: false or unset adds NoFullWindowDrag.
        /// </summary>
        public bool ShowContentWhileDragging
        {
            get
            {
                var property = this.GetProperty(this.showContentWhileDraggingKey);

                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }

            set => this.SetProperty(this.showContentWhileDraggingKey, value, AssetPropertyType.Boolean);
        }

        /// <summary>
        /// Enum-valued with a fallback of BringToThisComputer.
        /// </summary>
        public SoundHook SoundHook
        {
            get
            {
                var property = this.GetProperty(this.soundHookKey);

                if (property == null || property.IntegerValues.Length == 0)
                {
                    return SoundHook.BringToThisComputer;
                }

                return (SoundHook)property.IntegerValues[0];
            }

            set => this.SetProperty(this.soundHookKey, value, (AssetPropertyType)0x130302);
        }

        public bool UsesClipboard
        {
            get
            {
                var property = this.GetProperty(this.usesClipboardKey);

                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }

            set => this.SetProperty(this.usesClipboardKey, value, AssetPropertyType.Boolean);
        }

        public bool UsesDevices
        {
            get
            {
                var property = this.GetProperty(this.usesDevicesKey);

                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }

            set => this.SetProperty(this.usesDevicesKey, value, AssetPropertyType.Boolean);
        }

        public bool UsesHardDrives
        {
            get
            {
                var property = this.GetProperty(this.usesHardDrivesKey);

                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }

            set => this.SetProperty(this.usesHardDrivesKey, value, AssetPropertyType.Boolean);
        }

        /// <summary>
        /// Copied to RdpSettings.UsesPrinter in ToLauncherModel.
        /// </summary>
        public bool UsesPrinters
        {
            get
            {
                var property = this.GetProperty(this.usesPrintersKey);

                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }

            set => this.SetProperty(this.usesPrintersKey, value, AssetPropertyType.Boolean);
        }

        public bool UsesSerialPorts
        {
            get
            {
                var property = this.GetProperty(this.usesSerialPortsKey);

                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }

            set => this.SetProperty(this.usesSerialPortsKey, value, AssetPropertyType.Boolean);
        }

        public bool UsesSmartDevices
        {
            get
            {
                var property = this.GetProperty(this.usesSmartDevicesKey);

                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }

            set => this.SetProperty(this.usesSmartDevicesKey, value, AssetPropertyType.Boolean);
        }

        /// <summary>
        /// Read inverted in HandlePerformanceFlags: false or unset adds NoVisualStyles, the last
        /// flag considered there.
        /// </summary>
        public bool VisualStyles
        {
            get
            {
                var property = this.GetProperty(this.visualStylesKey);

                return property != null && property.BooleanValues.Length != 0 && property.BooleanValues[0];
            }

            set => this.SetProperty(this.visualStylesKey, value, AssetPropertyType.Boolean);
        }

        /// <summary>
        /// Builds the launcher's RdpSettings from this entry. Every value comes through the
        /// property getters, so each getter's default applies whenever the entry lacks that
        /// property.
        /// </summary>
        public override SessionSettings ToLauncherModel()
        {
            // Credentials comes from the base class. Its password, like the gateway password, is
            // passed through SecureStringHelper.FromString, while the user name and domain are
            // copied as they are. The remaining assignments map properties one to one, with
            // AdminMode going to ConsoleMode.
            var settings = new RdpSettings()
            {
                Username = Credentials.Username,
                Password = SecureStringHelper.FromString(Credentials.Password),
                Domain = Credentials.Domain,
                ConsoleMode = AdminMode,
                EnableCredSSPSuport = EnableCredSSPSupport,
                EnableNetworkLevelAuthentication = NetworkLevelAuthentication,
                GatewayDomain = GatewayDomain,
                GatewayHostname = GatewayHostname,
                GatewayPassword = SecureStringHelper.FromString(GatewayPassword),
                GatewayUsername = GatewayUsername,
                Hostname = Hostname,
                Port = Port,
                PerformanceFlags = this.HandlePerformanceFlags(),
                UsesDevices = UsesDevices,
                UsesPrinter = UsesPrinters,
                UsesSerialPorts = UsesSerialPorts,
                UsesSmartDevices = UsesSmartDevices,
                AllowBackgroundInput = AllowBackroundInput,
                AutoReconnection = AutoReconnection,
                BandWithAutoDetect = BandwidthAutoDetect,
                BarPinned = BarPinned,
                EnableSuperPan = EnableSuperPan,
                GatewayBypassLocal = Gatewaybypasslocal,
                KeepAliveInterval = KeepAliveInternal,
                KeyboardLayoutStr = KeyboardLayout,
                LoadBalanceInfo = LoadBalanceInfo,
                MinInputSendInterval = MinimalInputSendInterval,
                PublicMode = PublicMode,
                RestrictedAdminMode = RestrictedAdminMode,
                Compression = Compression,
                DisplayConnectionBar = DisplayConnectionBar,
            };

            // GetScreenSizeMode returns the mode and fills width and height through out
            // parameters. It therefore runs once after the initializer, and all three settings
            // come from that single call.
            settings.ScreenSizeMode = GetScreenSizeMode(out int width, out int height);
            settings.Width = width;
            settings.Height = height;

            // The Azure instance and role name are set only for the Azure type. For other types
            // the settings keep whatever their own initial values are.
            if (RdpType == RDPType.Azure)
            {
                settings.AzureInstanceID = AzureInstanceID;
                settings.AzureRoleName = AzureRoleName;
            }

            return settings;
        }

        /// <summary>
        /// Maps the stored ScreenSize to a launcher ScreenSizeMode and supplies the width and
        /// height to pair with it.
        /// </summary>
        private ScreenSizeMode GetScreenSizeMode(out int width, out int height)
        {
            // Width and height start as the stored custom values, 0 when unset. Only the
            // fixed-resolution cases overwrite them, so every other path returns the custom
            // numbers alongside its mode.
            width = CustomWidth;
            height = CustomHeight;

            // The ScreenSize getter runs again for each read, here and in the ToString call below.
            // Each read returns the same stored value, or Default when none exists.
            switch (ScreenSize)
            {
                // These early returns skip the regex and leave width and height at CustomWidth and
                // CustomHeight.
                case ScreenSize.Default:
                case ScreenSize.CurrentWorkAreaSize:
                    return ScreenSizeMode.Default;

                case ScreenSize.FullScreen:
                    return ScreenSizeMode.FullScreen;

                // CurrentScreenSize maps to the launcher's FullScreenAllScreens mode, not to
                // FullScreen.
                case ScreenSize.CurrentScreenSize:
                    return ScreenSizeMode.FullScreenAllScreens;

                // Every member name listed here follows the R<width>x<height> pattern that the
                // regex relies on. A member added to this list must keep that naming: otherwise
                // the match fails, the group values are empty, and int.Parse throws a
                // FormatException.
                case ScreenSize.R640x480:
                case ScreenSize.R800x600:
                case ScreenSize.R1024x768:
                case ScreenSize.R1152x864:
                case ScreenSize.R1280x800:
                case ScreenSize.R1280x1024:
                case ScreenSize.R1440x900:
                case ScreenSize.R1400x1050:
                case ScreenSize.R1600x1024:
                case ScreenSize.R1600x1200:
                case ScreenSize.R1600x1280:
                case ScreenSize.R1680x1050:
                case ScreenSize.R1900x1200:
                case ScreenSize.R1920x1200:
                case ScreenSize.R2048x1536:
                case ScreenSize.R2560x2048:
                case ScreenSize.R3200x2400:
                case ScreenSize.R3840x2400:

                    // Example: ScreenSize.R1024x768 gives the name "R1024x768", group 1 "1024" and
                    // group 2 "768", so width becomes 1024 and height 768.
                    var match = screenSizeRegex.Match(this.ScreenSize.ToString());

                    width = int.Parse(match.Groups[1].Value);
                    height = int.Parse(match.Groups[2].Value);

                    // The break falls through to the Custom return, so a fixed resolution is
                    // reported as a custom size with its parsed dimensions.
                    break;
            }

            // Reached by the fixed resolutions after the break, and by any ScreenSize value not
            // named in the switch. In the second case width and height remain CustomWidth and
            // CustomHeight.
            return ScreenSizeMode.Custom;
        }

        /// <summary>
        /// Combines seven display settings into one RdpPerformanceFlags value. FontSmoothing,
        /// DesktopComposition and PersistentBitmapCaching add their flag when true. Animations,
        /// DesktopBackground, ShowContentWhileDragging and VisualStyles add their No… flag when
        /// false.
        /// </summary>
        private RdpPerformanceFlags HandlePerformanceFlags()
        {
            // Starts empty, so the value returned is exactly the set of flags chosen by the checks
            // below.
            RdpPerformanceFlags flags = 0;

            if (FontSmoothing)
            {
                // Plain assignment is enough here because flags is still zero at this point.
                flags = RdpPerformanceFlags.FontSmoothing;
            }

            if (DesktopComposition)
            {
                // When flags is nonzero the conditional gives flags | X, and when it is zero it
                // gives X. Both equal flags | X, so the result is the bitwise OR of all chosen
                // flags, whatever order the checks run in.
                flags = flags != 0 ? flags | RdpPerformanceFlags.DesktopComposition : RdpPerformanceFlags.DesktopComposition;
            }

            // Because missing booleans read as false, an entry that never stored Animations gets
            // NoAnimations.
            if (!Animations)
            {
                flags = flags != 0 ? flags | RdpPerformanceFlags.NoAnimations : RdpPerformanceFlags.NoAnimations;
            }

            if (!DesktopBackground)
            {
                flags = flags != 0 ? flags | RdpPerformanceFlags.NoDesktopBackground : RdpPerformanceFlags.NoDesktopBackground;
            }

            if (!ShowContentWhileDragging)
            {
                flags = flags != 0 ? flags | RdpPerformanceFlags.NoFullWindowDrag : RdpPerformanceFlags.NoFullWindowDrag;
            }

            // One of the three settings that add a flag when true rather than when false.
            if (PersistentBitmapCaching)
            {
                flags = flags != 0 ? flags | RdpPerformanceFlags.PersistentBitmAcaching : RdpPerformanceFlags.PersistentBitmAcaching;
            }

            if (!VisualStyles)
            {
                flags = flags != 0 ? flags | RdpPerformanceFlags.NoVisualStyles : RdpPerformanceFlags.NoVisualStyles;
            }

            // Example: with none of the seven properties stored, all read false. The result is
            // NoAnimations | NoDesktopBackground | NoFullWindowDrag | NoVisualStyles, with no
            // FontSmoothing, DesktopComposition or PersistentBitmAcaching.
            return flags;
        }
    }
}
