/*
 * Builds a configured transfer client for a saved session. It picks the client class from the
 * session's protocol and copies host, credentials, logging, SSH key and proxy settings from the
 * matching settings subtype. TryCreateFtpControl is the entry point; it hands off to one private
 * builder per protocol, and each builder returns a populated client without opening a connection.
 * Secure-string fields are converted to plain strings as they are copied. Every builder sets a
 * fixed transfer buffer size of 20000, and the FTP and WebDAV builders let an SSH tunnel take
 * precedence over an ordinary proxy.
 */
using Daldevel.Launcher.Api;
using Daldevel.Protocols;

namespace Daldevel.Launcher.DaldevelProtocols.Factory
{
    /// <summary>
    /// Factory to create FTP/SFTP/SCP/WebDav clients
    /// </summary>
    public static class FtpFactory
    {
        /// <summary>
        /// Create File transfer client which support FTP/SFTP/SCP/WebDav.
        /// </summary>
        /// <param name="settings">File transfer setting.</param>
        /// <param name="client">IDaldevelProtocolsClient.</param>
        public static bool TryCreateFtpControl(SessionSettings settings, out IDaldevelProtocolsClient client)
        {
            // Only four session types produce a client; any other value falls through to the false
            // result with a null client, so callers must check the return value before using the
            // client.
            switch (settings.SessionType)
            {
                case SessionType.FTP:
                    // The builder receives the settings cast with as to the subtype named by
                    // SessionType; the cast yields that subtype only when the object's runtime
                    // type agrees with SessionType.
                    client = CreateFtpClient(settings as FtpSettings);
                    return true;
                case SessionType.SFTP:
                    client = CreateSftpClient(settings as SftpSettings);
                    return true;
                case SessionType.WebDAV:
                    client = CreateWebDavClient(settings as WebDavSettings);
                    return true;
                case SessionType.Scp:
                    client = CreateScpClient(settings as ScpSettings);
                    return true;
            }

            // An out parameter must be assigned on every path, so the unsupported case sets the
            // client to null explicitly.
            client = null;
            return false;
        }

