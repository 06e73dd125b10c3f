/*
 * Connects the terminal control to native telnet code, directly or through a proxy. Each instance
 * takes a free slot in a static handle table when it is built. That slot index is given to the
 * native terminal context and comes back as the handle on every native callback, so the static
 * OnCallbackFromNative can find the right instance. Connect creates a native telnet context under
 * Mutex and starts the connection. Native code then calls back synchronously for configuration
 * strings and values, and reports events that are mostly queued to the control's thread.
 * OnDisconnected releases the telnet context and clears cached passwords, and Dispose aborts and
 * releases both native contexts and frees the table slot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Daldevel.Hub.Interoperability;

namespace Daldevel.Protocols
{
    /// <summary>
    /// Interface to the native telnet and terminal code. This code provides a connection to a network
    /// terminal application using the telnet protocol, either directly or through a proxy.
    /// </summary>
    public class TelnetTerminal : VT100Terminal, ITerminalControl
    {
        // Allow the callback method from unmanaged code to find the terminal instance.
        private static readonly List<TelnetTerminal> activeTerminals = new List<TelnetTerminal> { null };
        /// <summary>
        /// The delegate handed to native code is held in a static field so it stays reachable for
        /// as long as native contexts may call it.
        /// </summary>
        private static readonly CallbackFromNative onCallbackFromNative = OnCallbackFromNative;

        /// <summary>
        /// Index of a null slot in activeTerminals that the next instance will take. It starts at 0
        /// because the table starts with one null entry, and it is only changed under
        /// lock(activeTerminals).
        /// </summary>
        private static int freeHandle = 0;
        /// <summary>
        /// Password got by prompting, reused for later requests on the same connection and cleared
        /// in OnDisconnected.
        /// </summary>
        private SecretString cachedPassword;
        private SecretString cachedProxyPassword;

        // True after the object was closed to ensure that this happens only once.
        private bool disposed;
        /// <summary>
        /// Native telnet context. It is non-zero from a successful Connect until OnDisconnected or
        /// Dispose, and Connect refuses to start while it is set.
        /// </summary>
        private IntPtr telnetContext = IntPtr.Zero;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <exception cref="OutOfMemoryException">OutOfMemoryException</exception>
        public TelnetTerminal()
        {
            // Throws OutOfMemoryException when the native terminal context cannot be created.
            Initialize();
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~TelnetTerminal()
        {
            // The finalizer passes false, so only the native contexts and the handle slot are
            // cleaned up here.
            Dispose(false);
        }

        /// <summary>
        /// The list of desired dynamic tunnels (ignored).
        /// </summary>
        public override Tunnel[] DynamicTunnels { get; set; }

        /// <summary>
        /// The list of desired local tunnels (ignored).
        /// </summary>
        public override Tunnel[] LocalTunnels { get; set; }

        /// <summary>
        /// The protocol (always Telnet).
        /// </summary>
        /// <exception cref="InvalidDataException">if set to any value other than telnet.</exception>
        public override NativeSshProtocol Protocol
	    {
            get => NativeSshProtocol.Telnet;
            set
            {
                // Any protocol other than Telnet is rejected; the getter ignores the stored value
                // and always reports Telnet.
                if (value != NativeSshProtocol.Telnet)
                    throw new InvalidDataException();
            }
	    }

        /// <summary>
        /// The list of desired remote tunnels (ignored).
        /// </summary>
        public override Tunnel[] RemoteTunnels { get; set; }

        /// <summary>
        /// Causes a smart card certificate to be cleared (ignored).
        /// </summary>
        public override void ClearSmartCardCertificateInformation()
        {
        }

        /// <summary>
        /// Connects to the server.
        /// </summary>
        public override bool Connect()
        {
            lock (Mutex)
            {
                // A second Connect while a context exists returns false and changes nothing.
                if (telnetContext != IntPtr.Zero)
                    return false;

                // The flag is reset before each new attempt.
                IsDisconnectedFired = false;
                // LogToTerminal is passed to native code as the byte 1 or 0.
                telnetContext = TelnetNativeAPI.CreateContext(TerminalContext, (byte) (LogToTerminal ? 1 : 0));
                if (telnetContext == IntPtr.Zero)
                    return false;

                // Syntax coloring, colors and the current size are applied after the context
                // exists and before the native connect starts.
                SyntaxColoring.ApplyChanges();
                ApplyColors();
                OnSizeChanged(new EventArgs());

                // A negative code means failure. The code is kept as DisconnectionReason, and the
                // context is released and the field cleared so a later Connect can try again.
                var completionCode = TelnetNativeAPI.Connect(telnetContext);
                if (completionCode < 0)
                {
                    DisconnectionReason = (CompletionCode) completionCode;
                    TelnetNativeAPI.Release(telnetContext);
                    telnetContext = IntPtr.Zero;
                    return false;
                }

                LogStart();
                // The state only reaches Connected when the native CALLBACK_CONNECTED arrives and
                // OnConnected runs.
                State = ConnectionState.Connecting;
                return true;
            }
        }

        /// <summary>
        /// Disconnects from the server.
        /// </summary>
        public override void Disconnect()
        {
            lock (Mutex)
            {
                // With a live context the Disconnected event comes later through the native
                // callback. Without one, FireDisconnected is run asynchronously so callers still
                // get the event.
                if (telnetContext != IntPtr.Zero)
                    TelnetNativeAPI.Disconnect(telnetContext);
                else
                    new Action(FireDisconnected).BeginInvoke(null, null);
            }
        }

        /// <summary>
        /// Sends the smart card certificate to the host (ignored).
        /// </summary>
        public override void DisplaySmartCardCertificate()
        {
        }

        /// <summary>
        /// Sends a BREAK command (ignored).
        /// </summary>
        public override void SendBreak()
        {
        }

        /// <summary>
        /// Sends a signal to the remote host (ignored).
        /// </summary>
        public override void SendSignal(Signal signal)
        {
        }

        /// <summary>
        /// Sets the smart card certificate for the connection (ignored).
        /// </summary>
        public override void SetSmartCardCertificate(SetSmartCardCertificateMethod certificateType)
        {
        }

        /// <summary>
        /// Releases any resources and connections held by the object.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Guards against running twice, for example through Dispose and then the finalizer.
            if (disposed)
                return;

            if (telnetContext != IntPtr.Zero)
            {
                // The telnet context is aborted before it is released.
                TelnetNativeAPI.Abort(telnetContext);
                TelnetNativeAPI.Release(telnetContext);
                telnetContext = IntPtr.Zero;
            }

            if (TerminalContext != IntPtr.Zero)
            {
                TerminalNativeAPI.Release(TerminalContext);
                TerminalContext = IntPtr.Zero;
            }

            // Remove the instance from the handle table.
            lock (activeTerminals)
            {
                var index = activeTerminals.IndexOf(this);
                if (index >= 0)
                {
                    activeTerminals[index] = null;
                    // The freed slot becomes reusable. For example, with [A, B, null], disposing A
                    // gives [null, B, null] and freeHandle 0.
                    freeHandle = activeTerminals.IndexOf(null);
                }
            }

            disposed = true;
            base.Dispose(disposing);
        }

        /// <summary>
        /// The callback from the native telnet and terminal code.
        /// </summary>
        private static long OnCallbackFromNative(ushort handle, ushort method, long p)
        {
            TelnetTerminal telnet;
            lock (activeTerminals)
            {
                // The handle is the table index given to TerminalNativeAPI.CreateContext in
                // Initialize.
                telnet = activeTerminals[handle];
            }

            // A callback for a disposed or unknown instance does nothing and returns 0.
            if (telnet == null)
                return 0;

            // For every method except CALLBACK_RELEASE_STRING, the slot is checked again under the
            // lock, and 0 is returned if it no longer holds the same instance.
            if ((MethodId) method != MethodId.CALLBACK_RELEASE_STRING)
            {
                lock (activeTerminals)
                {
                    if (activeTerminals[handle] != telnet)
                        return 0;
                }
            }

            try
            {
                // Event callbacks queue work to the control's thread with BeginInvoke and return
                // 0. CALLBACK_NEED_STRING and CALLBACK_NEED_VALUE run on the calling thread and
                // return their result directly.
                switch ((MethodId)method)
                {
                    case MethodId.CALLBACK_ALT_SCREEN:
                        telnet.IsAltScreen = p != 0;
                        telnet.BeginInvoke((MethodInvoker) delegate { telnet.OnNewData(); });
                        break;

                    case MethodId.CALLBACK_BELL:
                        telnet.BeginInvoke((MethodInvoker) delegate { telnet.OnBell(); });
                        break;

                    case MethodId.CALLBACK_CONNECTED:
                        telnet.BeginInvoke((MethodInvoker) delegate { telnet.OnConnected(); });
                        break;

                    case MethodId.CALLBACK_DISCONNECTED:
                        telnet.BeginInvoke((MethodInvoker) delegate { telnet.OnDisconnected(); });
                        break;

                    case MethodId.CALLBACK_LOG:
                    {
                        // p points to a CallbackArgsLog structure. Its text is converted here,
                        // during the callback, so the queued delegate holds only managed data.
                        var args = (CallbackArgsLog) Marshal.PtrToStructure((IntPtr) p, typeof(CallbackArgsLog));
                        var text = DaldevelProtocolsHelper.StringFromNativeUtf8(args.Text);
                        telnet.BeginInvoke((MethodInvoker) delegate { telnet.OnLog(args.Type, text); });
                        break;
                    }

                    case MethodId.CALLBACK_NEED_STRING:
                        // The low 16 bits carry the string id and bit 16 carries the check flag.
                        // For example, p = 0x1000A gives id 10 with isCheck true.
                        return (long)telnet.OnNeedString((ushort) p, (p & 65536) != 0);

                    case MethodId.CALLBACK_NEW_DATA:
                        telnet.BeginInvoke((MethodInvoker) delegate
                        {
                            // The cursor is forced visible while the connection is not yet
                            // Connected.
                            if (telnet.State != ConnectionState.Connected)
                                telnet.CursorVisible = true;
                            telnet.OnNewData();
                        });
                        break;

                    case MethodId.CALLBACK_NEED_VALUE:
                        return telnet.OnNeedValue((ushort) p);

                    case MethodId.CALLBACK_RELEASE_STRING:
                        telnet.OnReleaseString((IntPtr) p);
                        break;

                    case MethodId.CALLBACK_RESULT:
                        // The result code is stored at once on the calling thread, not queued.
                        telnet.DisconnectionReason = (CompletionCode) p;
                        break;

                    case MethodId.CALLBACK_SEQUENCE_COMPLETE:
                        telnet.BeginInvoke((MethodInvoker) delegate { telnet.OnSequenceComplete(p); });
                        break;

                    case MethodId.CALLBACK_SHOW_CURSOR:
                        // Set directly on the calling thread.
                        telnet.CursorVisible = p != 0;
                        break;
                }
            }
          #pragma warning disable CC0004 // Catch block cannot be empty
            catch (Exception e)
          #pragma warning restore CC0004
            {
                // An exception is recorded on the instance instead of reaching native code, and
                // the callback still returns 0.
                telnet.RecordCallbackException(e);
            }

            return 0;
        }

        /// <summary>
        /// Puts the object into a known initial state.
        /// </summary>
        /// <exception cref="OutOfMemoryException">OutOfMemoryException</exception>
        private void Initialize()
        {
            lock (activeTerminals)
            {
                // The current free slot index is the handle the native context will pass back in
                // every callback.
                TerminalContext = TerminalNativeAPI.CreateContext((ushort) freeHandle, onCallbackFromNative);
                if (TerminalContext == IntPtr.Zero)
                    throw new OutOfMemoryException();

                // After filling the slot, the next null is searched for. If there is none, a null
                // is appended, so freeHandle always names an existing empty slot; for example, [A]
                // becomes [A, null] with freeHandle 1.
                activeTerminals[freeHandle] = this;
                freeHandle = activeTerminals.IndexOf(null);
                if (freeHandle < 0)
                {
                    freeHandle = activeTerminals.Count;
                    activeTerminals.Add(null);
                }
            }
            // The syntax coloring settings are tied to the native terminal context just created.
            SyntaxColoring.Context = TerminalNativeAPI.GetSyntaxColoringContext(TerminalContext);
            AddressFamily = AddressFamily.Unspec;
        }

        /// <summary>
        /// Perform connection-time cleanup and invokes the external <see cref="ITerminalControl.Connected"/> event.
        /// </summary>
        private void OnConnected()
        {
            // Runs on the control's thread, queued from CALLBACK_CONNECTED.
            State = ConnectionState.Connected;
            FireConnected();
        }

        /// <summary>
        /// Perform disconnection-time cleanup and invokes the external <see cref="ITerminalControl.Disconnected"/> 
        /// event.
        /// </summary>
        private void OnDisconnected()
        {
            // Runs on the control's thread. It releases the telnet context and clears the cached
            // passwords, so the next connection prompts again.
            TelnetNativeAPI.Release(telnetContext);
            telnetContext = IntPtr.Zero;
            State = ConnectionState.Disconnected;

            cachedPassword = null;
            cachedProxyPassword = null;

            State = ConnectionState.Disconnected;
            LogEnd();
            FireDisconnected();
        }

        /// <summary>
        /// Returns a telnet-specific configuration string in response to a callback.
        /// </summary>
        /// <param name="stringId">The desired string</param>
        /// <param name="isCheck">True if the native code is testing for a password without prompting.</param>
        private IntPtr OnNeedString(ushort stringId, bool isCheck)
        {
            // Each string is returned as a native UTF-8 pointer, and unknown ids get IntPtr.Zero.
            switch ((StringId) stringId)
            {
                case StringId.ID_STRING_CODE_PAGE:
                    return DaldevelProtocolsHelper.NativeUtf8FromString(LineCodePage);

                case StringId.ID_STRING_EXPECTED_PASSWORD_PROMPT:
                    return DaldevelProtocolsHelper.NativeUtf8FromString(ExpectedPasswordPrompt);

                case StringId.ID_STRING_EXPECTED_USER_PROMPT:
                    return DaldevelProtocolsHelper.NativeUtf8FromString(ExpectedUserPrompt);

                case StringId.ID_STRING_HOST:
                    return DaldevelProtocolsHelper.NativeUtf8FromString(Host);

                case StringId.ID_STRING_PASSWORD:
                {
                    // The Password property wins over the cache. The user is prompted only when no
                    // password is known and isCheck is false, and the prompt result is cached even
                    // when it is null.
                    var password = Password ?? cachedPassword;
                    if (password == null && !isCheck)
                    {
                        password = FireNeedPassword();
                        cachedPassword = password;
                    }

                    return password?.GetUtf8() ?? IntPtr.Zero;
                }

                case StringId.ID_STRING_PING_TEXT:
                    return DaldevelProtocolsHelper.NativeUtf8FromString(PingText);

                case StringId.ID_STRING_PROXY_EXCLUSION:
                    return DaldevelProtocolsHelper.NativeUtf8FromString(ProxyExclusion);

                case StringId.ID_STRING_PROXY_HOST:
                    return DaldevelProtocolsHelper.NativeUtf8FromString(ProxyHost);

                case StringId.ID_STRING_PROXY_PASSWORD:
                {
                    // isCheck is not consulted here, so the user is prompted for the proxy
                    // password whenever none is known.
                    var proxyPassword = ProxyPassword ?? cachedProxyPassword;

                    if (proxyPassword == null)
                    {
                        proxyPassword = FireNeedProxyPassword();
                        cachedProxyPassword = proxyPassword;
                    }

                    return proxyPassword?.GetUtf8() ?? IntPtr.Zero;
                }

                case StringId.ID_STRING_PROXY_USER:
                    return DaldevelProtocolsHelper.NativeUtf8FromString(ProxyUser);

                case StringId.ID_STRING_TELNET_PROXY_CONNECT_COMMAND:
                    return DaldevelProtocolsHelper.NativeUtf8FromString(ProxyConnectCommand);

                case StringId.ID_STRING_USER:
                    return DaldevelProtocolsHelper.NativeUtf8FromString(User);
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Indicates whether a given property is enabled.
        /// </summary>
        private long OnNeedValue(ushort valueId)
        {
            // Unknown ids return 0.
            switch ((ValueId) valueId)
            {
                case ValueId.ID_VALUE_FUNCTION_KEYS_MODE:
                    return (int) LinuxFunctionKeys;

                case ValueId.ID_VALUE_INTERNET_PROTOCOL:
                    return (int) InternetProtocol;

                case ValueId.ID_VALUE_IS_APPLICATION_KEYPAD_DISABLED:
                    return NoApplicationKeys ? 1 : 0;

                case ValueId.ID_VALUE_IS_AUTO_WRAP:
                    // The setting is carried in bit 0 with 0x10 always set: AutoWrapMode true
                    // gives 0x11 and false gives 0x10.
                    return (AutoWrapMode ? 0x01 : 0x00) | 0x10;

                case ValueId.ID_VALUE_IS_BACKSPACE_CONTROL_H:
                    // This value is inverted: BackspaceIsDelete true returns 0.
                    return BackspaceIsDelete ? 0 : 1;

                case ValueId.ID_VALUE_IS_BACKSPACE_NOT_DESTRUCTIVE:
                    return NoDBackspace ? 1 : 0;

                case ValueId.ID_VALUE_IS_CURSOR_KEY_ANSI:
                    // This value is inverted with 0x10 set: ApplicationCursorKeys true gives 0x10
                    // and false gives 0x11.
                    return (ApplicationCursorKeys ? 0x00 : 0x01) | 0x10;

                case ValueId.ID_VALUE_IS_INTERACTIVE_AUTH_ON_TERMINAL:
                    return InteractiveAuthOnTerminal ? 1 : 0;

                case ValueId.ID_VALUE_IS_KEYPAD_NORMAL:
                    // Same layout as the cursor keys: ApplicationKeypad true gives 0x10 and false
                    // gives 0x11.
                    return (ApplicationKeypad ? 0x00 : 0x01) | 0x10;

                case ValueId.ID_VALUE_IS_NEWLINE_ON_RETURN:
                    return CRImpliesLF ? 1 : 0;

                case ValueId.ID_VALUE_IS_RETURN_ON_NEWLINE:
                    return LFImpliesCR ? 1 : 0;

                case ValueId.ID_VALUE_IS_RXVT_HOME_END:
                    return RXVTHomeEnd ? 1 : 0;

                case ValueId.ID_VALUE_PING_INTERVAL:
                    return PingInterval;

                case ValueId.ID_VALUE_PORT:
                    return Port;

                case ValueId.ID_VALUE_PRINT_OUTPUT:
                    return LogContentType == LogContentType.Ascii ? 1 : 0;

                case ValueId.ID_VALUE_PRINT_SUBSTITUTE_CHAR:
                    // This value is inverted: IgnoreSubstituteCharacter true returns 0.
                    return IgnoreSubstituteCharacter ? 0 : 1;

                case ValueId.ID_VALUE_PROXY_EXCLUDE_LOCAL:
                    // This value is inverted: ProxyIncludeLocal true returns 0.
                    return ProxyIncludeLocal ? 0 : 1;

                case ValueId.ID_VALUE_PROXY_PORT:
                    return ProxyPort;

                case ValueId.ID_VALUE_PROXY_RESOLVE_HINT:
                    return ProxyDnsLookup;

                case ValueId.ID_VALUE_PROXY_TYPE:
                    return ProxyType;

                case ValueId.ID_VALUE_TCP_KEEP_ALIVE:
                    return TcpKeepAlive ? 1 : 0;

                case ValueId.ID_VALUE_TERMINAL_LINE_COUNT_MAX:
                    return ScrollbackLines;

                case ValueId.ID_VALUE_TERMINAL_LOCAL_ECHO:
                    // Only the default TriState value of LocalEcho gives 1; every other value
                    // gives 0.
                    return LocalEcho == default(TriState) ? 1 : 0;

                case ValueId.ID_VALUE_TERMINAL_VIRTUAL_LINE_END:
                    // Virtual line end and line wrap are always reported as 1.
                    return 1;

                case ValueId.ID_VALUE_TERMINAL_VIRTUAL_LINE_WRAP:
                    return 1;

                case ValueId.ID_VALUE_VERBOSE_LEVEL:
                    return VerboseLevel;
            }

            return 0;
        }
    }
}
