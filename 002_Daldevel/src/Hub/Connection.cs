/*
 * Integer-backed option enums for connection settings, covering remote desktop, gateway,
 * credential, two-factor, VNC, Wayk, Wi-Fi, Telnet, terminal and X11 choices. The types hold no
 * behavior and share no state. Every member has an explicit number, so a cast carries that integer
 * rather than the name. Renaming a member keeps its integer, while renumbering changes what an
 * already stored integer maps to. Every enum except TerminalScriptType carries the
 * AngularModelGenerator attribute, and only VNCType passes it an Includes list.
 */
namespace Daldevel.Hub
{
    /// <summary>
    /// Default sits at 0, so a field of this type that is never assigned holds Default. None is the
    /// last value, 4, not 0.
    /// </summary>
    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum RDPScreenSizingMode
    {
        Default = 0,
        AutoScale = 1,
        FitToWindow = 2,
        Server = 3,
        None = 4,
    }

    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum RDPType
    {
        Normal = 0,
        Azure = 1,
        HyperV = 2,
    }

    /// <summary>
    /// RDP50 = 1 through RDP81 = 6 rise in the order the names suggest, but Default is 7 and the
    /// FreeRDP members are 8 and 9. A numeric test such as value &gt;= RDP70 therefore also matches
    /// Default, FreeRDP and FreeRDP7.
    /// </summary>
    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum RDPVersion
    {
        Unknown = 0,
        RDP50 = 1,
        RDP60 = 2,
        RDP61 = 3,
        RDP70 = 4,
        RDP80 = 5,
        RDP81 = 6,
        Default = 7,
        FreeRDP = 8,
        FreeRDP7 = 9,
    }

    /// <summary>
    /// Default is 0, so an unassigned value reads as Default rather than any of the three named
    /// modes.
    /// </summary>
    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum ReconnectMode
    {
        Default = 0,
        Full = 1,
        SmartReconnect = 2,
        Legacy = 3,
    }

    #region RDPGatewayProfileUsageMethod

    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum RDPGatewayProfileUsageMethod
    {
        Default = 0,
        Explicit = 1,
    }
    #endregion

    #region RDPGatewayUsageMethod

    /// <summary>
    /// Unlike most enums here, this one has no Default at 0. An unassigned value reads as
    /// ProxyModeNoneDirect, while ProxyModeDefault is 3.
    /// </summary>
    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum RDPGatewayUsageMethod
    {
        ProxyModeNoneDirect = 0,
        ModeDirect = 1,
        ProxyModeDetect = 2,
        ProxyModeDefault = 3,
        NoneDetect = 4,
    }
    #endregion

    #region RunAs
    /// <summary>
    /// Shares names and numbers 0 to 5 with ToolCredentialSource, so a cast between the two keeps
    /// those members. A ToolCredentialSource value from 6 to 9 cast to this type has no named
    /// member.
    /// </summary>
    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum RunAsCredentialSource
    {
        None = 0,
        CurrentSession = 1,
        Custom = 2,
        CredentialRepository = 3,
        MyDefault = 4,
        SameAsManagement = 5,
    }

    #endregion

    #region VPN
    /// <summary>
    /// Repeats RunAsCredentialSource for 0 to 5 and adds Personal, Inherited, Prompt and
    /// SpecifyAtExecution as 6 to 9. Keep 0 to 5 aligned with that enum, or casts between them will
    /// map to different members.
    /// </summary>
    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum ToolCredentialSource
    {
        None = 0,
        CurrentSession = 1,
        Custom = 2,
        CredentialRepository = 3,
        MyDefault = 4,
        SameAsManagement = 5,
        Personal = 6,
        Inherited = 7,
        Prompt = 8,
        SpecifyAtExecution = 9,
    }
    #endregion

    #region 2FA

    /// <summary>
    /// None at 0 means an unassigned value reads as no second factor. The other members run 1 to 10
    /// in declaration order.
    /// </summary>
    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum TwoFactorAuthenticationType
    {
        None = 0,
        GoogleAuthenticator = 1,
        Yubikey = 2,
        Email = 3,
        Sms = 4,
        Duo = 5,
        SafeNet = 6,
        AuthAnvil = 7,
        AzureMFA = 8,
        Radius = 9,
        VascoSoap = 10,
    }

    #endregion

    #region RDPScreenSize


