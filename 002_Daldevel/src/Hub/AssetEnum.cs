/*
 * Defines the Hub asset enumerations, each tagged with AngularModelGenerator: error codes, history
 * and log actions, security areas, connection and document types, and assorted option settings.
 * Most members carry explicit numbers, so reordering or inserting a member leaves existing values
 * unchanged. Several enums share member names but use different numbers, so casting an integer
 * from one to another does not keep its meaning. Two are Flags enums whose composite members
 * contain the bits of simpler ones. Some attribute usages pass Includes or Excludes lists of
 * integer values.
 */
using System;

using Daldevel.Hub.Interoperability.Common.Attributes;

namespace Daldevel.Hub
{
    /// <summary>
    /// Represents Hub.Asset error detection up to the most detailed level about
    /// where it occurs.
    /// </summary>
    [AngularModelGenerator]
    public enum AssetError
    {
        /// <summary>
        /// Codes are grouped by hundreds: 101 to 115 for invalid items, 301 to 320 for missing
        /// items or denied permission, 401 to 419 for duplicates, and 501 to 507 for conflicts such
        /// as circular references or items still referred to. Integer division by 100 gives the
        /// group; for example, 505 / 100 = 5 places ReferredElement among the conflicts.
        /// </summary>
        InvalidDefinition = 101,
        InvalidElement = 102,
        InvalidElementSecurity = 103,
        InvalidAttachment = 104,
        InvalidElementSearch = 105,
        InvalidHandbook = 106,
        InvalidHandbookFile = 107,
        InvalidHandbookPage = 108,
        InvalidRepository = 109,
        InvalidRepositorySecurity = 110,
        InvalidDataSourceSecurity = 111,
        InvalidPasswordTemplate = 112,
        InvalidDataSource = 113,
        InvalidRole = 114,
        InvalidUser = 115,

        /// <summary>
        /// Most codes in this block combine "not found" and "denied permission" into one value, for
        /// example 305, so the value alone cannot tell the two cases apart. 310 is not assigned, so
        /// the block is not contiguous.
        /// </summary>
        DefinitionNotFoundOrDeniedPermission = 301,
        PropertyNotFound = 302,
        PropertyTypeNotFound = 303,
        SecurityRightNotFoundOrWrongArea = 304,
        ElementNotFoundOrDeniedPermission = 305,
        UserOrRoleNotFound = 306,
        AttachmentNotFoundOrDeniedPermission = 307,
        ConnectionNotFound = 308,
        RepositoryNotFoundOrDeniedPermission = 309,
        HandbookNotFoundOrDeniedPermission = 311,
        HandbookFileNotFoundOrDeniedPermission = 312,
        HandbookPageNotFoundOrDeniedPermission = 313,
        DataSourceDeniedPermission = 314,
        DocumentNotFound = 315,
        PasswordTemplateNotFoundOrDeniedPermission = 316,
        RoleNotFoundOrDeniedPermission = 317,
        UserNotFoundOrDeniedPermission = 318,
        TokenNotFound = 319,
        AccountNotFound = 320,

        /// <summary>
        /// 416 is followed by 418, so 417 is not assigned in this block.
        /// </summary>
        DuplicateDefinitionKey = 401,
        DuplicatePropertyKey = 402,
        DuplicateElementID = 403,
        DuplicateElementName = 404,
        DuplicateHandbookFileName = 405,
        DuplicateHandbookPageID = 406,
        DuplicateHandbookPageTitle = 407,
        DuplicateRepositoryName = 408,
        DuplicateAttachmentName = 409,
        DuplicateAttachmentID = 410,
        DuplicateHandbookID = 411,
        DuplicateHandbookFileID = 412,
        DuplicateRepositoryID = 413,
        DuplicatePasswordTemplateID = 414,
        DuplicatePasswordTemplateName = 415,
        DuplicateUserOrRoleID = 416,
        DuplicateUserEmail = 418,
        DuplicateRoleDisplayName = 419,

        CircularFolderReference = 501,
        ElementSearchCriteriaTooBroad = 502,
        DependantRepositories = 503,
        ReferredDefinition = 504,
        ReferredElement = 505,
        ReferredPasswordTemplate = 506,
        IncompatibleDatabase = 507
    }

