/*
 * Checks for a newer build by downloading a key=value product list from the configured update
 * address and comparing the listed version with the running assembly's version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using Daldevel.Launcher.DependencyServices;

namespace Daldevel.Launcher.Managers
{
    [DependencyService(typeof(UpdateManager))]
    public class UpdateManager : Manager
    {
        private const string ProductName = "Launcher";
        private const string ProductUrl = "Launcher";
        private const string UpdateRepositoryUri = "https://updates.example/products.htm";
        private const string ChangeLogUri = "https://updates.example/data/launcherchangehistoryupdate.htm";

        private readonly WebClient webClient = new WebClient();
        private readonly ApplicationSettingsManager applicationSettingsManager;

        /// <summary>
        /// The addresses come from the settings (UpdateUrl, ReleaseNoteUrl).
        /// </summary>
        internal UpdateManager(ApplicationSettingsManager applicationSettingsManager)
        {
            this.applicationSettingsManager = applicationSettingsManager;
        }

        public virtual Version CurrentVersion => Assembly.GetExecutingAssembly().GetName().Version;

        /// <summary>
        /// True only when the list has a parsable "Launcher.Version" newer than CurrentVersion and
        /// also a "Launcher.Url"; for example, 2.1.0 against a running 2.0.0 returns true with that
        /// URL. A missing version key leaves newVersion at 0.0, an unparsable one leaves it null,
        /// and download errors from WebClient propagate.
        /// </summary>
        public bool CheckNeedsUpdate(out Version newVersion, out string downloadUrl)
        {
            var products = GetProducts();
            newVersion = new Version();
            downloadUrl = null;

            return products.TryGetValue($"{ProductName}.Version", out var v) && Version.TryParse(v, out newVersion) &&
                   products.TryGetValue($"{ProductName}.Url", out downloadUrl) && newVersion > CurrentVersion;
        }

        /// <summary>
        /// Lines aren't trimmed, so "Launcher.Version = 2.1" is stored under a key with a trailing
        /// space and isn't found.
        /// </summary>
        private Dictionary<string, string> GetProducts()
        {
            // Expects "key=value" lines and skips "--" comment lines. A value may hold '=', and a
            // duplicate key throws from ToDictionary.
            return webClient.DownloadString(this.applicationSettingsManager.Settings.UpdateUrl)
                .Split(new[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Where(s => !s.StartsWith("--"))
                .Where(s => s.Contains("="))
                .Select(s => s.Split(new[] { '=' }, 2))
                .ToDictionary(a => a[0], a => a[1]);
        }

        public string GetReleaseNote()
        {
            // Returns the configured release note address itself; nothing is downloaded.
            return this.applicationSettingsManager.Settings.ReleaseNoteUrl;
        }
    }
}
