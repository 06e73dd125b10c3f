/*
 * Converts strings to and from zero-terminated UTF-8 buffers in unmanaged memory from
 * AllocHGlobal, which FreeNativeUtf8 releases, so each NativeUtf8FromString result needs a
 * matching FreeNativeUtf8. Reads a public key file in either the RFC 4716 SSH2 block format or the
 * one-line "type blob comment" format and returns the blob and comment. Maps proxy tunnel enum
 * values to proxy types, and completion codes to user-facing error text built from resource
 * strings. The methods share no state.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Daldevel.Launcher;
using Daldevel.Launcher.Api;

namespace Daldevel.Protocols
{
    public static class DaldevelProtocolsHelper
    {
        public static void FreeNativeUtf8(IntPtr nativeUtf8)
        {
            if (nativeUtf8 == IntPtr.Zero) return;
            Marshal.FreeHGlobal(nativeUtf8);
        }

        public static IntPtr NativeUtf8FromString(string managedString)
        {
            if (managedString == null)
                return IntPtr.Zero;

            int len = Encoding.UTF8.GetByteCount(managedString);
            // One byte more than the encoded length leaves a trailing zero, because new arrays
            // start zeroed; StringFromNativeUtf8 relies on that terminator. For example, "é"
            // encodes to 2 bytes, so the buffer is 3.
            byte[] buffer = new byte[len + 1];
            // Writes exactly len bytes, so the final zero byte stays in place.
            Encoding.UTF8.GetBytes(managedString, 0, managedString.Length, buffer, 0);
            IntPtr nativeUtf8 = Marshal.AllocHGlobal(buffer.Length);
            Marshal.Copy(buffer, 0, nativeUtf8, buffer.Length);
            return nativeUtf8;
        }

        public static string StringFromNativeUtf8(IntPtr nativeUtf8)
        {
            // A null pointer gives an empty string rather than null, so a round trip of null
            // returns "".
            if (nativeUtf8 == IntPtr.Zero)
                return string.Empty;
            // Counts bytes up to the first zero, so the input must be zero-terminated; the
            // terminator itself is not copied.
            int len = 0;
            while (Marshal.ReadByte(nativeUtf8, len) != 0) ++len;
            byte[] buffer = new byte[len];
            Marshal.Copy(nativeUtf8, buffer, 0, buffer.Length);
            return Encoding.UTF8.GetString(buffer);
        }

        public static void StringFromPublicKeyFile(string path, out string keyBlob, out string comment)
        {
            keyBlob = string.Empty;
            comment = string.Empty;
            
            var content = File.ReadAllText(path);
            // Splitting on both CR and LF with empty entries removed handles CRLF and LF endings
            // and also drops blank lines.
            var lines = content.Split(new[] {'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);
            if (lines[0].Equals("---- BEGIN SSH2 PUBLIC KEY ----"))
            {
                // True when the previous header line ended with a backslash, so the current line
                // continues it and is neither checked for a colon nor taken as a new Comment
                // header.
                var next = false;

                var commentLineIdx = -1;
                var i = 1;
                // Walks the header lines and stops at the first line that has no colon and is not
                // a continuation; i is then the first body line, and the body loop below starts
                // from it.
                for (; i < lines.Length; i++)
                {
                    if (!lines[i].Contains(":") && !next)
                    {
                        break;
                    }
                    if (lines[i].StartsWith("Comment:", true, CultureInfo.InvariantCulture) && !next)
                    {
                        commentLineIdx = i;
                    }
                    next = lines[i].EndsWith("\\");
                }

                if (commentLineIdx >= 0)
                {
                    // The prefix "Comment:" is 8 characters and is matched case-insensitively. For
                    // example, `Comment: "me\` followed by `@host"` joins to ` "me@host"`, which
                    // trims to `"me@host"`; quotes are kept.
                    comment = lines[commentLineIdx].Substring(8); // Comment:
                    while (comment.EndsWith("\\"))
                    {
                        comment = comment.Substring(0, comment.Length - 1);
                        commentLineIdx++;
                        comment += lines[commentLineIdx];
                    }
                    comment = comment.Trim();
                }

                // Joins the body lines without separators until the END marker, giving the blob as
                // one unbroken string.
                for (; i < lines.Length; i++)
                {
                    if (lines[i].Equals("---- END SSH2 PUBLIC KEY ----"))
                    {
                        break;
                    }
                    keyBlob += lines[i];
                }
            }
            else
            {
                // In the one-line format the fields are split on whitespace: [0] is the key type,
                // [1] the blob and [2] the comment. Only the first word of the comment is kept;
                // "ssh-rsa AAAA user@host" gives blob "AAAA" and comment "user@host".
                lines = content.Split(new[] {' ', '\t', '\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);
                if (lines.Length > 2)
                {
                    comment = lines[2];
                }
                if (lines.Length > 1)
                {
                    keyBlob = lines[1];
                }
            }
        }

        /// <summary>
        /// HTTPS tunnels map to the HTTP proxy type, and any unlisted value also falls back to
        /// HTTP.
        /// </summary>
        public static ProxyType ConvertProxyType(this ProxyTunnelType proxyTunnelType)
        {
            switch (proxyTunnelType)
            {
                case ProxyTunnelType.PROXY_TUNNEL_TYPE_HTTPS:
                    return ProxyType.PROXY_TYPE_HTTP;
                case ProxyTunnelType.PROXY_TUNNEL_TYPE_SOCKS4:
                    return ProxyType.PROXY_TYPE_SOCKS4;
                case ProxyTunnelType.PROXY_TUNNEL_TYPE_SOCKS4A:
                    return ProxyType.PROXY_TYPE_SOCKS4A;
                case ProxyTunnelType.PROXY_TUNNEL_TYPE_SOCKS5:
                    return ProxyType.PROXY_TYPE_SOCKS5;
                default:
                    return ProxyType.PROXY_TYPE_HTTP;
            }
        }

        /// <summary>
        /// Listed failure codes give a detailed message with the session name and the code.
        /// Refused-connection and permission codes give a single credentials message instead.
        /// </summary>
        public static string CompletionCodeToErrorMessage(this CompletionCode completionCode, string sessionName)
        {
            switch (completionCode)
            {
                case CompletionCode.FTP_FAIL:
                case CompletionCode.FTP_FAIL_ABORTED:
                case CompletionCode.FTP_FAIL_ACTIVE_MODE_CONFLICT:
                case CompletionCode.FTP_FAIL_BAD_REPLY:
                case CompletionCode.FTP_FAIL_BAD_SEQUENCE:
                case CompletionCode.FTP_FAIL_DATA_CONNECTION:
                case CompletionCode.FTP_FAIL_FILE_UNAVAILABLE:
                case CompletionCode.FTP_FAIL_INVALID_ARG:
                case CompletionCode.FTP_FAIL_NO_ACCOUNT:
                case CompletionCode.FTP_FAIL_NOT_IMPLEMENTED:
                case CompletionCode.FTP_FAIL_NOT_LOGGED_IN:
                case CompletionCode.FTP_FAIL_SERVER_ERROR:
                case CompletionCode.FTP_FAIL_SERVER_FULL:
                case CompletionCode.FTP_FAIL_SHUTTING_DOWN:
                case CompletionCode.FTP_FAIL_SOME_FILE_NOT_TRANSFERED:
                case CompletionCode.FTP_FAIL_SYNTAX_ERROR:
                case CompletionCode.FTP_FAIL_TIMEOUT:
                case CompletionCode.FTP_FAIL_UNEXPECTED_REPLY:
                case CompletionCode.FAIL:
                case CompletionCode.FAIL_ABORTED:
                case CompletionCode.FAIL_ADDRESS_NOT_AVAILABLE:
                case CompletionCode.FAIL_ADDRESS_USED:
                case CompletionCode.FAIL_ALREADY_CONNECTED:
                case CompletionCode.FAIL_BUFFER_TOO_SMALL:
                case CompletionCode.FAIL_CERTIFICATE_UNTRUSTED:
                case CompletionCode.FAIL_CONNECTION_RESET:
                case CompletionCode.FAIL_FILE_CORRUPTED:
                case CompletionCode.FAIL_FILE_DOES_EXIST:
                case CompletionCode.FAIL_FILE_TYPE_UNKNOWN:
                case CompletionCode.FAIL_HOST_NOT_FOUND:
                case CompletionCode.FAIL_HOST_UNREACHABLE:
                case CompletionCode.FAIL_INTERRUPTED:
                case CompletionCode.FAIL_INVALID_ARG:
                case CompletionCode.FAIL_LISTEN_DENIED:
                case CompletionCode.FAIL_NAME_TOO_LONG:
                case CompletionCode.FAIL_NEED_MORE_DATA:
                case CompletionCode.FAIL_NEED_PASSWORD:
                case CompletionCode.FAIL_NETWORK_DOWN:
                case CompletionCode.FAIL_NOT_CONNECTED:
                case CompletionCode.FAIL_NOT_IMPLEMENTED:
                case CompletionCode.FAIL_OUT_OF_MEMORY:
                case CompletionCode.FAIL_OUT_OF_STORAGE_SPACE:
                case CompletionCode.FAIL_OVERFLOW:
                case CompletionCode.FAIL_PATH_DOES_NOT_EXIST:
                case CompletionCode.FAIL_READ_ONLY:
                case CompletionCode.FAIL_REACHED_LIMIT:
                case CompletionCode.FAIL_TEMPORARY:
                case CompletionCode.FAIL_TIMEOUT:
                case CompletionCode.END_OF_FILE:
                    // The code is formatted with the enum's ToString, so the message shows its
                    // name, or its number if the value is not defined.
                    return string.Format("{0} {1}\n{2}: {3}", MsgResources.ErrorConnectingToHost, sessionName, UIResources.lblErrorCode, completionCode);
                case CompletionCode.FAIL_CONNECTION_REFUSED:
                case CompletionCode.FAIL_PERMISSION_DENIED:
                case CompletionCode.FTP_FAIL_LOGGIN_DENIED:
                case CompletionCode.FTP_FAIL_PERMISSION_DENIED:
                    return MsgResources.InvalidUserNameOrPasswordPleaseVerifyYourCredentials;
                default:
                    // Values not named above are sorted by number. Those in the ranges -4001,
                    // -4000, -3003 to -3000 and -2002 to -2000 get the detailed message, so -3001
                    // is detailed while -1 gets only the generic text.
                    var code = (int)completionCode;
                    if (code == -4001 || code == -4000 || (code >= -3003 && code <= -3000) || (code >= -2002 && code <= -2000))
                    {
                        return string.Format("{0} {1}\n{2}: {3}", MsgResources.ErrorConnectingToHost, sessionName, UIResources.lblErrorCode, completionCode);
                    }
                    return MsgResources.ErrorConnectingToHost;
            }
        }
    }
}