    /// <summary>
    /// Only the R-prefixed members, such as R1024x768 = 4, spell out a width and height in the
    /// name. Default, FullScreen, Custom, CurrentScreenSize and CurrentWorkAreaSize do not. Numeric
    /// order does not follow width: R1440x900 is 8 but R1400x1050 is 9, so range checks on these
    /// values do not sort by size.
    /// </summary>
    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum ScreenSize
    {
        Default = 0,
        FullScreen = 1,
        R640x480 = 2,
        R800x600 = 3,
        R1024x768 = 4,
        R1152x864 = 5,
        R1280x800 = 6,
        R1280x1024 = 7,
        R1440x900 = 8,
        R1400x1050 = 9,
        R1600x1024 = 10,
        R1600x1200 = 11,
        R1600x1280 = 12,
        R1680x1050 = 13,
        R1900x1200 = 14,
        R1920x1200 = 15,
        R2048x1536 = 16,
        R2560x2048 = 17,
        R3200x2400 = 18,
        R3840x2400 = 19,
        Custom = 20,
        CurrentScreenSize = 21,
        CurrentWorkAreaSize = 22,
    }

    #endregion

    #region WayK

    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum WaykAuthType
    {
        Default = 0,
        PromptForPermission = 1,
        SecureRemotePassword = 2,
    }

    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum WaykQualityMode
    {
        Default = 0,
        Low = 1,
        Medium = 2,
        High = 3,
    }

    #endregion

    #region SoundHook

    /// <summary>
    /// There is no Default member here, so 0 is BringToThisComputer, and an unassigned value
    /// selects it.
    /// </summary>
    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum SoundHook
    {
        BringToThisComputer = 0,
        DoNotPlay = 1,
        LeaveAtRemoteComputer = 2,
    }

    #endregion

    #region Screen Color

    /// <summary>
    /// 0 is C256, the lowest depth, so an unassigned value selects it. The numbers then rise with
    /// bit depth up to C32Bits = 4.
    /// </summary>
    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum ScreenColor
    {
        C256 = 0,
        C15Bits = 1,
        C16Bits = 2,
        C24Bits = 3,
        C32Bits = 4,
    }

    #endregion

    #region VNC
    /// <summary>
    /// Here 0 is CFull and larger numbers mean fewer colors, the reverse of ScreenColor. For
    /// example, C256 is 0 in ScreenColor but 2 here, so the two cannot be converted by casting the
    /// integer.
    /// </summary>
    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum VNCColorDepth
    {
        CFull = 0,
        C8Bit = 1,
        C256 = 2,
        C64 = 3,
        C8 = 4,
        C8Grey = 5,
        C4Grey = 6,
        C2Grey = 7,
    }


    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum VNCCursorMode
    {
        TrackLocally = 0,
        RemoteDeal = 1,
        DontShowRemote = 2,
    }

    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum VNCEncoding
    {
        Default = 0,
        Auto = 1,
        CoRRE = 2,
        Hextile = 3,
        Raw = 4,
        RRE = 5,
        Tight = 6,
        Ultra = 7,
        Zlib = 8,
        ZlibHEX = 9,
        ZlibHalftone = 10,
        Zlib16Gray = 11,
        ZlibThousands = 12,
        Zrle = 13,
    }

