/*
 * A session exposing a WPF element as Control, built by CreateControl.
 */
using System.Windows;

namespace Daldevel.Launcher.Sessions
{
    public interface IProtocolSession
    {
        FrameworkElement Control { get; set; }
        void CreateControl();
    }
}
