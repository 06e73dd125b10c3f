/*
 * Generates random keys and runs data through AES. AesWithIVEncrypt writes a fresh IV ahead of the
 * cipher text, and AesWithIVDecrypt reads it back from that same place, so the two work only as a
 * pair under the same key. Both build their cipher through CreateAes, which keeps mode and padding
 * identical.
 */
using System.IO;
using System.Security.Cryptography;

namespace Daldevel.Launcher.Api
{
    /// <summary>
    /// AES in CBC mode with PKCS7 padding. The cipher text is the 16-byte random IV followed by
    /// the encrypted data; the key size (16, 24 or 32 bytes) picks AES-128, -192 or -256.
    /// </summary>
    public static class AdvancedEncryptionUtility
    {
        private const int IVLength = 16;

        /// <summary>
        /// Fills the key from the cryptographic random generator; CreateAes accepts only 16, 24 or
        /// 32 bytes when it assigns aes.Key.
        /// </summary>
        public static byte[] GenerateRandomKey(int length)
        {
            var key = new byte[length];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(key);
            }

            return key;
        }

        public static byte[] AesWithIVEncrypt(byte[] data, byte[] key)
        {
            using (var aes = CreateAes(key))
            {
                // Each call gets a new random IV, so the same data under the same key gives
                // different cipher text.
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    // The IV is written first, before any cipher bytes, because AesWithIVDecrypt
                    // reads its first 16 bytes as the IV.
                    output.Write(aes.IV, 0, IVLength);
                    using (var cryptoStream = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(data, 0, data.Length);
                    }

                    // The final padded block is written when the CryptoStream's using block ends,
                    // so the array must be read after that block; MemoryStream.ToArray still works
                    // once the stream is closed.
                    return output.ToArray();
                }
            }
        }

        public static byte[] AesWithIVDecrypt(byte[] data, byte[] key)
        {
            // Without this check, Array.Copy below would fail on input too short to hold an IV.
            if (data.Length < IVLength)
            {
                throw new CryptographicException("The cipher text is shorter than its IV.");
            }

            using (var aes = CreateAes(key))
            {
                // For example, 48 bytes of input give a 16-byte IV and 32 bytes (two AES blocks)
                // that are passed to TransformFinalBlock.
                var iv = new byte[IVLength];
                System.Array.Copy(data, iv, IVLength);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    return decryptor.TransformFinalBlock(data, IVLength, data.Length - IVLength);
                }
            }
        }

        private static Aes CreateAes(byte[] key)
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = key;
            return aes;
        }
    }
}