    /// <summary>
    /// Includes is built from the integer casts of RealVNC and DefaultEmbeddedConfiguration, which
    /// gives { 0, 4 }. Because it uses casts rather than literals, the list follows those members
    /// if they are renumbered.
    /// </summary>
    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator(Includes = new[] { (int)VNCType.RealVNC, (int)VNCType.DefaultEmbeddedConfiguration })]
    public enum VNCType
    {
        RealVNC = 0,
        TightVNC = 1,
        UltraVNC = 2,
        Configured = 3,
        DefaultEmbeddedConfiguration = 4,
        RealVNCPlus = 5,
    }
    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum VNCEmbeddedType
    {
        Default = 0,
        UltraVNC = 1,
    }
    #endregion

    #region WIFI

    /// <summary>
    /// None at 0 means an unassigned value reads as no Wi-Fi security.
    /// </summary>
    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum WifiSecurity
    {
        None = 0,
        WEP = 1,
        WPA = 2,
        WPA2Personal = 3,
        WPA2Enterprise = 4,
    }

    #endregion WIFI

    #region RDPLogOffMethod

    /// <summary>
    /// Default is 0. Automatic is a separate member at 1, so the two are distinct values.
    /// </summary>
    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum RDPLogOffMethod
    {
        Default = 0,
        Automatic = 1,
        RDMAgent = 2,
        WMI = 3,
        Macro = 4,
    }
    #endregion

    #region TELNET Terminal

    /// <summary>
    /// None at 0 makes an unassigned value mean no proxy. Local is the highest value, 5.
    /// </summary>
    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum TelnetTerminalProxyType
    {
        None = 0,
        Socks4 = 1,
        Socks5 = 2,
        Http = 3,
        Telnet = 4,
        Local = 5,
    }

    /// <summary>
    /// Automatic, rather than Yes or No, sits at 0, so an unassigned value holds Automatic.
    /// </summary>
    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum TelnetTerminalDnsLookupType
    {
        Automatic = 0,
        Yes = 1,
        No = 2
    }

    #endregion

    #region Terminal
    /// <summary>
    /// Most terminal enums below put Default at 0 ahead of their explicit choices. An unassigned
    /// setting therefore reads as Default, not as On, Off or any other concrete mode.
    /// </summary>
    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum TerminalAutoWrap
    {
        Default = 0,
        On = 1,
        Off = 2,
    }

    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum TerminalBackspaceKeyMode
    {
        Default = 0,
        ControlH = 1,
        ControlQuestionMark = 2,
    }

    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum TerminalBellMode
    {
        Default = 0,
        None = 1,
        Sound = 2,
        Visual = 3,
    }

    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum TerminalCursorBlink
    {
        Default = 0,
        On = 1,
        Off = 2,
    }

    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum TerminalCursorKeyMode
    {
        Default = 0,
        Normal = 1,
        Application = 2,
    }

    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum TerminalCursorType
    {
        Default = 0,
        Block = 1,
        Underline = 2,
        VerticalLine = 3,
    }

    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum TerminalDisconnectAction
    {
        Default = 0,
        Close = 1,
        KeepOpen = 2,
        Reconnect = 3,
    }

    /// <summary>
    /// Values run without gaps from 0 to 36 in declaration order. There is no ISO_8859_12 member,
    /// so ISO_8859_13 takes 14, directly after ISO_8859_11 at 13.
    /// </summary>
    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum TerminalEncoding
    {
        Default = 0,
        UseFontEncoding = 1,
        UTF_8 = 2,
        ISO_8859_1 = 3,
        ISO_8859_2 = 4,
        ISO_8859_3 = 5,
        ISO_8859_4 = 6,
        ISO_8859_5 = 7,
        ISO_8859_6 = 8,
        ISO_8859_7 = 9,
        ISO_8859_8 = 10,
        ISO_8859_9 = 11,
        ISO_8859_10 = 12,
        ISO_8859_11 = 13,
        ISO_8859_13 = 14,
        ISO_8859_14 = 15,
        ISO_8859_15 = 16,
        ISO_8859_16 = 17,
        KOI8_U = 18,
        KOI8_R = 19,
        HP_ROMAN8 = 20,
        VSCII = 21,
        DEC_MCS = 22,
        Win1250 = 23,
        Win1251 = 24,
        Win1252 = 25,
        Win1253 = 26,
        Win1254 = 27,
        Win1255 = 28,
        Win1256 = 29,
        Win1257 = 30,
        Win1258 = 31,
        CP437 = 32,
        CP620 = 33,
        CP819 = 34,
        CP852 = 35,
        CP878 = 36,
    }

    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum TerminalFontMode
    {
        Default = 0,
        Override = 1,
    }

    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum TerminalFontQuality
    {
        Default = 0,
        AntiAliased = 1,
        NonAntiAliased = 2,
        ClearType = 3,
    }

    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum TerminalFunctionKeysMode
    {
        Default = 0,
        EscN = 1,
        Linux = 2,
        XtermR6 = 3,
        VT400 = 4,
        VT100Plus = 5,
        SCO = 6,
    }

    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum TerminalHomeEndKeyMode
    {
        Default = 0,
        Standard = 1,
        Rxvt = 2,
    }

    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum TerminalKeypadMode
    {
        Default = 0,
        Enable = 1,
        Disable = 2,
    }

    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum TerminalLocalEcho
    {
        Default = 0,
        Auto = 1,
        On = 2,
        Off = 3,
    }

    /// <summary>
    /// There is no Default member here, so 0 is Event, and an unassigned value selects it.
    /// </summary>
    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum TerminalLogMode
    {
        Event = 0,
        AllPrintableOutput = 1,
    }

    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum TerminalLogOverwriteMode
    {
        Default = 0,
        Prompt = 1,
        Append = 2,
        Overwrite = 3,
    }

    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum TerminalMouseClickMode
    {
        Default = 0,
        Windows = 1,
        Compromise = 2,
        XTerm = 3,
    }

    /// <summary>
    /// This is the only enum in the namespace without the AngularModelGenerator attribute.
    /// </summary>
    public enum TerminalScriptType
    {
        Commands = 0,
        ScriptFile = 1,
        TypingMacro = 2,
    }
    #endregion

    #region X11
    /// <summary>
    /// Default is 0, ahead of the two named protocols at 1 and 2.
    /// </summary>
    [Daldevel.Hub.Interoperability.Common.Attributes.AngularModelGenerator]
    public enum X11AuthenticationProtocol
    {
        Default = 0,
        MITMagicCookie1 = 1,
        XDMAuthorization1 = 2,
    }
    #endregion X11
}
