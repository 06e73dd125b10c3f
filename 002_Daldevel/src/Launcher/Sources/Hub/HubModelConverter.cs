/*
 * Turns a stored Connection entry into the launcher API's session settings object for its
 * connection type, so that a session can be opened from it. ConvertSettings picks a per-type
 * converter by ConnectionType. Each converter copies fields from the matching sub-object of the
 * connection, fills in a default port when the stored port is 0, and maps enums through small
 * switch helpers. Secrets are resolved one at a time through DecryptSensitive, which asks the
 * current HubWebSource to resolve a stored value for the given vault and wraps the result in a
 * SecureString. After the type-specific step, ConvertSettings stamps the connection name and, for
 * size-aware settings, applies the stored screen size.
 */
using System;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using Daldevel.Launcher.Api;
using Daldevel.Launcher.Managers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.Utils;
using ApiModels = Daldevel.Launcher.Api;

namespace Daldevel.Launcher.Sources.Hub
{
    /// <summary>
    /// Holds no state apart from the cached singleton. Every converter reads only its arguments and
    /// the current web source, so the shared Instance serves every conversion.
    /// </summary>
    public class HubModelConverter
    {
        /// <summary>
        /// Backing field for Instance. It stays null until the first read of Instance creates the
        /// object, and nothing in this class resets it afterwards.
        /// </summary>
        private static HubModelConverter instance;
        public static HubModelConverter Instance
        {
            get
            {
                // Lazy creation: the first caller builds the converter, and every later caller
                // receives that same cached object.
                if (instance == null)
                {
                    instance = new HubModelConverter();
                }
                return instance;
            }
        }

        /// <summary>
        /// Entry point. When credConnection is not null, it supplies the main password in place of
        /// the connection's own field, and for RDP it can also supply the user name and domain.
        /// vaultId is passed through to every secret lookup. Each converter awaits its lookups in
        /// sequence and lets exceptions propagate, so the returned task faults as soon as any
        /// lookup fails.
        /// </summary>
        public async Task<ApiModels.SessionSettings> ConvertSettings(Connection connection, Connection credConnection, Guid vaultId)
        {
            SessionSettings response;

            // Dispatches on the stored connection type to exactly one converter. The converter's
            // result is held as the base SessionSettings, so the shared steps after the switch
            // work on any type.
            switch (connection.ConnectionType)
            {
                // AMT reads its host from the VNC block but most other values from the Intel
                // block, as described on ConvertAmtSettings.
                case ConnectionType.AMT:
                    response = await ConvertAmtSettings(connection, credConnection, vaultId);
                    break;
                case ConnectionType.AppleRemoteDesktop:
                    response = await ConvertArdSettings(connection, credConnection, vaultId);
                    break;
                case ConnectionType.CmdLine:
                    response = await ConvertCommandLineSettings(connection, credConnection, vaultId);
                    break;
                case ConnectionType.FTP:
                    response = await ConvertFtpSettings(connection, credConnection, vaultId);
                    break;
                case ConnectionType.GenericProxy:
                    response = await ConvertProxyTunnelSettings(connection, credConnection, vaultId);
                    break;
                // RDPConfigured and RemoteDesktop fall through to the same RDP converter, so both
                // produce identical RdpSettings for the same stored fields.
                case ConnectionType.RDPConfigured:
                case ConnectionType.RemoteDesktop:
                    response = await ConvertRdpSettings(connection, credConnection, vaultId);
                    break;
                case ConnectionType.SCP:
                    response = await ConvertScpSettings(connection, credConnection, vaultId);
                    break;
                case ConnectionType.SFTP:
                    response = await ConvertSftpSettings(connection, credConnection, vaultId);
                    break;
                // SSHTunnel, SSHShell and SSHProxy go to three separate converters that share one
                // Terminal-block mapping and differ only in the result type.
                case ConnectionType.SSHTunnel:
                    response = await ConvertSshPortForwardSettings(connection, credConnection, vaultId);
                    break;
                case ConnectionType.SSHShell:
                    response = await ConvertSshSettings(connection, credConnection, vaultId);
                    break;
                case ConnectionType.SSHProxy:
                    response = await ConvertSshTunnelSettings(connection, credConnection, vaultId);
                    break;
                case ConnectionType.TeamViewer:
                    response = await ConvertTeamViewerSettings(connection, credConnection, vaultId);
                    break;
                case ConnectionType.Telnet:
                    response = await ConvertTelnetSettings(connection, credConnection, vaultId);
                    break;
                // TFTP is the one branch whose converter finishes without any secret lookup.
                case ConnectionType.TFTP:
                    response = await ConvertTftpSettings(connection, credConnection, vaultId);
                    break;
                case ConnectionType.VMRC:
                    response = await ConvertVmrcSettings(connection, credConnection, vaultId);
                    break;
                // Only VNCConfigured is routed to the VNC converter here.
                case ConnectionType.VNCConfigured:
                    response = await ConvertVncSettings(connection, credConnection, vaultId);
                    break;
                case ConnectionType.Wayk:
                    response = await ConvertWaykSettings(connection, credConnection, vaultId);
                    break;
                case ConnectionType.WebBrowser:
                    response = await ConvertWebBrowserSettings(connection, credConnection, vaultId);
                    break;
                case ConnectionType.WebDav:
                    response = await ConvertWebDavSettings(connection, credConnection, vaultId);
                    break;
                // Any connection type without a case lands here. The call throws
                // NotImplementedException, so a new connection type needs both a case and a
                // converter before it can be converted.
                default:
                    throw new NotImplementedException();
            }

            // The name is set once here, after the switch, so individual converters do not copy
            // it. Any Name a converter assigned would be overwritten by this line.
            response.Name = connection.Name;

            // Only result types that implement ISizeSettings receive a screen size. This step runs
            // after the converter, so for a type that implements the interface, a preset size
            // overwrites any Width and Height the converter already set, such as the RDP
            // converter's custom size. MatchClientSize, Span, Fullscreen and unrecognised sizes
            // change only the mode.
            if (response is ISizeSettings sizeSettings)
            {
                SetScreenSize(connection, sizeSettings);
            }

            // The concrete settings object is returned under the base type. Callers that need
            // type-specific members have to test or cast it.
            return response;
        }

        /// <summary>
        /// Resolves one stored secret in the context of the connection that owns it. That is why
        /// credential-entry passwords are resolved with credConnection and every other secret with
        /// connection. If the current web source is not a HubWebSource, the as-cast gives null and
        /// the call throws NullReferenceException before any lookup is made.
        /// </summary>
        private async Task<SecureString> DecryptSensitive(Connection connection, Guid vaultId, string value)
        {
            // The resolved plain string is handed straight to SecureStringHelper.FromString. The
            // caller only ever sees the SecureString form.
            return SecureStringHelper.FromString(await (LauncherApp.Current.Get<WebSourceManager>().CurrentWebSource as HubWebSource)
                .ResolveSensitiveData(connection, vaultId, value));
        }

        /// <summary>
        /// Maps the stored ScreenSize preset onto the settings object. Each fixed-resolution preset
        /// sets Custom mode plus an explicit width and height; for example, C1024x768 gives Custom
        /// at 1024 by 768. Fullscreen and Span set only the mode.
        /// </summary>
        private void SetScreenSize(Connection connection, ISizeSettings settings)
        {
            switch (connection.ScreenSize)
            {
                // Fullscreen changes only the mode and leaves Width and Height untouched.
                case ScreenSize.Fullscreen:
                    settings.ScreenSizeMode = ApiModels.ScreenSizeMode.Fullscreen;
                    break;
                // From here on, every fixed preset follows the same pattern: Custom mode plus
                // hard-coded width and height values.
                case ScreenSize.C640x480:
                    settings.ScreenSizeMode = ApiModels.ScreenSizeMode.Custom;
                    settings.Width = 640;
                    settings.Height = 480;
                    break;
                case ScreenSize.C800x600:
                    settings.ScreenSizeMode = ApiModels.ScreenSizeMode.Custom;
                    settings.Width = 800;
                    settings.Height = 600;
                    break;
                case ScreenSize.C1024x768:
                    settings.ScreenSizeMode = ApiModels.ScreenSizeMode.Custom;
                    settings.Width = 1024;
                    settings.Height = 768;
                    break;
                case ScreenSize.C1152x864:
                    settings.ScreenSizeMode = ApiModels.ScreenSizeMode.Custom;
                    settings.Width = 1152;
                    settings.Height = 864;
                    break;
                case ScreenSize.C1280x800:
                    settings.ScreenSizeMode = ApiModels.ScreenSizeMode.Custom;
                    settings.Width = 1280;
                    settings.Height = 800;
                    break;
                case ScreenSize.C1285x1024:
                    settings.ScreenSizeMode = ApiModels.ScreenSizeMode.Custom;
                    settings.Width = 1280;
                    settings.Height = 1024;
                    break;
                case ScreenSize.C1440x900:
                    settings.ScreenSizeMode = ApiModels.ScreenSizeMode.Custom;
                    settings.Width = 1440;
                    settings.Height = 900;
                    break;
                case ScreenSize.C1400x1050:
                    settings.ScreenSizeMode = ApiModels.ScreenSizeMode.Custom;
                    settings.Width = 1400;
                    settings.Height = 1050;
                    break;
                case ScreenSize.C1600x1024:
                    settings.ScreenSizeMode = ApiModels.ScreenSizeMode.Custom;
                    settings.Width = 1600;
                    settings.Height = 1024;
                    break;
                case ScreenSize.C1600x1200:
                    settings.ScreenSizeMode = ApiModels.ScreenSizeMode.Custom;
                    settings.Width = 1600;
                    settings.Height = 1200;
                    break;
                case ScreenSize.C1600x1280:
                    settings.ScreenSizeMode = ApiModels.ScreenSizeMode.Custom;
                    settings.Width = 1600;
                    settings.Height = 1280;
                    break;
                case ScreenSize.C1680x1050:
                    settings.ScreenSizeMode = ApiModels.ScreenSizeMode.Custom;
                    settings.Width = 1680;
                    settings.Height = 1050;
                    break;
                case ScreenSize.C1900x1200:
                    settings.ScreenSizeMode = ApiModels.ScreenSizeMode.Custom;
                    settings.Width = 1900;
                    settings.Height = 1200;
                    break;
                case ScreenSize.C1920x1080:
                    settings.ScreenSizeMode = ApiModels.ScreenSizeMode.Custom;
                    settings.Width = 1920;
                    settings.Height = 1080;
                    break;
                case ScreenSize.C1920x1200:
                    settings.ScreenSizeMode = ApiModels.ScreenSizeMode.Custom;
                    settings.Width = 1920;
                    settings.Height = 1200;
                    break;
                case ScreenSize.C2048x1536:
                    settings.ScreenSizeMode = ApiModels.ScreenSizeMode.Custom;
                    settings.Width = 2048;
                    settings.Height = 1536;
                    break;
                case ScreenSize.C2560x2048:
                    settings.ScreenSizeMode = ApiModels.ScreenSizeMode.Custom;
                    settings.Width = 2560;
                    settings.Height = 2048;
                    break;
                case ScreenSize.C3200x2400:
                    settings.ScreenSizeMode = ApiModels.ScreenSizeMode.Custom;
                    settings.Width = 3200;
                    settings.Height = 2400;
                    break;
                case ScreenSize.C3840x2400:
                    settings.ScreenSizeMode = ApiModels.ScreenSizeMode.Custom;
                    settings.Width = 3840;
                    settings.Height = 2400;
                    break;
                // MatchClientSize gives Custom mode without dimensions, so Width and Height keep
                // whatever values they already had.
                case ScreenSize.MatchClientSize:
                    settings.ScreenSizeMode = ApiModels.ScreenSizeMode.Custom;
                    break;
                // Span sets only the mode, like Fullscreen.
                case ScreenSize.Span:
                    settings.ScreenSizeMode = ApiModels.ScreenSizeMode.Span;
                    break;
                // This catch-all covers every ScreenSize value not listed above. It sets
                // FixedWindowed and leaves Width and Height unchanged.
                default:
                    settings.ScreenSizeMode = ApiModels.ScreenSizeMode.FixedWindowed;
                    break;
            }
        }

