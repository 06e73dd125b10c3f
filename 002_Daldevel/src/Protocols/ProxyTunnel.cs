/*
 * Runs a native proxy tunnel and answers the native library's questions about it through one
 * static callback. Connect creates a native context tagged with a small integer handle, registers
 * this instance at that slot of the static instances table, and moves to Connecting. The native
 * side then calls OnCallbackFromNative with that handle to fetch settings, report the connect
 * result, log, ask about the SSH server and signal disconnection. OnResult moves the state to
 * Connected or back to Idle. OnDisconnected hands the context to a thread-pool job that releases
 * it and frees the slot for reuse. Settings are read only when the native side asks for them.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Collections;

namespace Daldevel.Protocols
{
    public class ProxyTunnel
    {
        /// <summary>
        /// Held in a static field so the delegate stays referenced for as long as any native
        /// context may call it; all tunnels share this one delegate.
        /// </summary>
        private static CallbackFromNative callback;
        private Exception callbackException;
        /// <summary>
        /// Remembers a password obtained from the NeedProxyPassword event so it is asked for once
        /// per connection. OnDisconnected clears it.
        /// </summary>
        private SecretString cachedProxyPassword = null;
        /// <summary>
        /// Always indexes a null slot of instances, which is the handle the next Connect will
        /// claim.
        /// </summary>
        private static int freeHandle = 0;
        /// <summary>
        /// Maps a native handle to its tunnel. Example: [null] with freeHandle 0; a Connect gives
        /// [A, null] and freeHandle 1, and a second gives [A, B, null] and freeHandle 2. When A's
        /// context is released, the table becomes [null, B, null] and freeHandle becomes 0 again.
        /// </summary>
        private static ArrayList instances = new ArrayList();
        private int localPort;
        private IntPtr context = IntPtr.Zero;
        private int handle;
        State state = State.Idle;

        /// <summary>
        /// Seeds slot 0 with null so the first freeHandle of 0 already names a free slot.
        /// </summary>
        static ProxyTunnel()
        {
            instances.Add(null);
            callback = new CallbackFromNative(OnCallbackFromNative);
        }

        public event CompletedHandler Completed;
        public event EventHandler Disconnected;
        public event LogEventHandler Log;
        public event NeedSecretStringHandler NeedProxyPassword;
        public event SshServerAuthenticationHandler SshServerAuthentication;

        public enum State
        {
            Idle,
            Connecting,
            Connected,
        }

        public State ConnectionState => state;

        public string Host
        {
            get;
            set;
        }

        public string LocalHost
        {
            get;
            set;
        }

        /// <summary>
        /// Writes are ignored unless the tunnel is Idle. After a successful connect, OnResult
        /// overwrites the value with the port reported by the native side.
        /// </summary>
        public int LocalPort
        {
            get { return localPort; }
            set
            {
                if (state == State.Idle)
                {
                    localPort = value;
                }
            }
        }

        public SecretString Password
        {
            get;
            set;
        }

        public int Port
        {
            get;
            set;
        }

        public string ProxyHost
        {
            get;
            set;
        }

        public SecretString ProxyPassword
        {
            get;
            set;
        }

        public int ProxyPort
        {
            get;
            set;
        }

        public ProxyResolveHint ProxyResolveHint { get; set; }

        public ProxyType ProxyType
        {
            get;
            set;
        }

        public string ProxyUser
        {
            get;
            set;
        }

        public SecretString SshKeyPassword
        {
            get;
            set;
        }

        public string SshKeyPath
        {
            get;
            set;
        }

        public CompletionCode TerminationCode
        {
            get;
            private set;
        }

        public int TransferBufferSize
        {
            get;
            set;
        }

        public string User
        {
            get;
            set;
        }

        public bool Verbose
        {
            get;
            set;
        }

        public ProxyTunnel()
        {
            // Defaults to 50 * 1000 = 50000, which Connect passes to SetTransferBufferSize before
            // connecting.
            TransferBufferSize = (50 * 1000);
            state = State.Idle;
        }

        public CompletionCode Connect()
        {
            // A nonzero context means this tunnel is already connecting or connected, so a second
            // Connect is refused.
            if (context != IntPtr.Zero)
            {
                return (CompletionCode.FAIL_ALREADY_CONNECTED);
            }

            // The lock spans context creation, connection and slot registration, so two tunnels
            // connecting at once cannot claim the same freeHandle.
            lock (instances)
            {
                context = ProxyTunnelNativeAPI.CreateContext((ushort)freeHandle, callback);
                if (context == IntPtr.Zero)
                {
                    return (CompletionCode.FAIL_OUT_OF_MEMORY);
                }

                ProxyTunnelNativeAPI.SetTransferBufferSize(context, TransferBufferSize);

                short result = ProxyTunnelNativeAPI.Connect(context);
                // A negative status means the connect failed at once. The context is released and
                // the field cleared so Connect can be retried. The status itself is returned as
                // the completion code, and the instance is never registered.
                if (result < 0)
                {
                    ProxyTunnelNativeAPI.Release(context);
                    context = IntPtr.Zero;

                    return ((CompletionCode)result);
                }

                state = State.Connecting;

                // The tunnel takes the free slot, then the next null slot is searched for. If
                // there is none, the table grows by one null entry so freeHandle again points at a
                // free slot.
                instances[freeHandle] = this;
                handle = freeHandle;
                freeHandle = instances.IndexOf(null);
                if (freeHandle < 0)
                {
                    freeHandle = instances.Count;
                    instances.Add(null);
                }
            }

            return CompletionCode.SUCCESS;
        }

        public void Disconnect()
        {
            // Only asks the native side to disconnect. State, the context field and the handle
            // slot are cleaned up later, when the native side reports back through
            // CALLBACK_DISCONNECTED.
            if (state == State.Idle)
            {
                return;
            }

            if (context != IntPtr.Zero)
            {
                ProxyTunnelNativeAPI.Disconnect(context);
            }
        }

        /// <summary>
        /// Dispatches every native request to the tunnel registered under handle. The meaning of p
        /// depends on method: an id for string and value requests, a pointer for releases, logs and
        /// SSH checks, and a status code for results.
        /// </summary>
        private static long OnCallbackFromNative(UInt16 handle, UInt16 method, Int64 p)
        {
            ProxyTunnel tunnel;
            // The table is read under the same lock that Connect and ReleaseContext hold while
            // changing it, since callbacks may arrive on other threads.
            lock (instances)
            {
                tunnel = (ProxyTunnel)instances[handle];
            }

            try
            {
                switch ((MethodId)method)
                {
                    case MethodId.CALLBACK_NEED_STRING:
                        return ((long)tunnel.OnNeedString((ushort)p));

                    case MethodId.CALLBACK_RELEASE_STRING:
                        tunnel.OnReleaseString((IntPtr)p);
                        break;

                    case MethodId.CALLBACK_NEED_VALUE:
                        return (tunnel.OnNeedValue((ushort)p));

                    case MethodId.CALLBACK_RESULT:
                        tunnel.OnResult((short)p);
                        break;

                    case MethodId.CALLBACK_DISCONNECTED:
                        tunnel.OnDisconnected();
                        break;

                    case MethodId.CALLBACK_LOG:
                    {
                        CallbackArgsLog log = (CallbackArgsLog)Marshal.PtrToStructure((IntPtr)p, typeof(CallbackArgsLog));
                        tunnel.OnLog(log.Type, log.Text);
                        break;
                    }

                    case MethodId.CALLBACK_SSH_SERVER_AUTHENTICATION:
                    {
                        CallbackArgsSshServerAuthentication args = (CallbackArgsSshServerAuthentication)Marshal.PtrToStructure((IntPtr)p, typeof(CallbackArgsSshServerAuthentication));
                        return tunnel.OnSshServerAuthentication(args.Code, args.FingerPrint);
                    }
                }
            }
            catch (Exception e)
            {
                tunnel.RecordCallbackException(e);
            }

            return (0);
        }

        /// <summary>
        /// Runs on a thread-pool thread. It releases the native context and then empties its slot.
        /// freeHandle is reset to the lowest null slot, which always exists because the slot just
        /// cleared is null.
        /// </summary>
        private static void ReleaseContext(object info)
        {
            Tuple<IntPtr, int> item = (Tuple<IntPtr, int>)info;
            ProxyTunnelNativeAPI.Release(item.Item1);

            lock (instances)
            {
                int index = item.Item2;
                instances[index] = null;
                freeHandle = instances.IndexOf(null);
            }
        }

        private void OnDisconnected()
        {
            // The context field is cleared straight after queueing; ReleaseContext receives the
            // context value together with the slot, so clearing the field does not affect it.
            ThreadPool.QueueUserWorkItem(new WaitCallback(ReleaseContext), Tuple.Create(context, handle));
            context = IntPtr.Zero;
            // Returning to Idle and clearing the cached password means the next Connect starts
            // fresh and asks NeedProxyPassword again if needed.
            state = State.Idle;
            cachedProxyPassword = null;

            if (Disconnected != null)
            {
                Disconnected(this, null);
            }
        }

        private void OnLog(ushort logType, IntPtr utf8Text)
        {
            if (Log != null)
            {
                string text = DaldevelProtocolsHelper.StringFromNativeUtf8(utf8Text);
                Log(this, (LogType)logType, text);
            }
        }

        /// <summary>
        /// Each non-zero pointer returned here is later handed back through CALLBACK_RELEASE_STRING
        /// and freed with Marshal.FreeHGlobal. Any string produced here must therefore be allocated
        /// so that call can free it. An unknown id returns IntPtr.Zero.
        /// </summary>
        private IntPtr OnNeedString(ushort stringId)
        {
            StringId id = (StringId)stringId;

            switch (id)
            {
                case StringId.ID_STRING_USER:
                    return (DaldevelProtocolsHelper.NativeUtf8FromString(User));

                case StringId.ID_STRING_HOST:
                    return (DaldevelProtocolsHelper.NativeUtf8FromString(Host));

                case StringId.ID_STRING_LOCAL_HOST:
                    return (DaldevelProtocolsHelper.NativeUtf8FromString(LocalHost));

                case StringId.ID_STRING_PROXY_HOST:
                    return (DaldevelProtocolsHelper.NativeUtf8FromString(ProxyHost));

                case StringId.ID_STRING_PROXY_USER:
                    return (DaldevelProtocolsHelper.NativeUtf8FromString(ProxyUser));

                case StringId.ID_STRING_PROXY_PASSWORD:
                    // Lookup order: the ProxyPassword property, then the password cached earlier
                    // in this connection, then the NeedProxyPassword event. Whatever the event
                    // returns is cached, so a later request in the same connection does not raise
                    // it again.
                    SecretString password = ProxyPassword;

                    if (password == null || password.Length == 0)
                    {
                        password = cachedProxyPassword;
                    }

                    if (password == null || password.Length == 0)
                    {
                        if (NeedProxyPassword != null)
                        {
                            password = NeedProxyPassword(this);
                            cachedProxyPassword = password;
                        }
                    }

                    return (password.GetUtf8());

                case StringId.ID_STRING_SSH_KEY_PATH:
                    return (DaldevelProtocolsHelper.NativeUtf8FromString(SshKeyPath));

                case StringId.ID_STRING_SSH_KNOWNHOSTS_PATH:
                    return (DaldevelProtocolsHelper.NativeUtf8FromString(DaldevelProtocols.SshKnownHostsPath));
            }

            return (IntPtr.Zero);
        }

        /// <summary>
        /// Enum settings are widened to their integer values and Verbose becomes 1 or 0. Any id not
        /// handled here returns 0.
        /// </summary>
        private Int64 OnNeedValue(ushort valueId)
        {
            ValueId id = (ValueId)valueId;

            switch (id)
            {
                case ValueId.ID_VALUE_PORT:
                    return Port;

                case ValueId.ID_VALUE_PROXY_PORT:
                    return ProxyPort;

                case ValueId.ID_VALUE_PROXY_TYPE:
                    return (int)ProxyType;

                case ValueId.ID_VALUE_PROXY_RESOLVE_HINT:
                    return (int)ProxyResolveHint;

                case ValueId.ID_VALUE_LOCAL_PORT:
                    return localPort;

                case ValueId.ID_VALUE_VERBOSE_LEVEL:
                    return (Verbose ? 1 : 0);
            }

            return (0);
        }

        /// <summary>
        /// Frees a string previously returned by OnNeedString, once the native side has finished
        /// with it.
        /// </summary>
        private void OnReleaseString(IntPtr str)
        {
            Marshal.FreeHGlobal(str);
        }

        /// <summary>
        /// While Connecting, the first result decides the outcome. SUCCESS moves the tunnel to
        /// Connected and reads back the local port in use, while any other code returns it to Idle;
        /// Completed is raised in both cases. A result in any other state only sets TerminationCode
        /// and raises no event.
        /// </summary>
        private void OnResult(short code)
        {
            if (state == State.Connecting)
            {
                if ((CompletionCode)code == CompletionCode.SUCCESS)
                {
                    state = State.Connected;
                    localPort = ProxyTunnelNativeAPI.GetLocalPort(context);
                }
                else
                {
                    state = State.Idle;
                }

                if (Completed != null)
                {
                    Completed(this, (CompletionCode)code);
                }
            }
            else
            {
                TerminationCode = (CompletionCode)code;
            }
        }

        /// <summary>
        /// The fingerprint arrives as UTF-8 and is decoded before the handler sees it. The
        /// handler's response is cast back to UInt16 for the native side.
        /// </summary>
        private UInt16 OnSshServerAuthentication(UInt16 code, IntPtr utf8FingerPrint)
        {
            if (SshServerAuthentication != null)
            {
                string fingerprint = DaldevelProtocolsHelper.StringFromNativeUtf8(utf8FingerPrint);
                return ((UInt16)(SshServerAuthentication(this, (SshServerAuthenticationCode)code, fingerprint)));
            }

            // With no handler attached, the server is rejected, as in the other clients.
            return ((UInt16)SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ABORT);
        }

        /// <summary>
        /// Only the first exception is kept, so a later failure cannot hide the one that started
        /// the trouble.
        /// </summary>
        private void RecordCallbackException(Exception e)
        {
            if (callbackException == null)
            {
                callbackException = e;
            }
        }
    }
}
