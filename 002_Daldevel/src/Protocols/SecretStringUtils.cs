/*
 * Converts between plain strings, SecureString and SecretString. Null maps to null. Empty input
 * maps to one lazily created, read-only empty SecretString shared by all callers. Other strings
 * are copied into a new SecretString one character at a time, and reading one back goes through an
 * unmanaged buffer that is freed afterwards.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

using Daldevel.Launcher.Api;

namespace Daldevel.Protocols
{
    public static class SecretStringUtils
	{
		private static SecretString emptySecretString;

        public static SecretString EmptySecretString
		{
			get
			{
				if(emptySecretString == null)
				{
					emptySecretString = new SecretString();
					// The instance is handed to every caller, so it is made read-only to stop any
					// of them from appending to the shared empty value.
					emptySecretString.MakeReadOnly();
				}

				return emptySecretString;
			}
		}

		public static SecretString FromSecureString(this SecureString secure)
		{
			// Goes through an intermediate managed string, so null and empty follow FromString's
			// rules.
			return FromString(SecureStringHelper.ToString(secure));
		}

		public static SecretString FromString(string s)
		{
			if (s == null)
			{
				return null;
			}

			if(s.Length == 0)
            {
				return EmptySecretString;
            }

			char[] charArray = s.ToCharArray();
			SecretString secretString = new SecretString();
			foreach (char c in charArray)
			{
				secretString.AppendChar(c);
			}
			return secretString;
		}

        public static string ToString(SecretString value)
        {
            if (value == null)
            {
                return null;
            }

            if(value.Length == 0)
            {
                return string.Empty;
            }

            // The pointer from Get is read as a UTF-16 string and released with FreeHGlobal in the
            // finally block, so it is freed even if the copy throws.
            IntPtr intPtr = value.Get();
			try
            {
                return Marshal.PtrToStringUni(intPtr);
            }
            finally
            {
                Marshal.FreeHGlobal(intPtr);
            }
        }
    }
}
