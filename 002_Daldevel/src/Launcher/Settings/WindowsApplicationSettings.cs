/*
 * Windows settings that put the log file at logs.db in the FileManager's application directory and
 * turn UseActiveX on.
 */
using Daldevel.Launcher.Managers;
using System;
using System.IO;

namespace Daldevel.Launcher.Settings
{
    public class WindowsApplicationSettings : ApplicationSettings
    {
        public WindowsApplicationSettings()
        {
            this.LogFilePath = Path.Combine(LauncherApp.Current.Get<FileManager>().ApplicationDirectory, "logs.db");
        }

        public Boolean UseActiveX { get; set; } = true;
    }
}