        /// <summary>
        /// Builds AMT settings from a mix of sub-objects. The host and proxy host come from the VNC
        /// block, while port, user name, encoding and view-only come from the Intel block. The
        /// password is taken from credConnection's credentials when one is given, otherwise from
        /// the Intel block's stored password. The authentication type is mapped through
        /// ConvertAuthType, whose fallback is MSLogonII.
        /// </summary>
        private async Task<ApiModels.AmtSettings> ConvertAmtSettings(Connection connection, Connection credConnection, Guid vaultId)
        {
            // The port is copied as stored, with no fallback, so a stored 0 stays 0 here, unlike
            // in the VNC and ARD converters. The initializer makes one secret lookup.
            return new ApiModels.AmtSettings
            {
                Hostname = connection.VNC.Host,
                Port = connection.Intel.Port,
                Username = connection.Intel.Username,
                Password = credConnection != null ? await this.DecryptSensitive(credConnection, vaultId, credConnection.Credentials.SafePassword) : await this.DecryptSensitive(connection, vaultId, connection.Intel.SafePassword),
                PromptForPassword = connection.PromptCredentials,
                AuthenticationType = ConvertAuthType(connection.VNC?.AuthentificationType ?? Daldevel.RemoteDesktopManager.VNCAuthentificationType.MSLogonII),
                Encoding = connection.Intel.PreferredEncoding,
                ProxyHost = connection.VNC?.ProxyHost,
                ViewOnly = connection.Intel.ViewOnly,
            };
        }

        /// <summary>
        /// Apple Remote Desktop settings come entirely from the VNC block. A stored port of 0 is
        /// treated as unset and becomes 5900, while any other value, such as 5901, is kept. The
        /// user name is the VNC block's MsUser. The password follows the credConnection-first rule.
        /// </summary>
        private async Task<ApiModels.ArdSettings> ConvertArdSettings(Connection connection, Connection credConnection, Guid vaultId)
        {
            // Encoding and authentication type go through the ARD-specific helpers rather than the
            // VNC ones. The session request type and view-only flag are copied unchanged.
            return new ApiModels.ArdSettings
            {
                Hostname = connection.VNC.Host,
                Port = connection.VNC.Port == 0 ? 5900 : connection.VNC.Port,
                Username = connection.VNC.MsUser,
                Password = credConnection != null ? await this.DecryptSensitive(credConnection, vaultId, credConnection.Credentials.SafePassword) : await this.DecryptSensitive(connection, vaultId, connection.VNC.SafePassword),
                PromptForPassword = connection.PromptCredentials,
                Encoding = ConvertArdEncoding(connection.VNC.PreferredEncoding),
                SessionRequestType = connection.VNC.ARDSessionSelectRequestType,
                AuthenticationType = ConvertArdAuthType(connection.VNC.AuthentificationType),
                ViewOnly = connection.VNC.ViewOnly,
            };
        }

        /// <summary>
        /// Copies the command-line block, the run-as settings and the five parameter slots one to
        /// one. The main password follows the credConnection-first rule, but RunAsPassword is
        /// always resolved from the connection's own Cmd block, whatever credConnection holds. Run,
        /// WorkingDirectory and the wait-for-exit flag come from top-level connection fields rather
        /// than the Cmd block.
        /// </summary>
        private async Task<ApiModels.CommandLineSettings> ConvertCommandLineSettings(Connection connection, Connection credConnection, Guid vaultId)
        {
            // RunAsPromptForCredentials is true only when the run-as credential ID string equals
            // Guid.Empty.ToString() exactly. The string comparison is ordinal, so a null ID or a
            // differently formatted GUID string gives false. The two secret lookups run one after
            // the other in the order written.
            return new ApiModels.CommandLineSettings
            {
                Domain = connection.Cmd.Domain,
                Password = credConnection != null ? await this.DecryptSensitive(credConnection, vaultId, credConnection.Credentials.SafePassword) : await this.DecryptSensitive(connection, vaultId, connection.Cmd.SafePassword),
                Username = connection.Cmd.UserName,
                CaptureOutputFilePath = connection.Cmd.CaptureOutputFilePath,
                CaptureOutputMode = connection.Cmd.CaptureOutputMode,
                CommandLineWaitForApplicationToExit = connection.CommandLineWaitForApplicationToExit,
                CredentialConnectionID = connection.RunAsConnection.CredentialConnectionID,
                CredentialSource = connection.RunAsConnection.CredentialSource,
                EmbeddedWaitTime = connection.Cmd.EmbeddedWaitTime,
                ExecutionMode = connection.Cmd.ExecutionMode,
                Host = connection.Cmd.Host,
                NetOnly = connection.Cmd.RunAsNetOnly,
                Parameter1DataType = connection.Cmd.Parameter1DataType,
                Parameter1DefaultValue = connection.Cmd.Parameter1DefaultValue,
                Parameter1Label = connection.Cmd.Parameter1Label,
                Parameter2DataType = connection.Cmd.Parameter2DataType,
                Parameter2DefaultValue = connection.Cmd.Parameter2DefaultValue,
                Parameter2Label = connection.Cmd.Parameter2Label,
                Parameter3DataType = connection.Cmd.Parameter3DataType,
                Parameter3DefaultValue = connection.Cmd.Parameter3DefaultValue,
                Parameter3Label = connection.Cmd.Parameter3Label,
                Parameter4DataType = connection.Cmd.Parameter4DataType,
                Parameter4DefaultValue = connection.Cmd.Parameter4DefaultValue,
                Parameter4Label = connection.Cmd.Parameter4Label,
                Parameter5DataType = connection.Cmd.Parameter5DataType,
                Parameter5DefaultValue = connection.Cmd.Parameter5DefaultValue,
                Parameter5Label = connection.Cmd.Parameter5Label,
                PrivateVaultSearchString = connection.CredentialPrivateVaultSearchString,
                ProcessName = connection.Cmd.ProcessName,
                Run = connection.CommandLine,
                Run64BitsMode = connection.Cmd.Run64BitsMode,
                RunAsAdministrator = connection.Cmd.RunAsAdministrator,
                RunAsDomain = connection.Cmd.RunAsDomain,
                RunAsPromptForCredentials = connection.RunAsConnection.CredentialConnectionID == Guid.Empty.ToString(),
                RunAsUserName = connection.Cmd.RunAsUsername,
                RunAsPassword = await this.DecryptSensitive(connection, vaultId, connection.Cmd.SafeRunAsPassword),
                UseDefaultWorkingDirectory = connection.Cmd.UseDefaultWorkingDirectory,
                UseShellExecute = connection.Cmd.UseShellExecute,
                WorkingDirectory = connection.CommandLineWorkingDirectory,
            };
        }

        /// <summary>
        /// FTP settings come from the Ftp block. A port of 0 becomes 21, and a proxy port of 0
        /// becomes 3128. Only the main password can come from credConnection. The SSH-tunnel
        /// password, SSH key passphrase, SSH private key and proxy password are always resolved
        /// from the connection itself, so each call makes five secret lookups.
        /// </summary>
        private async Task<ApiModels.FtpSettings> ConvertFtpSettings(Connection connection, Connection credConnection, Guid vaultId)
        {
            // Hostname and Host both receive Ftp.Host, and Directory and StartingLocation both
            // receive Ftp.Directory, so the two members of each pair always agree. The SSH-tunnel
            // port is copied as stored, with no fallback.
            return new ApiModels.FtpSettings
            {
                Hostname = connection.Ftp.Host,
                Port = connection.Ftp.Port == 0 ? 21 : connection.Ftp.Port,
                Username = connection.Ftp.UserName,
                Password = credConnection != null ? await this.DecryptSensitive(credConnection, vaultId, credConnection.Credentials.SafePassword) : await this.DecryptSensitive(connection, vaultId, connection.Ftp.SafePassword),
                PromptForPassword = connection.PromptCredentials,
                UseOverSsh = connection.Ftp.UseFtpOverSsh,
                HostOverSsh = connection.Ftp.FtpSshHost,
                PortOverSsh = connection.Ftp.FtpSshPort,
                UsernameOverSsh = connection.Ftp.FtpSshUserName,
                PasswordOverSsh = await this.DecryptSensitive(connection, vaultId, connection.Ftp.FtpSshPassword),
                PrivateKeyTypeOverSsh = connection.Ftp.PrivateKeyType,
                PrivateKeyPassphraseOverSsh = await this.DecryptSensitive(connection, vaultId, connection.Ftp.PrivateKeyPassPhrase),
                PromptForPassPhraseOverSsh = connection.Ftp.PrivateKeyPromptForPassPhrase,
                PromptForPasswordOverSsh = connection.Ftp.PrivateKeyPromptForPassPhrase,
                PrivateKeyDataOverSsh = await this.DecryptSensitive(connection, vaultId, connection.Ftp.SafePrivateKeyData),
                UseSshAuthenticationAgent = connection.Ftp.UseSshAuthenticationAgent,
                ProxyType = connection.Ftp.ProxyType,
                CertificatePath = connection.Ftp.CertificatePath,
                ClearCommandChannel = connection.Ftp.ClearCommandChannel,
                CommandReplyLogEnabled = connection.Ftp.CommandReplyLogEnabled,
                Directory = connection.Ftp.Directory,
                Host = connection.Ftp.Host,
                LocalPath = connection.Ftp.LocalPath,
                LogPath = connection.Ftp.LogPath,
                LogToFile = connection.Ftp.LogToFile,
                PassiveMode = connection.Ftp.PassiveMode,
                ProxyBypassOnLocal = connection.Ftp.ProxyBypassOnLocal,
                ProxyDomain = connection.Ftp.ProxyDomain,
                ProxyPasswordItem = await this.DecryptSensitive(connection, vaultId, connection.Ftp.SafeProxyPassword),
                ProxyPort = connection.Ftp.ProxyPort == 0 ? 3128 : connection.Ftp.ProxyPort,
                ProxyUrl = connection.Ftp.ProxyUrl,
                ProxyUserName = connection.Ftp.ProxyUserName,
                SecureTransfers = connection.Ftp.SecureTransfers,
                SecurityType = connection.Ftp.SecurityType,
                ShowFilesInTreeView = connection.Ftp.ShowFilesInTreeView,
                ShowLocalFiles = connection.Ftp.ShowLocalFiles,
                SSL = connection.Ftp.SSL,
                StartingLocation = connection.Ftp.Directory,
                TLS = connection.Ftp.TLS,
                UseProxy = connection.Ftp.UseProxy,
                VerboseLevel = connection.Ftp.VerboseLevel,
            };
        }

