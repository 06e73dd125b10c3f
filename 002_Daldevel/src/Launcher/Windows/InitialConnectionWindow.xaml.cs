using System;
using System.Windows;
using Daldevel.Launcher.Sources.Dps;
using Daldevel.Launcher.Sources.Hub;

namespace Daldevel.Launcher.Windows
{
    /// <summary>
    /// Asks, at the first launch, which kind of web source to sign in to.
    /// </summary>
    public partial class InitialConnectionWindow : BaseWindow
    {
        public InitialConnectionWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The web source class chosen, or null when the user cancels.
        /// </summary>
        public Type WebSourceType { get; private set; }

        private void Dvls_Click(object sender, RoutedEventArgs e)
        {
            WebSourceType = typeof(DvlsWebSource);
            DialogResult = true;
        }

        private void Hub_Click(object sender, RoutedEventArgs e)
        {
            WebSourceType = typeof(HubWebSource);
            DialogResult = true;
        }
    }
}
