/*
 * Declares the SCP entry points of the native DaldevelProtocols library so that DscpNative can
 * forward to them. Each import is cdecl and bound by an explicit EntryPoint, so the C# name may
 * differ from the export's, as CreateContext does from DscpNew. A context from CreateContext is
 * passed to the calls that follow. Operations hand back IntPtr transfer handles, which are read
 * with GetListItemCount, GetListItem and GetReply. Strings cross as pointers to NUL-terminated
 * UTF-8 text.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.Protocols
{
    /// <summary>
    /// Raw P/Invoke declarations for the SCP part of the native library (Dscp* exports), the
    /// counterpart of DsftpNativeAPI with Execute and GetReply in place of the memory transfers.
    /// </summary>
    internal class DscpNativeAPI
    {
        /// <summary>
        /// The runtime resolves this bare name through the normal native library search, adding the
        /// platform's extension such as .dll on Windows. A missing library raises
        /// DllNotFoundException at the first call, not at load.
        /// </summary>
        private const string dllName = "DaldevelProtocols";

        /// <summary>
        /// Each EntryPoint string must match its export exactly. A wrong one is only detected when
        /// that method is first called, as EntryPointNotFoundException.
        /// </summary>
        [DllImport(dllName, EntryPoint = "DscpAbort", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Abort(IntPtr context, IntPtr transfer);

        /// <summary>
        /// Copy, Delete, Get, Move and Put take no source path, so the items they act on are the
        /// ones queued here beforehand; isRemote tells remote sources from local ones.
        /// </summary>
        [DllImport(dllName, EntryPoint = "DscpAddItem", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AddItem(IntPtr context, IntPtr sourcePath, byte isRemote);

        /// <summary>
        /// Connect returns a 16-bit code, unlike the operations, which return transfer handles.
        /// </summary>
        [DllImport(dllName, EntryPoint = "DscpConnect", CallingConvention = CallingConvention.Cdecl)]
        public static extern short Connect(IntPtr context);

        [DllImport(dllName, EntryPoint = "DscpCopy", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Copy(IntPtr context, IntPtr destinationDir, byte mode);

        /// <summary>
        /// The export is named DscpNew. Keep the callback delegate referenced while the context
        /// lives, since native code holds only a pointer to it.
        /// </summary>
        [DllImport(dllName, EntryPoint = "DscpNew", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CreateContext(ushort handle, CallbackFromNative callback);

        [DllImport(dllName, EntryPoint = "DscpDelete", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Delete(IntPtr context);

        [DllImport(dllName, EntryPoint = "DscpDisconnect", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Disconnect(IntPtr context);

        /// <summary>
        /// Runs a command on the server; its reply is read from the completed transfer with
        /// GetReply.
        /// </summary>
        [DllImport(dllName, EntryPoint = "DscpExecute", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Execute(IntPtr context, IntPtr command);

        [DllImport(dllName, EntryPoint = "DscpGet", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Get(IntPtr context, IntPtr destinationDir, byte mode);

        /// <summary>
        /// The path comes back as a pointer rather than a string, so the caller decodes it.
        /// </summary>
        [DllImport(dllName, EntryPoint = "DscpGetHomeDir", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetHomeDir(IntPtr context);

        /// <summary>
        /// Used with GetListItemCount to bound the index, as GoogleCloudResult does with the Google
        /// Cloud listing exports.
        /// </summary>
        [DllImport(dllName, EntryPoint = "DscpGetListItem", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetListItem(IntPtr transfer, uint index);

        [DllImport(dllName, EntryPoint = "DscpGetListItemCount", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetListItemCount(IntPtr transfer);

        [DllImport(dllName, EntryPoint = "DscpGetReply", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetReply(IntPtr transfer);

        [DllImport(dllName, EntryPoint = "DscpMove", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Move(IntPtr context, IntPtr destinationDir, byte mode);

        [DllImport(dllName, EntryPoint = "DscpNewDir", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr NewDir(IntPtr context, IntPtr remotePath);

        [DllImport(dllName, EntryPoint = "DscpPut", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Put(IntPtr context, IntPtr destinationDir, byte mode);

        [DllImport(dllName, EntryPoint = "DscpPauseTransfer", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PauseTransfer(IntPtr context, IntPtr transfer);

        [DllImport(dllName, EntryPoint = "DscpUnpauseTransfer", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr UnpauseTransfer(IntPtr context, IntPtr transfer);

        [DllImport(dllName, EntryPoint = "DscpQueryList", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr QueryList(IntPtr context, IntPtr item);

        [DllImport(dllName, EntryPoint = "DscpRelease", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Release(IntPtr context);

        [DllImport(dllName, EntryPoint = "DscpRename", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Rename(IntPtr context, IntPtr remotePath, IntPtr newItemName, byte mode);

        /// <summary>
        /// Spelt like the SFTP export DsftpSetShowHidenFiles.
        /// </summary>
        [DllImport(dllName, EntryPoint = "DscpSetShowHidenFiles", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetShowHidden(IntPtr context, byte isShowHidden);

        [DllImport(dllName, EntryPoint = "DscpSetTransferBufferSize", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetTransferBufferSize(IntPtr context, uint size);

        [DllImport(dllName, EntryPoint = "DscpResume", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Resume(IntPtr context, IntPtr transfer, byte isOverwrite);
    }
}