        /// <summary>
        /// Builds generic proxy tunnel settings from the ProxyTunnel block. A port of 0 becomes 80.
        /// RemoteHost is filled from the block's ProxyHost. ProxyPort is copied unchanged with no
        /// default, unlike the 3128 fallback used by the FTP, SFTP and SSH converters.
        /// </summary>
        private async Task<ApiModels.ProxyTunnelSettings> ConvertProxyTunnelSettings(Connection connection, Connection credConnection, Guid vaultId)
        {
            // Local host and local port are copied as stored, including a 0 port. Only one secret
            // lookup is made here.
            return new ApiModels.ProxyTunnelSettings
            {
                Hostname = connection.ProxyTunnel.Host,
                Port = connection.ProxyTunnel.Port == 0 ? 80 : connection.ProxyTunnel.Port,
                Username = connection.ProxyTunnel.Username,
                Password = credConnection != null ? await this.DecryptSensitive(credConnection, vaultId, credConnection.Credentials.SafePassword) : await this.DecryptSensitive(connection, vaultId, connection.ProxyTunnel.SafePassword),
                PromptForPassword = connection.PromptCredentials,
                LocalHost = connection.ProxyTunnel.LocalHost,
                LocalPort = connection.ProxyTunnel.LocalPort,
                ProxyPort = connection.ProxyTunnel.ProxyPort,
                ProxyTunnelType = connection.ProxyTunnel.ProxyType,
                RemoteHost = connection.ProxyTunnel.ProxyHost,
            };
        }

        /// <summary>
        /// Builds RDP settings. Credentials are resolved before the object is built. User name and
        /// domain each fall back to the RDP block on their own, so a credential entry with a user
        /// name but a blank domain yields its user name together with the RDP block's domain.
        /// </summary>
        private async Task<ApiModels.RdpSettings> ConvertRdpSettings(Connection connection, Connection credConnection, Guid vaultId)
        {
            // The password comes from the credential entry when one is given, otherwise from the
            // RDP block. Each path resolves the secret with the connection that owns it.
            var password = credConnection != null ? await this.DecryptSensitive(credConnection, vaultId, credConnection.Credentials.SafePassword) : await this.DecryptSensitive(connection, vaultId, connection.RDP.SafePassword);
            // The null-conditional chain covers a missing credential entry or credentials object.
            // The fallback applies on null, empty or whitespace text; for example, a credential
            // user name of " " gives connection.RDP.UserName.
            var username = string.IsNullOrWhiteSpace(credConnection?.Credentials?.UserName) ? connection.RDP.UserName : credConnection.Credentials.UserName;
            // The same rule as for the user name, applied to the domain on its own.
            var domain = string.IsNullOrWhiteSpace(credConnection?.Credentials?.Domain) ? connection.RDP.Domain : credConnection.Credentials.Domain;

            // Hostname keeps the full host string, port included, while Port is parsed out of it
            // with 3389 as the fallback. For example, "srv01:3390" gives Hostname "srv01:3390" and
            // Port 3390, and "srv01" gives Port 3389. EnableCredSSPSuport is true unless the
            // stored value is explicitly False, so Default counts as enabled. The gateway password
            // is resolved from the connection.
            return new ApiModels.RdpSettings
            {
                Hostname = connection.Host,
                Username = username,
                Port = ExtractPort(connection.Host, 3389),
                Domain = domain,
                Password = password,
                PromptForPassword = connection.PromptCredentials,
                AllowBackgroundInput = connection.RDP.AllowBackgroundInput,
                AutoReconnection = connection.AutoReconnection,
                AzureInstanceID = connection.RDP.AzureInstanceID,
                AzureRoleName = connection.RDP.AzureRoleName,
                BandWithAutoDetect = connection.RDP.BandWidthAutoDetect,
                BarPinned = connection.RDP.BarPinned,
                CodecLevel = ConvertRdpCodecLevel(connection.RDP.FreeRDPCodecLevel),
                ColorDepth = connection.ScreenColor,
                Compression = connection.RDP.Compression,
                ConsoleMode = connection.Console,
                DisplayConnectionBar = connection.DisplayConnectionBar,
                EnableCredSSPSuport = connection.RDP.EnableCredSSPSupport != Daldevel.RemoteDesktopManager.DefaultBoolean.False,
                EnableNetworkLevelAuthentication = connection.RDP.NetworkLevelAuthentication,
                EnableSuperPan = connection.RDP.EnableSuperPan,
                EnableTLS = connection.RDP.TlsSecurity,
                GatewayBypassLocal = (connection.RDP.GatewayUsageMethod != Daldevel.RemoteDesktopManager.RDPGatewayUsageMethod.Never),
                GatewayCredentialsSource = connection.RDP.GatewayCredentialsSource,
                GatewayDomain = connection.RDP.GatewayDomain,
                GatewayHostname = connection.RDP.GatewayHostname,
                GatewayPassword = await this.DecryptSensitive(connection, vaultId, connection.RDP.GatewaySafePassword),
                GatewayProfileUsageMethod = connection.RDP.GatewayProfileUsageMethod,
                GatewayUsageMethod = connection.RDP.GatewayUsageMethod,
                GatewayUsername = connection.RDP.GatewayUserName,
                KeepAliveInterval = connection.RDP.KeepAliveInterval,
                KeyboardLayoutStr = connection.RDP.KeyboardLayoutStr,
                LoadBalanceInfo = connection.RDP.LoadBalanceInfo,
                MinInputSendInterval = connection.RDP.MinInputSendInterval,
                PerformanceFlags = ConvertPerformanceFlags(connection),
                PublicMode = connection.RDP.PublicMode,
                RedirectActiveX = connection.RDP.RedirectDirectX,
                RedirectAllDrives = connection.UsesHardDrives,
                RedirectClipboard = connection.UsesClipboard,
                RestrictedAdminMode = connection.RDP.RestrictedAdminMode,
                UsesDevices = connection.UsesDevices,
                UsesPrinter = connection.UsesPrinters,
                UsesSerialPorts = connection.UsesSerialPorts,
                UsesSmartDevices = connection.UsesSmartDevices,
                Height = connection.RDP.CustomHeight,
                Width = connection.RDP.CustomWidth,
            };
        }

        /// <summary>
        /// Builds SCP settings from mixed sources. Hostname, user name and domain come from
        /// top-level connection fields, while the port and everything else come from the Scp block.
        /// A port of 0 becomes 22. ProxyPort is copied as stored, with no fallback. The private
        /// key, its passphrase and the proxy password are always resolved from the connection.
        /// </summary>
        private async Task<ApiModels.ScpSettings> ConvertScpSettings(Connection connection, Connection credConnection, Guid vaultId)
        {
            // Host is Scp.Host and can differ from Hostname, which is connection.Host.
            // StartingLocation repeats Directory. Four secret lookups run in sequence: password,
            // key data, key passphrase and proxy password.
            return new ApiModels.ScpSettings
            {
                Hostname = connection.Host,
                Port = connection.Scp.Port == 0 ? 22 : connection.Scp.Port,
                Username = connection.HostUserName,
                Domain = connection.HostDomain,
                Password = credConnection != null ? await this.DecryptSensitive(credConnection, vaultId, credConnection.Credentials.SafePassword) : await this.DecryptSensitive(connection, vaultId, connection.Scp.SafePassword),
                PromptForPassword = connection.PromptCredentials,
                PrivateKeyData = await this.DecryptSensitive(connection, vaultId, connection.Scp.SafePrivateKeyData),
                PromtForPrivateKeyPassphrase = connection.Scp.PrivateKeyPromptForPassPhrase,
                PrivateKeyPassphrase = await this.DecryptSensitive(connection, vaultId, connection.Scp.SafePrivateKeyPassPhrase),
                PrivateKeyType = connection.Scp.PrivateKeyType,
                CertificatePath = connection.Scp.CertificatePath,
                ClearCommandChannel = connection.Scp.ClearCommandChannel,
                Directory = connection.Scp.Directory,
                Host = connection.Scp.Host,
                LocalPath = connection.Scp.LocalPath,
                LogPath = connection.Scp.LogPath,
                LogToFile = connection.Scp.LogToFile,
                PassiveMode = connection.Scp.PassiveMode,
                ProxyBypassOnLocal = connection.Scp.ProxyBypassOnLocal,
                ProxyDomain = connection.Scp.ProxyDomain,
                ProxyPasswordItem = await this.DecryptSensitive(connection, vaultId, connection.Scp.SafeProxyPassword),
                ProxyPort = connection.Scp.ProxyPort,
                ProxyUrl = connection.Scp.ProxyUrl,
                ProxyUserName = connection.Scp.ProxyUserName,
                SecureTransfers = connection.Scp.SecureTransfers,
                ShowHiddenFiles = connection.Scp.ShowHiddenFiles,
                ShowFilesInTreeView = connection.Scp.ShowFilesInTreeView,
                ShowLocalFiles = connection.Scp.ShowLocalFiles,
                StartingLocation = connection.Scp.Directory,
                UseProxy = connection.Scp.UseProxy,
                ProxyTunnelType = connection.Scp.ProxyType,
                UseSshAuthenticationAgent = connection.Scp.UseSshAuthenticationAgent,
                VerboseLevel = connection.Scp.VerboseLevel,
            };
        }

