using System;
using System.Runtime.InteropServices;

namespace Daldevel.Protocols
{
    /// <summary>
    /// P/Invoke bindings to the Google Cloud Storage part of the native library (GoogleCloud*
    /// exports), like GoogleDriveNativeAPI; the transfer handles it returns are read through
    /// TransferNativeAPI. Strings cross as NUL-terminated UTF-8 pointers.
    /// </summary>
    internal class GoogleCloudNativeAPI
    {
        [DllImport("DaldevelProtocols", EntryPoint = "GoogleCloudAbort", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Abort(IntPtr context, IntPtr transfer);

        /// <summary>
        /// Queues a remote object (bucket/object path) for the next Copy, Delete, Get or Move.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "GoogleCloudAddItem", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AddItem(IntPtr context, IntPtr itemPath);

        /// <summary>
        /// Queues a local file or folder for the next Put.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "GoogleCloudAddLocalItem", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AddLocalItem(IntPtr context, IntPtr itemPath);

        /// <summary>
        /// Nonzero when the name follows the bucket naming rules.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "GoogleCloudBucketNameSyntaxIsValid", CallingConvention = CallingConvention.Cdecl)]
        public static extern int BucketNameSyntaxIsValid(IntPtr context, IntPtr bucketName);

        [DllImport("DaldevelProtocols", EntryPoint = "GoogleCloudConnect", CallingConvention = CallingConvention.Cdecl)]
        public static extern short Connect(IntPtr context);

        [DllImport("DaldevelProtocols", EntryPoint = "GoogleCloudCopy", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Copy(IntPtr context, IntPtr destinationPath, byte mode);

        /// <summary>
        /// The handle is echoed back to the callback so it can find the owning managed instance;
        /// the delegate must stay referenced for as long as native code may call it.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "GoogleCloudNew", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CreateContext(UInt16 handle, CallbackFromNative callback);

        [DllImport("DaldevelProtocols", EntryPoint = "GoogleCloudDelete", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Delete(IntPtr context);

        [DllImport("DaldevelProtocols", EntryPoint = "GoogleCloudDisconnect", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Disconnect(IntPtr context);

        [DllImport("DaldevelProtocols", EntryPoint = "GoogleCloudGenerateCodeVerifier", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GenerateCodeVerifier(IntPtr buffer, uint codeLength);

        [DllImport("DaldevelProtocols", EntryPoint = "GoogleCloudGet", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Get(IntPtr context, IntPtr destinationDir, byte mode);

        /// <summary>
        /// Index must be below GetListItemCount for the same transfer; the record is a
        /// GoogleDriveNativeAPI.Item.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "GoogleCloudGetListItem", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetListItem(IntPtr transfer, uint index);

        [DllImport("DaldevelProtocols", EntryPoint = "GoogleCloudGetListItemCount", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetListItemCount(IntPtr transfer);

        [DllImport("DaldevelProtocols", EntryPoint = "GoogleCloudGetRefreshToken", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetRefreshToken(IntPtr context);

        /// <summary>
        /// The buffer must stay pinned, and at least bufferSize bytes long, until the transfer
        /// completes.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "GoogleCloudGetToMem", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr MemGet(IntPtr context, IntPtr buffer, uint bufferSize, IntPtr itemPath);

        [DllImport("DaldevelProtocols", EntryPoint = "GoogleCloudPutFromMem", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr MemPut(IntPtr context, IntPtr destinationPath, IntPtr buffer, uint bufferSize);

        [DllImport("DaldevelProtocols", EntryPoint = "GoogleCloudMove", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Move(IntPtr context, IntPtr destinationPath, byte mode);

        /// <summary>
        /// Creates a bucket, or a folder inside one; location and storage class are the numeric
        /// values of GoogleCloudClient.BucketLocation and BucketStorageClass.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "GoogleCloudNewCollection", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr NewCollection(IntPtr context, IntPtr collectionPath, int bucketLocation, int bucketStorageClass);

        [DllImport("DaldevelProtocols", EntryPoint = "GoogleCloudPauseTransfer", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PauseTransfer(IntPtr context, IntPtr transfer);

        [DllImport("DaldevelProtocols", EntryPoint = "GoogleCloudPut", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Put(IntPtr context, IntPtr destinationPath, byte mode);

        [DllImport("DaldevelProtocols", EntryPoint = "GoogleCloudQueryList", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr QueryList(IntPtr context, IntPtr itemPath);

        [DllImport("DaldevelProtocols", EntryPoint = "GoogleCloudRelease", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Release(IntPtr context);

        [DllImport("DaldevelProtocols", EntryPoint = "GoogleCloudRename", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Rename(IntPtr context, IntPtr itemPath, IntPtr newName, byte mode);

        /// <summary>
        /// overwriteAllItems crosses as a 4-byte BOOL, as in GoogleDriveNativeAPI.Resume.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "GoogleCloudResume", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Resume(IntPtr context, IntPtr transfer, bool overwriteAllItems);

        [DllImport("DaldevelProtocols", EntryPoint = "GoogleCloudUnpauseTransfer", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr UnpauseTransfer(IntPtr context, IntPtr transfer);
    }
}
