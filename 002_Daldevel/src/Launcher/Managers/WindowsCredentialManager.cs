/*
 * Keeps launcher passwords in the Windows Credential Manager as generic credentials, with target
 * names built from the caller's key plus a fixed prefix. Reading goes through CredRead, which
 * returns a native buffer. The nested handle class wraps that buffer, copies its fields into a
 * managed record and frees it with CredFree when disposed. Storing converts the SecureString to
 * plain text and writes it with CredWrite, persisted for the local machine. Deleting uses the same
 * target name and type.
 */
using Daldevel.Launcher.Api;
using Daldevel.Launcher.DependencyServices;
using Daldevel.Launcher.Native;
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace Daldevel.Launcher.Managers
{
    [DependencyService(typeof(CredentialManager))]
    [DependencyService(typeof(WindowsCredentialManager))]
    public class WindowsCredentialManager : CredentialManager
    {
        public override bool TryGetPassword(string key, out SecureString password)
        {
            IntPtr credPtr;
            var result = false;
            // CredRead fails when no generic credential has this target name; the out pointer is
            // only used when it succeeds.
            var success = Win32.CredRead(GetCredentialKey(key), Win32.CRED_TYPE.CRED_TYPE_GENERIC, 0, out credPtr);

            if (success)
            {
                // The using block frees the native buffer even if copying the fields throws; the
                // password is converted before the buffer is released.
                using (var credentialHandle = new CriticalCredentialHandle(credPtr))
                {
                    var credential = credentialHandle.GetCredential();
                    password = SecureStringHelper.FromString(credential.CredentialBlob);
                    result = true;
                }
            }
            else
            {
                password = null;
                return false;
            }

            return result;
        }

        public override bool TryStorePassword(string key, SecureString password)
        {
            // The blob size is counted in bytes of UTF-16 text, two per character, so a
            // 6-character password gives 12; the native form is built from this managed record
            // before CredWrite.
            Win32.NativeCredential nativeCredential = Win32.NativeCredential.GetNativeCredential(new Win32.CredentialReadWrite
            {
                TargetName = GetCredentialKey(key),
                CredentialBlob = SecureStringHelper.ToString(password),
                CredentialBlobSize = (uint)Encoding.Unicode.GetBytes(SecureStringHelper.ToString(password)).Length,
                Comment = AddedByComment,
                Type = Win32.CRED_TYPE.CRED_TYPE_GENERIC,
                Persist = Win32.CRED_PERSIST.CRED_PERSIST_LOCAL_MACHINE,
            });

            // CredWrite replaces an existing credential with the same target name and type, so
            // storing the same key twice overwrites the password.
            return Win32.CredWrite(ref nativeCredential, 0);
        }

        /// <summary>
        /// The prefix separates these entries from other generic credentials; changing it leaves
        /// stored passwords unreachable. Example: "host1" becomes "Daldevel Launcher: host1".
        /// </summary>
        private static string GetCredentialKey(string hostname)
        {
            return "Daldevel Launcher: " + hostname;
        }

        public override bool TryDeletePassword(string key)
        {
            // Returns false when no matching credential exists or the delete fails.
            return Win32.CredDelete(GetCredentialKey(key), (int)Win32.CRED_TYPE.CRED_TYPE_GENERIC, 0);
        }

        /// <summary>
        /// The base class treats 0 and -1 as invalid, so a failed or empty pointer never reaches
        /// CredFree.
        /// </summary>
        internal sealed class CriticalCredentialHandle : CriticalHandleZeroOrMinusOneIsInvalid
        {
            internal CriticalCredentialHandle(IntPtr preexistingHandle)
            {
                SetHandle(preexistingHandle);
            }

            internal Win32.CredentialReadWrite GetCredential()
            {
                if (!IsInvalid)
                {
                    var nativeCredential = (Win32.NativeCredential)Marshal.PtrToStructure(handle, typeof(Win32.NativeCredential));
                    var credential = new Win32.CredentialReadWrite();

                    credential.CredentialBlobSize = nativeCredential.CredentialBlobSize;
                    if (nativeCredential.CredentialBlobSize > 0)
                    {
                        // The size is in bytes and the text is UTF-16, so it is halved to get
                        // characters: 12 bytes give 6 characters. An empty blob leaves
                        // CredentialBlob null.
                        credential.CredentialBlob = Marshal.PtrToStringUni(nativeCredential.CredentialBlob, (int)nativeCredential.CredentialBlobSize / 2);
                    }

                    // These fields are null-terminated strings read without a length; a null
                    // pointer yields null.
                    credential.Comment = Marshal.PtrToStringUni(nativeCredential.Comment);
                    credential.UserName = Marshal.PtrToStringUni(nativeCredential.UserName);
                    credential.TargetName = Marshal.PtrToStringUni(nativeCredential.TargetName);
                    credential.TargetAlias = Marshal.PtrToStringUni(nativeCredential.TargetAlias);
                    credential.Type = nativeCredential.Type;
                    credential.Flags = nativeCredential.Flags;
                    credential.Persist = (Win32.CRED_PERSIST)nativeCredential.Persist;
                    return credential;
                }
                else
                {
                    throw new InvalidOperationException("Invalid CriticalHandle!");
                }
            }

            /// <summary>
            /// Called by the runtime when the handle is disposed; marking it invalid afterwards
            /// keeps the buffer from being freed a second time.
            /// </summary>
            protected override bool ReleaseHandle()
            {
                if (!IsInvalid)
                {
                    Win32.CredFree(handle);
                    SetHandleAsInvalid();
                    return true;
                }
                return false;
            }
        }
    }
}
