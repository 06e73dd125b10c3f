/*
 * Wraps a native transfer library in a managed client. Each operation converts its strings to
 * native UTF-8, queues items on the native context, starts a native transfer and records it so
 * that progress and results can be found by the transfer's tag. The native side calls back through
 * one static delegate with a numeric handle. The static instances list maps that handle back to
 * the client, which answers requests for settings, raises events, tracks progress and queues
 * results. Connect must succeed first, because every operation checks for a non-zero context.
 * Per-client state is locked on the instance, and the handle table on the list.
 */
using System;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Daldevel.Protocols {
	/// <summary>
	/// One instance owns at most one native context at a time, because Connect refuses while
	/// context is non-zero.
	/// </summary>
	public class GoogleCloudClient : IBaseDaldevelProtocolsClient {
		// Static fields

		private static CallbackFromNative callback;
		/// <summary>
		/// Index in instances that the next Connect claims. Connect hands it to the native context
		/// as the handle that callbacks will carry.
		/// </summary>
		private static int freeHandle;
		/// <summary>
		/// Handle-to-client table indexed by the handle passed to OnCallbackFromNative, where null
		/// marks a free slot. Reads and writes lock the list itself.
		/// </summary>
		private static ArrayList instances;

		// Fields

		private readonly Dictionary<IntPtr, GCHandle> bufferHandles;
		/// <summary>
		/// GoogleCloudResult objects appended by OnTransferCompleted in completion order and
		/// drained by CompletedTransfers or GetCompletedTransfer.
		/// </summary>
		private readonly ArrayList completedTransfers;
		/// <summary>
		/// Progress records keyed by native transfer pointer. An entry is created when a transfer
		/// starts and removed when its result is collected, not when it completes.
		/// </summary>
		private readonly Dictionary<IntPtr, TransferProgress> inProgressTransfers;
		/// <summary>
		/// Maps the tag handed to callers onto the native transfer pointer. Entries for resumable
		/// results survive collection so that Resume, Pause and Abort can still find the transfer.
		/// </summary>
		private readonly Dictionary<IntPtr, IntPtr> idTransferMap;

		/// <summary>
		/// Holds an answer from NeedProxyPassword so the event is not raised again for later
		/// requests. OnDisconnected clears both cached passwords.
		/// </summary>
		private SecretString cachedProxyPassword = null;
		private SecretString cachedSshKeyPassword = null;

		/// <summary>
		/// Keeps the first exception thrown while handling a native callback. Later exceptions are
		/// dropped by RecordCallbackException.
		/// </summary>
		private Exception callbackException = null;
		/// <summary>
		/// Native context pointer, where zero means not connected. Every operation tests it before
		/// calling native code, and OnDisconnected resets it.
		/// </summary>
		private IntPtr context = IntPtr.Zero;
		/// <summary>
		/// Slot in instances claimed by Connect. OnDisconnected passes it to ReleaseContext so the
		/// slot can be emptied.
		/// </summary>
		private int handle;
		/// <summary>
		/// Last completion code reported by the CALLBACK_RESULT callback, exposed as
		/// DisconnectionReason.
		/// </summary>
		private CompletionCode result = CompletionCode.SUCCESS;
		/// <summary>
		/// Fingerprint remembered from the first server check that the handler did not abort. Later
		/// checks are answered from it without asking.
		/// </summary>
		private string sshFingerPrint = null;
		private string sslCertificateHash = null;
		private ConnectionState state = ConnectionState.Disconnected;
		/// <summary>
		/// Starts at 5 in the constructor, and the TransferChannelCount setter keeps it within 1 to
		/// 100.
		/// </summary>
		private short transferChannelCount;

		// Constructor, static constructor

		static GoogleCloudClient() {
			instances = new ArrayList();
			freeHandle = 0;
			// Slot 0 starts empty, so the first Connect claims handle 0. After each Connect the
			// list still holds at least one null slot for freeHandle to point at.
			instances.Add(null);
			// The delegate is kept in a static field so the garbage collector does not reclaim it
			// while native code holds its function pointer.
			callback = new CallbackFromNative(OnCallbackFromNative);
		}

		public GoogleCloudClient() {
			this.completedTransfers = new ArrayList();
			this.bufferHandles = new Dictionary<IntPtr, GCHandle>();
			this.inProgressTransfers = new Dictionary<IntPtr, TransferProgress>();
			this.idTransferMap = new Dictionary<IntPtr, IntPtr>();
			this.state = ConnectionState.Disconnected;
			this.transferChannelCount = 5;
		}

		// Events

		public event EventHandler Completed;
		public event EventHandler Connected;
		public event EventHandler Disconnected;
		public event FileExistsEventHandler FileExist;
		public event LogEventHandler Log;
		public event NeedSecretStringHandler NeedKeyPassword;
		public event NeedSecretStringHandler NeedProxyPassword;
		public event MultiProgressEventHandler Progress;
		public event SshServerAuthenticationHandler SshServerAuthentication;
		public event SslCertificateVerifyHandler SslCertificateVerify;
		
		/// <summary>
		/// NewDir passes this to native code as its integer value, so member order fixes the number
		/// sent: ASIA is 0, EU is 1 and US is 2.
		/// </summary>
		public enum BucketLocation {
			BUCKET_LOCATION_ASIA = 0,
			BUCKET_LOCATION_EU,
			BUCKET_LOCATION_US,
			BUCKET_LOCATION_NORTHAMERICA_NORTHEAST_1,
			BUCKET_LOCATION_US_CENTRAL_1,
			BUCKET_LOCATION_US_EAST_1,
			BUCKET_LOCATION_US_EAST_4,
			BUCKET_LOCATION_US_WEST_1,
			BUCKET_LOCATION_SOUTHAMERICA_EAST_1,
			BUCKET_LOCATION_EUROPE_WEST_1,
			BUCKET_LOCATION_EUROPE_WEST_2,
			BUCKET_LOCATION_EUROPE_WEST_3,
			BUCKET_LOCATION_EUROPE_WEST_4,
			BUCKET_LOCATION_ASIA_EAST_1,
			BUCKET_LOCATION_ASIA_NORTHEAST_1,
			BUCKET_LOCATION_ASIA_SOUTH_1,
			BUCKET_LOCATION_ASIA_SOUTHEAST_1,
			BUCKET_LOCATION_AUSTRALIA_SOUTHEAST_1
		}

		/// <summary>
		/// NewDir sends this as its integer value as well, with MULTI_REGIONAL as 0 and COLDLINE as
		/// 3.
		/// </summary>
		public enum BucketStorageClass {
			BUCKET_STORAGE_CLASS_MULTI_REGIONAL = 0,
			BUCKET_STORAGE_CLASS_REGIONAL,
			BUCKET_STORAGE_CLASS_NEARLINE,
			BUCKET_STORAGE_CLASS_COLDLINE
		}

		/// <summary>
		/// The Auth_ values are not copied at Connect. OnNeedString reads each one when native code
		/// asks for it, so a value set before that request is the one used.
		/// </summary>
		public string Auth_AuthCode {
			get;
			set;
		}

		public string Auth_ClientId {
			get;
			set;
		}

		public string Auth_ClientSecret {
			get;
			set;
		}

		public string Auth_CodeVerifier {
			get;
			set;
		}

		public string Auth_RedirectUri {
			get;
			set;
		}

		public string Auth_RefreshToken {
			get;
			set;
		}

		public int CompletedTransferCount {
			get {
				lock (this) {
					return completedTransfers.Count;
				}
			}
		}

		/// <summary>
		/// Drains the queue by returning every queued result in completion order and then emptying
		/// the queue, so an immediate second read returns an empty array. For each result it drops
		/// the progress record and, unless the result is resumable, the tag mapping.
		/// </summary>
		public GoogleCloudResult[] CompletedTransfers {
			get {
				lock (this) {
					int count = completedTransfers.Count;
					GoogleCloudResult[] results = new GoogleCloudResult[count];
					for (int i = 0; i < count; ++i) {
						GoogleCloudResult result = (GoogleCloudResult)completedTransfers[i];
						results[i] = result;
						IntPtr transferPtr;
						if (idTransferMap.TryGetValue(result.Id, out transferPtr)) {
							inProgressTransfers.Remove(transferPtr);
						}
						if (!result.IsResumable) {
							idTransferMap.Remove(result.Id);
						}
					}
					completedTransfers.RemoveRange(0, count);
					return results;
				}
			}
		}

		public IntPtr Context {
			get {
				lock (this) {
					return context;
				}
			}
		}

		/// <summary>
		/// Counts transfers started but not yet collected. Transfers that have completed but whose
		/// results are still queued are included.
		/// </summary>
		public int CurrentTransfers {
			get {
				lock (this) {
					return inProgressTransfers.Count;
				}
			}
		}

		/// <summary>
		/// Read without the lock. It stays SUCCESS until a CALLBACK_RESULT callback stores another
		/// code.
		/// </summary>
		public CompletionCode DisconnectionReason {
			get {
				return result;
			}
		}

		public string HomeDir {
			get {
				return "/";
			}
		}

		/// <summary>
		/// Host and the proxy, SSH key and logging settings below are read by OnNeedString and
		/// OnNeedValue only when native code requests them.
		/// </summary>
		public string Host {
			get;
			set;
		}

		public Boolean IsCommandReplyLogEnabled {
			get;
			set;
		}

		public string ProxyHost {
			get;
			set;
		}

		public SecretString ProxyPassword {
			get;
			set;
		}

		public int ProxyPort {
			get;
			set;
		}

		public ProxyResolveHint ProxyResolveHint {
			get;
			set;
		}

		public ProxyType ProxyType {
			get;
			set;
		}

		public string ProxyUser {
			get;
			set;
		}

		public string SshKeyData {
			get;
			set;
		}

		public SecretString SshKeyPassword {
			get;
			set;
		}

		public string SshKeyPath {
			get;
			set;
		}

		public ConnectionState State {
			get {
				return state;
			}
		}

		/// <summary>
		/// Clamps the value to 1 through 100, so 0 or -3 becomes 1, 42 is kept and 250 becomes 100.
		/// Only values from 2 to 99 reach the cast to short.
		/// </summary>
		public int TransferChannelCount {
			get {
				return transferChannelCount;
			}
			set {
				if (value <= 1) {
					transferChannelCount = 1;
				} else if (value < 100) {
					transferChannelCount = (short)value;
				} else {
					transferChannelCount = 100;
				}
			}
		}

		public Boolean UseAgent {
			get;
			set;
		}

		public string User {
			get;
			set;
		}

		public short VerboseLevel {
			get;
			set;
		}

		// Static methods

		public static GoogleCloudClient InstanceFromContext(IntPtr context) {
			// Scans a snapshot taken under the list lock and checks each client under its own
			// lock, so this method never holds both locks at once. Returns null when no client's
			// context matches.
			object[] snapshot;
			lock (instances) {
				snapshot = instances.ToArray();
			}
			int count = snapshot.Length;
			for (int i = 0; i < count; ++i) {
				GoogleCloudClient client = (GoogleCloudClient)snapshot[i];
				if (client != null) {
					lock (client) {
						if (client.context == context) return client;
					}
				}
			}
			return null;
		}

		// Methods

		public void Abort(IntPtr transferId) {
			lock (this) {
				IntPtr transferPtr;
				// An unknown tag or a missing context makes this a no-op.
				if (idTransferMap.TryGetValue(transferId, out transferPtr) && context != IntPtr.Zero) {
					GoogleCloudNativeAPI.Abort(context, transferPtr);
				}
			}
		}

		/// <summary>
		/// Calls the native Abort with a zero transfer pointer instead of a specific transfer.
		/// </summary>
		public void AbortAll() {
			lock (this) {
				// Setting Disconnecting first makes every method that starts a transfer refuse new
				// work while the abort is running; the state is restored afterwards.
				ConnectionState previousState = state;
				state = ConnectionState.Disconnecting;
				if (context != IntPtr.Zero) {
					GoogleCloudNativeAPI.Abort(context, IntPtr.Zero);
				}
				// The earlier state is restored only if nothing changed it during the native call.
				// A callback that set another state while the abort ran keeps its value.
				if (state == ConnectionState.Disconnecting) {
					state = previousState;
				}
			}
		}

		public Boolean BucketNameSyntaxIsValid(string bucketName) {
			Boolean isValid = false;
			lock (this) {
				IntPtr utf8BucketName = DaldevelProtocolsHelper.NativeUtf8FromString(bucketName);
				// A nonzero native result means the name is valid. The UTF-8 copy is freed once
				// the call returns.
				isValid = GoogleCloudNativeAPI.BucketNameSyntaxIsValid(context, utf8BucketName) != 0;
				DaldevelProtocolsHelper.FreeNativeUtf8(utf8BucketName);
			}
			return isValid;
		}

		public CompletionCode Connect() {
			lock (this) {
				if (context != IntPtr.Zero) return CompletionCode.FAIL_ALREADY_CONNECTED;

				// The list lock is held from creating the context to claiming the slot, so two
				// clients connecting at once cannot receive the same freeHandle.
				lock (instances) {
					context = GoogleCloudNativeAPI.CreateContext((ushort)freeHandle, callback);
					// A zero context comes back as FAIL_OUT_OF_MEMORY, and no slot is claimed.
					if (context == IntPtr.Zero) return CompletionCode.FAIL_OUT_OF_MEMORY;
					short result = GoogleCloudNativeAPI.Connect(context);
					// On a negative native result the context is released and the code is returned
					// as a CompletionCode, which leaves the client disconnected and the slot
					// unclaimed.
					if (result < 0) {
						GoogleCloudNativeAPI.Release(context);
						context = IntPtr.Zero;
						return (CompletionCode)result;
					}
					// Stays Connecting until the CALLBACK_CONNECTED callback runs OnConnected.
					state = ConnectionState.Connecting;

					instances[freeHandle] = this;
					handle = freeHandle;

					// The next free slot is the first null one. If there is none, the list grows,
					// so with slots [A, B] freeHandle becomes 2 and a null entry is appended.
					freeHandle = instances.IndexOf(null);
					if (freeHandle < 0) {
						freeHandle = instances.Count;
						instances.Add(null);
					}
				}
			}
			return CompletionCode.SUCCESS;
		}

		/// <summary>
		/// Queues the source with AddItem, and the following native Copy call consumes the queue.
		/// Returns the new transfer's tag, or zero when not connected, while disconnecting, or when
		/// native code starts no transfer.
		/// </summary>
		public IntPtr Copy(string itemPath, string destinationPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL) {
			lock (this) {
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting) {
					IntPtr utf8ItemPath = DaldevelProtocolsHelper.NativeUtf8FromString(itemPath);
					GoogleCloudNativeAPI.AddItem(context, utf8ItemPath);
					DaldevelProtocolsHelper.FreeNativeUtf8(utf8ItemPath);

					IntPtr utf8DestinationPath = DaldevelProtocolsHelper.NativeUtf8FromString(destinationPath);
					IntPtr transfer = GoogleCloudNativeAPI.Copy(context, utf8DestinationPath, (byte)transferMode);
					IntPtr transferId = AddProgressTransfer(transfer);
					DaldevelProtocolsHelper.FreeNativeUtf8(utf8DestinationPath);

					return transferId;
				}
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Every path is queued in array order before a single Copy call, so the returned tag
		/// covers the whole batch. A null array throws before any item is queued.
		/// </summary>
		public IntPtr Copy(string[] itemPaths, string destinationPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL) {
			lock (this) {
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting) {
					foreach (String itemPath in itemPaths) {
						IntPtr utf8ItemPath = DaldevelProtocolsHelper.NativeUtf8FromString(itemPath);
						GoogleCloudNativeAPI.AddItem(context, utf8ItemPath);
						DaldevelProtocolsHelper.FreeNativeUtf8(utf8ItemPath);
					}

					IntPtr utf8DestinationPath = DaldevelProtocolsHelper.NativeUtf8FromString(destinationPath);
					IntPtr transfer = GoogleCloudNativeAPI.Copy(context, utf8DestinationPath, (byte)transferMode);
					IntPtr transferId = AddProgressTransfer(transfer);
					DaldevelProtocolsHelper.FreeNativeUtf8(utf8DestinationPath);

					return transferId;
				}
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Creates the collection with NewCollection, sending the location and storage class as
		/// their enum integer values.
		/// </summary>
		public IntPtr NewDir(string collectionPath, BucketLocation bucketLocation = BucketLocation.BUCKET_LOCATION_US, BucketStorageClass bucketStorageClass = BucketStorageClass.BUCKET_STORAGE_CLASS_MULTI_REGIONAL) {
			lock (this) {
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting) {
					IntPtr utf8CollectionPath = DaldevelProtocolsHelper.NativeUtf8FromString(collectionPath);
					IntPtr transfer = GoogleCloudNativeAPI.NewCollection(context, utf8CollectionPath, (int)bucketLocation, (int)bucketStorageClass);
					IntPtr transferId = AddProgressTransfer(transfer);
					DaldevelProtocolsHelper.FreeNativeUtf8(utf8CollectionPath);

					return transferId;
				}
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Takes no destination. The native Delete consumes the items just queued.
		/// </summary>
		public IntPtr Delete(string itemPath) {
			lock (this) {
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting) {
					IntPtr utf8ItemPath = DaldevelProtocolsHelper.NativeUtf8FromString(itemPath);
					GoogleCloudNativeAPI.AddItem(context, utf8ItemPath);
					DaldevelProtocolsHelper.FreeNativeUtf8(utf8ItemPath);

					IntPtr transfer = GoogleCloudNativeAPI.Delete(context);
					return AddProgressTransfer(transfer);
				}
			}
			return IntPtr.Zero;
		}

		public IntPtr Delete(string[] itemPaths) {
			lock (this) {
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting) {
					foreach (String itemPath in itemPaths) {
						IntPtr utf8ItemPath = DaldevelProtocolsHelper.NativeUtf8FromString(itemPath);
						GoogleCloudNativeAPI.AddItem(context, utf8ItemPath);
						DaldevelProtocolsHelper.FreeNativeUtf8(utf8ItemPath);
					}

					IntPtr transfer = GoogleCloudNativeAPI.Delete(context);
					return AddProgressTransfer(transfer);
				}
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Only requests disconnection. The state becomes Disconnecting at once, which blocks new
		/// operations, while context stays non-zero until CALLBACK_DISCONNECTED runs
		/// OnDisconnected.
		/// </summary>
		public void Disconnect() {
			lock (this) {
				state = ConnectionState.Disconnecting;
				if (context != IntPtr.Zero) {
					GoogleCloudNativeAPI.Disconnect(context);
				}
			}
		}

		/// <summary>
		/// Pins data so native code can write into it for the whole transfer. The handle is stored
		/// under the pinned address and freed by OnTransferCompleted, or at once when MemGet starts
		/// no transfer.
		/// </summary>
		public IntPtr Download(string itemPath, byte[] data) {
			lock (this) {
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting) {
					IntPtr utf8ItemPath = DaldevelProtocolsHelper.NativeUtf8FromString(itemPath);

					GCHandle bufferHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
					IntPtr buffer = Marshal.UnsafeAddrOfPinnedArrayElement(data, 0);
					// Dictionary.Add throws when this address is already present, which happens if
					// the same array is still pinned for a running transfer.
					bufferHandles.Add(buffer, bufferHandle);

					IntPtr transfer = GoogleCloudNativeAPI.MemGet(context, buffer, (uint)data.Length, utf8ItemPath);
					if (transfer == IntPtr.Zero) {
						bufferHandle.Free();
						bufferHandles.Remove(buffer);
					}
					IntPtr transferId = AddProgressTransfer(transfer);

					DaldevelProtocolsHelper.FreeNativeUtf8(utf8ItemPath);

					return transferId;
				}
			}

			return IntPtr.Zero;
		}

		/// <summary>
		/// Queues the remote item and starts a native Get into destinationPath.
		/// </summary>
		public IntPtr Download(string itemPath, string destinationPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL) {
			lock (this) {
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting) {
					IntPtr utf8ItemPath = DaldevelProtocolsHelper.NativeUtf8FromString(itemPath);
					GoogleCloudNativeAPI.AddItem(context, utf8ItemPath);
					DaldevelProtocolsHelper.FreeNativeUtf8(utf8ItemPath);

					IntPtr utf8DestinationPath = DaldevelProtocolsHelper.NativeUtf8FromString(destinationPath);
					IntPtr transfer = GoogleCloudNativeAPI.Get(context, utf8DestinationPath, (byte)transferMode);
					IntPtr transferId = AddProgressTransfer(transfer);
					DaldevelProtocolsHelper.FreeNativeUtf8(utf8DestinationPath);

					return transferId;
				}
			}
			return IntPtr.Zero;
		}

		public IntPtr Download(string[] itemPaths, string destinationPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL) {
			lock (this) {
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting) {
					foreach (String itemPath in itemPaths) {
						IntPtr utf8ItemPath = DaldevelProtocolsHelper.NativeUtf8FromString(itemPath);
						GoogleCloudNativeAPI.AddItem(context, utf8ItemPath);
						DaldevelProtocolsHelper.FreeNativeUtf8(utf8ItemPath);
					}

					IntPtr utf8DestinationPath = DaldevelProtocolsHelper.NativeUtf8FromString(destinationPath);
					IntPtr transfer = GoogleCloudNativeAPI.Get(context, utf8DestinationPath, (byte)transferMode);
					IntPtr transferId = AddProgressTransfer(transfer);
					DaldevelProtocolsHelper.FreeNativeUtf8(utf8DestinationPath);

					return transferId;
				}
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Pins data only for the native call, which fills data.Length bytes. The address is
		/// registered only if no running transfer already owns it, and then removed again, so an
		/// existing entry is left untouched. The pin is freed before returning.
		/// </summary>
		public void GenerateCodeVerifier(byte[] data) {
			GCHandle bufferHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
			IntPtr buffer = Marshal.UnsafeAddrOfPinnedArrayElement(data, 0);
			bool added = false;
			if (!bufferHandles.ContainsKey(buffer)) {
				bufferHandles.Add(buffer, bufferHandle);
				added = true;
			}

			GoogleCloudNativeAPI.GenerateCodeVerifier(buffer, (uint)data.Length);
			if (added) {
				bufferHandles.Remove(buffer);
			}
			bufferHandle.Free();
		}

		/// <summary>
		/// Removes and returns only the queued result with this tag and leaves the others queued.
		/// The tag mapping is kept for resumable results. Returns null when no queued result
		/// matches, which includes a result that was already collected.
		/// </summary>
		public IDaldevelProtocolsResult GetCompletedTransfer(IntPtr transferId) {
			lock (this) {
				int count = completedTransfers.Count;
				for (int i = 0; i < count; ++i) {
					GoogleCloudResult result = (GoogleCloudResult)completedTransfers[i];
					if (result.Id == transferId) {
						completedTransfers.RemoveAt(i);
						IntPtr transferPtr;
						if (idTransferMap.TryGetValue(transferId, out transferPtr)) {
							inProgressTransfers.Remove(transferPtr);
							if (!result.IsResumable) {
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
		/// Goes through CompletedTransfers, so it drains the whole queue and returns the results as
		/// the interface type.
		/// </summary>
		public IDaldevelProtocolsResult[] GetCompletedTransfers() {
			GoogleCloudResult[] completedTransfers = CompletedTransfers;
			if (completedTransfers != null) {
				return completedTransfers.OfType<IDaldevelProtocolsResult>().ToArray();
			}
			return new IDaldevelProtocolsResult[] { };
		}

		/// <summary>
		/// Copies the token out of the native context under the lock. The result is null when not
		/// connected.
		/// </summary>
		public string GetRefreshToken() {
			string refreshToken = null;
			lock (this) {
				if (context != IntPtr.Zero) {
					refreshToken = DaldevelProtocolsHelper.StringFromNativeUtf8(GoogleCloudNativeAPI.GetRefreshToken(context));
				}
			}
			return refreshToken;
		}

		/// <summary>
		/// Starts a listing transfer and returns its tag. Its result is collected through the
		/// completed queue like any other transfer's.
		/// </summary>
		public IntPtr List(string itemPath) {
			lock (this) {
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting) {
					IntPtr utf8ItemPath = DaldevelProtocolsHelper.NativeUtf8FromString(itemPath);
					IntPtr transfer = GoogleCloudNativeAPI.QueryList(context, utf8ItemPath);
					IntPtr transferId = AddProgressTransfer(transfer);
					DaldevelProtocolsHelper.FreeNativeUtf8(utf8ItemPath);

					return transferId;
				}
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Uses the same queue-then-start order as Copy, with a native Move.
		/// </summary>
		public IntPtr Move(string itemPath, string destinationPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL) {
			lock (this) {
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting) {
					IntPtr utf8ItemPath = DaldevelProtocolsHelper.NativeUtf8FromString(itemPath);
					GoogleCloudNativeAPI.AddItem(context, utf8ItemPath);
					DaldevelProtocolsHelper.FreeNativeUtf8(utf8ItemPath);

					IntPtr utf8DestinationPath = DaldevelProtocolsHelper.NativeUtf8FromString(destinationPath);
					IntPtr transfer = GoogleCloudNativeAPI.Move(context, utf8DestinationPath, (byte)transferMode);
					IntPtr transferId = AddProgressTransfer(transfer);
					DaldevelProtocolsHelper.FreeNativeUtf8(utf8DestinationPath);

					return transferId;
				}
			}
			return IntPtr.Zero;
		}

		public IntPtr Move(string[] itemPaths, string destinationPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL) {
			lock (this) {
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting) {
					foreach (String itemPath in itemPaths) {
						IntPtr utf8ItemPath = DaldevelProtocolsHelper.NativeUtf8FromString(itemPath);
						GoogleCloudNativeAPI.AddItem(context, utf8ItemPath);
						DaldevelProtocolsHelper.FreeNativeUtf8(utf8ItemPath);
					}

					IntPtr utf8DestinationPath = DaldevelProtocolsHelper.NativeUtf8FromString(destinationPath);
					IntPtr transfer = GoogleCloudNativeAPI.Move(context, utf8DestinationPath, (byte)transferMode);
					IntPtr transferId = AddProgressTransfer(transfer);
					DaldevelProtocolsHelper.FreeNativeUtf8(utf8DestinationPath);

					return transferId;
				}
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Passes both strings directly instead of queuing the item, and frees them only after the
		/// native call has returned.
		/// </summary>
		public IntPtr Rename(string itemPath, string newName, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL) {
			lock (this) {
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting) {
					IntPtr utf8ItemPath = DaldevelProtocolsHelper.NativeUtf8FromString(itemPath);
					IntPtr utf8NewName = DaldevelProtocolsHelper.NativeUtf8FromString(newName);
					IntPtr transfer = GoogleCloudNativeAPI.Rename(context, utf8ItemPath, utf8NewName, (byte)transferMode);
					IntPtr transferId = AddProgressTransfer(transfer);
					DaldevelProtocolsHelper.FreeNativeUtf8(utf8NewName);
					DaldevelProtocolsHelper.FreeNativeUtf8(utf8ItemPath);

					return transferId;
				}
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Works while Disconnecting too, provided a context exists and the tag is known.
		/// </summary>
		public void PauseTransfer(IntPtr transferId) {
			lock (this) {
				IntPtr transferPtr;
				if (context != IntPtr.Zero && idTransferMap.TryGetValue(transferId, out transferPtr)) {
					GoogleCloudNativeAPI.PauseTransfer(context, transferPtr);
				}
			}
		}

		/// <summary>
		/// Returns the live record rather than a copy, so later callbacks keep updating it. Returns
		/// null for an unknown tag or once the result has been collected.
		/// </summary>
		public ITransferProgress PeekTransferProgress(IntPtr transferId) {
			lock (this) {
				IntPtr transferPtr;
				TransferProgress progress;
				if (idTransferMap.TryGetValue(transferId, out transferPtr) && inProgressTransfers.TryGetValue(transferPtr, out progress)) {
					return progress;
				}
			}
			return null;
		}

		/// <summary>
		/// Queues the paths to overwrite, then calls the native Resume with overwrite-all false.
		/// The tag of the resumed transfer is registered and returned, and the earlier mapping is
		/// left in place.
		/// </summary>
		public IntPtr Resume(IntPtr transferId, string[] overwriteItemPaths) {
			lock (this) {
				IntPtr transferPtr;
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting && idTransferMap.TryGetValue(transferId, out transferPtr)) {
					if (overwriteItemPaths != null) {
						foreach (String itemPath in overwriteItemPaths) {
							IntPtr utf8ItemPath = DaldevelProtocolsHelper.NativeUtf8FromString(itemPath);
							GoogleCloudNativeAPI.AddItem(context, utf8ItemPath);
							DaldevelProtocolsHelper.FreeNativeUtf8(utf8ItemPath);
						}
					}
					IntPtr transfer = GoogleCloudNativeAPI.Resume(context, transferPtr, false);
					transferId = AddProgressTransfer(transfer);
					return transferId;
				}
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Resumes with overwrite-all true and queues no items.
		/// </summary>
		public IntPtr ResumeOverwriteAll(IntPtr transferId) {
			lock (this) {
				IntPtr transferPtr;
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting && idTransferMap.TryGetValue(transferId, out transferPtr)) {
					IntPtr transfer = GoogleCloudNativeAPI.Resume(context, transferPtr, true);
					transferId = AddProgressTransfer(transfer);
					return transferId;
				}
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Resumes with overwrite-all false and queues no items, so it makes the same native call
		/// as Resume with a null path list.
		/// </summary>
		public IntPtr ResumeSkipAll(IntPtr transferId) {
			lock (this) {
				IntPtr transferPtr;
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting && idTransferMap.TryGetValue(transferId, out transferPtr)) {
					IntPtr transfer = GoogleCloudNativeAPI.Resume(context, transferPtr, false);
					transferId = AddProgressTransfer(transfer);
					return transferId;
				}
			}
			return IntPtr.Zero;
		}

		public void UnpauseTransfer(IntPtr transferId) {
			lock (this) {
				IntPtr transferPtr;
				if (context != IntPtr.Zero && idTransferMap.TryGetValue(transferId, out transferPtr)) {
					GoogleCloudNativeAPI.UnpauseTransfer(context, transferPtr);
				}
			}
		}

		/// <summary>
		/// Pins data for the life of the upload. OnTransferCompleted frees the pin when the
		/// result's buffer matches the pinned address.
		/// </summary>
		public IntPtr Upload(byte[] data, string destinationPath) {
			lock (this) {
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting) {
					IntPtr utf8DestinationPath = DaldevelProtocolsHelper.NativeUtf8FromString(destinationPath);

					GCHandle bufferHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
					IntPtr buffer = Marshal.UnsafeAddrOfPinnedArrayElement(data, 0);
					bufferHandles.Add(buffer, bufferHandle);

					IntPtr transfer = GoogleCloudNativeAPI.MemPut(context, utf8DestinationPath, buffer, (uint)data.Length);
					IntPtr transferId = AddProgressTransfer(transfer);

					DaldevelProtocolsHelper.FreeNativeUtf8(utf8DestinationPath);
					return transferId;
				}
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Local sources are queued with AddLocalItem rather than AddItem, and then Put starts the
		/// upload.
		/// </summary>
		public IntPtr Upload(string itemPath, string destinationPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL) {
			lock (this) {
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting) {
					IntPtr utf8ItemPath = DaldevelProtocolsHelper.NativeUtf8FromString(itemPath);
					GoogleCloudNativeAPI.AddLocalItem(context, utf8ItemPath);
					DaldevelProtocolsHelper.FreeNativeUtf8(utf8ItemPath);

					IntPtr utf8DestinationPath = DaldevelProtocolsHelper.NativeUtf8FromString(destinationPath);
					IntPtr transfer = GoogleCloudNativeAPI.Put(context, utf8DestinationPath, (byte)transferMode);
					IntPtr transferId = AddProgressTransfer(transfer);
					DaldevelProtocolsHelper.FreeNativeUtf8(utf8DestinationPath);

					return transferId;
				}
			}
			return IntPtr.Zero;
		}

		public IntPtr Upload(string[] itemPaths, string destinationPath, TransferMode transferMode = TransferMode.TRANSFER_MODE_NORMAL) {
			lock (this) {
				if (context != IntPtr.Zero && state != ConnectionState.Disconnecting) {
					foreach (String itemPath in itemPaths) {
						IntPtr utf8ItemPath = DaldevelProtocolsHelper.NativeUtf8FromString(itemPath);
						GoogleCloudNativeAPI.AddLocalItem(context, utf8ItemPath);
						DaldevelProtocolsHelper.FreeNativeUtf8(utf8ItemPath);
					}

					IntPtr utf8DestinationPath = DaldevelProtocolsHelper.NativeUtf8FromString(destinationPath);
					IntPtr transfer = GoogleCloudNativeAPI.Put(context, utf8DestinationPath, (byte)transferMode);
					IntPtr transferId = AddProgressTransfer(transfer);
					DaldevelProtocolsHelper.FreeNativeUtf8(utf8DestinationPath);

					return transferId;
				}
			}
			return IntPtr.Zero;
		}

		// Private static methods

		private static Int64 OnCallbackFromNative(UInt16 handle, UInt16 method, Int64 p) {
			// Single entry point for native callbacks. handle selects the client, method selects
			// the action, and p holds either a plain value or a pointer to an argument struct,
			// depending on method. Values returned here go back to native code, and notification
			// cases return 0.
			GoogleCloudClient client;
			lock (instances) {
				client = (GoogleCloudClient)instances[handle];
			}
			// Exceptions from handlers and events are recorded instead of rethrown, so they do not
			// cross into native code. The callback then returns 0.
			try {
				switch ((MethodId)method) {
					case MethodId.CALLBACK_NEED_STRING:
						// Strings returned here come back through CALLBACK_RELEASE_STRING, and
						// OnReleaseString frees them.
						return (Int64)client.OnNeedString((UInt16)p);
					case MethodId.CALLBACK_RELEASE_STRING:
						client.OnReleaseString((IntPtr)p);
						break;
					case MethodId.CALLBACK_NEED_VALUE:
						return client.OnNeedValue((UInt16)p);
					case MethodId.CALLBACK_RESULT:
						// Stores the code that DisconnectionReason reads. No event is raised.
						client.result = (CompletionCode)p;
						break;
					case MethodId.CALLBACK_DISCONNECTED:
						client.OnDisconnected();
						break;
					case MethodId.CALLBACK_LOG: {
							// p points to a native struct, which is copied into a managed struct
							// before use.
							CallbackArgsLog args = (CallbackArgsLog)Marshal.PtrToStructure((IntPtr)p, typeof(CallbackArgsLog));
							client.OnLog(args.Type, args.Text);
							break;
						}
					case MethodId.CALLBACK_FILE_EXISTS:
						return client.OnFileExists((IntPtr)p);
					case MethodId.CALLBACK_SSH_SERVER_AUTHENTICATION: {
							CallbackArgsSshServerAuthentication args = (CallbackArgsSshServerAuthentication)Marshal.PtrToStructure((IntPtr)p, typeof(CallbackArgsSshServerAuthentication));
							return client.OnSshServerAuthentication(args.Code, args.FingerPrint);
						}
					case MethodId.CALLBACK_SSL_CERTIFICATE_VERIFY: {
							CallbackArgsSslCertificateVerify args = (CallbackArgsSslCertificateVerify)Marshal.PtrToStructure((IntPtr)p, typeof(CallbackArgsSslCertificateVerify));
							// The struct's size is narrowed to Int32 for the managed copy of the
							// certificate.
							return client.OnSslCertificateVerify(args.Reason, args.CertificateDer, (Int32)args.Size);
						}
					case MethodId.CALLBACK_CONNECTED:
						client.OnConnected();
						break;
					case MethodId.CALLBACK_TRANSFER_COMPLETED:
						client.OnTransferCompleted((IntPtr)p);
						break;
					case MethodId.CALLBACK_PROGRESS_2: {
							CallbackArgsProgress2 args = (CallbackArgsProgress2)Marshal.PtrToStructure((IntPtr)p, typeof(CallbackArgsProgress2));
							client.OnProgress(args.Transfer, args.Progress, args.Size, args.Index);
							break;
						}
				}
			}
			catch (Exception e) {
				client.RecordCallbackException(e);
			}
			return 0;
		}

		/// <summary>
		/// Runs on a thread-pool thread queued by OnDisconnected, so the native context is released
		/// outside the callback that reported the disconnection. It then empties the slot and
		/// points freeHandle at the first null slot, which may be lower than the slot just freed.
		/// </summary>
		private static void ReleaseContext(Object info) {
			Tuple<IntPtr, int> released = (Tuple<IntPtr, int>)info;
			GoogleCloudNativeAPI.Release(released.Item1);
			lock (instances) {
				instances[released.Item2] = null;
				freeHandle = instances.IndexOf(null);
			}
		}

		// Private methods

		private IntPtr AddProgressTransfer(IntPtr transfer) {
			// Every caller holds the instance lock. A zero transfer means native code started
			// nothing, and zero is returned as the tag. A pointer that is already tracked keeps
			// its existing progress record, while the tag mapping is always overwritten.
			if (transfer != IntPtr.Zero) {
				if (!inProgressTransfers.ContainsKey(transfer)) {
					inProgressTransfers.Add(transfer, new TransferProgress());
				}
				IntPtr transferId = TransferNativeAPI.GetTransferTag(transfer);
				idTransferMap[transferId] = transfer;
				return transferId;
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Runs inside the native callback. It sets Connected without taking the lock and raises
		/// the event with null event args.
		/// </summary>
		private void OnConnected() {
			state = ConnectionState.Connected;
			if (Connected != null) {
				Connected(this, null);
			}
		}

		/// <summary>
		/// Clears the context under the lock so that operations started afterwards return zero. The
		/// old pointer and this client's slot go to ReleaseContext. Cached passwords are dropped so
		/// the next connection asks again. The event is raised after the lock is released.
		/// </summary>
		private void OnDisconnected() {
			lock (this) {
				ThreadPool.QueueUserWorkItem(new WaitCallback(ReleaseContext), Tuple.Create(context, handle));
				context = IntPtr.Zero;
				state = ConnectionState.Disconnected;
				cachedProxyPassword = null;
				cachedSshKeyPassword = null;
			}
			if (Disconnected != null) {
				Disconnected(this, null);
			}
		}

		/// <summary>
		/// The handler's response is passed to native code as a UInt16.
		/// </summary>
		private UInt16 OnFileExists(IntPtr utf8FileName) {
			if (FileExist != null) {
				string fileName = DaldevelProtocolsHelper.StringFromNativeUtf8(utf8FileName);
				return (UInt16)FileExist(this, fileName);
			}
			// With no handler attached, the callback answers skip.
			return (UInt16)FileExistsResponse.FILE_EXISTS_SKIP;
		}

		/// <summary>
		/// Text is converted only when a handler is attached.
		/// </summary>
		private void OnLog(UInt16 logType, IntPtr utf8Text) {
			if (Log != null) {
				string text = DaldevelProtocolsHelper.StringFromNativeUtf8(utf8Text);
				Log(this, (LogType)logType, text);
			}
		}

		/// <summary>
		/// Returns a new native UTF-8 copy of the setting that native code asked for. Unknown ids
		/// return zero.
		/// </summary>
		private IntPtr OnNeedString(UInt16 stringId) {
			switch ((StringId)stringId) {
				case StringId.ID_STRING_HOST:
					return DaldevelProtocolsHelper.NativeUtf8FromString(Host);
				case StringId.ID_STRING_PROXY_HOST:
					return DaldevelProtocolsHelper.NativeUtf8FromString(ProxyHost);
				case StringId.ID_STRING_PROXY_USER:
					return DaldevelProtocolsHelper.NativeUtf8FromString(ProxyUser);
				case StringId.ID_STRING_PROXY_PASSWORD: {
						// Lookup order is the ProxyPassword property, then the cached answer, then
						// the NeedProxyPassword event. The event's answer is cached for later
						// requests on this connection.
						SecretString password = ProxyPassword;
						if (password == null) {
							password = cachedProxyPassword;
						}
						if (password == null && NeedProxyPassword != null) {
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
				case StringId.ID_STRING_PROXY_SSH_KEY_PASSWORD: {
						// Uses the same order as the proxy password: the SshKeyPassword property,
						// then the cached answer, then the NeedKeyPassword event.
						SecretString password = SshKeyPassword;
						if (password == null) {
							password = cachedSshKeyPassword;
						}
						if (password == null && NeedKeyPassword != null) {
							password = NeedKeyPassword(this);
							cachedSshKeyPassword = password;
						}
						return password.GetUtf8();
					}
				case StringId.ID_STRING_SSH_KNOWNHOSTS_PATH:
					// The known-hosts paths come from DaldevelProtocols settings rather than from
					// this client.
					return DaldevelProtocolsHelper.NativeUtf8FromString(DaldevelProtocols.SshKnownHostsPath);
				case StringId.ID_STRING_SSL_CERTIFICATE_KNOWNHOSTS_PATH:
					return DaldevelProtocolsHelper.NativeUtf8FromString(DaldevelProtocols.SslCertificateKnownHostsPath);
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// Returns numeric settings when native code asks for them. Unknown ids return 0.
		/// </summary>
		private Int64 OnNeedValue(UInt16 valueId) {
			switch ((ValueId)valueId) {
				case ValueId.ID_VALUE_PROXY_PORT:
					return ProxyPort;
				case ValueId.ID_VALUE_PROXY_TYPE:
					return (int)ProxyType;
				case ValueId.ID_VALUE_PROXY_RESOLVE_HINT:
					return (int)ProxyResolveHint;
				case ValueId.ID_VALUE_VERBOSE_LEVEL:
					return VerboseLevel;
				case ValueId.ID_VALUE_NO_COMMAND_REPLY_LOG:
					// The native flag is inverted, so an enabled command/reply log sends 0 and a
					// disabled one sends 1.
					return IsCommandReplyLogEnabled ? 0x0 : 0x1;
				case ValueId.ID_VALUE_USE_AGENT:
					return UseAgent ? 0x1 : 0x0;
			}
			return 0;
		}

		/// <summary>
		/// Updates the stored record under the lock, then raises Progress outside it using the
		/// transfer's tag, so handlers see the same id the caller received. Progress for an
		/// untracked pointer still raises the event.
		/// </summary>
		private void OnProgress(IntPtr transfer, UInt64 progress, UInt64 size, UInt16 index) {
			lock (this) {
				TransferProgress transferProgress;

				if (inProgressTransfers.TryGetValue(transfer, out transferProgress)) {
					transferProgress.Progress = (Int64)progress;
					transferProgress.Size = (Int64)size;
				}
			}

			if (Progress != null) {
				Progress(this, TransferNativeAPI.GetTransferTag(transfer), progress, size);
			}
		}

		/// <summary>
		/// Frees a string previously returned by OnNeedString.
		/// </summary>
		private void OnReleaseString(IntPtr str) {
			Marshal.FreeHGlobal(str);
		}

		/// <summary>
		/// The handler is called while the instance lock is held.
		/// </summary>
		private Int16 OnSshServerAuthentication(UInt16 code, IntPtr utf8FingerPrint) {
			lock (this) {
				string fingerPrint = DaldevelProtocolsHelper.StringFromNativeUtf8(utf8FingerPrint);
				// Once a fingerprint has been accepted on this client, a matching key is accepted
				// one time without asking. A different key aborts. The
				// fingerprint is remembered unless the handler aborted.
				if (this.sshFingerPrint != null) {
					if (String.Compare(fingerPrint, sshFingerPrint) == 0) {
						return (Int16)SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ONE_TIME;
					} else {
						return (Int16)SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ABORT;
					}
				} else if (SshServerAuthentication != null) {
					SshServerAuthenticationResponse response = SshServerAuthentication(this, (SshServerAuthenticationCode)code, fingerPrint);
					if (response != SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ABORT) {
						sshFingerPrint = fingerPrint;
					}
					return (Int16)response;
				}
			}
			return (Int16)SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ABORT;
		}

		/// <summary>
		/// Copies certificateSize bytes of DER data into a managed certificate. Unlike the SSH
		/// check, only a ONE_TIME answer from the handler remembers the hash. After that, a
		/// matching hash is accepted one time and any other hash aborts. With no handler the check
		/// aborts.
		/// </summary>
		private Int16 OnSslCertificateVerify(UInt16 reason, IntPtr certificateDer, Int32 certificateSize) {
			lock (this) {
				byte[] certificateDerBytes = new byte[certificateSize];
				Marshal.Copy(certificateDer, certificateDerBytes, 0, certificateSize);
				X509Certificate certificate = new X509Certificate(certificateDerBytes);

				if (sslCertificateHash != null) {
					if (String.Compare(certificate.GetCertHashString(), sslCertificateHash) == 0) {
						return (Int16)SslCertificateVerifyResponse.SSL_CERTIFICATE_ONE_TIME;
					} else {
						return (Int16)SslCertificateVerifyResponse.SSL_CERTIFICATE_ABORT;
					}
				} else if (SslCertificateVerify != null) {
					SslCertificateVerifyResponse response = SslCertificateVerify(this, (SslCertificateVerifyCode)reason, certificate);
					if (response == SslCertificateVerifyResponse.SSL_CERTIFICATE_ONE_TIME) {
						sslCertificateHash = certificate.GetCertHashString();
					}
					return (Int16)response;
				}
			}
			return (Int16)SslCertificateVerifyResponse.SSL_CERTIFICATE_ABORT;
		}

		/// <summary>
		/// Queues the result, marks any progress record completed with the native final size and
		/// progress, and unpins the buffer of a memory transfer. Completed is raised only when the
		/// queue was empty beforehand, so with two results still unread a third raises nothing.
		/// </summary>
		private void OnTransferCompleted(IntPtr transfer) {
			int count = 0;
			lock (this) {
				GoogleCloudResult result = new GoogleCloudResult(transfer);
				count = completedTransfers.Count;
				completedTransfers.Add(result);
				TransferProgress transferProgress;
				if (inProgressTransfers.TryGetValue(transfer, out transferProgress)) {
					transferProgress.Completed = true;
					transferProgress.Size = TransferNativeAPI.GetTransferSize(transfer);
					transferProgress.Progress = TransferNativeAPI.GetTransferProgress(transfer);
				}

				IntPtr buffer = result.Buffer;
				if (buffer != IntPtr.Zero) {
					GCHandle bufferHandle;
					if (bufferHandles.TryGetValue(buffer, out bufferHandle)) {
						bufferHandle.Free();
						bufferHandles.Remove(buffer);
					}
				}
			}
			if (Completed != null && count == 0) {
				Completed(this, null);
			}
		}

		/// <summary>
		/// Keeps only the first exception, so a later failure cannot hide the earliest one.
		/// </summary>
		private void RecordCallbackException(Exception e) {
			if (callbackException == null) {
				callbackException = e;
			}
		}

		/// <summary>
		/// Mutable record that callers receive through PeekTransferProgress. OnProgress and
		/// OnTransferCompleted update it under the client lock.
		/// </summary>
		public class TransferProgress : ITransferProgress {
			public bool Completed {
				get;
				set;
			}

			public Int64 Progress {
				get;
				set;
			}

			public Int64 Size {
				get;
				set;
			}
		}
	}
}
