/*
 * A session shown through a WindowsFormsHost, so that a Windows Forms control sits inside WPF.
 */
using System.Windows.Forms.Integration;

namespace Daldevel.Launcher.Sessions
{
    public interface IHostedSession
    {
        WindowsFormsHost ControlHost { get; set; }
    }
}
