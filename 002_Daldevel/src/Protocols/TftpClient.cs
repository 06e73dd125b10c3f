/*
 * Implements a TFTP client on top of the native DaldevelProtocols library: a native context does
 * the protocol work and reports back through one static callback. Connect creates that context
 * under a small integer handle, which is this object's slot index in a static list. Native code
 * passes the handle back, so OnCallbackFromNative can find the instance and dispatch to its On*
 * handlers. Download and Upload start native transfers and return each transfer's tag as its id.
 * Progress is tracked per native transfer pointer, and finished transfers queue as TftpResult
 * objects until the caller drains them. Disconnection arrives by callback, after which the native
 * context is released on a thread-pool thread and its slot is freed for reuse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace Daldevel.Protocols
{
    public class TftpClient : IDaldevelProtocolsClient
    {
        /// <summary>
        /// Kept in a static field so the delegate stays reachable while native contexts may call
        /// it; native code holds only a function pointer, which the garbage collector does not
        /// track.
        /// </summary>
        private static CallbackFromNative callback;
        /// <summary>
        /// Slot table indexed by handle: a slot holds a registered TftpClient, or null when free.
        /// Also serves as the lock for handle allocation.
        /// </summary>
        private static ArrayList instances;
        /// <summary>
        /// Index of a null slot in instances, used by the next Connect; recomputed after each
        /// Connect and ReleaseContext.
        /// </summary>
        private static int freeHandle;
        /// <summary>
        /// Keyed by buffer pointer; OnTransferCompleted frees and removes the entry matching a
        /// completed result's Buffer.
        /// </summary>
        private readonly Dictionary<IntPtr, GCHandle> bufferHandles;
        /// <summary>
        /// TftpResult objects in completion order, waiting to be drained by CompletedTransfers or
        /// GetCompletedTransfer.
        /// </summary>
        private readonly ArrayList completedTransfers;
        /// <summary>
        /// Progress records keyed by native transfer pointer; an entry stays after completion until
        /// its result is drained.
        /// </summary>
        private readonly Dictionary<IntPtr, TransferProgress> inProgressTransfers;
        /// <summary>
        /// Maps the transfer id returned to callers, which is the native transfer tag, to the
        /// native transfer pointer.
        /// </summary>
        private readonly Dictionary<IntPtr, IntPtr> idTransferMap;
        /// <summary>
        /// First exception thrown by a handler inside OnCallbackFromNative; later ones are dropped.
        /// </summary>
        private Exception callbackException;
        /// <summary>
        /// Native context, IntPtr.Zero while not connected; Download, Upload, Abort and Disconnect
        /// check it before calling native code.
        /// </summary>
        private IntPtr context;
        /// <summary>
        /// Last code delivered by CALLBACK_RESULT, exposed as DisconnectionReason.
        /// </summary>
        private CompletionCode result;
        private ConnectionState state;
        /// <summary>
        /// Slot index in instances this client was registered under, captured later for
        /// ReleaseContext.
        /// </summary>
        private int handle;

        public TftpClient()
        {
            this.Port = 69; // default port for TFTP
            this.completedTransfers = new ArrayList();
            this.bufferHandles = new Dictionary<IntPtr, GCHandle>();
            this.inProgressTransfers = new Dictionary<IntPtr, TransferProgress>();
            this.idTransferMap = new Dictionary<IntPtr, IntPtr>();
            this.state = ConnectionState.Disconnected;
        }

        /// <summary>
        /// Slot 0 starts empty with freeHandle 0, so the first Connect registers under handle 0.
        /// </summary>
        static TftpClient()
        {
            TftpClient.instances = new ArrayList();
            TftpClient.freeHandle = 0;
            TftpClient.instances.Add(null);
            TftpClient.callback = new CallbackFromNative(OnCallbackFromNative);
        }

        public event EventHandler Completed;
        public event EventHandler Connected;
        public event EventHandler Disconnected;
        public event LogEventHandler Log;
        public event MultiProgressEventHandler Progress;
        public event FileExistsEventHandler FileExist;
        public event NeedSecretStringHandler NeedKeyPassword;
        public event NeedSecretStringHandler NeedPassword;
        public event NeedSecretStringHandler NeedProxyPassword;
        public event SshServerAuthenticationHandler SshServerAuthentication;
        public event SslCertificateVerifyHandler SslCertificateVerify;

        /// <summary>
        /// Counts results that are queued but not yet drained.
        /// </summary>
        public int CompletedTransferCount
        {
            get
            {
                lock (this)
                {
                    return this.completedTransfers.Count;
                }
            }
        }

        /// <summary>
        /// Reading drains the queue: it returns every queued result, removes each one's id mapping
        /// and progress entry, and empties the queue. A second read straight after returns an empty
        /// array.
        /// </summary>
        public TftpResult[] CompletedTransfers
        {
            get
            {
                lock (this)
                {
                    int length = this.completedTransfers.Count;
                    TftpResult[] result = new TftpResult[length];
                    for (int i = 0; i < length; i++)
                    {
                        TftpResult tftpResult = (TftpResult)this.completedTransfers[i];
                        result[i] = tftpResult;

                        {
                            // The progress entry is keyed by the native pointer, so it is found
                            // through the id map before that mapping is removed.
                            if (this.idTransferMap.TryGetValue(tftpResult.Id, out IntPtr transfer))
                            {
                                this.inProgressTransfers.Remove(transfer);
                            }

                            this.idTransferMap.Remove(tftpResult.Id);
                        }
                    }

                    // Removes exactly the length items copied above; OnTransferCompleted adds
                    // under the same lock, so none can arrive in between.
                    this.completedTransfers.RemoveRange(0, length);
                    return result;
                }
            }
        }

        public IntPtr Context
        {
            get
            {
                lock (this)
                {
                    return this.context;
                }
            }
        }

        /// <summary>
        /// Counts tracked transfers, which include completed ones until their results are drained.
        /// </summary>
        public int CurrentTransfers
        {
            get
            {
                lock (this)
                {
                    return this.inProgressTransfers.Count;
                }
            }
        }

        public CompletionCode DisconnectionReason
        {
            get { return this.result; }
        }

        /// <summary>
        /// Fixed at the root path.
        /// </summary>
        public string HomeDir
        {
            get { return "/"; }
        }

        public string Host { get; set; }
        public long Timeout { get; set; }
        public long WindowSize { get; set; }
        public bool IsCommandReplyLogEnabled { get; set; }
        public int Port { get; set; }
        public ConnectionState State
        {
            get { return this.state; }
        }

        public bool UseAgent { get; set; }
        public string User { get; set; }
        public short VerboseLevel { get; set; }

        public int TransferChannelCount { 
            get { throw new NotImplementedException(); } 
        }

        /// <summary>
        /// Scans the slot table linearly for the client that owns a native context, skipping null
        /// slots; returns null when no client matches. It locks the list before each instance, the
        /// same order Connect uses.
        /// </summary>
        public static TftpClient InstanceFromContext(IntPtr context)
        {
            lock (TftpClient.instances)
            {
                int maxCount = TftpClient.instances.Count;

                for (int i = 0; i < maxCount; i++)
                {
                    TftpClient instance = (TftpClient)TftpClient.instances[i];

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
            }

            return null;
        }

        /// <summary>
        /// Translates the caller's transfer id to the native transfer; an unknown id or a missing
        /// context makes this a no-op.
        /// </summary>
        public void Abort(IntPtr transferId)
        {
            lock (this)
            {
                if (this.idTransferMap.TryGetValue(transferId, out IntPtr transfer) && this.context != IntPtr.Zero)
                {
                    TftpNativeAPI.Abort(this.context, transfer);
                }
            }
        }

        /// <summary>
        /// Sets Disconnecting first so Download and Upload start nothing new, then calls the native
        /// abort with IntPtr.Zero in place of a transfer pointer.
        /// </summary>
        public void AbortAll()
        {
            lock (this)
            {
                this.state = ConnectionState.Disconnecting;

                if (this.context != IntPtr.Zero)
                {
                    TftpNativeAPI.Abort(this.context, IntPtr.Zero);
                }
            }
        }

        /// <summary>
        /// Returns FAIL_ALREADY_CONNECTED if a context exists, FAIL_OUT_OF_MEMORY if the native
        /// context cannot be created, or the negative native connect code cast to CompletionCode.
        /// Only on success is the client placed in the slot table. State becomes Connecting here,
        /// and Connected only when CALLBACK_CONNECTED arrives.
        /// </summary>
        public CompletionCode Connect()
        {
            lock (TftpClient.instances)
            lock (this)
            {
                if (this.context != IntPtr.Zero)
                {
                    return CompletionCode.FAIL_ALREADY_CONNECTED;
                }

                lock (TftpClient.instances)
                {
                    // freeHandle is cast to UInt16 and is the value native code passes back as the
                    // callback handle.
                    this.context = TftpNativeAPI.CreateContext((UInt16)freeHandle, callback);
                    if (this.context == IntPtr.Zero)
                    {
                        return CompletionCode.FAIL_OUT_OF_MEMORY;
                    }

                    Int16 resultCode = TftpNativeAPI.Connect(this.context);
                    if (resultCode < 0)
                    {
                        // After a failed connect the context is released at once and the slot is
                        // not taken, so the next Connect reuses the same handle.
                        TftpNativeAPI.Release(this.context);
                        this.context = IntPtr.Zero;
                        return (CompletionCode)resultCode;
                    }

                    this.state = ConnectionState.Connecting;
                    // Stored under the same handle given to the native context, so
                    // OnCallbackFromNative resolves that handle to this object.
                    TftpClient.instances[TftpClient.freeHandle] = this;
                    this.handle = TftpClient.freeHandle;

                    // Picks the lowest null slot for the next Connect. Example: with instances [A,
                    // null], B takes slot 1, IndexOf(null) returns -1, freeHandle becomes 2 and a
                    // null is appended, giving [A, B, null].
                    TftpClient.freeHandle = TftpClient.instances.IndexOf(null);
                    if (TftpClient.freeHandle < 0)
                    {
                        // No free space, grow the arraylist.
                        TftpClient.freeHandle = TftpClient.instances.Count;
                        TftpClient.instances.Add(null);
                    }
                }
            }

            return CompletionCode.SUCCESS;
        }

        /// <summary>
        /// Only asks native code to disconnect; the context is cleared and released when
        /// CALLBACK_DISCONNECTED reaches OnDisconnected.
        /// </summary>
        public void Disconnect()
        {
            lock (this)
            {
                this.state = ConnectionState.Disconnecting;

                if (this.context != IntPtr.Zero)
                {
                    TftpNativeAPI.Disconnect(this.context);
                }
            }
        }

        /// <summary>
        /// Returns the new transfer's id, or IntPtr.Zero when not connected, while disconnecting,
        /// or when native Get returns no transfer.
        /// </summary>
        public IntPtr Download(string remotePath, string destinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
        {
            lock (this)
            {
                if (this.context != IntPtr.Zero && this.state != ConnectionState.Disconnecting)
                {
                    // The remote path is added with flag 1 before Get is called with the
                    // destination; Upload uses flag 0 and Put. Each native UTF-8 copy is freed
                    // once the call that uses it returns.
                    IntPtr sourceHandle = DaldevelProtocolsHelper.NativeUtf8FromString(remotePath);

                    TftpNativeAPI.AddItem(this.context, sourceHandle, 1);
                    DaldevelProtocolsHelper.FreeNativeUtf8(sourceHandle);

                    IntPtr destinationHandle = DaldevelProtocolsHelper.NativeUtf8FromString(destinationDirectoryPath);
                    IntPtr transfer = TftpNativeAPI.Get(this.context, destinationHandle, (byte)transferMode);
                    IntPtr result = this.AddProgressTransfer(transfer);
                    DaldevelProtocolsHelper.FreeNativeUtf8(destinationHandle);

                    return result;
                }
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Adds every path before a single Get, so all of them share one transfer id; an empty
        /// array still calls Get.
        /// </summary>
        public IntPtr Download(string[] remotePaths, string destinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
        {
            lock (this)
            {
                if (this.context != IntPtr.Zero && this.state != ConnectionState.Disconnecting)
                {
                    foreach (var remotePath in remotePaths)
                    {
                        IntPtr sourceHandle = DaldevelProtocolsHelper.NativeUtf8FromString(remotePath);

                        TftpNativeAPI.AddItem(this.context, sourceHandle, 1);
                        DaldevelProtocolsHelper.FreeNativeUtf8(sourceHandle);
                    }

                    IntPtr destinationHandle = DaldevelProtocolsHelper.NativeUtf8FromString(destinationDirectoryPath);
                    IntPtr transfer = TftpNativeAPI.Get(this.context, destinationHandle, (byte)transferMode);
                    IntPtr result = this.AddProgressTransfer(transfer);
                    DaldevelProtocolsHelper.FreeNativeUtf8(destinationHandle);

                    return result;
                }
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Removes and returns the first queued result whose Id matches, dropping its id mapping
        /// and progress entry; other results stay queued. Returns null when no matching result is
        /// queued.
        /// </summary>
        public IDaldevelProtocolsResult GetCompletedTransfer(IntPtr transferId)
        {
            lock (this)
            {
                int length = this.completedTransfers.Count;

                for (int i = 0; i < length; i++)
                {
                    TftpResult tftpResult = (TftpResult)this.completedTransfers[i];

                    if (tftpResult.Id == transferId)
                    {
                        this.completedTransfers.RemoveAt(i);

                        {
                            if (this.idTransferMap.TryGetValue(transferId, out IntPtr transfer))
                            {
                                this.inProgressTransfers.Remove(transfer);
                                this.idTransferMap.Remove(transferId);
                            }
                        }

                        return tftpResult;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Drains through CompletedTransfers, so the results returned here leave the queue.
        /// </summary>
        public IDaldevelProtocolsResult[] GetCompletedTransfers()
        {
            var sshResults = CompletedTransfers;

            if (sshResults != null)
            {
                return sshResults.OfType<IDaldevelProtocolsResult>().ToArray();
            }
            else
            {
                return new IDaldevelProtocolsResult[] { };
            }
        }

        /// <summary>
        /// Returns the live progress object, which later progress and completion callbacks keep
        /// updating; null for an unknown or already drained id.
        /// </summary>
        public ITransferProgress PeekTransferProgress(IntPtr transferId)
        {
            lock (this)
            {
                if (this.idTransferMap.TryGetValue(transferId, out IntPtr transfer) && this.inProgressTransfers.TryGetValue(transfer, out TransferProgress result))
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Mirrors Download, but with flag 0 for AddItem and Put instead of Get.
        /// </summary>
        public IntPtr Upload(string path, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
        {
            lock (this)
            {
                if (this.context != IntPtr.Zero && this.state != ConnectionState.Disconnecting)
                {
                    IntPtr sourceHandle = DaldevelProtocolsHelper.NativeUtf8FromString(path);

                    TftpNativeAPI.AddItem(this.context, sourceHandle, 0);
                    DaldevelProtocolsHelper.FreeNativeUtf8(sourceHandle);

                    IntPtr destinationHandle = DaldevelProtocolsHelper.NativeUtf8FromString(remoteDestinationDirectoryPath);
                    IntPtr transfer = TftpNativeAPI.Put(this.context, destinationHandle, (byte)transferMode);
                    IntPtr result = this.AddProgressTransfer(transfer);
                    DaldevelProtocolsHelper.FreeNativeUtf8(destinationHandle);

                    return result;
                }
            }

            return IntPtr.Zero;
        }


        /// <summary>
        /// Adds every local path before a single Put, so they share one transfer id.
        /// </summary>
        public IntPtr Upload(string[] paths, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
        {
            lock (this)
            {
                if (this.context != IntPtr.Zero && this.state != ConnectionState.Disconnecting)
                {
                    foreach (var path in paths)
                    {
                        IntPtr sourceHandle = DaldevelProtocolsHelper.NativeUtf8FromString(path);

                        TftpNativeAPI.AddItem(this.context, sourceHandle, 0);
                        DaldevelProtocolsHelper.FreeNativeUtf8(sourceHandle);
                    }

                    IntPtr destinationHandle = DaldevelProtocolsHelper.NativeUtf8FromString(remoteDestinationDirectoryPath);
                    IntPtr transfer = TftpNativeAPI.Put(this.context, destinationHandle, (byte)transferMode);
                    IntPtr result = this.AddProgressTransfer(transfer);
                    DaldevelProtocolsHelper.FreeNativeUtf8(destinationHandle);

                    return result;
                }
            }

            return IntPtr.Zero;
        }


        public IntPtr Delete(string remotePath)
        {
            throw new NotImplementedException();
        }

        public IntPtr Delete(string[] remotePaths)
        {
            throw new NotImplementedException();
        }

        public IntPtr List(string path)
        {
            throw new NotImplementedException();
        }

        public IntPtr Move(string remotePath, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
        {
            throw new NotImplementedException();
        }

        public IntPtr Move(string[] remotePaths, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
        {
            throw new NotImplementedException();
        }

        public IntPtr NewDir(string path)
        {
            throw new NotImplementedException();
        }

        public IntPtr Rename(string path, string newName, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
        {
            throw new NotImplementedException();
        }

        public IntPtr Resume(IntPtr transferId, string[] overwritePaths)
        {
            throw new NotImplementedException();
        }

        public IntPtr ResumeOverwriteAll(IntPtr transferId)
        {
            throw new NotImplementedException();
        }

        public IntPtr ResumeSkipAll(IntPtr transferId)
        {
            throw new NotImplementedException();
        }
        
        /// <summary>
        /// Entry point for the native callbacks of every TftpClient. handle selects the instance
        /// slot and method selects the handler. p is read according to the method: a string or
        /// value id, a pointer, a completion code, or the address of an argument struct. Methods
        /// not handled here, and handlers that throw, return 0.
        /// </summary>
        private static long OnCallbackFromNative(UInt16 handle, UInt16 method, Int64 p)
        {
            TftpClient instance;

            lock (TftpClient.instances)
            {
                // Takes the instances lock, so a callback from another thread waits while Connect
                // or ReleaseContext is changing the table.
                instance = (TftpClient)TftpClient.instances[handle];
            }

            try
            {
                switch ((MethodId)method)
                {
                    case MethodId.CALLBACK_NEED_STRING:
                        return (Int64)instance.OnNeedString((UInt16)p);

                    case MethodId.CALLBACK_RELEASE_STRING:
                        instance.OnReleaseString((IntPtr)p);
                        return 0;

                    case MethodId.CALLBACK_NEED_VALUE:
                        return instance.OnNeedValue((UInt16)p);

                    case MethodId.CALLBACK_RESULT:
                        // Stored for DisconnectionReason; no event is raised.
                        instance.result = (CompletionCode)p;
                        return 0;

                    case MethodId.CALLBACK_DISCONNECTED:
                        instance.OnDisconnected();
                        return 0;

                    case MethodId.CALLBACK_LOG:
                        {
                            // p is the address of a CallbackArgsLog struct, which is copied into
                            // managed memory before its fields are read.
                            CallbackArgsLog args = (CallbackArgsLog)Marshal.PtrToStructure((IntPtr)p, typeof(CallbackArgsLog));
                            instance.OnLog(args.Type, args.Text);
                            return 0;
                        }
                    // File-exists, SSH server and SSL certificate queries are answered with 0, and
                    // the related events are not raised.
                    case MethodId.CALLBACK_FILE_EXISTS:
                        return 0;

                    case MethodId.CALLBACK_SSH_SERVER_AUTHENTICATION:
                        return 0;

                    case MethodId.CALLBACK_SSL_CERTIFICATE_VERIFY:
                        return 0;

                    case MethodId.CALLBACK_CONNECTED:
                        instance.OnConnected();
                        return 0;

                    case MethodId.CALLBACK_TRANSFER_COMPLETED:
                        instance.OnTransferCompleted((IntPtr)p);
                        return 0;

                    case MethodId.CALLBACK_PROGRESS_2:
                        {
                            // p addresses a CallbackArgsProgress2 struct, which is copied before
                            // its fields are read.
                            CallbackArgsProgress2 args = (CallbackArgsProgress2)Marshal.PtrToStructure((IntPtr)p, typeof(CallbackArgsProgress2));

                            instance.OnProgress(
                                args.Transfer,
                                args.Progress,
                                args.Size,
                                args.Index);
                            return 0;
                        }
                }
            }
            catch (Exception e)
            {
                // The exception is kept on the instance instead of propagating into native code,
                // and the callback still returns 0.
                instance.RecordCallbackException(e);
            }

            return 0;
        }

        /// <summary>
        /// Runs on a thread-pool thread, queued by OnDisconnected with the context and slot
        /// captured at that time. After the native release, the slot is emptied and freeHandle
        /// moves to the lowest null slot. Example: releasing slot 0 in [A, B, null] gives [null, B,
        /// null] and freeHandle 0.
        /// </summary>
        private void ReleaseContext(object info)
        {
            Tuple<IntPtr, int> released = (Tuple<IntPtr, int>)info;
            TftpNativeAPI.Release(released.Item1);

            lock (TftpClient.instances)
            {
                int index = released.Item2;
                TftpClient.instances[index] = null;
                TftpClient.freeHandle = TftpClient.instances.IndexOf(null);
            }
        }

        /// <summary>
        /// Called under the lock by Download and Upload. For a non-zero transfer it registers a
        /// progress record, maps the transfer's tag to it and returns the tag as the caller's
        /// transfer id. A zero transfer yields IntPtr.Zero.
        /// </summary>
        private IntPtr AddProgressTransfer(IntPtr transfer)
        {
            if (transfer != IntPtr.Zero)
            {
                this.inProgressTransfers.Add(transfer, new TransferProgress());
                var tag = TransferNativeAPI.GetTransferTag(transfer);

                try
                {
                    // Dictionary.Add throws ArgumentException on a repeated tag, so the earlier
                    // mapping for that tag is kept.
                    this.idTransferMap.Add(tag, transfer);
                }
                catch (ArgumentException)
                {
                    // An item with the same key has already been added; this is ignored.
                }

                return tag;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Sets the state without taking the lock, then raises Connected on the thread that
        /// delivered the callback.
        /// </summary>
        private void OnConnected()
        {
            this.state = ConnectionState.Connected;

            if (this.Connected != null)
            {
                this.Connected(this, null);
            }
        }

        private void OnDisconnected()
        {
            lock (this)
            {
                // The context and handle are captured now because the next lines reset the fields.
                // The release runs on a thread-pool thread rather than inside this callback, which
                // was entered on behalf of that native context.
                ThreadPool.QueueUserWorkItem(new WaitCallback(ReleaseContext), Tuple.Create(this.context, this.handle));
                this.context = IntPtr.Zero;
                this.state = ConnectionState.Disconnected;
            }

            // Raised after the lock is left, when Context already reads IntPtr.Zero and State
            // reads Disconnected.
            if (this.Disconnected != null)
            {
                this.Disconnected(this, null);
            }
        }

        /// <summary>
        /// The native text is converted only when a Log handler is attached.
        /// </summary>
        private void OnLog(UInt16 logType, IntPtr utf8Text)
        {
            if (this.Log != null)
            {
                string text = DaldevelProtocolsHelper.StringFromNativeUtf8(utf8Text);
                this.Log(this, (LogType)logType, text);
            }
        }

        /// <summary>
        /// Only the host string is supplied, as a fresh native UTF-8 copy returned to native code;
        /// other ids return IntPtr.Zero.
        /// </summary>
        private IntPtr OnNeedString(UInt16 stringId)
        {
            lock (this)
            {
                switch ((StringId)stringId)
                {
                    case StringId.ID_STRING_HOST:
                        return DaldevelProtocolsHelper.NativeUtf8FromString(this.Host);
                }
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Unknown value ids return 0. ID_VALUE_NO_COMMAND_REPLY_LOG is the inverse of
        /// IsCommandReplyLogEnabled: true gives 0, false gives 1.
        /// </summary>
        private Int64 OnNeedValue(UInt16 valueId)
        {
            lock (this)
            {
                switch ((ValueId)valueId)
                {
                    case ValueId.ID_VALUE_PORT:
                        return this.Port;

                    case ValueId.ID_VALUE_VERBOSE_LEVEL:
                        return this.VerboseLevel;

                    case ValueId.ID_VALUE_NO_COMMAND_REPLY_LOG:
                        return this.IsCommandReplyLogEnabled ? 0 : 1;

                    case ValueId.ID_VALUE_USE_AGENT:
                        return this.UseAgent ? 1 : 0;  

                    case ValueId.ID_VALUE_TIMEOUT:
                        return this.Timeout;

                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// Updates the stored record when the transfer is tracked, then raises Progress with the
        /// transfer's tag. The tag is the same id Download or Upload returned, and the event is
        /// raised even for an untracked transfer.
        /// </summary>
        private void OnProgress(IntPtr transfer, UInt64 progress, UInt64 size, UInt16 index)
        {
            lock (this)
            {
                if (this.inProgressTransfers.TryGetValue(transfer, out TransferProgress progressData))
                {
                    // The unsigned counts are cast to long, so values above long.MaxValue would
                    // read as negative.
                    progressData.Progress = (Int64)progress;
                    progressData.Size = (Int64)size;
                }
            }

            if (this.Progress != null)
            {
                this.Progress(this, TransferNativeAPI.GetTransferTag(transfer), progress, size);
            }
        }

        /// <summary>
        /// Frees the block at str with Marshal.FreeHGlobal in answer to CALLBACK_RELEASE_STRING.
        /// </summary>
        private void OnReleaseString(IntPtr str)
        {
            Marshal.FreeHGlobal(str);
        }

        /// <summary>
        /// Marks the progress record complete with the final size and progress read from native
        /// code, then queues a TftpResult for the transfer.
        /// </summary>
        private void OnTransferCompleted(IntPtr transfer)
        {
            int length = 0;

            lock (this)
            {
                if (this.inProgressTransfers.TryGetValue(transfer, out TransferProgress progressData))
                {
                    progressData.Completed = true;
                    progressData.Size = TransferNativeAPI.GetTransferSize(transfer);
                    progressData.Progress = TransferNativeAPI.GetTransferProgress(transfer);
                }

                // Built after them: the result releases a transfer that cannot be resumed.
                TftpResult result = new TftpResult(transfer);

                // The count is taken before the add, so 0 means the queue was empty, and only then
                // is Completed raised. Example: two transfers finishing before any drain see 0 and
                // 1, so only the first raises the event. Once the queue is drained, the next
                // completion raises it again.
                length = this.completedTransfers.Count;
                this.completedTransfers.Add(result);

                IntPtr buffer = result.Buffer;

                // A buffer registered with a GCHandle in bufferHandles has that handle freed and
                // removed once its transfer completes.
                if (buffer != IntPtr.Zero && this.bufferHandles.TryGetValue(buffer, out GCHandle bufferHandle))
                {
                    bufferHandle.Free();
                    this.bufferHandles.Remove(buffer);
                }
            }

            // Only signal the first completed event.
            if (this.Completed != null && length == 0)
            {
                this.Completed(this, null);
            }
        }

        /// <summary>
        /// Keeps only the first exception; no lock is taken.
        /// </summary>
        private void RecordCallbackException(Exception e)
        {
            if (this.callbackException == null)
            {
                this.callbackException = e;
            }
        }

        /// <summary>
        /// Mutable progress record, shared by reference between the progress dictionary and callers
        /// of PeekTransferProgress.
        /// </summary>
        public class TransferProgress : ITransferProgress
        {
            public bool Completed { get; set; }
            public long Progress { get; set; }
            public long Size { get; set; }
        }
    }
}
