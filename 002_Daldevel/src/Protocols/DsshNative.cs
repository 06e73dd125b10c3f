/*
 * Forwards each SshNative member unchanged to the same-named static method on DsshNativeAPI,
 * adding no checks or conversions.
 */
using System;

namespace Daldevel.Protocols
{
    internal class DsshNative : SshNative {

        public void Abort(IntPtr context) => DsshNativeAPI.Abort(context);
        public short Connect(IntPtr context) => DsshNativeAPI.Connect(context);
        public IntPtr CreateContext(IntPtr terminalContext, byte isLogToTerminal) => DsshNativeAPI.CreateContext(terminalContext,isLogToTerminal);
        public void Disconnect(IntPtr context) => DsshNativeAPI.Disconnect(context);
        public void Release(IntPtr context) => DsshNativeAPI.Release(context);
    }
}