    /// <summary>
    /// Numbering starts at one, so the default value 0 of an unassigned field matches no member and
    /// formats as the digit 0.
    /// </summary>
    [AngularModelGenerator]
    public enum AssetHistoryAction
    {
        Insert = 1,
        Restore = 2,
        Update = 3,
        Delete = 4,
    }

    /// <summary>
    /// The names match AssetLogArea, but the numbers do not: Element is 3 here and 6 there. Only
    /// DataSource (1) and Repository (2) line up under an integer cast.
    /// </summary>
    [AngularModelGenerator]
    public enum AssetSecurityArea
    {
        DataSource = 1,
        Repository = 2,
        Element = 3,
    }

    /// <summary>
    /// Values run from 1 to 6 with no zero member.
    /// </summary>
    [AngularModelGenerator]
    public enum AssetSecurityCategory
    {
        General = 1,
        Security = 2,
        Attachments = 3,
        Handbooks = 4,
        Auditing = 5,
        Definitions = 6,
    }

    /// <summary>
    /// None is 0, so an unassigned field reads as None. Warning and Error are each one lower than
    /// the matching members of PasswordBreachValidation (1 against 2, 2 against 3), so a direct
    /// integer cast between the two enums shifts the meaning.
    /// </summary>
    [AngularModelGenerator]
    public enum BreachVerificationLevel
    {
        None = 0,
        Warning = 1,
        Error = 2,
    }

    /// <summary>
    /// Text is 0, so a field that was never assigned reads as Text.
    /// </summary>
    [AngularModelGenerator]
    public enum CustomFieldValueType
    {
        Text = 0,
        Boolean = 1,
        Hidden = 2,
    }

    /// <summary>
    /// Because LastWeek holds 0, default(DateFilter) is LastWeek rather than Today or Custom.
    /// Values run from 0 to 10 with no gap.
    /// </summary>
    [AngularModelGenerator]
    public enum DateFilter
    {
        // Important: We are using the same values as ConnectionDateModifiedFilter, so any modification should be carefully evaluated. Older values should be reserved.
        LastWeek = 0,
        Today = 1,
        Yesterday = 2,
        Custom = 3,
        LastMonth = 4,
        CurrentMonth = 5,
        Last7Days = 6,
        Last30Days = 7,
        Last31Days = 8,
        Last60Days = 9,
        Last90Days = 10
    }

    /// <summary>
    /// Values are implicit (Default 0, True 1, False 2), so an unset field reads as Default and
    /// False is not the zero value. Reordering the members would renumber them.
    /// </summary>
    [AngularModelGenerator]
    public enum DefaultBoolean
    {
        Default,
        True,
        False,
    }

