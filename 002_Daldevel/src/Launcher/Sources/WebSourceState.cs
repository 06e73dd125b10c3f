/*
 * Lifecycle states of a web source login: Initial, logging in and logged in, logging out and
 * logged out, with LoginFailed as its own outcome.
 */
using Daldevel.Launcher.Sources.Authentication;
using Daldevel.Launcher.Sources.Dps;
using Daldevel.Launcher.ViewModels;
using Daldevel.Launcher.Utilities;
using Daldevel.Launcher.Api.Serialization;
using Daldevel.Launcher.Api;
using Daldevel.Launcher.Sources.Common.Enums;
using AzureADCredentials = Daldevel.Launcher.Sources.Authentication.AzureADCredentials;

namespace Daldevel.Launcher.Sources
{
    /// <summary>
    /// The values are implicit, starting with Initial at 0, so inserting a member shifts every
    /// later number.
    /// </summary>
    public enum WebSourceState
    {
        Initial,
        LoggingIn,
        LoggedIn,
        LoggingOut,
        LoggedOut,
        LoginFailed,
    }
}
