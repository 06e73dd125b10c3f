// Stand-in for the Hub server: the encryption the launcher's Daldevel.Cryptography.Managed undoes.
// Keys: RSA 2048 key pairs as CSP blobs, AES-256 keys. Symmetric: 16-byte IV + AES-CBC (PKCS7).
// Asymmetric: a fresh AES key under RSA-OAEP, then the data under that key.
using System;
using System.IO;
using System.Security.Cryptography;

namespace HubStandIn
{
    internal static class Crypto
    {
        public static byte[] NewKey()
        {
            var key = new byte[32];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(key);
            }

            return key;
        }

        public static void NewKeyPair(out byte[] publicKey, out byte[] privateKey)
        {
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                publicKey = rsa.ExportCspBlob(false);
                privateKey = rsa.ExportCspBlob(true);
            }
        }

        public static byte[] EncryptWithKey(byte[] data, byte[] key)
        {
            using (var aes = Aes.Create())
            using (var output = new MemoryStream())
            {
                aes.Key = key;
                aes.GenerateIV();
                output.Write(aes.IV, 0, aes.IV.Length);
                using (var encryptor = aes.CreateEncryptor())
                {
                    var encrypted = encryptor.TransformFinalBlock(data, 0, data.Length);
                    output.Write(encrypted, 0, encrypted.Length);
                }

                return output.ToArray();
            }
        }

        public static byte[] EncryptAsymmetric(byte[] data, byte[] publicKey)
        {
            using (var rsa = new RSACryptoServiceProvider())
            using (var output = new MemoryStream())
            {
                rsa.ImportCspBlob(publicKey);
                var key = NewKey();
                var wrappedKey = rsa.Encrypt(key, true);
                output.Write(wrappedKey, 0, wrappedKey.Length);
                var encrypted = EncryptWithKey(data, key);
                output.Write(encrypted, 0, encrypted.Length);
                return output.ToArray();
            }
        }

        public static string Base64Url(byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        public static byte[] FromBase64Url(string text)
        {
            var base64 = text.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
        }
    }
}
