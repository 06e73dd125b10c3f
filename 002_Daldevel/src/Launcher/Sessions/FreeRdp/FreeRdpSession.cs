/*
 * Runs a remote desktop session on a native FreeRDP instance, bridging managed input, rendering,
 * clipboard and cursor handling to an opaque native context handle. InitializeCore creates the
 * context, sizes the renderer, registers the context in a static map and then pushes connection,
 * gateway, security, performance and callback settings to native code. ConnectCore connects, and
 * StartCore starts a background thread that waits on native events and processes them into the
 * renderer buffer. Native code calls back through static methods that look up the owning session
 * by context, so the map entry is added before callbacks are registered and removed only after the
 * instance is freed. UninitializeCore waits for the update thread to finish before disconnecting
 * and freeing.
 */
namespace Daldevel.Launcher.Sessions.FreeRdp
{
    using Api;
    using Api.Helpers;
    using Helpers;
    using Input;
    using Managers;
    using Misc;
    using Native.FreeRdp;
    using Rendering;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Registered as the FreeRdp session type; one instance owns one native context, and the public
    /// input methods return false without sending anything while that context is unset or the
    /// session is outside its running range.
    /// </summary>
    [SessionType(SessionType.FreeRdp, "FreeRdp")]
    public class FreeRdpSession : InternalSession, IRenderedSession, IMouseSession, ICursorSession, IScanCodeSession, IVirtualKeyCodeSession, IUnicodeSession, IClipboardSession, ISendCtrlAltDeleteSession
    {
        #region Callbacks

        /// <summary>
        /// Fills the credentials native code asks for from the session settings, converting the
        /// secure password to a plain string; returns false only when the context has no session.
        /// </summary>
        [MonoPInvokeCallback(typeof(NativeFreeRdp.AuthenticateCallback))]
        private static bool OnAuthenticateCallback(IntPtr context, ref string username, ref string password, ref string domain)
        {
            // Callbacks are static, so each one first maps the native context back to its session;
            // an unknown context is logged and answered with a neutral result.
            if (!contexts.TryGetValue(context, out FreeRdpSession session))
            {
                LogInvalidContext(context);

                return false;
            }

            username = session.Settings.Username;
            password = SecureStringHelper.ToString(session.Settings.Password);
            domain = session.Settings.Domain;

            return true;
        }

        /// <summary>
        /// Receives remote clipboard data as a native byte buffer of the given length and raises
        /// OnClipboardTextUpdate with it.
        /// </summary>
        [MonoPInvokeCallback(typeof(NativeFreeRdp.ClipboardUpdateCallback))]
        private static void OnClipboardUpdateCallback(IntPtr context, IntPtr buffer, int length)
        {
            if (!contexts.TryGetValue(context, out FreeRdpSession session))
            {
                LogInvalidContext(context);
                return;
            }

            // The bytes are copied into managed memory before decoding, because the native buffer
            // is only addressed through the pointer.
            var bytes = new byte[length];

            System.Runtime.InteropServices.Marshal.Copy(buffer, bytes, 0, length);

            // The buffer is decoded as UTF-8; length is a byte count, not a character count.
            var text = System.Text.Encoding.UTF8.GetString(bytes);
            session.OnClipboardTextUpdate?.Invoke(session, text);
        }

        /// <summary>
        /// Switches the displayed cursor back to the shared built-in defaultCursor rather than to a
        /// cursor from the cursors map.
        /// </summary>
        [MonoPInvokeCallback(typeof(NativeFreeRdp.DefaultCursorCallback))]
        private static void OnDefaultCursorCallback(IntPtr context)
        {
            if (!contexts.TryGetValue(context, out FreeRdpSession session))
            {
                LogInvalidContext(context);
                return;
            }

            session.OnCursorChanged?.Invoke(session, defaultCursor);
        }