        /// <summary>
        /// Builds SFTP settings from the same Ftp block as the FTP converter, but a 0 port defaults
        /// to 22 instead of 21. Key data and passphrase come from the block's SafePrivateKeyData
        /// and SafePrivateKeyPassPhrase fields. The proxy port falls back to 3128 when it is 0. No
        /// SSH-tunnel fields are copied.
        /// </summary>
        private async Task<ApiModels.SftpSettings> ConvertSftpSettings(Connection connection, Connection credConnection, Guid vaultId)
        {
            // Four secret lookups run in order: password, key data, key passphrase and proxy
            // password. Hostname and Host both receive Ftp.Host.
            return new ApiModels.SftpSettings
            {
                Hostname = connection.Ftp.Host,
                Port = connection.Ftp.Port == 0 ? 22 : connection.Ftp.Port,
                Username = connection.Ftp.UserName,
                Password = credConnection != null ? await this.DecryptSensitive(credConnection, vaultId, credConnection.Credentials.SafePassword) : await this.DecryptSensitive(connection, vaultId, connection.Ftp.SafePassword),
                PromptForPassword = connection.PromptCredentials,
                PrivateKeyData = await this.DecryptSensitive(connection, vaultId, connection.Ftp.SafePrivateKeyData),
                PromtForPrivateKeyPassphrase = connection.Ftp.PrivateKeyPromptForPassPhrase,
                PrivateKeyPassphrase = await this.DecryptSensitive(connection, vaultId, connection.Ftp.SafePrivateKeyPassPhrase),
                PrivateKeyType = connection.Ftp.PrivateKeyType,
                ProxyType = connection.Ftp.ProxyType,
                CertificatePath = connection.Ftp.CertificatePath,
                ClearCommandChannel = connection.Ftp.ClearCommandChannel,
                CommandReplyLogEnabled = connection.Ftp.CommandReplyLogEnabled,
                Directory = connection.Ftp.Directory,
                Host = connection.Ftp.Host,
                LocalPath = connection.Ftp.LocalPath,
                LogPath = connection.Ftp.LogPath,
                LogToFile = connection.Ftp.LogToFile,
                PassiveMode = connection.Ftp.PassiveMode,
                ProxyBypassOnLocal = connection.Ftp.ProxyBypassOnLocal,
                ProxyDomain = connection.Ftp.ProxyDomain,
                ProxyPasswordItem = await this.DecryptSensitive(connection, vaultId, connection.Ftp.SafeProxyPassword),
                ProxyPort = connection.Ftp.ProxyPort == 0 ? 3128 : connection.Ftp.ProxyPort,
                ProxyUrl = connection.Ftp.ProxyUrl,
                ProxyUserName = connection.Ftp.ProxyUserName,
                SecureTransfers = connection.Ftp.SecureTransfers,
                ShowHiddenFiles = connection.Ftp.ShowHiddenFiles,
                ShowFilesInTreeView = connection.Ftp.ShowFilesInTreeView,
                ShowLocalFiles = connection.Ftp.ShowLocalFiles,
                SSL = connection.Ftp.SSL,
                StartingLocation = connection.Ftp.Directory,
                TLS = connection.Ftp.TLS,
                UseProxy = connection.Ftp.UseProxy,
                VerboseLevel = connection.Ftp.VerboseLevel,
            };
        }

        /// <summary>
        /// Builds SSH port-forward settings from the Terminal block. The field mapping matches
        /// ConvertSshSettings and ConvertSshTunnelSettings line for line; only the result type
        /// differs. Any change to one of the three has to be repeated in the other two to keep them
        /// in step.
        /// </summary>
        private async Task<ApiModels.SshPortForwardSettings> ConvertSshPortForwardSettings(Connection connection, Connection credConnection, Guid vaultId)
        {
            // Each stored port forward becomes an ApiModels.PortForward built positionally from
            // source, source port, destination, destination port and mode, collected with ToArray.
            // An empty list gives an empty array, and a null list makes Select throw
            // ArgumentNullException. ReturnToDirectory and the two Automatic values are mapped by
            // name, and every other value is cast by its number, so the paired enums must keep
            // matching numbers.
            return new ApiModels.SshPortForwardSettings
            {
                Hostname = connection.Terminal.Host,
                Port = connection.Terminal.HostPort == 0 ? 22 : connection.Terminal.HostPort,
                Username = connection.Terminal.Username,
                Password = credConnection != null ? await this.DecryptSensitive(credConnection, vaultId, credConnection.Credentials.SafePassword) : await this.DecryptSensitive(connection, vaultId, connection.Terminal.SafePassword),
                PromptForPassword = connection.PromptCredentials,
                PortForwards = connection.Terminal.PortForwards.Select(item => new ApiModels.PortForward(item.Source, item.SourcePort, item.Destination, item.DestinationPort, item.Mode)).ToArray(),
                AfterConnectMacroDelay = connection.Terminal.AfterConnectMacroDelay,
                AfterConnectMacroEnterAfterCommand = connection.Terminal.AfterConnectMacroEnterAfterCommand,
                AfterConnectMacros = connection.Terminal.AfterConnectMacros,
                AllowAgentForwarding = connection.Terminal.AllowAgentForwarding,
                BeforeDisconnectMacroDelay = connection.Terminal.BeforeDisconnectMacroDelay,
                BeforeDisconnectMacroEnterAfterCommand = connection.Terminal.BeforeDisconnectMacroEnterAfterCommand,
                BeforeDisconnectMacros = connection.Terminal.BeforeDisconnectMacros,
                DisconnectAction = connection.Terminal.DisconnectAction == Daldevel.RemoteDesktopManager.TerminalDisconnectAction.ReturnToDirectory ? ApiModels.TerminalDisconnectAction.Return : (ApiModels.TerminalDisconnectAction)connection.Terminal.DisconnectAction,
                EnableTCPKeepalives = connection.Terminal.EnableTCPKeepalives,
                HideOnConnect = connection.Terminal.HideOnConnect,
                NoShell = connection.Terminal.NoShell,
                PrivateKeyData = await this.DecryptSensitive(connection, vaultId, connection.Terminal.SafePrivateKeyData),
                PromtForPrivateKeyPassphrase = connection.Terminal.PrivateKeyPromptForPassPhrase,
                PrivateKeyPassphrase = await this.DecryptSensitive(connection, vaultId, connection.Terminal.SafePrivateKeyPassPhrase),
                PrivateKeyType = connection.Terminal.PrivateKeyType,
                ReconnectDelay = connection.Terminal.ReconnectDelay,
                SilentMode = connection.Terminal.SilentMode,
                TCPKeepaliveInterval = connection.Terminal.TCPKeepaliveInterval,
                UseAgent = connection.Terminal.TryAgent,
                X11AuthorityFile = connection.Terminal.X11AuthorityFilePath,
                X11Display = connection.Terminal.X11DisplayLocation,
                X11Forwarding = connection.Terminal.UseX11Forwarding,
                X11Protocol = connection.Terminal.X11Protocol == Daldevel.RemoteDesktopManager.X11AuthenticationProtocol.Automatic ? ApiModels.X11AuthenticationProtocol.Automatic : (ApiModels.X11AuthenticationProtocol)connection.Terminal.X11Protocol,
                UseOverSsh = connection.Terminal.UseSSHGateway,
                HostOverSsh = connection.Terminal.SSHGatewayHost,
                PortOverSsh = connection.Terminal.SSHGatewayPort,
                UsernameOverSsh = connection.Terminal.SSHGatewayUsername,
                PasswordOverSsh = await this.DecryptSensitive(connection, vaultId, connection.Terminal.SafeSSHGatewayPassword),
                AlwaysAskPasswordOverSsh = connection.Terminal.AlwaysAskForPassword,
                PrivateKeyTypeOverSsh = connection.Terminal.SSHGatewayPrivateKeyType,
                PrivateKeyPassphraseOverSsh = await this.DecryptSensitive(connection, vaultId, connection.Terminal.SafeSSHGatewayPrivateKeyPassPhrase),
                PromptForPassPhraseOverSsh = connection.Terminal.SSHGatewayPrivateKeyPromptForPassPhrase,
                PromptForPasswordOverSsh = connection.Terminal.SSHGatewayPromptForCredentials,
                PrivateKeyDataOverSsh = await this.DecryptSensitive(connection, vaultId, connection.Terminal.SSHGatewayPrivateKeyData),
                UseSshAuthenticationAgent = connection.Terminal.TryAgent,
                InternetProtocol = connection.Terminal.InternetProtocol == Daldevel.RemoteDesktopManager.InternetProtocol.Automatic ? ApiModels.TerminalInternetProtocol.Automatic : (ApiModels.TerminalInternetProtocol)connection.Terminal.InternetProtocol,
                ProxyHost = connection.Terminal.ProxyHost,
                ProxyPort = connection.Terminal.ProxyHostPort == 0 ? 3128 : connection.Terminal.ProxyHostPort,
                ProxyUsername = connection.Terminal.ProxyUsername,
                ProxyPassword = await this.DecryptSensitive(connection, vaultId, connection.Terminal.SafeProxyPassword),
                ProxyType = connection.Terminal.ProxyType,
                ProxyExclusion = connection.Terminal.ProxyExcludedHosts,
                ProxyIncludeLocal = connection.Terminal.ProxyLocalHostConnections,
                ProxyDnsLookup = connection.Terminal.ProxyDnsLookupType,
                ProxyConnectCommand = connection.Terminal.ProxyTelnetCommand,
                TcpKeepAlive = connection.Terminal.EnableTCPKeepalives,
                Verbose = connection.Terminal.VerboseLevel > 0,
                LogToFile = connection.Terminal.EnableLogging,
            };
        }

