// Stand-in for the DVLS server: the RSA key pair whose public half the server information
// publishes, and the reading of a password the client protected with it: SafeSessionKey is
// hex(RSA-PKCS#1 v1.5(ASCII(hex(AES key)))), SafePassword is hex(16-byte IV + AES-CBC/PKCS7 of the
// UTF-8 password).
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace DvlsStandIn
{
    internal sealed class ServerKey
    {
        private const int IVLength = 16;
        private readonly RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048) { PersistKeyInCsp = false };

        /// <summary>
        /// {"Exponent": hex, "Modulus": hex}, as the client imports it.
        /// </summary>
        public JObject PublicKey
        {
            get
            {
                var parameters = rsa.ExportParameters(false);
                return new JObject { ["Exponent"] = ToHex(parameters.Exponent), ["Modulus"] = ToHex(parameters.Modulus) };
            }
        }

        /// <summary>
        /// Throws when the values were not made with this server's public key.
        /// </summary>
        public string DecryptPassword(string safePassword, string safeSessionKey)
        {
            var sessionKey = FromHex(Encoding.ASCII.GetString(rsa.Decrypt(FromHex(safeSessionKey), false)));
            var data = FromHex(safePassword);
            if (data.Length < IVLength)
            {
                throw new CryptographicException("The protected password is shorter than its IV.");
            }

            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = sessionKey;
                var iv = new byte[IVLength];
                Array.Copy(data, iv, IVLength);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, IVLength, data.Length - IVLength));
                }
            }
        }

        private static string ToHex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", string.Empty);
        }

        private static byte[] FromHex(string hex)
        {
            if (string.IsNullOrEmpty(hex) || hex.Length % 2 != 0)
            {
                throw new FormatException("Expected an even number of hex digits.");
            }

            var bytes = new byte[hex.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }

            return bytes;
        }
    }
}
