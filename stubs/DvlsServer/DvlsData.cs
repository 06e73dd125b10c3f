// Stand-in for the DVLS server: the users, entries and settings it keeps, read from its data file
// (dvls-data.json beside the program).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DvlsStandIn
{
    public class DvlsData
    {
        /// <summary>
        /// Minutes a token stays live after its last use; sent to the client in the server information.
        /// </summary>
        public int TokenValidTime { get; set; } = 20;

        /// <summary>
        /// How long a Duo push or phone call waits for the phone's answer.
        /// </summary>
        public int DuoApprovalTimeoutSeconds { get; set; } = 60;

        public List<DvlsUser> Users { get; set; } = new List<DvlsUser>();

        /// <summary>
        /// Session settings as the launcher reads them ("SessionType" and the settings members),
        /// each with an "Id" (Guid) and a "Name".
        /// </summary>
        public List<JObject> Entries { get; set; } = new List<JObject>();

        public static DvlsData Load(string path)
        {
            return JsonConvert.DeserializeObject<DvlsData>(File.ReadAllText(path));
        }
    }

    /// <summary>
    /// Same numbers as the client's TwoFactorAuthenticationType.
    /// </summary>
    public enum TwoFactorType
    {
        None = 0,
        GoogleAuthenticator = 1,
        Yubikey = 2,
        Email = 3,
        Sms = 4,
        Duo = 5
    }

    public class DvlsUser
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string GravatarUrl { get; set; }
        public TwoFactorType TwoFactor { get; set; }

        /// <summary>
        /// Base32 secret of the authenticator app (RFC 6238, 30 s, 6 digits, HMAC-SHA1).
        /// </summary>
        public string AuthenticatorSecret { get; set; }

        /// <summary>
        /// The 12 modhex characters that start every one-time password of the user's key.
        /// </summary>
        public string YubikeyId { get; set; }

        /// <summary>
        /// Duo devices as the client reads them: device, display_name, capabilities (push, phone,
        /// sms), number.
        /// </summary>
        public List<JObject> DuoDevices { get; set; } = new List<JObject>();
    }

    /// <summary>
    /// A code or request "sent" to a user's phone or mailbox.
    /// </summary>
    public class OutboxMessage
    {
        public DateTime Time { get; set; }
        public string UserName { get; set; }
        public string Channel { get; set; }
        public string To { get; set; }
        public string Code { get; set; }
        public Guid? ApprovalId { get; set; }
        public string Text { get; set; }
    }

    /// <summary>
    /// One opened session, closed when the client reports its active time.
    /// </summary>
    public class SessionLog
    {
        public Guid LogId { get; set; }
        public Guid EntryId { get; set; }
        public string EntryName { get; set; }
        public string UserName { get; set; }
        public string Platform { get; set; }
        public DateTime Opened { get; set; }
        public DateTime? Closed { get; set; }
        public int? ActiveSeconds { get; set; }
    }

    /// <summary>
    /// An error report the launcher posted, with its attached files.
    /// </summary>
    public class ErrorReport
    {
        public DateTime Time { get; set; }
        public string Email { get; set; }
        public string Company { get; set; }
        public string Message { get; set; }
        public string Diagnostic { get; set; }
        public List<ErrorReportAttachment> Attachments { get; set; } = new List<ErrorReportAttachment>();
    }

    public class ErrorReportAttachment
    {
        public string Name { get; set; }
        public byte[] Bytes { get; set; }
    }
}
