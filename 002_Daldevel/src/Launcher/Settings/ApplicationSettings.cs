/*
 * Holds the launcher's user settings: the web source sign-in details with their previous values,
 * error-report contact details, display preferences, update and report addresses, and a list of
 * deferred session-closed log entries. Platform subclasses add their own options and defaults.
 * Clone makes a shallow copy, so reference members are shared between the copy and the original.
 */
using Daldevel.Launcher.Sources.Authentication;
using Daldevel.Launcher.Misc;
using System;
using System.Collections.Generic;

namespace Daldevel.Launcher.Settings
{
    public abstract class ApplicationSettings : ICloneable
    {
        /// <summary>
        /// Backing field stays null until first read or assignment; the property keeps callers from
        /// ever seeing null.
        /// </summary>
        private List<DeferredSessionClosedLog> deferredSessionClosedLog;

        public LoginMethod WebSourceLoginMethod { get; set; }

        public String WebSourceUrl { get; set; }

        public String WebSourceUsername { get; set; }

        public String WebSourceTypeName { get; set; }

        public LoginMethod LastWebSourceLoginMethod { get; set; }

        public String LastWebSourceUrl { get; set; }

        public String LastWebSourceUsername { get; set; }

        public String ErrorCompany { get; set; }

        public String ErrorEmail { get; set; }

        public String ProfileImageUrl { get; set; }

        public String LogFilePath { get; set; }

        public String Language { get; set; }

        public String Theme { get; set; } = "OS";

        public Boolean IsFirstLaunchCompleted { get; set; }

        public String SkipUpdateVersion { get; set; }

        /// <summary>
        /// Where the update check reads the published versions ("key=value" lines).
        /// </summary>
        public String UpdateUrl { get; set; } = "http://127.0.0.1:5000/products.htm";

        public String ReleaseNoteUrl { get; set; } = "http://127.0.0.1:5000/data/launcherchangehistoryupdate.htm";

        /// <summary>
        /// Where error reports are posted, as JSON.
        /// </summary>
        public String ErrorReportUrl { get; set; } = "http://127.0.0.1:5000/api/error-report";

        /// <summary>
        /// The Hub sign-in authority (OpenID Connect issuer) the device login uses. Empty: the
        /// launcher's own sign-in hosts.
        /// </summary>
        public String HubAuthority { get; set; } = "http://127.0.0.1:5001";

        public List<DeferredSessionClosedLog> DeferredSessionClosedLog
        {
            get => this.deferredSessionClosedLog ?? (this.deferredSessionClosedLog = new List<DeferredSessionClosedLog>());
            // Assigning null keeps the current list, or creates an empty one if none exists yet,
            // so a null from deserialization cannot clear entries.
            set => this.deferredSessionClosedLog = value ?? this.deferredSessionClosedLog ?? new List<DeferredSessionClosedLog>();
        }

        public object Clone()
        {
            // If the log list already exists, the clone and the original share it, and adding to
            // one shows in both; if it was still null, each creates its own list later.
            return this.MemberwiseClone();
        }
    }
}
