/*
 * Holds a secret in a SecureString and hands it to native code as unmanaged UTF-16 (Get) or UTF-8
 * (GetUtf8) copies that the caller then owns.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Daldevel.Protocols
{
    public class SecretString
    {
        readonly SecureString secureString;

        public SecretString()
        {
            this.secureString = new SecureString();
        }

        ~SecretString()
        {
            this.secureString.Dispose();
        }

        public int Length
        {
            get
            {
                return this.secureString.Length;
            }
        }

        public void AppendChar(char c)
        {
            this.secureString.AppendChar(c);
        }

        /// <summary>
        /// Surrounds SecureStringToGlobalAllocUnicode
        /// </summary>
        /// <returns>Allocated unicode secure string (must be freed or zeroed)</returns>
        public IntPtr Get()
        {
            return Marshal.SecureStringToGlobalAllocUnicode(secureString);
        }


        [DllImport("kernel32.dll")]
        private static extern int WideCharToMultiByte(uint CodePage, uint dwFlags, IntPtr lpWideCharStr, int cchWideChar, IntPtr lpMultiByteStr, int cbMultiByte, IntPtr lpDefaultChar, IntPtr lpUsedDefaultChar);

        [DllImport("msvcrt.dll", EntryPoint = "memset", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MemSet(IntPtr dest, int c, int byteCount);

        /// <summary>
        /// Surrounds SecureStringToGlobalAllocUnicode and doing utf8 conversion
        /// </summary>
        /// <returns>Allocated char* secure string (must be freed or zeroed)</returns>
        public IntPtr GetUtf8()
        {
            IntPtr wstr = Marshal.SecureStringToGlobalAllocUnicode(secureString);

            if (wstr == IntPtr.Zero)
            {
                return wstr;
            }

            int wideByteCount = 0;
            // Counts bytes up to the first UTF-16 NUL (two zero bytes at an even offset), leaving
            // out the terminator. For "ab", the bytes 61 00 62 00 00 00 give 4.
            while (Marshal.ReadByte(wstr, wideByteCount) != 0 || Marshal.ReadByte(wstr, wideByteCount + 1) != 0)
            {
                wideByteCount += 2;
            }

            IntPtr ptr = IntPtr.Zero;

            // 65001 is the UTF-8 code page. With cchWideChar -1 and no output buffer, the call
            // returns the size needed including the terminating NUL, for example 3 for "ab".
            int bufferSize = WideCharToMultiByte(65001u, 0u, wstr, -1, ptr, 0, IntPtr.Zero, IntPtr.Zero);

            // Allocated with AllocHGlobal, so the caller releases it with Marshal.FreeHGlobal; one
            // byte more than the reported size is reserved.
            ptr = Marshal.AllocHGlobal(bufferSize + 1);

            WideCharToMultiByte(65001u, 0u, wstr, -1, ptr, bufferSize + 1, IntPtr.Zero, IntPtr.Zero);

            // The plain UTF-16 copy is zeroed before it is freed.
            MemSet(wstr, 0, wideByteCount);

            Marshal.FreeHGlobal(wstr);

            return ptr;
        }

        /// <summary>
        /// After this, AppendChar on the wrapped SecureString throws InvalidOperationException.
        /// </summary>
        public void MakeReadOnly()
        {
            this.secureString.MakeReadOnly();
        }

        public bool IsReadOnly()
        {
            return this.secureString.IsReadOnly();
        }
    }
}
