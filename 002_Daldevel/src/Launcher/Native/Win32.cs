using System;
using System.Runtime.InteropServices;

namespace Daldevel.Launcher.Native
{
    /// <summary>
    /// Windows API calls. This part holds the Credential Manager (advapi32) calls.
    /// </summary>
    public static partial class Win32
    {
        [DllImport("advapi32.dll", EntryPoint = "CredReadW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool CredRead(string target, CRED_TYPE type, int reservedFlag, out IntPtr credentialPtr);

        [DllImport("advapi32.dll", EntryPoint = "CredWriteW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool CredWrite([In] ref NativeCredential userCredential, [In] uint flags);

        [DllImport("advapi32.dll", EntryPoint = "CredDeleteW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool CredDelete(string target, int type, int flags);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern void CredFree([In] IntPtr buffer);

        public enum CRED_TYPE : uint
        {
            CRED_TYPE_GENERIC = 1
        }

        public enum CRED_PERSIST : uint
        {
            CRED_PERSIST_LOCAL_MACHINE = 2
        }

        /// <summary>
        /// Layout of CREDENTIALW; the strings and the blob are native pointers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct NativeCredential
        {
            public uint Flags;
            public CRED_TYPE Type;
            public IntPtr TargetName;
            public IntPtr Comment;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastWritten;
            public uint CredentialBlobSize;
            public IntPtr CredentialBlob;
            public uint Persist;
            public uint AttributeCount;
            public IntPtr Attributes;
            public IntPtr TargetAlias;
            public IntPtr UserName;

            /// <summary>
            /// Copies the managed credential into native memory for CredWrite; the blob is the
            /// UTF-16 text of CredentialBlob.
            /// </summary>
            public static NativeCredential GetNativeCredential(CredentialReadWrite credential)
            {
                return new NativeCredential
                {
                    Flags = credential.Flags,
                    Type = credential.Type,
                    TargetName = Marshal.StringToCoTaskMemUni(credential.TargetName),
                    Comment = Marshal.StringToCoTaskMemUni(credential.Comment),
                    CredentialBlobSize = credential.CredentialBlobSize,
                    CredentialBlob = Marshal.StringToCoTaskMemUni(credential.CredentialBlob),
                    Persist = (uint)credential.Persist,
                    TargetAlias = Marshal.StringToCoTaskMemUni(credential.TargetAlias),
                    UserName = Marshal.StringToCoTaskMemUni(credential.UserName ?? Environment.UserName)
                };
            }
        }

        /// <summary>
        /// Managed form of a credential, as read or to be written.
        /// </summary>
        public class CredentialReadWrite
        {
            public uint Flags { get; set; }
            public CRED_TYPE Type { get; set; }
            public string TargetName { get; set; }
            public string Comment { get; set; }
            public uint CredentialBlobSize { get; set; }
            public string CredentialBlob { get; set; }
            public CRED_PERSIST Persist { get; set; }
            public string TargetAlias { get; set; }
            public string UserName { get; set; }
        }
    }
}
