/*
 * Adds a Windows connectivity check and a terminal-services line to the base diagnostics report.
 */
using Daldevel.Launcher.DependencyServices;
using Daldevel.Launcher.Utilities;
using System;
using System.Collections.Generic;
using System.Net;

namespace Daldevel.Launcher.Managers
{
    [DependencyService(typeof(DiagnosticsManager), 1)]
    [DependencyService(typeof(WindowsDiagnosticsManager))]
    public class WindowsDiagnosticsManager : DiagnosticsManager
    {
        private readonly LogManager logManager;

        internal WindowsDiagnosticsManager(LogManager logManager, FileManager fileManager)
            : base(fileManager)
        {
            this.logManager = logManager;
        }

        public override bool HasInternetConnection()
        {
            try
            {
                using (var client = new WebClient())
                {
                    // Success means the site answered and a response stream opened; the stream is
                    // closed unread. Any failure, such as a DNS, proxy, TLS or HTTP error status,
                    // is logged and returns false.
                    using (client.OpenRead("https://daldevel.net/"))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                logManager.LogException(ex);
                return false;
            }
        }

        protected override void AddSystemInfo(List<string> lines)
        {
            base.AddSystemInfo(lines);
            // Appended after the base lines, so it comes last in the system section.
            lines.Add($"In Terminal Services: {SystemUtility.IsRunningInTerminalServices}");
        }
    }
}
