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

            // The protocols library keeps the trusted host keys and certificates in the option folder.
            Daldevel.Protocols.DaldevelProtocols.SshKnownHostsPath = Path.Combine(OptionDirectory, "known_hosts");
            Daldevel.Protocols.DaldevelProtocols.SslCertificateKnownHostsPath = Path.Combine(OptionDirectory, "ssl_known_hosts");
        }

        public override string ApplicationDirectory => AppDomain.CurrentDomain.BaseDirectory;

        public override string OptionDirectory => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Daldevel", "Launcher");
    }
}
