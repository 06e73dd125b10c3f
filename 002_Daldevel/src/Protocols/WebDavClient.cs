/*
 * Wraps a native WebDAV engine reached through WebDavNativeAPI and drives it through a single
 * static callback. Connect creates a native context and registers the instance in a static slot
 * table, and the slot index goes to CreateContext. OnCallbackFromNative uses the handle it is
 * called with to find the instance, then answers string and value requests, records progress and
 * completions, and raises events. Each operation queues its paths with AddItem, starts a native
 * transfer and returns the transfer's tag as the caller's id; AddProgressTransfer maps that id to
 * the transfer. Finished transfers collect as WebDavResult objects until drained, and on
 * disconnection the context is released on a pool thread. Per-instance state is guarded by
 * lock(this) and the slot table by lock(instances).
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
    public class WebDavClient : IDaldevelProtocolsRemoteCopyClient
	{
		/// <summary>
		/// One delegate serves every context, and keeping it in a static field keeps it reachable
		/// by the garbage collector for as long as native code may call it.
		/// </summary>
		private static CallbackFromNative callback;
		/// <summary>
		/// Index of a slot in instances that holds null; the next Connect passes it to
		/// CreateContext and stores the instance there.
		/// </summary>
		private static int freeHandle;
		/// <summary>
		/// Slot table of connected clients, indexed by the handle each callback carries; a null
		/// entry marks a free slot.
		/// </summary>
		private static ArrayList instances;

		static WebDavClient()
        {
			instances = new ArrayList();

			freeHandle = 0;
			// Starts with one null slot, so the first Connect gets handle 0 and freeHandle always
			// points at an existing entry.
			instances.Add(null);

			callback = new CallbackFromNative(OnCallbackFromNative);
		}

		public WebDavClient()
		{
			Port = 0;
			// A channel count of 1 is the only value under which PauseTransfer does anything.
			TransferBufferSize = 50000;
			transferChannelCount = 1;

			completedTransfers = new ArrayList();
			bufferHandles = new Dictionary<IntPtr, GCHandle>();
			inProgressTransfers = new Dictionary<IntPtr, TransferProgress>();
			idTransferMap = new Dictionary<IntPtr, IntPtr>();

			state = ConnectionState.Disconnected;
		}

		public event EventHandler Completed;
		public event EventHandler Connected;
		public event EventHandler Disconnected;
		public event FileExistsEventHandler FileExist;
		public event LogEventHandler Log;
		public event NeedSecretStringHandler NeedPassword;
		public event NeedSecretStringHandler NeedKeyPassword;
		public event NeedSecretStringHandler NeedProxyPassword;
		public event MultiProgressEventHandler Progress;
		public event SshServerAuthenticationHandler SshServerAuthentication;
		public event SslCertificateVerifyHandler SslCertificateVerify;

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
		/// Reading this property drains the queue: every result is returned once and removed, and
		/// its progress entry is dropped. The id-to-transfer mapping is kept for resumable results,
		/// so Resume, ResumeOverwriteAll and ResumeSkipAll can still find the transfer by id.
		/// </summary>
		public WebDavResult[] CompletedTransfers
		{
			get
			{
				lock (this)
				{
					int count = completedTransfers.Count;
					WebDavResult[] results = new WebDavResult[count];
					for (int i = 0; i < count; i++)
					{
						WebDavResult result = (WebDavResult)completedTransfers[i];
						results[i] = result;
						IntPtr transfer;

						if (idTransferMap.TryGetValue(result.Id, out transfer))
						{
							inProgressTransfers.Remove(transfer);
						}

						if (!result.IsResumable)
						{
							idTransferMap.Remove(result.Id);
						}
					}

					// The count was taken under the same lock that OnTransferCompleted holds while
					// adding, so exactly the results copied above are removed.
					completedTransfers.RemoveRange(0, count);

					return results;
				}
			}
		}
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
		/// Holds the last code the native side sent with CALLBACK_RESULT; nothing here resets it
		/// between connections.
		/// </summary>
		public CompletionCode DisconnectionReason => completionCode;
        public string HomeDir => "/";
        public string Host { get; set; }
		public bool IsCommandReplyLogEnabled { get; set; }
		/// <summary>
		/// Set to true only by the CALLBACK_PAUSE_GET_SUPPORTED callback and never set back to
		/// false.
		/// </summary>
		public bool IsPauseDownloadSupported { get; private set; }
		public bool IsPauseTransferSupported { get; } = true;
        public SecretString Password { get; set; }
		public int Port { get; set; }
		public string ProxyHost { get; set; }
		public SecretString ProxyPassword { get; set; }
		public int ProxyPort { get; set; }
		public ProxyResolveHint ProxyResolveHint { get; set; }
		public ProxyType ProxyType { get; set; }
		public string ProxyUser { get; set; }
		public string ResourcePath { get; set; }
		public string SshKeyData { get; set; }
		public SecretString SshKeyPassword { get; set; }
		public string SshKeyPath { get; set; }
		public ConnectionState State => state;
        public uint TransferBufferSize { get; set; }
		/// <summary>
		/// Clamps to the range 1..100: 0 or -5 become 1, 7 stays 7, 250 becomes 100. Connect passes
		/// the value to CreateContext, so a change after Connect reaches the native side only on
		/// the next Connect. PauseTransfer reads the field directly.
		/// </summary>
		public int TransferChannelCount
		{
			get => transferChannelCount;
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
		public bool UseAgent { get; set; }
		public string User { get; set; }
		public bool UseSsl { get; set; }
		public short VerboseLevel { get; set; }

		/// <summary>
		/// Copies the table under lock(instances), then checks each instance under its own lock,
		/// holding only one of the two locks at a time. Connect takes them in the opposite nesting,
		/// instance first and then the table. Returns null when no registered instance has this
		/// context.
		/// </summary>
		public static WebDavClient InstanceFromContext(IntPtr context)
		{
			object[] snapshot;
			lock (instances)
			{
				snapshot = instances.ToArray();
			}

			for (int count = snapshot.Length, index = 0; index < count; index++)
			{
				WebDavClient instance = (WebDavClient)snapshot[index];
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
		/// Does nothing if the id is unknown or there is no context. Otherwise it aborts only the
		/// native transfer mapped to the id.
		/// </summary>
		public void Abort(IntPtr transferId)
		{
			lock (this)
			{
				if (idTransferMap.TryGetValue(transferId, out IntPtr transfer))
				{
					if (context != IntPtr.Zero)
					{
						WebDavNativeAPI.Abort(context, transfer);
					}
				}
			}
		}
		/// <summary>
		/// Passes IntPtr.Zero as the transfer, which is the call form used here to abort everything
		/// on the context. While the call runs, the state reads Disconnecting.
		/// </summary>
		public void AbortAll()
		{
			lock (this)
			{
				ConnectionState previousState = state;
				state = ConnectionState.Disconnecting;

				if (context != IntPtr.Zero)
				{
					WebDavNativeAPI.Abort(context, IntPtr.Zero);
				}

				// The previous state is restored only if nothing changed it during the native
				// call. A callback on this thread can still enter, because the monitor is
				// re-entrant. For example, if OnDisconnected set Disconnected, that value is kept.
				if (state == ConnectionState.Disconnecting)
				{
					state = previousState;
				}
			}
		}
		/// <summary>
		/// Returns FAIL_ALREADY_CONNECTED if a context exists and FAIL_OUT_OF_MEMORY if
		/// CreateContext yields none. A negative native Connect code releases the context and is
		/// returned as a CompletionCode. SUCCESS means the attempt started: the state is Connecting
		/// until CALLBACK_CONNECTED arrives.
		/// </summary>
		public CompletionCode Connect()
		{
			lock (this)
            {
				if (context != IntPtr.Zero)
				{
					return CompletionCode.FAIL_ALREADY_CONNECTED;
				}

				lock (instances)
				{
					// The table lock is held from here until the slot is taken, so no other
					// Connect can receive the same freeHandle.
					context = WebDavNativeAPI.CreateContext((ushort)freeHandle, callback, (byte)TransferChannelCount);
					if (context == IntPtr.Zero)
					{
						return CompletionCode.FAIL_OUT_OF_MEMORY;
					}

					WebDavNativeAPI.SetTransferBufferSize(context, TransferBufferSize);

					short code = WebDavNativeAPI.Connect(context);
					if (code < 0)
					{
						WebDavNativeAPI.Release(context);
						context = IntPtr.Zero;
						return (CompletionCode)code;
					}

					state = ConnectionState.Connecting;

					instances[freeHandle] = this;
					handle = freeHandle;
					// Finds the next free slot, growing the table if none is left. Trace: [null] →
					// A connects at 0 → IndexOf gives -1 → freeHandle 1, table [A, null]; then B
					// connects at 1 → table [A, B, null], freeHandle 2.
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
		/// Pattern shared by the queued operations: each source path is converted to native UTF-8,
		/// queued on the context with AddItem and freed at once. Then the operation call receives
		/// only the destination and returns a transfer. A zero transfer, no context or a
		/// Disconnecting state all give IntPtr.Zero.
		/// </summary>
		public IntPtr Copy(string remotePath, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
		{
			lock (this)
			{
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
				{
					IntPtr pathPointer = DaldevelProtocolsHelper.NativeUtf8FromString(remotePath);
					WebDavNativeAPI.AddItem(context, pathPointer, 1);
					DaldevelProtocolsHelper.FreeNativeUtf8(pathPointer);

					IntPtr destinationPointer = DaldevelProtocolsHelper.NativeUtf8FromString(remoteDestinationDirectoryPath);
					IntPtr transfer = WebDavNativeAPI.Copy(context, destinationPointer, (byte)transferMode);
					IntPtr transferId = AddProgressTransfer(transfer);
					DaldevelProtocolsHelper.FreeNativeUtf8(destinationPointer);

					return transferId;
				}
				return IntPtr.Zero;
			}
		}
		/// <summary>
		/// All paths are queued before one Copy call, so the whole batch gets a single transfer and
		/// id. An empty array queues nothing but still calls Copy.
		/// </summary>
		public IntPtr Copy(string[] remotePaths, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
		{
			lock (this)
			{
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
				{
					foreach (String remotePath in remotePaths)
					{
						IntPtr pathPointer = DaldevelProtocolsHelper.NativeUtf8FromString(remotePath);
						WebDavNativeAPI.AddItem(context, pathPointer, 1);
						DaldevelProtocolsHelper.FreeNativeUtf8(pathPointer);
					}

					IntPtr destinationPointer = DaldevelProtocolsHelper.NativeUtf8FromString(remoteDestinationDirectoryPath);
					IntPtr transfer = WebDavNativeAPI.Copy(context, destinationPointer, (byte)transferMode);
					IntPtr transferId = AddProgressTransfer(transfer);
					DaldevelProtocolsHelper.FreeNativeUtf8(destinationPointer);

					return transferId;
				}
				return IntPtr.Zero;
			}
		}
		/// <summary>
		/// Same queue-then-start pattern, except Delete takes no destination and no transfer mode.
		/// </summary>
		public IntPtr Delete(string remotePath)
		{
			lock (this)
			{
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
				{
					IntPtr pathPointer = DaldevelProtocolsHelper.NativeUtf8FromString(remotePath);
					WebDavNativeAPI.AddItem(context, pathPointer, 1);
					DaldevelProtocolsHelper.FreeNativeUtf8(pathPointer);

					IntPtr transfer = WebDavNativeAPI.Delete(context);

					return AddProgressTransfer(transfer);
				}
				return IntPtr.Zero;
			}
		}
		public IntPtr Delete(string[] remotePaths)
		{
			lock (this)
			{
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
				{
					foreach (String remotePath in remotePaths)
					{
						IntPtr pathPointer = DaldevelProtocolsHelper.NativeUtf8FromString(remotePath);
						WebDavNativeAPI.AddItem(context, pathPointer, 1);
						DaldevelProtocolsHelper.FreeNativeUtf8(pathPointer);
					}

					IntPtr transfer = WebDavNativeAPI.Delete(context);

					return AddProgressTransfer(transfer);
				}
				return IntPtr.Zero;
			}
		}
		/// <summary>
		/// Only marks the state and asks the native side to disconnect. The context is cleared and
		/// Disconnected is raised later, when CALLBACK_DISCONNECTED reaches OnDisconnected. Until
		/// then, every operation returns IntPtr.Zero.
		/// </summary>
		public void Disconnect()
		{
			lock (this)
			{
				this.state = ConnectionState.Disconnecting;

				if (context != IntPtr.Zero)
                {
					WebDavNativeAPI.Disconnect(context);
				}
			}
		}
		/// <summary>
		/// The caller's array is pinned so the native side gets a fixed address of data.Length
		/// bytes. The pin is recorded under that address and freed in OnTransferCompleted when the
		/// result's Buffer equals it.
		/// </summary>
		public IntPtr Download(string remotePath, byte[] data)
		{
			lock (this)
			{
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
				{
					IntPtr pathPointer = DaldevelProtocolsHelper.NativeUtf8FromString(remotePath);

					GCHandle bufferHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
					IntPtr pointer = Marshal.UnsafeAddrOfPinnedArrayElement(data, 0);
					bufferHandles.Add(pointer, bufferHandle);

					IntPtr transfer = WebDavNativeAPI.GetToMem(context, pointer, (uint)data.Length, pathPointer);
					// With no transfer there is nothing for OnTransferCompleted to match, so the
					// pin is released here.
					if (transfer == IntPtr.Zero)
					{
						bufferHandle.Free();
						bufferHandles.Remove(pointer);
					}
					IntPtr transferId = AddProgressTransfer(transfer);

					DaldevelProtocolsHelper.FreeNativeUtf8(pathPointer);
					return transferId;
				}
				return IntPtr.Zero;
			}
		}
		/// <summary>
		/// Same as the remote operations, but Get writes the queued remote paths into the given
		/// destination directory.
		/// </summary>
		public IntPtr Download(string remotePath, string destinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
		{
			lock (this)
			{
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
				{
					IntPtr pathPointer = DaldevelProtocolsHelper.NativeUtf8FromString(remotePath);
					WebDavNativeAPI.AddItem(context, pathPointer, 1);
					DaldevelProtocolsHelper.FreeNativeUtf8(pathPointer);

					IntPtr destinationPointer = DaldevelProtocolsHelper.NativeUtf8FromString(destinationDirectoryPath);
					IntPtr transfer = WebDavNativeAPI.Get(context, destinationPointer, (byte)transferMode);
					IntPtr transferId = AddProgressTransfer(transfer);
					DaldevelProtocolsHelper.FreeNativeUtf8(destinationPointer);

					return transferId;
				}
				return IntPtr.Zero;
			}
		}
		public IntPtr Download(string[] remotePaths, string destinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
		{
			lock (this)
			{
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
				{
					foreach (String remotePath in remotePaths)
					{
						IntPtr pathPointer = DaldevelProtocolsHelper.NativeUtf8FromString(remotePath);
						WebDavNativeAPI.AddItem(context, pathPointer, 1);
						DaldevelProtocolsHelper.FreeNativeUtf8(pathPointer);
					}

					IntPtr destinationPointer = DaldevelProtocolsHelper.NativeUtf8FromString(destinationDirectoryPath);
					IntPtr transfer = WebDavNativeAPI.Get(context, destinationPointer, (byte)transferMode);
					IntPtr transferId = AddProgressTransfer(transfer);
					DaldevelProtocolsHelper.FreeNativeUtf8(destinationPointer);

					return transferId;
				}
				return IntPtr.Zero;
			}
		}
		/// <summary>
		/// Looks for this id with a linear scan of pending results and removes only that one. It
		/// prunes the maps the same way the CompletedTransfers property does. Returns null if the
		/// transfer has not finished or was already drained.
		/// </summary>
		public IDaldevelProtocolsResult GetCompletedTransfer(IntPtr transferId)
		{
			lock (this)
			{
				for (int count = completedTransfers.Count, index = 0; index < count; index++)
				{
					WebDavResult result = (WebDavResult)completedTransfers[index];
					if (result.Id == transferId)
					{
						completedTransfers.RemoveAt(index);

						if (idTransferMap.TryGetValue(transferId, out IntPtr transfer))
						{
							inProgressTransfers.Remove(transfer);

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
		/// Delegates to the draining CompletedTransfers property, so results returned here are gone
		/// from the queue afterwards.
		/// </summary>
		public IDaldevelProtocolsResult[] GetCompletedTransfers()
		{
			WebDavResult[] results = CompletedTransfers;
			if (results != null)
			{
				return results.OfType<IDaldevelProtocolsResult>().ToArray();
			}
			return new IDaldevelProtocolsResult[0];
		}
		/// <summary>
		/// Starts a native check for the given path as a transfer. The answer arrives as a
		/// completed result for the returned id, not as this method's return value.
		/// </summary>
		public IntPtr IsConnected(string path)
		{
			lock (this)
			{
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
				{
					IntPtr pathPointer = DaldevelProtocolsHelper.NativeUtf8FromString(path);
					IntPtr transfer = WebDavNativeAPI.IsConnected(context, pathPointer);
					IntPtr transferId = AddProgressTransfer(transfer);
					DaldevelProtocolsHelper.FreeNativeUtf8(pathPointer);

					return transferId;
				}
				return IntPtr.Zero;
			}
		}
		/// <summary>
		/// The listing arrives as a completed result for the returned id.
		/// </summary>
		public IntPtr List(string path)
        {
			lock (this)
			{
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
				{
					IntPtr pathPointer = DaldevelProtocolsHelper.NativeUtf8FromString(path);
					IntPtr transfer = WebDavNativeAPI.QueryList(context, pathPointer);
					IntPtr transferId = AddProgressTransfer(transfer);
					DaldevelProtocolsHelper.FreeNativeUtf8(pathPointer);

					return transferId;
				}
				return IntPtr.Zero;
			}
		}
		/// <summary>
		/// Here the destination string is freed before the transfer is recorded; the returned id is
		/// the same either way.
		/// </summary>
		public IntPtr Move(string remotePath, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
		{
			lock (this)
			{
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
				{
					IntPtr pathPointer = DaldevelProtocolsHelper.NativeUtf8FromString(remotePath);
					WebDavNativeAPI.AddItem(context, pathPointer, 1);
					DaldevelProtocolsHelper.FreeNativeUtf8(pathPointer);

					IntPtr destinationPointer = DaldevelProtocolsHelper.NativeUtf8FromString(remoteDestinationDirectoryPath);
					IntPtr transfer = WebDavNativeAPI.Move(context, destinationPointer, (byte)transferMode);
					DaldevelProtocolsHelper.FreeNativeUtf8(destinationPointer);

					return AddProgressTransfer(transfer);
				}
				return IntPtr.Zero;
			}
		}
		public IntPtr Move(string[] remotePaths, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
		{
			lock (this)
			{
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
				{
					foreach (String remotePath in remotePaths)
					{
						IntPtr pathPointer = DaldevelProtocolsHelper.NativeUtf8FromString(remotePath);
						WebDavNativeAPI.AddItem(context, pathPointer, 1);
						DaldevelProtocolsHelper.FreeNativeUtf8(pathPointer);
					}

					IntPtr destinationPointer = DaldevelProtocolsHelper.NativeUtf8FromString(remoteDestinationDirectoryPath);
					IntPtr transfer = WebDavNativeAPI.Move(context, destinationPointer, (byte)transferMode);
					IntPtr transferId = AddProgressTransfer(transfer);
					DaldevelProtocolsHelper.FreeNativeUtf8(destinationPointer);

					return transferId;
				}
				return IntPtr.Zero;
			}
		}
		/// <summary>
		/// One path, no AddItem queue: the path goes straight to NewDir.
		/// </summary>
		public IntPtr NewDir(string path)
		{
			lock (this)
			{
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
				{
					IntPtr pathPointer = DaldevelProtocolsHelper.NativeUtf8FromString(path);
					IntPtr transfer = WebDavNativeAPI.NewDir(context, pathPointer);

					IntPtr transferId = AddProgressTransfer(transfer);

					DaldevelProtocolsHelper.FreeNativeUtf8(pathPointer);
					return transferId;
				}
				return IntPtr.Zero;
			}
		}
		/// <summary>
		/// Acts only with a single transfer channel; with more channels, or with an unknown id, the
		/// call silently does nothing.
		/// </summary>
		public void PauseTransfer(IntPtr transferId)
		{
			lock (this)
			{
				if (context != IntPtr.Zero && transferChannelCount == 1)
				{
					if (idTransferMap.TryGetValue(transferId, out IntPtr transfer))
					{
						WebDavNativeAPI.PauseTransfer(context, transfer);
					}
				}
			}
		}
		/// <summary>
		/// Returns the live TransferProgress object, which OnProgress and OnTransferCompleted
		/// update in place. Once the result is drained, the entry is gone and this returns null.
		/// </summary>
		public ITransferProgress PeekTransferProgress(IntPtr transferId)
        {
			lock (this)
			{
				if (idTransferMap.TryGetValue(transferId, out IntPtr transfer))
				{
					if (inProgressTransfers.TryGetValue(transfer, out TransferProgress progress))
					{
						return progress;
					}
				}
			}

			return null;
		}
		/// <summary>
		/// Both strings stay allocated until the native call has returned, and then both are freed.
		/// </summary>
		public IntPtr Rename(string path, string newName, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
		{
			lock (this)
			{
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
				{
					IntPtr pathPointer = DaldevelProtocolsHelper.NativeUtf8FromString(path);
					IntPtr newNamePointer = DaldevelProtocolsHelper.NativeUtf8FromString(newName);
					IntPtr transfer = WebDavNativeAPI.Rename(context, pathPointer, newNamePointer, (byte)transferMode);
					IntPtr transferId = AddProgressTransfer(transfer);
					DaldevelProtocolsHelper.FreeNativeUtf8(pathPointer);
					DaldevelProtocolsHelper.FreeNativeUtf8(newNamePointer);

					return transferId;
				}
				return IntPtr.Zero;
			}
		}
        public IntPtr Resume(IntPtr transferId, string[] overwritePaths)
        {
			lock (this)
			{
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
				{
					if (idTransferMap.TryGetValue(transferId, out IntPtr transfer))
					{
						// The AddItem flag is 0 when the transfer is an upload and 1 otherwise.
						// These are the same two values used by Upload (0) and by the remote
						// operations (1).
						byte transferItemType = TransferNativeAPI.GetTransferType(transfer) == (short)ResultType.Upload ? (byte)0 : (byte)1;

						// Listed paths are queued before resuming, and Resume is then called with
						// the same flag as ResumeSkipAll.
						foreach (String remotePath in overwritePaths)
						{
							IntPtr pathPointer = DaldevelProtocolsHelper.NativeUtf8FromString(remotePath);
							WebDavNativeAPI.AddItem(context, pathPointer, transferItemType);
							DaldevelProtocolsHelper.FreeNativeUtf8(pathPointer);
						}

						// The native side returns a transfer for the resumed work.
						// AddProgressTransfer records it, and the returned id is that transfer's
						// tag.
						transfer = WebDavNativeAPI.Resume(context, transfer, 0);
						transferId = AddProgressTransfer(transfer);

						return transferId;
                    }
				}

				return IntPtr.Zero;
			}
		}
		/// <summary>
		/// Resumes with flag 1, without queuing any paths first.
		/// </summary>
		public IntPtr ResumeOverwriteAll(IntPtr transferId)
		{
			lock (this)
			{
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
				{
					if (idTransferMap.TryGetValue(transferId, out IntPtr transfer))
                    {
						transfer = WebDavNativeAPI.Resume(context, transfer, 1);
						transferId = AddProgressTransfer(transfer);

						return transferId;
					}
				}

				return IntPtr.Zero;
			}
		}
		/// <summary>
		/// Resumes with flag 0, without queuing any paths first.
		/// </summary>
		public IntPtr ResumeSkipAll(IntPtr transferId)
		{
			lock (this)
			{
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
				{
					if (idTransferMap.TryGetValue(transferId, out IntPtr transfer))
					{
						transfer = WebDavNativeAPI.Resume(context, transfer, 0);
						transferId = AddProgressTransfer(transfer);

						return transferId;
					}
				}

				return IntPtr.Zero;
			}
		}
		/// <summary>
		/// Unlike PauseTransfer, this has no channel-count check.
		/// </summary>
		public void UnpauseTransfer(IntPtr transferId)
		{
			lock (this)
			{
				if (context != IntPtr.Zero)
				{
					if (idTransferMap.TryGetValue(transferId, out IntPtr transfer))
					{
						WebDavNativeAPI.UnpauseTransfer(context, transfer);
					}
				}
			}
		}
		/// <summary>
		/// Pins the caller's array like the memory Download does. The pin is freed when a completed
		/// result reports this address as its Buffer.
		/// </summary>
		public IntPtr Upload(byte[] data, string remotePath)
		{
			lock (this)
			{
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
				{
					IntPtr pathPointer = DaldevelProtocolsHelper.NativeUtf8FromString(remotePath);

					GCHandle bufferHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
					IntPtr pointer = Marshal.UnsafeAddrOfPinnedArrayElement(data, 0);
					bufferHandles.Add(pointer, bufferHandle);

					IntPtr transfer = WebDavNativeAPI.PutFromMem(context, pathPointer, pointer, (uint)data.Length);
					IntPtr transferId = AddProgressTransfer(transfer);
					DaldevelProtocolsHelper.FreeNativeUtf8(pathPointer);

					return transferId;
				}

				return IntPtr.Zero;
			}
		}
		public IntPtr Upload(string path, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
		{
			lock (this)
			{
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
				{
					IntPtr pathPointer = DaldevelProtocolsHelper.NativeUtf8FromString(path);
					// Flag 0 marks a local source path, while the remote operations queue with 1.
					WebDavNativeAPI.AddItem(context, pathPointer, 0);
					DaldevelProtocolsHelper.FreeNativeUtf8(pathPointer);

					IntPtr destinationPointer = DaldevelProtocolsHelper.NativeUtf8FromString(remoteDestinationDirectoryPath);
					IntPtr transfer = WebDavNativeAPI.Put(context, destinationPointer, (byte)transferMode);
					IntPtr transferId = AddProgressTransfer(transfer);
					DaldevelProtocolsHelper.FreeNativeUtf8(destinationPointer);

					return transferId;
				}

				return IntPtr.Zero;
			}
		}
		public IntPtr Upload(string[] paths, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
		{
			lock (this)
			{
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
				{
					foreach (String path in paths)
					{
						IntPtr pathPointer = DaldevelProtocolsHelper.NativeUtf8FromString(path);
						WebDavNativeAPI.AddItem(context, pathPointer, 0);
						DaldevelProtocolsHelper.FreeNativeUtf8(pathPointer);
					}

					IntPtr destinationPointer = DaldevelProtocolsHelper.NativeUtf8FromString(remoteDestinationDirectoryPath);
					IntPtr transfer = WebDavNativeAPI.Put(context, destinationPointer, (byte)transferMode);
					IntPtr transferId = AddProgressTransfer(transfer);
					DaldevelProtocolsHelper.FreeNativeUtf8(destinationPointer);

					return transferId;
				}

				return IntPtr.Zero;
			}
		}



		/// <summary>
		/// Single entry point for all native callbacks. The handle selects the instance from the
		/// slot table. The return value goes back to the native side: a string pointer, a value or
		/// a response code for the cases that answer, and 0 otherwise. Exceptions are caught so
		/// they do not unwind into native code, and the first one is kept in callbackException.
		/// </summary>
		private static long OnCallbackFromNative(UInt16 handle, UInt16 method, Int64 p)
		{
			WebDavClient instance;

			lock (instances)
			{
				instance = (WebDavClient)instances[handle];
			}

			try
			{
				switch ((MethodId)method)
				{
					case MethodId.CALLBACK_NEED_STRING:
						// The UTF-8 pointer handed out here comes back through
						// CALLBACK_RELEASE_STRING, which frees it.
						return (long)instance.OnNeedString((ushort)p);

					case MethodId.CALLBACK_RELEASE_STRING:
						instance.OnReleaseString((IntPtr)p);
						break;

					case MethodId.CALLBACK_NEED_VALUE:
						return instance.OnNeedValue((ushort)p);

					case MethodId.CALLBACK_RESULT:
						// Stored only; DisconnectionReason reads it.
						instance.completionCode = (CompletionCode)p;
						break;

					case MethodId.CALLBACK_DISCONNECTED:
						instance.OnDisconnected();
						break;

					case MethodId.CALLBACK_LOG:
						{
							// For these cases, p is the address of a native argument struct,
							// copied into a managed struct before use.
							CallbackArgsLog log = (CallbackArgsLog)Marshal.PtrToStructure((IntPtr)p, typeof(CallbackArgsLog));
							instance.OnLog(log.Type, log.Text);
							break;
						}

					case MethodId.CALLBACK_FILE_EXISTS:
						return instance.OnFileExists((IntPtr)p);

					case MethodId.CALLBACK_SSH_SERVER_AUTHENTICATION:
						{
							CallbackArgsSshServerAuthentication authentication = (CallbackArgsSshServerAuthentication)Marshal.PtrToStructure((IntPtr)p, typeof(CallbackArgsSshServerAuthentication));
							return instance.OnSshServerAuthentication(authentication.Code, authentication.FingerPrint);
						}

					case MethodId.CALLBACK_SSL_CERTIFICATE_VERIFY:
						{
							CallbackArgsSslCertificateVerify verify = (CallbackArgsSslCertificateVerify)Marshal.PtrToStructure((IntPtr)p, typeof(CallbackArgsSslCertificateVerify));
							return instance.OnSslCertificateVerify(verify.Reason, verify.CertificateDer, (int)verify.Size);
						}

					case MethodId.CALLBACK_CONNECTED:
						instance.OnConnected();
						break;

					case MethodId.CALLBACK_TRANSFER_COMPLETED:
						instance.OnTransferCompleted((IntPtr)p);
						break;

					case MethodId.CALLBACK_PROGRESS_2:
						{
							CallbackArgsProgress2 progress = (CallbackArgsProgress2)Marshal.PtrToStructure((IntPtr)p, typeof(CallbackArgsProgress2));
							instance.OnProgress(progress.Transfer, progress.Progress, progress.Size, progress.Index);
							break;
						}

					case MethodId.CALLBACK_PAUSE_GET_SUPPORTED:
						instance.IsPauseDownloadSupported = true;
						break;
				}
			}
			catch (Exception e)
			{
				instance.RecordCallbackException(e);
			}

			return 0;
		}
		/// <summary>
		/// Runs on a pool thread with the (context, handle) pair captured by OnDisconnected, so the
		/// release happens outside the callback. The slot is cleared only after Release returns.
		/// freeHandle then becomes the lowest free slot: [A, B, null] with B released gives [A,
		/// null, null] and freeHandle 1.
		/// </summary>
		private void ReleaseContext(object info)
        {
			Tuple<IntPtr, int> released = (Tuple<IntPtr, int>)info;
			WebDavNativeAPI.Release(released.Item1);

			lock (instances)
			{
				int index = released.Item2;
				instances[index] = null;
				freeHandle = instances.IndexOf(null);
			}
		}

		/// <summary>
		/// The id handed to callers is the native transfer tag, not the transfer pointer. If the
		/// tag is already mapped, as can happen after a resume, it is mapped to the new transfer. A zero transfer adds nothing and returns IntPtr.Zero.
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
		/// Completes the Connecting state set by Connect; the event is raised on the callback's
		/// thread.
		/// </summary>
		private void OnConnected()
		{
			state = ConnectionState.Connected;

			Connected?.Invoke(this, null);
		}
		private void OnDisconnected()
		{
			lock (this)
            {
				// Context and handle are captured before being cleared, so the pool thread
				// releases the right context and frees the right slot.
				ThreadPool.QueueUserWorkItem(new WaitCallback(ReleaseContext), Tuple.Create(context, handle));

				context = IntPtr.Zero;
				state = ConnectionState.Disconnected;

				// Passwords obtained from handlers are forgotten, so the next connection asks
				// again. The remembered SSH fingerprint and certificate hash are not cleared here.
				cachedPassword = null;
				cachedProxyPassword = null;
				cachedSshKeyPassword = null;
			}

			// Raised after the lock is released.
			Disconnected?.Invoke(this, null);
		}
		/// <summary>
		/// The handler's answer is passed to native code as a number; with no handler the file is
		/// skipped.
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
		private void OnLog(UInt16 logType, IntPtr utf8Text)
		{
			if (Log != null)
			{
				string text = DaldevelProtocolsHelper.StringFromNativeUtf8(utf8Text);
				Log(this, (LogType)logType, text);
			}
		}
		/// <summary>
		/// Answers a native request for a setting as a native UTF-8 pointer; an unknown id gets
		/// IntPtr.Zero.
		/// </summary>
		private IntPtr OnNeedString(UInt16 stringId)
		{
			StringId id = (StringId)stringId;

            switch (id)
			{
				case StringId.ID_STRING_USER:
					return DaldevelProtocolsHelper.NativeUtf8FromString(User);

				case StringId.ID_STRING_HOST:
					return DaldevelProtocolsHelper.NativeUtf8FromString(Host);

				case StringId.ID_STRING_PASSWORD:
				{
					// A password is looked up in order: the Password property, then the value
					// cached for this connection, then the NeedPassword handler, whose answer is
					// cached. The proxy and key passwords below follow the same order.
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

					return password.GetUtf8();
				}

				case StringId.ID_STRING_PROXY_HOST:
					return DaldevelProtocolsHelper.NativeUtf8FromString(ProxyHost);

				case StringId.ID_STRING_PROXY_USER:
					return DaldevelProtocolsHelper.NativeUtf8FromString(ProxyUser);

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

					return password.GetUtf8();
				}

				case StringId.ID_STRING_PROXY_SSH_KEY_TEXT:
					return DaldevelProtocolsHelper.NativeUtf8FromString(SshKeyData);

				case StringId.ID_STRING_PROXY_SSH_KEY_PATH:
					return DaldevelProtocolsHelper.NativeUtf8FromString(SshKeyPath);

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

					return password.GetUtf8();
				}

				case StringId.ID_STRING_SSH_KNOWNHOSTS_PATH:
					return DaldevelProtocolsHelper.NativeUtf8FromString(DaldevelProtocols.SshKnownHostsPath);

				case StringId.ID_STRING_SSL_CERTIFICATE_KNOWNHOSTS_PATH:
					return DaldevelProtocolsHelper.NativeUtf8FromString(DaldevelProtocols.SslCertificateKnownHostsPath);

				case StringId.ID_STRING_WEBDAV_RESOURCE_PATH:
					return DaldevelProtocolsHelper.NativeUtf8FromString(ResourcePath);
			}

			return IntPtr.Zero;
		}
		/// <summary>
		/// Answers a native request for a number. Booleans are sent as 1 or 0, and unknown ids get
		/// 0.
		/// </summary>
		private Int64 OnNeedValue(UInt16 valueId)
		{
			ValueId id = ((ValueId)valueId);

			switch (id)
			{
				case ValueId.ID_VALUE_PORT:
					return Port;

				case ValueId.ID_VALUE_USE_SSL:
					return UseSsl ? 1 : 0;

				case ValueId.ID_VALUE_PROXY_PORT:
					return ProxyPort;

				case ValueId.ID_VALUE_PROXY_TYPE:
					return (int)ProxyType;

				case ValueId.ID_VALUE_PROXY_RESOLVE_HINT:
					return (int)ProxyResolveHint;

				case ValueId.ID_VALUE_VERBOSE_LEVEL:
					return VerboseLevel;

				case ValueId.ID_VALUE_NO_COMMAND_REPLY_LOG:
					// Inverted: an enabled log is sent as 0 and a disabled one as 1.
					return IsCommandReplyLogEnabled ? 0 : 1;

				case ValueId.ID_VALUE_USE_AGENT:
					return (long)(UseAgent ? 1 : 0);
            }

			return 0;
		}
		/// <summary>
		/// Updates the stored progress under the lock, then raises Progress outside it. The event
		/// is keyed by the transfer tag, the same id the operations returned.
		/// </summary>
		private void OnProgress(IntPtr transfer, UInt64 progress, UInt64 size, UInt16 index)
		{
			lock (this)
			{
				if (inProgressTransfers.TryGetValue(transfer, out TransferProgress transferProgress))
				{
					transferProgress.Progress = (long)progress;
					transferProgress.Size = (long)size;
				}
			}

			Progress?.Invoke(this, TransferNativeAPI.GetTransferTag(transfer), progress, size);
		}
		/// <summary>
		/// Frees a string handed out by OnNeedString once native code has finished with it.
		/// </summary>
		private void OnReleaseString(IntPtr str)
		{
			Marshal.FreeHGlobal(str);
		}
		/// <summary>
		/// The first fingerprint shown to the handler is remembered unless the handler aborts.
		/// After that, the same fingerprint gets a one-time update without asking, and a different
		/// one is denied. With no handler, the key is denied.
		/// </summary>
		private Int16 OnSshServerAuthentication(UInt16 code, IntPtr utf8FingerPrint)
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

					return (short)SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ONE_TIME;
				}

				if (SshServerAuthentication != null)
				{
					SshServerAuthenticationResponse response = SshServerAuthentication(this, (SshServerAuthenticationCode)code, fingerPrint);
					if (response != SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ABORT)
					{
						sshFingerPrint = fingerPrint;
					}
					return (short)response;
                }
			}

			return (short)SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ABORT;
		}
		private Int16 OnSslCertificateVerify(UInt16 reason, IntPtr certificateDer, int certificateSize)
		{
			lock (this)
            {
				// Copies certificateSize bytes of DER data from native memory into a managed array
				// before building the certificate.
				byte[] der = new byte[certificateSize];
				Marshal.Copy(certificateDer, der, 0, certificateSize);

				X509Certificate certificate = new X509Certificate(der);

				// Once a certificate hash has been remembered, a matching hash is accepted one
				// time without asking and any other is aborted.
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

				if (SslCertificateVerify != null)
				{
					SslCertificateVerifyResponse response = SslCertificateVerify(this, (SslCertificateVerifyCode)reason, certificate);
					// Only a ONE_TIME answer is remembered, whereas the SSH check remembers any
					// answer other than abort. With no handler, the certificate is aborted.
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
		/// Marks the stored progress complete with the final size and progress read from the
		/// transfer. It then queues the result, unpins a memory buffer the result points at, and
		/// raises Completed outside the lock. The event carries no id, so listeners drain results
		/// to see which transfer finished.
		/// </summary>
		private void OnTransferCompleted(IntPtr transfer)
		{
			lock (this)
			{
				if (inProgressTransfers.TryGetValue(transfer, out TransferProgress progress))
                {
					progress.Completed = true;
					progress.Size = TransferNativeAPI.GetTransferSize(transfer);
					progress.Progress = TransferNativeAPI.GetTransferProgress(transfer);
				}

				// Built last: the result releases a transfer that cannot be resumed.
				WebDavResult result = new WebDavResult(transfer);
				completedTransfers.Add(result);

				IntPtr pointer = result.Buffer;
				if (pointer != IntPtr.Zero && bufferHandles.TryGetValue(pointer, out GCHandle bufferHandle))
				{
					bufferHandle.Free();
					bufferHandles.Remove(pointer);
				}
			}

			Completed?.Invoke(this, null);
		}
		/// <summary>
		/// Only the first exception is kept; later ones are dropped.
		/// </summary>
		private void RecordCallbackException(Exception e)
        {
			if (callbackException == null)
			{
				callbackException = e;
			}
		}

		/// <summary>
		/// WebDavResult objects added by OnTransferCompleted and removed by CompletedTransfers or
		/// GetCompletedTransfer.
		/// </summary>
		private ArrayList completedTransfers;
		/// <summary>
		/// Pins for memory uploads and downloads, keyed by the pinned array's address.
		/// </summary>
		private Dictionary<IntPtr, GCHandle> bufferHandles;
		/// <summary>
		/// Live progress keyed by native transfer pointer; an entry is removed when its result is
		/// drained.
		/// </summary>
		private Dictionary<IntPtr, TransferProgress> inProgressTransfers;
		/// <summary>
		/// Maps the tag returned to callers to the current native transfer pointer.
		/// </summary>
		private Dictionary<IntPtr, IntPtr> idTransferMap;
		/// <summary>
		/// Passwords returned by the Need*Password handlers, kept until OnDisconnected.
		/// </summary>
		private SecretString cachedPassword;
		private SecretString cachedProxyPassword;
		private SecretString cachedSshKeyPassword;
		private Exception callbackException;
		/// <summary>
		/// IntPtr.Zero means no native context; every operation checks it.
		/// </summary>
		private IntPtr context;
		/// <summary>
		/// This instance's slot in instances; OnDisconnected passes it to ReleaseContext.
		/// </summary>
		private int handle;
		private CompletionCode completionCode;
		/// <summary>
		/// Remembered fingerprint and hash; nothing shown clears them, so they carry over to later
		/// connections of this instance.
		/// </summary>
		private string sshFingerPrint;
		private string sslCertificateHash;
        private ConnectionState state;
		private short transferChannelCount;

		/// <summary>
		/// A mutable object shared by reference through PeekTransferProgress and updated in place
		/// by the callbacks.
		/// </summary>
		public class TransferProgress : ITransferProgress
		{
			public bool Completed
            {
				get;
				set;
            }

			public long Progress
			{
				get;
				set;
			}

			public long Size
			{
				get;
				set;
			}
		}
    }
}
