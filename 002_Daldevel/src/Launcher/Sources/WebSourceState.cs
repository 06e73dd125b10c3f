using Daldevel.Launcher.Sources.Authentication;
using Daldevel.Launcher.Models;
using Daldevel.Launcher.Sources.Dps;
using Daldevel.Launcher.ViewModels;
using Daldevel.Launcher.Properties;
using Daldevel.Launcher.Utilities;
using Daldevel.Hub.Framework.ApplicationDomain.Enums;
using Daldevel.Launcher.Api.Serialization;
using Daldevel.Launcher.Api;
using RemoteDesktopManager.Business;
using Daldevel.Launcher.Sources.Common.Enums;
using Daldevel.Hub.Client.Organization;
using Daldevel.Launcher.Entities;
using Daldevel.Hub.Framework.WebApi;
using AzureADCredentials = Daldevel.Launcher.Sources.Authentication.AzureADCredentials;
using Daldevel.Hub.Framework.ApplicationDomain.Permissions;
using ModelDataSource = Daldevel.Launcher.Models.DataSourceDataModel;

namespace Daldevel.Launcher.Sources
{
    /// <summary>
    /// LoginFailed is reached from LoggingIn; the usual order is Initial, LoggingIn, LoggedIn,
    /// LoggingOut, LoggedOut.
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
