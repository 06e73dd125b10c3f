/*
 * Defines SaveMode, the kind of edit being saved, and SaveResult, the outcome of a save, whose
 * Description attributes hold messages to show.
 */
using System.ComponentModel;

namespace Daldevel.Launcher.Sources.Common.Enums
{
    public enum SaveMode
    {
        None,
        Add,
        Edit,
        Delete,
        View,
    }

    public enum SaveResult
    {
        /// <summary>
        /// Success is the only member without a Description. Error is 0, so a default SaveResult
        /// reads as an error.
        /// </summary>
        [Description("An error has occured.")]
        Error = 0,
        Success = 1,
        [Description("Access was denied.")]
        AccessDenied = 2,
        [Description("Invalid data was provided.")]
        InvalidData = 3,
        [Description("Item already exists.")]
        AlreadyExists = 4,
        [Description("Maximum number of users allowed was reached.")]
        MaximumReached = 5,
        [Description("Item was not found.")]
        NotFound = 6,
        [Description("License has expired.")]
        LicenseExpired = 7,
        [Description("An unknown error has occured.")]
        Unknown = 8,
        [Description("Two-factor type was not configured.")]
        TwoFactorTypeNotConfigured = 9,
        [Description("Redirection to login.")]
        WebApiRedirectToLogin = 10,
        [Description("LoginEmail provided is already in use.")]
        DuplicateLoginEmail = 11,
    }
}