        /// <summary>
        /// Builds a WebDAV client from the direct connection fields, then adds at most one routing
        /// mode: an SSH tunnel when UseOverSsh is set, otherwise an ordinary proxy when UseProxy is
        /// set.
        /// </summary>
        private static WebDavClient CreateWebDavClient(WebDavSettings webdavSettings)
        {
            var webdavClient = new WebDavClient
            {
                TransferBufferSize = 20000,
                UseSsl = webdavSettings.UseWebDavSSL,
                Host = webdavSettings.Hostname,
                Port = webdavSettings.Port,
                User = webdavSettings.Username,
                Password = webdavSettings.Password.FromSecureString(),
                VerboseLevel = (short)webdavSettings.VerboseLevel,
                IsCommandReplyLogEnabled = webdavSettings.CommandReplyLogEnabled
            };

            // The SSH tunnel is checked first, so when both UseOverSsh and UseProxy are true the
            // ordinary proxy settings are ignored entirely.
            if (webdavSettings.UseOverSsh)
            {
                webdavClient.ProxyType = Daldevel.Protocols.ProxyType.PROXY_TYPE_SSH;
                webdavClient.ProxyHost = webdavSettings.HostOverSsh;
                webdavClient.ProxyPort = webdavSettings.PortOverSsh;
                webdavClient.ProxyUser = webdavSettings.UsernameOverSsh;
                webdavClient.ProxyPassword = webdavSettings.PasswordOverSsh.FromSecureString();


                // Key data and its passphrase are copied only when a key type other than None is
                // chosen; otherwise SshKeyData and SshKeyPassword stay unset and only the tunnel
                // password is supplied.
                if (webdavSettings.PrivateKeyTypeOverSsh != PrivateKeyType.None)
                {
                    webdavClient.SshKeyData = SecureStringHelper.ToString(webdavSettings.PrivateKeyDataOverSsh);
                    webdavClient.SshKeyPassword = webdavSettings.PrivateKeyPassphraseOverSsh.FromSecureString();
                }

            }
            else if (webdavSettings.UseProxy)
            {
                // The configured port is stored first and may be replaced below, because the
                // defaulting rules read the value already on the client.
                webdavClient.ProxyHost = webdavSettings.ProxyUrl;
                webdavClient.ProxyPort = webdavSettings.ProxyPort;
                webdavClient.ProxyUser = webdavSettings.ProxyUserName;
                webdavClient.ProxyPassword = webdavSettings.ProxyPasswordItem.FromSecureString();

                // WebDAV reads ProxyTunnelType, while FTP and SFTP read FtpProxyType. A tunnel
                // type matching none of the four branches leaves ProxyType as the client had it,
                // while host, port and credentials are still set.
                if (webdavSettings.ProxyTunnelType == ProxyTunnelType.Http)
                {
                    webdavClient.ProxyType = Daldevel.Protocols.ProxyType.PROXY_TYPE_HTTP;
                    // A port of 0 counts as unset: for HTTP it becomes 0x50, and for the three
                    // SOCKS kinds it becomes 0x438. A nonzero port such as 8080 passes through
                    // unchanged.
                    webdavClient.ProxyPort = webdavClient.ProxyPort == 0 ? 0x50 : webdavClient.ProxyPort;
                }
                else if (webdavSettings.ProxyTunnelType == ProxyTunnelType.Socks4)
                {
                    webdavClient.ProxyType = Daldevel.Protocols.ProxyType.PROXY_TYPE_SOCKS4;
                    webdavClient.ProxyPort = webdavClient.ProxyPort == 0 ? 0x438 : webdavClient.ProxyPort;
                }
                else if (webdavSettings.ProxyTunnelType == ProxyTunnelType.Socks4A)
                {
                    webdavClient.ProxyType = Daldevel.Protocols.ProxyType.PROXY_TYPE_SOCKS4A;
                    webdavClient.ProxyPort = webdavClient.ProxyPort == 0 ? 0x438 : webdavClient.ProxyPort;
                }
                else if (webdavSettings.ProxyTunnelType == ProxyTunnelType.Socks5)
                {
                    webdavClient.ProxyType = Daldevel.Protocols.ProxyType.PROXY_TYPE_SOCKS5;
                    webdavClient.ProxyPort = webdavClient.ProxyPort == 0 ? 0x438 : webdavClient.ProxyPort;
                }

            }

            return webdavClient;
        }

        /// <summary>
        /// Builds an SFTP client; unlike FTP and WebDAV there is no SSH-tunnel mode, only a direct
        /// connection or an ordinary proxy.
        /// </summary>
        private static SftpClient CreateSftpClient(SftpSettings sftpSettings)
        {

            var sftpClient = new SftpClient
            {
                TransferBufferSize = 20000,
                Host = sftpSettings.Hostname,
                Port = sftpSettings.Port,
                User = sftpSettings.Username,
                Password = sftpSettings.Password.FromSecureString(),
                VerboseLevel = (short)sftpSettings.VerboseLevel
            };

            // Here the private key is attached to the client's own connection, alongside the
            // password, whenever a key type is selected.
            if (sftpSettings.PrivateKeyType != PrivateKeyType.None)
            {
                sftpClient.SshKeyData = SecureStringHelper.ToString(sftpSettings.PrivateKeyData);
                sftpClient.SshKeyPassword = sftpSettings.PrivateKeyPassphrase.FromSecureString();
            }

            // Without a proxy the client is returned at once, so no proxy field is touched.
            if (!sftpSettings.UseProxy)
            {
                return sftpClient;
            }

            sftpClient.ProxyHost = sftpSettings.ProxyUrl;
            sftpClient.ProxyPort = sftpSettings.ProxyPort;
            sftpClient.ProxyUser = sftpSettings.ProxyUserName;
            sftpClient.ProxyPassword = sftpSettings.ProxyPasswordItem.FromSecureString();

            // Same port defaulting as WebDAV. For example, Socks5 with ProxyPort 0 ends with
            // 0x438, and Http with ProxyPort 0 ends with 0x50.
            if (sftpSettings.ProxyType == FtpProxyType.Http)
            {
                sftpClient.ProxyType = Daldevel.Protocols.ProxyType.PROXY_TYPE_HTTP;
                sftpClient.ProxyPort = sftpClient.ProxyPort == 0 ? 0x50 : sftpClient.ProxyPort;
            }
            else if (sftpSettings.ProxyType == FtpProxyType.Socks4)
            {
                sftpClient.ProxyType = Daldevel.Protocols.ProxyType.PROXY_TYPE_SOCKS4;
                sftpClient.ProxyPort = sftpClient.ProxyPort == 0 ? 0x438 : sftpClient.ProxyPort;
            }
            else if (sftpSettings.ProxyType == FtpProxyType.Socks4A)
            {
                sftpClient.ProxyType = Daldevel.Protocols.ProxyType.PROXY_TYPE_SOCKS4A;
                sftpClient.ProxyPort = sftpClient.ProxyPort == 0 ? 0x438 : sftpClient.ProxyPort;
            }
            else if (sftpSettings.ProxyType == FtpProxyType.Socks5)
            {
                sftpClient.ProxyType = Daldevel.Protocols.ProxyType.PROXY_TYPE_SOCKS5;
                sftpClient.ProxyPort = sftpClient.ProxyPort == 0 ? 0x438 : sftpClient.ProxyPort;
            }

            return sftpClient;
        }

