using System;

namespace Daldevel.Hub.Clients
{
    // The answers of HubClient, read from JSON (names match in any case).

    public class HealthzResult
    {
        public string Version { get; set; }
    }

    public class AuthenticationResult
    {
        public AuthenticatedUserResult AuthenticatedUser { get; set; }

        /// <summary>
        /// Base64 of the hub key encrypted to the user's public key.
        /// </summary>
        public string EncryptedHubKey { get; set; }
    }

    public class AuthenticatedUserResult
    {
        public bool IsEnabled { get; set; }
    }

    public class ApiResponse
    {
        public int StatusCode { get; set; }
    }

    /// <summary>
    /// Data is the Base64 of the entry's JSON encrypted with the hub key.
    /// </summary>
    public class EntryResult
    {
        public Guid Id { get; set; }
        public string Data { get; set; }
    }

    public class EntrySensitiveKeyResult
    {
        public string SensitiveKey { get; set; }
    }

    public class EntryPasswordKeyResult
    {
        public string PasswordKey { get; set; }
    }

    /// <summary>
    /// Why the Hub refuses a sign-in (the body of a 403). No member is zero, so a reason that
    /// does not parse reads as none of them.
    /// </summary>
    public enum ForbidResultReason
    {
        TwoFARequired = 1,
        UserIsDisabled = 2,
        InvitationStateInvalid = 3,
        FirstLoginMustBeDoneOnTheWeb = 4
    }
}
