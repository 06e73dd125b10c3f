using System;

namespace Daldevel.Hub.Interoperability.Common
{
    /// <summary>
    /// One value of an entry. The values sit in the array that fits their type; a property that
    /// holds entries has no type and uses Entries.
    /// </summary>
    public class AssetProperty
    {
        public string PropertyDefinitionKey { get; set; }

        public AssetPropertyType? PropertyTypeID { get; set; }

        public long[] IntegerValues { get; set; }

        public string[] StringValues { get; set; }

        public bool[] BooleanValues { get; set; }

        public DateTime[] DateValues { get; set; }

        public AssetEmbeddedOrReferencedEntry[] Entries { get; set; }
    }

    /// <summary>
    /// Flags, as the models' raw values show: the value type in bits 8-15, Enumeration in the low
    /// byte and the enumeration's id in bits 16-23 (0x260302 = Integer | Enumeration |
    /// InternetProtocol). The ids that no raw value shows are numbered here from 0x40.
    /// </summary>
    [Flags]
    public enum AssetPropertyType
    {
        Enumeration = 0x2,
        String = 0x100,
        Boolean = 0x200,
        Integer = 0x300,
        KeyboardHook = 0x0D0000,
        InternetProtocol = 0x260000,
        TelnetTerminalDnsLookupType = 0x380000,
        TelnetTerminalProxyType = 0x3A0000,
        AuthenticationType = 0x400000,
        ConnectionType = 0x410000,
        Custom = 0x420000,
        DefaultBoolean = 0x430000,
        HostnameIPAddress = 0x440000,
        PerformanceMode = 0x450000,
        PortNumber = 0x460000,
        PrivateKeyType = 0x470000,
        ProxyMode = 0x480000,
        TerminalAutoWrap = 0x490000,
        TerminalBackspaceKeyMode = 0x4A0000,
        TerminalBellMode = 0x4B0000,
        TerminalCursorBlink = 0x4C0000,
        TerminalCursorKeyMode = 0x4D0000,
        TerminalCursorType = 0x4E0000,
        TerminalDisconnectAction = 0x4F0000,
        TerminalEncoding = 0x500000,
        TerminalFontMode = 0x510000,
        TerminalFunctionKeysMode = 0x520000,
        TerminalHomeEndKeyMode = 0x530000,
        TerminalKeypadMode = 0x540000,
        TerminalLocalEcho = 0x550000,
        TerminalLogMode = 0x560000,
        TerminalLogOverwriteMode = 0x570000,
        TerminalMouseClickMode = 0x580000,
        ToolCredentialSource = 0x590000,
        X11AuthenticationProtocol = 0x5A0000,
        YesNo = 0x5B0000
    }
}