        /// <summary>
        /// Uses the same mapping as the port-forward converter. A 0 host port becomes 22 and a 0
        /// proxy port becomes 3128. Verbose is true for any verbose level above 0, so level 0 gives
        /// false and level 2 gives true.
        /// </summary>
        private async Task<ApiModels.SshSettings> ConvertSshSettings(Connection connection, Connection credConnection, Guid vaultId)
        {
            // TryAgent feeds both UseAgent and UseSshAuthenticationAgent, and EnableTCPKeepalives
            // feeds both EnableTCPKeepalives and TcpKeepAlive, so each pair always carries the
            // same value. Seven secrets are resolved in sequence: the first from credConnection
            // when one is given, and the rest, covering keys, gateway and proxy, always from the
            // connection.
            return new ApiModels.SshSettings
            {
                Hostname = connection.Terminal.Host,
                Port = connection.Terminal.HostPort == 0 ? 22 : connection.Terminal.HostPort,
                Username = connection.Terminal.Username,
                Password = credConnection != null ? await this.DecryptSensitive(credConnection, vaultId, credConnection.Credentials.SafePassword) : await this.DecryptSensitive(connection, vaultId, connection.Terminal.SafePassword),
                PromptForPassword = connection.PromptCredentials,
                PortForwards = connection.Terminal.PortForwards.Select(item => new ApiModels.PortForward(item.Source, item.SourcePort, item.Destination, item.DestinationPort, item.Mode)).ToArray(),
                AfterConnectMacroDelay = connection.Terminal.AfterConnectMacroDelay,
                AfterConnectMacroEnterAfterCommand = connection.Terminal.AfterConnectMacroEnterAfterCommand,
                AfterConnectMacros = connection.Terminal.AfterConnectMacros,
                AllowAgentForwarding = connection.Terminal.AllowAgentForwarding,
                BeforeDisconnectMacroDelay = connection.Terminal.BeforeDisconnectMacroDelay,
                BeforeDisconnectMacroEnterAfterCommand = connection.Terminal.BeforeDisconnectMacroEnterAfterCommand,
                BeforeDisconnectMacros = connection.Terminal.BeforeDisconnectMacros,
                DisconnectAction = connection.Terminal.DisconnectAction == Daldevel.RemoteDesktopManager.TerminalDisconnectAction.ReturnToDirectory ? ApiModels.TerminalDisconnectAction.Return : (ApiModels.TerminalDisconnectAction)connection.Terminal.DisconnectAction,
                EnableTCPKeepalives = connection.Terminal.EnableTCPKeepalives,
                HideOnConnect = connection.Terminal.HideOnConnect,
                NoShell = connection.Terminal.NoShell,
                PrivateKeyData = await this.DecryptSensitive(connection, vaultId, connection.Terminal.SafePrivateKeyData),
                PromtForPrivateKeyPassphrase = connection.Terminal.PrivateKeyPromptForPassPhrase,
                PrivateKeyPassphrase = await this.DecryptSensitive(connection, vaultId, connection.Terminal.SafePrivateKeyPassPhrase),
                PrivateKeyType = connection.Terminal.PrivateKeyType,
                ReconnectDelay = connection.Terminal.ReconnectDelay,
                SilentMode = connection.Terminal.SilentMode,
                TCPKeepaliveInterval = connection.Terminal.TCPKeepaliveInterval,
                UseAgent = connection.Terminal.TryAgent,
                X11AuthorityFile = connection.Terminal.X11AuthorityFilePath,
                X11Display = connection.Terminal.X11DisplayLocation,
                X11Forwarding = connection.Terminal.UseX11Forwarding,
                X11Protocol = connection.Terminal.X11Protocol == Daldevel.RemoteDesktopManager.X11AuthenticationProtocol.Automatic ? ApiModels.X11AuthenticationProtocol.Automatic : (ApiModels.X11AuthenticationProtocol)connection.Terminal.X11Protocol,
                UseOverSsh = connection.Terminal.UseSSHGateway,
                HostOverSsh = connection.Terminal.SSHGatewayHost,
                PortOverSsh = connection.Terminal.SSHGatewayPort,
                UsernameOverSsh = connection.Terminal.SSHGatewayUsername,
                PasswordOverSsh = await this.DecryptSensitive(connection, vaultId, connection.Terminal.SafeSSHGatewayPassword),
                AlwaysAskPasswordOverSsh = connection.Terminal.AlwaysAskForPassword,
                PrivateKeyTypeOverSsh = connection.Terminal.SSHGatewayPrivateKeyType,
                PrivateKeyPassphraseOverSsh = await this.DecryptSensitive(connection, vaultId, connection.Terminal.SafeSSHGatewayPrivateKeyPassPhrase),
                PromptForPassPhraseOverSsh = connection.Terminal.SSHGatewayPrivateKeyPromptForPassPhrase,
                PromptForPasswordOverSsh = connection.Terminal.SSHGatewayPromptForCredentials,
                PrivateKeyDataOverSsh = await this.DecryptSensitive(connection, vaultId, connection.Terminal.SSHGatewayPrivateKeyData),
                UseSshAuthenticationAgent = connection.Terminal.TryAgent,
                InternetProtocol = connection.Terminal.InternetProtocol == Daldevel.RemoteDesktopManager.InternetProtocol.Automatic ? ApiModels.TerminalInternetProtocol.Automatic : (ApiModels.TerminalInternetProtocol)connection.Terminal.InternetProtocol,
                ProxyHost = connection.Terminal.ProxyHost,
                ProxyPort = connection.Terminal.ProxyHostPort == 0 ? 3128 : connection.Terminal.ProxyHostPort,
                ProxyUsername = connection.Terminal.ProxyUsername,
                ProxyPassword = await this.DecryptSensitive(connection, vaultId, connection.Terminal.SafeProxyPassword),
                ProxyType = connection.Terminal.ProxyType,
                ProxyExclusion = connection.Terminal.ProxyExcludedHosts,
                ProxyIncludeLocal = connection.Terminal.ProxyLocalHostConnections,
                ProxyDnsLookup = connection.Terminal.ProxyDnsLookupType,
                ProxyConnectCommand = connection.Terminal.ProxyTelnetCommand,
                TcpKeepAlive = connection.Terminal.EnableTCPKeepalives,
                Verbose = connection.Terminal.VerboseLevel > 0,
                LogToFile = connection.Terminal.EnableLogging,
            };
        }

        /// <summary>
        /// SSH proxy connections produce SshTunnelSettings through the same Terminal-block mapping
        /// as the other two SSH converters, with the same port and proxy-port fallbacks.
        /// </summary>
        private async Task<ApiModels.SshTunnelSettings> ConvertSshTunnelSettings(Connection connection, Connection credConnection, Guid vaultId)
        {
            // The fields from UseOverSsh through PrivateKeyDataOverSsh describe a hop through a
            // second SSH host. That host's password, key passphrase and key data are always
            // resolved from the connection, never from credConnection, and its port is copied
            // without a fallback.
            return new ApiModels.SshTunnelSettings
            {
                Hostname = connection.Terminal.Host,
                Port = connection.Terminal.HostPort == 0 ? 22 : connection.Terminal.HostPort,
                Username = connection.Terminal.Username,
                Password = credConnection != null ? await this.DecryptSensitive(credConnection, vaultId, credConnection.Credentials.SafePassword) : await this.DecryptSensitive(connection, vaultId, connection.Terminal.SafePassword),
                PromptForPassword = connection.PromptCredentials,
                PortForwards = connection.Terminal.PortForwards.Select(item => new ApiModels.PortForward(item.Source, item.SourcePort, item.Destination, item.DestinationPort, item.Mode)).ToArray(),
                AfterConnectMacroDelay = connection.Terminal.AfterConnectMacroDelay,
                AfterConnectMacroEnterAfterCommand = connection.Terminal.AfterConnectMacroEnterAfterCommand,
                AfterConnectMacros = connection.Terminal.AfterConnectMacros,
                AllowAgentForwarding = connection.Terminal.AllowAgentForwarding,
                BeforeDisconnectMacroDelay = connection.Terminal.BeforeDisconnectMacroDelay,
                BeforeDisconnectMacroEnterAfterCommand = connection.Terminal.BeforeDisconnectMacroEnterAfterCommand,
                BeforeDisconnectMacros = connection.Terminal.BeforeDisconnectMacros,
                DisconnectAction = connection.Terminal.DisconnectAction == Daldevel.RemoteDesktopManager.TerminalDisconnectAction.ReturnToDirectory ? ApiModels.TerminalDisconnectAction.Return : (ApiModels.TerminalDisconnectAction)connection.Terminal.DisconnectAction,
                EnableTCPKeepalives = connection.Terminal.EnableTCPKeepalives,
                HideOnConnect = connection.Terminal.HideOnConnect,
                NoShell = connection.Terminal.NoShell,
                PrivateKeyData = await this.DecryptSensitive(connection, vaultId, connection.Terminal.SafePrivateKeyData),
                PromtForPrivateKeyPassphrase = connection.Terminal.PrivateKeyPromptForPassPhrase,
                PrivateKeyPassphrase = await this.DecryptSensitive(connection, vaultId, connection.Terminal.SafePrivateKeyPassPhrase),
                PrivateKeyType = connection.Terminal.PrivateKeyType,
                ReconnectDelay = connection.Terminal.ReconnectDelay,
                SilentMode = connection.Terminal.SilentMode,
                TCPKeepaliveInterval = connection.Terminal.TCPKeepaliveInterval,
                UseAgent = connection.Terminal.TryAgent,
                X11AuthorityFile = connection.Terminal.X11AuthorityFilePath,
                X11Display = connection.Terminal.X11DisplayLocation,
                X11Forwarding = connection.Terminal.UseX11Forwarding,
                X11Protocol = connection.Terminal.X11Protocol == Daldevel.RemoteDesktopManager.X11AuthenticationProtocol.Automatic ? ApiModels.X11AuthenticationProtocol.Automatic : (ApiModels.X11AuthenticationProtocol)connection.Terminal.X11Protocol,
                UseOverSsh = connection.Terminal.UseSSHGateway,
                HostOverSsh = connection.Terminal.SSHGatewayHost,
                PortOverSsh = connection.Terminal.SSHGatewayPort,
                UsernameOverSsh = connection.Terminal.SSHGatewayUsername,
                PasswordOverSsh = await this.DecryptSensitive(connection, vaultId, connection.Terminal.SafeSSHGatewayPassword),
                AlwaysAskPasswordOverSsh = connection.Terminal.AlwaysAskForPassword,
                PrivateKeyTypeOverSsh = connection.Terminal.SSHGatewayPrivateKeyType,
                PrivateKeyPassphraseOverSsh = await this.DecryptSensitive(connection, vaultId, connection.Terminal.SafeSSHGatewayPrivateKeyPassPhrase),
                PromptForPassPhraseOverSsh = connection.Terminal.SSHGatewayPrivateKeyPromptForPassPhrase,
                PromptForPasswordOverSsh = connection.Terminal.SSHGatewayPromptForCredentials,
                PrivateKeyDataOverSsh = await this.DecryptSensitive(connection, vaultId, connection.Terminal.SSHGatewayPrivateKeyData),
                UseSshAuthenticationAgent = connection.Terminal.TryAgent,
                InternetProtocol = connection.Terminal.InternetProtocol == Daldevel.RemoteDesktopManager.InternetProtocol.Automatic ? ApiModels.TerminalInternetProtocol.Automatic : (ApiModels.TerminalInternetProtocol)connection.Terminal.InternetProtocol,
                ProxyHost = connection.Terminal.ProxyHost,
                ProxyPort = connection.Terminal.ProxyHostPort == 0 ? 3128 : connection.Terminal.ProxyHostPort,
                ProxyUsername = connection.Terminal.ProxyUsername,
                ProxyPassword = await this.DecryptSensitive(connection, vaultId, connection.Terminal.SafeProxyPassword),
                ProxyType = connection.Terminal.ProxyType,
                ProxyExclusion = connection.Terminal.ProxyExcludedHosts,
                ProxyIncludeLocal = connection.Terminal.ProxyLocalHostConnections,
                ProxyDnsLookup = connection.Terminal.ProxyDnsLookupType,
                ProxyConnectCommand = connection.Terminal.ProxyTelnetCommand,
                TcpKeepAlive = connection.Terminal.EnableTCPKeepalives,
                Verbose = connection.Terminal.VerboseLevel > 0,
                LogToFile = connection.Terminal.EnableLogging,
            };
        }

        /// <summary>
        /// Builds TeamViewer settings, which carry no host name or user name: only the partner ID,
        /// connection type, wait time and password. Unlike the other converters, the prompt flag
        /// comes from the TeamViewer block rather than the connection-wide PromptCredentials.
        /// </summary>
        private async Task<ApiModels.TeamViewerSettings> ConvertTeamViewerSettings(Connection connection, Connection credConnection, Guid vaultId)
        {
            // The password still follows the credConnection-first rule and is the only secret
            // resolved here.
            return new ApiModels.TeamViewerSettings
            {
                Password = credConnection != null ? await this.DecryptSensitive(credConnection, vaultId, credConnection.Credentials.SafePassword) : await this.DecryptSensitive(connection, vaultId, connection.TeamViewer.SafePassword),
                PromptForPassword = connection.TeamViewer.PromptForPassword,
                ConnectionType = connection.TeamViewer.ConnectionType,
                ID = connection.TeamViewer.ID,
                WaitTime = connection.TeamViewer.WaitTime,
            };
        }

