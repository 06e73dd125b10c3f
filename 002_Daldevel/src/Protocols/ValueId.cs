/*
 * Names the integer codes of connection, proxy, security, SSH and terminal settings, so each
 * setting can be referred to by a fixed number.
 */
namespace Daldevel.Protocols
{
    /// <summary>
    /// Having no access modifier, the enum is internal to its assembly and backed by int.
    /// </summary>
    enum ValueId
    {
        /// <summary>
        /// Codes start at 1, so default(ValueId), which is 0, matches no named member.
        /// </summary>
        ID_VALUE_PORT = 1,
        ID_VALUE_PROXY_PORT = 2,
        ID_VALUE_PROXY_TYPE = 3,
        ID_VALUE_PROXY_RESOLVE_HINT = 4,
        ID_VALUE_USE_SSL = 5,
        ID_VALUE_FTP_SSL_IS_IMPLICIT = 6,
        ID_VALUE_FTP_SECURE_CONTROL_CHANNEL = 7,
        ID_VALUE_FTP_SECURE_DATA_CHANNEL = 8,
        ID_VALUE_SSL_DISABLE_TLS = 9,
        ID_VALUE_SSL_ENABLE_SSL_V3 = 10,
        ID_VALUE_VERBOSE_LEVEL = 11,
        ID_VALUE_NO_COMMAND_REPLY_LOG = 12,
        ID_VALUE_USE_AGENT = 13,
        ID_VALUE_TIMEOUT = 14,
        ID_VALUE_LOCAL_PORT = 15,
        ID_VALUE_TFTP_WINDOWSIZE = 16,
        ID_VALUE_TERMINAL_VIRTUAL_LINE_END = 17,
        ID_VALUE_TERMINAL_VIRTUAL_LINE_WRAP = 18,
        ID_VALUE_TERMINAL_LINE_COUNT_MAX = 19,
        ID_VALUE_SSH_TUNNELS_ONLY = 20,
        ID_VALUE_SSH_AGENT_FORWARDING = 21,
        ID_VALUE_PROXY_EXCLUDE_LOCAL = 22,
        ID_VALUE_INTERNET_PROTOCOL = 23,
        ID_VALUE_JUMP_PORT = 24,
        ID_VALUE_TCP_KEEP_ALIVE = 25,
        ID_VALUE_PING_INTERVAL = 26,
        ID_VALUE_X11_FORWARDING = 27,
        ID_VALUE_IS_POORMAN_GRAPHIC = 28,

        /// <summary>
        /// The numbering skips 29, so no member has that value and casting 29 yields an unnamed
        /// value.
        /// </summary>
        ID_VALUE_PLAYER_MAX_IDLE = 30,
        ID_VALUE_IS_INTERACTIVE_AUTH_ON_TERMINAL = 31,

        /// <summary>
        /// Codes 32 through 41 hold terminal key and line behavior options.
        /// </summary>
        ID_VALUE_IS_RXVT_HOME_END = 32,
        ID_VALUE_IS_BACKSPACE_CONTROL_H = 33,
        ID_VALUE_IS_CURSOR_KEY_ANSI = 34,
        ID_VALUE_IS_KEYPAD_NORMAL = 35,
        ID_VALUE_IS_AUTO_WRAP = 36,
        ID_VALUE_IS_APPLICATION_KEYPAD_DISABLED = 37,
        ID_VALUE_IS_BACKSPACE_NOT_DESTRUCTIVE = 38,
        ID_VALUE_IS_NEWLINE_ON_RETURN = 39,
        ID_VALUE_IS_RETURN_ON_NEWLINE = 40,
        ID_VALUE_FUNCTION_KEYS_MODE = 41,
        ID_VALUE_PRINT_OUTPUT = 42,
        ID_VALUE_43 = 43,
        ID_VALUE_USE_GSSAPI = 44,
        ID_VALUE_GSSAPI_FORWARDING = 45,
        ID_VALUE_PRINT_SUBSTITUTE_CHAR = 46,
        ID_VALUE_SSH_MIN_DH_SIZE = 47,
        ID_VALUE_TERMINAL_LOCAL_ECHO = 48,
        ID_VALUE_SSH_SKIP_ENV_VAR = 49,
    }
}
