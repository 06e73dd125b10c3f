using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Daldevel.Launcher.Api.Helpers
{
    public static class StringHelper
    {
        private static readonly Regex emailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.Compiled);

        /// <summary>
        /// Two upper-case hex digits per byte, no separator.
        /// </summary>
        public static string ByteArrayToHexString(byte[] bytes)
        {
            if (bytes == null)
            {
                return null;
            }

            var builder = new StringBuilder(bytes.Length * 2);
            foreach (var b in bytes)
            {
                builder.Append(b.ToString("X2", CultureInfo.InvariantCulture));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Reads hex in either case; an odd length or a non-hex digit throws FormatException.
        /// </summary>
        public static byte[] HexStringToByteArray(string hex)
        {
            if (hex == null)
            {
                return null;
            }

            if (hex.Length % 2 != 0)
            {
                throw new FormatException("A hex string must have an even length.");
            }

            var bytes = new byte[hex.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }

            return bytes;
        }

        public static bool IsEmail(string text)
        {
            return !string.IsNullOrWhiteSpace(text) && emailRegex.IsMatch(text.Trim());
        }

        /// <summary>
        /// Splits "host:port" or "[IPv6]:port". Returns false, with no port, for a bare host, a
        /// bare IPv6 address or a port that is not a number from 1 to 65535.
        /// </summary>
        public static bool TryParseHostnamePort(string text, out string hostname, out int port)
        {
            hostname = null;
            port = 0;
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            var separator = text.LastIndexOf(':');
            if (separator <= 0 || (text.IndexOf(':') != separator && text[separator - 1] != ']'))
            {
                return false;
            }

            if (!int.TryParse(text.Substring(separator + 1), NumberStyles.None, CultureInfo.InvariantCulture, out var parsedPort) || parsedPort < 1 || parsedPort > 65535)
            {
                return false;
            }

            hostname = text.Substring(0, separator).Trim('[', ']');
            port = parsedPort;
            return true;
        }
    }
}
