/*
 * Declares cdecl P/Invoke bindings into the DaldevelProtocols library for a telnet session
 * context. CreateContext builds one on top of a terminal context, Connect, Disconnect and Abort
 * act on it, and Release frees it.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.Protocols
{
    class TelnetNativeAPI
    {
        [DllImport("DaldevelProtocols", EntryPoint = "TelnetAbort", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Abort(IntPtr context);

        [DllImport("DaldevelProtocols", EntryPoint = "TelnetConnect", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int16 Connect(IntPtr context);

        [DllImport("DaldevelProtocols", EntryPoint = "TelnetDisconnect", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Disconnect(IntPtr context);

        [DllImport("DaldevelProtocols", EntryPoint = "TelnetRelease", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Release(IntPtr context);


        /// <summary>
        /// isLogToTerminal goes over as a Byte, not a bool, because bool marshals as a four-byte
        /// Win32 BOOL by default. The returned IntPtr is the context that the other four calls
        /// take.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "TelnetNew", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CreateContext(IntPtr terminalContext, Byte isLogToTerminal);
    }
}
