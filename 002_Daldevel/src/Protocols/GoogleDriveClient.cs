/*
 * Wraps a native Google Drive transfer library in a managed client. Each public operation turns
 * its strings into native UTF-8, queues items on the native context, starts a native transfer and
 * registers it, so callers can follow it by its tag. The native side calls back through one static
 * delegate that carries a slot number. The static instances table maps that number back to the
 * client, which then answers requests for settings, records progress and completion, and raises
 * the public events. Results collect in a list until the caller drains them. A reported
 * disconnection releases the context on a thread-pool thread and frees the slot.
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
        /// Instance methods lock on the client object itself. Connect also takes the static
        /// instances lock, always after the instance lock. Callbacks arrive on whatever thread the
        /// native library uses. Most of them take the instance lock only while they touch shared
        /// state, and raise events outside it.
        /// </summary>
        public class GoogleDriveClient : IBaseDaldevelProtocolsClient
        {
            /// <summary>
            /// Holds the one delegate handed to every native context. Keeping it in a static field
            /// keeps it reachable for as long as the class is loaded, so the function pointer held
            /// by native code stays valid.
            /// </summary>
            static private CallbackFromNative callback;
            /// <summary>
            /// The slot in instances that the next Connect will take. It is passed to CreateContext
            /// as the ushort handle that native callbacks send back.
            /// </summary>
            static private int freeHandle;
            /// <summary>
            /// A slot table indexed by the handle that native callbacks carry. A null entry is a
            /// free slot. Connect and ReleaseContext keep at least one null slot where freeHandle
            /// points.
            /// </summary>
            static private ArrayList instances;

            /// <summary>
            /// Managed byte arrays pinned for a running transfer, keyed by their pinned address. An
            /// entry is freed and removed when a completed transfer reports the same address as its
            /// buffer.
            /// </summary>
            private readonly Dictionary<IntPtr, GCHandle> bufferHandles;
            /// <summary>
            /// GoogleDriveResult objects in the order their transfers completed. They wait here
            /// until CompletedTransfers or GetCompletedTransfer removes them.
            /// </summary>
            private readonly ArrayList completedTransfers;
            /// <summary>
            /// Progress records keyed by native transfer handle. An entry stays after completion,
            /// marked Completed, until its result is collected, so CurrentTransfers also counts
            /// finished transfers that are not yet collected.
            /// </summary>
            private readonly Dictionary<IntPtr, TransferProgress> inProgressTransfers;
            /// <summary>
            /// Maps the tag returned to callers to the native transfer handle. Entries for
            /// resumable results survive collection, so the resume methods can still find the
            /// paused handle.
            /// </summary>
            private readonly Dictionary<IntPtr, IntPtr> idTransferMap;

            /// <summary>
            /// Proxy password obtained from the NeedProxyPassword event. It is reused for later
            /// requests and cleared in OnDisconnected.
            /// </summary>
            private SecretString cachedProxyPassword;
            /// <summary>
            /// SSH key password obtained from the NeedKeyPassword event. It is reused for later
            /// requests and cleared in OnDisconnected.
            /// </summary>
            private SecretString cachedSshKeyPassword;
            /// <summary>
            /// The first exception caught while dispatching a native callback.
            /// RecordCallbackException ignores any later ones.
            /// </summary>
            private Exception callbackException;
            /// <summary>
            /// The native context pointer. Zero means no connection exists. Connect sets it and
            /// OnDisconnected clears it. Every operation checks it under the instance lock.
            /// </summary>
            private IntPtr context;
            /// <summary>
            /// The slot in instances this client holds while connected. OnDisconnected passes it to
            /// ReleaseContext so the slot can be freed.
            /// </summary>
            private int handle;
            /// <summary>
            /// The last completion code sent with CALLBACK_RESULT. DisconnectionReason exposes it.
            /// </summary>
            private CompletionCode result;
            /// <summary>
            /// Fingerprint saved after the SSH handler's first non-abort answer. Later server
            /// checks are compared against it without asking the handler.
            /// </summary>
            private string sshFingerPrint;
            /// <summary>
            /// Certificate hash saved after the handler answered SSL_CERTIFICATE_ONE_TIME. Later
            /// checks compare against it without asking the handler.
            /// </summary>
            private string sslCertificateHash;
            private ConnectionState state;
            /// <summary>
            /// Defaults to 5. The property setter keeps it between 1 and 100.
            /// </summary>
            private short transferChannelCount;

            /// <summary>
            /// Slot 0 starts out null and freeHandle starts at 0, so the first Connect takes slot
            /// 0.
            /// </summary>
            static GoogleDriveClient()
            {
                instances = new ArrayList();
                freeHandle = 0;
                instances.Add(null);

                // The method-group conversion runs once, so every context shares the same delegate
                // instance.
                callback = OnCallbackFromNative;
            }

            public GoogleDriveClient()
            {
                completedTransfers = new ArrayList();
                bufferHandles = new Dictionary<IntPtr, GCHandle>();
                inProgressTransfers = new Dictionary<IntPtr, TransferProgress>();
                idTransferMap = new Dictionary<IntPtr, IntPtr>();

                // Context starts as IntPtr.Zero by default, which matches this state.
                state = ConnectionState.Disconnected;

                transferChannelCount = 5;
            }

            // Progress event definition:
            //	(sender, tag, progress, size)
            public event MultiProgressEventHandler Progress;

            /// <summary>
            /// Raised from OnTransferCompleted only when the completed list was empty before the
            /// new result arrived.
            /// </summary>
            public event EventHandler Completed;
            /// <summary>
            /// Raised on the native callback thread when CALLBACK_CONNECTED arrives, after State
            /// becomes Connected.
            /// </summary>
            public event EventHandler Connected;
            /// <summary>
            /// Raised after the context has been cleared and its release queued, outside the
            /// instance lock.
            /// </summary>
            public event EventHandler Disconnected;
            /// <summary>
            /// The handler's answer is cast to ushort and returned to native code. Without a
            /// handler the answer is FILE_EXISTS_SKIP.
            /// </summary>
            public event FileExistsEventHandler FileExist;
            /// <summary>
            /// Raised only when a handler is attached. The native text is not decoded otherwise.
            /// </summary>
            public event LogEventHandler Log;
            /// <summary>
            /// Asked only when both SshKeyPassword and the cached key password are null. Its answer
            /// is cached until disconnection.
            /// </summary>
            public event NeedSecretStringHandler NeedKeyPassword;
            /// <summary>
            /// Asked only when both ProxyPassword and the cached proxy password are null. Its
            /// answer is cached until disconnection.
            /// </summary>
            public event NeedSecretStringHandler NeedProxyPassword;
            /// <summary>
            /// Consulted only until one fingerprint has been accepted on this client.
            /// </summary>
            public event SshServerAuthenticationHandler SshServerAuthentication;
            /// <summary>
            /// Consulted only until a certificate has been accepted with SSL_CERTIFICATE_ONE_TIME.
            /// </summary>
            public event SslCertificateVerifyHandler SslCertificateVerify;

            /// <summary>
            /// These Auth_ values are read only when native code asks for the matching string id in
            /// OnNeedString, not when they are set.
            /// </summary>
            public string Auth_AuthCode { get; set; }
            public string Auth_ClientId { get; set; }
            public string Auth_ClientSecret { get; set; }
            public string Auth_CodeVerifier { get; set; }
            public string Auth_RedirectUri { get; set; }
            public string Auth_RefreshToken { get; set; }


            /// <summary>
            /// Counts results that are waiting to be collected, read under the instance lock.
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
            /// Reading this property drains the completed list. Each call returns only results that
            /// arrived since the last drain.
            /// </summary>
            public GoogleDriveResult[] CompletedTransfers
            {
                get
                {
                    lock (this)
                    {
                        int count = completedTransfers.Count;
                        GoogleDriveResult[] results = new GoogleDriveResult[count];

                        // For example, with three waiting results where one is resumable, all
                        // three progress entries are dropped. Only the two non-resumable tags
                        // leave idTransferMap, and the resumable tag can still be passed to
                        // Resume.
                        for (int idx = 0; idx < count; idx++)
                        {
                            GoogleDriveResult result = (GoogleDriveResult)completedTransfers[idx];
                            results[idx] = result;

                            // Drops the progress record, so PeekTransferProgress returns null for
                            // this tag from now on.
                            if (idTransferMap.TryGetValue(result.Id, out IntPtr transferHandle))
                            {
                                inProgressTransfers.Remove(transferHandle);
                            }

                            // A resumable result keeps its tag mapping so ResumeOverwriteAll,
                            // ResumeSkipAll and Resume can still look up the native handle.
                            if (!result.IsResumable)
                            {
                                idTransferMap.Remove(result.Id);
                            }
                        }

                        // OnTransferCompleted adds under the same lock, so the first count entries
                        // are exactly the ones copied above.
                        completedTransfers.RemoveRange(0, count);

                        return results;
                    }
                }
            }

            /// <summary>
            /// Returns IntPtr.Zero while not connected. A nonzero value can be matched by
            /// InstanceFromContext.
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
            /// Counts every tracked handle, including completed transfers whose results have not
            /// been collected yet.
            /// </summary>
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

            // Reason for the disconnection.
            public CompletionCode DisconnectionReason
            {
                // Read without the lock. It holds whatever code CALLBACK_RESULT reported last, not
                // only a code sent at disconnection.
                get
                {
                    return result;
                }
            }

            // The root directory of the cloud drive.
            // The HomeDir is always equal to "root"
            public string HomeDir
            {
                get
                {
                    return "root";
                }
            }

            public string Host { get; set; }
            /// <summary>
            /// IsAndroidConflictDetectionMode and IsIncludeTeamDrives are read only inside Connect
            /// and passed to CreateContext. To change team-drive inclusion afterwards, use
            /// ChangeIncludeTeamDrivesTo.
            /// </summary>
            public bool IsAndroidConflictDetectionMode { get; set; }
            public bool IsIncludeTeamDrives { get; set; }
            /// <summary>
            /// Inverted when native code asks for ID_VALUE_NO_COMMAND_REPLY_LOG: true is answered
            /// as 0.
            /// </summary>
            public bool IsCommandReplyLogEnabled { get; set; }

            /// <summary>
            /// The proxy settings are answered only on request, through OnNeedString and
            /// OnNeedValue.
            /// </summary>
            public string ProxyHost { get; set; }
            /// <summary>
            /// When set, this password is used ahead of the cached value and the NeedProxyPassword
            /// event.
            /// </summary>
            public SecretString ProxyPassword { get; set; }
            public int ProxyPort { get; set; }
            public ProxyResolveHint ProxyResolveHint { get; set; }
            public ProxyType ProxyType { get; set; }
            public string ProxyUser { get; set; }

            /// <summary>
            /// SshKeyData, SshKeyPassword and SshKeyPath answer the PROXY_SSH_KEY string ids. A set
            /// SshKeyPassword is used ahead of the cached value and the event.
            /// </summary>
            public string SshKeyData { get; set; }
            public SecretString SshKeyPassword { get; set; }
            public string SshKeyPath { get; set; }

            /// <summary>
            /// Read without the lock. Callbacks may change it at any time.
            /// </summary>
            public ConnectionState State
            {
                get
                {
                    return state;
                }
            }
            public int TransferChannelCount
            {
                get { return transferChannelCount; }
                // Clamps the value to between 1 and 100. For example, -5 or 0 becomes 1, 50 stays
                // 50, and 250 becomes 100.
                set
                {
                    if (value > 1)
                    {
                        if (value < 100)
                        {
                            transferChannelCount = (short)value;
                        }
                        else
                        {
                            transferChannelCount = 100;
                        }
                    }
                    else
                    {
                        transferChannelCount = 1;
                    }
                }
            }
            /// <summary>
            /// Answered as 1 or 0 for ID_VALUE_USE_AGENT.
            /// </summary>
            public bool UseAgent { get; set; }
            public string User { get; set; }
            /// <summary>
            /// Returned unchanged for ID_VALUE_VERBOSE_LEVEL.
            /// </summary>
            public short VerboseLevel { get; set; }

            /// <summary>
            /// Finds the connected client that owns a native context. Returns the first match or
            /// null. Passing IntPtr.Zero matches the first registered client whose context is zero.
            /// </summary>
            static public GoogleDriveClient InstanceFromContext(IntPtr context)
            {
                object[] snapshot;

                lock (instances)
                {
                    // Copies the table so the instances lock is released before any per-client
                    // lock is taken. That way the two locks are never held together in the order
                    // opposite to Connect.
                    snapshot = instances.ToArray();
                }

                for (int idx = 0, count = snapshot.Length; idx < count; idx++)
                {
                    GoogleDriveClient instance = (GoogleDriveClient)snapshot[idx];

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
            /// Requests abortion of a transfer.
            /// </summary>
            /// <param name="transferId">Transfer ID</param>
            public void Abort(IntPtr transferId)
            {
                lock (this)
                {
                    // An unknown tag, or a client with no context, makes this a no-op.
                    if (idTransferMap.TryGetValue(transferId, out IntPtr transfer) && context != IntPtr.Zero)
                    {
                        GoogleDriveNativeAPI.Abort(context, transfer);
                    }
                }
            }

            /// <summary>
            /// Requests abortion of all transfers.
            /// </summary>
            public void AbortAll()
            {
                lock (this)
                {
                    ConnectionState previousState = state;
                    // While the native abort runs, state reads Disconnecting. Callbacks delivered
                    // during the call see this value.
                    state = ConnectionState.Disconnecting;

                    if (context != IntPtr.Zero)
                    {
                        // A zero transfer handle asks the native side to abort every transfer on
                        // the context.
                        GoogleDriveNativeAPI.Abort(context, IntPtr.Zero);
                    }

                    // The earlier state comes back only if nothing changed state during the abort.
                    // If OnDisconnected ran meanwhile, its Disconnected state is kept.
                    if (state == ConnectionState.Disconnecting)
                    {
                        state = previousState;
                    }
                }
            }

            /// <summary>
            /// Changes the IncludeTeamDrives value for the current session.
            /// </summary>
            /// <param name="includeTeamDrives"></param>
            /// <returns>Success of the operation.</returns>
            public bool ChangeIncludeTeamDrivesTo(bool includeTeamDrives)
            {
                lock (this)
                {
                    // Returns true whenever a context exists. Nothing from the native call is
                    // inspected.
                    if (context != IntPtr.Zero)
                    {
                        GoogleDriveNativeAPI.ChangeIncludeTeamDrivesTo(context, includeTeamDrives);

                        return true;
                    }

                    return false;
                }
            }

            /// <summary>
            /// Makes a connection with the provider.
            /// </summary>
            /// <returns>Success of the operation, success value is 0</returns> 
            public CompletionCode Connect()
            {
                lock (this)
                {
                    // A context stays nonzero from a successful Connect until OnDisconnected runs,
                    // so this also refuses while connecting or disconnecting.
                    if (context != IntPtr.Zero)
                    {
                        return CompletionCode.FAIL_ALREADY_CONNECTED;
                    }

                    lock (instances)
                    {
                        // The instances lock is held from here on so that freeHandle cannot change
                        // between use and registration.
                        context = GoogleDriveNativeAPI.CreateContext((ushort)freeHandle, callback, IsAndroidConflictDetectionMode, IsIncludeTeamDrives);
                        if (context == IntPtr.Zero)
                        {
                            return CompletionCode.FAIL_OUT_OF_MEMORY;
                        }

                        short connectResult = GoogleDriveNativeAPI.Connect(context);
                        // A negative native result is a failure code and is returned cast to
                        // CompletionCode. The context is released and zeroed so Connect can be
                        // tried again.
                        if (connectResult < 0)
                        {
                            GoogleDriveNativeAPI.Release(context);
                            context = IntPtr.Zero;

                            return (CompletionCode)connectResult;
                        }

                        // Becomes Connected only when native code later sends CALLBACK_CONNECTED.
                        state = ConnectionState.Connecting;

                        instances[freeHandle] = this;
                        handle = freeHandle;

                        // Picks the lowest free slot or appends one. For example, starting from
                        // [null], the first client fills slot 0, IndexOf finds no null, and the
                        // table grows to [A, null] with freeHandle 1.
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
            /// Copies a file to another folder.
            /// </summary>
            /// <param name="itemId">id of the file to be copied.</param>
            /// <param name="itemName">name of the file to be copied.</param>
            /// <param name="newParentId">id of the destination folder.</param>
            /// <param name="transferMode">file overwriting behavior mode.</param>
            /// <returns>The transfer identifier</returns>
            public IntPtr Copy(string itemId, string itemName, string newParentId, TransferMode transferMode = TransferMode.TRANSFER_MODE_DETECT_CONFLICTS)
            {
                lock (this)
                {
                    // Every transfer method shares this guard. Without a context, or while
                    // disconnecting, nothing is queued and IntPtr.Zero is returned.
                    if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
                    {
                        IntPtr itemPath = DaldevelProtocolsHelper.NativeUtf8FromString(itemId);
                        IntPtr itemNameUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(itemName);

                        // Queues the item on the context. The following native transfer call picks
                        // up the queued items, so AddItem must come before Copy.
                        GoogleDriveNativeAPI.AddItem(context, itemPath, itemNameUtf8);

                        DaldevelProtocolsHelper.FreeNativeUtf8(itemNameUtf8);
                        DaldevelProtocolsHelper.FreeNativeUtf8(itemPath);

                        IntPtr newParentIdUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(newParentId);
                        IntPtr transfer = GoogleDriveNativeAPI.Copy(context, newParentIdUtf8, (byte)transferMode);
                        // The returned tag is the caller's transfer id. It is IntPtr.Zero if the
                        // native call started no transfer.
                        IntPtr transferId = AddProgressTransfer(transfer);

                        DaldevelProtocolsHelper.FreeNativeUtf8(newParentIdUtf8);

                        return transferId;
                    }
                }

                return IntPtr.Zero;
            }

            /// <summary>
            /// Copies files to another folder.
            /// </summary>
            /// <param name="itemIds">ids of the files to be copied.</param>
            /// <param name="itemNames">names of the files to be copied.</param>
            /// <param name="newParentId">id of the destination folder.</param>
            /// <param name="transferMode">file overwriting behavior mode.</param>
            /// <returns>The transfer identifier</returns>
            public IntPtr Copy(string[] itemIds, string[] itemNames, string newParentId, TransferMode transferMode = TransferMode.TRANSFER_MODE_DETECT_CONFLICTS)
            {
                lock (this)
                {
                    if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
                    {
                        int counter = 0;
                        // itemNames is read by position alongside itemIds, so it needs at least as
                        // many entries. A shorter array throws IndexOutOfRangeException from
                        // inside the loop.
                        foreach (string path in itemIds)
                        {
                            IntPtr itemIdUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(path);
                            IntPtr itemName = DaldevelProtocolsHelper.NativeUtf8FromString(itemNames[counter]);
                            GoogleDriveNativeAPI.AddItem(context, itemIdUtf8, itemName);

                            DaldevelProtocolsHelper.FreeNativeUtf8(itemName);
                            DaldevelProtocolsHelper.FreeNativeUtf8(itemIdUtf8);

                            counter++;
                        }

                        // One native Copy covers every item queued above, so the whole batch gets
                        // a single transfer id.
                        IntPtr itemParentIdUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(newParentId);
                        IntPtr transfer = GoogleDriveNativeAPI.Copy(context, itemParentIdUtf8, (byte)transferMode);
                        IntPtr transferId = AddProgressTransfer(transfer);

                        DaldevelProtocolsHelper.FreeNativeUtf8(itemParentIdUtf8);

                        return transferId;
                    }
                }

                return IntPtr.Zero;
            }

            /// <summary>
            /// Deletes a specific file or folder.
            /// </summary>
            /// <param name="itemId">id of the file or folder to be deleted.</param>
            /// <param name="itemName">name of the file or folder to be deleted.</param>
            /// <returns>The transfer identifier</returns>
            public IntPtr Delete(string itemId, string itemName)
            {
                lock (this)
                {
                    if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
                    {
                        IntPtr itemIdUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(itemId);
                        IntPtr itemNameUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(itemName);

                        GoogleDriveNativeAPI.AddItem(context, itemIdUtf8, itemNameUtf8);

                        DaldevelProtocolsHelper.FreeNativeUtf8(itemNameUtf8);
                        DaldevelProtocolsHelper.FreeNativeUtf8(itemIdUtf8);

                        // Delete takes no destination and acts on the items queued just before it.
                        IntPtr transfer = GoogleDriveNativeAPI.Delete(context);
                        IntPtr transferId = AddProgressTransfer(transfer);

                        return transferId;
                    }
                }

                return IntPtr.Zero;
            }

            /// <summary>
            /// Deletes specific files or folders.
            /// </summary>
            /// <param name="itemIds">ids of the files or folders to be deleted.</param>
            /// <param name="itemNames">names of the filesor folders to be deleted.</param>
            /// <returns>The transfer identifier</returns>
            public IntPtr Delete(string[] itemIds, string[] itemNames)
            {
                lock (this)
                {
                    if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
                    {
                        int counter = 0;
                        foreach (string itemId in itemIds)
                        {
                            IntPtr itemIdUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(itemId);
                            IntPtr itemName = DaldevelProtocolsHelper.NativeUtf8FromString(itemNames[counter]);
                            GoogleDriveNativeAPI.AddItem(context, itemIdUtf8, itemName);

                            DaldevelProtocolsHelper.FreeNativeUtf8(itemName);
                            DaldevelProtocolsHelper.FreeNativeUtf8(itemIdUtf8);

                            counter++;
                        }

                        // A single native Delete covers the whole batch queued above.
                        IntPtr transfer = GoogleDriveNativeAPI.Delete(context);
                        IntPtr transferId = AddProgressTransfer(transfer);

                        return transferId;
                    }
                }

                return IntPtr.Zero;
            }

            /// <summary>
            /// Breaks the connection with the server.
            /// </summary>
            public void Disconnect()
            {
                lock (this)
                {
                    // Set before the native call so that new operations are refused at once. The
                    // context itself stays until CALLBACK_DISCONNECTED reaches OnDisconnected.
                    state = ConnectionState.Disconnecting;

                    if (context != IntPtr.Zero)
                    {
                        GoogleDriveNativeAPI.Disconnect(context);
                    }
                }
            }

            /// <summary>
            /// Downloads a specific file in byte array.
            /// </summary>
            /// <param name="itemId">id of the file to be downloaded.</param>
            /// <param name="data">variable to store downloaded target file.</param>
            /// <returns>The transfer identifier</returns>
            public IntPtr Download(string itemId, byte[] data)
            {
                lock (this)
                {
                    if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
                    {
                        IntPtr itemIdUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(itemId);
                        // Pins the destination array so native code can write into it at a fixed
                        // address while the transfer runs.
                        GCHandle gcHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
                        IntPtr pData = Marshal.UnsafeAddrOfPinnedArrayElement(data, 0);

                        // Keyed by the pinned address. Starting a second download into an array
                        // whose earlier transfer has not completed makes Dictionary.Add throw.
                        bufferHandles.Add(pData, gcHandle);

                        IntPtr transfer = GoogleDriveNativeAPI.GetToMem(context, pData, (uint)data.Length, itemIdUtf8);
                        // A zero handle means no transfer started. The pin is undone at once, and
                        // AddProgressTransfer then returns IntPtr.Zero.
                        if (transfer == IntPtr.Zero)
                        {
                            gcHandle.Free();
                            bufferHandles.Remove(pData);
                        }
                        IntPtr transferId = AddProgressTransfer(transfer);

                        DaldevelProtocolsHelper.FreeNativeUtf8(itemIdUtf8);

                        return transferId;
                    }
                }

                return IntPtr.Zero;
            }

            /// <summary>
            /// Downloads a specific file.
            /// </summary>
            /// <param name="itemId">id of the file to be download.</param>
            /// <param name="itemName">name of the file to be download.</param>
            /// <param name="destinationDirectoryPath">local path of destination folder.</param>
            /// <param name="transferMode"></param>
            /// <returns>The transfer identifier</returns>
            public IntPtr Download(string itemId, string itemName, string destinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_DETECT_CONFLICTS)
            {
                lock (this)
                {
                    if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
                    {
                        IntPtr itemIdUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(itemId);
                        IntPtr itemNameUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(itemName);

                        GoogleDriveNativeAPI.AddItem(context, itemIdUtf8, itemNameUtf8);

                        DaldevelProtocolsHelper.FreeNativeUtf8(itemNameUtf8);
                        DaldevelProtocolsHelper.FreeNativeUtf8(itemIdUtf8);

                        IntPtr destinationDirectoryPathUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(destinationDirectoryPath);
                        // Get downloads the queued items into the local directory, applying
                        // transferMode to existing files.
                        IntPtr transfer = GoogleDriveNativeAPI.Get(context, destinationDirectoryPathUtf8, (byte)transferMode);
                        IntPtr transferId = AddProgressTransfer(transfer);

                        DaldevelProtocolsHelper.FreeNativeUtf8(destinationDirectoryPathUtf8);

                        return transferId;
                    }
                }

                return IntPtr.Zero;
            }

            /// <summary>
            /// Downloads specific files.
            /// </summary>
            /// <param name="itemIds">ids of the files to be download.</param>
            /// <param name="itemNames">names of the files to be download.</param>
            /// <param name="destinationDirectoryPath">local path of destination folder.</param>
            /// <param name="transferMode"></param>
            /// <returns>The transfer identifier</returns>
            public IntPtr Download(string[] itemIds, string[] itemNames, string destinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_DETECT_CONFLICTS)
            {
                lock (this)
                {
                    if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
                    {
                        int counter = 0;
                        // itemNames needs at least as many entries as itemIds, because both are
                        // read by position.
                        foreach (string path in itemIds)
                        {
                            IntPtr itemIdUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(path);
                            IntPtr itemName = DaldevelProtocolsHelper.NativeUtf8FromString(itemNames[counter]);
                            GoogleDriveNativeAPI.AddItem(context, itemIdUtf8, itemName);

                            DaldevelProtocolsHelper.FreeNativeUtf8(itemName);
                            DaldevelProtocolsHelper.FreeNativeUtf8(itemIdUtf8);

                            counter++;
                        }

                        IntPtr destinationDirectoryPathUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(destinationDirectoryPath);
                        IntPtr transfer = GoogleDriveNativeAPI.Get(context, destinationDirectoryPathUtf8, (byte)transferMode);
                        IntPtr transferId = AddProgressTransfer(transfer);

                        DaldevelProtocolsHelper.FreeNativeUtf8(destinationDirectoryPathUtf8);

                        return transferId;
                    }
                }

                return IntPtr.Zero;
            }

            /// <summary>
            /// Downloads all content of a folder.
            /// </summary>
            /// <param name="itemId">id of the folder to be downloaded.</param>
            /// <param name="itemName">name of the folder to be downloaded.</param>
            /// <param name="destinationDirectoryPath">local path of the destination folder.</param>
            /// <param name="transferMode"></param>
            /// <returns>The transfer identifier</returns>
            public IntPtr DownloadFolder(string itemId, string itemName, string destinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_DETECT_CONFLICTS)
            {
                lock (this)
                {
                    if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
                    {
                        IntPtr itemIdUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(itemId);
                        IntPtr itemNameUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(itemName);

                        GoogleDriveNativeAPI.AddItem(context, itemIdUtf8, itemNameUtf8);

                        DaldevelProtocolsHelper.FreeNativeUtf8(itemNameUtf8);
                        DaldevelProtocolsHelper.FreeNativeUtf8(itemIdUtf8);

                        IntPtr destinationDirectoryPathUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(destinationDirectoryPath);
                        // GetFolder downloads the queued folder's contents rather than a single
                        // file.
                        IntPtr pTransfer = GoogleDriveNativeAPI.GetFolder(context, destinationDirectoryPathUtf8, (byte)transferMode);
                        IntPtr transferId = AddProgressTransfer(pTransfer);

                        DaldevelProtocolsHelper.FreeNativeUtf8(destinationDirectoryPathUtf8);

                        return transferId;
                    }
                }

                return IntPtr.Zero;
            }

            /// <summary>
            /// Downloads all content of folders.
            /// </summary>
            /// <param name="itemIds">ids of the folders to be downloaded.</param>
            /// <param name="itemNames">names of the folders to be downloaded.</param>
            /// <param name="destinationDirectoryPath">local path of destination folder.</param>
            /// <param name="transferMode"></param>
            /// <returns>The transfer identifier</returns>
            public IntPtr DownloadFolder(string[] itemIds, string[] itemNames, string destinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_DETECT_CONFLICTS)
            {
                lock (this)
                {
                    if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
                    {
                        int counter = 0;
                        // Every folder queued in the loop is downloaded by the single GetFolder
                        // call below.
                        foreach (string itemId in itemIds)
                        {
                            IntPtr itemIdUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(itemId);
                            IntPtr itemName = DaldevelProtocolsHelper.NativeUtf8FromString(itemNames[counter]);
                            GoogleDriveNativeAPI.AddItem(context, itemIdUtf8, itemName);

                            DaldevelProtocolsHelper.FreeNativeUtf8(itemName);
                            DaldevelProtocolsHelper.FreeNativeUtf8(itemIdUtf8);

                            counter++;
                        }

                        IntPtr destinationDirectoryPathUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(destinationDirectoryPath);
                        IntPtr transfer = GoogleDriveNativeAPI.GetFolder(context, destinationDirectoryPathUtf8, (byte)transferMode);
                        IntPtr transferId = AddProgressTransfer(transfer);

                        DaldevelProtocolsHelper.FreeNativeUtf8(destinationDirectoryPathUtf8);

                        return transferId;
                    }
                }

                return IntPtr.Zero;
            }

            /// <summary>
            /// Empty trash operation.
            /// </summary>
            /// <returns>The transfer identifier</returns>
            public IntPtr EmptyTrash()
            {
                lock (this)
                {
                    if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
                    {
                        // Needs no queued items. The result is tracked like any other transfer.
                        IntPtr transfer = GoogleDriveNativeAPI.EmptyTrash(context);

                        return AddProgressTransfer(transfer);
                    }
                }

                return IntPtr.Zero;
            }

            /// <summary>
            /// On return <paramref name="data"/> is an array that contains the code verifier.
            /// </summary>
            /// <param name="data">Variable that stores the generated code verifier.</param>
            public void GenerateCodeVerifier(byte[] data)
            {
                // Pins the array only for the duration of the native call. No context or lock is
                // needed.
                GCHandle gcHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
                IntPtr pData = Marshal.UnsafeAddrOfPinnedArrayElement(data, 0);

                bool added = false;
                // If the array is already pinned for a running transfer, its entry is left in
                // place. Only an entry added here is removed afterwards, so the transfer's pin
                // survives.
                if(!bufferHandles.ContainsKey(pData))
                {
                    bufferHandles.Add(pData, gcHandle);
                    added = true;
                }

                GoogleDriveNativeAPI.GenerateCodeVerifier(pData, (uint)data.Length);
                if (added)
                {
                    bufferHandles.Remove(pData);
                }
                // Frees only the handle allocated here. Any earlier pin for a transfer is still
                // released later by OnTransferCompleted.
                gcHandle.Free();
            }

            /// <summary>
            /// Gets the transfer result for the specified transferId.
            /// </summary>
            /// <param name="transferId">Transfer ID</param>
            /// <returns>Returns null if no transfer exists with the specified id.</returns>
            /// <remarks>Getting the completed transfer for a specific transfer id will remove the associated id with the transfer id, if a non resumable transfer. 
            /// Otherwise, the association is removed once Completed transfers is called and returned the transfer results.</remarks>
            public IDaldevelProtocolsResult GetCompletedTransfer(IntPtr transferId)
            {
                lock (this)
                {
                    // A linear search that removes only the first result carrying this tag. Other
                    // waiting results stay queued.
                    for (int idx = 0, count = completedTransfers.Count; idx < count; idx++)
                    {
                        GoogleDriveResult result = (GoogleDriveResult)completedTransfers[idx];

                        if (result.Id == transferId)
                        {
                            // The method returns right after RemoveAt, so the shifted indices
                            // never matter.
                            completedTransfers.RemoveAt(idx);

                            // Cleanup happens only while the tag is still mapped. Unlike
                            // CompletedTransfers, a resumable result here keeps both its mapping
                            // and nothing else.
                            if (idTransferMap.TryGetValue(transferId, out IntPtr transferHandle))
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
                    return null;
                }
            }

            /// <summary>
            /// Get completed transfers.
            /// </summary>
            /// <returns>An array of completed transfers since the last call.</returns>
            /// <remarks>Getting the completed transfers will remove its association with the transfers id. To avoid the removal, use the method GetCompletedTransfer(IntPtr)</remarks>
            public IDaldevelProtocolsResult[] GetCompletedTransfers()
            {
                // Drains the list through the CompletedTransfers property, with the same map
                // cleanup, and converts the array to the interface type.
                GoogleDriveResult[] results = CompletedTransfers;

                if (results != null)
                {
                    return results.OfType<IDaldevelProtocolsResult>().ToArray();
                }

                return new IDaldevelProtocolsResult[0];
            }

            /// <summary>
            /// Gets the item name index currently in operation for the transfer.
            /// </summary>
            /// <param name="transferId">Transfer ID</param>
            /// <returns>An item name Index value. Returns 0 if the transfer has not started.</returns>
            public int GetItemNameIndex(IntPtr transferId)
            {
                lock (this)
                {
                    // Asks the native transfer for its index on every call. An unknown or
                    // collected tag also yields 0.
                    if (idTransferMap.TryGetValue(transferId, out IntPtr transferHandle))
                    {
                        return GoogleDriveNativeAPI.TransferContextGetItemNameIndex(transferHandle);
                    }
                }

                return 0;
            }

            public string GetRefreshToken()
            {
                string token = null;

                lock(this)
                {
                    if (context != IntPtr.Zero)
                    {
                        // Converts the native UTF-8 result into a managed string. Returns null
                        // while not connected.
                        token = DaldevelProtocolsHelper.StringFromNativeUtf8(GoogleDriveNativeAPI.GetRefreshToken(context));
                    }
                }

                return token;
            }

            /// <summary>
            /// Returns a list of files in a specific folder.
            /// </summary>
            /// <param name="parentId">id of the folder whose files are to be listed.</param>
            /// <param name="sharedWithMeFiles"></param>
            /// <returns>The transfer identifier</returns>
            public IntPtr List(string parentId, bool sharedWithMeFiles)
            {
                lock (this)
                {
                    if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
                    {
                        IntPtr pathUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(parentId);

                        // QueryList takes the parent id directly, with no queued items. The
                        // listing arrives as a transfer result.
                        IntPtr pTransfer = GoogleDriveNativeAPI.QueryList(context, pathUtf8, sharedWithMeFiles);
                        IntPtr transferId = AddProgressTransfer(pTransfer);

                        DaldevelProtocolsHelper.FreeNativeUtf8(pathUtf8);

                        return transferId;
                    }
                }

                return IntPtr.Zero;
            }

            /// <summary>
            /// Moves files to another folder.
            /// </summary>
            /// <param name="itemId">id of the file or folder to be moved or renamed.</param>
            /// <param name="itemName">name of the file or folder to be moved or renamed.</param>
            /// <param name="newParentId">id of the destination folder.</param>
            /// <param name="previousParentId">id of the previous parent folder.</param>
            /// <param name="transferMode"></param>
            /// <returns>The transfer identifier</returns>
            public IntPtr Move(string itemId, string itemName, string newParentId, string previousParentId, TransferMode transferMode = TransferMode.TRANSFER_MODE_DETECT_CONFLICTS)
            {
                lock (this)
                {
                    if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
                    {
                        IntPtr sourcePathUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(itemId);
                        IntPtr itemNameUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(itemName);

                        // Queues the item before Move, which moves it from previousParentId to
                        // newParentId.
                        GoogleDriveNativeAPI.AddItem(context, sourcePathUtf8, itemNameUtf8);
                        DaldevelProtocolsHelper.FreeNativeUtf8(itemNameUtf8);
                        DaldevelProtocolsHelper.FreeNativeUtf8(sourcePathUtf8);

                        IntPtr newParentIdUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(newParentId);
                        IntPtr previousParentIdUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(previousParentId);
                        IntPtr pTransfer = GoogleDriveNativeAPI.Move(context, newParentIdUtf8, previousParentIdUtf8, (byte)transferMode);
                        DaldevelProtocolsHelper.FreeNativeUtf8(previousParentIdUtf8);
                        DaldevelProtocolsHelper.FreeNativeUtf8(newParentIdUtf8);

                        return AddProgressTransfer(pTransfer);
                    }
                }

                return IntPtr.Zero;
            }

            /// <summary>
            /// Moves files to another folder.
            /// </summary>
            /// <param name="itemIds">ids of the files or folders to be moved/renamed.</param>
            /// <param name="itemNames">names of the files or folders to be moved/renamed.</param>
            /// <param name="newParentId">id of the destination folder.</param>
            /// <param name="previousParentId">id of the previous parent folder.</param>
            /// <param name="transferMode"></param>
            /// <returns>The transfer identifier</returns>
            public IntPtr Move(string[] itemIds, string[] itemNames, string newParentId, string previousParentId, TransferMode transferMode = TransferMode.TRANSFER_MODE_DETECT_CONFLICTS)
            {
                lock (this)
                {
                    if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
                    {
                        int counter = 0;
                        // itemNames needs at least as many entries as itemIds, because both are
                        // read by position.
                        foreach (string path in itemIds)
                        {
                            IntPtr itemId = DaldevelProtocolsHelper.NativeUtf8FromString(path);
                            IntPtr itemName = DaldevelProtocolsHelper.NativeUtf8FromString(itemNames[counter]);
                            GoogleDriveNativeAPI.AddItem(context, itemId, itemName);

                            DaldevelProtocolsHelper.FreeNativeUtf8(itemName);
                            DaldevelProtocolsHelper.FreeNativeUtf8(itemId);

                            counter++;
                        }

                        IntPtr newParentIdUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(newParentId);
                        IntPtr previousParentIdUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(previousParentId);
                        IntPtr pTransfer = GoogleDriveNativeAPI.Move(context, newParentIdUtf8, previousParentIdUtf8, (byte)transferMode);
                        DaldevelProtocolsHelper.FreeNativeUtf8(previousParentIdUtf8);
                        DaldevelProtocolsHelper.FreeNativeUtf8(newParentIdUtf8);

                        return AddProgressTransfer(pTransfer);
                    }
                }

                return IntPtr.Zero;
            }

            /// <summary>
            /// Creates a desired folder in a specific folder.
            /// </summary>
            /// <param name="newDirName">the name of the new folder to be created.</param>
            /// <param name="parentId">id of folder in which the new folder will be created.</param>
            /// <param name="transferMode"></param>
            /// <returns>The transfer identifier</returns>
            public IntPtr NewDir(string newDirName, string parentId, TransferMode transferMode = TransferMode.TRANSFER_MODE_DETECT_CONFLICTS)
            {
                lock (this)
                {
                    if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
                    {
                        IntPtr newDirNameUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(newDirName);
                        IntPtr parentIdUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(parentId);
                        // NewDir queues nothing. The name and parent id go straight to the native
                        // call.
                        IntPtr transfer = GoogleDriveNativeAPI.NewDir(context, newDirNameUtf8, parentIdUtf8, (byte)transferMode);
                        IntPtr transferId = AddProgressTransfer(transfer);

                        DaldevelProtocolsHelper.FreeNativeUtf8(parentIdUtf8);
                        DaldevelProtocolsHelper.FreeNativeUtf8(newDirNameUtf8);

                        return transferId;
                    }
                }

                return IntPtr.Zero;
            }

            /// <summary>
            /// Pauses a transfer.
            /// </summary>
            /// <remarks>Pausing an already paused transfer will cause failure in the transfer.</remarks>
            /// <param name="transferId">Transfer ID</param>
            public void PauseTransfer(IntPtr transferId)
            {
                lock (this)
                {
                    // Unlike the start methods, this does not check for the Disconnecting state.
                    // It only needs a context and a known tag.
                    if (context != IntPtr.Zero && idTransferMap.TryGetValue(transferId, out IntPtr transferHandle))
                    {
                        GoogleDriveNativeAPI.PauseTransfer(context, transferHandle);
                    }
                }
            }

            /// <summary>
            /// Get the transfer progress information
            /// </summary>
            /// <param name="transferId">Transfer ID</param>
            /// <returns>Transfer progress info; otherwise null if the transfer is not found or completed.</returns>
            public ITransferProgress PeekTransferProgress(IntPtr transferId)
            {
                lock (this)
                {
                    // Returns the same TransferProgress object that OnProgress and
                    // OnTransferCompleted update. Between completion and collection its Completed
                    // flag is true. After collection the method returns null.
                    if (idTransferMap.TryGetValue(transferId, out IntPtr transferHandle) && inProgressTransfers.TryGetValue(transferHandle, out TransferProgress progress))
                    {
                        return progress;
                    }
                }

                return null;
            }

            /// <summary>
            /// Renames a file or folder.
            /// </summary>
            /// <param name="itemId">id of the file or folder whose names to be changed.</param>
            /// <param name="newName">new name of the file or folder.</param>
            /// <param name="parentId">id of the parent folder.</param>
            /// <param name="isDirectory">flag for indicating whether the source item is a folder</param>
            /// <param name="transferMode"></param>
            /// <returns>The transfer identifier</returns>
            public IntPtr Rename(string itemId, string newName, string parentId, bool isDirectory, TransferMode transferMode = TransferMode.TRANSFER_MODE_DETECT_CONFLICTS)
            {
                lock (this)
                {
                    if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
                    {
                        IntPtr itemIdUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(itemId);
                        IntPtr newNameUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(newName);
                        IntPtr parentIdUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(parentId);

                        // isDirectory is passed through to native code along with the new name and
                        // the parent id.
                        IntPtr transfer = GoogleDriveNativeAPI.Rename(context, itemIdUtf8, newNameUtf8, parentIdUtf8, (byte)transferMode, isDirectory);
                        IntPtr transferId = AddProgressTransfer(transfer);

                        DaldevelProtocolsHelper.FreeNativeUtf8(parentIdUtf8);
                        DaldevelProtocolsHelper.FreeNativeUtf8(newNameUtf8);
                        DaldevelProtocolsHelper.FreeNativeUtf8(itemIdUtf8);

                        return transferId;
                    }
                }

                return IntPtr.Zero;
            }

            /// <summary>
            /// Resumes a paused transfer.
            /// </summary>
            /// <remarks>nTransferMode.nTransferModeOverwriteAll and nTransferMode.nTransferModeOverwriteWithBackup do not work for this resume mode</remarks>
            /// <param name="transferId">The transfer ID associated to the resumed transfer</param>
            /// <param name="overwritePaths">Array of strings. Source file/folder (remote path) that will be overwritten is added here.</param>
            /// <returns>The transfer identifier</returns>
            public IntPtr Resume(IntPtr transferId, string[] overwritePaths)
            {
                lock (this)
                {
                    // transferId is the tag of the paused transfer. Its mapping still exists only
                    // if the result was not collected, or was resumable.
                    if (context != IntPtr.Zero && state != ConnectionState.Disconnecting && idTransferMap.TryGetValue(transferId, out IntPtr transferHandle))
                    {
                        // Each path is queued with AddItemResume before Resume is called, so the
                        // native resume can read them. A null array queues nothing.
                        if (overwritePaths != null)
                        {
                            foreach (string pString in overwritePaths)
                            {
                                IntPtr argUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(pString);
                                GoogleDriveNativeAPI.AddItemResume(context, argUtf8);
                                DaldevelProtocolsHelper.FreeNativeUtf8(argUtf8);
                            }
                        }

                        IntPtr transfer = GoogleDriveNativeAPI.Resume(context, transferHandle, false);
                        // The new handle's tag is registered. If it equals the old tag, the
                        // mapping now points at the new handle. If the native call returns zero,
                        // IntPtr.Zero comes back and the map is untouched.
                        transferId = AddProgressTransfer(transfer);

                        return transferId;
                    }
                }

                return IntPtr.Zero;
            }

            /// <summary>
            /// Resumes a paused transfer using the nTransferUmeOverwriteAll transfer mode.
            /// </summary>
            /// <param name="transferId">The transfer ID associated to the resumed transfer</param>
            /// <returns>The transfer identifier</returns>
            public IntPtr ResumeOverwriteAll(IntPtr transferId)
            {
                lock (this)
                {
                    if (context != IntPtr.Zero && state != ConnectionState.Disconnecting && idTransferMap.TryGetValue(transferId, out IntPtr transferHandle))
                    {
                        // Passes true as the last argument, unlike Resume, and queues no paths.
                        IntPtr transfer = GoogleDriveNativeAPI.Resume(context, transferHandle, true);
                        transferId = AddProgressTransfer(transfer);

                        return transferId;
                    }
                }

                return IntPtr.Zero;
            }

            /// <summary>
            /// Resumes a paused transfer using the nTransferUmeSkipAll transfer mode.
            /// </summary>
            /// <param name="transferId">The transfer ID associated to the resumed transfer</param>
            /// <returns>The transfer identifier</returns>
            public IntPtr ResumeSkipAll(IntPtr transferId)
            {
                lock (this)
                {
                    if (context != IntPtr.Zero && state != ConnectionState.Disconnecting && idTransferMap.TryGetValue(transferId, out IntPtr transferHandle))
                    {
                        // Passes false and queues no overwrite paths before resuming.
                        IntPtr transfer = GoogleDriveNativeAPI.Resume(context, transferHandle, false);
                        transferId = AddProgressTransfer(transfer);

                        return transferId;
                    }
                }

                return IntPtr.Zero;
            }

            /// <summary>
            /// Unpauses a transfer.
            /// </summary>
            /// <remarks>Unpausing an already unpaused transfer will cause failure in the transfer.</remarks>
            /// <param name="transferId">Transfer ID</param>
            public void UnpauseTransfer(IntPtr transferId)
            {
                lock (this)
                {
                    // Like PauseTransfer, this works during Disconnecting. An unknown tag makes it
                    // a no-op.
                    if (context != IntPtr.Zero && idTransferMap.TryGetValue(transferId, out IntPtr transferHandle))
                    {
                        GoogleDriveNativeAPI.UnpauseTransfer(context, transferHandle);
                    }
                }
            }

            /// <summary>
            /// Uploads a file in byte array.
            /// </summary>
            /// <param name="data">byte array to be uploaded to cloud drive.</param>
            /// <param name="itemName">target file name</param>
            /// <param name="parentId">id of the folder target file will be uploaded to.</param>
            /// <param name="transferMode"></param>
            /// <returns>The transfer identifier</returns>
            public IntPtr Upload(byte[] data, string itemName, string parentId, TransferMode transferMode = TransferMode.TRANSFER_MODE_DETECT_CONFLICTS)
            {
                lock (this)
                {
                    if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
                    {
                        IntPtr destinationUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(itemName);
                        IntPtr parentIdUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(parentId);
                        // Pins the source array so native code can read it at a fixed address. The
                        // pin is released in OnTransferCompleted when the result reports this
                        // address.
                        GCHandle gcHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
                        IntPtr pData = Marshal.UnsafeAddrOfPinnedArrayElement(data, 0);

                        bufferHandles.Add(pData, gcHandle);

                        // PutFromMem takes the name, parent and buffer directly, with nothing
                        // queued.
                        IntPtr transfer = GoogleDriveNativeAPI.PutFromMem(context, destinationUtf8, parentIdUtf8, pData, (uint)data.Length, (byte)transferMode);
                        IntPtr transferId = AddProgressTransfer(transfer);

                        DaldevelProtocolsHelper.FreeNativeUtf8(parentIdUtf8);
                        DaldevelProtocolsHelper.FreeNativeUtf8(destinationUtf8);

                        return transferId;
                    }
                }

                return IntPtr.Zero;
            }

            /// <summary>
            /// Uploads a file from local directory.
            /// </summary>
            /// <param name="localDirectoryPath">local path of the file to be uploaded.</param>
            /// <param name="itemName">remote path of the file to be uploaded.</param>
            /// <param name="newParentId">id of the folder to upload to cloud drive.</param>
            /// <param name="transferMode"></param>
            /// <returns>The transfer identifier</returns>
            public IntPtr Upload(string localDirectoryPath, string itemName, string newParentId, TransferMode transferMode = TransferMode.TRANSFER_MODE_DETECT_CONFLICTS)
            {
                lock (this)
                {
                    if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
                    {
                        IntPtr localDirectoryPathUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(localDirectoryPath);
                        IntPtr itemNameUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(itemName);

                        // Pairs a local file path with its remote name. The Put call below uploads
                        // every queued pair into newParentId.
                        GoogleDriveNativeAPI.AddLocalItem(context, localDirectoryPathUtf8, itemNameUtf8);

                        DaldevelProtocolsHelper.FreeNativeUtf8(itemNameUtf8);
                        DaldevelProtocolsHelper.FreeNativeUtf8(localDirectoryPathUtf8);

                        IntPtr newParentIdUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(newParentId);
                        IntPtr transfer = GoogleDriveNativeAPI.Put(context, newParentIdUtf8, (byte)transferMode);
                        IntPtr transferId = AddProgressTransfer(transfer);

                        DaldevelProtocolsHelper.FreeNativeUtf8(newParentIdUtf8);

                        return transferId;
                    }
                }

                return IntPtr.Zero;
            }

            /// <summary>
            /// Uploads files from local directory.
            /// </summary>
            /// <param name="localDirectoryPaths">local paths of files to be uploaded.</param>
            /// <param name="itemNames">The names of the items in the cloud drive.</param>
            /// <param name="newParentId">id of folder or fileto be uploaded to.</param>
            /// <param name="transferMode"></param>
            /// <returns>The transfer identifier</returns>
            public IntPtr Upload(string[] localDirectoryPaths, string[] itemNames, string newParentId, TransferMode transferMode = TransferMode.TRANSFER_MODE_DETECT_CONFLICTS)
            {
                lock (this)
                {
                    if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
                    {
                        int counter = 0;
                        // itemNames needs at least as many entries as localDirectoryPaths, because
                        // both are read by position.
                        foreach (string localDirectoryPath in localDirectoryPaths)
                        {
                            IntPtr localDirectoryPathUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(localDirectoryPath);
                            IntPtr itemName = DaldevelProtocolsHelper.NativeUtf8FromString(itemNames[counter]);
                            GoogleDriveNativeAPI.AddLocalItem(context, localDirectoryPathUtf8, itemName);

                            DaldevelProtocolsHelper.FreeNativeUtf8(itemName);
                            DaldevelProtocolsHelper.FreeNativeUtf8(localDirectoryPathUtf8);

                            counter++;
                        }

                        IntPtr newParentIdUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(newParentId);
                        IntPtr transfer = GoogleDriveNativeAPI.Put(context, newParentIdUtf8, (byte)transferMode);
                        IntPtr transferId = AddProgressTransfer(transfer);

                        DaldevelProtocolsHelper.FreeNativeUtf8(newParentIdUtf8);

                        return transferId;
                    }
                }

                return IntPtr.Zero;
            }

            /// <summary>
            /// Uploads all content of the local directory to a cloud drive folder.
            /// </summary>
            /// <param name="localDirectoryPath">local path of folder to be uploaded.</param>
            /// <param name="itemName">path of the folder in the cloud drive that the local folder content will be uploaded to.</param>
            /// <param name="newParentId">id of the folder whose contents will be uploaded in the cloud drive.</param>
            /// <param name="transferMode"></param>
            /// <returns>The transfer identifier</returns>
            public IntPtr UploadFolder(string localDirectoryPath, string itemName, string newParentId, TransferMode transferMode = TransferMode.TRANSFER_MODE_DETECT_CONFLICTS)
            {
                lock (this)
                {
                    if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
                    {
                        IntPtr itemPathUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(localDirectoryPath);
                        IntPtr itemNameUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(itemName);

                        GoogleDriveNativeAPI.AddLocalItem(context, itemPathUtf8, itemNameUtf8);

                        DaldevelProtocolsHelper.FreeNativeUtf8(itemNameUtf8);
                        DaldevelProtocolsHelper.FreeNativeUtf8(itemPathUtf8);

                        IntPtr newParentIdUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(newParentId);
                        // PutFolder uploads the queued local folder's contents rather than a
                        // single file.
                        IntPtr transfer = GoogleDriveNativeAPI.PutFolder(context, newParentIdUtf8, (byte)transferMode);
                        IntPtr transferId = AddProgressTransfer(transfer);

                        DaldevelProtocolsHelper.FreeNativeUtf8(newParentIdUtf8);

                        return transferId;
                    }
                }

                return IntPtr.Zero;
            }

            /// <summary>
            /// Uploads all content of local directories to a cloud drive folder.
            /// </summary>
            /// <param name="localDirectoryPaths">local paths of folders to be uploaded.</param>
            /// <param name="itemNames">paths of the folders in the cloud drive that the local folder content will be uploaded to.</param>
            /// <param name="newParentId">id of the folder whose contents will be uploaded in the cloud drive.</param>
            /// <param name="transferMode"></param>
            /// <returns>The transfer identifier</returns>
            public IntPtr UploadFolder(string[] localDirectoryPaths, string[] itemNames, string newParentId, TransferMode transferMode = TransferMode.TRANSFER_MODE_DETECT_CONFLICTS)
            {
                lock (this)
                {
                    if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
                    {
                        int counter = 0;
                        // Every folder pair queued in the loop goes into the single PutFolder
                        // transfer below.
                        foreach (string localPath in localDirectoryPaths)
                        {
                            IntPtr itemPath = DaldevelProtocolsHelper.NativeUtf8FromString(localPath);
                            IntPtr itemName = DaldevelProtocolsHelper.NativeUtf8FromString(itemNames[counter]);
                            GoogleDriveNativeAPI.AddLocalItem(context, itemPath, itemName);

                            DaldevelProtocolsHelper.FreeNativeUtf8(itemName);
                            DaldevelProtocolsHelper.FreeNativeUtf8(itemPath);

                            counter++;
                        }

                        IntPtr newParentIdUtf8 = DaldevelProtocolsHelper.NativeUtf8FromString(newParentId);
                        IntPtr transfer = GoogleDriveNativeAPI.PutFolder(context, newParentIdUtf8, (byte)transferMode);
                        IntPtr transferId = AddProgressTransfer(transfer);

                        DaldevelProtocolsHelper.FreeNativeUtf8(newParentIdUtf8);

                        return transferId;
                    }
                }

                return IntPtr.Zero;
            }

            /// <summary>
            /// The entry point for all native callbacks. handle selects the client slot, method
            /// selects the event, and p is either a plain value or a pointer to an argument struct,
            /// depending on method. The return value goes back to native code.
            /// </summary>
            private static long OnCallbackFromNative(ushort handle, ushort method, long p)
            {
                GoogleDriveClient instance;

                lock (instances)
                {
                    // Only the instances lock is held here, and only for the lookup, so dispatch
                    // runs under the client's own locking.
                    instance = (GoogleDriveClient)instances[handle];
                }

                try
                {
                    switch ((MethodId)method)
                    {
                        case MethodId.CALLBACK_NEED_STRING:
                            // The returned pointer comes back later through
                            // CALLBACK_RELEASE_STRING, where it is freed.
                            return (long)instance.OnNeedString((ushort)p);
                        case MethodId.CALLBACK_RELEASE_STRING:
                            instance.OnReleaseString((IntPtr)p);
                            return 0;
                        case MethodId.CALLBACK_NEED_VALUE:
                            return instance.OnNeedValue((ushort)p);
                        case MethodId.CALLBACK_RESULT:
                            // Stored without the lock. DisconnectionReason reads it.
                            instance.result = (CompletionCode)p;
                            return 0;

                        case MethodId.CALLBACK_DISCONNECTED:
                            instance.OnDisconnected();
                            return 0;

                        case MethodId.CALLBACK_LOG:
                            // p points at a native struct. PtrToStructure copies it into a managed
                            // struct before its fields are used.
                            CallbackArgsLog callbackArgsLog = (CallbackArgsLog)Marshal.PtrToStructure((IntPtr)p, typeof(CallbackArgsLog));
                            instance.OnLog(callbackArgsLog.Type, callbackArgsLog.Text);
                            return 0;

                        case MethodId.CALLBACK_FILE_EXISTS:
                            return instance.OnFileExists((IntPtr)p);

                        case MethodId.CALLBACK_SSH_SERVER_AUTHENTICATION:
                            CallbackArgsSshServerAuthentication callbackArgsSshServerAuthentication = (CallbackArgsSshServerAuthentication)Marshal.PtrToStructure((IntPtr)p, typeof(CallbackArgsSshServerAuthentication));
                            return instance.OnSshServerAuthentication(callbackArgsSshServerAuthentication.Code, callbackArgsSshServerAuthentication.FingerPrint);

                        case MethodId.CALLBACK_SSL_CERTIFICATE_VERIFY:
                            CallbackArgsSslCertificateVerify callbackArgsSslCertificateVerify = (CallbackArgsSslCertificateVerify)Marshal.PtrToStructure((IntPtr)p, typeof(CallbackArgsSslCertificateVerify));
                            return instance.OnSslCertificateVerify(callbackArgsSslCertificateVerify.Reason, callbackArgsSslCertificateVerify.CertificateDer, (int)callbackArgsSslCertificateVerify.Size);

                        case MethodId.CALLBACK_CONNECTED:
                            instance.OnConnected();
                            return 0;

                        case MethodId.CALLBACK_TRANSFER_COMPLETED:
                            instance.OnTransferCompleted((IntPtr)p);
                            return 0;

                        case MethodId.CALLBACK_PROGRESS_2:
                            // The struct carries the native transfer handle, the byte counts and
                            // the current item index.
                            CallbackArgsProgress2 callbackArgsProgress2 = (CallbackArgsProgress2)Marshal.PtrToStructure((IntPtr)p, typeof(CallbackArgsProgress2));
                            instance.OnProgress(callbackArgsProgress2.Transfer, callbackArgsProgress2.Progress, callbackArgsProgress2.Size, callbackArgsProgress2.Index);

                            return 0;
                    }
                }
                catch (Exception e)
                {
                    instance.RecordCallbackException(e);
                }

                return 0;
            }

            /// <summary>
            /// Runs on a thread-pool thread queued by OnDisconnected, outside the callback that
            /// reported the disconnection. The tuple carries the context and the slot captured
            /// before they were cleared.
            /// </summary>
            private void ReleaseContext(object info)
            {
                Tuple<IntPtr, int> released = (Tuple<IntPtr, int>)info;

                GoogleDriveNativeAPI.Release(released.Item1);

                lock (instances)
                {
                    // Frees the slot and points freeHandle at the lowest free slot. For example,
                    // with [A, B, null] after A is released, the table becomes [null, B, null] and
                    // freeHandle becomes 0.
                    instances[released.Item2] = null;
                    freeHandle = instances.IndexOf(null);
                }
            }

            /// <summary>
            /// Registers a new transfer and returns its tag as the caller-visible id, or
            /// IntPtr.Zero if the native call started nothing. A tag already mapped, as after a
            /// resume, is mapped to the new handle.
            /// </summary>
            private IntPtr AddProgressTransfer(IntPtr transfer)
            {
                if (transfer != IntPtr.Zero)
                {
                    // A handle already tracked keeps its progress object, so earlier readers of
                    // PeekTransferProgress still see updates.
                    if (!inProgressTransfers.ContainsKey(transfer))
                    {
                        inProgressTransfers.Add(transfer, new TransferProgress());
                    }

                    IntPtr transferId = TransferNativeAPI.GetTransferTag(transfer);

                    // The indexer overwrites any earlier handle for the same tag.
                    idTransferMap[transferId] = transfer;

                    return transferId;
                }

                return IntPtr.Zero;
            }

            private void OnConnected()
            {
                // Set without the lock, from the native callback thread.
                state = ConnectionState.Connected;

                if (Connected != null)
                {
                    Connected(this, null);
                }
            }

            private void OnDisconnected()
            {
                lock (this)
                {
                    // The context and slot are captured before zeroing, so ReleaseContext gets the
                    // real values. Doing this under the lock means an operation racing this call
                    // sees either the old context or zero.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(ReleaseContext), Tuple.Create(context, handle));

                    context = IntPtr.Zero;

                    state = ConnectionState.Disconnected;

                    // Cleared so the next connection asks the events again. The accepted SSH
                    // fingerprint and certificate hash are not cleared here.
                    cachedProxyPassword = null;
                    cachedSshKeyPassword = null;
                }

                // Raised outside the lock, so handlers can call back into the client.
                if (Disconnected != null)
                {
                    Disconnected(this, null);
                }
            }

            /// <summary>
            /// The string is decoded only when a handler exists.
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
            private void OnLog(ushort logType, IntPtr utf8Text)
            {
                if (Log != null)
                {
                    string text = DaldevelProtocolsHelper.StringFromNativeUtf8(utf8Text);

                    Log(this, (LogType)logType, text);
                }
            }
            /// <summary>
            /// Answers native requests for configuration strings with newly created UTF-8 pointers,
            /// which are freed when native code sends CALLBACK_RELEASE_STRING. An unknown id
            /// returns IntPtr.Zero.
            /// </summary>
            private IntPtr OnNeedString(ushort stringId)
            {
                switch ((StringId)stringId)
                {
                    case StringId.ID_STRING_HOST:
                        return DaldevelProtocolsHelper.NativeUtf8FromString(Host);

                    case StringId.ID_STRING_PROXY_HOST:
                        return DaldevelProtocolsHelper.NativeUtf8FromString(ProxyHost);

                    case StringId.ID_STRING_PROXY_USER:
                        return DaldevelProtocolsHelper.NativeUtf8FromString(ProxyUser);

                    case StringId.ID_STRING_PROXY_PASSWORD:
                    {
                        // The lookup order is the property, then the cached value, then the event.
                        // The event's answer is cached, so it is asked at most once per connection
                        // while it returns non-null.
                        SecretString password = ProxyPassword;

                        if (password == null)
                        {
                            password = cachedProxyPassword;
                        }

                        if (password == null && NeedProxyPassword != null)
                        {
                            password = NeedProxyPassword(this);

                            cachedProxyPassword = password;
                        }

                        return password.GetUtf8();
                    }

                    case StringId.ID_STRING_GD_REFRESH_TOKEN:
                        return DaldevelProtocolsHelper.NativeUtf8FromString(Auth_RefreshToken);

                    case StringId.ID_STRING_GD_AUTH_CODE:
                        return DaldevelProtocolsHelper.NativeUtf8FromString(Auth_AuthCode);

                    case StringId.ID_STRING_GD_AUTH_REDIRECT_URI:
                        return DaldevelProtocolsHelper.NativeUtf8FromString(Auth_RedirectUri);

                    case StringId.ID_STRING_CODE_VERIFIER:
                        return DaldevelProtocolsHelper.NativeUtf8FromString(Auth_CodeVerifier);

                    case StringId.ID_STRING_CLIENT_ID:
                        return DaldevelProtocolsHelper.NativeUtf8FromString(Auth_ClientId);

                    case StringId.ID_STRING_CLIENT_SECRET:
                        return DaldevelProtocolsHelper.NativeUtf8FromString(Auth_ClientSecret);

                    case StringId.ID_STRING_PROXY_SSH_KEY_TEXT:
                        return DaldevelProtocolsHelper.NativeUtf8FromString(SshKeyData);

                    case StringId.ID_STRING_PROXY_SSH_KEY_PATH:
                        return DaldevelProtocolsHelper.NativeUtf8FromString(SshKeyPath);

                    case StringId.ID_STRING_PROXY_SSH_KEY_PASSWORD:
                    {
                        // Same order as the proxy password: SshKeyPassword, then the cache, then
                        // the NeedKeyPassword event, whose answer is cached.
                        SecretString password = SshKeyPassword;

                        if (password == null)
                        {
                            password = cachedSshKeyPassword;
                        }

                        if (password == null && NeedKeyPassword != null)
                        {
                            password = NeedKeyPassword(this);

                            cachedSshKeyPassword = password;
                        }

                        return password.GetUtf8();
                    }

                    case StringId.ID_STRING_SSH_KNOWNHOSTS_PATH:
                        // Both known-hosts paths come from DaldevelProtocols rather than from this
                        // client, so every client shares them.
                        return DaldevelProtocolsHelper.NativeUtf8FromString(DaldevelProtocols.SshKnownHostsPath);

                    case StringId.ID_STRING_SSL_CERTIFICATE_KNOWNHOSTS_PATH:
                        return DaldevelProtocolsHelper.NativeUtf8FromString(DaldevelProtocols.SslCertificateKnownHostsPath);
                }

                return IntPtr.Zero;
            }
            /// <summary>
            /// Answers native requests for numeric settings. Unknown ids return 0.
            /// </summary>
            private long OnNeedValue(ushort valueId)
            {
                switch ((ValueId)valueId)
                {
                    case ValueId.ID_VALUE_PROXY_PORT:
                        return ProxyPort;

                    case ValueId.ID_VALUE_PROXY_TYPE:
                        return (long)ProxyType;

                    case ValueId.ID_VALUE_PROXY_RESOLVE_HINT:
                        return (long)ProxyResolveHint;

                    case ValueId.ID_VALUE_VERBOSE_LEVEL:
                        return VerboseLevel;

                    case ValueId.ID_VALUE_NO_COMMAND_REPLY_LOG:
                        // The id asks whether to suppress the log, so an enabled log is answered
                        // with 0.
                        return IsCommandReplyLogEnabled ? 0 : 1;

                    case ValueId.ID_VALUE_USE_AGENT:
                        return UseAgent ? 1 : 0;
                }

                return 0;
            }

            private void OnProgress(IntPtr transfer, ulong progress, ulong size, ushort index)
            {
                lock (this)
                {
                    // The record is updated under the lock. A handle that is no longer tracked,
                    // for example after collection, is skipped.
                    if (inProgressTransfers.TryGetValue(transfer, out TransferProgress transferProgress))
                    {
                        transferProgress.Progress = (long)progress;
                        transferProgress.Size = (long)size;
                    }
                }

                // Fires even for untracked handles, and outside the lock.
                if (Progress != null)
                {
                    // Passes the tag rather than the native handle, so listeners see the same id
                    // that the start methods returned.
                    Progress(this, TransferNativeAPI.GetTransferTag(transfer), progress, size);
                }
            }

            private void OnReleaseString(IntPtr str)
            {
                // Frees each string pointer that OnNeedString handed out, once native code is done
                // with it.
                Marshal.FreeHGlobal(str);
            }
            /// <summary>
            /// Only the first check asks the handler, and it records that fingerprint unless the
            /// answer is to abort. Later checks allow one time if the fingerprint matches and deny temporarily
            /// if not. With no handler, the answer is always to deny temporarily.
            /// </summary>
            private short OnSshServerAuthentication(ushort code, IntPtr utf8FingerPrint)
            {
                // By the code: once a fingerprint is stored, a different one gets the abort value
                // and the same one gets the one-time value. String.Compare here is
                // culture-sensitive.
                lock (this)
                {
                    string fingerPrint = DaldevelProtocolsHelper.StringFromNativeUtf8(utf8FingerPrint);

                    if (sshFingerPrint != null)
                    {
                        if (String.Compare(fingerPrint, sshFingerPrint) != 0)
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
                        SshServerAuthenticationResponse response = SshServerAuthentication(this, (SshServerAuthenticationCode)code, fingerPrint);

                        if (response != SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ABORT)
                        {
                            sshFingerPrint = fingerPrint;
                        }

                        return (short)response;
                    }
                }

                // Reached when no fingerprint is stored and no handler is attached.
                return (short)SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ABORT;
            }

            private short OnSslCertificateVerify(ushort reason, IntPtr certificateDer, int certificateSize)
            {
                lock (this)
                {
                    // Copies certificateSize bytes of DER data into managed memory before building
                    // the certificate.
                    byte[] certificate = new byte[certificateSize];

                    Marshal.Copy(certificateDer, certificate, 0, certificateSize);

                    X509Certificate sslCertificate = new X509Certificate(certificate);

                    // A certificate accepted before is recognized by its GetCertHashString value.
                    // Any other certificate gets the abort value without asking the handler.
                    if (sslCertificateHash != null)
                    {
                        if (String.Compare(sslCertificate.GetCertHashString(), sslCertificateHash) == 0)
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
                        SslCertificateVerifyResponse response = SslCertificateVerify(this, (SslCertificateVerifyCode)reason, sslCertificate);
                        // Only SSL_CERTIFICATE_ONE_TIME is remembered. Other non-abort answers are
                        // returned but not stored, so the handler is asked again next time, unlike
                        // the SSH path, which stores any non-abort answer.
                        if (response == SslCertificateVerifyResponse.SSL_CERTIFICATE_ONE_TIME)
                        {
                            sslCertificateHash = sslCertificate.GetCertHashString();
                        }

                        return (short)response;
                    }
                }

                // Reached when no hash is stored and no handler is attached.
                return (short)SslCertificateVerifyResponse.SSL_CERTIFICATE_ABORT;
            }

            private void OnTransferCompleted(IntPtr transfer)
            {
                int oldCount = 0;

                lock (this)
                {
                    GoogleDriveResult result = new GoogleDriveResult(transfer);

                    // The count before adding decides whether the Completed event fires.
                    oldCount = completedTransfers.Count;
                    completedTransfers.Add(result);

                    if (inProgressTransfers.TryGetValue(transfer, out TransferProgress progress))
                    {
                        progress.Completed = true;
                        // Final size and progress are read from the native transfer, overriding
                        // the last progress callback.
                        progress.Size = TransferNativeAPI.GetTransferSize(transfer);
                        progress.Progress = TransferNativeAPI.GetTransferProgress(transfer);
                    }

                    IntPtr buffer = result.Buffer;

                    // For memory transfers, the result reports the pinned address. Its GCHandle is
                    // freed here, ending the pin.
                    if (buffer != IntPtr.Zero && bufferHandles.TryGetValue(buffer, out GCHandle gcHandle))
                    {
                        gcHandle.Free();
                        bufferHandles.Remove(buffer);
                    }
                }

                // Fires only when the list was empty. For example, if three transfers finish
                // before the caller drains, only the first raises Completed. After
                // CompletedTransfers empties the list, the next completion raises it again.
                if (Completed != null && oldCount == 0)
                {
                    Completed(this, null);
                }
            }

            private void RecordCallbackException(Exception e)
            {
                // Keeps the first exception only. Later ones are dropped.
                if (callbackException == null)
                {
                    callbackException = e;
                }
            }

            /// <summary>
            /// A mutable progress record that the client updates under its lock. Callers of
            /// PeekTransferProgress hold the same instance and read it without that lock.
            /// </summary>
            public class TransferProgress : ITransferProgress
            {
                public bool Completed { get; set; }
                public long Progress { get; set; }
                public long Size { get; set; }
            }
        }
    }
