/*
 * A view model contract holding a settable reference to its WPF Window.
 */
using System.Windows;

namespace Daldevel.Launcher.ViewModels
{
    public interface IBaseWindowViewModel
    {
        Window BaseWindow { get; set; }
    }
}