        /// <summary>
        /// Builds an SCP client, which also passes through whether an SSH authentication agent
        /// should be used.
        /// </summary>
        private static ScpClient CreateScpClient(ScpSettings scpSettings)
        {
            var scpClient = new ScpClient
            {
                TransferBufferSize = 20000,
                VerboseLevel = (short)scpSettings.VerboseLevel,
                Host = scpSettings.Hostname,
                Port = scpSettings.Port,
                User = scpSettings.Username,
                UseAgent = scpSettings.UseSshAuthenticationAgent,
                Password = scpSettings.Password.FromSecureString()
            };

            if (scpSettings.PrivateKeyType != PrivateKeyType.None)
            {
                scpClient.SshKeyData = SecureStringHelper.ToString(scpSettings.PrivateKeyData);
                scpClient.SshKeyPassword = scpSettings.PrivateKeyPassphrase.FromSecureString();
            }

            // Direct connections return before any proxy field is assigned.
            if (!scpSettings.UseProxy)
            {
                return scpClient;
            }

            scpClient.ProxyHost = scpSettings.ProxyUrl;
            scpClient.ProxyUser = scpSettings.ProxyUserName;
            scpClient.ProxyPassword = scpSettings.ProxyPasswordItem.FromSecureString();
            // Unlike the other builders, SCP keeps the configured proxy port as is, so a port of 0
            // reaches the client unchanged.
            scpClient.ProxyPort = scpSettings.ProxyPort;

            // Each case returns directly, so nothing runs after the switch.
            switch (scpSettings.ProxyTunnelType)
            {
                case ProxyTunnelType.Socks4:
                    scpClient.ProxyType = Daldevel.Protocols.ProxyType.PROXY_TYPE_SOCKS4;
                    return scpClient;

                case ProxyTunnelType.Socks4A:
                    scpClient.ProxyType = Daldevel.Protocols.ProxyType.PROXY_TYPE_SOCKS4A;
                    return scpClient;

                case ProxyTunnelType.Socks5:
                    scpClient.ProxyType = Daldevel.Protocols.ProxyType.PROXY_TYPE_SOCKS5;
                    return scpClient;

                // Http and any unlisted tunnel type both become an HTTP proxy, so an SCP client
                // always gets a proxy type once UseProxy is true.
                default:
                    scpClient.ProxyType = Daldevel.Protocols.ProxyType.PROXY_TYPE_HTTP;
                    return scpClient;
            }
        }