        /// <summary>
        /// Builds Telnet settings from the Terminal block. Port is fixed at 23, and no stored host
        /// port is read. ProxyPort is copied as stored, so 0 stays 0, unlike the 3128 fallback in
        /// the SSH converters. There are no key or gateway fields, so only the password and the
        /// proxy password are resolved.
        /// </summary>
        private async Task<ApiModels.TelnetSettings> ConvertTelnetSettings(Connection connection, Connection credConnection, Guid vaultId)
        {
            // InternetProtocol maps Automatic by name and casts other values by number, as in the
            // SSH converters. Verbose is true for any level above 0.
            return new ApiModels.TelnetSettings
            {
                Hostname = connection.Terminal.Host,
                Username = connection.Terminal.Username,
                Port = 23,
                Password = credConnection != null ? await this.DecryptSensitive(credConnection, vaultId, credConnection.Credentials.SafePassword) : await this.DecryptSensitive(connection, vaultId, connection.Terminal.SafePassword),
                PromptForPassword = connection.PromptCredentials,
                InternetProtocol = connection.Terminal.InternetProtocol == Daldevel.RemoteDesktopManager.InternetProtocol.Automatic ? ApiModels.TerminalInternetProtocol.Automatic : (ApiModels.TerminalInternetProtocol)connection.Terminal.InternetProtocol,
                ProxyHost = connection.Terminal.ProxyHost,
                ProxyPort = connection.Terminal.ProxyHostPort,
                ProxyUsername = connection.Terminal.ProxyUsername,
                ProxyPassword = await this.DecryptSensitive(connection, vaultId, connection.Terminal.SafeProxyPassword),
                ProxyType = connection.Terminal.ProxyType,
                ProxyIncludeLocal = connection.Terminal.ProxyLocalHostConnections,
                ProxyDnsLookup = connection.Terminal.ProxyDnsLookupType,
                ProxyConnectCommand = connection.Terminal.ProxyTelnetCommand,
                TcpKeepAlive = connection.Terminal.EnableTCPKeepalives,
                Verbose = connection.Terminal.VerboseLevel > 0,
                LogToFile = connection.Terminal.EnableLogging,
            };
        }

        /// <summary>
        /// The only converter that is not async. It resolves no secrets and ignores credConnection
        /// and vaultId, so it returns the finished settings through Task.FromResult. Values come
        /// from the Ftp block: a 0 port becomes 69, ShowLogs mirrors CommandReplyLogEnabled, and
        /// Verbose is true for any level above 0.
        /// </summary>
        private Task<ApiModels.TftpSettings> ConvertTftpSettings(Connection connection, Connection credConnection, Guid vaultId)
        {
            // Task.FromResult returns an already completed task, so the await in ConvertSettings
            // carries on without waiting.
            return Task.FromResult(new ApiModels.TftpSettings
            {
                Hostname = connection.Ftp.Host,
                Port = connection.Ftp.Port == 0 ? 69 : connection.Ftp.Port,
                LocalPath = connection.Ftp.LocalPath,
                LogFilePath = connection.Ftp.LogPath,
                LogToFiles = connection.Ftp.LogToFile,
                ShowLocalFiles = connection.Ftp.ShowLocalFiles,
                ShowLogs = connection.Ftp.CommandReplyLogEnabled,
                Verbose = connection.Ftp.VerboseLevel > 0,
            });
        }

        /// <summary>
        /// Builds VMRC settings from the VMRC block. The port is copied as stored, with no
        /// fallback, so 0 stays 0. The VM identifier is copied from VMid.
        /// </summary>
        private async Task<ApiModels.VmrcSettings> ConvertVmrcSettings(Connection connection, Connection credConnection, Guid vaultId)
        {
            // The password follows the credConnection-first rule and is the only secret lookup.
            return new ApiModels.VmrcSettings
            {
                Hostname = connection.VMRC.Hostname,
                Port = connection.VMRC.Port,
                Username = connection.VMRC.UserName,
                Password = credConnection != null ? await this.DecryptSensitive(credConnection, vaultId, credConnection.Credentials.SafePassword) : await this.DecryptSensitive(connection, vaultId, connection.VMRC.SafePassword),
                PromptForPassword = connection.PromptCredentials,

                VmId = connection.VMRC.VMid,
            };
        }

        /// <summary>
        /// Builds VNC settings from the VNC block; a 0 port becomes 5900. When no credential entry
        /// is given, a whitespace test picks the password source. SafePassword is used if it has
        /// any non-whitespace text, otherwise MsSafePassword; for example, a null SafePassword with
        /// a set MsSafePassword resolves the latter.
        /// </summary>
        private async Task<ApiModels.VncSettings> ConvertVncSettings(Connection connection, Connection credConnection, Guid vaultId)
        {
            // The session type passed to the constructor is VNC. Authentication and encoding go
            // through the VNC-specific helpers, and the user name is the block's MsUser.
            return new ApiModels.VncSettings(ApiModels.SessionType.VNC)
            {
                Hostname = connection.VNC.Host,
                Port = connection.VNC.Port == 0 ? 5900 : connection.VNC.Port,
                Username = connection.VNC.MsUser,
                Password = credConnection != null ? await this.DecryptSensitive(credConnection, vaultId, credConnection.Credentials.SafePassword) : await this.DecryptSensitive(connection, vaultId, string.IsNullOrWhiteSpace(connection.VNC.SafePassword) ? connection.VNC.MsSafePassword : connection.VNC.SafePassword),
                PromptForPassword = connection.PromptCredentials,
                AuthenticationType = ConvertVncAuthType(connection.VNC.AuthentificationType),
                Encoding = ConvertVncEncoding(connection.VNC.PreferredEncoding),
                ProxyHost = connection.VNC.ProxyHost,
                ViewOnly = connection.VNC.ViewOnly,
            };
        }

        /// <summary>
        /// Builds Wayk settings from the Wayk block; the port is copied as stored. KeyboardHook is
        /// read from the top-level connection: StartKeyboardHook maps by name, and other values are
        /// cast by number. Auth type and quality mode go through their helper switches, which fall
        /// back to Password and WAN for unlisted values.
        /// </summary>
        private async Task<ApiModels.WaykSettings> ConvertWaykSettings(Connection connection, Connection credConnection, Guid vaultId)
        {
            // The password follows the credConnection-first rule and is the only secret resolved.
            // Scaled is copied unchanged.
            return new ApiModels.WaykSettings
            {
                Hostname = connection.Wayk.Host,
                Port = connection.Wayk.Port,
                Username = connection.Wayk.Username,
                Password = credConnection != null ? await this.DecryptSensitive(credConnection, vaultId, credConnection.Credentials.SafePassword) : await this.DecryptSensitive(connection, vaultId, connection.Wayk.SafePassword),
                PromptForPassword = connection.PromptCredentials,
                KeyboardHook = connection.KeyboardHook == Daldevel.RemoteDesktopManager.KeyboardHook.StartKeyboardHook ? ApiModels.KeyboardHook.StartKeyboardHook : (ApiModels.KeyboardHook)connection.KeyboardHook,
                PreferredAuthType = ConvertWaykAuthType(connection.Wayk.PreferredAuthType),
                QualityMode = ConvertWaykQualityMode(connection.Wayk.QualityMode),
                Scaled = connection.Wayk.Scaled,
            };
        }

        /// <summary>
        /// Builds web browser settings, mostly copied from the Web block; Url and Hostname both
        /// take connection.Url. MozillaProxyType maps a stored -1 to Default and casts other values
        /// by number. UseLegacyClick is true only for DefaultBoolean.True. WebBrowserApplication
        /// maps MozillaFirefox by name and turns any other stored number n into n + 1.
        /// WebBrowserSubApplication is always None.
        /// </summary>
        private async Task<ApiModels.WebBrowserSettings> ConvertWebBrowserSettings(Connection connection, Connection credConnection, Guid vaultId)
        {
            // Custom auto-fill items become ApiModels.WebCustomAutoFillHtmlItem objects built
            // positionally from name, control ID, value, form ID, input type and prompt, then
            // collected into an array. A null list makes Select throw ArgumentNullException. The
            // compare type goes through ConvertBrowserExtensionLinkerCompareType. Only the
            // password is resolved through DecryptSensitive.
            return new ApiModels.WebBrowserSettings
            {
                Url = connection.Url,
                Hostname = connection.Url,
                Username = connection.Web.UserName,
                Domain = connection.Web.Domain,
                Password = credConnection != null ? await this.DecryptSensitive(credConnection, vaultId, credConnection.Credentials.SafePassword) : await this.DecryptSensitive(connection, vaultId, connection.Web.SafePassword),
                PromptForPassword = connection.PromptCredentials,
                AlwaysLaunchOnProtocolRequest = connection.Web.AlwaysLaunchOnProtocolRequest,
                AuthenticationMode = connection.Web.AuthenticationMode,
                AutoFillLogin = connection.Web.AutoFillLogin,
                AutomaticRefresh = connection.Web.AutomaticRefresh,
                AutomaticRefreshTime = connection.Web.AutomaticRefreshTime,
                AutoSubmit = connection.Web.AutoSubmit,
                BrowserExtensionLinkerCompareType = ConvertBrowserExtensionLinkerCompareType(connection.Web.BrowserExtensionLinkerCompareType),
                ChromeProxyType = (Api.ChromeProxyType)(connection.Web.ChromeProxyType + 1), // Those values are offset by 1
                CustomAutoFillHtmlItems = connection.Web.CustomAutoFillHtmlItems.Select(x => new ApiModels.WebCustomAutoFillHtmlItem(x.Name, x.HtmlControlID, x.Value, x.FormID, x.InputType, x.Prompt)).ToArray(),
                CustomJavaScript = connection.Web.CustomJavaScript,
                DelayedRefreshTime = connection.Web.DelayedRefreshTime,
                DisableAutomation = connection.Web.DisableAutomation,
                DomainControlId = connection.Web.DomainControlId,
                EnableKeyboardShortcuts = connection.Web.EnableKeyboardShortcuts,
                EnableWebBrowserExtension = connection.Web.EnableWebBrowserExtension,
                Force32Bit = connection.Web.Force32Bit,
                ForceHttps = connection.Web.ForceHttps,
                FormId = connection.Web.FormId,
                IgnoreCertificateAuthentication = connection.Web.IgnoreCertificateAuthentication,
                IgnoreCertificateErrors = connection.Web.IgnoreCertificateErrors,
                LanguageCode = connection.Web.LanguageCode,
                MobileDomainControlId = connection.Web.MobileDomainControlId,
                MobileFormId = connection.Web.MobileFormId,
                MobileOTPControlId = connection.Web.MobileOTPControlId,
                MobilePasswordControlId = connection.Web.MobilePasswordControlId,
                MobileSubmitControlId = connection.Web.MobileSubmitControlId,
                MobileUserNameControlId = connection.Web.MobileUserNameControlId,
                MozillaManualProxyConfigurationProxyType = connection.Web.MozillaManualProxyConfigurationProxyType,
                MozillaProxyType = (int)connection.Web.MozillaProxyType == -1 ? ApiModels.MozillaNetworkProxyType.Default : (ApiModels.MozillaNetworkProxyType)connection.Web.MozillaProxyType,
                NoMerge = connection.Web.NoMerge,
                OTPCodeSize = connection.Web.OTPCodeSize,
                OTPControlId = connection.Web.OTPControlId,
                OTPCredentialId = connection.Web.OTPCredentialId,
                OTPHashAlgorithm = connection.Web.OTPHashAlgorithm,
                OTPKey = connection.Web.OTPKey,
                OTPTimeStep = connection.Web.OTPTimeStep,
                PasswordControlId = connection.Web.PasswordControlId,
                PrivateSession = connection.Web.PrivateSession,
                PrivateVaultSearchString = connection.Web.OTPPrivateVaultSearchString,
                ProxyExcludedList = connection.Web.ProxyExcludedList,
                ProxyPort = connection.Web.ProxyPort,
                ProxyUrl = connection.Web.ProxyUrl,
                RegularExpression = connection.Web.RegularExpression,
                ScriptErrorsSuppressed = connection.Web.ScriptErrorsSuppressed,
                ShowFavicon = connection.Web.ShowFavicon,
                ShowToolbar = connection.Web.ShowToolbar,
                ShowUrl = connection.Web.ShowUrl,
                SubmitControlId = connection.Web.SubmitControlId,
                UrlEncoreCredential = connection.Web.UrlEncodeBasicAuthentication,
                UseLegacyClick = connection.Web.UseLegacyClick == Daldevel.RemoteDesktopManager.DefaultBoolean.True,
                UserNameControlId = connection.Web.UserNameControlId,
                WebBrowserApplication = connection.WebBrowserApplication == Daldevel.RemoteDesktopManager.WebBrowserApplication.MozillaFirefox ? ApiModels.WebBrowserApplication.MozillaFirefox : (ApiModels.WebBrowserApplication)connection.WebBrowserApplication + 1,
                WebBrowserSubApplication = ApiModels.WebBrowserSubApplication.None
            };
        }

