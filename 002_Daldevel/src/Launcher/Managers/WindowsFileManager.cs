using System;
using System.IO;
using Daldevel.Launcher.DependencyServices;

namespace Daldevel.Launcher.Managers
{
    /// <summary>
    /// The application folder is the one the launcher runs from; the option folder, which holds
    /// the settings file, is in the user's roaming application data and is created at start.
    /// </summary>
    [DependencyService(typeof(FileManager))]
    [DependencyService(typeof(WindowsFileManager))]
    public class WindowsFileManager : FileManager
    {
        public WindowsFileManager()
        {
            Directory.CreateDirectory(OptionDirectory);
        }

        public override string ApplicationDirectory => AppDomain.CurrentDomain.BaseDirectory;

        public override string OptionDirectory => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Daldevel", "Launcher");
    }
}