    /// <summary>
    /// Members are numbered explicitly from 0 to 111 with none skipped, so Undefined is the default
    /// and the next free value is 112.
    /// </summary>
    [AngularModelGenerator]
    public enum ConnectionType
    {
        Undefined = 0,
        RDPConfigured = 1,
        RDPFilename = 2,
        CommandLine = 3,
        VNC = 4,
        WebBrowser = 5,
        LogMeIn = 6,
        TeamViewer = 7,
        Putty = 8,
        Ftp = 9,
        VirtualPC = 10,
        Radmin = 11,
        Dameware = 12,
        VMWare = 13,
        PCAnywhere = 14,
        ICA = 15,
        XWindow = 16,
        HyperV = 17,
        AddOn = 18, // Do not use, will maybe be replace by DataEntry in future version
        RemoteAssistance = 19,
        VPN = 20,
        VirtualBox = 21,
        VMRC = 22,
        XenServer = 23,
        WindowsVirtualPC = 24,
        Group = 25, // Do not use, will maybe be replace by TemplateGroup in future version
        Credential = 26, // Do not use, will maybe be replace by Contact in future version
        HpRgs = 27,
        Desktone = 28,
        ApplicationTool = 29,
        SessionTool = 30,
        Contact = 31, // Will maybe be renamed Credential
        DataEntry = 32,
        DataReport = 33,
        Agent = 34, // Not to be visible on Rdm Client side, internal type, not imported.
        Computer = 35, // Not to be used on Rdm side, reserved type for device sync.
        DropBox = 36,
        S3 = 37,
        AzureStorage = 38,
        CitrixWeb = 39,
        PowerShell = 40,
        HostSessionTool = 41,
        Shortcut = 42,
        IntelAMT = 43,
        Azure = 44,
        Document = 45, // For importd only, not to be used inside Connections system
        VMWareConsole = 46,
        InventoryReport = 47,
        SkyDrive = 48,
        ScreenConnect = 49,
        AzureTableStorage = 50,
        AzureQueueStorage = 51,
        TemplateGroup = 52,
        Host = 53,
        Database = 54,
        Customer = 55,
        ADConsole = 56,
        Aws = 57,
        SNMPReport = 58,
        Sync = 59, // Internal type, not to be used by users.
        Gateway = 60,
        PlayList = 61,
        TerminalConsole = 62,
        PSExec = 63,
        AppleRemoteDesktop = 64, // Do not use, reserved para Mk2
        Spiceworks = 65,
        // Launcher Connection Support
        DeskRoll = 66,
        SecureCRT = 67,
        Iterm = 68,
        // End
        Sheet = 69, // Reserved for KPI and BI integration
        Splunk = 70,
        PortForward = 71,
        TeamViewerConsole = 72,
        ScreenHero = 73,
        Telnet = 74,
        Serial = 75,
        SSHTunnel = 76,
        SSHShell = 77,
        ResetPassword = 78,
        Wayk = 79,
        ControlUp = 80,
        DataSource = 81,
        ChromeRemoteDesktop = 82,
        RDCommander = 83,
        IDrac = 84,
        Ilo = 85,
        WebDav = 86,
        BeyondTrustPasswordSafeConsole = 87,
        DaldevelProxy = 88,
        FtpNative = 89,
        PowerShellRemoteConsole = 90,
        ProxyTunnel = 91,
        Root = 92,
        BeyondTrustPasswordSafe = 93,
        FileExplorer = 94,
        Scp = 95,
        Sftp = 96,
        AzureBlobStorage = 97,
        TFtp = 98,
        GoToAssist = 99,
        IPTable = 100,
        Hub = 101,
        GoogleDrive = 102,
        GoogleCloud = 103,
        NoVNC = 104,
        Splashtop = 105,
        JumpDesktop = 106,
        BoxNet = 107,
        MSPAnywhere = 108,
        Repository = 109,
        CyberArkPSM = 110,
        CloudBerryRemoteAssistant = 111,
    }

    [AngularModelGenerator]
    public enum CmdParamDataType
    {
        Unused = 0,
        Text = 1,
    }

    [AngularModelGenerator]
    public enum CommandLineCaptureOutputMode
    {
        Default = 0,
        File = 1,
    }

    /// <summary>
    /// Default is 0, so an unset mode is Default. The members are plain values, not flags, so
    /// KeepOpen and Capture cannot be combined.
    /// </summary>
    [AngularModelGenerator]
    public enum CommandLineExecutionMode
    {
        Default = 0,
        KeepOpen = 1,
        Capture = 2,
    }

    [AngularModelGenerator]
    public enum InternetProtocol
    {
        Default = 0,
        IPv4 = 1,
        IPv6 = 2,
    }

    [AngularModelGenerator]
    public enum KeyboardHook
    {
        OnTheLocalComputer = 0,
        OnTheRemoteComputer = 1,
        InFullScreenMode = 2,
    }

    /// <summary>
    /// NoKey is 0, so a field never assigned reads as having no key.
    /// </summary>
    [AngularModelGenerator]
    public enum PrivateKeyType
    {
        NoKey = 0,
        File = 1,
        Data = 2,
        Link = 3,
        MyDefault = 4,
        PrivateVault = 5,
    }

    [AngularModelGenerator(Includes = new[]
    {
        0,
        4,
    })]
    public enum RDPApplicationExternal
    {
        Default = 0,
        Thinstuff = 1,
    }

    [AngularModelGenerator]
    public enum RDPClientSpec
    {
        Default = 0,
        FullMode = 1,
        ThinClientMode = 2,
        SmallCacheMode = 3,
    }

