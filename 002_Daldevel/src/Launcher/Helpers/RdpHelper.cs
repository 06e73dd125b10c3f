using System.Collections.Generic;

namespace Daldevel.Launcher.Helpers
{
    public static class RdpHelper
    {
        private const string UnknownError = "Unknown error.";

        /// <summary>
        /// The connect errors of the RDP engine: class 2 in the high word, the error in the low word.
        /// </summary>
        private const int ConnectErrorClass = 2;

        private static readonly Dictionary<int, string> connectErrors = new Dictionary<int, string>
        {
            { 0x04, "The name of {0} could not be resolved." },
            { 0x05, "The host {0} could not be found." },
            { 0x06, "Unable to connect to {0}." },
            { 0x08, "The TLS connection to {0} failed." },
            { 0x09, "Authentication to {0} failed." },
            { 0x0A, "Insufficient privileges to connect to {0}." },
            { 0x0B, "The connection to {0} was cancelled." },
            { 0x0C, "The security negotiation with {0} failed." },
            { 0x0D, "The connection to {0} was lost." },
            { 0x0E, "The password for {0} has expired." },
            { 0x12, "The account used for {0} is disabled." },
            { 0x13, "The password for {0} must be changed." },
            { 0x14, "The logon to {0} failed." },
            { 0x15, "The password for {0} is wrong." },
            { 0x16, "Access to {0} is denied." },
            { 0x17, "The account used for {0} is restricted." },
            { 0x18, "The account used for {0} is locked out." },
            { 0x19, "The account used for {0} has expired." },
            { 0x1A, "The account is not allowed to log on to {0}." },
            { 0x1B, "No credentials were given for {0}." }
        };

        /// <summary>
        /// The text of an error code returned by the RDP engine, naming the session; exactly
        /// "Unknown error." for a code without a text.
        /// </summary>
        public static string GetErrorInfo(int code, string displayName)
        {
            if (code >> 16 == ConnectErrorClass && connectErrors.TryGetValue(code & 0xFFFF, out var text))
            {
                return string.Format(text, displayName);
            }

            return UnknownError;
        }
    }
}
