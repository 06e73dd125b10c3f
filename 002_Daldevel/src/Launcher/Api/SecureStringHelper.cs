/*
 * Builds a read-only SecureString one character at a time, and turns it back into a string by
 * copying it into unmanaged memory. A null input gives null either way.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Daldevel.Launcher.Api
{
    /// <summary>
    /// Converts between plain strings and SecureString. Both ways keep null as null.
    /// </summary>
    public static class SecureStringHelper
    {
        public static SecureString FromString(this string value)
        {
            if (value == null)
            {
                return null;
            }

            var secureString = new SecureString();
            foreach (var c in value)
            {
                secureString.AppendChar(c);
            }

            // Seals the result, so any later AppendChar or other change throws
            // InvalidOperationException.
            secureString.MakeReadOnly();
            return secureString;
        }

        public static string ToString(SecureString value)
        {
            if (value == null)
            {
                return null;
            }

            var pointer = Marshal.SecureStringToGlobalAllocUnicode(value);
            try
            {
                // Reads exactly value.Length UTF-16 characters from the copied buffer.
                return Marshal.PtrToStringUni(pointer, value.Length);
            }
            finally
            {
                // Runs even when the read throws, and zeroes the unmanaged copy before freeing it.
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }
    }
}
