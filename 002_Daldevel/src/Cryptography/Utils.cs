using System;

namespace Daldevel.Cryptography
{
    /// <summary>
    /// Base64 and its URL-safe form (RFC 4648 section 5: '-' and '_', no padding).
    /// </summary>
    public static class Utils
    {
        public static byte[] DecodeFromBase64(string text)
        {
            return Convert.FromBase64String(text);
        }

        /// <summary>
        /// Accepts the URL-safe form with or without padding.
        /// </summary>
        public static byte[] DecodeFromBase64Url(string text)
        {
            var base64 = text.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
        }

        public static string EncodeToBase64UrlString(byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
