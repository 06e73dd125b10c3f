/*
 * Holds a SecureString and copies it into unmanaged UTF-16 memory the first time Value is read.
 * The same pointer is reused until Dispose zeroes and frees it.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Daldevel.Launcher.Misc
{
    internal sealed class SecureStringHandle : IDisposable
    {
        private IntPtr? value;

        public SecureStringHandle(SecureString secureString)
        {
            SecureString = secureString;
        }

        public IntPtr Value => value ?? InitializeHandle();

        public SecureString SecureString { get; private set; }

        public IntPtr CreateCopy()
        {
            // Each call makes a separate buffer from a copy of the string, and the caller must
            // free it. It needs SecureString, which Dispose clears.
            return Marshal.SecureStringToGlobalAllocUnicode(SecureString.Copy());
        }

        public void Dispose()
        {
            if(value.HasValue && value.Value != IntPtr.Zero)
            {
                Marshal.ZeroFreeGlobalAllocUnicode(value.Value);
                // Storing IntPtr.Zero rather than null keeps Value from allocating again after
                // disposal.
                value = IntPtr.Zero;
            }

            SecureString = null;
        }

        private IntPtr InitializeHandle()
        {
            value = SecureString == null ? IntPtr.Zero : Marshal.SecureStringToGlobalAllocUnicode(SecureString);
            return value.Value;
        }
    }
}
