/*
 * RDP session settings, created with SessionType.FreeRdp. They cover display size and scaling,
 * codec and performance flags, security modes, an optional gateway, load balancing and Azure
 * targeting, and device redirection. Implementing IDomainSettings and ISizeSettings lets code
 * working through those interfaces read Domain and the screen size without knowing the session
 * type. All values are plain stored properties with no checks between them.
 */
using System.Security;
using Daldevel.RemoteDesktopManager;

namespace Daldevel.Launcher.Api
{
    public class RdpSettings : BaseSettings, IDomainSettings, ISizeSettings
    {
        public RdpSettings() : base(SessionType.FreeRdp)
        { }

        public string Domain { get; set; }

        /// <summary>
        /// Width and Height matter only when ScreenSizeMode is Custom; the other modes take their
        /// size from the window default or the screen.
        /// </summary>
        public ScreenSizeMode ScreenSizeMode { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public uint ScaleFactor { get; set; }
        public bool SmartSizing { get; set; }

        /// <summary>
        /// Bits per pixel.
        /// </summary>
        public int ColorDepth { get; set; }
        public RDPCodecLevel CodecLevel { get; set; }
        /// <summary>
        /// Flags combine with |; for example, DisableWallpaper | EnableFontSmoothing = 0x01 | 0x80
        /// = 0x81, and the alias names set the same bits.
        /// </summary>
        public RdpPerformanceFlags PerformanceFlags { get; set; }
        public bool Compression { get; set; }
        public bool BandWithAutoDetect { get; set; }
        public int KeepAliveInterval { get; set; }
        public int MinInputSendInterval { get; set; }
        public bool AutoReconnection { get; set; }
        public bool AllowBackgroundInput { get; set; }
        public string KeyboardLayoutStr { get; set; }
        public bool DisplayConnectionBar { get; set; }
        public bool BarPinned { get; set; }
        public bool EnableSuperPan { get; set; }
        public bool PublicMode { get; set; }

        public bool ConsoleMode { get; set; }
        public bool RestrictedAdminMode { get; set; }
        public bool EnableTLS { get; set; }
        public bool EnableNetworkLevelAuthentication { get; set; }
        public bool EnableCredSSPSuport { get; set; }

        public string GatewayHostname { get; set; }
        public string GatewayUsername { get; set; }
        public string GatewayDomain { get; set; }
        /// <summary>
        /// Gateway credentials are separate from the inherited Username and Password and from
        /// Domain above; GatewayPassword is a SecureString like Password.
        /// </summary>
        public SecureString GatewayPassword { get; set; }
        public bool GatewayBypassLocal { get; set; }
        /// <summary>
        /// RDPGatewayUsageMethod comes from Daldevel.RemoteDesktopManager, which is why this file
        /// has that using directive.
        /// </summary>
        public RDPGatewayUsageMethod GatewayUsageMethod { get; set; }
        /// <summary>
        /// These two are plain ints with no enum here, so their type does not restrict which values
        /// are stored.
        /// </summary>
        public int GatewayCredentialsSource { get; set; }
        public int GatewayProfileUsageMethod { get; set; }

        public string LoadBalanceInfo { get; set; }
        public string PreConnectionBlob { get; set; }
        public string AzureRoleName { get; set; }
        public int AzureInstanceID { get; set; }

        /// <summary>
        /// Each redirection is its own flag, so enabling RedirectAllDrives does not affect
        /// clipboard, printer, serial or smart-card devices.
        /// </summary>
        public bool RedirectClipboard { get; set; }
        public bool RedirectAllDrives { get; set; }
        public bool RedirectActiveX { get; set; }
        public bool UsesDevices { get; set; }
        public bool UsesPrinter { get; set; }
        public bool UsesSerialPorts { get; set; }
        public bool UsesSmartDevices { get; set; }
    }
}
