/*
 * The result of a server login: outcome code, database and server details, session key and token,
 * plus two-factor data when further steps are needed.
 */
using System;
using Daldevel.Launcher.Sources.Dps.Enums;
#pragma warning disable 1591

namespace Daldevel.Launcher.Sources.Dps.Entities
{
    /// <summary>
    /// Marked [Serializable] so the whole login result can go through .NET serialization.
    /// </summary>
    [Serializable]
    public class LoginEntity
    {
        public int DatabaseVersion { get; set; }
        public string DbID { get; set; }
        public string DebugInfo { get; set; }
        public ServerLoginResult Result { get; set; }
        public string SelectedRepositoryId { get; set; }
        public DateTime? ServerExpiration { get; set; }
        public string ServerSerial { get; set; }
        public string ServerVersion { get; set; }
        /// <summary>
        /// The session key comes as text here, while the token is a Guid.
        /// </summary>
        public string SessionKey { get; set; }
        public Guid TokenId { get; set; }
        public TwoFactorEntity TwoFactorEntity { get; set; }
    }
}
