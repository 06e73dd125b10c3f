/*
 * Carries a user account's profile as plain settable properties: names, contact details, address,
 * culture, two-factor status and license data.
 */
using System;

namespace Daldevel.Launcher.Sources.Dps.Entities
{

    public class AccountInfoEntity
    {
        public string Address { get; set; }
        public string CellPhone { get; set; }
        public string City { get; set; }
        public string CompanyName { get; set; }
        public string CountryCode { get; set; }
        public string CountryName { get; set; }
        /// <summary>
        /// This date is not nullable, so an unset value stays DateTime.MinValue. The two license
        /// expirations below are nullable and stay null when absent.
        /// </summary>
        public DateTime CreationDate { get; set; }
        public string Culture { get; set; }
        public string Department { get; set; }
        public string Email { get; set; }
        public string Fax { get; set; }
        public string FirstName { get; set; }
        public string GravatarEmail { get; set; }
        public string GravatarUrl { get; set; }
        public bool HasTwoFactorEnabled { get; set; }
        public string JobTitle { get; set; }
        public string Language { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// Each license comes as a string paired with an optional expiration date.
        /// </summary>
        public string LicenseCustomInstaller { get; set; }
        public DateTime? LicenseCustomInstallerExpiration { get; set; }
        public string LicenseOnlineBackup { get; set; }
        public DateTime? LicenseOnlineBackupExpiration { get; set; }
        public bool Newsletter { get; set; }
        public string Phone { get; set; }
        public string State { get; set; }
        public string UserName { get; set; }
        public string WorkPhone { get; set; }
        public string ZipCode { get; set; }
    }
}
