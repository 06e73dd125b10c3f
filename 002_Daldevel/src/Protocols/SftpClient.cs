/*
 * Wraps a native SFTP engine behind a managed client. Connection settings live in properties, and
 * the native side pulls them back through one static callback that routes by a small integer
 * handle into a static instance table. Each file operation queues its paths with AddItem, starts a
 * native transfer and registers it, so callers get back the transfer's tag as an id. Progress and
 * completion arrive through the callback, update per-transfer progress records and collect results
 * that callers later drain. Most public members and callback handlers lock the client object, and
 * the instance table has its own lock.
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
	/// Transfers are known by two keys: the native transfer pointer, which keys progress records,
	/// and the tag read from it, which callers hold; idTransferMap translates tag to pointer. Each
	/// id-returning method returns IntPtr.Zero instead of an id when there is no context or native
	/// code returns no transfer.
	/// </summary>
	public class SftpClient : IDaldevelProtocolsRemoteCopyClient, IDaldevelProtocolsClient, IBaseDaldevelProtocolsClient, IDaldevelProtocolsTransferStatus
	{
		/// <summary>
		/// Live record for one native transfer, changed under the client lock by OnProgress and
		/// OnTransferCompleted. PeekTransferProgress hands out this same object, so callers see
		/// later updates without calling again.
		/// </summary>
		public class TransferProgress : ITransferProgress
		{
			public bool Completed { get; set; }
			public long Progress { get; set; }
			public long Size { get; set; }
		}

		public bool IsPauseTransferSupported { get; } = true;

		/// <summary>
		/// Defaults are port 22 and a transfer buffer size of 50000. The buffer size is only sent
		/// to native code inside Connect, so changing it while connected has no effect until the
		/// next connection. A new client starts Disconnected with no context.
		/// </summary>
		public SftpClient()
		{
			native = new DsftpNative();
			Port = 22;
			TransferBufferSize = 50000;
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
		public event NeedSecretStringHandler NeedKeyPassword;
		public event NeedSecretStringHandler NeedPassword;
		public event NeedSecretStringHandler NeedProxyPassword;
		public event MultiProgressEventHandler Progress;
		public event SshServerAuthenticationHandler SshServerAuthentication;
		public event SslCertificateVerifyHandler SslCertificateVerify;

		/// <summary>
		/// Counts results collected by OnTransferCompleted that have not yet been drained by
		/// CompletedTransfers or GetCompletedTransfer.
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
		/// Reading this property drains the queue: every collected result is returned once and
		/// removed. For each result the progress record is dropped, and the tag-to-transfer mapping
		/// is dropped too unless the result is resumable, because the Resume methods find the
		/// native transfer only through that mapping. Example: a resumable download with tag T
		/// completes; after one read, PeekTransferProgress(T) returns null, but Resume(T, ...)
		/// still works.
		/// </summary>
		public SftpResult[] CompletedTransfers
		{
			get
			{
				lock (this)
				{
					int tCount = completedTransfers.Count;
					SftpResult[] tResults = new SftpResult[tCount];
					for (int i = 0; i < tCount; i++)
					{
						SftpResult tResult = (SftpResult)completedTransfers[i];
						tResults[i] = tResult;
						IntPtr tTransferId;
						if (idTransferMap.TryGetValue(tResult.Id, out tTransferId))
						{
							inProgressTransfers.Remove(tTransferId);
						}
						if (!tResult.IsResumable)
						{
							idTransferMap.Remove(tResult.Id);
						}
					}
					// RemoveRange uses the count taken at the start, which still matches the list
					// because OnTransferCompleted needs the same lock to add.
					completedTransfers.RemoveRange(0, tCount);
					return tResults;
				}
			}
		}

		/// <summary>
		/// IntPtr.Zero before Connect succeeds and after OnDisconnected; InstanceFromContext
		/// matches against this value.
		/// </summary>
		public IntPtr Context
		{
			get
			{
				return context;
			}
		}

		/// <summary>
		/// Counts progress records, which include finished transfers until their results are
		/// drained, not only running ones.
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

		/// <summary>
		/// Holds the last code delivered by the native result callback; Connect does not reset it.
		/// </summary>
		public CompletionCode DisconnectionReason
		{
			get
			{
				return disconnectionReason;
			}
		}

		/// <summary>
		/// Null when there is no context; otherwise the native home directory, converted from
		/// UTF-8.
		/// </summary>
		public string HomeDir
		{
			get
			{
				string tHome = null;
				lock (this)
				{
					if (context != IntPtr.Zero)
					{
						tHome = DaldevelProtocolsHelper.StringFromNativeUtf8(native.GetHomeDir(context));
					}
				}
				return tHome;
			}
		}

		public int TransferChannelCount
		{
			get
			{
				return 1;
			}
		}

		public string Host { get; set; }

		/// <summary>
		/// The flag is stored even while disconnected and pushed to native code immediately when a
		/// context exists. Connect pushes it again after every successful connection, so a value
		/// set beforehand is applied.
		/// </summary>
		public bool IsShowingHiddenFiles
		{
			get
			{
				return isShowingHiddenFiles;
			}
			set
			{
				lock (this)
				{
					isShowingHiddenFiles = value;
					if (context != IntPtr.Zero)
					{
						native.SetShowHidden(context, (byte)(isShowingHiddenFiles ? 1 : 0));
					}
				}
			}
		}

		public SecretString Password { get; set; }

		public int Port { get; set; }

		public string ProxyHost { get; set; }

		public SecretString ProxyPassword { get; set; }

		public int ProxyPort { get; set; }

		public ProxyResolveHint ProxyResolveHint { get; set; }

		public ProxyType ProxyType { get; set; }

		public string ProxyUser { get; set; }

		public string ServerCommand { get; set; }

		public string SshKeyData { get; set; }

		public SecretString SshKeyPassword { get; set; }

		public string SshKeyPath { get; set; }

		/// <summary>
		/// Becomes Connected in the connected callback, Disconnecting in Disconnect and during
		/// AbortAll, and Disconnected in the disconnected callback; Connect itself does not change
		/// it.
		/// </summary>
		public ConnectionState State
		{
			get
			{
				return state;
			}
		}

		public uint TransferBufferSize { get; set; }

		public bool UseAgent { get; set; }

		public string User { get; set; }

		public short VerboseLevel { get; set; }

		/// <summary>
		/// Linear search of the instance table for the client that owns a native context. Returns
		/// null when none matches, including after OnDisconnected has cleared the context.
		/// </summary>
		public static SftpClient InstanceFromContext(IntPtr context)
		{
			// The instances are copied under the instances lock, which is released before any
			// client lock is taken, so the two locks are never held in opposite order.
			object[] tInstances;
			lock (instances)
			{
				tInstances = instances.ToArray();
			}
			for (int c = tInstances.Length, i = 0; i < c; i++)
			{
				SftpClient tInstance = (SftpClient)tInstances[i];
				if (tInstance == null)
				{
					continue;
				}
				// Each candidate's context is read under its own lock, because Connect and
				// OnDisconnected write it under that lock.
				lock (tInstance)
				{
					if (tInstance.context == context)
					{
						return tInstance;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// The caller's id is the transfer tag and is translated to the native transfer pointer;
		/// unknown ids or a missing context are ignored without error.
		/// </summary>
		public void Abort(IntPtr transferId)
		{
			lock (this)
			{
				IntPtr tTransferId;
				if (idTransferMap.TryGetValue(transferId, out tTransferId))
				{
					if (context != IntPtr.Zero)
					{
						native.Abort(context, tTransferId);
					}
				}
			}
		}

		public void AbortAll()
		{
			lock (this)
			{
				// The state is set before aborting, so new memory transfers are refused while the
				// abort runs, and is restored afterwards. A zero transfer pointer aborts every transfer.
				ConnectionState tState = state;
				state = ConnectionState.Disconnecting;
				if (context != IntPtr.Zero)
				{
					native.Abort(context, IntPtr.Zero);
				}
				if (state == ConnectionState.Disconnecting)
				{
					state = tState;
				}
			}
		}

		/// <summary>
		/// Creates a native context bound to the next free slot of the instance table, applies the
		/// buffer size and connects. A negative native result releases the context and is returned
		/// as the completion code. A second call while a context exists fails without touching
		/// native code.
		/// </summary>
		public CompletionCode Connect()
		{
			lock (this)
			{
				if (context != IntPtr.Zero)
				{
					return CompletionCode.FAIL_ALREADY_CONNECTED;
				}
				// The instance table stays locked across context creation and registration, so no
				// other client can take the same freeHandle slot in between.
				lock (instances)
				{
					// The slot index goes to native code as a ushort and comes back as the handle
					// argument of OnCallbackFromNative.
					context = native.CreateContext((ushort)freeHandle, callback);
					if (context == IntPtr.Zero)
					{
						return CompletionCode.FAIL_OUT_OF_MEMORY;
					}
					native.SetTransferBufferSize(context, TransferBufferSize);
					short tResult = native.Connect(context);
					if (tResult < 0)
					{
						native.Release(context);
						context = IntPtr.Zero;
						return (CompletionCode)tResult;
					}
					else
					{
						// Example: with the table [null] and freeHandle 0, the first client takes
						// slot 0 and IndexOf(null) returns -1, so a null slot 1 is appended and
						// becomes freeHandle. A second client then takes slot 1 and the table
						// grows to three slots.
						instances[freeHandle] = this;
						handle = freeHandle;
						freeHandle = instances.IndexOf(null);
						if (freeHandle < 0)
						{
							freeHandle = instances.Count;
							instances.Add(null);
						}
						native.SetShowHidden(context, (byte)(isShowingHiddenFiles ? 1 : 0));
					}
				}
			}
			return CompletionCode.SUCCESS;
		}

		/// <summary>
		/// Queues the single source as a remote item (type 1) and hands native Copy only the
		/// destination, so the source reaches it only through the item queued just before. The
		/// source string is freed right after queuing, and the destination after the transfer is
		/// registered.
		/// </summary>
		public IntPtr Copy(string remotePath, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
		{
			lock (this)
			{
				if (context != IntPtr.Zero)
				{
					IntPtr tRemotePath = DaldevelProtocolsHelper.NativeUtf8FromString(remotePath);
					native.AddItem(context, tRemotePath, 1);
					DaldevelProtocolsHelper.FreeNativeUtf8(tRemotePath);
					IntPtr tRemoteDestinationDirectoryPath = DaldevelProtocolsHelper.NativeUtf8FromString(remoteDestinationDirectoryPath);
					IntPtr tTransfer = native.Copy(context, tRemoteDestinationDirectoryPath, (byte)transferMode);
					IntPtr tTransferId = AddProgressTransfer(tTransfer);
					DaldevelProtocolsHelper.FreeNativeUtf8(tRemoteDestinationDirectoryPath);
					return tTransferId;
				}
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Same as the single-path Copy, but every path is queued before the one native Copy call,
		/// so all of them share one transfer and one id.
		/// </summary>
		public IntPtr Copy(string[] remotePaths, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
		{
			lock (this)
			{
				if (context != IntPtr.Zero)
				{
					foreach (string tPath in remotePaths)
					{
						IntPtr tRemotePath = DaldevelProtocolsHelper.NativeUtf8FromString(tPath);
						native.AddItem(context, tRemotePath, 1);
						DaldevelProtocolsHelper.FreeNativeUtf8(tRemotePath);
					}
					IntPtr tRemoteDestinationDirectoryPath = DaldevelProtocolsHelper.NativeUtf8FromString(remoteDestinationDirectoryPath);
					IntPtr tTransfer = native.Copy(context, tRemoteDestinationDirectoryPath, (byte)transferMode);
					IntPtr tTransferId = AddProgressTransfer(tTransfer);
					DaldevelProtocolsHelper.FreeNativeUtf8(tRemoteDestinationDirectoryPath);
					return tTransferId;
				}
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Native Delete takes no path argument; the items queued here select what is deleted.
		/// </summary>
		public IntPtr Delete(string remotePath)
		{
			lock (this)
			{
				if (context != IntPtr.Zero)
				{
					IntPtr tRemotePath = DaldevelProtocolsHelper.NativeUtf8FromString(remotePath);
					native.AddItem(context, tRemotePath, 1);
					DaldevelProtocolsHelper.FreeNativeUtf8(tRemotePath);
					IntPtr tTransfer = native.Delete(context);
					return AddProgressTransfer(tTransfer);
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
					foreach (string tPath in remotePaths)
					{
						IntPtr tRemotePath = DaldevelProtocolsHelper.NativeUtf8FromString(tPath);
						native.AddItem(context, tRemotePath, 1);
						DaldevelProtocolsHelper.FreeNativeUtf8(tRemotePath);
					}
					IntPtr tTransfer = native.Delete(context);
					return AddProgressTransfer(tTransfer);
				}
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Only requests the disconnect: the context stays set until the disconnected callback runs
		/// OnDisconnected. Meanwhile the Disconnecting state set here makes the memory Download and
		/// Upload refuse new work.
		/// </summary>
		public void Disconnect()
		{
			lock (this)
			{
				state = ConnectionState.Disconnecting;
				if (context != IntPtr.Zero)
				{
					native.Disconnect(context);
				}
			}
		}

		/// <summary>
		/// Downloads into the caller's array. The transfer runs after this method returns and
		/// reports completion by callback, so the array is pinned and its address recorded in
		/// bufferHandles. OnTransferCompleted frees the pin when the finished result reports that
		/// buffer. If native code returns no transfer, the pin is released at once and IntPtr.Zero
		/// is returned.
		/// </summary>
		public IntPtr Download(string remotePath, byte[] data)
		{
			lock (this)
			{
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
				{
					IntPtr tRemotePath = DaldevelProtocolsHelper.NativeUtf8FromString(remotePath);
					GCHandle tDataHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
					IntPtr tDataPtr = Marshal.UnsafeAddrOfPinnedArrayElement(data, 0);
					bufferHandles.Add(tDataPtr, tDataHandle);
					IntPtr tTransfer = native.GetToMem(context, tDataPtr, (uint)data.Length, tRemotePath);
					if (tTransfer == IntPtr.Zero)
					{
						tDataHandle.Free();
						bufferHandles.Remove(tDataPtr);
					}
					IntPtr tTransferId = AddProgressTransfer(tTransfer);
					DaldevelProtocolsHelper.FreeNativeUtf8(tRemotePath);
					return tTransferId;
				}
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Queues the remote source as item type 1 and starts native Get with the local destination
		/// directory.
		/// </summary>
		public IntPtr Download(string remotePath, string destinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
		{
			lock (this)
			{
				if (context != IntPtr.Zero)
				{
					IntPtr tRemotePath = DaldevelProtocolsHelper.NativeUtf8FromString(remotePath);
					native.AddItem(context, tRemotePath, 1);
					DaldevelProtocolsHelper.FreeNativeUtf8(tRemotePath);
					IntPtr tDestinationDirectoryPath = DaldevelProtocolsHelper.NativeUtf8FromString(destinationDirectoryPath);
					IntPtr tTransfer = native.Get(context, tDestinationDirectoryPath, (byte)transferMode);
					IntPtr tTransferId = AddProgressTransfer(tTransfer);
					DaldevelProtocolsHelper.FreeNativeUtf8(tDestinationDirectoryPath);
					return tTransferId;
				}
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// All paths are queued first and become one native Get transfer with one id.
		/// </summary>
		public IntPtr Download(string[] remotePaths, string destinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
		{
			lock (this)
			{
				if (context != IntPtr.Zero)
				{
					foreach (string tPath in remotePaths)
					{
						IntPtr tRemotePath = DaldevelProtocolsHelper.NativeUtf8FromString(tPath);
						native.AddItem(context, tRemotePath, 1);
						DaldevelProtocolsHelper.FreeNativeUtf8(tRemotePath);
					}
					IntPtr tDestinationDirectoryPath = DaldevelProtocolsHelper.NativeUtf8FromString(destinationDirectoryPath);
					IntPtr tTransfer = native.Get(context, tDestinationDirectoryPath, (byte)transferMode);
					IntPtr tTransferId = AddProgressTransfer(tTransfer);
					DaldevelProtocolsHelper.FreeNativeUtf8(tDestinationDirectoryPath);
					return tTransferId;
				}
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Removes and returns only the result with this id and leaves the others queued; the
		/// mapping rules match those of CompletedTransfers. Returns null if no collected result has
		/// this id, including one already drained.
		/// </summary>
		public IDaldevelProtocolsResult GetCompletedTransfer(IntPtr transferId)
		{
			lock (this)
			{
				for (int c = completedTransfers.Count, i = 0; i < c; i++)
				{
					SftpResult tResult = (SftpResult)completedTransfers[i];
					if (tResult.Id == transferId)
					{
						completedTransfers.RemoveAt(i);
						IntPtr tTransferId;
						if (idTransferMap.TryGetValue(transferId, out tTransferId))
						{
							inProgressTransfers.Remove(tTransferId);
							if (!tResult.IsResumable)
							{
								idTransferMap.Remove(transferId);
							}
						}
						return tResult;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Drains through CompletedTransfers, so each result is handed out once, whichever of the
		/// two is used.
		/// </summary>
		public IDaldevelProtocolsResult[] GetCompletedTransfers()
		{
			SftpResult[] sftpResults = CompletedTransfers;
			if (sftpResults != null)
			{
				return sftpResults.OfType<IDaldevelProtocolsResult>().ToArray();
			}
			return new IDaldevelProtocolsResult[] { };
		}

		/// <summary>
		/// Starts a native directory listing for the path without queuing items. Its outcome
		/// arrives like any other transfer, as a collected result.
		/// </summary>
		public IntPtr List(string path)
		{
			lock (this)
			{
				if (context != IntPtr.Zero)
				{
					IntPtr tPath = DaldevelProtocolsHelper.NativeUtf8FromString(path);
					IntPtr tTransfer = native.QueryList(context, tPath);
					IntPtr tTransferId = AddProgressTransfer(tTransfer);
					DaldevelProtocolsHelper.FreeNativeUtf8(tPath);
					return tTransferId;
				}
			}
			return IntPtr.Zero;
		}

		public IntPtr Move(string remotePath, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
		{
			lock (this)
			{
				if (context != IntPtr.Zero)
				{
					IntPtr tRemotePath = DaldevelProtocolsHelper.NativeUtf8FromString(remotePath);
					native.AddItem(context, tRemotePath, 1);
					DaldevelProtocolsHelper.FreeNativeUtf8(tRemotePath);
					IntPtr tRemoteDestinationDirectoryPath = DaldevelProtocolsHelper.NativeUtf8FromString(remoteDestinationDirectoryPath);
					IntPtr tTransfer = native.Move(context, tRemoteDestinationDirectoryPath, (byte)transferMode);
					IntPtr tTransferId = AddProgressTransfer(tTransfer);
					DaldevelProtocolsHelper.FreeNativeUtf8(tRemoteDestinationDirectoryPath);
					return tTransferId;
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
					foreach (string tPath in remotePaths)
					{
						IntPtr tRemotePath = DaldevelProtocolsHelper.NativeUtf8FromString(tPath);
						native.AddItem(context, tRemotePath, 1);
						DaldevelProtocolsHelper.FreeNativeUtf8(tRemotePath);
					}
					IntPtr tRemoteDestinationDirectoryPath = DaldevelProtocolsHelper.NativeUtf8FromString(remoteDestinationDirectoryPath);
					IntPtr tTransfer = native.Move(context, tRemoteDestinationDirectoryPath, (byte)transferMode);
					IntPtr tTransferId = AddProgressTransfer(tTransfer);
					DaldevelProtocolsHelper.FreeNativeUtf8(tRemoteDestinationDirectoryPath);
					return tTransferId;
				}
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Creates a remote directory as a tracked transfer; like List, it passes the path
		/// directly.
		/// </summary>
		public IntPtr NewDir(string path)
		{
			lock (this)
			{
				if (context != IntPtr.Zero)
				{
					IntPtr tPath = DaldevelProtocolsHelper.NativeUtf8FromString(path);
					IntPtr tTransfer = native.NewDir(context, tPath);
					IntPtr tTransferId = AddProgressTransfer(tTransfer);
					DaldevelProtocolsHelper.FreeNativeUtf8(tPath);
					return tTransferId;
				}
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Ignored when disconnected or when the id has no mapping, for example after a
		/// non-resumable result was drained.
		/// </summary>
		public void PauseTransfer(IntPtr transferId)
		{
			lock (this)
			{
				if (context != IntPtr.Zero)
				{
					if (idTransferMap.TryGetValue(transferId, out IntPtr tTransferId))
					{
						native.PauseTransfer(context, tTransferId);
					}
				}
			}
		}

		/// <summary>
		/// Returns the live progress record or null; after the result is drained the record is gone
		/// even if the id stays mapped.
		/// </summary>
		public ITransferProgress PeekTransferProgress(IntPtr transferId)
		{
			lock (this)
			{
				if (idTransferMap.TryGetValue(transferId, out IntPtr tTransferId))
				{
					if (inProgressTransfers.TryGetValue(tTransferId, out TransferProgress tTransfer))
					{
						return tTransfer;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Both strings are passed directly with no queued items, and the mode byte is the
		/// TransferMode value.
		/// </summary>
		public IntPtr Rename(string path, string newName, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
		{
			lock (this)
			{
				if (context != IntPtr.Zero)
				{
					IntPtr tPath = DaldevelProtocolsHelper.NativeUtf8FromString(path);
					IntPtr tNewName = DaldevelProtocolsHelper.NativeUtf8FromString(newName);
					IntPtr tTransfer = native.Rename(context, tPath, tNewName, (byte)transferMode);
					IntPtr tTransferId = AddProgressTransfer(tTransfer);
					DaldevelProtocolsHelper.FreeNativeUtf8(tPath);
					DaldevelProtocolsHelper.FreeNativeUtf8(tNewName);
					return tTransferId;
				}
			}
			return IntPtr.Zero;
		}

		public IntPtr Resume(IntPtr transferId, string[] overwritePaths)
		{
			lock (this)
			{
				// The old id must still be mapped, which after draining holds only for resumable
				// results.
				if (context != IntPtr.Zero && idTransferMap.TryGetValue(transferId, out IntPtr tTransferId))
				{
					// Overwrite paths are queued as local items when the transfer is an upload and
					// as remote items otherwise, then passed to native Resume with a flag of 0,
					// which overwrites only the queued paths.
					byte tItemType = (byte)(TransferNativeAPI.GetTransferType(tTransferId) == (short)ResultType.Upload ? 0 : 1);
					foreach (string tOverwritePath in overwritePaths)
					{
						IntPtr tRemotePath = DaldevelProtocolsHelper.NativeUtf8FromString(tOverwritePath);
						native.AddItem(context, tRemotePath, tItemType);
						DaldevelProtocolsHelper.FreeNativeUtf8(tRemotePath);
					}
					// Resume returns a new native transfer, which gets its own progress entry. Its
					// tag may match an id that is still mapped, in which case AddProgressTransfer
					// maps that id to the new transfer.
					tTransferId = native.Resume(context, tTransferId, 0);
					transferId = AddProgressTransfer(tTransferId);
					return transferId;
				}
			}
			return IntPtr.Zero;
		}

		public IntPtr ResumeOverwriteAll(IntPtr transferId)
		{
			lock (this)
			{
				if (context != IntPtr.Zero && idTransferMap.TryGetValue(transferId, out IntPtr tTransferId))
				{
					// Flag 1 asks native Resume to overwrite everything, so no paths are queued.
					tTransferId = native.Resume(context, tTransferId, 1);
					transferId = AddProgressTransfer(tTransferId);
					return transferId;
				}
			}
			return IntPtr.Zero;
		}

		public IntPtr ResumeSkipAll(IntPtr transferId)
		{
			lock (this)
			{
				// Like the other resume methods, this checks the context before calling native
				// code.
				if (context != IntPtr.Zero && idTransferMap.TryGetValue(transferId, out IntPtr tTransferId))
				{
					// Flag 0 with nothing queued leaves no path marked for overwrite.
					tTransferId = native.Resume(context, tTransferId, 0);
					transferId = AddProgressTransfer(tTransferId);
					return transferId;
				}
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Mirrors PauseTransfer: unknown ids and a missing context are ignored.
		/// </summary>
		public void UnpauseTransfer(IntPtr transferId)
		{
			lock (this)
			{
				if (context != IntPtr.Zero)
				{
					if (idTransferMap.TryGetValue(transferId, out IntPtr tTransferId))
					{
						native.UnpauseTransfer(context, tTransferId);
					}
				}
			}
		}

		/// <summary>
		/// Uploads from the caller's array, pinned and recorded like the memory Download so it
		/// cannot move while the transfer runs. The pin is freed when the completed result reports
		/// that buffer.
		/// </summary>
		public IntPtr Upload(byte[] data, string remotePath)
		{
			lock (this)
			{
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting)
				{
					IntPtr tRemotePath = DaldevelProtocolsHelper.NativeUtf8FromString(remotePath);
					GCHandle tDataHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
					IntPtr tDataPtr = Marshal.UnsafeAddrOfPinnedArrayElement(data, 0);
					bufferHandles.Add(tDataPtr, tDataHandle);
					IntPtr tTransfer = native.PutFromMem(context, tRemotePath, tDataPtr, (uint)data.Length);
					IntPtr tTransferId = AddProgressTransfer(tTransfer);
					DaldevelProtocolsHelper.FreeNativeUtf8(tRemotePath);
					return tTransferId;
				}
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Local source paths are queued as item type 0, unlike the remote type 1 used with Get,
		/// Copy, Move and Delete.
		/// </summary>
		public IntPtr Upload(string path, string remoteDestinationDirectoryPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL)
		{
			lock (this)
			{
				if (context != IntPtr.Zero)
				{
					IntPtr tPath = DaldevelProtocolsHelper.NativeUtf8FromString(path);
					native.AddItem(context, tPath, 0);
					DaldevelProtocolsHelper.FreeNativeUtf8(tPath);
					IntPtr tRemoteDestinationDirectoryPath = DaldevelProtocolsHelper.NativeUtf8FromString(remoteDestinationDirectoryPath);
					IntPtr tTransfer = native.Put(context, tRemoteDestinationDirectoryPath, (byte)transferMode);
					IntPtr tTransferId = AddProgressTransfer(tTransfer);
					DaldevelProtocolsHelper.FreeNativeUtf8(tRemoteDestinationDirectoryPath);
					return tTransferId;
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
					foreach (string tPath in paths)
					{
						IntPtr tRemotePath = DaldevelProtocolsHelper.NativeUtf8FromString(tPath);
						native.AddItem(context, tRemotePath, 0);
						DaldevelProtocolsHelper.FreeNativeUtf8(tRemotePath);
					}
					IntPtr tRemoteDestinationDirectoryPath = DaldevelProtocolsHelper.NativeUtf8FromString(remoteDestinationDirectoryPath);
					IntPtr tTransfer = native.Put(context, tRemoteDestinationDirectoryPath, (byte)transferMode);
					IntPtr tTransferId = AddProgressTransfer(tTransfer);
					DaldevelProtocolsHelper.FreeNativeUtf8(tRemoteDestinationDirectoryPath);
					return tTransferId;
				}
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Single entry point for all native callbacks. The handle picks the client from the
		/// instance table, read under its lock, and method selects the handler. The argument p is
		/// either a plain value or a pointer to an argument structure. Unknown methods return 0.
		/// </summary>
		private static long OnCallbackFromNative(ushort handle, ushort method, long p)
		{
			SftpClient tInstance = null;
			lock (instances)
			{
				tInstance = (SftpClient)instances[handle];
			}
			try
			{
				// An exception thrown by a handler is passed to RecordCallbackException instead of
				// propagating into native code, and 0 is returned.
				switch ((MethodId)method)
				{
					case MethodId.CALLBACK_NEED_STRING:
						{
							return (long)tInstance.OnNeedString((ushort)p);
						}
					case MethodId.CALLBACK_RELEASE_STRING:
						{
							tInstance.OnReleaseString((IntPtr)p);
							return 0;
						}
					case MethodId.CALLBACK_NEED_VALUE:
						{
							return tInstance.OnNeedValue((ushort)p);
						}
					case MethodId.CALLBACK_RESULT:
						{
							// The result callback only stores its code, which DisconnectionReason
							// exposes.
							tInstance.disconnectionReason = (CompletionCode)p;
							return 0;
						}
					case MethodId.CALLBACK_DISCONNECTED:
						{
							tInstance.OnDisconnected();
							return 0;
						}
					case MethodId.CALLBACK_LOG:
						{
							// Argument structures are copied out of native memory with
							// PtrToStructure before the handler runs.
							CallbackArgsLog tLog = (CallbackArgsLog)Marshal.PtrToStructure((IntPtr)p, typeof(CallbackArgsLog));
							tInstance.OnLog(tLog.Type, tLog.Text);
							return 0;
						}
					case MethodId.CALLBACK_FILE_EXISTS:
						{
							return tInstance.OnFileExists((IntPtr)p);
						}
					case MethodId.CALLBACK_SSH_SERVER_AUTHENTICATION:
						{
							CallbackArgsSshServerAuthentication tSshAuthentication = (CallbackArgsSshServerAuthentication)Marshal.PtrToStructure((IntPtr)p, typeof(CallbackArgsSshServerAuthentication));
							return tInstance.OnSshServerAuthentication(tSshAuthentication.Code, tSshAuthentication.FingerPrint);
						}
					case MethodId.CALLBACK_SSL_CERTIFICATE_VERIFY:
						{
							CallbackArgsSslCertificateVerify tSslVerification = (CallbackArgsSslCertificateVerify)Marshal.PtrToStructure((IntPtr)p, typeof(CallbackArgsSslCertificateVerify));
							return tInstance.OnSslCertificateVerify(tSslVerification.Reason, tSslVerification.CertificateDer, (int)tSslVerification.Size);
						}
					case MethodId.CALLBACK_CONNECTED:
						{
							tInstance.OnConnected();
							return 0;
						}
					case MethodId.CALLBACK_TRANSFER_COMPLETED:
						{
							tInstance.OnTransferCompleted((IntPtr)p);
							return 0;
						}
					case MethodId.CALLBACK_PROGRESS_2:
						{
							CallbackArgsProgress2 tProgress = (CallbackArgsProgress2)Marshal.PtrToStructure((IntPtr)p, typeof(CallbackArgsProgress2));
							tInstance.OnProgress(tProgress.Transfer, tProgress.Progress, tProgress.Size, tProgress.Index);
							return 0;
						}
				}
			}
			catch (Exception ex)
			{
				tInstance.RecordCallbackException(ex);
			}
			return 0;
		}

		/// <summary>
		/// Runs on a thread pool thread after OnDisconnected. The native context is released first
		/// and the slot cleared second, so the handle is not handed out again while the old context
		/// still exists. freeHandle becomes the lowest null slot, which cannot be -1 here because
		/// this slot was just cleared.
		/// </summary>
		private void ReleaseContext(object info)
		{
			Tuple<IntPtr, int> tReleased = (Tuple<IntPtr, int>)info;
			native.Release(tReleased.Item1);
			lock (instances)
			{
				int tIndex = tReleased.Item2;
				instances[tIndex] = null;
				freeHandle = instances.IndexOf(null);
			}
		}

		/// <summary>
		/// Registers a new native transfer: a progress record keyed by pointer, the tag mapped to
		/// the pointer, and the tag returned. A zero transfer registers nothing and yields
		/// IntPtr.Zero. Every caller already holds the client lock. Dictionary.Add throws if the
		/// same pointer is already recorded.
		/// </summary>
		private IntPtr AddProgressTransfer(IntPtr transfer)
		{
			if (transfer != IntPtr.Zero)
			{
				inProgressTransfers.Add(transfer, new TransferProgress());
				IntPtr tTransferId = TransferNativeAPI.GetTransferTag(transfer);
				// A resumed transfer can keep the tag of an id that is still mapped, and then
				// the id is mapped to the new transfer.
				idTransferMap[tTransferId] = transfer;
				return tTransferId;
			}
			return IntPtr.Zero;
		}

		private void OnConnected()
		{
			// State is set before the event, so handlers already see Connected.
			state = ConnectionState.Connected;
			EventHandler tEvent = Connected;
			if (tEvent != null)
			{
				tEvent(this, null);
			}
		}

		/// <summary>
		/// The context is cleared and the client marked Disconnected under the lock, while the
		/// native release is deferred to ReleaseContext on the thread pool. Passwords cached from
		/// the Need events are dropped, so the next connection asks again; the accepted SSH
		/// fingerprint and certificate hash are kept. The Disconnected event is raised after the
		/// lock is left.
		/// </summary>
		private void OnDisconnected()
		{
			lock (this)
			{
				ThreadPool.QueueUserWorkItem(new WaitCallback(ReleaseContext), Tuple.Create(context, handle));
				context = IntPtr.Zero;
				state = ConnectionState.Disconnected;
				cachedPassword = null;
				cachedProxyPassword = null;
				cachedSshKeyPassword = null;
			}
			EventHandler tEvent = Disconnected;
			if (tEvent != null)
			{
				tEvent(this, null);
			}
		}

		/// <summary>
		/// Without a FileExist handler the file is skipped; otherwise the handler's response is
		/// returned as a ushort.
		/// </summary>
		private ushort OnFileExists(IntPtr utf8FileName)
		{
			FileExistsEventHandler tEvent = FileExist;
			if (tEvent != null)
			{
				string tFileName = DaldevelProtocolsHelper.StringFromNativeUtf8(utf8FileName);
				return (ushort)tEvent(this, tFileName);
			}
			return (ushort)FileExistsResponse.FILE_EXISTS_SKIP;
		}

		/// <summary>
		/// The text is converted only when a handler is attached.
		/// </summary>
		private void OnLog(ushort logType, IntPtr utf8Text)
		{
			LogEventHandler tEvent = Log;
			if (tEvent != null)
			{
				string tText = DaldevelProtocolsHelper.StringFromNativeUtf8(utf8Text);
				tEvent(this, (LogType)logType, tText);
			}
		}

		/// <summary>
		/// Answers native requests for configuration strings with newly allocated UTF-8 copies,
		/// which OnReleaseString frees with Marshal.FreeHGlobal when the release callback arrives.
		/// Unknown ids yield IntPtr.Zero.
		/// </summary>
		private IntPtr OnNeedString(ushort stringId)
		{
			StringId tStringId = (StringId)stringId;
			switch (tStringId)
			{
				case StringId.ID_STRING_USER:
					{
						return DaldevelProtocolsHelper.NativeUtf8FromString(User);
					}
				case StringId.ID_STRING_HOST:
					{
						return DaldevelProtocolsHelper.NativeUtf8FromString(Host);
					}
				// Resolution order: the Password property, then the value cached from an earlier
				// NeedPassword call, then NeedPassword itself, whose answer is cached until
				// disconnection. If none yields a value, the resulting exception is caught and
				// recorded by OnCallbackFromNative, which returns 0 to native code.
				case StringId.ID_STRING_PASSWORD:
					{
						SecretString tPassword = Password;
						if (tPassword == null)
						{
							tPassword = cachedPassword;
						}
						if (tPassword == null && NeedPassword != null)
						{
							tPassword = NeedPassword(this);
							cachedPassword = tPassword;
						}
						return tPassword.GetUtf8();
					}
				case StringId.ID_STRING_PROXY_HOST:
					{
						return DaldevelProtocolsHelper.NativeUtf8FromString(ProxyHost);
					}
				case StringId.ID_STRING_PROXY_USER:
					{
						return DaldevelProtocolsHelper.NativeUtf8FromString(ProxyUser);
					}
				// Same resolution order as the password, using ProxyPassword, its own cache and
				// NeedProxyPassword.
				case StringId.ID_STRING_PROXY_PASSWORD:
					{
						SecretString tProxyPassword = ProxyPassword;
						if (tProxyPassword == null)
						{
							tProxyPassword = cachedProxyPassword;
						}
						if (tProxyPassword == null && NeedProxyPassword != null)
						{
							tProxyPassword = NeedProxyPassword(this);
							cachedProxyPassword = tProxyPassword;
						}
						return tProxyPassword.GetUtf8();
					}
				case StringId.ID_STRING_SSH_KEY_TEXT:
					{
						return DaldevelProtocolsHelper.NativeUtf8FromString(SshKeyData);
					}
				case StringId.ID_STRING_SSH_KEY_PATH:
					{
						return DaldevelProtocolsHelper.NativeUtf8FromString(SshKeyPath);
					}
				// Same resolution order again, with SshKeyPassword, its own cache and
				// NeedKeyPassword.
				case StringId.ID_STRING_SSH_KEY_PASSWORD:
					{
						SecretString tKeyPassword = SshKeyPassword;
						if (tKeyPassword == null)
						{
							tKeyPassword = cachedSshKeyPassword;
						}
						if (tKeyPassword == null && NeedKeyPassword != null)
						{
							tKeyPassword = NeedKeyPassword(this);
							cachedSshKeyPassword = tKeyPassword;
						}
						return tKeyPassword.GetUtf8();
					}
				case StringId.ID_STRING_SSH_KNOWNHOSTS_PATH:
					{
						// Known-hosts paths come from static DaldevelProtocols settings, so all
						// clients share them.
						return DaldevelProtocolsHelper.NativeUtf8FromString(DaldevelProtocols.SshKnownHostsPath);
					}
				case StringId.ID_STRING_SSL_CERTIFICATE_KNOWNHOSTS_PATH:
					{
						return DaldevelProtocolsHelper.NativeUtf8FromString(DaldevelProtocols.SslCertificateKnownHostsPath);
					}
				case StringId.ID_STRING_SFTP_SERVER:
					{
						return DaldevelProtocolsHelper.NativeUtf8FromString(ServerCommand);
					}
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Numeric settings requested by native code: booleans are sent as 1 or 0, enums as their
		/// integer values, and unknown ids get 0.
		/// </summary>
		private long OnNeedValue(ushort valueId)
		{
			switch ((ValueId)valueId)
			{
				case ValueId.ID_VALUE_PORT:
					{
						return Port;
					}
				case ValueId.ID_VALUE_USE_AGENT:
					{
						return UseAgent ? 1 : 0;
					}
				case ValueId.ID_VALUE_PROXY_PORT:
					{
						return ProxyPort;
					}
				case ValueId.ID_VALUE_PROXY_TYPE:
					{
						return (int)ProxyType;
					}
				case ValueId.ID_VALUE_PROXY_RESOLVE_HINT:
					{
						return (int)ProxyResolveHint;
					}
				case ValueId.ID_VALUE_VERBOSE_LEVEL:
					{
						return VerboseLevel;
					}
			}
			return 0;
		}

		/// <summary>
		/// The record is updated under the lock, then Progress is raised outside it with the tag,
		/// so handlers see the same id that the transfer methods returned.
		/// </summary>
		private void OnProgress(IntPtr transfer, ulong progress, ulong size, ushort index)
		{
			lock (this)
			{
				if (inProgressTransfers.TryGetValue(transfer, out TransferProgress tTransfer))
				{
					tTransfer.Progress = (long)progress;
					tTransfer.Size = (long)size;
				}
			}
			MultiProgressEventHandler tEvent = Progress;
			if (tEvent != null)
			{
				tEvent(this, TransferNativeAPI.GetTransferTag(transfer), progress, size);
			}
		}

		/// <summary>
		/// Frees strings handed out by OnNeedString.
		/// </summary>
		private void OnReleaseString(IntPtr str)
		{
			Marshal.FreeHGlobal(str);
		}

		/// <summary>
		/// Once a fingerprint is pinned, later checks never raise the event: the same fingerprint
		/// gets ONE_TIME and any other gets ABORT. With no pin and no handler the answer is ABORT.
		/// </summary>
		private short OnSshServerAuthentication(ushort code, IntPtr utf8FingerPrint)
		{
			lock (this)
			{
				string tFingerPrint = DaldevelProtocolsHelper.StringFromNativeUtf8(utf8FingerPrint);
				if (sshFingerPrint != null)
				{
					if (String.Compare(tFingerPrint, sshFingerPrint) != 0)
					{
						return (short)SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ABORT;
					}
					return (short)SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ONE_TIME;
				}
				SshServerAuthenticationHandler tEvent = SshServerAuthentication;
				if (tEvent != null)
				{
					SshServerAuthenticationResponse tResponse = tEvent(this, (SshServerAuthenticationCode)code, tFingerPrint);
					// Any response other than ABORT pins the fingerprint for later checks.
					if (tResponse != SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ABORT)
					{
						sshFingerPrint = tFingerPrint;
					}
					return (short)tResponse;
				}
			}
			return (short)SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ABORT;
		}

		/// <summary>
		/// Mirrors the SSH check using the certificate hash string, but only a ONE_TIME answer pins
		/// the hash; other answers are returned without pinning, so the event is raised again next
		/// time. The certificate bytes are first copied from native memory into a managed array to
		/// build the X509Certificate.
		/// </summary>
		private long OnSslCertificateVerify(ushort reason, IntPtr certificateDer, int certificateSize)
		{
			lock (this)
			{
				byte[] tCertificateBytes = new byte[certificateSize];
				Marshal.Copy(certificateDer, tCertificateBytes, 0, certificateSize);
				X509Certificate tCertificate = new X509Certificate(tCertificateBytes);
				if (sslCertificateHash != null)
				{
					if (String.Compare(tCertificate.GetCertHashString(), sslCertificateHash) == 0)
					{
						return (long)SslCertificateVerifyResponse.SSL_CERTIFICATE_ONE_TIME;
					}
					return (long)SslCertificateVerifyResponse.SSL_CERTIFICATE_ABORT;
				}
				SslCertificateVerifyHandler tEvent = SslCertificateVerify;
				if (tEvent != null)
				{
					SslCertificateVerifyResponse tResponse = tEvent(this, (SslCertificateVerifyCode)reason, tCertificate);
					if (tResponse == SslCertificateVerifyResponse.SSL_CERTIFICATE_ONE_TIME)
					{
						sslCertificateHash = tCertificate.GetCertHashString();
					}
					return (short)tResponse;
				}
			}
			return (long)SslCertificateVerifyResponse.SSL_CERTIFICATE_ABORT;
		}

		private void OnTransferCompleted(IntPtr transfer)
		{
			lock (this)
			{
				// The progress entry is marked complete before the result is built, because the
				// result releases a transfer that cannot be resumed; both happen under the lock,
				// so readers never see a completed entry without its result.
				if (inProgressTransfers.TryGetValue(transfer, out TransferProgress tTransfer))
				{
					tTransfer.Completed = true;
					tTransfer.Size = TransferNativeAPI.GetTransferSize(transfer);
					tTransfer.Progress = TransferNativeAPI.GetTransferProgress(transfer);
				}
				SftpResult tResult = new SftpResult(transfer, native);
				completedTransfers.Add(tResult);
				// A pinned memory buffer reported by the result is unpinned and forgotten here; a
				// buffer not found in bufferHandles is left alone.
				IntPtr tBuffer = tResult.Buffer;
				if (tBuffer != IntPtr.Zero)
				{
					if (bufferHandles.TryGetValue(tBuffer, out GCHandle tBufferHandle))
					{
						tBufferHandle.Free();
						bufferHandles.Remove(tBuffer);
					}
				}
			}
			// Completed carries no id, so handlers read CompletedTransfers or GetCompletedTransfer
			// to learn what finished.
			EventHandler tEvent = Completed;
			if (tEvent != null)
			{
				tEvent(this, null);
			}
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
		/// Pins for memory transfers, keyed by the address of element 0 of the caller's array.
		/// </summary>
		private readonly Dictionary<IntPtr, GCHandle> bufferHandles;
		/// <summary>
		/// SftpResult objects waiting to be drained, in completion order.
		/// </summary>
		private readonly ArrayList completedTransfers;
		/// <summary>
		/// Progress records keyed by native transfer pointer.
		/// </summary>
		private readonly Dictionary<IntPtr, TransferProgress> inProgressTransfers;
		/// <summary>
		/// Maps each caller-visible tag to its native transfer pointer.
		/// </summary>
		private readonly Dictionary<IntPtr, IntPtr> idTransferMap;
		private SecretString cachedPassword;
		private SecretString cachedProxyPassword;
		private SecretString cachedSshKeyPassword;
		private Exception callbackException;
		private IntPtr context;
		/// <summary>
		/// This client's slot in the static instance table, passed on to ReleaseContext.
		/// </summary>
		private int handle;
		private bool isShowingHiddenFiles;
		private CompletionCode disconnectionReason;
		/// <summary>
		/// Set when an SSH check is accepted and not cleared by disconnection.
		/// </summary>
		private string sshFingerPrint;
		private string sslCertificateHash;
		private ConnectionState state;

		/// <summary>
		/// Holding the delegate in a static field keeps it reachable for as long as native code may
		/// call it.
		/// </summary>
		private static CallbackFromNative callback;
		private static int freeHandle;
		/// <summary>
		/// Maps slot index to client; null slots are free.
		/// </summary>
		private static ArrayList instances;
		private ISftpNative native;

		/// <summary>
		/// Seeds the table with one free slot, so the first Connect uses handle 0.
		/// </summary>
		static SftpClient()
		{
			instances = new ArrayList();
			freeHandle = 0;
			instances.Add(null);
			callback = new CallbackFromNative(OnCallbackFromNative);
		}
	}
}