        /// <summary>
        /// Logs the native error code, shows a disconnect message, and sets
        /// DisconnectedFromRemoteHost, which the update thread checks after each event pass to
        /// close the session.
        /// </summary>
        [MonoPInvokeCallback(typeof(NativeFreeRdp.ErrorCallback))]
        private static void OnErrorCallback(IntPtr context, int code)
        {
            if (!contexts.TryGetValue(context, out FreeRdpSession session))
            {
                LogInvalidContext(context);
                return;
            }

            LauncherApp.Current.Get<LogManager>().LogError($"FreeRdp error code: {code}");

            // ShowMessageAsync is not awaited, so the callback returns to native code without
            // waiting for the message.
            LauncherApp.Current.Get<UIManager>().ShowMessageAsync(MsgResources.DisconnectedFromRemoteHost, UIResources.lblDisconnected);

            session.DisconnectedFromRemoteHost = true;
        }

        /// <summary>
        /// Disposes and forgets the cursor with this id; an unknown id is ignored, and IntPtr.Zero
        /// is returned in every case.
        /// </summary>
        [MonoPInvokeCallback(typeof(NativeFreeRdp.FreeCursorCallback))]
        private static IntPtr OnFreeCursorCallback(IntPtr context, uint id)
        {
            if (!contexts.TryGetValue(context, out FreeRdpSession session))
            {
                LogInvalidContext(context);
                return IntPtr.Zero;
            }

            if (session.cursors.TryGetValue(id, out SessionCursor cursor))
            {
                cursor.Dispose();
                session.cursors.Remove(id);
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Answers the gateway credential request with true for a known context without assigning
        /// the ref parameters, so they keep the values native code passed in.
        /// </summary>
        [MonoPInvokeCallback(typeof(NativeFreeRdp.AuthenticateCallback))]
        private static bool OnGatewayAuthenticateCallback(IntPtr context, ref string username, ref string password, ref string domain)
        {
            if (!contexts.TryGetValue(context, out FreeRdpSession session))
            {
                LogInvalidContext(context);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Stores a cursor image sent by the server under its id; an id already in the map keeps
        /// its first image.
        /// </summary>
        [MonoPInvokeCallback(typeof(NativeFreeRdp.NewCursorCallback))]
        private static void OnNewCursorCallback(IntPtr context, uint id, IntPtr buffer, int x, int y, int w, int h, int hotX, int hotY)
        {
            if (!contexts.TryGetValue(context, out FreeRdpSession session))
            {
                LogInvalidContext(context);
                return;
            }

            if (!session.cursors.ContainsKey(id))
            {
                // The buffer holds four bytes per pixel, so a 32 by 32 cursor copies 32 * 32 * 4 =
                // 4096 bytes.
                session.cursors.Add(id, new SessionCursor(buffer, w * h * 4, w, h, hotX, hotY));
            }
        }

        /// <summary>
        /// Tells the renderer which rectangle of the shared buffer native code has just redrawn.
        /// </summary>
        [MonoPInvokeCallback(typeof(NativeFreeRdp.RegionUpdatedCallback))]
        private static void OnRegionUpdatedCallback(IntPtr context, int x, int y, int width, int height)
        {
            if (!contexts.TryGetValue(context, out FreeRdpSession session))
            {
                LogInvalidContext(context);
                return;
            }

            session.Renderer.Invalidate(x, y, width, height);
        }

        /// <summary>
        /// Raises OnCursorChanged with a cursor previously stored by OnNewCursorCallback; an id not
        /// in the map leaves the current cursor unchanged.
        /// </summary>
        [MonoPInvokeCallback(typeof(NativeFreeRdp.SetCursorCallback))]
        private static void OnSetCursorCallback(IntPtr context, uint id)
        {
            if (!contexts.TryGetValue(context, out FreeRdpSession session))
            {
                LogInvalidContext(context);
                return;
            }

            if (!session.cursors.TryGetValue(id, out SessionCursor cursor))
            {
                return;
            }

            session.OnCursorChanged?.Invoke(session, cursor);
        }

        /// <summary>
        /// Returns false whether or not the context belongs to a session.
        /// </summary>
        [MonoPInvokeCallback(typeof(NativeFreeRdp.VerifyCertificateCallback))]
        private static bool OnVerifyCertificateCallback(IntPtr context, string subject, string issuer, string fingerprint)
        {
            if (!contexts.TryGetValue(context, out FreeRdpSession session))
            {
                LogInvalidContext(context);
                return false;
            }

            return false;
        }

        /// <summary>
        /// Checks the server certificate passed as raw bytes: it must build a valid chain and match
        /// the hostname. Returns 1 to accept and 0 to reject.
        /// </summary>
        [MonoPInvokeCallback(typeof(NativeFreeRdp.VerifyX509CertificateCallback))]
        private static int OnVerifyX509CertificateCallback(IntPtr context, IntPtr buffer, int length, string hostname, int port, uint flags)
        {
            if (!contexts.TryGetValue(context, out FreeRdpSession session))
            {
                LogInvalidContext(context);
                return 0;
            }

            var bytes = new byte[length];

            System.Runtime.InteropServices.Marshal.Copy(buffer, bytes, 0, length);

            using (var certificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(bytes))
            using (var chain = new System.Security.Cryptography.X509Certificates.X509Chain())
            {
                // Chain building uses the default X509Chain policy of the platform's certificate
                // store.
                if (!chain.Build(certificate))
                {
                    LauncherApp.Current.Get<LogManager>().LogWarning($"Certificate validation failed for {hostname}:{port}");
                    return 0;
                }

                // Both failures log the same warning, so the log does not say whether the chain or
                // the name check failed.
                if (!CertificateMatchesHost(certificate, hostname))
                {
                    LauncherApp.Current.Get<LogManager>().LogWarning($"Certificate validation failed for {hostname}:{port}");
                    return 0;
                }
            }

            return 1;
        }

        /// <summary>
        /// Collects the subject DNS name plus Subject Alternative Name entries and compares each
        /// against the hostname, case-insensitively.
        /// </summary>
        private static bool CertificateMatchesHost(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate, string hostname)
        {
            var names = new List<string> { certificate.GetNameInfo(System.Security.Cryptography.X509Certificates.X509NameType.DnsName, false) };

            foreach (var extension in certificate.Extensions)
            {
                if (extension.Oid?.Value != "2.5.29.17")
                {
                    continue;
                }

                // The extension's formatted text is split on commas and line breaks, then each
                // entry's known prefix is stripped, covering both formatter styles such as "DNS
                // Name=x" and "DNS:x".
                foreach (var entry in extension.Format(false).Split(new[] { ',', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var name = entry.Trim();

                    foreach (var prefix in new[] { "DNS Name=", "DNS:", "IP Address=", "IP Address:" })
                    {
                        if (name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                        {
                            names.Add(name.Substring(prefix.Length).Trim());
                        }
                    }
                }
            }

            foreach (var name in names)
            {
                // Empty names are skipped, and an empty hostname matches nothing, so the method
                // then returns false.
                if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(hostname))
                {
                    continue;
                }

                if (string.Equals(name, hostname, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                // A wildcard covers exactly one leftmost label: for "*.corp.test", hostname
                // "a.corp.test" gives ".corp.test" equal to ".corp.test" and matches, while
                // "a.b.corp.test" gives ".b.corp.test" and does not.
                if (name.StartsWith("*.", StringComparison.Ordinal) && hostname.IndexOf('.') > 0 && string.Equals(hostname.Substring(hostname.IndexOf('.')), name.Substring(1), StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Caller attributes fill in the calling callback's name, file and line so the warning
        /// shows which callback got the unknown context.
        /// </summary>
        private static void LogInvalidContext(IntPtr context, [System.Runtime.CompilerServices.CallerMemberName] string memberName = "", [System.Runtime.CompilerServices.CallerFilePath] string sourceFilePath = "", [System.Runtime.CompilerServices.CallerLineNumber] int sourceLineNumber = 0)
        {
            LauncherApp.Current.Get<LogManager>().LogWarning($"Invalid context ({context})", memberName, sourceFilePath, sourceLineNumber);
        }

        #endregion

        /// <summary>
        /// Server cursors keyed by the native cursor id; entries are added and removed only by the
        /// native cursor callbacks.
        /// </summary>
        private readonly Dictionary<uint, SessionCursor> cursors = new Dictionary<uint, SessionCursor>();
        /// <summary>
        /// Set by the update thread in its finally block and waited on by UninitializeCore before
        /// it disconnects.
        /// </summary>
        private readonly AutoResetEvent updateThreadFinishedEvent = new AutoResetEvent(false);

        protected FreeRdpSession(RdpSettings settings) : base(settings)
        {
            // Keeps the typed RDP settings; SessionSettings exposes the same object to the base
            // class.
            Settings = settings;
        }

        public event ClipboardTextUpdateEventHandler OnClipboardTextUpdate;
        public event CursorChangedEventHandler OnCursorChanged;

        /// <summary>
        /// Container size is only a fallback, used when the settings give no positive width or
        /// height.
        /// </summary>
        public int ContainerHeight { get; set; }
        public int ContainerWidth { get; set; }
        public bool DisconnectedFromRemoteHost { get; set; }

        public IRenderer Renderer { get; set; }

        public override SessionSettings SessionSettings => Settings;

        public RdpSettings Settings { get; set; }

        public bool CanSendCtrlAltDelete => true;

        /// <summary>
        /// Sends a button press at (x, y); GetMouseFlags combines the down flag with the pressed
        /// buttons.
        /// </summary>
        public bool HandleMouseDown(MouseButtons buttons, MouseButtons button, int x, int y)
        {
            if (context == IntPtr.Zero || !Running())
            {
                return false;
            }

            NativeFreeRdp.SendCursorEvent(context, x, y, GetMouseFlags(button, true));

            return true;
        }

        public bool HandleMouseMove(MouseButtons buttons, int x, int y)
        {
            if (context == IntPtr.Zero || !Running())
            {
                return false;
            }

            NativeFreeRdp.SendCursorEvent(context, x, y, NativeFreeRdp.MouseMove);

            return true;
        }

        /// <summary>
        /// Wheel direction comes from the sign of delta only: a negative delta sends wheel down,
        /// zero or positive sends wheel up, and the magnitude is not passed on.
        /// </summary>
        public bool HandleMouseScroll(MouseButtons buttons, int x, int y, int delta)
        {
            if (context == IntPtr.Zero || !Running())
            {
                return false;
            }

            NativeFreeRdp.SendCursorEvent(context, x, y, delta < 0 ? NativeFreeRdp.MouseWheelDown : NativeFreeRdp.MouseWheelUp);

            return false;
        }

        /// <summary>
        /// Sends the release with the same button flags as the press but without the down flag.
        /// </summary>
        public bool HandleMouseUp(MouseButtons buttons, MouseButtons button, int x, int y)
        {
            if (context == IntPtr.Zero || !Running())
            {
                return false;
            }

            NativeFreeRdp.SendCursorEvent(context, x, y, GetMouseFlags(button, false));

            return true;
        }

        /// <summary>
        /// Extended keys such as Delete get KeyExtended added to KeyDown before the scan code is
        /// sent.
        /// </summary>
        public bool HandleScanCodeDown(uint scanCode, bool extended)
        {
            if (context == IntPtr.Zero || !Running())
            {
                return false;
            }

            var flags = NativeFreeRdp.KeyDown;

            if (extended)
            {
                flags |= NativeFreeRdp.KeyExtended;
            }

            NativeFreeRdp.SendScanCode(context, flags, scanCode);

            return true;
        }

        /// <summary>
        /// Same as HandleScanCodeDown but with KeyUp, so a matching down and up pair carries the
        /// same extended flag.
        /// </summary>
        public bool HandleScanCodeUp(uint scanCode, bool extended)
        {
            if (context == IntPtr.Zero || !Running())
            {
                return false;
            }

            var flags = NativeFreeRdp.KeyUp;

            if (extended)
            {
                flags |= NativeFreeRdp.KeyExtended;
            }

            NativeFreeRdp.SendScanCode(context, flags, scanCode);

            return true;
        }

        /// <summary>
        /// The key code is cast to int and sent with a pressed flag of true.
        /// </summary>
        public bool HandleVirtualKeyCodeDown(uint virtualKeyCode, bool extended)
        {
            if (context == IntPtr.Zero || !Running())
            {
                return false;
            }

            NativeFreeRdp.SendVirtualKeyCode(context, (int)virtualKeyCode, true);

            return true;
        }

        public bool HandleVirtualKeyCodeUp(uint virtualKeyCode, bool extended)
        {
            if (context == IntPtr.Zero || !Running())
            {
                return false;
            }

            NativeFreeRdp.SendVirtualKeyCode(context, (int)virtualKeyCode, false);

            return true;
        }

        public void SendCtrlAltDelete()
        {
            // CTRL + ALT + DEL (scan equivalent)
            // Control: 0x001D, 29
            // Alt: 0x0038, 56
            // Del: 0x0053, 83 (extended)

            HandleScanCodeDown(0x001D, false);
            // All three keys are pressed before any is released, so the remote side sees the full
            // combination held at once.
            HandleScanCodeDown(0x0038, false);
            HandleScanCodeDown(0x0053, true);
            HandleScanCodeUp(0x001D, false);
            HandleScanCodeUp(0x0038, false);
            HandleScanCodeUp(0x0053, true);
        }

        public bool SendUnicode(int code)
        {
            if (context == IntPtr.Zero || !Running())
            {
                return false;
            }

            NativeFreeRdp.SendUnicode(context, code);

            return true;
        }

        /// <summary>
        /// Returns early for null or empty text; the length passed is the character count of text.
        /// </summary>
        public void UpdateClipboardText(string text)
        {
            if (string.IsNullOrEmpty(text) || !Running())
            {
                return;
            }

            NativeFreeRdp.SendClipboard(context, text, text.Length);
        }

        protected override Result ConnectCore()
        {
            // A result of zero or less means failure; the last native error is then turned into a
            // message by RdpHelper.
            if (NativeFreeRdp.Connect(context) <= 0)
            {
                var code = NativeFreeRdp.GetLastError(context);
                var message = RdpHelper.GetErrorInfo(code, DisplayName);

                // connectionFailed tells UninitializeCore that no update thread ran, so it must
                // skip waiting for one and skip Disconnect.
                connectionFailed = true;

                // When the helper only knows the generic unknown-error text, a message naming the
                // configured hostname is used instead.
                if (message != unknownErrorString)
                {
                    return Result.FromError(MsgResources.ConnectionFailed, message, code);
                }

                return Result.FromError(MsgResources.ConnectionFailed, string.Format(MsgResources.UnableToConnectToHostX, Settings.Hostname), code);
            }

            connectionFailed = false;

            return base.ConnectCore();
        }

        /// <summary>
        /// Prepares a native instance for one connection; the order matters because the buffer and
        /// the context map must be set before settings that register callbacks.
        /// </summary>
        protected override Result InitializeCore()
        {
            // Native logging is redirected to a per-session log file only when an application log
            // path is configured.
            if (!string.IsNullOrEmpty(LauncherApp.Current.Get<ApplicationSettingsManager>().Settings.LogFilePath))
            {
                var fileName = LauncherApp.Current.Get<FileManager>().GetLogFile(Settings.SessionType, Settings.DisplayName);

                NativeFreeRdp.SetLogOutputFile(LauncherApp.Current.Get<FileManager>().GetLogPath, fileName);

                Path.Combine(LauncherApp.Current.Get<FileManager>().GetLogPath, fileName);
            }

            // The new native handle is stored in the field used by every input method and callback
            // lookup.
            context = NativeFreeRdp.CreateInstance();

            // Settings without a screen size take the size of the tab the session is shown in.
            var width = Settings.Width > 0 ? Settings.Width : ContainerWidth;
            var height = Settings.Height > 0 ? Settings.Height : ContainerHeight;

            Renderer.Resize(width, height);

            // The renderer is resized first so the buffer handed to native code already matches
            // the width and height of the connection.
            NativeFreeRdp.SetInitialBuffer(context, Renderer.Buffer);

            // Add context-session before doing more SetXY calls, since
            // some of them register callbacks which must be valid when FreeRDP
            // initializes!
            contexts.Add(context, this);

            // Null settings strings are replaced by empty strings before crossing to native code;
            // width and height are the resolved values also used for the renderer.
            NativeFreeRdp.SetConnectionInfo(
                context,
                Settings.Hostname ?? string.Empty,
                Settings.Username ?? string.Empty,
                SecureStringHelper.ToString(Settings.Password) ?? string.Empty,
                Settings.Domain ?? string.Empty,
                (uint)width,
                (uint)height,
                (uint)Settings.ColorDepth,
                (uint)Settings.Port,
                (int)Settings.CodecLevel
            );

            // Gateway settings are sent only when a gateway hostname is configured.
            if (!string.IsNullOrEmpty(Settings.GatewayHostname))
            {
                // If the value cannot be split into host and port, the whole string is taken as
                // the host and port 443 is used.
                if (!StringHelper.TryParseHostnamePort(Settings.GatewayHostname, out var gatewayHostname, out var gatewayPort))
                {
                    gatewayHostname = Settings.GatewayHostname;
                    gatewayPort = defaultGatewayPort;
                }

                NativeFreeRdp.SetGatewaySettings(
                    context,
                    gatewayHostname,
                    (uint)gatewayPort,
                    Settings.GatewayUsername,
                    SecureStringHelper.ToString(Settings.GatewayPassword),
                    Settings.GatewayDomain,
                    Settings.GatewayBypassLocal
                );
            }

            NativeFreeRdp.SetSecurityInfo(
                context,
                Settings.EnableTLS,
                Settings.EnableNetworkLevelAuthentication
            );

            // Each performance option is one bit of Settings.PerformanceFlags, passed as a
            // separate bool.
            NativeFreeRdp.SetPerformanceFlags(
                context,
                Settings.PerformanceFlags.HasFlag(RdpPerformanceFlags.DisableWallpaper),
                Settings.PerformanceFlags.HasFlag(RdpPerformanceFlags.EnableFontSmoothing),
                Settings.PerformanceFlags.HasFlag(RdpPerformanceFlags.EnableDesktopComposition),
                Settings.PerformanceFlags.HasFlag(RdpPerformanceFlags.EnablePersistentBitmapCaching),
                Settings.PerformanceFlags.HasFlag(RdpPerformanceFlags.DisableFullWindowDrag),
                Settings.PerformanceFlags.HasFlag(RdpPerformanceFlags.DisableMenuAnimations),
                Settings.PerformanceFlags.HasFlag(RdpPerformanceFlags.DisableThemes)
            );

            if (!string.IsNullOrEmpty(Settings.PreConnectionBlob))
            {
                NativeFreeRdp.SetHyperVInfo(context, Settings.PreConnectionBlob);
            }

            // Builds the load-balance cookie from the role name and instance id, e.g. role "web",
            // instance "0" gives "Cookie: mstshash=web#web_IN_0".
            if (!string.IsNullOrWhiteSpace(Settings.AzureRoleName))
            {
                Settings.LoadBalanceInfo = $"Cookie: mstshash={Settings.AzureRoleName}#{Settings.AzureRoleName}_IN_{Settings.AzureInstanceID}";

                // The text is padded to an even length so its bytes pair up exactly: the 29
                // characters of the example become 30, and with "\r\n" 32 bytes.
                if (Settings.LoadBalanceInfo.Length % 2 == 1)
                {
                    Settings.LoadBalanceInfo += " ";
                }

                Settings.LoadBalanceInfo += "\r\n";

                var loadBalanceInfo = System.Text.Encoding.UTF8.GetBytes(Settings.LoadBalanceInfo);

                // The UTF-8 bytes are reread as UTF-16, so each pair of bytes becomes one
                // character; the 32 example bytes become 16 characters.
                Settings.LoadBalanceInfo = System.Text.Encoding.Unicode.GetString(loadBalanceInfo);

                NativeFreeRdp.SetLoadBalanceInfo(context, Settings.LoadBalanceInfo);
            }

            NativeFreeRdp.SetSmartSizing(context, Settings.SmartSizing);

            // The user's Personal folder is the path handed to native code.
            NativeFreeRdp.SetPaths(
                context,
                Environment.GetFolderPath(Environment.SpecialFolder.Personal)
            );

            NativeFreeRdp.SetConsoleMode(context, Settings.ConsoleMode, Settings.RestrictedAdminMode);
            NativeFreeRdp.SetScaleFactor(context, Settings.ScaleFactor, Settings.ScaleFactor);
            NativeFreeRdp.SetSmartSizing(context, Settings.SmartSizing);
            // Keyboard layout follows the current culture of the local process.
            NativeFreeRdp.SetKeyboardLayout(context, CultureInfo.CurrentCulture.KeyboardLayoutId);
            NativeFreeRdp.SetRedirectClipboard(context, Settings.RedirectClipboard);
            NativeFreeRdp.SetRedirectHomeDrive(context, Settings.RedirectAllDrives);
            // The callback delegates come from static fields, so they stay referenced for as long
            // as native code may call them.
            NativeFreeRdp.SetOnRegionUpdated(context, regionUpdatedCallback);
            NativeFreeRdp.SetOnAuthenticate(context, authenticateCallback);
            NativeFreeRdp.SetOnClipboardUpdate(context, clipboardUpdateCallback);
            NativeFreeRdp.SetOnGatewayAuthenticate(context, gatewayAuthenticateCallback);
            NativeFreeRdp.SetOnVerifyCertificate(context, verifyCertificateCallback);
            NativeFreeRdp.SetOnVerifyX509Certificate(context, verifyX509CertificateCallback);
            NativeFreeRdp.SetOnError(context, errorCallback);
            NativeFreeRdp.SetOnCursorNotifications(context, newCursorCallback, freeCursorCallback, setCursorCallback, defaultCursorCallback);

            return base.InitializeCore();
        }

        /// <summary>
        /// Tears down in order: wait for the update thread, disconnect, free the instance, then
        /// drop the context mapping.
        /// </summary>
        protected override Result UninitializeCore()
        {
            if (!connectionFailed)
            {
                // Wait for the update thread to leave the blocked readwait.
                updateThreadFinishedEvent.WaitOne();
                // Disconnect runs only after the update thread has stopped using the context.
                NativeFreeRdp.Disconnect(context);
            }

            NativeFreeRdp.FreeInstance(context);

            // The mapping is removed only after FreeInstance, so callbacks raised while freeing
            // still find this session.
            contexts.Remove(context);

            return base.UninitializeCore();
        }

        protected override Result StartCore()
        {
            // StartUpdateThread returns true in every case, so this error result is never produced
            // by the shown code.
            if (!StartUpdateThread())
            {
                return Result.FromError("FreeRdpSession start failed", "Could not start update thread");
            }

            return base.StartCore();
        }

        /// <summary>
        /// Static delegate instances keep the callbacks reachable for the garbage collector while
        /// native code holds pointers to them.
        /// </summary>
        private static readonly NativeFreeRdp.AuthenticateCallback authenticateCallback = OnAuthenticateCallback;
        private static readonly NativeFreeRdp.ClipboardUpdateCallback clipboardUpdateCallback = OnClipboardUpdateCallback;
        private static readonly NativeFreeRdp.DefaultCursorCallback defaultCursorCallback = OnDefaultCursorCallback;
        private static readonly NativeFreeRdp.ErrorCallback errorCallback = OnErrorCallback;
        private static readonly NativeFreeRdp.FreeCursorCallback freeCursorCallback = OnFreeCursorCallback;
        private static readonly NativeFreeRdp.AuthenticateCallback gatewayAuthenticateCallback = OnGatewayAuthenticateCallback;
        private static readonly NativeFreeRdp.NewCursorCallback newCursorCallback = OnNewCursorCallback;
        private static readonly NativeFreeRdp.RegionUpdatedCallback regionUpdatedCallback = OnRegionUpdatedCallback;
        private static readonly NativeFreeRdp.SetCursorCallback setCursorCallback = OnSetCursorCallback;
        private static readonly NativeFreeRdp.VerifyCertificateCallback verifyCertificateCallback = OnVerifyCertificateCallback;
        private static readonly NativeFreeRdp.VerifyX509CertificateCallback verifyX509CertificateCallback = OnVerifyX509CertificateCallback;
        /// <summary>
        /// Built-in 32 by 32 cursor with its hotspot at the top-left corner, shared by all
        /// sessions.
        /// </summary>
        private static readonly SessionCursor defaultCursor = new SessionCursor(Base64Images.DefaultRdpCursor, 32, 32, 0, 0);
        /// <summary>
        /// Maps each native context handle to its session; static because the native callbacks are
        /// static.
        /// </summary>
        private static readonly NativeContextDictionary<FreeRdpSession> contexts = new NativeContextDictionary<FreeRdpSession>();

        /// <summary>
        /// Must equal the text RdpHelper.GetErrorInfo returns for an unknown code for ConnectCore's
        /// fallback message to be chosen.
        /// </summary>
        private const string unknownErrorString = "Unknown error.";
        private const int defaultGatewayPort = 443;
        private const int CONTROL = 0x11;
        private const int MENU = 0x12;
        private const int DELETE = 0x2E;

        /// <summary>
        /// A session counts as running only when its state is strictly after Initialized and
        /// before Closing. Input is dropped outside this range.
        /// </summary>
        private bool Running()
        {
            return State > SessionState.Initialized && State < SessionState.Closing;
        }

        private IntPtr context;
        private Thread updateThread;
        private bool connectionFailed;

        /// <summary>
        /// Maps each set button to its native flag and ORs them, so Left plus Right yields
        /// MouseLeft | MouseRight and no buttons yields 0.
        /// </summary>
        private int GetMouseButtonFlags(MouseButtons button)
        {
            int flags = 0;

            if (button.HasFlag(MouseButtons.Left))
            {
                flags |= NativeFreeRdp.MouseLeft;
            }

            if (button.HasFlag(MouseButtons.Right))
            {
                flags |= NativeFreeRdp.MouseRight;
            }

            if (button.HasFlag(MouseButtons.Middle))
            {
                flags |= NativeFreeRdp.MouseMiddle;
            }

            return flags;
        }

        /// <summary>
        /// A left press gives MouseDown | MouseLeft, and a left release gives MouseLeft alone.
        /// </summary>
        private int GetMouseFlags(MouseButtons button, bool down)
        {
            return (down ? NativeFreeRdp.MouseDown : 0) | GetMouseButtonFlags(button);
        }

        /// <summary>
        /// The thread is a background thread, so it does not keep the process alive; it runs at the
        /// highest priority and is named after the host.
        /// </summary>
        private bool StartUpdateThread()
        {
            updateThread = new Thread(UpdateThreadMain)
            {
                Name = Settings.Hostname + " update thread",
                Priority = ThreadPriority.Highest,
                IsBackground = true
            };

            updateThread.Start();

            return true;
        }

        private void UpdateThreadMain()
        {
            // The handle is copied once so the loop keeps using the same context for its whole
            // run.
            var context = this.context;

            try
            {
                while (Running())
                {
                    // Blocks until native code has events for this context.
                    NativeFreeRdp.WaitForSingleObject(context);

                    // State is checked again after the wait, since the session may have left the
                    // running range while blocked.
                    if (!Running())
                    {
                        return;
                    }

                    // Events are processed into the renderer buffer; a negative result or a
                    // disconnect reported by OnErrorCallback ends the loop.
                    if (NativeFreeRdp.CheckEventHandles(context, Renderer.Buffer) < 0 || DisconnectedFromRemoteHost == true)
                    {
                        // Close is queued to the thread pool rather than called inline; the loop
                        // then breaks so the finally block can signal the event that
                        // UninitializeCore waits on.
                        Task.Run(() => Close());
                        break;
                    }
                }
            }
            catch (Exception exception)
            {
                // Exceptions are logged and not rethrown, so the finally block still signals.
                LauncherApp.Current.Get<LogManager>().LogException(exception);
            }
            finally
            {
                // Signalled on every exit path: normal end, early return, break or exception.
                updateThreadFinishedEvent.Set();
            }
        }
    }
}