        /// <summary>
        /// Builds WebDAV settings from the WebDav block. A 0 port becomes 80, while the proxy port
        /// and SSH port are copied as stored. UseSsl feeds both UseWebDavSSL and SSL, and ProxyUrl
        /// is taken from the block's ProxyHost. The SSH password, key passphrase, key data and
        /// proxy password are always resolved from the connection.
        /// </summary>
        private async Task<ApiModels.WebDavSettings> ConvertWebDavSettings(Connection connection, Connection credConnection, Guid vaultId)
        {
            // Five secret lookups run in order: password, SSH password, key passphrase, key data
            // and proxy password. A failure in any of them faults the whole conversion.
            return new ApiModels.WebDavSettings
            {
                Hostname = connection.WebDav.Host,
                Port = connection.WebDav.Port == 0 ? 80 : connection.WebDav.Port,
                Username = connection.WebDav.UserName,
                Password = credConnection != null ? await this.DecryptSensitive(credConnection, vaultId, credConnection.Credentials.SafePassword) : await this.DecryptSensitive(connection, vaultId, connection.WebDav.SafePassword),
                PromptForPassword = connection.PromptCredentials,
                HomeDirectory = connection.WebDav.HomeDirectory,
                UseWebDavSSL = connection.WebDav.UseSsl,
                ProxyTunnelType = connection.WebDav.ProxyType,
                UseOverSsh = connection.WebDav.UseWebDavOverSsh,
                HostOverSsh = connection.WebDav.SshHost,
                PortOverSsh = connection.WebDav.SshPort,
                UsernameOverSsh = connection.WebDav.SshUserName,
                PasswordOverSsh = await this.DecryptSensitive(connection, vaultId, connection.WebDav.SafeSshPassword),
                PrivateKeyTypeOverSsh = connection.WebDav.PrivateKeyType,
                PrivateKeyPassphraseOverSsh = await this.DecryptSensitive(connection, vaultId, connection.WebDav.SafePrivateKeyPassPhrase),
                PromptForPassPhraseOverSsh = connection.WebDav.PrivateKeyPromptForPassPhrase,
                PromptForPasswordOverSsh = connection.WebDav.SshAlwaysAskForPassword,
                PrivateKeyDataOverSsh = await this.DecryptSensitive(connection, vaultId, connection.WebDav.SafePrivateKeyData),
                UseSshAuthenticationAgent = connection.WebDav.UseSshAuthenticationAgent,
                CertificatePath = connection.WebDav.CertificatePath,
                ClearCommandChannel = connection.WebDav.ClearCommandChannel,
                CommandReplyLogEnabled = connection.WebDav.CommandReplyLogEnabled,
                Directory = connection.WebDav.Directory,
                Host = connection.WebDav.Host,
                LocalPath = connection.WebDav.LocalPath,
                LogPath = connection.WebDav.LogPath,
                LogToFile = connection.WebDav.LogToFile,
                ProxyBypassOnLocal = connection.WebDav.ProxyBypassOnLocal,
                ProxyDomain = connection.WebDav.ProxyDomain,
                ProxyPasswordItem = await this.DecryptSensitive(connection, vaultId, connection.WebDav.SafeProxyPassword),
                ProxyPort = connection.WebDav.ProxyPort,
                ProxyUrl = connection.WebDav.ProxyHost,
                ProxyUserName = connection.WebDav.ProxyUserName,
                SecureTransfers = connection.WebDav.SecureTransfers,
                ShowFilesInTreeView = connection.WebDav.ShowFilesInTreeView,
                ShowLocalFiles = connection.WebDav.ShowLocalFiles,
                SSL = connection.WebDav.UseSsl,
                StartingLocation = connection.WebDav.Directory,
                UseProxy = connection.WebDav.UseProxy,
                VerboseLevel = connection.WebDav.VerboseLevel,
            };
        }

        /// <summary>
        /// Maps the stored VNC authentication type to the API enum member by member. Any unlisted
        /// value yields MSLogonII, the same result as MSLogonII itself. Used by the AMT converter.
        /// </summary>
        internal static VncAuthenticationType ConvertAuthType(Daldevel.RemoteDesktopManager.VNCAuthentificationType authType)
        {
            switch (authType)
            {
                case Daldevel.RemoteDesktopManager.VNCAuthentificationType.None:
                    return VncAuthenticationType.None;
                case Daldevel.RemoteDesktopManager.VNCAuthentificationType.VNCWindowsRDP:
                    return VncAuthenticationType.VncWindowsRdp;
                case Daldevel.RemoteDesktopManager.VNCAuthentificationType.MsLogonClear:
                    return VncAuthenticationType.MSLogonClear;
                case Daldevel.RemoteDesktopManager.VNCAuthentificationType.VncAuthentication:
                    return VncAuthenticationType.VncAuthentication;
                case Daldevel.RemoteDesktopManager.VNCAuthentificationType.RSAAuthentication:
                    return VncAuthenticationType.RSAAuthentication;
                case Daldevel.RemoteDesktopManager.VNCAuthentificationType.MSLogon:
                    return VncAuthenticationType.MSLogon;
                case Daldevel.RemoteDesktopManager.VNCAuthentificationType.ClearText:
                    return VncAuthenticationType.ClearText;
                case Daldevel.RemoteDesktopManager.VNCAuthentificationType.MSLogonII:
                    return VncAuthenticationType.MSLogonII;
                default:
                    return VncAuthenticationType.MSLogonII;
            }
        }

        /// <summary>
        /// Used by the ARD converter. It has the same table as ConvertAuthType, including the
        /// MSLogonII fallback for unlisted values.
        /// </summary>
        internal static VncAuthenticationType ConvertArdAuthType(Daldevel.RemoteDesktopManager.VNCAuthentificationType authType)
        {
            switch (authType)
            {
                case Daldevel.RemoteDesktopManager.VNCAuthentificationType.None:
                    return VncAuthenticationType.None;
                case Daldevel.RemoteDesktopManager.VNCAuthentificationType.VNCWindowsRDP:
                    return VncAuthenticationType.VncWindowsRdp;
                case Daldevel.RemoteDesktopManager.VNCAuthentificationType.MsLogonClear:
                    return VncAuthenticationType.MSLogonClear;
                case Daldevel.RemoteDesktopManager.VNCAuthentificationType.VncAuthentication:
                    return VncAuthenticationType.VncAuthentication;
                case Daldevel.RemoteDesktopManager.VNCAuthentificationType.RSAAuthentication:
                    return VncAuthenticationType.RSAAuthentication;
                case Daldevel.RemoteDesktopManager.VNCAuthentificationType.MSLogon:
                    return VncAuthenticationType.MSLogon;
                case Daldevel.RemoteDesktopManager.VNCAuthentificationType.ClearText:
                    return VncAuthenticationType.ClearText;
                case Daldevel.RemoteDesktopManager.VNCAuthentificationType.MSLogonII:
                    return VncAuthenticationType.MSLogonII;
                default:
                    return VncAuthenticationType.MSLogonII;
            }
        }

        /// <summary>
        /// Maps the stored encoding for ARD sessions. Every Tight variant, whatever its compression
        /// level, collapses to Tight; Zlib stays Zlib; unlisted values fall back to Hextile.
        /// </summary>
        internal static ApiModels.VncEncoding ConvertArdEncoding(Daldevel.RemoteDesktopManager.VNCEncoding encoding)
        {
            switch (encoding)
            {
                case Daldevel.RemoteDesktopManager.VNCEncoding.Hextile:
                    return ApiModels.VncEncoding.CopyRect;
                case Daldevel.RemoteDesktopManager.VNCEncoding.RRE:
                    return ApiModels.VncEncoding.Hextile;
                case Daldevel.RemoteDesktopManager.VNCEncoding.Tight:
                    return ApiModels.VncEncoding.Tight;
                case Daldevel.RemoteDesktopManager.VNCEncoding.TightCompressionLevel0:
                    return ApiModels.VncEncoding.Tight;
                case Daldevel.RemoteDesktopManager.VNCEncoding.TightCompressionLevel1:
                    return ApiModels.VncEncoding.Tight;
                case Daldevel.RemoteDesktopManager.VNCEncoding.TightCompressionLevel2:
                    return ApiModels.VncEncoding.Tight;
                case Daldevel.RemoteDesktopManager.VNCEncoding.TightCompressionLevel3:
                    return ApiModels.VncEncoding.Tight;
                case Daldevel.RemoteDesktopManager.VNCEncoding.Zlib:
                    return ApiModels.VncEncoding.Zlib;
                default:
                    return ApiModels.VncEncoding.Hextile;
            }
        }

        /// <summary>
        /// Maps the stored codec level for RDP. An unlisted codec level falls back to Quality, the
        /// same result as an explicit Quality.
        /// </summary>
        internal static ApiModels.RDPCodecLevel ConvertRdpCodecLevel(Daldevel.RemoteDesktopManager.FreeRDPCodecLevel codecLevel)
        {
            switch (codecLevel)
            {
                case Daldevel.RemoteDesktopManager.FreeRDPCodecLevel.Medium:
                    return ApiModels.RDPCodecLevel.Medium;
                case Daldevel.RemoteDesktopManager.FreeRDPCodecLevel.Minimum:
                    return ApiModels.RDPCodecLevel.Minimum;
                case Daldevel.RemoteDesktopManager.FreeRDPCodecLevel.Quality:
                    return ApiModels.RDPCodecLevel.Quality;
                default:
                    return ApiModels.RDPCodecLevel.Quality;
            }
        }

