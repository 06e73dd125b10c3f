using System;
using System.Runtime.InteropServices;

namespace Daldevel.Protocols
{
    /// <summary>
    /// P/Invoke bindings to the TFTP part of the native library (Tftp* exports), like the other
    /// protocols' bindings; the transfer handles it returns are read through TransferNativeAPI.
    /// </summary>
    internal class TftpNativeAPI
    {
        [DllImport("DaldevelProtocols", EntryPoint = "TftpAbort", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Abort(IntPtr context, IntPtr transfer);

        /// <summary>
        /// isRemote is a byte flag: 1 for a remote source path, 0 for a local one.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "TftpAddItem", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr AddItem(IntPtr context, IntPtr sourcePath, Byte isRemote);

        [DllImport("DaldevelProtocols", EntryPoint = "TftpConnect", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int16 Connect(IntPtr context);

        /// <summary>
        /// The callback delegate is handed to native code, so the caller keeps it referenced for
        /// the context's lifetime.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "TftpNew", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CreateContext(UInt16 handle, CallbackFromNative callback);

        [DllImport("DaldevelProtocols", EntryPoint = "TftpDisconnect", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Disconnect(IntPtr context);

        [DllImport("DaldevelProtocols", EntryPoint = "TftpGet", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Get(IntPtr context, IntPtr destinationDir, Byte mode);

        [DllImport("DaldevelProtocols", EntryPoint = "TftpPut", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Put(IntPtr context, IntPtr destinationDir, Byte mode);

        [DllImport("DaldevelProtocols", EntryPoint = "TftpRelease", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Release(IntPtr context);
    }
}
