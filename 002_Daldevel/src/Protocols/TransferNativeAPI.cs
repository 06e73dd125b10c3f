/*
 * Declares the cdecl entry points of the DaldevelProtocols library that read and control a
 * transfer handle; the protocol result classes share them. A handle carries overall values
 * (result, type, size, progress, tag and buffer) and an internal cursor over its items.
 * SeekFirstTransferItem comes before the per-item getters, and SeekNextTransferItem moves the
 * cursor on. The result classes call ReleaseTransfer last, after every read.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.Protocols
{
    /// <summary>
    /// P/Invoke bindings to the transfer handles that every file transfer protocol of the native
    /// library returns (TransferContext* exports). The result classes read a completed transfer
    /// through these, and release it unless it is resumable.
    /// </summary>
    internal class TransferNativeAPI
    {
        [DllImport("DaldevelProtocols", EntryPoint = "TransferContextGetProgress", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int64 GetTransferProgress(IntPtr transfer);

        [DllImport("DaldevelProtocols", EntryPoint = "TransferContextGetResult", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int16 GetTransferResult(IntPtr transfer);

        [DllImport("DaldevelProtocols", EntryPoint = "TransferContextGetSize", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int64 GetTransferSize(IntPtr transfer);

        /// <summary>
        /// The result classes expose this as their Id, the value kept for a resumable transfer.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "TransferContextGetTag", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetTransferTag(IntPtr transfer);

        [DllImport("DaldevelProtocols", EntryPoint = "TransferContextGetType", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int16 GetTransferType(IntPtr transfer);

        /// <summary>
        /// Callers compare this byte with zero, so any nonzero value counts as resumable and keeps
        /// the handle from being released.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "TransferContextIsResumable", CallingConvention = CallingConvention.Cdecl)]
        public static extern Byte IsTransferResumable(IntPtr transfer);

        [DllImport("DaldevelProtocols", EntryPoint = "TransferContextRelease", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ReleaseTransfer(IntPtr transfer);

        [DllImport("DaldevelProtocols", EntryPoint = "TransferContextGetBuffer", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetTransferBuffer(IntPtr transfer);

        /// <summary>
        /// This unsigned count is used directly as the length of the managed item arrays; zero
        /// gives an empty array.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "TransferContextGetItemCount", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 GetTransferItemCount(IntPtr transfer);

        /// <summary>
        /// Returns a pointer to UTF-8 text that the result classes convert at once, while the
        /// handle is still open.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "TransferContextGetItemPath", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetTransferItemPath(IntPtr transfer);

        [DllImport("DaldevelProtocols", EntryPoint = "TransferContextGetItemResult", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int16 GetTransferItemResult(IntPtr transfer);

        /// <summary>
        /// Callers treat any nonzero value as a directory.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "TransferContextGetItemType", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int16 GetTransferItemType(IntPtr transfer);

        [DllImport("DaldevelProtocols", EntryPoint = "TransferContextSeekFirstItem", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SeekFirstTransferItem(IntPtr transfer);

        [DllImport("DaldevelProtocols", EntryPoint = "TransferContextSeekNextItem", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SeekNextTransferItem(IntPtr transfer);

        /// <summary>
        /// Binds the native abort export under the managed name TerminateTransfer.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "TransferContextAbort", CallingConvention = CallingConvention.Cdecl)]
        public static extern void TerminateTransfer(IntPtr transfer);
    }
}
