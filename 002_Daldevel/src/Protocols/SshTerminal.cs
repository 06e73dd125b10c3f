/*
 * Connects a VT100 terminal control to a native SSH library through one static callback. Each
 * instance registers itself in a shared slot table when it is constructed and passes its slot
 * index to the native terminal context. The native side later calls back with that index to ask
 * for settings, credentials and host decisions, and to report data, logs, connection and
 * disconnection. Connect creates the native SSH context and starts the session, and that context
 * then marks an open or pending session until the disconnected callback or Dispose releases it.
 * Requests that need an answer are served on the calling thread, while display and state updates
 * are posted to the control's thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace Daldevel.Protocols
{
    /// <summary>
    /// Answers native requests from its own properties, so every setting below must be in place
    /// before Connect for the native side to see it.
    /// </summary>
    public class SshTerminal : VT100Terminal, ITerminalControl
    {
        /// <summary>
        /// Slot table that maps the handle passed to native code back to its terminal. A slot is
        /// null when free, and all reads and writes happen under a lock on the list itself.
        /// </summary>
        private static readonly List<SshTerminal> activeTerminals;
        /// <summary>
        /// Holds the delegate handed to native code in a static field, which keeps it reachable so
        /// it is not collected while native code can still call it.
        /// </summary>
        private static readonly CallbackFromNative onCallbackFromNative;
        /// <summary>
        /// Index of a null slot that the next constructed terminal will take. Initialize keeps the
        /// rule that this slot exists and is null after every registration.
        /// </summary>
        private static int freeHandle;

        /// <summary>
        /// Values obtained from prompt events, kept so that repeated native requests in one session
        /// do not prompt again. A prompt that returns null stores null, so the next request prompts
        /// again.
        /// </summary>
        private SecretString cachedJumpKeyFilePassword;
        private SecretString cachedJumpPassword;
        private string cachedJumpUser;
        private SecretString cachedPassword;
        private SecretString cachedProxyPassword;
        private SecretString cachedSshKeyPassword;

        /// <summary>
        /// Action BeginInvoke does not work with a control that its handle is not created (see https://learn.microsoft.com/en-us/dotnet/framework/winforms/controls/invoke-requirements-for-controls#determining-if-a-control-s-handle-has-been-created).
        /// This is the case for SshTerminal when using the launcher.
        /// To fix this, we provide an ExecuteHandler implementation to call Task.Run when using the Launcher.
        /// </summary>
        private ExecuteHandler ExecuteHandler;

        /// <summary>
        /// User name obtained from a prompt. It is not cleared on disconnect, so a later Connect
        /// reuses it.
        /// </summary>
        private string cachedUser;
        private bool disposed;
        /// <summary>
        /// These three arrays are never null, because Initialize and the tunnel setters always
        /// store an array, possibly empty.
        /// </summary>
        private Tunnel[] dynamicTunnels;
        private Tunnel[] forwardTunnels;
        private Tunnel[] reverseTunnels;
        /// <summary>
        /// Native SSH session context. It is non-zero only between a successful CreateContext in
        /// Connect and its release in OnDisconnected, in Dispose, or in Connect's own failure path.
        /// </summary>
        private IntPtr sshContext;

        /// <summary>
        /// Seeds the slot table with one null slot at index 0 and points freeHandle at it, so the
        /// first terminal takes handle 0.
        /// </summary>
        static SshTerminal()
        {
            onCallbackFromNative = OnCallbackFromNative;
            activeTerminals = new List<SshTerminal>();
            freeHandle = 0;
            activeTerminals.Add(null);
        }

        public SshTerminal()
        {
            Initialize();
        }

        /// <summary>
        /// Finalizer path: Dispose(false) still releases both native contexts and frees the slot,
        /// because those steps do not depend on the disposing flag.
        /// </summary>
        ~SshTerminal()
        {
            Dispose(false);
        }

        /// <summary>
        /// The setter copies the array, so later changes to the caller's array do not affect the
        /// tunnels used here. Null is stored as an empty array.
        /// </summary>
        public override Tunnel[] DynamicTunnels
        {
            get { return dynamicTunnels; }

            set
            {
                if (value == null)
                {
                    dynamicTunnels = new Tunnel[0];
                }
                else
                {
                    dynamicTunnels = new Tunnel[value.Length];
                    Array.Copy(value, dynamicTunnels, value.Length);
                }
            }
        }

        public string GssapiServerName { get; set; }

        public override Tunnel[] LocalTunnels
        {
            get { return forwardTunnels; }

            set
            {
                if (value == null)
                {
                    forwardTunnels = new Tunnel[0];
                }
                else
                {
                    forwardTunnels = new Tunnel[value.Length];
                    Array.Copy(value, forwardTunnels, value.Length);
                }
            }
        }

        /// <summary>
        /// Returned as-is when the native side asks for the minimum Diffie-Hellman size.
        /// </summary>
        public int MinimunDiffieHellmanSize { get; set; }

        /// <summary>
        /// Fixed at Ssh. Setting any other protocol throws InvalidDataException.
        /// </summary>
        public override NativeSshProtocol Protocol
        {
            get { return NativeSshProtocol.Ssh; }

            set
            {
                if (value != NativeSshProtocol.Ssh)
                {
                    throw new InvalidDataException();
                }
            }
        }

        public override Tunnel[] RemoteTunnels
        {
            get { return reverseTunnels; }

            set
            {
                if (value == null)
                {
                    reverseTunnels = new Tunnel[0];
                }
                else
                {
                    reverseTunnels = new Tunnel[value.Length];
                    Array.Copy(value, reverseTunnels, value.Length);
                }
            }
        }

        public SshAlgorithms SelectedAlgorithms { get; set; }

        /// <summary>
        /// Returned unchanged to the native side for ID_VALUE_TIMEOUT. No units or range are
        /// applied here.
        /// </summary>
        public int Timeout { get; set; }

        public override void ClearSmartCardCertificateInformation()
        {
        }

        /// <summary>
        /// Starts a session and returns true only when the native connect was accepted. The
        /// connected state itself arrives later through CALLBACK_CONNECTED.
        /// </summary>
        public override bool Connect()
        {
            // Seeds the password cache from the configured Password on every attempt. A password
            // prompted in an earlier session is therefore replaced, or cleared when Password is
            // null.
            cachedPassword = Password;

            lock (Mutex)
            {
                // A live context means a session is already open or pending, so a second Connect
                // is refused.
                if (sshContext != IntPtr.Zero) return false;

                IsDisconnectedFired = false;
                // The second argument is 1 when log output goes to the terminal or when any tunnel
                // is configured. Example: no LogToTerminal and one local tunnel gives 1.
                sshContext = DsshNativeAPI.CreateContext(TerminalContext,
                    (byte) ((LogToTerminal || IsTunnel()) ? 1 : 0));
                if (sshContext == IntPtr.Zero) return false;

                // Colors and size are applied before the native connect so the native terminal has
                // them before the first data arrives.
                SyntaxColoring.ApplyChanges();
                ApplyColors();
                OnSizeChanged(new EventArgs());

                short result = DsshNativeAPI.Connect(sshContext);

                // A negative result is kept as the disconnection reason. The context is then
                // released and zeroed, so a later Connect can try again.
                if (result < 0)
                {
                    DisconnectionReason = (CompletionCode) result;
                    DsshNativeAPI.Release(sshContext);
                    sshContext = IntPtr.Zero;
                    return false;
                }

                LogStart();
                State = ConnectionState.Connecting;
                return true;
            }
        }

        /// <summary>
        /// With a live context, only the native disconnect is requested, and the disconnected event
        /// follows through CALLBACK_DISCONNECTED. Without one, the event is raised directly and
        /// asynchronously so callers still receive it.
        /// </summary>
        public override void Disconnect()
        {
            lock (Mutex)
            {
                if (sshContext != IntPtr.Zero)
                {
                    DsshNativeAPI.Disconnect(sshContext);
                    return;
                }

                new Action(FireDisconnected).BeginInvoke(null, null);
            }
        }

        public override void DisplaySmartCardCertificate()
        {
        }

        public override void SetSmartCardCertificate(SetSmartCardCertificateMethod certificateType)
        {
        }

        /// <summary>
        /// SendBreak and SendSignal are ignored when no session context exists. The signal is
        /// passed to native code as its integer enum value.
        /// </summary>
        public override void SendBreak()
        {
            if (sshContext != IntPtr.Zero)
            {
                DsshNativeAPI.SendBreak(sshContext);
            }
        }

        public override void SendSignal(Signal signal)
        {
            if (sshContext != IntPtr.Zero)
            {
                DsshNativeAPI.SendSignal(sshContext, (int) signal);
            }
        }


        /// <summary>
        /// Releases the native resources in order: abort and release the SSH context, release the
        /// terminal context, then free the slot. From then on, callbacks that carry this handle
        /// find null and return 0.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposed) return;

            if (sshContext != IntPtr.Zero)
            {
                DsshNativeAPI.Abort(sshContext);
                DsshNativeAPI.Release(sshContext);
                sshContext = IntPtr.Zero;
            }

            if (TerminalContext != IntPtr.Zero)
            {
                TerminalNativeAPI.Release(TerminalContext);
                TerminalContext = IntPtr.Zero;
            }

            lock (activeTerminals)
            {
                int freeIndex = activeTerminals.IndexOf(this);
                if (freeIndex >= 0)
                {
                    activeTerminals[freeIndex] = null;
                    // Points freeHandle at the lowest null slot. Example: slots [A, B, null] with
                    // freeHandle 2. Disposing A gives [null, B, null] and freeHandle 0, so the
                    // next terminal reuses handle 0.
                    freeHandle = activeTerminals.IndexOf(null);
                }
            }

            disposed = true;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Single entry point for all native callbacks. It looks up the terminal by handle,
        /// dispatches on the method id, and returns a value that depends on the method. It returns
        /// 0 for an unknown handle, an unhandled method, or a handler exception.
        /// </summary>
        private static long OnCallbackFromNative(ushort handle, ushort method, long @p)
        {
            SshTerminal ssh = null;

            lock (activeTerminals)
            {
                ssh = activeTerminals[handle];
            }

            if (ssh == null) return 0;

            // Needed to handle callbacks right after connection
            if (method != (ushort) MethodId.CALLBACK_LOG)
            {
                lock (activeTerminals)
                {
                    ssh = activeTerminals[handle];
                }
                if (ssh == null) return 0;
            }

            try
            {
                switch ((MethodId) method)
                {
                    case MethodId.CALLBACK_NEED_STRING:
                        // The low 16 bits of p carry the string id, and bit 0x00010000 marks a
                        // check request. Example: p = 0x00010005 asks for string id 5 in check
                        // mode, which never prompts.
                        return (long) ssh.OnNeedString((ushort) p, ((p & 0x00010000) != 0));

                    case MethodId.CALLBACK_RELEASE_STRING:
                        ssh.OnReleaseString((IntPtr) p);
                        return 0;

                    case MethodId.CALLBACK_RESET_STRING:
                        // Returns 1 when the string's cache was cleared and 0 otherwise.
                        return ssh.OnResetString((ushort) p);

                    case MethodId.CALLBACK_NEED_VALUE:
                        return ssh.OnNeedValue((ushort) p);

                    // The result code becomes the disconnection reason, and the code is sorted
                    // into an error category for TerminalError.
                    case MethodId.CALLBACK_RESULT:
                        ssh.DisconnectionReason = (CompletionCode) p;

                        // SSH specific failure codes
                        if (ssh.DisconnectionReason >= CompletionCode.SSH_FAIL_OPERATION_NOT_SUPPORTED_BY_SERVER && ssh.DisconnectionReason <= CompletionCode.SSH_FAIL_CONNECTION)
                        {
                            ssh.TerminalError = TerminalError.Ssh;
                            return 0;
                        }

                        switch (ssh.DisconnectionReason)
                        {
                            case CompletionCode.FAIL:
                            case CompletionCode.FAIL_ABORTED:
                            case CompletionCode.FAIL_CERTIFICATE_UNTRUSTED:
                            case CompletionCode.FAIL_FILE_CORRUPTED:
                            case CompletionCode.FAIL_FILE_TYPE_UNKNOWN:
                            case CompletionCode.FAIL_NEED_MORE_DATA:
                            case CompletionCode.FAIL_NOT_IMPLEMENTED:
                            case CompletionCode.FAIL_TEMPORARY:
                                ssh.TerminalError = TerminalError.Fatal;
                                break;

                            case CompletionCode.FAIL_ADDRESS_NOT_AVAILABLE:
                            case CompletionCode.FAIL_ADDRESS_USED:
                            case CompletionCode.FAIL_ALREADY_CONNECTED:
                            case CompletionCode.FAIL_CONNECTION_REFUSED:
                            case CompletionCode.FAIL_CONNECTION_RESET:
                            case CompletionCode.FAIL_HOST_NOT_FOUND:
                            case CompletionCode.FAIL_HOST_UNREACHABLE:
                            case CompletionCode.FAIL_LISTEN_DENIED:
                            case CompletionCode.FAIL_NETWORK_DOWN:
                            case CompletionCode.FAIL_NOT_CONNECTED:
                            case CompletionCode.FAIL_TIMEOUT:
                                ssh.TerminalError = TerminalError.Socket;
                                break;

                            case CompletionCode.FAIL_NEED_PASSWORD:
                            case CompletionCode.FAIL_PERMISSION_DENIED:
                                ssh.TerminalError = TerminalError.Ssh;
                                break;

                            case CompletionCode.FAIL_OUT_OF_MEMORY:
                                ssh.TerminalError = TerminalError.OutOfMemory;
                                break;

                            case CompletionCode.SUCCESS:
                            case CompletionCode.END_OF_FILE:
                                ssh.TerminalError = TerminalError.None;
                                break;

                            // Codes that are not listed fall into the Fatal category.
                            default:
                                ssh.TerminalError = TerminalError.Fatal;
                                break;
                        }

                        return 0;

                    case MethodId.CALLBACK_NEW_DATA:
                        // The display notifications below are posted to the control's thread with
                        // BeginInvoke, so the native thread does not wait for painting.
                        ssh.BeginInvoke((MethodInvoker) (() => ssh.OnNewData()));
                        return 0;

                    case MethodId.CALLBACK_NEW_RECORD_DATA:
                        ssh.BeginInvoke((MethodInvoker) (() => ssh.FireNewRecordData()));
                        return 0;

                    case MethodId.CALLBACK_DISCONNECTED:
                        // Goes through ExecuteHandler rather than BeginInvoke, so in launcher mode
                        // OnDisconnected runs on a thread-pool thread.
                        ssh.ExecuteHandler(() => ssh.OnDisconnected());
                        return 0;

                    case MethodId.CALLBACK_LOG:
                    {
                        // The fields are copied out of the native structure, and the text is
                        // converted to a managed string on this thread. The posted delegate then
                        // captures only managed values.
                        var args = (CallbackArgsLog) Marshal.PtrToStructure(
                            (IntPtr) @p,
                            typeof(CallbackArgsLog));

                        var text = DaldevelProtocolsHelper.StringFromNativeUtf8(args.Text);

                        ssh.BeginInvoke((MethodInvoker) (() => ssh.OnLog(args.Type, text)));
                        return 0;
                    }

                    case MethodId.CALLBACK_SSH_SERVER_AUTHENTICATION:
                    {
                        var args = (CallbackArgsSshServerAuthentication) Marshal.PtrToStructure(
                            (IntPtr) @p,
                            typeof(CallbackArgsSshServerAuthentication));

                        // The fingerprint decision is made on this thread, and its result is
                        // returned straight to the native caller.
                        return ssh.OnSshServerAuthentication(args.Code, args.FingerPrint);
                    }

                    case MethodId.CALLBACK_CONNECTED:
                        // Uses the blocking Invoke, so the native thread waits until OnConnected
                        // has set the state and raised Connected on the control's thread.
                        ssh.Invoke((MethodInvoker) (() => ssh.OnConnected()));
                        return 0;

                    case MethodId.CALLBACK_BELL:
                        ssh.BeginInvoke((MethodInvoker) (() => ssh.OnBell()));
                        return 0;

                    case MethodId.CALLBACK_ALT_SCREEN:
                        // The alternate-screen flag is set right away on this thread. A redraw is
                        // then posted, so the new screen shows.
                        ssh.IsAltScreen = @p != 0;
                        ssh.BeginInvoke((MethodInvoker) (() => ssh.OnNewData()));
                        return 0;

                    case MethodId.CALLBACK_SHOW_CURSOR:
                        // Only the flag is set here, and no redraw is posted.
                        ssh.CursorVisible = @p != 0;
                        return 0;

                    case MethodId.CALLBACK_SSH_IS_SERVER_KNOWN:
                    {
                        var args = (CallbackArgsSshIsServerKnown) Marshal.PtrToStructure(
                            (IntPtr) @p,
                            typeof(CallbackArgsSshIsServerKnown));

                        // The response enum is returned to native code as an int. The key blob and
                        // host stay native UTF-8 pointers and are passed to the handler
                        // unconverted.
                        return (int) ssh.OnSshIsServerKnown(args.KeyBlob, args.Host, args.Port);
                    }

                    case MethodId.CALLBACK_SEQUENCE_COMPLETE:
                        ssh.BeginInvoke((MethodInvoker) (() => ssh.OnSequenceComplete(p)));
                        return 0;

                    // The interactive prompt is handled on the calling thread, and its int result
                    // goes back to native code.
                    case MethodId.CALLBACK_SSH_INTERACTIVE:
                        return ssh.OnSshInteractive((IntPtr) p);
                }
            }
            catch (Exception e)
            {
                // The exception is recorded on the terminal rather than allowed to propagate into
                // native code, and the callback then returns 0.
                ssh.RecordCallbackException(e);
            }

            return 0;
        }

        /// <summary>
        /// Default ExecuteHandler: it posts the action to the control's thread.
        /// </summary>
        private void Execute(Action methodInvoker)
        {
            BeginInvoke(methodInvoker);
        }

        /// <summary>
        /// Registers this instance in the slot table and creates the native terminal context with
        /// that slot as its handle. It then sets the defaults that the native requests will read.
        /// </summary>
        private void Initialize()
        {
            lock (activeTerminals)
            {
                // The slot index is cast to ushort, because the callback receives handles as
                // ushort.
                TerminalContext = TerminalNativeAPI.CreateContext((ushort) freeHandle, onCallbackFromNative);

                // No slot is claimed when context creation fails, so a failed construction leaves
                // the table unchanged.
                if (TerminalContext == IntPtr.Zero)
                {
                    throw new OutOfMemoryException();
                }

                activeTerminals[freeHandle] = this;
                // Picks the next free slot, or grows the list by one null slot when none is left.
                // Example: [A] with handle 0 taken becomes [A, null] with freeHandle 1.
                freeHandle = activeTerminals.IndexOf(null);

                if (freeHandle < 0)
                {
                    freeHandle = activeTerminals.Count;
                    activeTerminals.Add(null);
                }
            }

            SyntaxColoring.Context = TerminalNativeAPI.GetSyntaxColoringContext(TerminalContext);
            ExecuteHandler = Execute;
            State = ConnectionState.Closed;
            forwardTunnels = new Tunnel[0];
            dynamicTunnels = new Tunnel[0];
            reverseTunnels = new Tunnel[0];
            AddressFamily = AddressFamily.Unspec;
            X11AuthType = X11AuthType.Mit;
            AutoWrapMode = true;
        }

        /// <summary>
        /// A session counts as tunnel-only when any local, remote or dynamic tunnel exists. That
        /// choice drives the log flag, the tunnels-only value, the minimum verbose level and cursor
        /// visibility.
        /// </summary>
        private bool IsTunnel()
        {
            return forwardTunnels.Length != 0 || reverseTunnels.Length != 0 || dynamicTunnels.Length != 0;
        }

        /// <summary>
        /// Builds one line per tunnel, in this order: local (F), dynamic (D), remote (R). An empty
        /// host becomes localhost, and source and target are separated by a tab. Example: a local
        /// tunnel with source port 8080 and target db:5432 gives "Flocalhost:8080\tdb:5432\n".
        /// </summary>
        private string MakeTunnelString()
        {
            string result = string.Empty;

            foreach (Tunnel tunnel in forwardTunnels)
            {
                result += "F";
                result += string.IsNullOrEmpty(tunnel.SourceHost) ? "localhost" : tunnel.SourceHost;
                result += ":" + tunnel.SourcePort.ToString() + "\t";
                result += string.IsNullOrEmpty(tunnel.DestinationHost) ? "localhost" : tunnel.DestinationHost;
                result += ":" + tunnel.DestinationPort.ToString() + "\n";
            }

            foreach (Tunnel tunnel in dynamicTunnels)
            {
                result += "D";
                result += string.IsNullOrEmpty(tunnel.SourceHost) ? "localhost" : tunnel.SourceHost;
                // A dynamic tunnel has no fixed target, so the target part is written as "?:0".
                // Example: port 1080 gives "Dlocalhost:1080\t?:0\n".
                result += ":" + tunnel.SourcePort.ToString() + "\t?:0\n";
            }

            foreach (Tunnel tunnel in reverseTunnels)
            {
                // For a remote tunnel the destination is written first and the source second, the
                // reverse of local tunnels.
                result += "R";
                result += string.IsNullOrEmpty(tunnel.DestinationHost) ? "localhost" : tunnel.DestinationHost;
                result += ":" + tunnel.DestinationPort.ToString() + "\t";
                result += string.IsNullOrEmpty(tunnel.SourceHost) ? "localhost" : tunnel.SourceHost;
                result += ":" + tunnel.SourcePort.ToString() + "\n";
            }

            return result;
        }

        /// <summary>
        /// Runs on the control's thread through Invoke. The cursor is made visible only in terminal
        /// mode, before Connected is raised.
        /// </summary>
        private void OnConnected()
        {
            if (forwardTunnels.Length == 0 && reverseTunnels.Length == 0 && dynamicTunnels.Length == 0)
            {
                // Terminal mode
                CursorVisible = true;
            }

            State = ConnectionState.Connected;
            FireConnected();
        }

        /// <summary>
        /// Ends the session: it releases the native context under Mutex, then drops the cached
        /// main, proxy and key passwords. The jump-host password, jump-host key password and both
        /// cached user names are not cleared here, so they carry over to a later session.
        /// </summary>
        private void OnDisconnected()
        {
            lock (Mutex)
            {
                DsshNativeAPI.Release(sshContext);
                sshContext = IntPtr.Zero;
            }

            State = ConnectionState.Disconnected;

            cachedPassword = null;
            cachedProxyPassword = null;
            cachedSshKeyPassword = null;

            LogEnd();
            FireDisconnected();
        }

        /// <summary>
        /// Only the main password cache can be reset, which returns 1. The next password request
        /// then raises FireNeedPassword again unless it is a check request.
        /// </summary>
        private long OnResetString(ushort stringId)
        {
            switch ((StringId) stringId)
            {
                case StringId.ID_STRING_PASSWORD:
                    cachedPassword = null;
                    return 1;

                default:
                    return 0;
            }
        }

        /// <summary>
        /// Returns a native UTF-8 buffer for the requested setting, or IntPtr.Zero when there is no
        /// value. For the secrets, the order is: configured property, then cache, then a prompt
        /// event, but never a prompt when isCheck is set. The returned pointers are later handed
        /// back through CALLBACK_RELEASE_STRING.
        /// </summary>
        private IntPtr OnNeedString(ushort stringId, bool isCheck)
        {
            switch ((StringId) stringId)
            {
                case StringId.ID_STRING_CODE_PAGE:
                    return DaldevelProtocolsHelper.NativeUtf8FromString(LineCodePage);

                case StringId.ID_STRING_CIPHER_ALGO_LIST:
                    // Without SelectedAlgorithms, each algorithm list returns IntPtr.Zero, and the
                    // native side uses its own choice.
                    if (SelectedAlgorithms == null) return IntPtr.Zero;
                    return SelectedAlgorithms.MakeSshCipherList();

                case StringId.ID_STRING_EXPECTED_PASSWORD_PROMPT:
                    return DaldevelProtocolsHelper.NativeUtf8FromString(ExpectedPasswordPrompt);

                case StringId.ID_STRING_GSSAPI_SERVER:
                    return DaldevelProtocolsHelper.NativeUtf8FromString(GssapiServerName);

                case StringId.ID_STRING_HOST:
                    return DaldevelProtocolsHelper.NativeUtf8FromString(Host);

                case StringId.ID_STRING_HOST_KEY_ALGO_LIST:
                    if (SelectedAlgorithms == null) return IntPtr.Zero;
                    return SelectedAlgorithms.MakeSshHostKeyList();

                case StringId.ID_STRING_JUMP_HOST:
                    return DaldevelProtocolsHelper.NativeUtf8FromString(JumpHostName);

                case StringId.ID_STRING_JUMP_PASSWORD:
                {
                    // Example: with no JumpHostPassword and an empty cache, a normal request
                    // raises FireNeedJumpHostPassword and caches the result. A check request
                    // returns IntPtr.Zero and raises nothing.
                    SecretString password = JumpHostPassword;

                    if (password == null) password = cachedJumpPassword;
                    if (password == null && !isCheck)
                    {
                        password = FireNeedJumpHostPassword();
                        cachedJumpPassword = password;
                    }

                    if (password == null) return IntPtr.Zero;
                    return password.GetUtf8();
                }

                case StringId.ID_STRING_JUMP_SSH_KEY_PASSWORD:
                {
                    SecretString password = JumpHostPublicKeyPassword;

                    if (password == null) password = cachedJumpKeyFilePassword;
                    if (password == null && !isCheck)
                    {
                        password = FireNeedJumpHostKeyPassword();
                        cachedJumpKeyFilePassword = password;
                    }

                    if (password == null) return IntPtr.Zero;
                    return password.GetUtf8();
                }

                case StringId.ID_STRING_JUMP_SSH_KEY_PATH:
                    return DaldevelProtocolsHelper.NativeUtf8FromString(JumpHostPublicKeyFilePath);

                case StringId.ID_STRING_JUMP_SSH_KEY_TEXT:
                    return DaldevelProtocolsHelper.NativeUtf8FromString(JumpHostPublicKeyData);

                case StringId.ID_STRING_JUMP_USER:
                {
                    // Unlike the secrets, the jump user is prompted for even on a check request. A
                    // non-null answer is cached for later requests.
                    string jumpUser = JumpHostUser;

                    if (jumpUser == null) jumpUser = cachedJumpUser;
                    if (jumpUser == null) jumpUser = FireNeedJumpHostUser();
                    if (jumpUser == null) return IntPtr.Zero;

                    cachedJumpUser = jumpUser;
                    return DaldevelProtocolsHelper.NativeUtf8FromString(jumpUser);
                }

                case StringId.ID_STRING_KEX_ALGO_LIST:
                    if (SelectedAlgorithms == null) return IntPtr.Zero;
                    return SelectedAlgorithms.MakeSshKexList();

                case StringId.ID_STRING_MAC_ALGO_LIST:
                    if (SelectedAlgorithms == null) return IntPtr.Zero;
                    return SelectedAlgorithms.MakeSshMacList();

                case StringId.ID_STRING_PASSWORD:
                {
                    // The main password comes only from the cache seeded in Connect or from a
                    // prompt. The Password property is not read here.
                    if (cachedPassword == null && !isCheck)
                    {
                        cachedPassword = FireNeedPassword();
                    }

                    if (cachedPassword != null) return cachedPassword.GetUtf8();
                    return IntPtr.Zero;
                }

                case StringId.ID_STRING_PING_TEXT:
                    return DaldevelProtocolsHelper.NativeUtf8FromString(PingText);

                case StringId.ID_STRING_PROXY_HOST:
                    return DaldevelProtocolsHelper.NativeUtf8FromString(ProxyHost);

                case StringId.ID_STRING_PROXY_PASSWORD:
                {
                    SecretString password = ProxyPassword;

                    if (password == null) password = cachedProxyPassword;
                    if (password == null && !isCheck)
                    {
                        password = FireNeedProxyPassword();
                        cachedProxyPassword = password;
                    }

                    if (password != null) return password.GetUtf8();
                    return IntPtr.Zero;
                }

                case StringId.ID_STRING_PROXY_USER:
                    return DaldevelProtocolsHelper.NativeUtf8FromString(ProxyUser);

                case StringId.ID_STRING_REMOTE_COMMAND:
                    return DaldevelProtocolsHelper.NativeUtf8FromString(RemoteCommand);

                case StringId.ID_STRING_SSH_KEY_PASSWORD:
                {
                    SecretString password = PublicKeyPassword;

                    if (password == null) password = cachedSshKeyPassword;
                    if (password == null && !isCheck)
                    {
                        password = FireNeedKeyPassword();
                        cachedSshKeyPassword = password;
                    }

                    if (password == null) return IntPtr.Zero;
                    return password.GetUtf8();
                }

                case StringId.ID_STRING_SSH_KEY_PATH:
                    return DaldevelProtocolsHelper.NativeUtf8FromString(PublicKeyFilePath);

                case StringId.ID_STRING_SSH_KEY_TEXT:
                    return DaldevelProtocolsHelper.NativeUtf8FromString(PublicKeyData);

                case StringId.ID_STRING_SSH_KNOWNHOSTS_PATH:
                    return DaldevelProtocolsHelper.NativeUtf8FromString(DaldevelProtocols.SshKnownHostsPath);

                case StringId.ID_STRING_SSH_TUNNELS:
                    return DaldevelProtocolsHelper.NativeUtf8FromString(MakeTunnelString());

                case StringId.ID_STRING_TERMINAL_TYPE:
                    // With no TerminalType set, "xterm" is sent.
                    return string.IsNullOrEmpty(TerminalType)
                        ? DaldevelProtocolsHelper.NativeUtf8FromString("xterm")
                        : DaldevelProtocolsHelper.NativeUtf8FromString(TerminalType);

                case StringId.ID_STRING_USER:
                {
                    string user = User;

                    if (user == null) user = cachedUser;
                    if (user == null)
                    {
                        // When authentication runs on the terminal, a missing user is left for the
                        // native side to ask for, and no prompt event is raised.
                        if (InteractiveAuthOnTerminal) return IntPtr.Zero;
                        user = FireNeedUser();
                    }

                    if (user == null) return IntPtr.Zero;

                    cachedUser = user;
                    return DaldevelProtocolsHelper.NativeUtf8FromString(user);
                }

                case StringId.ID_STRING_X11_AUTHENTICATION:
                    return IntPtr.Zero;

                case StringId.ID_STRING_X11_AUTHORITY_FILE:
                    return DaldevelProtocolsHelper.NativeUtf8FromString(X11AuthFile);

                case StringId.ID_STRING_X11_DISPLAY:
                    return DaldevelProtocolsHelper.NativeUtf8FromString(X11Display);

                default:
                    return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Returns numeric settings for the native side, and unknown ids return 0. Several flags
        /// are inverted when sent: BackspaceIsDelete, IgnoreSubstituteCharacter and
        /// ProxyIncludeLocal all send 0 when true.
        /// </summary>
        private long OnNeedValue(ushort valueId)
        {
            switch ((ValueId) valueId)
            {
                case ValueId.ID_VALUE_FUNCTION_KEYS_MODE:
                    return (int) LinuxFunctionKeys;

                case ValueId.ID_VALUE_GSSAPI_FORWARDING:
                    return GssapiDelegation ? 1 : 0;

                case ValueId.ID_VALUE_INTERNET_PROTOCOL:
                    return (int) InternetProtocol;

                case ValueId.ID_VALUE_IS_APPLICATION_KEYPAD_DISABLED:
                    return NoApplicationKeys ? 1 : 0;

                case ValueId.ID_VALUE_IS_AUTO_WRAP:
                    // The low bit carries the flag, and bit 0x10 is always set as well. Example:
                    // AutoWrapMode true gives 0x11, and false gives 0x10.
                    return (AutoWrapMode ? 1 : 0) | 0x10;

                case ValueId.ID_VALUE_IS_BACKSPACE_CONTROL_H:
                    return BackspaceIsDelete ? 0 : 1;

                case ValueId.ID_VALUE_IS_BACKSPACE_NOT_DESTRUCTIVE:
                    return NoDBackspace ? 1 : 0;

                case ValueId.ID_VALUE_IS_CURSOR_KEY_ANSI:
                    return (ApplicationCursorKeys ? 0 : 1) | 0x10;

                case ValueId.ID_VALUE_IS_INTERACTIVE_AUTH_ON_TERMINAL:
                    return InteractiveAuthOnTerminal ? 1 : 0;

                case ValueId.ID_VALUE_IS_KEYPAD_NORMAL:
                    return (ApplicationKeypad ? 0 : 1) | 0x10;

                case ValueId.ID_VALUE_IS_NEWLINE_ON_RETURN:
                    return CRImpliesLF ? 1 : 0;

                case ValueId.ID_VALUE_IS_RETURN_ON_NEWLINE:
                    return LFImpliesCR ? 1 : 0;

                case ValueId.ID_VALUE_IS_RXVT_HOME_END:
                    return RXVTHomeEnd ? 1 : 0;

                case ValueId.ID_VALUE_JUMP_PORT:
                    return (long) JumpHostPort;

                case ValueId.ID_VALUE_PING_INTERVAL:
                    return PingInterval;

                case ValueId.ID_VALUE_PORT:
                    return (long) Port;

                case ValueId.ID_VALUE_PRINT_OUTPUT:
                    return LogContentType == LogContentType.Ascii ? 1 : 0;

                case ValueId.ID_VALUE_PRINT_SUBSTITUTE_CHAR:
                    return IgnoreSubstituteCharacter ? 0 : 1;

                case ValueId.ID_VALUE_PROXY_EXCLUDE_LOCAL:
                    return ProxyIncludeLocal ? 0 : 1;

                case ValueId.ID_VALUE_PROXY_PORT:
                    return ProxyPort;

                case ValueId.ID_VALUE_PROXY_RESOLVE_HINT:
                    return ProxyDnsLookup;

                case ValueId.ID_VALUE_PROXY_TYPE:
                    return ProxyType;

                case ValueId.ID_VALUE_SSH_AGENT_FORWARDING:
                    return AgentFwd ? 1 : 0;

                case ValueId.ID_VALUE_SSH_MIN_DH_SIZE:
                    return MinimunDiffieHellmanSize;

                case ValueId.ID_VALUE_SSH_SKIP_ENV_VAR:
                    return SkipEnvironmentVariableSetup ? 1 : 0;

                case ValueId.ID_VALUE_SSH_TUNNELS_ONLY:
                    return IsTunnel() ? 1 : 0;

                case ValueId.ID_VALUE_TCP_KEEP_ALIVE:
                    return TcpKeepAlive ? 1 : 0;

                case ValueId.ID_VALUE_TERMINAL_LINE_COUNT_MAX:
                    return ScrollbackLines;

                case ValueId.ID_VALUE_TERMINAL_LOCAL_ECHO:
                    // Local echo is reported as on only for ForceOn. Every other TriState value
                    // sends 0.
                    return LocalEcho == TriState.ForceOn ? 1 : 0;

                case ValueId.ID_VALUE_TERMINAL_VIRTUAL_LINE_END:
                    return 1;

                case ValueId.ID_VALUE_TERMINAL_VIRTUAL_LINE_WRAP:
                    return 1;

                case ValueId.ID_VALUE_TIMEOUT:
                    return Timeout;

                case ValueId.ID_VALUE_USE_AGENT:
                    return TryAgent ? 1 : 0;

                case ValueId.ID_VALUE_USE_GSSAPI:
                    return GssapiAuthentication ? 1 : 0;

                case ValueId.ID_VALUE_VERBOSE_LEVEL:
                {
                    int verboseLevel = VerboseLevel;

                    // Tunnel sessions get at least verbose level 1. Example: VerboseLevel 0 with a
                    // dynamic tunnel sends 1, and VerboseLevel 2 is sent unchanged.
                    if (IsTunnel() && verboseLevel < 1) verboseLevel = 1;
                    return verboseLevel;
                }

                case ValueId.ID_VALUE_X11_FORWARDING:
                    return X11Forward ? 1 : 0;

                default:
                    return 0;
            }
        }

        /// <summary>
        /// Wraps the native interactive context and returns the handler's int result to the native
        /// caller.
        /// </summary>
        private int OnSshInteractive(IntPtr interactiveContext)
        {
            var ssh = new SshInteractive(interactiveContext);
            return FireSshInteractive(ssh);
        }

        private SshIsServerKnownResponse OnSshIsServerKnown(IntPtr utf8KeyBlob, IntPtr utf8Host, ushort port)
        {
            return FireSshIsServerKnown(utf8KeyBlob, utf8Host, port);
        }

        /// <summary>
        /// Converts the native fingerprint to a string, then narrows the handler's decision to
        /// short for the native return value.
        /// </summary>
        private short OnSshServerAuthentication(ushort code, IntPtr utf8FingerPrint)
        {
            string fingerPrint = DaldevelProtocolsHelper.StringFromNativeUtf8(utf8FingerPrint);
            return (short) FireSshServerAuthentication((SshServerAuthenticationCode) code, fingerPrint);
        }

        public class TunnelProperties
        {
            public string Host { get; set; }
            public int Port { get; set; }
            public string RemoteHost { get; set; }
            public int RemotePort { get; set; }
        }

        /// <summary>
        /// Swaps the disconnect dispatch from BeginInvoke to Task.Run. Other posted callbacks still
        /// use BeginInvoke.
        /// </summary>
        public void InitializeVT100TerminalLauncher()
        {
            ExecuteHandler = (action) => OnExecuteHandlerLauncher(action);
        }

        private static void OnExecuteHandlerLauncher(Action action)
        {
            System.Threading.Tasks.Task.Run(action);
        }
    }
}
