using System;
using System.Security.Cryptography;
using System.Text;

namespace Daldevel.Cryptography
{
    /// <summary>
    /// Encryption on the framework's RSA and AES. A key pair is an RSA 2048 key in the CSP blob
    /// form (ExportCspBlob); a symmetric key is an AES-256 key (32 bytes). Symmetric cipher text is
    /// the 16-byte IV followed by the data under AES-CBC with PKCS7 padding. Asymmetric cipher text
    /// is a fresh AES-256 key wrapped with RSA-OAEP (one modulus long), followed by the symmetric
    /// cipher text of the data under that key, so data of any length can be sent to a public key.
    /// </summary>
    public static class Managed
    {
        private const int KeySize = 2048;
        private const int IVLength = 16;

        public static KeyPair GenerateKeyPair()
        {
            using (var rsa = new RSACryptoServiceProvider(KeySize))
            {
                return new KeyPair { PublicKey = rsa.ExportCspBlob(false), PrivateKey = rsa.ExportCspBlob(true) };
            }
        }

        /// <summary>
        /// Null when the data was not encrypted to this private key, or either is missing.
        /// </summary>
        public static byte[] DecryptAsymmetric(byte[] data, byte[] privateKey)
        {
            if (data == null || privateKey == null)
            {
                return null;
            }

            try
            {
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.ImportCspBlob(privateKey);
                    var wrappedKeyLength = rsa.KeySize / 8;
                    var wrappedKey = new byte[wrappedKeyLength];
                    Array.Copy(data, wrappedKey, wrappedKeyLength);
                    return DecryptWithKey(data, wrappedKeyLength, rsa.Decrypt(wrappedKey, true), null);
                }
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        /// <summary>
        /// data is the Base64 of the symmetric cipher text. With an iv, the data holds no IV of its own.
        /// </summary>
        public static string DecryptWithKeyAsUtf8String(string data, byte[] key, byte[] iv)
        {
            return Encoding.UTF8.GetString(DecryptWithKey(Convert.FromBase64String(data), 0, key, iv));
        }

        private static byte[] DecryptWithKey(byte[] data, int offset, byte[] key, byte[] iv)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                if (iv == null)
                {
                    iv = new byte[IVLength];
                    Array.Copy(data, offset, iv, 0, IVLength);
                    offset += IVLength;
                }

                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    return decryptor.TransformFinalBlock(data, offset, data.Length - offset);
                }
            }
        }
    }
}