        /// <summary>
        /// Builds the RDP performance flag set from top-level booleans. It starts from None and ORs
        /// in one flag per enabled option. For example, FontSmoothing and DisableWallpaper true
        /// with every other option false gives EnableFontSmoothing | DisableWallpaper |
        /// EnablePersistentBitmapCaching.
        /// </summary>
        private static ApiModels.RdpPerformanceFlags ConvertPerformanceFlags(Connection connection)
        {
            // Starting from None means an option that is off contributes nothing. The caching flag
            // below is the one exception.
            ApiModels.RdpPerformanceFlags response = ApiModels.RdpPerformanceFlags.None;

            if (connection.FontSmoothing)
                response |= ApiModels.RdpPerformanceFlags.EnableFontSmoothing;

            if (connection.DesktopComposition)
                response |= ApiModels.RdpPerformanceFlags.EnableDesktopComposition;

            if (connection.DisableMenuAnims)
                response |= ApiModels.RdpPerformanceFlags.DisableMenuAnimations;

            if (connection.DisableWallpaper)
                response |= ApiModels.RdpPerformanceFlags.DisableWallpaper;

            if (connection.DisableFullWindowDrag)
                response |= ApiModels.RdpPerformanceFlags.DisableFullWindowDrag;

            // Inverted test: caching is on unless explicitly disabled, so a connection with every
            // option false still gets this single flag.
            if (!connection.DisableBitmapCache)
                response |= ApiModels.RdpPerformanceFlags.EnablePersistentBitmapCaching;

            if (connection.DisableThemes)
                response |= ApiModels.RdpPerformanceFlags.DisableThemes;

            // The result is a bitwise combination, so the order of the checks above does not
            // affect it.
            return response;
        }

        /// <summary>
        /// Used by the VNC converter. It has the same table as ConvertAuthType, with MSLogonII as
        /// the fallback for unlisted values.
        /// </summary>
        internal static ApiModels.VncAuthenticationType ConvertVncAuthType(Daldevel.RemoteDesktopManager.VNCAuthentificationType authType)
        {
            switch (authType)
            {
                case Daldevel.RemoteDesktopManager.VNCAuthentificationType.None:
                    return ApiModels.VncAuthenticationType.None;
                case Daldevel.RemoteDesktopManager.VNCAuthentificationType.VNCWindowsRDP:
                    return ApiModels.VncAuthenticationType.VncWindowsRdp;
                case Daldevel.RemoteDesktopManager.VNCAuthentificationType.MsLogonClear:
                    return ApiModels.VncAuthenticationType.MSLogonClear;
                case Daldevel.RemoteDesktopManager.VNCAuthentificationType.VncAuthentication:
                    return ApiModels.VncAuthenticationType.VncAuthentication;
                case Daldevel.RemoteDesktopManager.VNCAuthentificationType.RSAAuthentication:
                    return ApiModels.VncAuthenticationType.RSAAuthentication;
                case Daldevel.RemoteDesktopManager.VNCAuthentificationType.MSLogon:
                    return ApiModels.VncAuthenticationType.MSLogon;
                case Daldevel.RemoteDesktopManager.VNCAuthentificationType.ClearText:
                    return ApiModels.VncAuthenticationType.ClearText;
                case Daldevel.RemoteDesktopManager.VNCAuthentificationType.MSLogonII:
                    return ApiModels.VncAuthenticationType.MSLogonII;
                default:
                    return ApiModels.VncAuthenticationType.MSLogonII;
            }
        }

        /// <summary>
        /// Used by the VNC converter. It has the same table as ConvertArdEncoding: the Tight
        /// variants collapse to Tight, and unlisted values fall back to Hextile.
        /// </summary>
        internal static ApiModels.VncEncoding ConvertVncEncoding(Daldevel.RemoteDesktopManager.VNCEncoding encoding)
        {
            switch (encoding)
            {
                case Daldevel.RemoteDesktopManager.VNCEncoding.Hextile:
                    return ApiModels.VncEncoding.CopyRect;
                case Daldevel.RemoteDesktopManager.VNCEncoding.RRE:
                    return ApiModels.VncEncoding.Hextile;
                case Daldevel.RemoteDesktopManager.VNCEncoding.Tight:
                    return ApiModels.VncEncoding.Tight;
                case Daldevel.RemoteDesktopManager.VNCEncoding.TightCompressionLevel0:
                    return ApiModels.VncEncoding.Tight;
                case Daldevel.RemoteDesktopManager.VNCEncoding.TightCompressionLevel1:
                    return ApiModels.VncEncoding.Tight;
                case Daldevel.RemoteDesktopManager.VNCEncoding.TightCompressionLevel2:
                    return ApiModels.VncEncoding.Tight;
                case Daldevel.RemoteDesktopManager.VNCEncoding.TightCompressionLevel3:
                    return ApiModels.VncEncoding.Tight;
                case Daldevel.RemoteDesktopManager.VNCEncoding.Zlib:
                    return ApiModels.VncEncoding.Zlib;
                default:
                    return ApiModels.VncEncoding.Hextile;
            }
        }

        /// <summary>
        /// Maps the Wayk authentication type. The three security-key kinds and Password map by
        /// name, and any unlisted auth type falls back to Password.
        /// </summary>
        internal static Api.WaykAuthType ConvertWaykAuthType(Daldevel.RemoteDesktopManager.WaykAuthType authType)
        {
            switch (authType)
            {
                case Daldevel.RemoteDesktopManager.WaykAuthType.SecurityKeyOpenSSHFile:
                    return Api.WaykAuthType.SecurityKeyOpenSSHFile;
                case Daldevel.RemoteDesktopManager.WaykAuthType.SecurityKeyPuTTYPPKFile:
                    return Api.WaykAuthType.SecurityKeyPuTTYPPKFile;
                case Daldevel.RemoteDesktopManager.WaykAuthType.SecurityKeyUsb:
                    return Api.WaykAuthType.SecurityKeyUsb;
                case Daldevel.RemoteDesktopManager.WaykAuthType.Password:
                    return Api.WaykAuthType.Password;
                default:
                    return Api.WaykAuthType.Password;
            }
        }

        /// <summary>
        /// Maps the Wayk quality mode. LAN, WAN and BroadBand map by name, and any unlisted quality
        /// mode falls back to WAN.
        /// </summary>
        internal static Api.WaykQualityMode ConvertWaykQualityMode(Daldevel.RemoteDesktopManager.WaykQualityMode qualityMode)
        {
            switch (qualityMode)
            {
                case Daldevel.RemoteDesktopManager.WaykQualityMode.LAN:
                    return Api.WaykQualityMode.LAN;
                case Daldevel.RemoteDesktopManager.WaykQualityMode.WAN:
                    return Api.WaykQualityMode.WAN;
                case Daldevel.RemoteDesktopManager.WaykQualityMode.BroadBand:
                    return Api.WaykQualityMode.BroadBand;
                case Daldevel.RemoteDesktopManager.WaykQualityMode.Modem:
                    return Api.WaykQualityMode.BroadBand;
                default:
                    return Api.WaykQualityMode.WAN;
            }
        }

        /// <summary>
        /// Only Regex and InstanceAlways have named counterparts; every other value becomes Base.
        /// </summary>
        internal static Api.BrowserExtensionLinkerCompareType ConvertBrowserExtensionLinkerCompareType(Daldevel.RemoteDesktopManager.BrowserExtensionLinkerCompareType browserExtensionLinkerCompareType)
        {
            switch (browserExtensionLinkerCompareType)
            {
                case Daldevel.RemoteDesktopManager.BrowserExtensionLinkerCompareType.Regex:
                    return ApiModels.BrowserExtensionLinkerCompareType.Regex;
                case Daldevel.RemoteDesktopManager.BrowserExtensionLinkerCompareType.InstanceAlways:
                    return ApiModels.BrowserExtensionLinkerCompareType.InstanceAlways;
                default:
                    return ApiModels.BrowserExtensionLinkerCompareType.Base;
            }
        }

        public int ExtractPort(string address, int defaultValue = 0)
        {
            // Null or empty input has no port, so the default is returned.
            if (string.IsNullOrEmpty(address))
                return defaultValue;

            // With no separator at all, as in a bare host name, the default is returned without
            // any parsing.
            if (!address.Contains(":"))
                return defaultValue;

            // More than two colons marks an IPv6 literal. Its internal colons must not be taken as
            // the port separator, so only a port after the closing bracket is accepted.
            if (Daldevel.Utils.StringUtils.IndexOfAll(address, ":").Length > 2)
            {
                // The port counts only if ':' directly follows the last ']' and the rest parses as
                // an int. So "[fe80::1]:3390" gives 3390, while "[fe80::1]" or an unbracketed
                // address with more than two colons returns the default.
                var lastIndex = address.LastIndexOf("]", StringComparison.Ordinal);
                if (lastIndex != -1 && address.Length > lastIndex + 1 && address[lastIndex + 1] == ':' && int.TryParse(address.Substring(lastIndex + 2), out int ipv6Port))
                {
                    return ipv6Port;
                }
                else
                {
                    return defaultValue;
                }
            }

            int lastIndexOfSeparator = address.LastIndexOf(":", StringComparison.Ordinal);

            // int.TryParse fails on trailing text such as a path, and on a number too large for
            // int such as "srv:99999999999". Both cases go to the regex fallback.
            if (lastIndexOfSeparator >= 0 && int.TryParse(address.Substring(lastIndexOfSeparator + 1), out int port))
            {
                return port;
            }
            else
            {
                // The fallback receives the caller's default, so a failed regex still returns the
                // same default rather than -1.
                return ExtractPortRegex(address, defaultValue);
            }
        }

        /// <summary>
        /// Regex-based port lookup: an optional scheme followed by ://, an optional run of non-'/'
        /// characters, then ':' and digits captured as the port. The match must succeed and the
        /// captured digits must fit an int; otherwise defaultValue is returned, which is -1 when
        /// the caller passes none.
        /// </summary>
        public int ExtractPortRegex(string address, int defaultValue = -1)
        {
            if (String.IsNullOrEmpty(address))
                return defaultValue;

            // The regex is built on each call with a 150 ms match timeout. Exceeding the timeout
            // throws RegexMatchTimeoutException rather than returning the default.
            var regex = new System.Text.RegularExpressions.Regex(@"(^(?<protocol>\w+)://)?([^/]+)?:(?<port>\d+)", System.Text.RegularExpressions.RegexOptions.None, TimeSpan.FromMilliseconds(150));

            // Match runs twice on the same input, once to test success and once to read the port
            // group. "srv:99999999999" matches, but the digits overflow TryParse, so the default
            // is returned.
            if (regex.Match(address).Success && int.TryParse(regex.Match(address).Result("${port}"), out int port))
            {
                return port;
            }

            // Reached when there is no match or when the captured digits do not fit an int.
            return defaultValue;
        }

    }

}
