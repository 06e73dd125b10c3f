/*
 * Declares the native entry points a ProxyTunnel drives. CreateContext takes a handle and a
 * callback, and SetTransferBufferSize and Connect are called before the tunnel runs. GetLocalPort
 * reports the port once connected, Disconnect asks for shutdown, and Release frees the context.
 * Every call uses the Cdecl convention.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.Protocols
{
    public class ProxyTunnelNativeAPI
    {
        /// <summary>
        /// A negative return value signals an immediate failure, and ProxyTunnel then releases the
        /// context.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "ProxyTunnelConnect", CallingConvention = CallingConvention.Cdecl)]
        public static extern short Connect(IntPtr context);
        [DllImport("DaldevelProtocols", EntryPoint = "ProxyTunnelDisconnect", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Disconnect(IntPtr context);
        /// <summary>
        /// Returns an unsigned 16-bit port, which ProxyTunnel stores as an int.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "ProxyTunnelGetLocalPort", CallingConvention = CallingConvention.Cdecl)]
        public static extern ushort GetLocalPort(IntPtr context);
        [DllImport("DaldevelProtocols", EntryPoint = "ProxyTunnelRelease", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Release(IntPtr context);
        [DllImport("DaldevelProtocols", EntryPoint = "ProxyTunnelSetTransferBufferSize", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetTransferBufferSize(IntPtr context, int size);
        [DllImport("DaldevelProtocols", EntryPoint = "ProxyTunnelNew", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr CreateContext(UInt16 instance, CallbackFromNative callback);

    }
}
