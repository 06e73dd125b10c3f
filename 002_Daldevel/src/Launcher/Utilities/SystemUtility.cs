using System.Windows.Forms;

namespace Daldevel.Launcher.Utilities
{
    public static class SystemUtility
    {
        /// <summary>
        /// True when this process runs in a remote desktop (Terminal Services) session.
        /// </summary>
        public static bool IsRunningInTerminalServices => SystemInformation.TerminalServerSession;
    }
}
