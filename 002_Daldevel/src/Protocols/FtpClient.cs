/*
 * Wraps a native file-transfer context behind a managed client. Property settings and requests go
 * out through FtpNativeAPI, and every result comes back through one static callback. Connect
 * creates the native context with a slot index into the static instances list.
 * OnCallbackFromNative uses that index to find the owning client and dispatch string and value
 * requests, authentication prompts, progress, completion and disconnection. Each request method
 * queues items, starts a native transfer and registers it with AddProgressTransfer, returning the
 * transfer's tag as the caller-facing id. Completion moves an FtpResult into completedTransfers
 * until the caller drains it; instance state is guarded by lock(this) and the slot table by
 * lock(instances).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace Daldevel.Protocols
{
    public class FtpClient : IDaldevelProtocolsClient, IBaseDaldevelProtocolsClient, IDaldevelProtocolsTransferStatus
    {
        /// <summary>
        /// Selects how the connection is secured. OnNeedValue turns it into two native flags: None
        /// gives USE_SSL 0, Explicit gives USE_SSL 1 with implicit 0, and Implicit gives both 1.
        /// </summary>
        public enum SecurityType
        {
            None = 0,
            Explicit = 1,
            Implicit = 2
        }

        /// <summary>
        /// Held in a static field so the delegate passed to every CreateContext call stays
        /// reachable for the life of the process. Without that reference it could be collected
        /// while native code can still call through it.
        /// </summary>
        private static CallbackFromNative callback;
        /// <summary>
        /// Index of the instances slot that the next Connect hands to native code as its handle. It
        /// points either at a null slot or at one freshly appended.
        /// </summary>
        private static int freeHandle;
        /// <summary>
        /// Slot table that maps native handles back to clients, read and written only under
        /// lock(instances). Null entries are free slots, and a slot is cleared only after its
        /// native context has been released.
        /// </summary>
        private static ArrayList instances;

        /// <summary>
        /// Pins for caller arrays used by memory transfers, keyed by the pinned address so
        /// OnTransferCompleted can match FtpResult.Buffer and free the pin. Because Add rejects
        /// duplicate keys, one array cannot back two memory transfers at once.
        /// </summary>
        private readonly Dictionary<IntPtr, GCHandle> bufferHandles;

        /// <summary>
        /// FtpResult objects in completion order, appended by OnTransferCompleted and drained by
        /// CompletedTransfers or GetCompletedTransfer.
        /// </summary>
        private readonly ArrayList completedTransfers;

        /// <summary>
        /// Progress records keyed by the native transfer pointer. An entry is added when a request
        /// starts and removed only when its result is read, so finished but unread transfers stay
        /// counted.
        /// </summary>
        private readonly Dictionary<IntPtr, TransferProgress> inProgressTransfers;
        /// <summary>
        /// Converts the transfer reported by the client, which is the application provided
        /// <see cref="IDaldevelProtocolsClient.Id"/>, into the value returned from the native API.
        /// </summary>
        private readonly Dictionary<IntPtr, IntPtr> idTransferMap;

        /// <summary>
        /// Answers obtained from NeedPassword, NeedProxyPassword and NeedKeyPassword. They are
        /// reused for later prompts on the same connection and cleared by OnDisconnected.
        /// </summary>
        private SecretString cachedPassword;
        private SecretString cachedProxyPassword;
        private SecretString cachedSshKeyPassword;
        /// <summary>
        /// First exception thrown while handling a native callback; RecordCallbackException drops
        /// any later ones.
        /// </summary>
        private Exception callbackException;
        /// <summary>
        /// Native context pointer. IntPtr.Zero means no connection exists, and every request method
        /// tests it before calling native code.
        /// </summary>
        private IntPtr context;
        /// <summary>
        /// Slot in instances claimed by Connect. OnDisconnected passes it to ReleaseContext so the
        /// slot can be freed once the context is released.
        /// </summary>
        private int handle;
        /// <summary>
        /// Last completion code delivered by CALLBACK_RESULT.
        /// </summary>
        private CompletionCode disconnectionReason;
        /// <summary>
        /// Fingerprint of the SSH server the handler last accepted. OnDisconnected does not clear
        /// it, so later connections are compared against it.
        /// </summary>
        private string sshFingerPrint;
        /// <summary>
        /// Hash string of the certificate last accepted with SSL_CERTIFICATE_ONE_TIME. Like the SSH
        /// fingerprint, it is kept across disconnects.
        /// </summary>
        private string sslCertificateHash;
        private ConnectionState state;
        /// <summary>
        /// Number of parallel transfer channels, kept between 1 and 100 by TransferChannelCount and
        /// passed as a byte to CreateContext.
        /// </summary>
        private short transferChannelCount;

        /// <summary>
        /// Slot 0 starts out null with freeHandle pointing at it, so the first client to connect
        /// gets handle 0. The list grows only when no null slot is left.
        /// </summary>
        static FtpClient()
        {
            instances = new ArrayList();
            freeHandle = 0;
            instances.Add(null);
            callback = OnCallbackFromNative;
        }

        /// <summary>
        /// These defaults are read at different times. IsPassive, TransferChannelCount and
        /// TransferBufferSize are used only when Connect creates the context. Port, the security
        /// flags and the credentials are read later, when native code asks for them through
        /// OnNeedValue and OnNeedString.
        /// </summary>
        public FtpClient()
        {
            IsPassive = true;
            Port = 21;
            TransferBufferSize = 50000;
            IsSslEnabled = false;
            IsTlsEnabled = true;
            IsDataChannelSecure = true;
            IsControlChannelClear = false;
            transferChannelCount = 1;
            completedTransfers = new ArrayList();
            inProgressTransfers = new Dictionary<IntPtr, TransferProgress>();
            idTransferMap = new Dictionary<IntPtr, IntPtr>();
            state = ConnectionState.Disconnected;
            bufferHandles = new Dictionary<IntPtr, GCHandle>();
        }

        /// <summary>
        /// Raised after a finished transfer has been added to completedTransfers, outside the lock.
        /// The arguments carry no transfer, so handlers read results through CompletedTransfers or
        /// GetCompletedTransfer.
        /// </summary>
        public event EventHandler Completed;

        public event EventHandler Connected;

        public event EventHandler Disconnected;

        /// <summary>
        /// The handler's answer is passed back to native code as the decision for that file; with
        /// no handler attached, every existing file is skipped.
        /// </summary>
        public event FileExistsEventHandler FileExist;

        public event LogEventHandler Log;

        public event NeedSecretStringHandler NeedKeyPassword;

        public event NeedSecretStringHandler NeedPassword;

        public event NeedSecretStringHandler NeedProxyPassword;

        /// <summary>
        /// Raised on each native progress report with the transfer's tag, which is the same id the
        /// request methods returned.
        /// </summary>
        public event MultiProgressEventHandler Progress;

        /// <summary>
        /// Consulted only while no fingerprint has been accepted on this client; see
        /// OnSshServerAuthentication.
        /// </summary>
        public event SshServerAuthenticationHandler SshServerAuthentication;

        /// <summary>
        /// Consulted only while no certificate hash has been accepted on this client; see
        /// OnSslCertificateVerify.
        /// </summary>
        public event SslCertificateVerifyHandler SslCertificateVerify;

        public string Account { get; set; }

        /// <summary>
        /// Counts finished transfers whose results have not yet been read.
        /// </summary>
        public int CompletedTransferCount
        {
            get
            {
                lock (this)
                {
                    return completedTransfers.Count;
                }
            }
        }

        /// <summary>
        /// Gets an array of the completed transfers, in order of completion. This returns the same items as
        /// <see cref="GetCompletedTransfers"/>. The list of completed transfers is emptied each time the list of
        /// completed transfers is retrieved.
        /// </summary>
        /// <returns>The transfers which have completed since the last time this method was called, or an empty
        /// array if there are none.
        /// </returns>
        public FtpResult[] CompletedTransfers
        {
            get
            {
                lock (this)
                {
                    // OnTransferCompleted takes the same lock, so no result can be appended while
                    // this runs. RemoveRange(0, n) therefore removes exactly the entries copied
                    // into the array.
                    int n = completedTransfers.Count;
                    FtpResult[] results = new FtpResult[n];
                    for (int i = 0; i < n; i++)
                    {
                        FtpResult result = (FtpResult)completedTransfers[i];
                        results[i] = result;
                        // No more need to track the transfer
                        IntPtr transferHandle;
                        // Once read, the transfer no longer counts in CurrentTransfers or answers
                        // PeekTransferProgress.
                        if (idTransferMap.TryGetValue(result.Id, out transferHandle))
                        {
                            inProgressTransfers.Remove(transferHandle);
                        }
                        if (!result.IsResumable)
                        {
                            // Resumable transfers stay mapped so that they can be resumed later
                            idTransferMap.Remove(result.Id);
                        }
                    }
                    completedTransfers.RemoveRange(0, n);
                    return results;
                }
            }
        }

        /// <summary>
        /// Raw native context pointer, IntPtr.Zero when disconnected; InstanceFromContext compares
        /// against this field.
        /// </summary>
        public IntPtr Context
        {
            get
            {
                lock (this)
                {
                    return context;
                }
            }
        }

        /// <summary>
        /// Gets the number of transfers which have been submitted to the server and are still underway, including
        /// completed transfers which have not been read by using <see cref="CompletedTransfers"/>.
        /// </summary>
        /// <returns>The number of transfers which have been submitted to the server and are still underway</returns>
        public int CurrentTransfers
        {
            get
            {
                lock (this)
                {
                    return inProgressTransfers.Count;
                }
            }
        }

        /// <summary>
        /// Gets or sets the path of the debug log file to use for this connection if logging is enabled.
        /// </summary>
        public string DebugLogPath { get; set; }

        /// <summary>
        /// Set only from CALLBACK_RESULT and not reset by Connect, so it keeps its last value until
        /// native code reports a new one.
        /// </summary>
        public CompletionCode DisconnectionReason
        {
            get
            {
                return disconnectionReason;
            }
        }

        /// <summary>
        /// Queries native code on each read and returns null while no context exists.
        /// </summary>
        public string HomeDir
        {
            get
            {
                string homeDir = null;
                lock (this)
                {
                    if (context != IntPtr.Zero)
                    {
                        homeDir =
                            DaldevelProtocolsHelper.StringFromNativeUtf8(FtpNativeAPI.GetHomeDir(context));
                    }
                }
                return homeDir;
            }
        }

        public string Host { get; set; }

        public bool IsCommandReplyLogEnabled { get; set; }

        /// <summary>
        /// Sent to native code inverted: false, the default, reports the control channel as
        /// secured.
        /// </summary>
        public bool IsControlChannelClear { get; set; }

        public bool IsDataChannelSecure { get; set; }

        public bool IsPassive { get; set; }

        /// <summary>
        /// Set in OnConnected from the native context, and only when a Connected handler is
        /// attached at that moment. PauseTransfer does not consult it.
        /// </summary>
        public bool IsPauseTransferSupported { get; private set; }

        public bool IsSslEnabled { get; set; }

        /// <summary>
        /// Sent to native code inverted, as ID_VALUE_SSL_DISABLE_TLS.
        /// </summary>
        public bool IsTlsEnabled { get; set; }

        public bool IsTransferAscii { get; set; }

        /// <summary>
        /// When null, OnNeedString falls back to the cached answer and then to NeedPassword.
        /// </summary>
        public SecretString Password { get; set; }

        public int Port { get; set; }

        /// <summary>
        /// Gets or sets the proxy host name or IP address.
        /// </summary>
        public string ProxyHost { get; set; }

        /// <summary>
        /// Gets or sets the proxy password. This is used for authenticating to the proxy server. If this member
        /// is <see langword="null"/>, then the <see cref="NeedProxyPassword"/> callback is used.
        /// </summary>
        public SecretString ProxyPassword { get; set; }

        /// <summary>
        /// Gets or sets the proxy server port number.
        /// </summary>
        public int ProxyPort { get; set; }

        public ProxyResolveHint ProxyResolveHint { get; set; }

        public ProxyType ProxyType { get; set; }

        /// <summary>
        /// Gets or sets the proxy user name. This is used for authenticating to the proxy server.
        /// </summary>
        public string ProxyUser { get; set; }

        public SecurityType Security { get; set; }

        /// <summary>
        /// Gets or sets the client key in text format.
        /// </summary>
        public string SshKeyData { get; set; }

        /// <summary>
        /// Gets or sets the password to the client key. If this member is <see langword="null"/>, then the
        /// <see cref="NeedKeyPassword"/> callback is used.
        /// </summary>
        public SecretString SshKeyPassword { get; set; }

        /// <summary>
        /// Gets or sets the path to a client key file.
        /// </summary>
        public string SshKeyPath { get; set; }

        public ConnectionState State
        {
            get
            {
                return state;
            }
        }

        /// <summary>
        /// Applied to the native context once, in Connect; a change made later takes effect on the
        /// next connection.
        /// </summary>
        public uint TransferBufferSize { get; set; }

        /// <summary>
        /// Clamped into 1 to 100: 0 or a negative value becomes 1, 250 becomes 100, and 8 stays 8.
        /// Connect reads it, and so does PauseTransfer, which acts only when the current value is
        /// 1.
        /// </summary>
        public int TransferChannelCount
        {
            get
            {
                return transferChannelCount;
            }
            set
            {
                if (value <= 1)
                {
                    transferChannelCount = 1;
                }
                else if (value >= 100)
                {
                    transferChannelCount = 100;
                }
                else
                {
                    transferChannelCount = (short)value;
                }
            }
        }

        /// <summary>
        /// Use SSH agent.
        /// </summary>
        public bool UseAgent { get; set; }

        public string User { get; set; }

        /// <summary>
        /// Passed to native code as ID_VALUE_VERBOSE_LEVEL.
        /// </summary>
        public short VerboseLevel { get; set; }

        /// <summary>
        /// Copies the slot table under lock(instances), then locks each client on its own while
        /// comparing contexts. Connect takes lock(this) before lock(instances), so holding the
        /// table lock while locking a client here would take the two locks in the opposite order;
        /// the snapshot avoids that. Returns the first client whose context matches, or null.
        /// </summary>
        public static FtpClient InstanceFromContext(IntPtr context)
        {
            object[] snapshot;
            lock (instances)
            {
                snapshot = instances.ToArray();
            }
            int n = snapshot.Length;
            for (int i = 0; i < n; i++)
            {
                FtpClient instance = (FtpClient)snapshot[i];
                if (instance == null)
                {
                    continue;
                }
                lock (instance)
                {
                    if (instance.context == context)
                    {
                        return instance;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Cancels one pending request and all other pending requests which were initiated after it. If the
        /// transfer is associated with a channel, then all transfers on that channel are aborted.
        /// </summary>
        /// <param name="transferId">The transfer to be cancelled</param>
        public void Abort(IntPtr transferId)
        {
            // An unknown id, or a client with no context, makes this a no-op. The native abort
            // receives the transfer pointer looked up through idTransferMap, not the caller's id.
            lock (this)
            {
                IntPtr transfer;
                if (idTransferMap.TryGetValue(transferId, out transfer))
                {
                    if (context != IntPtr.Zero)
                    {
                        FtpNativeAPI.Abort(context, transfer);
                    }
                }
            }
        }

        /// <summary>
        /// Cancels all pending requests.
        /// </summary>
        public void AbortAll()
        {
            // Passing IntPtr.Zero in place of a transfer is how this asks native code to abort all
            // pending requests.
            lock (this)
            {
                ConnectionState previousState = state;
                // Marking the state Disconnecting for the duration makes the request methods
                // refuse new work if they are reached during the native abort.
                state = ConnectionState.Disconnecting;
                if (context != IntPtr.Zero)
                {
                    FtpNativeAPI.Abort(context, IntPtr.Zero);
                }
                // Restores the earlier state only if nothing replaced Disconnecting while Abort
                // ran. A state set meanwhile, for instance Disconnected from OnDisconnected, is
                // kept.
                if (state == ConnectionState.Disconnecting)
                {
                    state = previousState;
                }
            }
        }

        /// <summary>
        /// Starts the process of connecting to the configured server. The process is asynchronous.
        /// <see cref="Connected"/> is raised once the connection process is completed.
        /// </summary>
        /// <returns><see cref="CompletionCode.SUCCESS"/> if no error occurs</returns>
        public CompletionCode Connect()
        {
            // Returns FAIL_ALREADY_CONNECTED while a context exists. That includes the period
            // after Disconnect until OnDisconnected clears the context.
            lock (this)
            {
                if (context != IntPtr.Zero)
                {
                    return CompletionCode.FAIL_ALREADY_CONNECTED;
                }
                // The table lock is held across context creation so the same freeHandle cannot be
                // handed to two clients at once.
                lock (instances)
                {
                    // freeHandle becomes the ushort handle native code passes back to
                    // OnCallbackFromNative. Channel count and passive mode are fixed here for the
                    // life of this context.
                    context = FtpNativeAPI.CreateContext((ushort)freeHandle, callback, (byte)TransferChannelCount,
                        IsPassive ? (byte)1 : (byte)0);
                    if (context == IntPtr.Zero)
                    {
                        return CompletionCode.FAIL_OUT_OF_MEMORY;
                    }
                    FtpNativeAPI.SetTransferBufferSize(context, TransferBufferSize);
                    short result = FtpNativeAPI.Connect(context);
                    // A negative native result is returned as the CompletionCode after the context
                    // is released; the slot stays free because it was never claimed.
                    if (result < 0)
                    {
                        FtpNativeAPI.Release(context);
                        context = IntPtr.Zero;
                        return (CompletionCode)result;
                    }
                    state = ConnectionState.Connecting;
                    // Claims the slot and searches for the next free one. Starting from [null]:
                    // the first client takes slot 0, IndexOf finds no null, so freeHandle becomes
                    // 1 and a null is appended, giving [client, null].
                    instances[freeHandle] = this;
                    handle = freeHandle;
                    freeHandle = instances.IndexOf(null);
                    if (freeHandle < 0)
                    {
                        freeHandle = instances.Count;
                        instances.Add(null);
                    }
                }
            }
            return CompletionCode.SUCCESS;
        }

        /// <summary>
        /// Queues the path with item type 1, then Delete starts one native transfer over everything
        /// queued; the UTF-8 copy is freed as soon as AddItem returns. Returns the transfer's tag
        /// id, or IntPtr.Zero when not connected, while disconnecting, or when no transfer was
        /// created.
        /// </summary>
        public IntPtr Delete(string remotePath)
        {
            lock (this)
            {
                if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
                {
                    IntPtr remotePathUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(remotePath);
                    FtpNativeAPI.AddItem(context, remotePathUtf8, (byte)1);
                    DaldevelProtocolsHelper.FreeNativeUtf8(remotePathUtf8);
                    IntPtr transfer = FtpNativeAPI.Delete(context);
                    return AddProgressTransfer(transfer);
                }
                else
                {
                    return IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// All paths are queued first and removed by a single transfer with one id. An empty array
        /// still starts a Delete, with nothing queued by this call.
        /// </summary>
        public IntPtr Delete(string[] remotePaths)
        {
            lock (this)
            {
                if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
                {
                    foreach (string remotePath in remotePaths)
                    {
                        IntPtr remotePathUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(remotePath);
                        FtpNativeAPI.AddItem(context, remotePathUtf8, (byte)1);
                        DaldevelProtocolsHelper.FreeNativeUtf8(remotePathUtf8);
                    }
                    IntPtr transfer = FtpNativeAPI.Delete(context);
                    return AddProgressTransfer(transfer);
                }
                else
                {
                    return IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Only requests the disconnection: the context stays set until native code reports
        /// CALLBACK_DISCONNECTED, which runs OnDisconnected. With no context, the state is still
        /// set to Disconnecting.
        /// </summary>
        public void Disconnect()
        {
            lock (this)
            {
                state = ConnectionState.Disconnecting;
                if (context != IntPtr.Zero)
                {
                    FtpNativeAPI.Disconnect(context);
                }
            }
        }

        /// <summary>
        /// Downloads into the caller's array, which stays pinned until OnTransferCompleted finds
        /// its address as the result's Buffer. If native code creates no transfer, the pin is
        /// released at once and IntPtr.Zero is returned.
        /// </summary>
        public IntPtr Download(string remotePath, byte[] data)
        {
            lock (this)
            {
                if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
                {
                    IntPtr remotePathUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(remotePath);

                    // Pin the data buffer so that the garbage collector doesn't move it
                    GCHandle pin = GCHandle.Alloc(data, GCHandleType.Pinned);
                    IntPtr dataPointer = Marshal.UnsafeAddrOfPinnedArrayElement(data, 0);
                    bufferHandles.Add(dataPointer, pin);
                    IntPtr transfer = FtpNativeAPI.GetToMem(context, dataPointer, (uint)data.Length, remotePathUtf8);
                    if (transfer == IntPtr.Zero)
                    {
                        pin.Free();
                        bufferHandles.Remove(dataPointer);
                    }
                    IntPtr transferId = AddProgressTransfer(transfer);

                    DaldevelProtocolsHelper.FreeNativeUtf8(remotePathUtf8);
                    return transferId;
                }
                else
                {
                    return IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Queues one remote path and downloads it into the local directory. Transfer mode and the
        /// ASCII flag go to native code as bytes.
        /// </summary>
        public IntPtr Download(string remotePath, string destinationDirectoryPath, TransferMode transferMode =
            TransferMode.TRANSFER_MODE_NORMAL)
        {
            lock (this)
            {
                if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
                {
                    IntPtr remotePathUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(remotePath);
                    FtpNativeAPI.AddItem(context, remotePathUtf8, (byte)1);
                    DaldevelProtocolsHelper.FreeNativeUtf8(remotePathUtf8);
                    IntPtr destinationDirectoryPathUtf8 =
                        DaldevelProtocolsHelper.NativeUtf8FromString(destinationDirectoryPath);
                    IntPtr transfer = FtpNativeAPI.Get(context, destinationDirectoryPathUtf8, (byte)transferMode,
                        IsTransferAscii ? (byte)1 : (byte)0);
                    IntPtr transferId = AddProgressTransfer(transfer);
                    DaldevelProtocolsHelper.FreeNativeUtf8(destinationDirectoryPathUtf8);
                    return transferId;
                }
                else
                {
                    return IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Queues every remote path and downloads them all into one local directory under a single
        /// transfer id.
        /// </summary>
        public IntPtr Download(string[] remotePaths, string destinationDirectoryPath, TransferMode transferMode =
            TransferMode.TRANSFER_MODE_NORMAL)
        {
            lock (this)
            {
                if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
                {
                    foreach (string remotePath in remotePaths)
                    {
                        IntPtr remotePathUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(remotePath);
                        FtpNativeAPI.AddItem(context, remotePathUtf8, (byte)1);
                        DaldevelProtocolsHelper.FreeNativeUtf8(remotePathUtf8);
                    }
                    IntPtr destinationDirectoryPathUtf8 =
                        DaldevelProtocolsHelper.NativeUtf8FromString(destinationDirectoryPath);
                    IntPtr transfer = FtpNativeAPI.Get(context, destinationDirectoryPathUtf8, (byte)transferMode,
                        IsTransferAscii ? (byte)1 : (byte)0);
                    IntPtr transferId = AddProgressTransfer(transfer);
                    DaldevelProtocolsHelper.FreeNativeUtf8(destinationDirectoryPathUtf8);
                    return transferId;
                }
                else
                {
                    return IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Searches linearly for one result by id. Removing it also stops progress tracking, while
        /// a resumable transfer keeps its id mapping so the Resume methods can still find it.
        /// Returns null when no unread result has that id, including one already drained by
        /// CompletedTransfers.
        /// </summary>
        public IDaldevelProtocolsResult GetCompletedTransfer(IntPtr transferId)
        {
            lock (this)
            {
                int n = completedTransfers.Count;
                for (int i = 0; i < n; i++)
                {
                    FtpResult result = (FtpResult)completedTransfers[i];
                    if (result.Id == transferId)
                    {
                        completedTransfers.RemoveAt(i);
                        IntPtr transferHandle;
                        if (idTransferMap.TryGetValue(transferId, out transferHandle))
                        {
                            inProgressTransfers.Remove(transferHandle);
                            if (!result.IsResumable)
                            {
                                idTransferMap.Remove(transferId);
                            }
                        }
                        return result;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Drains the same list as CompletedTransfers and converts each FtpResult to the interface
        /// type.
        /// </summary>
        public IDaldevelProtocolsResult[] GetCompletedTransfers()
        {
            FtpResult[] completedTransfers = CompletedTransfers;
            if (completedTransfers != null)
            {
                return completedTransfers.OfType<IDaldevelProtocolsResult>().ToArray<IDaldevelProtocolsResult>();
            }
            return new IDaldevelProtocolsResult[0];
        }

        /// <summary>
        /// Runs as a queued native request like the others. The answer comes back later as the
        /// completed result for the returned id, not from this call.
        /// </summary>
        public IntPtr IsConnected(string path)
        {
            lock (this)
            {
                if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
                {
                    IntPtr pathUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(path);
                    IntPtr transfer = FtpNativeAPI.IsConnected(context, pathUtf8);
                    IntPtr transferId = AddProgressTransfer(transfer);
                    DaldevelProtocolsHelper.FreeNativeUtf8(pathUtf8);
                    return transferId;
                }
                else
                {
                    return IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Starts a directory listing request; the listing is read later from the completed result
        /// with the returned id.
        /// </summary>
        public IntPtr List(string path)
        {
            lock (this)
            {
                if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
                {
                    IntPtr pathUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(path);
                    IntPtr transfer = FtpNativeAPI.QueryList(context, pathUtf8);
                    IntPtr transferId = AddProgressTransfer(transfer);
                    DaldevelProtocolsHelper.FreeNativeUtf8(pathUtf8);
                    return transferId;
                }
                else
                {
                    return IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Queues the remote path and moves it into the remote destination directory in one native
        /// transfer.
        /// </summary>
        public IntPtr Move(string remotePath, string remoteDestinationDirectoryPath, TransferMode transferMode =
            TransferMode.TRANSFER_MODE_NORMAL)
        {
            lock (this)
            {
                if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
                {
                    IntPtr remotePathUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(remotePath);
                    FtpNativeAPI.AddItem(context, remotePathUtf8, (byte)1);
                    DaldevelProtocolsHelper.FreeNativeUtf8(remotePathUtf8);
                    IntPtr remoteDestDirPathUtf8 =
                        DaldevelProtocolsHelper.NativeUtf8FromString(remoteDestinationDirectoryPath);
                    IntPtr transfer = FtpNativeAPI.Move(context, remoteDestDirPathUtf8, (byte)transferMode);
                    IntPtr transferId = AddProgressTransfer(transfer);
                    DaldevelProtocolsHelper.FreeNativeUtf8(remoteDestDirPathUtf8);
                    return transferId;
                }
                else
                {
                    return IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Every queued path is moved into the same remote directory under a single transfer id.
        /// </summary>
        public IntPtr Move(string[] remotePaths, string remoteDestinationDirectoryPath, TransferMode transferMode =
            TransferMode.TRANSFER_MODE_NORMAL)
        {
            lock (this)
            {
                if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
                {
                    foreach (string remotePath in remotePaths)
                    {
                        IntPtr remotePathUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(remotePath);
                        FtpNativeAPI.AddItem(context, remotePathUtf8, (byte)1);
                        DaldevelProtocolsHelper.FreeNativeUtf8(remotePathUtf8);
                    }
                    IntPtr remoteDestDirPathUtf8 =
                        DaldevelProtocolsHelper.NativeUtf8FromString(remoteDestinationDirectoryPath);
                    IntPtr transfer = FtpNativeAPI.Move(context, remoteDestDirPathUtf8, (byte)transferMode);
                    IntPtr transferId = AddProgressTransfer(transfer);
                    DaldevelProtocolsHelper.FreeNativeUtf8(remoteDestDirPathUtf8);
                    return transferId;
                }
                else
                {
                    return IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Creates a remote directory as a tracked request, returning IntPtr.Zero if it could not
        /// be started.
        /// </summary>
        public IntPtr NewDir(string path)
        {
            lock (this)
            {
                if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
                {
                    IntPtr pathUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(path);
                    IntPtr transfer = FtpNativeAPI.NewDir(context, pathUtf8);
                    IntPtr transferId = AddProgressTransfer(transfer);
                    DaldevelProtocolsHelper.FreeNativeUtf8(pathUtf8);
                    return transferId;
                }
                else
                {
                    return IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Pauses the given file transfer. Transfers which are paused can be resumed later, unlike
        /// <see cref="Abort(IntPtr)"/>.
        /// </summary>
        /// <param name="transferId">The transfer to be paused</param>
        /// <remarks>Pausing only happens when a single transfer channel is used.</remarks>
        public void PauseTransfer(IntPtr transferId)
        {
            // The channel check reads the current property, not the value the context was created
            // with. Raising TransferChannelCount after Connect therefore stops pausing, and an
            // unknown id or missing context is silently ignored.
            lock (this)
            {
                IntPtr transfer;
                if (context != IntPtr.Zero && TransferChannelCount == 1 && idTransferMap.TryGetValue(transferId, out transfer))
                {
                    FtpNativeAPI.PauseTransfer(context, transfer);
                }
            }
        }

        /// <summary>
        /// Returns a copy, so later updates from OnProgress do not change what the caller holds.
        /// Returns null for unknown ids and for transfers whose results were already read.
        /// </summary>
        public ITransferProgress PeekTransferProgress(IntPtr transferId)
        {
            lock (this)
            {
                IntPtr transfer;
                TransferProgress progress;
                if (idTransferMap.TryGetValue(transferId, out transfer) &&
                    inProgressTransfers.TryGetValue(transfer, out progress))
                {
                    return new TransferProgress { Completed = progress.Completed, Progress = progress.Progress,
                        Size = progress.Size };
                }
            }
            return null;
        }

        /// <summary>
        /// The path and the new name are both passed to a single native call rather than queued
        /// with AddItem.
        /// </summary>
        public IntPtr Rename(string path, string newName, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
        {
            lock (this)
            {
                if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
                {
                    IntPtr pathUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(path);
                    IntPtr newNameUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(newName);
                    IntPtr transfer = FtpNativeAPI.Rename(context, pathUtf8, newNameUtf8, (byte)transferMode);
                    IntPtr transferId = AddProgressTransfer(transfer);
                    DaldevelProtocolsHelper.FreeNativeUtf8(pathUtf8);
                    DaldevelProtocolsHelper.FreeNativeUtf8(newNameUtf8);
                    return transferId;
                }
                else
                {
                    return IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Resumes a transfer, specifying how to handle existing files.
        /// </summary>
        /// <param name="transferId">The transfer to resume</param>
        /// <param name="overwritePaths">A list of paths which should be overwritten when the transfer is resumed</param>
        /// <returns>The transfer identifier of the newly started transfer</returns>
        /// <remarks>Files which are not listed in <paramref name="overwritePaths"/> are skipped</remarks>
        public IntPtr Resume(IntPtr transferId, string[] overwritePaths)
        {
            // Queues each path to overwrite with item type 0 when the original transfer was an
            // upload and 1 otherwise. It then resumes with flag 0, so unlisted files are skipped.
            lock (this)
            {
                IntPtr transfer;
                if (context != IntPtr.Zero && state != ConnectionState.Disconnecting &&
                    idTransferMap.TryGetValue(transferId, out transfer))
                {
                    byte transferItemType = TransferNativeAPI.GetTransferType(transfer) == (short)ResultType.Upload ? (byte)0 : (byte)1;
                    foreach (string overwritePath in overwritePaths)
                    {
                        IntPtr pathUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(overwritePath);
                        FtpNativeAPI.AddItem(context, pathUtf8, transferItemType);
                        DaldevelProtocolsHelper.FreeNativeUtf8(pathUtf8);
                    }
                    // Native code returns a new transfer, which is registered under its own tag;
                    // that tag is what the caller gets back. The old id stays mapped to the old
                    // transfer.
                    transfer = FtpNativeAPI.Resume(context, transfer, 0);
                    transferId = AddProgressTransfer(transfer);
                    return transferId;
                }
                else
                {
                    return IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Resumes a transfer, overwriting files as needed
        /// </summary>
        /// <param name="transferId">The transfer to resume</param>
        /// <returns>The transfer identifier of the newly started transfer</returns>
        public IntPtr ResumeOverwriteAll(IntPtr transferId)
        {
            // Queues nothing and passes flag 1, the overwrite-all form of the native resume.
            lock (this)
            {
                IntPtr transfer;
                if (context != IntPtr.Zero && state != ConnectionState.Disconnecting &&
                    idTransferMap.TryGetValue(transferId, out transfer))
                {
                    transfer = FtpNativeAPI.Resume(context, transfer, 1);
                    transferId = AddProgressTransfer(transfer);
                    return transferId;
                }
                else
                {
                    return IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Resumes a transfer, automatically skipping files which already exist
        /// </summary>
        /// <param name="transferId">The transfer to resume</param>
        /// <returns>The transfer identifier of the newly started transfer</returns>
        public IntPtr ResumeSkipAll(IntPtr transferId)
        {
            // Uses the same flag 0 as Resume but queues no overwrite paths, so every existing file
            // is skipped.
            lock (this)
            {
                IntPtr transfer;
                if (context != IntPtr.Zero && state != ConnectionState.Disconnecting &&
                    idTransferMap.TryGetValue(transferId, out transfer))
                {
                    transfer = FtpNativeAPI.Resume(context, transfer, 0);
                    transferId = AddProgressTransfer(transfer);
                    return transferId;
                }
                else
                {
                    return IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Resumes a paused transfer.
        /// </summary>
        /// <param name="transferId">The transfer to resume</param>
        public void UnpauseTransfer(IntPtr transferId)
        {
            // Unlike PauseTransfer, no channel-count check is made, and it still acts while the
            // state is Disconnecting.
            lock (this)
            {
                IntPtr transfer;
                if (context != IntPtr.Zero && idTransferMap.TryGetValue(transferId, out transfer))
                {
                    FtpNativeAPI.UnpauseTransfer(context, transfer);
                }
            }
        }

        /// <summary>
        /// Uploads the caller's array, pinned and recorded in bufferHandles like the memory
        /// Download so OnTransferCompleted can free the pin.
        /// </summary>
        public IntPtr Upload(byte[] data, string remotePath)
        {
            lock (this)
            {
                if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
                {
                    IntPtr remotePathUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(remotePath);

                    // Pin the data buffer so that the garbage collector doesn't move it
                    GCHandle pin = GCHandle.Alloc(data, GCHandleType.Pinned);
                    IntPtr dataPointer = Marshal.UnsafeAddrOfPinnedArrayElement(data, 0);
                    bufferHandles.Add(dataPointer, pin);
                    IntPtr transfer = FtpNativeAPI.PutFromMem(context, remotePathUtf8, dataPointer, (uint)data.Length);
                    IntPtr transferId = AddProgressTransfer(transfer);

                    DaldevelProtocolsHelper.FreeNativeUtf8(remotePathUtf8);
                    return transferId;
                }
                else
                {
                    return IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Local paths are queued with item type 0, where remote paths elsewhere use 1; Put then
        /// sends them into the remote directory.
        /// </summary>
        public IntPtr Upload(string path, string remoteDestinationDirectoryPath, TransferMode transferMode =
            TransferMode.TRANSFER_MODE_NORMAL)
        {
            lock (this)
            {
                if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
                {
                    IntPtr pathUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(path);
                    FtpNativeAPI.AddItem(context, pathUtf8, (byte)0);
                    DaldevelProtocolsHelper.FreeNativeUtf8(pathUtf8);
                    IntPtr remoteDestDirPathUtf8 =
                        DaldevelProtocolsHelper.NativeUtf8FromString(remoteDestinationDirectoryPath);
                    IntPtr transfer = FtpNativeAPI.Put(context, remoteDestDirPathUtf8, (byte)transferMode,
                        IsTransferAscii ? (byte)1 : (byte)0);
                    IntPtr transferId = AddProgressTransfer(transfer);
                    DaldevelProtocolsHelper.FreeNativeUtf8(remoteDestDirPathUtf8);
                    return transferId;
                }
                else
                {
                    return IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Every local path is queued and sent to the same remote directory under a single transfer
        /// id.
        /// </summary>
        public IntPtr Upload(string[] paths, string remoteDestinationDirectoryPath, TransferMode transferMode =
            TransferMode.TRANSFER_MODE_NORMAL)
        {
            lock (this)
            {
                if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
                {
                    foreach (string path in paths)
                    {
                        IntPtr pathUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(path);
                        FtpNativeAPI.AddItem(context, pathUtf8, (byte)0);
                        DaldevelProtocolsHelper.FreeNativeUtf8(pathUtf8);
                    }
                    IntPtr remoteDestDirPathUtf8 =
                        DaldevelProtocolsHelper.NativeUtf8FromString(remoteDestinationDirectoryPath);
                    IntPtr transfer = FtpNativeAPI.Put(context, remoteDestDirPathUtf8, (byte)transferMode,
                        IsTransferAscii ? (byte)1 : (byte)0);
                    IntPtr transferId = AddProgressTransfer(transfer);
                    DaldevelProtocolsHelper.FreeNativeUtf8(remoteDestDirPathUtf8);
                    return transferId;
                }
                else
                {
                    return IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Single entry point for all native callbacks: handle selects the client in instances,
        /// method selects the event, and p is an integer id, a code or a pointer to an argument
        /// structure, depending on method. Exceptions from any handler are recorded on the client
        /// and 0 is returned, so none propagate into native code. Unrecognised methods also return
        /// 0.
        /// </summary>
        private static long OnCallbackFromNative(ushort handle, ushort method, long p)
        {
            FtpClient instance;
            // The table lock is held only for the lookup, so handlers run without it.
            lock (instances)
            {
                instance = (FtpClient)instances[handle];
            }
            try
            {
                switch ((MethodId)method)
                {
                case MethodId.CALLBACK_NEED_STRING:
                    // Returns a pointer to a newly allocated UTF-8 string, which native code hands
                    // back through CALLBACK_RELEASE_STRING to be freed.
                    return instance.OnNeedString((ushort)p).ToInt64();
                case MethodId.CALLBACK_RELEASE_STRING:
                    instance.OnReleaseString((IntPtr)p);
                    return 0;
                case MethodId.CALLBACK_NEED_VALUE:
                    return instance.OnNeedValue((ushort)p);
                case MethodId.CALLBACK_RESULT:
                    // The code is only stored here; callers read it through DisconnectionReason.
                    instance.disconnectionReason = (CompletionCode)(int)p;
                    return 0;
                case MethodId.CALLBACK_DISCONNECTED:
                    instance.OnDisconnected();
                    return 0;
                case MethodId.CALLBACK_LOG:
                    {
                        // p points to an argument structure in native memory, copied into a
                        // managed struct before its fields are used.
                        CallbackArgsLog log = (CallbackArgsLog)Marshal.PtrToStructure((IntPtr)p,
                            typeof(CallbackArgsLog));
                        instance.OnLog(log.Type, log.Text);
                        return 0;
                    }
                case MethodId.CALLBACK_FILE_EXISTS:
                    return instance.OnFileExists((IntPtr)p);
                case MethodId.CALLBACK_SSH_SERVER_AUTHENTICATION:
                    {
                        CallbackArgsSshServerAuthentication sshServerAuthentication =
                            (CallbackArgsSshServerAuthentication)Marshal.PtrToStructure((IntPtr)p,
                            typeof(CallbackArgsSshServerAuthentication));
                        return instance.OnSshServerAuthentication(sshServerAuthentication.Code,
                            sshServerAuthentication.FingerPrint);
                    }
                case MethodId.CALLBACK_SSL_CERTIFICATE_VERIFY:
                    {
                        CallbackArgsSslCertificateVerify sslCertificateVerify =
                            (CallbackArgsSslCertificateVerify)Marshal.PtrToStructure((IntPtr)p,
                            typeof(CallbackArgsSslCertificateVerify));
                        return instance.OnSslCertificateVerify(sslCertificateVerify.Reason,
                            sslCertificateVerify.CertificateDer, (int)sslCertificateVerify.Size);
                    }
                case MethodId.CALLBACK_CONNECTED:
                    instance.OnConnected();
                    return 0;
                case MethodId.CALLBACK_TRANSFER_COMPLETED:
                    instance.OnTransferCompleted((IntPtr)p);
                    return 0;
                case MethodId.CALLBACK_PROGRESS_2:
                    {
                        CallbackArgsProgress2 progress = (CallbackArgsProgress2)Marshal.PtrToStructure((IntPtr)p,
                            typeof(CallbackArgsProgress2));
                        instance.OnProgress(progress.Transfer, progress.Progress,
                            progress.Size, progress.Index);
                        return 0;
                    }
                }
            }
            catch (Exception e)
            {
                instance.RecordCallbackException(e);
            }
            return 0;
        }

        /// <summary>
        /// Runs on a thread-pool thread queued by OnDisconnected. The native release happens before
        /// the slot is cleared, so a new Connect cannot reuse the handle while the old context
        /// still exists. freeHandle then points at the lowest free slot, which may be below the one
        /// just cleared.
        /// </summary>
        private void ReleaseContext(object info)
        {
            Tuple<IntPtr, int> released = (Tuple<IntPtr, int>)info;
            FtpNativeAPI.Release(released.Item1);
            lock (instances)
            {
                int n = released.Item2;
                instances[n] = null;
                freeHandle = instances.IndexOf(null);
            }
        }

        /// <summary>
        /// Registers a new native transfer and returns its tag, which callers use as the id
        /// everywhere; callers hold lock(this). IntPtr.Zero from native code is passed straight
        /// through. The progress entry uses Add, which throws if the same pointer is already
        /// tracked, while the id map uses the indexer and replaces an older mapping for the same
        /// tag.
        /// </summary>
        private IntPtr AddProgressTransfer(IntPtr transfer)
        {
            if (transfer != IntPtr.Zero)
            {
                inProgressTransfers.Add(transfer, new TransferProgress());
                IntPtr transferId = TransferNativeAPI.GetTransferTag(transfer);
                idTransferMap[transferId] = transfer;
                return transferId;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Sets Connected before anything else. The pause-support query and the event both run only
        /// when a handler is attached; the query holds the lock but the handler is called outside
        /// it.
        /// </summary>
        private void OnConnected()
        {
            state = ConnectionState.Connected;
            if (Connected != null)
            {
                lock (this)
                {
                    if (context != IntPtr.Zero)
                    {
                        IsPauseTransferSupported = FtpNativeAPI.IsPauseSupported(context) == 1;
                    }
                }
                Connected(this, null);
            }
        }

        /// <summary>
        /// Captures the context and slot before clearing them, and defers the native release to the
        /// thread pool instead of doing it inside the callback that reported the disconnection.
        /// Cached passwords are dropped so the next connection consults the properties or Need
        /// events again, while the accepted SSH fingerprint and certificate hash are kept.
        /// </summary>
        private void OnDisconnected()
        {
            lock (this)
            {
                ThreadPool.QueueUserWorkItem(ReleaseContext, Tuple.Create(context, handle));
                context = IntPtr.Zero;
                state = ConnectionState.Disconnected;
                cachedPassword = null;
                cachedProxyPassword = null;
                cachedSshKeyPassword = null;
            }
            if (Disconnected != null)
            {
                Disconnected(this, null);
            }
        }

        /// <summary>
        /// Returns FILE_EXISTS_SKIP when no handler is attached.
        /// </summary>
        private ushort OnFileExists(IntPtr utf8FileName)
        {
            if (FileExist != null)
            {
                string fileName = DaldevelProtocolsHelper.StringFromNativeUtf8(utf8FileName);
                return (ushort)FileExist(this, fileName);
            }
            return (ushort)FileExistsResponse.FILE_EXISTS_SKIP;
        }

        /// <summary>
        /// The log text is decoded only when a handler is attached.
        /// </summary>
        private void OnLog(ushort logType, IntPtr utf8Text)
        {
            if (Log != null)
            {
                string text = DaldevelProtocolsHelper.StringFromNativeUtf8(utf8Text);
                Log(this, (LogType)logType, text);
            }
        }

        /// <summary>
        /// Answers a native request for a string setting with a newly allocated UTF-8 pointer.
        /// Native code returns the pointer through CALLBACK_RELEASE_STRING, where it is freed with
        /// Marshal.FreeHGlobal. Unknown ids return IntPtr.Zero.
        /// </summary>
        private IntPtr OnNeedString(ushort stringId)
        {
            lock (this)
            {
                StringId stringType = (StringId)stringId;

                switch (stringType)
                {
                case StringId.ID_STRING_USER:
                    {
                        return DaldevelProtocolsHelper.NativeUtf8FromString(User);
                    }

                case StringId.ID_STRING_HOST:
                    {
                        return DaldevelProtocolsHelper.NativeUtf8FromString(Host);
                    }

                // The password is looked up in order: Password, then the cached answer, then
                // NeedPassword. The event's answer is cached even when null, so a null answer
                // means the event is asked again next time. With Password null and no handler,
                // native code gets IntPtr.Zero.
                case StringId.ID_STRING_PASSWORD:
                    {
                        SecretString password = Password;
                        if (password == null)
                        {
                            password = cachedPassword;
                        }
                        if (password == null)
                        {
                            if (NeedPassword != null)
                            {
                                password = NeedPassword(this);
                                cachedPassword = password;
                            }
                        }
                        if (password != null)
                        {
                            return password.GetUtf8();
                        }
                        else
                        {
                            return IntPtr.Zero;
                        }
                    }

                case StringId.ID_STRING_ACCOUNT:
                    {
                        return DaldevelProtocolsHelper.NativeUtf8FromString(Account);
                    }

                case StringId.ID_STRING_PROXY_HOST:
                    {
                        return DaldevelProtocolsHelper.NativeUtf8FromString(ProxyHost);
                    }

                case StringId.ID_STRING_PROXY_USER:
                    {
                        return DaldevelProtocolsHelper.NativeUtf8FromString(ProxyUser);
                    }

                // Follows the same order as the login password: ProxyPassword, then
                // cachedProxyPassword, then NeedProxyPassword.
                case StringId.ID_STRING_PROXY_PASSWORD:
                    {
                        SecretString password = ProxyPassword;
                        if (password == null)
                        {
                            password = cachedProxyPassword;
                        }
                        if (password == null)
                        {
                            if (NeedProxyPassword != null)
                            {
                                password = NeedProxyPassword(this);
                                cachedProxyPassword = password;
                            }
                        }
                        if (password != null)
                        {
                            return password.GetUtf8();
                        }
                        else
                        {
                            return IntPtr.Zero;
                        }
                    }

                // The three ID_STRING_PROXY_SSH_KEY ids are answered from the client's SshKeyData,
                // SshKeyPath and SshKeyPassword properties.
                case StringId.ID_STRING_PROXY_SSH_KEY_TEXT:
                    {
                        return DaldevelProtocolsHelper.NativeUtf8FromString(SshKeyData);
                    }

                case StringId.ID_STRING_PROXY_SSH_KEY_PATH:
                    {
                        return DaldevelProtocolsHelper.NativeUtf8FromString(SshKeyPath);
                    }

                // Follows the same order for the key password: SshKeyPassword, then
                // cachedSshKeyPassword, then NeedKeyPassword.
                case StringId.ID_STRING_PROXY_SSH_KEY_PASSWORD:
                    {
                        SecretString password = SshKeyPassword;
                        if (password == null)
                        {
                            password = cachedSshKeyPassword;
                        }
                        if (password == null)
                        {
                            if (NeedKeyPassword != null)
                            {
                                password = NeedKeyPassword(this);
                                cachedSshKeyPassword = password;
                            }
                        }
                        if (password == null)
                        {
                            return IntPtr.Zero;
                        }
                        else
                        {
                            return password.GetUtf8();
                        }
                    }

                // Known-hosts paths come from static DaldevelProtocols settings shared by all
                // clients.
                case StringId.ID_STRING_SSH_KNOWNHOSTS_PATH:
                    {
                        return DaldevelProtocolsHelper.NativeUtf8FromString(DaldevelProtocols.SshKnownHostsPath);
                    }

                case StringId.ID_STRING_SSL_CERTIFICATE_KNOWNHOSTS_PATH:
                    {
                        return DaldevelProtocolsHelper.NativeUtf8FromString(DaldevelProtocols.SslCertificateKnownHostsPath);
                    }

                case StringId.ID_STRING_DEBUG_LOG_PATH:
                    {
                        return DaldevelProtocolsHelper.NativeUtf8FromString(DebugLogPath);
                    }
                }
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Answers native requests for numeric settings. Booleans become 0 or 1, and unknown ids
        /// give 0.
        /// </summary>
        private long OnNeedValue(ushort valueId)
        {
            lock (this)
            {
                switch ((ValueId)valueId)
                {
                case ValueId.ID_VALUE_PORT:
                    {
                        return Port;
                    }

                case ValueId.ID_VALUE_PROXY_PORT:
                    {
                        return ProxyPort;
                    }

                case ValueId.ID_VALUE_PROXY_TYPE:
                    {
                        return (int)this.ProxyType;
                    }

                case ValueId.ID_VALUE_PROXY_RESOLVE_HINT:
                    {
                        return (int)this.ProxyResolveHint;
                    }

                case ValueId.ID_VALUE_USE_SSL:
                    {
                        return Security == SecurityType.None ? 0 : 1;
                    }

                case ValueId.ID_VALUE_FTP_SSL_IS_IMPLICIT:
                    {
                        return Security == SecurityType.Implicit ? 1 : 0;
                    }

                // Reported inverted: IsControlChannelClear false, the default, sends 1.
                case ValueId.ID_VALUE_FTP_SECURE_CONTROL_CHANNEL:
                    {
                        return IsControlChannelClear ? 0 : 1;
                    }

                case ValueId.ID_VALUE_FTP_SECURE_DATA_CHANNEL:
                    {
                        return IsDataChannelSecure ? 1 : 0;
                    }

                case ValueId.ID_VALUE_SSL_DISABLE_TLS:
                    {
                        return IsTlsEnabled ? 0 : 1; // Disable TLSv1 is reversed
                    }

                case ValueId.ID_VALUE_SSL_ENABLE_SSL_V3:
                    {
                        return IsSslEnabled ? 1 : 0;
                    }

                case ValueId.ID_VALUE_VERBOSE_LEVEL:
                    {
                        return VerboseLevel;
                    }

                // Also inverted: enabling the command-reply log sends 0 for NO_COMMAND_REPLY_LOG.
                case ValueId.ID_VALUE_NO_COMMAND_REPLY_LOG:
                    {
                        return IsCommandReplyLogEnabled ? 0 : 1;
                    }

                case ValueId.ID_VALUE_USE_AGENT:
                    {
                        return UseAgent ? 1 : 0;
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Updates the stored record under the lock, then raises Progress outside it with the
        /// transfer's tag. Reports for untracked transfers still raise the event. The unsigned
        /// counts are cast to long for the record, so a value above long.MaxValue would be stored
        /// as negative.
        /// </summary>
        private void OnProgress(IntPtr transfer, ulong progress, ulong size, ushort index)
        {
            lock (this)
            {
                TransferProgress inProgress;
                if (inProgressTransfers.TryGetValue(transfer, out inProgress))
                {
                    inProgress.Progress = (long)progress;
                    inProgress.Size = (long)size;
                }
            }
            if (Progress != null)
            {
                Progress(this, TransferNativeAPI.GetTransferTag(transfer), progress, size);
            }
        }

        /// <summary>
        /// Frees a pointer that OnNeedString returned earlier.
        /// </summary>
        private void OnReleaseString(IntPtr str)
        {
            Marshal.FreeHGlobal(str);
        }

        /// <summary>
        /// Once a fingerprint is remembered, the handler is not asked again: the same fingerprint
        /// gets ONE_TIME and any other aborts. Otherwise the handler decides, any answer but ABORT
        /// remembers the fingerprint, and with no handler the server is rejected. Example: after
        /// accepting fingerprint F, a later server presenting F gets ONE_TIME without a prompt, and
        /// one presenting G gets ABORT.
        /// </summary>
        private short OnSshServerAuthentication(ushort code, IntPtr utf8FingerPrint)
        {
            lock (this)
            {
                string fingerPrint = DaldevelProtocolsHelper.StringFromNativeUtf8(utf8FingerPrint);
                if (sshFingerPrint != null)
                {
                    if (string.Compare(fingerPrint, sshFingerPrint) != 0)
                    {
                        return (short)SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ABORT;
                    }
                    else
                    {
                        return (short)SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ONE_TIME;
                    }
                }
                else if (SshServerAuthentication != null)
                {
                    SshServerAuthenticationResponse response = SshServerAuthentication(this,
                        (SshServerAuthenticationCode)code, fingerPrint);
                    if (response != SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ABORT)
                    {
                        sshFingerPrint = fingerPrint;
                    }
                    return (short)response;
                }
                return (short)SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ABORT;
            }
        }

        /// <summary>
        /// Copies certificateSize DER bytes out of native memory into an X509Certificate. With a
        /// remembered hash, the certificate gets ONE_TIME only when its hash string matches, and
        /// ABORT otherwise. Without one, the handler decides, but only a ONE_TIME answer is
        /// remembered, unlike the SSH path, which remembers any non-abort answer. No handler means
        /// ABORT.
        /// </summary>
        private short OnSslCertificateVerify(ushort reason, IntPtr certificateDer, int certificateSize)
        {
            lock (this)
            {
                byte[] certificateBytes = new byte[certificateSize];
                Marshal.Copy(certificateDer, certificateBytes, 0, certificateSize);
                X509Certificate certificate = new X509Certificate(certificateBytes);
                if (sslCertificateHash != null)
                {
                    if (string.Compare(certificate.GetCertHashString(), sslCertificateHash) == 0)
                    {
                        return (short)SslCertificateVerifyResponse.SSL_CERTIFICATE_ONE_TIME;
                    }
                    else
                    {
                        return (short)SslCertificateVerifyResponse.SSL_CERTIFICATE_ABORT;
                    }
                }
                else if (SslCertificateVerify != null)
                {
                    SslCertificateVerifyResponse response = SslCertificateVerify(this,
                        (SslCertificateVerifyCode)reason, certificate);
                    if (response == SslCertificateVerifyResponse.SSL_CERTIFICATE_ONE_TIME)
                    {
                        sslCertificateHash = certificate.GetCertHashString();
                    }
                    return (short)response;
                }
            }
            return (short)SslCertificateVerifyResponse.SSL_CERTIFICATE_ABORT;
        }

        /// <summary>
        /// Under the lock, marks the record complete with final size and progress read from native
        /// code. It then stores the FtpResult and frees any pin whose address equals the result's
        /// Buffer. Completed is raised only after the lock is released.
        /// </summary>
        private void OnTransferCompleted(IntPtr transfer)
        {
            lock (this)
            {
                TransferProgress progress;
                if (inProgressTransfers.TryGetValue(transfer, out progress))
                {
                    // Progress and size may not be reported when they finish
                    progress.Completed = true;
                    progress.Size = TransferNativeAPI.GetTransferSize(transfer);
                    progress.Progress = TransferNativeAPI.GetTransferProgress(transfer);
                }

                // The result releases a transfer that cannot be resumed, so it is built last.
                FtpResult result = new FtpResult(transfer);
                completedTransfers.Add(result);

                // Free buffer used for GetToMem() and PutFromMem()
                IntPtr bufferPointer = result.Buffer;
                GCHandle pin;
                if (bufferPointer != IntPtr.Zero && bufferHandles.TryGetValue(bufferPointer, out pin))
                {
                    pin.Free();
                    bufferHandles.Remove(bufferPointer);
                }
            }
            if (Completed != null)
            {
                Completed(this, null);
            }
        }

        /// <summary>
        /// Called from OnCallbackFromNative's catch block without taking the lock; a second failure
        /// leaves the first recorded exception in place.
        /// </summary>
        private void RecordCallbackException(Exception e)
        {
            if (callbackException == null)
            {
                callbackException = e;
            }
        }

        /// <summary>
        /// Mutable record shared by OnProgress, OnTransferCompleted and PeekTransferProgress.
        /// Entries in inProgressTransfers are changed in place under the client's lock, and callers
        /// only ever receive copies.
        /// </summary>
        public class TransferProgress : ITransferProgress
        {
            public bool Completed { get; set; }

            public long Progress { get; set; }

            public long Size { get; set; }
        }
    }
}
