/*
 * Wraps a native SCP engine in a per-client object. Each operation queues path items on a native
 * context, starts a native operation and returns the transfer's tag as the id the caller sees. The
 * native side calls back through one static delegate with a small integer handle. That handle
 * indexes a static slot table to find the client, whose handlers answer string and value requests,
 * track progress and completion, and ask event handlers about server keys, certificates and
 * existing files. Operations return IntPtr.Zero until Connect succeeds. A disconnect arrives by
 * callback, which clears the context and frees the slot later on a pool thread. Completed results
 * stay queued until CompletedTransfers or GetCompletedTransfer drains them, which also drops their
 * progress records.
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
    /// <summary>
    /// SCP (Secure Copy Protocol) transfer client.
    /// </summary>
    public class ScpClient : IDaldevelProtocolsRemoteCopyClient
    {
        /// <summary>
        /// Slot index that the next successful Connect takes. It always names a null slot of
        /// instances, found either as the first null or by appending one.
        /// </summary>
        private static int freeHandle;
        /// <summary>
        /// Slot table indexed by the handle passed to the native context. A slot holds its client
        /// from Connect until ReleaseContext runs after a disconnect. Locked on itself.
        /// </summary>
        private static ArrayList instances;
        /// <summary>
        /// One delegate shared by all clients. Holding it in a static field keeps it reachable for
        /// as long as the native side may call it.
        /// </summary>
        private static CallbackFromNative callback;
        /// <summary>
        /// ScpResult objects queued by OnTransferCompleted and removed by the drain methods.
        /// Guarded by this client's lock.
        /// </summary>
        private readonly ArrayList completedTransfers;

        /// <summary>
        /// Keyed by native transfer handle, not by the tag the caller sees. An entry is added per
        /// started operation and removed only when its result is drained, so finished but undrained
        /// transfers are still counted.
        /// </summary>
        private readonly Dictionary<IntPtr, TransferProgress>
            inProgressTransfers;

        /// <summary>
        /// Maps a tag to the latest native handle for it. Entries for resumable results survive
        /// draining so the resume methods can still find the handle.
        /// </summary>
        private readonly Dictionary<IntPtr, IntPtr> idTransferMap;
        /// <summary>
        /// Keeps only the first exception thrown by a handler during a native callback.
        /// </summary>
        private Exception callbackException;
        private IntPtr context;
        private int handle;
        private bool isShowingHiddenFiles;
        /// <summary>
        /// Pinned SSH host fingerprint; see OnSshServerAuthentication.
        /// </summary>
        private string sshFingerPrint;
        /// <summary>
        /// Hash string of the certificate the handler accepted once; later certificates are checked
        /// against it.
        /// </summary>
        private string sslCertificateHash;
        private ConnectionState state;
        private IScpNative native;

        static ScpClient()
        {
            // Slot 0 starts empty and freeHandle is 0, so the first client to connect gets handle
            // 0.
            ScpClient.instances = new ArrayList();
            ScpClient.freeHandle = 0;
            ScpClient.instances.Add(null);
            ScpClient.callback = OnCallbackFromNative;
        }

        public ScpClient()
        {
            native = new DscpNative();
            Port = 22;
            // Pushed to the native context only inside Connect, so a change after connecting takes
            // effect at the next Connect.
            TransferBufferSize = 50000;
            completedTransfers = new ArrayList();
            inProgressTransfers = new Dictionary<IntPtr, TransferProgress>();
            idTransferMap = new Dictionary<IntPtr, IntPtr>();
            state = ConnectionState.Disconnected;
        }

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
        /// Draining read: each call hands back every queued result and empties the queue, so a
        /// second read right after returns an empty array.
        /// </summary>
        public ScpResult[] CompletedTransfers
        {
            get
            {
                lock (this)
                {
                    var count = completedTransfers.Count;
                    var transfers = new ScpResult[count];
                    for (var i = 0; i < count; i++)
                    {
                        var completedTransfer = (ScpResult) completedTransfers[i];
                        transfers[i] = completedTransfer;
                        // Drops the progress record through the tag's native handle, then forgets
                        // the tag unless the result is resumable. A resumable tag stays mapped for
                        // the resume methods.
                        if (idTransferMap.TryGetValue(completedTransfer.Id, out var transfer)) inProgressTransfers.Remove(transfer);
                        if (!completedTransfer.IsResumable) idTransferMap.Remove(completedTransfer.Id);
                    }

                    // Removes exactly the results copied above. All of this runs under the lock,
                    // so OnTransferCompleted cannot add a result in between.
                    completedTransfers.RemoveRange(0, count);
                    return transfers;
                }
            }
        }

        public IntPtr Context => context;

        public int CurrentTransfers
        {
            get
            {
                lock (this)
                {
                    // Counts every registered operation whose result has not been drained,
                    // completed ones included.
                    return inProgressTransfers.Count;
                }
            }
        }

        /// <summary>
        /// Set from the code passed with the native result callback.
        /// </summary>
        public CompletionCode DisconnectionReason { get; private set; }

        public string HomeDir
        {
            get
            {
                String result = null;
                lock (this)
                {
                    // Null whenever no context exists, that is before Connect and after a
                    // disconnect.
                    if (context != IntPtr.Zero)
                        result = DaldevelProtocolsHelper.StringFromNativeUtf8(
                            native.GetHomeDir(context));
                }

                return result;
            }
        }

        public string Host { get; set; }

        public bool IsShowingHiddenFiles
        {
            get => isShowingHiddenFiles;
            set
            {
                lock (this)
                {
                    isShowingHiddenFiles = value;
                    // Applied at once when connected; otherwise Connect applies the stored value
                    // after it succeeds.
                    if (context != IntPtr.Zero) native.SetShowHidden(context, (byte) (isShowingHiddenFiles ? 1 : 0));
                }
            }
        }

        public SecretString Password { get; set; }

        /// <summary>
        /// Defaults to 22 and is handed to native only when it asks for ID_VALUE_PORT.
        /// </summary>
        public int Port { get; set; }

        public string ProxyHost { get; set; }

        public SecretString ProxyPassword { get; set; }

        public int ProxyPort { get; set; }

        public ProxyResolveHint ProxyResolveHint { get; set; }

        public ProxyType ProxyType { get; set; }

        public string ProxyUser { get; set; }

        public string SshKeyData { get; set; }

        public SecretString SshKeyPassword { get; set; }

        public string SshKeyPath { get; set; }

        public ConnectionState State => state;

        public bool IsPauseTransferSupported { get; } = true;

        public uint TransferBufferSize { get; set; }

        public int TransferChannelCount => 1;

        public bool UseAgent { get; set; }

        public string User { get; set; }

        public Int16 VerboseLevel { get; set; }


        /// <summary>
        /// Linear search of a copy of the slot table. The table lock is released before a client
        /// lock is taken, so the two are never held in the opposite order to Connect.
        /// </summary>
        public static ScpClient InstanceFromContext(IntPtr context)
        {
            object[] snapshot;
            lock (instances)
            {
                snapshot = instances.ToArray();
            }

            var count = snapshot.Length;
            for (var i = 0; i < count; i++)
            {
                // Empty slots are skipped and each client's context is read under that client's
                // lock. Null comes back when no client matches.
                var client = (ScpClient) snapshot[i];
                if (client == null) continue;
                lock (client)
                {
                    if (client.context == context) return client;
                }
            }

            return null;
        }

        public void Abort(IntPtr transferId)
        {
            lock (this)
            {
                // Unknown tags and a missing context make this a no-op. The native handle mapped
                // to the tag, not the tag, goes to native.Abort.
                if (idTransferMap.TryGetValue(transferId, out var transfer))
                    if (context != IntPtr.Zero)
                        native.Abort(context, transfer);
            }
        }

        public void AbortAll()
        {
            lock (this)
            {
                var previousState = state;
                state = ConnectionState.Disconnecting;
                // IntPtr.Zero as the transfer asks native to abort all work on this context.
                if (context != IntPtr.Zero) native.Abort(context, IntPtr.Zero);
                // A disconnect callback on this thread can re-enter this lock and change the state
                // while native.Abort runs. If the state changed, the new state is kept; otherwise
                // the earlier state is restored.
                if (state == ConnectionState.Disconnecting) state = previousState;
            }
        }

        public CompletionCode Connect()
        {
            lock (this)
            {
                // Refuses a second connect while a context exists. Once a disconnect callback
                // clears the context, Connect may run again.
                if (context != IntPtr.Zero)
                    return CompletionCode.FAIL_ALREADY_CONNECTED;

                // Lock order is this client, then instances. A callback on another thread looking
                // up its handle waits on instances until the slot is filled below.
                lock (instances)
                {
                    // The current free slot index is the handle the native side will pass back
                    // with every callback for this context.
                    context = native.CreateContext((ushort) freeHandle, callback);
                    if (context == IntPtr.Zero)
                        return CompletionCode.FAIL_OUT_OF_MEMORY;

                    // Set on the context before native.Connect starts.
                    native.SetTransferBufferSize(context, TransferBufferSize);

                    var result = native.Connect(context);
                    // After a negative native code the context is released and the code is
                    // returned as a CompletionCode. The slot table is untouched, so freeHandle
                    // stays free for the next attempt.
                    if (result < 0)
                    {
                        native.Release(context);
                        context = IntPtr.Zero;
                        return (CompletionCode) result;
                    }

                    // Stays Connecting until CALLBACK_CONNECTED makes OnConnected set Connected.
                    state = ConnectionState.Connecting;
                    instances[freeHandle] = this;
                    handle = freeHandle;
                    // Example: with instances [null] and freeHandle 0, the first client fills slot
                    // 0. IndexOf(null) gives -1, so a null is appended and freeHandle becomes 1. A
                    // second client fills slot 1 and freeHandle becomes 2; once the first is
                    // released, freeHandle goes back to 0.
                    freeHandle = instances.IndexOf(null);
                    if (freeHandle < 0)
                    {
                        freeHandle = instances.Count;
                        instances.Add(null);
                    }

                    native.SetShowHidden(context, (byte) (isShowingHiddenFiles ? 1 : 0));
                }
            }

            return CompletionCode.SUCCESS;
        }

        /// <summary>
        /// Queues the source with item flag 1, then native.Copy takes the queued items and the
        /// destination. Returns the tag, or IntPtr.Zero when not connected or when native returns
        /// no handle.
        /// </summary>
        public IntPtr Copy(string remotePath, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
        {
            lock (this)
            {
                if (context != IntPtr.Zero)
                {
                    var s = DaldevelProtocolsHelper.NativeUtf8FromString(remotePath);
                    native.AddItem(context, s, 1);
                    // Each source string is freed as soon as AddItem returns; the destination is
                    // freed only after the operation call and its registration.
                    DaldevelProtocolsHelper.FreeNativeUtf8(s);

                    s = DaldevelProtocolsHelper.NativeUtf8FromString(remoteDestinationDirectoryPath);
                    var r = native.Copy(context, s, (byte)transferMode);
                    var id = AddProgressTransfer(r);
                    DaldevelProtocolsHelper.FreeNativeUtf8(s);
                    return id;
                }
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Queues every path first, so all of them go into one native operation with one tag. An
        /// empty array still starts the operation, with nothing queued by this call.
        /// </summary>
        public IntPtr Copy(string[] remotePaths, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
        {
            lock (this)
            {
                if (context != IntPtr.Zero)
                {
                    foreach (var remotePath in remotePaths)
                    {
                        var s = DaldevelProtocolsHelper.NativeUtf8FromString(remotePath);
                        native.AddItem(context, s, 1);
                        DaldevelProtocolsHelper.FreeNativeUtf8(s);
                    }

                    var value = DaldevelProtocolsHelper.NativeUtf8FromString(remoteDestinationDirectoryPath);
                    var transfer = native.Copy(context, value, (byte)transferMode);
                    var id = AddProgressTransfer(transfer);
                    DaldevelProtocolsHelper.FreeNativeUtf8(value);
                    return id;
                }
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Queues the path with flag 1; native.Delete takes no destination.
        /// </summary>
        public IntPtr Delete(string remotePath)
        {
            lock (this)
            {
                if (context != IntPtr.Zero)
                {
                    var pathItem = DaldevelProtocolsHelper.NativeUtf8FromString(remotePath);
                    native.AddItem(context, pathItem, 1);
                    DaldevelProtocolsHelper.FreeNativeUtf8(pathItem);
                    var transfer = native.Delete(context);
                    return AddProgressTransfer(transfer);
                }
            }

            return IntPtr.Zero;
        }

        public IntPtr Delete(string[] remotePaths)
        {
            lock (this)
            {
                if (context != IntPtr.Zero)
                {
                    foreach (var remotePath in remotePaths)
                    {
                        var pathItem = DaldevelProtocolsHelper.NativeUtf8FromString(remotePath);
                        native.AddItem(context, pathItem, 1);
                        DaldevelProtocolsHelper.FreeNativeUtf8(pathItem);
                    }

                    var transferHandle = native.Delete(context);

                    return AddProgressTransfer(transferHandle);
                }
            }

            return IntPtr.Zero;
        }

        public void Disconnect()
        {
            lock (this)
            {
                // Sets Disconnecting even without a context. Releasing the context and setting
                // Disconnected happen later in OnDisconnected, when native reports the disconnect.
                state = ConnectionState.Disconnecting;
                if (context != IntPtr.Zero)
                    native.Disconnect(context);
            }
        }

        /// <summary>
        /// Queues the remote path with flag 1 and passes the local destination to native.Get.
        /// </summary>
        public IntPtr Download(string remotePath, string destinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
        {
            lock (this)
            {
                if (context != IntPtr.Zero)
                {
                    var s = DaldevelProtocolsHelper.NativeUtf8FromString(remotePath);
                    native.AddItem(context, s, 1);
                    DaldevelProtocolsHelper.FreeNativeUtf8(s);
                    s = DaldevelProtocolsHelper.NativeUtf8FromString(destinationDirectoryPath);
                    var r = native.Get(context, s, (byte)transferMode);
                    var id = AddProgressTransfer(r);
                    DaldevelProtocolsHelper.FreeNativeUtf8(s);
                    return id;
                }
            }

            return IntPtr.Zero;
        }

        public IntPtr Download(string[] remotePaths, string destinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
        {
            lock (this)
            {
                if (context != IntPtr.Zero)
                {
                    foreach (var remotePath in remotePaths)
                    {
                        var s = DaldevelProtocolsHelper.NativeUtf8FromString(remotePath);
                        native.AddItem(context, s, 1);
                        DaldevelProtocolsHelper.FreeNativeUtf8(s);
                    }

                    var d = DaldevelProtocolsHelper.NativeUtf8FromString(destinationDirectoryPath);
                    var r = native.Get(context, d, (byte)transferMode);
                    var id = AddProgressTransfer(r);
                    DaldevelProtocolsHelper.FreeNativeUtf8(d);
                    return id;
                }
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Queues no items; only the command string goes to native, and the result is registered
        /// like a transfer.
        /// </summary>
        public IntPtr Execute(string command)
        {
            lock (this)
            {
                if (context != IntPtr.Zero)
                {
                    var pCommand = DaldevelProtocolsHelper.NativeUtf8FromString(command);
                    var transferHandle = native.Execute(context, pCommand);
                    var transferId = AddProgressTransfer(transferHandle);
                    DaldevelProtocolsHelper.FreeNativeUtf8(pCommand);
                    return transferId;
                }
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Linear search by tag that removes and returns only the matching result, or null when no
        /// queued result has this tag. The progress record is dropped only if the tag is still
        /// mapped.
        /// </summary>
        public IDaldevelProtocolsResult GetCompletedTransfer(IntPtr transferId)
        {
            lock (this)
            {
                var count = completedTransfers.Count;
                for (var i = 0; i < count; i++)
                {
                    var transfer = (ScpResult) completedTransfers[i];

                    if (transfer.Id == transferId)
                    {
                        completedTransfers.RemoveAt(i);
                        if (idTransferMap.TryGetValue(transferId, out var nativeId))
                        {
                            inProgressTransfers.Remove(nativeId);
                            if (!transfer.IsResumable) idTransferMap.Remove(transferId);
                        }

                        return transfer;
                    }
                }
            }

            return null;
        }

        public IDaldevelProtocolsResult[] GetCompletedTransfers()
        {
            // Goes through the draining property, so this also empties the queue.
            var results = CompletedTransfers;
            if (results != null)
                return results.OfType<IDaldevelProtocolsResult>().ToArray();
            return new IDaldevelProtocolsResult[0];
        }

        /// <summary>
        /// Passes the path straight to native.QueryList without queuing items.
        /// </summary>
        public IntPtr List(string path)
        {
            lock (this)
            {
                if (context != IntPtr.Zero)
                {
                    var p = DaldevelProtocolsHelper.NativeUtf8FromString(path);
                    var r = native.QueryList(context, p);
                    var id = AddProgressTransfer(r);
                    DaldevelProtocolsHelper.FreeNativeUtf8(p);
                    return id;
                }
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Same pattern as Copy, with native.Move taking the queued sources and the destination.
        /// </summary>
        public IntPtr Move(string remotePath, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
        {
            lock (this)
            {
                if (context != IntPtr.Zero)
                {
                    var src = DaldevelProtocolsHelper.NativeUtf8FromString(remotePath);
                    native.AddItem(context, src, 1);
                    DaldevelProtocolsHelper.FreeNativeUtf8(src);

                    var dst = DaldevelProtocolsHelper.NativeUtf8FromString(remoteDestinationDirectoryPath);
                    var transfer = native.Move(context, dst, (byte)transferMode);
                    var id = AddProgressTransfer(transfer);
                    DaldevelProtocolsHelper.FreeNativeUtf8(dst);

                    return id;
                }
            }

            return IntPtr.Zero;
        }

        public IntPtr Move(string[] remotePaths, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
        {
            lock (this)
            {
                if (context != IntPtr.Zero)
                {
                    foreach (var remotePath in remotePaths)
                    {
                        var src = DaldevelProtocolsHelper.NativeUtf8FromString(remotePath);
                        native.AddItem(context, src, 1);
                        DaldevelProtocolsHelper.FreeNativeUtf8(src);
                    }

                    var dst = DaldevelProtocolsHelper.NativeUtf8FromString(remoteDestinationDirectoryPath);
                    var transfer = native.Move(context, dst, (byte)transferMode);
                    var id = AddProgressTransfer(transfer);
                    DaldevelProtocolsHelper.FreeNativeUtf8(dst);

                    return id;
                }
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Passes the path directly to native.NewDir; no items are queued.
        /// </summary>
        public IntPtr NewDir(string path)
        {
            lock (this)
            {
                if (context != IntPtr.Zero)
                {
                    var s = DaldevelProtocolsHelper.NativeUtf8FromString(path);
                    var r = native.NewDir(context, s);
                    var id = AddProgressTransfer(r);
                    DaldevelProtocolsHelper.FreeNativeUtf8(s);
                    return id;
                }
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Acts on the tag's latest native handle; an unknown tag or a missing context does
        /// nothing.
        /// </summary>
        public void PauseTransfer(IntPtr transferId)
        {
            lock (this)
            {
                if (context != IntPtr.Zero && idTransferMap.TryGetValue(transferId, out var nativeId))
                {
                    native.PauseTransfer(context, nativeId);
                }
            }
        }

        /// <summary>
        /// Returns the same TransferProgress object that OnProgress and OnTransferCompleted update,
        /// so the caller sees later changes. Null if the tag is unmapped or its record has been
        /// drained.
        /// </summary>
        public ITransferProgress PeekTransferProgress(IntPtr transferId)
        {
            lock (this)
            {
                if (idTransferMap.TryGetValue(transferId, out var transfer) &&
                    inProgressTransfers.TryGetValue(transfer, out var progress))
                    return progress;
            }

            return null;
        }

        /// <summary>
        /// Both names go directly to native.Rename without queued items, and both strings are freed
        /// after registration.
        /// </summary>
        public IntPtr Rename(string path, string newName, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
        {
            lock (this)
            {
                if (context != IntPtr.Zero)
                {
                    var oldPath = DaldevelProtocolsHelper.NativeUtf8FromString(path);
                    var newPath = DaldevelProtocolsHelper.NativeUtf8FromString(newName);
                    var transfer = native.Rename(context, oldPath, newPath, (byte)transferMode);
                    var id = AddProgressTransfer(transfer);
                    DaldevelProtocolsHelper.FreeNativeUtf8(oldPath);
                    DaldevelProtocolsHelper.FreeNativeUtf8(newPath);
                    return id;
                }
            }

            return IntPtr.Zero;
        }

        public IntPtr Resume(IntPtr transferId, string[] overwritePaths)
        {
            lock (this)
            {
                if (context != IntPtr.Zero && idTransferMap.TryGetValue(transferId, out var transfer))
                {
                    // The item flag is chosen from the transfer's type. An upload queues the
                    // paths with flag 0, which is the flag the upload methods use. Every other
                    // type uses flag 1, the flag the remote-path operations use.
                    var type = (byte) (TransferNativeAPI.GetTransferType(transfer) == (short)ResultType.Upload
                        ? 0
                        : 1);
                    foreach (var overwritePath in overwritePaths)
                    {
                        var pathItem = DaldevelProtocolsHelper.NativeUtf8FromString(overwritePath);
                        native.AddItem(context, pathItem, type);
                        DaldevelProtocolsHelper.FreeNativeUtf8(pathItem);
                    }

                    // Mode 0 after queuing the listed paths; an empty array queues nothing. The
                    // new native handle gets a fresh progress record and becomes the tag's
                    // mapping.
                    transfer = native.Resume(context, transfer, 0);
                    transferId = AddProgressTransfer(transfer);

                    return transferId;
                }
            }

            return IntPtr.Zero;
        }

        public IntPtr ResumeOverwriteAll(IntPtr transferId)
        {
            lock (this)
            {
                if (context != IntPtr.Zero && idTransferMap.TryGetValue(transferId, out var transfer))
                {
                    // Same lookup as Resume, but with mode 1 and no queued paths.
                    transfer = native.Resume(context, transfer, 1);
                    transferId = AddProgressTransfer(transfer);

                    return transferId;
                }
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Like the other resume methods, this one checks for a live context before calling
        /// native code.
        /// </summary>
        public IntPtr ResumeSkipAll(IntPtr transferId)
        {
            lock (this)
            {
                if (context != IntPtr.Zero && idTransferMap.TryGetValue(transferId, out var transfer))
                {
                    transfer = native.Resume(context, transfer, 0);
                    transferId = AddProgressTransfer(transfer);

                    return transferId;
                }
            }

            return IntPtr.Zero;
        }

        public void UnpauseTransfer(IntPtr transferId)
        {
            lock (this)
            {
                if (context != IntPtr.Zero && idTransferMap.TryGetValue(transferId, out var nativeId))
                {
                    native.UnpauseTransfer(context, nativeId);
                }
            }
        }

        public IntPtr Upload(string path, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
        {
            lock (this)
            {
                if (context != IntPtr.Zero)
                {
                    var pathItem = DaldevelProtocolsHelper.NativeUtf8FromString(path);
                    native.AddItem(context, pathItem, 0);
                    DaldevelProtocolsHelper.FreeNativeUtf8(pathItem);

                    var remotePath = DaldevelProtocolsHelper.NativeUtf8FromString(remoteDestinationDirectoryPath);
                    var transfer = native.Put(context, remotePath, (byte)transferMode);
                    var transferId = AddProgressTransfer(transfer);
                    DaldevelProtocolsHelper.FreeNativeUtf8(remotePath);
                    return transferId;
                }
            }

            return IntPtr.Zero;
        }

        public IntPtr Upload(string[] paths, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
        {
            lock (this)
            {
                if (context != IntPtr.Zero)
                {
                    foreach (var path in paths)
                    {
                        var pathItem = DaldevelProtocolsHelper.NativeUtf8FromString(path);
                        native.AddItem(context, pathItem, 0);
                        DaldevelProtocolsHelper.FreeNativeUtf8(pathItem);
                    }

                    var remotePath = DaldevelProtocolsHelper.NativeUtf8FromString(remoteDestinationDirectoryPath);
                    var transfer = native.Put(context, remotePath, (byte)transferMode);
                    var transferId = AddProgressTransfer(transfer);
                    DaldevelProtocolsHelper.FreeNativeUtf8(remotePath);

                    return transferId;
                }
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Runs on whatever thread the native library calls from. The locked read of the slot waits
        /// while Connect or ReleaseContext holds the table. Unrecognised method ids and the void
        /// handlers return 0.
        /// </summary>
        private static long OnCallbackFromNative(ushort handle, ushort method, long p)
        {
            var client = (ScpClient) instances[handle];

            lock (instances)
            {
                client = (ScpClient) instances[handle];
            }

            try
            {
                switch ((MethodId) method)
                {
                    case MethodId.CALLBACK_CONNECTED:
                        client.OnConnected();
                        break;
                    case MethodId.CALLBACK_DISCONNECTED:
                        client.OnDisconnected();
                        break;
                    case MethodId.CALLBACK_NEED_STRING:
                        // The pointer is returned as a long; native hands it back later through
                        // CALLBACK_RELEASE_STRING.
                        return (long) client.OnNeedString((ushort) p);
                    case MethodId.CALLBACK_NEED_VALUE:
                        return client.OnNeedValue((ushort) p);
                    case MethodId.CALLBACK_RELEASE_STRING:
                        client.OnReleaseString((IntPtr) p);
                        break;
                    case MethodId.CALLBACK_RESULT:
                        client.DisconnectionReason = (CompletionCode) (int) p;
                        break;
                    case MethodId.CALLBACK_FILE_EXISTS:
                        return client.OnFileExists((IntPtr) p);
                    case MethodId.CALLBACK_PROGRESS_2:
                        // p points to a native struct, which is copied into a managed
                        // CallbackArgsProgress2 before use.
                        var prog = (CallbackArgsProgress2) Marshal.PtrToStructure((IntPtr) p,
                            typeof(CallbackArgsProgress2));
                        client.OnProgress(prog.Transfer, prog.Progress, prog.Size, prog.Index);
                        break;
                    case MethodId.CALLBACK_SSL_CERTIFICATE_VERIFY:
                        var sslCertificateVerifyArgs =
                            (CallbackArgsSslCertificateVerify) Marshal.PtrToStructure((IntPtr) p,
                                typeof(CallbackArgsSslCertificateVerify));
                        return client.OnSslCertificateVerify(sslCertificateVerifyArgs.Reason,
                            sslCertificateVerifyArgs.CertificateDer, (int) sslCertificateVerifyArgs.Size);
                    case MethodId.CALLBACK_SSH_SERVER_AUTHENTICATION:
                        var sshServerAuthenticationArgs =
                            (CallbackArgsSshServerAuthentication) Marshal.PtrToStructure((IntPtr) p,
                                typeof(CallbackArgsSshServerAuthentication));
                        return client.OnSshServerAuthentication(sshServerAuthenticationArgs.Code,
                            sshServerAuthenticationArgs.FingerPrint);
                    case MethodId.CALLBACK_TRANSFER_COMPLETED:
                        client.OnTransferCompleted((IntPtr) p);
                        break;
                    case MethodId.CALLBACK_LOG:
                        var logArgs = (CallbackArgsLog) Marshal.PtrToStructure((IntPtr) p, typeof(CallbackArgsLog));
                        client.OnLog(logArgs.Type, logArgs.Text);
                        break;
                }
            }
            catch (Exception e)
            {
                // A handler's exception is stored (only the first) and the native side receives 0
                // instead of an answer.
                client.RecordCallbackException(e);
            }

            return 0;
        }

        /// <summary>
        /// Runs on a pool thread queued by OnDisconnected; info is the (context, handle) pair
        /// captured there.
        /// </summary>
        private void ReleaseContext(object info)
        {
            var released = (Tuple<IntPtr, int>) info;
            native.Release(released.Item1);
            lock (instances)
            {
                var index = released.Item2;
                // The slot stays taken until this point, so no new Connect can take this handle
                // while its context is being released. freeHandle then becomes the first empty
                // slot, for example 0 if slot 0 was just freed.
                instances[index] = null;
                freeHandle = instances.IndexOf(null);
            }
        }

        /// <summary>
        /// Called by every operation while this client's lock is held. A zero handle registers
        /// nothing and yields IntPtr.Zero. Dictionary.Add throws if the same native handle is
        /// already registered.
        /// </summary>
        private IntPtr AddProgressTransfer(IntPtr transfer)
        {
            if (transfer != IntPtr.Zero)
            {
                inProgressTransfers.Add(transfer, new TransferProgress());
                var id = TransferNativeAPI.GetTransferTag(transfer);
                // The id map keeps the latest handle registered for a tag, so a resumed
                // transfer maps to the new handle that resuming produces.
                idTransferMap[id] = transfer;

                return id;
            }

            return IntPtr.Zero;
        }

        private void OnConnected()
        {
            // Raised on the callback thread with null event args and without taking this client's
            // lock.
            state = ConnectionState.Connected;
            if (Connected != null) Connected(this, null);
        }

        private void OnDisconnected()
        {
            lock (this)
            {
                // The tuple captures context and handle before they are cleared, so the release
                // acts on this context even if Connect runs again right away.
                ThreadPool.QueueUserWorkItem(ReleaseContext, Tuple.Create(context, handle));
                context = IntPtr.Zero;
                state = ConnectionState.Disconnected;
            }

            // Raised after the lock is released.
            if (Disconnected != null) Disconnected(this, null);
        }

        private UInt16 OnFileExists(IntPtr utf8FileName)
        {
            if (FileExist != null)
            {
                var s = DaldevelProtocolsHelper.StringFromNativeUtf8(utf8FileName);
                return (UInt16) FileExist(this, s);
            }

            // With no FileExist handler, every existing file is skipped.
            return (UInt16) FileExistsResponse.FILE_EXISTS_SKIP;
        }

        private void OnLog(UInt16 logType, IntPtr utf8Text)
        {
            if (Log != null) Log(this, (LogType) logType, DaldevelProtocolsHelper.StringFromNativeUtf8(utf8Text));
        }

        /// <summary>
        /// Strings go back as native UTF-8 pointers, which OnReleaseString frees later; unknown ids
        /// give IntPtr.Zero.
        /// </summary>
        private IntPtr OnNeedString(ushort stringId)
        {
            switch ((StringId) stringId)
            {
                case StringId.ID_STRING_HOST:
                    return DaldevelProtocolsHelper.NativeUtf8FromString(Host);
                case StringId.ID_STRING_USER:
                    return DaldevelProtocolsHelper.NativeUtf8FromString(User);
                case StringId.ID_STRING_PASSWORD:
                    var p = Password;
                    // The property wins. The NeedPassword event is asked only when the property is
                    // null, each time native requests the string; the proxy and key passwords
                    // below follow the same rule.
                    if (p == null && NeedPassword != null) p = NeedPassword(this);
                    return p.GetUtf8();
                case StringId.ID_STRING_PROXY_HOST:
                    return DaldevelProtocolsHelper.NativeUtf8FromString(ProxyHost);
                case StringId.ID_STRING_PROXY_USER:
                    return DaldevelProtocolsHelper.NativeUtf8FromString(ProxyUser);
                case StringId.ID_STRING_PROXY_PASSWORD:
                    var pp = ProxyPassword;
                    if (pp == null && NeedProxyPassword != null) pp = NeedProxyPassword(this);
                    return pp.GetUtf8();
                case StringId.ID_STRING_SSH_KEY_TEXT:
                    return DaldevelProtocolsHelper.NativeUtf8FromString(SshKeyData);
                case StringId.ID_STRING_SSH_KEY_PATH:
                    return DaldevelProtocolsHelper.NativeUtf8FromString(SshKeyPath);
                case StringId.ID_STRING_SSH_KEY_PASSWORD:
                    var kp = SshKeyPassword;
                    if (kp == null && NeedKeyPassword != null) kp = NeedKeyPassword(this);
                    return kp.GetUtf8();
                case StringId.ID_STRING_SSH_KNOWNHOSTS_PATH:
                    return DaldevelProtocolsHelper.NativeUtf8FromString(DaldevelProtocols.SshKnownHostsPath);
                case StringId.ID_STRING_SSL_CERTIFICATE_KNOWNHOSTS_PATH:
                    return DaldevelProtocolsHelper.NativeUtf8FromString(
                        DaldevelProtocols.SslCertificateKnownHostsPath);
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Booleans become 1 or 0, enums become their integer values, and unknown ids give 0.
        /// </summary>
        private Int64 OnNeedValue(ushort valueId)
        {
            switch ((ValueId) valueId)
            {
                case ValueId.ID_VALUE_PORT:
                    return Port;
                case ValueId.ID_VALUE_USE_AGENT:
                    return UseAgent ? 1 : 0;
                case ValueId.ID_VALUE_PROXY_PORT:
                    return ProxyPort;
                case ValueId.ID_VALUE_PROXY_TYPE:
                    return (int) ProxyType;
                case ValueId.ID_VALUE_PROXY_RESOLVE_HINT:
                    return (int) ProxyResolveHint;
                case ValueId.ID_VALUE_VERBOSE_LEVEL:
                    return VerboseLevel;
            }

            return 0;
        }

        private void OnProgress(IntPtr transfer, UInt64 progress, UInt64 size, UInt16 index)
        {
            lock (this)
            {
                // Only registered handles are updated, with the ulong values cast to long.
                if (inProgressTransfers.TryGetValue(transfer, out var transferProgress))
                {
                    transferProgress.Progress = (long) progress;
                    transferProgress.Size = (long) size;
                }
            }

            // Raised outside the lock, with the tag rather than the native handle.
            if (Progress != null) Progress.Invoke(this, TransferNativeAPI.GetTransferTag(transfer), progress, size);
        }

        private void OnReleaseString(IntPtr str)
        {
            // Frees with FreeHGlobal the pointers that OnNeedString handed to native.
            Marshal.FreeHGlobal(str);
        }

        /// <summary>
        /// After the first decision, the fingerprint is pinned for the life of this client. A later
        /// connection with the same fingerprint is accepted once without asking again, and any
        /// other fingerprint aborts. The fingerprint is pinned only when the handler does not abort.
        /// </summary>
        private short OnSshServerAuthentication(UInt16 code, IntPtr utf8FingerPrint)
        {
            lock (this)
            {
                // The handler below runs while this client's lock is held.
                var fingerPrint = DaldevelProtocolsHelper.StringFromNativeUtf8(utf8FingerPrint);
                if (sshFingerPrint != null)
                {
                    if (string.Compare(fingerPrint, sshFingerPrint) != 0)
                        return (short) SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ABORT;
                    return (short) SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ONE_TIME;
                }

                if (SshServerAuthentication != null)
                {
                    var r = SshServerAuthentication(
                        this,
                        (SshServerAuthenticationCode) code,
                        fingerPrint
                    );
                    // Any answer other than abort pins the fingerprint, a one-time answer
                    // included.
                    if (r != SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ABORT)
                        sshFingerPrint = fingerPrint;
                    return (short) r;
                }
            }

            return (short) SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ABORT;
        }

        /// <summary>
        /// Copies certificateSize bytes of DER data into a managed array to build the certificate.
        /// With a pinned hash, a matching certificate gets ONE_TIME and any other gets ABORT,
        /// without asking. Otherwise the handler decides, and only a ONE_TIME answer pins the hash.
        /// Without a handler the answer is ABORT.
        /// </summary>
        private Int64 OnSslCertificateVerify(UInt16 reason, IntPtr certificateDer, int certificateSize)
        {
            lock (this)
            {
                var certificateArray = new byte[certificateSize];
                Marshal.Copy(certificateDer, certificateArray, 0, certificateSize);
                var certificate = new X509Certificate(certificateArray);

                if (sslCertificateHash != null)
                {
                    if (string.Compare(certificate.GetCertHashString(), sslCertificateHash) == 0)
                        return (short) SslCertificateVerifyResponse.SSL_CERTIFICATE_ONE_TIME;
                    return (short) SslCertificateVerifyResponse.SSL_CERTIFICATE_ABORT;
                }

                if (SslCertificateVerify != null)
                {
                    var r = SslCertificateVerify(
                        this,
                        (SslCertificateVerifyCode) reason,
                        certificate
                    );
                    if (r == SslCertificateVerifyResponse.SSL_CERTIFICATE_ONE_TIME)
                        sslCertificateHash = certificate.GetCertHashString();
                    return (short) r;
                }
            }

            return (short) SslCertificateVerifyResponse.SSL_CERTIFICATE_ABORT;
        }

        private void OnTransferCompleted(IntPtr transfer)
        {
            lock (this)
            {
                // An unregistered handle still gets a queued result. Only registered handles are
                // marked Completed and read their final size and progress from native.
                if (inProgressTransfers.TryGetValue(transfer, out var transferProgress))
                {
                    transferProgress.Completed = true;
                    transferProgress.Size = TransferNativeAPI.GetTransferSize(transfer);
                    transferProgress.Progress = TransferNativeAPI.GetTransferProgress(transfer);
                }

                // Built last: the result releases a transfer that cannot be resumed.
                var result = new ScpResult(transfer, native);
                completedTransfers.Add(result);
            }

            // Raised after the result is queued and the lock released, so a handler that drains
            // the queue finds the result there.
            if (Completed != null) Completed(this, null);
        }

        private void RecordCallbackException(Exception e)
        {
            // Later exceptions are dropped; the first one is kept.
            if (callbackException == null) callbackException = e;
        }

        #region Events

        public event EventHandler Connected;

        public event EventHandler Disconnected;

        public event EventHandler Completed;

        /// <summary>
        /// Handlers receive the tag, progress and size.
        /// </summary>
        public event MultiProgressEventHandler Progress;

        public event FileExistsEventHandler FileExist;

        public event LogEventHandler Log;

        public event NeedSecretStringHandler NeedKeyPassword;

        public event NeedSecretStringHandler NeedPassword;

        public event NeedSecretStringHandler NeedProxyPassword;

        public event SshServerAuthenticationHandler SshServerAuthentication;

        public event SslCertificateVerifyHandler SslCertificateVerify;

        #endregion

        /// <summary>
        /// Progress record per native handle. The object is updated in place and handed out as is
        /// by PeekTransferProgress.
        /// </summary>
        public class TransferProgress : ITransferProgress
        {
            public bool Completed { get; set; }
            public long Progress { get; set; }
            public long Size { get; set; }
        }
    }
}