    /// <summary>
    /// Values 2 and 3 are not assigned, so AskMeLater is 4 and GatewayAccessToken is 5; the numbers
    /// cannot be derived from member order.
    /// </summary>
    [AngularModelGenerator]
    public enum RDPGatewayCredentialsSource
    {
        UserPassword = 0,
        Smartcard = 1,
        AskMeLater = 4,
        GatewayAccessToken = 5,
    }

    [AngularModelGenerator]
    public enum PortForwardMode
    {
        Local = 0,
        Remote = 1,
        Dynamic = 2,
    }

    /// <summary>
    /// Starts at 1, so 0 matches no member.
    /// </summary>
    [AngularModelGenerator]
    public enum PasswordBreachValidation
    {
        Accept = 1,
        ShowPasswordBreachWarning = 2,
        ShowPasswordBreachError = 3,
    }

    /// <summary>
    /// Default is 0, and the remaining kinds run from 1 to 19 without gaps.
    /// </summary>
    [AngularModelGenerator]
    public enum DocumentConnectionType // type de provider
    {
        Default = 0,
        Word = 1,
        Excel = 2,
        PowerPoint = 3,
        Image = 4,
        Visio = 5,
        OneNote = 6,
        PDF = 7,
        Certificate = 8,
        Text = 9,
        PhoneBook = 10,
        PrivateKey = 11,
        Email = 12,
        Spreadsheet = 13,
        RichText = 14,
        Video = 15,
        Html = 16, // big html
        HtmlEditor = 17, // small internal editor (ie : link contact custom field)
        DataSourceConfiguration = 18,
        TextPlain = 19 // import without conversion (ie: import file RDCMan)
    }

    [AngularModelGenerator]
    public enum DocumentDataMode
    {
        Link = 0, // a file is open directly from its file path ( NoteFilename property )
        EmbeddedInConnection = 1, // data are stored inside the Data field. They can be extracted from there
        EmbeddedInAttachment = 2, // document is attached to a connection and data are embedded in the attachment stream. No Notefilename.
        Url = 3 // same as normal link, but uri starts with protocol. Support import dropped.
    }

    /// <summary>
    /// AppleToken is 0, so an unset field reads as AppleToken rather than Password.
    /// </summary>
    [AngularModelGenerator]
    public enum EmailAuthenticationType
    {
        AppleToken = 0,
        HTTPMD5Digest = 1,
        MD5ChallengeResponse = 2,
        NTLM = 3,
        Password = 4
    }

    [AngularModelGenerator]
    public enum Gender
    {
        Unspecified = 0,	// M\Mme
        Male = 1,			// M.
        Female = 2			// Mme
    }

    [AngularModelGenerator]
    public enum MessageCategory
    {
        Default = 0,
        Information = 1,
        Warning = 2,
        Urgent = 3,
    }

    /// <summary>
    /// Values are implicit, from Cancel 0 to AddAll 6. The Includes list takes them through casts,
    /// yielding 0 and 4, so these entries follow the members if they are ever reordered.
    /// </summary>
    [AngularModelGenerator(Includes = new[]
    {
        (int)DuplicateAction.Cancel,
        (int)DuplicateAction.OverwriteAll,
    })]
    public enum DuplicateAction
    {
        Cancel,
        Ignore,
        IgnoreAll,
        Overwrite,
        OverwriteAll,
        Add,
        AddAll,
    }

    /// <summary>
    /// Each wider mode adds one bit to the previous one: Cache is 1, ReadOnly is 3 (1|2) and
    /// ReadWrite is 7 (3|4). So HasFlag(Cache) is true for all three non-zero modes, and
    /// ReadWrite.HasFlag(ReadOnly) is true because 7 &amp; 3 == 3. HasFlag(Disabled) is true for
    /// any value, because Disabled has no bits.
    /// </summary>
    [AngularModelGenerator]
    [Flags]
    public enum OfflineMode
    {
        Disabled = 0,
        Cache = 1,
        ReadOnly = 3, // Offline-ReadOnly and Cache (includes Cache flag)
        ReadWrite = 7, // Offline-ReadWrite, ReadOnly and Cache (includes ReadOnly flag)
    }

    /// <summary>
    /// Element is 4 | 2 = 6, so it carries the Repository bit: Element.HasFlag(Repository) is true.
    /// Only DataSource (1) shares no bit with the others.
    /// </summary>
    [AngularModelGenerator(Excludes = new[]
    {
        0,
    })]
    [Flags]
    public enum AssetLogArea
    {
        DataSource = 1,
        Repository = 2,
        Element = 4 | 2,
    }

