using System.Windows;

namespace Daldevel.Launcher.Windows
{
    /// <summary>
    /// Logique d'interaction pour LogsWindow.xaml
    /// </summary>
    public partial class LogsWindow : BaseWindow 
    {
        /// <summary>
        /// No logic beyond loading the XAML; content comes from its bindings.
        /// </summary>
        public LogsWindow()
        {
            InitializeComponent();
        }
    }
}
