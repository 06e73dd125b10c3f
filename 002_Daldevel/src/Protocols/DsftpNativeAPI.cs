/*
 * Declares the P/Invoke bindings to the exports of the native library named in dllName, one static
 * extern per operation, all using the Cdecl calling convention. Paths, buffers, contexts and
 * transfers are passed as raw IntPtr values, so no string or buffer marshaling happens here:
 * callers allocate and free native memory themselves. DsftpNative wraps each declaration
 * one-to-one behind ISftpNative.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.Protocols
{
    internal class DsftpNativeAPI
    {
        /// <summary>
        /// The name carries no file extension; the runtime adds the platform's library extension
        /// when probing.
        /// </summary>
        private const string dllName = "DaldevelProtocols";

        /// <summary>
        /// SetLastError = false, here and on every declaration below, means the runtime does not
        /// capture the OS error code after the call, so Marshal.GetLastWin32Error says nothing
        /// about these functions and failures surface only through return values.
        /// </summary>
        [DllImport(dllName, EntryPoint = "DsftpAbort", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        public static extern void Abort(IntPtr context, IntPtr transfer);

        /// <summary>
        /// isRemote is a byte rather than bool, which avoids the default four-byte BOOL marshaling
        /// of bool and passes exactly one byte.
        /// </summary>
        [DllImport(dllName, EntryPoint = "DsftpAddItem", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        public static extern IntPtr AddItem(IntPtr context, IntPtr sourcePath, byte isRemote);

        /// <summary>
        /// Returns a 16-bit status code whose meaning is defined by the native library; it is
        /// passed up unchanged.
        /// </summary>
        [DllImport(dllName, EntryPoint = "DsftpConnect", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        public static extern short Connect(IntPtr context);

        [DllImport(dllName, EntryPoint = "DsftpCopy", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        public static extern IntPtr Copy(IntPtr context, IntPtr destinationDir, byte mode);

        /// <summary>
        /// The managed name differs from the exported symbol; binding uses only EntryPoint, so the
        /// method can be renamed, but the string must match the export exactly or the first call
        /// throws EntryPointNotFoundException.
        /// </summary>
        [DllImport(dllName, EntryPoint = "DsftpNew", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        public static extern IntPtr CreateContext(ushort handle, CallbackFromNative callback);

        [DllImport(dllName, EntryPoint = "DsftpDelete", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        public static extern IntPtr Delete(IntPtr context);

        [DllImport(dllName, EntryPoint = "DsftpDisconnect", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        public static extern void Disconnect(IntPtr context);

        [DllImport(dllName, EntryPoint = "DsftpGet", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        public static extern IntPtr Get(IntPtr context, IntPtr destinationDir, byte mode);

        /// <summary>
        /// The buffer pointer and bufferSize describe caller-owned memory; nothing here can check
        /// that the size matches the allocation, so the caller must keep them consistent.
        /// </summary>
        [DllImport(dllName, EntryPoint = "DsftpGetToMem", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        public static extern IntPtr GetToMem(IntPtr context, IntPtr buffer, uint bufferSize, IntPtr sourcePath);

        [DllImport(dllName, EntryPoint = "DsftpGetHomeDir", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        public static extern IntPtr GetHomeDir(IntPtr context);

        /// <summary>
        /// Unlike most entry points this takes a transfer handle, not a context, and is paired with
        /// DsftpGetListItemCount to walk listing results.
        /// </summary>
        [DllImport(dllName, EntryPoint = "DsftpGetListItem", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        public static extern IntPtr GetListItem(IntPtr transfer, uint index);

        [DllImport(dllName, EntryPoint = "DsftpGetListItemCount", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        public static extern uint GetListItemCount(IntPtr transfer);

        [DllImport(dllName, EntryPoint = "DsftpMove", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        public static extern IntPtr Move(IntPtr context, IntPtr destinationDir, byte mode);

        [DllImport(dllName, EntryPoint = "DsftpNewDir", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        public static extern IntPtr NewDir(IntPtr context, IntPtr remotePath);

        [DllImport(dllName, EntryPoint = "DsftpPut", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        public static extern IntPtr Put(IntPtr context, IntPtr destinationDir, byte mode);

        [DllImport(dllName, EntryPoint = "DsftpPauseTransfer", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        public static extern IntPtr PauseTransfer(IntPtr context, IntPtr transfer);

        [DllImport(dllName, EntryPoint = "DsftpUnpauseTransfer", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        public static extern IntPtr UnpauseTransfer(IntPtr context, IntPtr transfer);

        [DllImport(dllName, EntryPoint = "DsftpPutFromMem", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        public static extern IntPtr PutFromMem(IntPtr context, IntPtr destPath, IntPtr buffer, uint bufferSize);

        [DllImport(dllName, EntryPoint = "DsftpQueryList", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        public static extern IntPtr QueryList(IntPtr context, IntPtr item);

        [DllImport(dllName, EntryPoint = "DsftpRelease", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        public static extern void Release(IntPtr context);

        [DllImport(dllName, EntryPoint = "DsftpRename", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        public static extern IntPtr Rename(IntPtr context, IntPtr remotePath, IntPtr newItemName, byte mode);

        /// <summary>
        /// As with CreateContext, the export name differs from the managed name and must stay
        /// exactly as the library exports it.
        /// </summary>
        [DllImport(dllName, EntryPoint = "DsftpSetShowHidenFiles", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        public static extern void SetShowHidden(IntPtr context, byte isShowHidden);

        [DllImport(dllName, EntryPoint = "DsftpSetTransferBufferSize", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        public static extern void SetTransferBufferSize(IntPtr context, uint size);

        [DllImport(dllName, EntryPoint = "DsftpResume", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        public static extern IntPtr Resume(IntPtr context, IntPtr transfer, byte isOverwrite);
    }
}
