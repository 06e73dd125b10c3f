/*
 * Encrypts and decrypts bytes and Base64 strings with Triple DES, deriving the cipher key from the
 * MD5 hash of the key string's ASCII bytes. Transforms are built once per key string and cached in
 * separate encryptor and decryptor dictionaries. Encryption serializes on the encryptor dictionary
 * and decryption on its own lock. A decrypt that throws drops the cached decryptor and tries again
 * with a fresh one.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Daldevel.Launcher.Utilities
{
    public static class EncryptionUtils
    {
        private static MD5CryptoServiceProvider md5CryptoServiceProvider = null;
        /// <summary>
        /// Created on first use, then shared by both transform builders for hashing keys.
        /// </summary>
        private static MD5CryptoServiceProvider MD5CryptoServiceProvider
        {
            get
            {
                if (md5CryptoServiceProvider == null)
                {
                    md5CryptoServiceProvider = new MD5CryptoServiceProvider();
                }
                return md5CryptoServiceProvider;
            }
        }

        public static byte[] DecryptTripleDES(byte[] data, string key)
        {
            lock (decryptLock)
            {
                // Null or empty input comes back unchanged, without touching the key.
                if (ArrayUtils.IsNullOrEmpty(data))
                {
                    return data;
                }
                int retry = 0;

                // At most three attempts are made: each failure removes the cached decryptor so
                // the next attempt builds a new one, and the third failure returns null. A null
                // key throws in the dictionary lookup on every attempt, so it also ends as null.
                for (; ; )
                {
                    try
                    {
                        return GetDecryptorTransformTripleDES(key).TransformFinalBlock(data, 0, data.Length);
                    }
                    catch
                    {
                        retry++;
                        ResetDecryptorTripleDES(key);
                        if (retry > 2)
                        {
                            return null;
                        }
                    }
                }
            }
        }

        public static string DecryptTripleDES(string encryptedString, string key)
        {
            if (string.IsNullOrEmpty(encryptedString))
            {
                return encryptedString;
            }
            try
            {
                // Invalid Base64 throws here and, like any other exception, becomes null.
                byte[] bytes = System.Convert.FromBase64String(encryptedString);
                bytes = DecryptTripleDES(bytes, key);
                // A null from the byte overload, which follows three failed attempts, becomes null
                // rather than an empty string.
                if (ArrayUtils.IsNullOrEmpty(bytes))
                {
                    return null;
                }
                return System.Text.Encoding.UTF8.GetString(bytes);
            }
            catch
            {
                return null;
            }
        }

        public static string EncryptTripleDES(string str, string key)
        {
            // Null and empty strings pass through unchanged, while the byte overload below returns
            // null for an empty array.
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }
            return EncryptTripleDES(System.Text.Encoding.UTF8.GetBytes(str), key);
        }

        public static string EncryptTripleDES(byte[] bytes, string key)
        {
            if (ArrayUtils.IsNullOrEmpty(bytes))
            {
                return null;
            }
            byte[] result = EncryptInternalTripleDES(bytes, key);
            if (ArrayUtils.IsNullOrEmpty(result))
            {
                return null;
            }
            // With the default PKCS7 padding and 8-byte blocks, 5 input bytes encrypt to 8 bytes
            // and 8 input bytes to 16; 8 bytes encode as 12 Base64 characters.
            return System.Convert.ToBase64String(result);
        }

        public static byte[] EncryptInternalTripleDES(byte[] bytes, string key)
        {
            if (ArrayUtils.IsNullOrEmpty(bytes))
            {
                return null;
            }
            // The same thread re-enters this lock inside GetEncryptorTransformTripleDES, which is
            // allowed. The lock lets only one caller at a time use the shared cached transform.
            lock (encryptorTransforms)
            {
                return GetEncryptorTransformTripleDES(key).TransformFinalBlock(bytes, 0, bytes.Length);
            }
        }

        private static readonly object decryptLock = new object();

        private static readonly Dictionary<string, ICryptoTransform> decryptorTransforms = new Dictionary<string, ICryptoTransform>();

        private static readonly Dictionary<string, ICryptoTransform> encryptorTransforms = new Dictionary<string, ICryptoTransform>();

        public static ICryptoTransform GetDecryptorTransformTripleDES(string key)
        {
            ICryptoTransform transform;

            lock (decryptorTransforms)
            {
                if (!decryptorTransforms.TryGetValue(key, out transform))
                {
                    var tripleDes = new TripleDESCryptoServiceProvider();
                    // MD5 yields 16 bytes, which Triple DES accepts as its key; any character
                    // outside ASCII becomes '?' before hashing.
                    byte[] keyData = MD5CryptoServiceProvider.ComputeHash(Encoding.ASCII.GetBytes(key));
                    tripleDes.Key = keyData;
                    // ECB uses no IV, so every transform for one key behaves the same and can be
                    // cached by key alone.
                    tripleDes.Mode = CipherMode.ECB;
                    transform = tripleDes.CreateDecryptor();
                    decryptorTransforms.Add(key, transform);
                }
            }

            return transform;
        }

        public static ICryptoTransform GetEncryptorTransformTripleDES(string key)
        {
            ICryptoTransform transform;

            lock (encryptorTransforms)
            {
                if (!encryptorTransforms.TryGetValue(key, out transform))
                {
                    var tripleDes = new TripleDESCryptoServiceProvider();
                    byte[] keyData = MD5CryptoServiceProvider.ComputeHash(Encoding.ASCII.GetBytes(key));
                    tripleDes.Key = keyData;
                    tripleDes.Mode = CipherMode.ECB;
                    transform = tripleDes.CreateEncryptor();
                    encryptorTransforms.Add(key, transform);
                }
            }

            return transform;
        }

        public static void ResetDecryptorTripleDES(string key)
        {
            // Returns early because Dictionary.Remove throws on a null key.
            if (key == null)
            {
                return;
            }

            lock (decryptorTransforms)
            {
                decryptorTransforms.Remove(key);
            }
        }
    }
}
