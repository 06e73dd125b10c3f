/*
 * Bundles everything sent for a login: credentials, safe password and session key, two-factor code
 * and ID, machine and user names, platform, version, repository and data source. It also carries
 * the Azure AD and Windows authentication switches. Every string starts empty, except Client,
 * which defaults to "Launcher", so none of them is null until a caller sets one.
 */
using Daldevel.Launcher.Managers;
using System;

namespace Daldevel.Launcher.Sources.Dps
{
    public class LoginParameters : ICloneable
    {
        public string Client { get; set; } = "Launcher";
        public string DataSourceID { get; set; } = string.Empty;
        public string LocalMachineName { get; set; } = string.Empty;
        public string LocalUserName { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public string Platform { get; set; } = string.Empty;
        public string PublicIPAddress { get; set; } = string.Empty;
        public string RepositoryID { get; set; } = string.Empty;
        public string SafePassword { get; set; } = string.Empty;
        public string SafeSessionKey { get; set; } = string.Empty;
        public string Twofactor { get; set; } = string.Empty;
        public string TwoFactorID { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
        public string Version { get; set; } = string.Empty;

        public LoginParameters() { }

        /// <summary>
        /// This constructor reads the DeviceManager from LauncherApp.Current, so the app must
        /// already be set up. UseWindowsAuthentication is not set here and stays false.
        /// </summary>
        public LoginParameters(string userName
            , string password
            , string dataSourceID
            , string localMachineName
            , string localUserName
            , string platform
            , bool useAzureADAuthentication = false)
        {
            this.DataSourceID = dataSourceID;
            this.Password = password;
            this.UserName = userName;
            this.LocalMachineName = localMachineName;
            this.LocalUserName = localUserName;
            this.Platform = platform;
            this.UseAzureADAuthentication = useAzureADAuthentication;
            this.Platform = LauncherApp.Current.Get<DeviceManager>().Platform;
        }

        public bool UseAzureADAuthentication { get; set; }
        public bool UseWindowsAuthentication { get; set; }
        /// <summary>
        /// MemberwiseClone makes a shallow copy. Since every member is a string or a bool, changing
        /// the copy leaves the original as it was.
        /// </summary>
        public object Clone() => MemberwiseClone();
    }
}