    /// <summary>
    /// Each group starts one past a multiple of 512, so value / 512 gives the group: users 2, roles
    /// 3, definitions 4, password templates 5, repositories 6, elements 7, passwords 8, attachments
    /// 9, handbook pages 11 and handbook files 12. The data source group sits in block 0, and block
    /// 10 (5120 to 5631) is unused. For example, 3592 / 512 = 7, an element message.
    /// </summary>
    [AngularModelGenerator]
    public enum AssetLogMessageType
    {
        DataSourceSecurityChanged = 1,
        DataSourceChanged = 2,
        PasswordTemplateSettingsChanged = 3,

        UserAdded = 1025,
        UserEdited = 1026,
        UserDeleted = 1027,
        UserInvited = 1028,
        UserReinvited = 1029,
        UserDisinvited = 1030,
        UserJoined = 1031,
        UserLogin = 1032,
        UserLogout = 1033,
        UserLockedOut = 1034,

        RoleAdded = 1537,
        RoleEdited = 1538,
        RoleDeleted = 1539,

        DefinitionAdded = 2049,
        DefinitionEdited = 2050,
        DefinitionDeleted = 2051,

        PasswordTemplateAdded = 2561,
        PasswordTemplateEdited = 2562,
        PasswordTemplateDeleted = 2563,

        RepositoryAdded = 3073,
        RepositoryEdited = 3074,
        RepositoryDeleted = 3075,
        RepositorySecurityChanged = 3076,

        EntryAdded = 3585,
        FolderAdded = 3586,
        EntryEdited = 3587,
        FolderEdited = 3588,
        EntryDeleted = 3589,
        FolderDeleted = 3590,
        ElementSecurityChanged = 3591,
        EntryMoved = 3592,
        FolderMoved = 3593,
        DocumentUploaded = 3594,
        DocumentOpened = 3595,
        EntryCopied = 3596,
        EntryRestored = 3597,

        PasswordChanged = 4097,
        PasswordRevealed = 4098,
        CredentialsResolved = 4099,
        PasswordHistoryCleared = 4100,
        PasswordUsed = 4101,

        AttachmentAdded = 4609,
        AttachmentEdited = 4610,
        AttachmentDeleted = 4611,
        AttachmentUploaded = 4612,
        AttachmentOpened = 4613,

        HandbookPageAdded = 5633,
        HandbookPageEdited = 5634,
        HandbookPageDeleted = 5635,

        HandbookFileAdded = 6145,
        HandbookFileEdited = 6146,
        HandbookFileDeleted = 6147,
    }

    /// <summary>
    /// Every value is a multiple of 16, so value / 16 gives 1 to 12 in declaration order; for
    /// example, Element 112 / 16 = 7. From User onward these quotients equal the group numbers of
    /// AssetLogMessageType (value / 512): User 2 matches UserAdded 1025, and Element 7 matches
    /// EntryAdded 3585.
    /// </summary>
    [AngularModelGenerator(Excludes = new[]
    {
        0,
    })]
    public enum AssetLogItemReferenceType
    {
        Account = 16,
        User = 32,
        Role = 48,
        Definition = 64,
        PasswordTemplate = 80,
        Repository = 96,
        Element = 112,
        Password = 128,
        Attachment = 144,
        Handbook = 160,
        HandbookPage = 176,
        HandbookFile = 192,
    }

    /// <summary>
    /// Default 0 is separate from None 1, so an unset value can be told apart from an explicit
    /// None.
    /// </summary>
    [AngularModelGenerator]
    public enum AssetSupportEmbedded
    {
        Default = 0,
        None = 1,
        Optional = 2,
        Required = 3,
    }

    [AngularModelGenerator]
    public enum AuthentificationLevel
    {
        ConnectDontWarnMe = 0,
        DontConnect = 1,
        WarnMe = 2,
    }


    [AngularModelGenerator(Includes = new[]
    {
        0,
        4,
    })]
    public enum ProxyMode
    {
        None = 0,
        Link = 1,
        Custom = 2,
    }
}