        /// <summary>
        /// Builds a plain FTP client and then applies routing, checking the SSH tunnel before the
        /// proxy. Last come the FTPS options, which apply whichever routing was chosen.
        /// </summary>
        private static FtpClient CreateFtpClient(FtpSettings ftpSettings)
        {
            // Passive mode and the command/reply log flag are the FTP-specific fields; the rest
            // mirror the other builders.
            var ftpClient = new FtpClient
            {
                TransferBufferSize = 20000,
                IsPassive = ftpSettings.PassiveMode,
                Host = ftpSettings.Hostname,
                Port = ftpSettings.Port,
                User = ftpSettings.Username,
                Password = ftpSettings.Password.FromSecureString(),
                VerboseLevel = (short)ftpSettings.VerboseLevel,
                IsCommandReplyLogEnabled = ftpSettings.CommandReplyLogEnabled
            };

            // As with WebDAV, the SSH tunnel wins over the proxy when both flags are set.
            if (ftpSettings.UseOverSsh)
            {
                ftpClient.ProxyType = Daldevel.Protocols.ProxyType.PROXY_TYPE_SSH;
                ftpClient.ProxyHost = ftpSettings.HostOverSsh;
                ftpClient.ProxyPort = ftpSettings.PortOverSsh;
                ftpClient.ProxyUser = ftpSettings.UsernameOverSsh;
                ftpClient.ProxyPassword = ftpSettings.PasswordOverSsh.FromSecureString();


                // The tunnel key is stored in SshKeyData and SshKeyPassword, the same properties
                // the SFTP and SCP builders use for their direct connection.
                if (ftpSettings.PrivateKeyTypeOverSsh != PrivateKeyType.None)
                {
                    ftpClient.SshKeyData = SecureStringHelper.ToString(ftpSettings.PrivateKeyDataOverSsh);
                    ftpClient.SshKeyPassword = ftpSettings.PrivateKeyPassphraseOverSsh.FromSecureString();
                }

            }
            else if (ftpSettings.UseProxy)
            {
                ftpClient.ProxyHost = ftpSettings.ProxyUrl;
                ftpClient.ProxyPort = ftpSettings.ProxyPort;
                ftpClient.ProxyUser = ftpSettings.ProxyUserName;
                ftpClient.ProxyPassword = ftpSettings.ProxyPasswordItem.FromSecureString();

                // For example, FtpProxyType.Socks4 with ProxyPort 0 gives 0x438, while Http with
                // ProxyPort 1234 keeps 1234. A proxy type outside these four leaves ProxyType as
                // the client had it.
                if (ftpSettings.ProxyType == FtpProxyType.Http)
                {
                    ftpClient.ProxyType = Daldevel.Protocols.ProxyType.PROXY_TYPE_HTTP;
                    ftpClient.ProxyPort = ftpClient.ProxyPort == 0 ? 0x50 : ftpClient.ProxyPort;
                }
                else if (ftpSettings.ProxyType == FtpProxyType.Socks4)
                {
                    ftpClient.ProxyType = Daldevel.Protocols.ProxyType.PROXY_TYPE_SOCKS4;
                    ftpClient.ProxyPort = ftpClient.ProxyPort == 0 ? 0x438 : ftpClient.ProxyPort;
                }
                else if (ftpSettings.ProxyType == FtpProxyType.Socks4A)
                {
                    ftpClient.ProxyType = Daldevel.Protocols.ProxyType.PROXY_TYPE_SOCKS4A;
                    ftpClient.ProxyPort = ftpClient.ProxyPort == 0 ? 0x438 : ftpClient.ProxyPort;
                }
                else if (ftpSettings.ProxyType == FtpProxyType.Socks5)
                {
                    ftpClient.ProxyType = Daldevel.Protocols.ProxyType.PROXY_TYPE_SOCKS5;
                    ftpClient.ProxyPort = ftpClient.ProxyPort == 0 ? 0x438 : ftpClient.ProxyPort;
                }

            }

            // With SecurityType None, none of the SSL, TLS or channel flags are copied, so their
            // values in the settings have no effect.
            if (ftpSettings.SecurityType != FtpSecurityType.None)
            {
                ftpClient.IsSslEnabled = ftpSettings.SSL;
                ftpClient.IsTlsEnabled = ftpSettings.TLS;
                ftpClient.IsControlChannelClear = ftpSettings.ClearCommandChannel;
                ftpClient.IsDataChannelSecure = ftpSettings.SecureTransfers;

                // Only Explicit and Implicit are mapped; any other non-None value keeps the flags
                // copied above but leaves Security as the client had it.
                switch (ftpSettings.SecurityType)
                {
                    case FtpSecurityType.Explicit:
                        ftpClient.Security = FtpClient.SecurityType.Explicit;
                        break;

                    case FtpSecurityType.Implicit:
                        ftpClient.Security = FtpClient.SecurityType.Implicit;
                        break;
                }
            }

            // The client is returned without any connection being opened here.
            return ftpClient;
        }
    }
}
