// Stand-in for the DVLS server: authenticator codes per RFC 6238 (30 s step, 6 digits, HMAC-SHA1)
// from a base32 secret (RFC 4648).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;

namespace DvlsStandIn
{
    public static class Totp
    {
        private const string Base32Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static string Compute(string base32Secret, DateTime utcTime)
        {
            var counter = (long)Math.Floor((utcTime - UnixEpoch).TotalSeconds / 30);
            var message = BitConverter.GetBytes(counter);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(message);
            }

            byte[] hash;
            using (var hmac = new HMACSHA1(Base32Decode(base32Secret)))
            {
                hash = hmac.ComputeHash(message);
            }

            var offset = hash[hash.Length - 1] & 0x0F;
            var binary = ((hash[offset] & 0x7F) << 24) | (hash[offset + 1] << 16) | (hash[offset + 2] << 8) | hash[offset + 3];
            return (binary % 1000000).ToString("D6", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Accepts the code of the current step or of the step before or after it (clock drift).
        /// </summary>
        public static bool Verify(string base32Secret, string code, DateTime utcTime)
        {
            for (var step = -1; step <= 1; step++)
            {
                if (Compute(base32Secret, utcTime.AddSeconds(30 * step)) == code?.Trim())
                {
                    return true;
                }
            }

            return false;
        }

        private static byte[] Base32Decode(string text)
        {
            var bytes = new List<byte>();
            int buffer = 0, bits = 0;
            foreach (var c in text.ToUpperInvariant())
            {
                var value = Base32Alphabet.IndexOf(c);
                // An RFC 4648 decoder rejects characters outside the alphabet. This stub skips
                // every such character, so a secret with a stray character such as '1' or '8'
                // still gives a key instead of an error.
                if (value < 0)
                {
                    continue; // padding, spaces, dashes
                }

                buffer = (buffer << 5) | value;
                bits += 5;
                if (bits >= 8)
                {
                    bits -= 8;
                    bytes.Add((byte)(buffer >> bits));
                    buffer &= (1 << bits) - 1;
                }
            }

            return bytes.ToArray();
        }
    }
}
