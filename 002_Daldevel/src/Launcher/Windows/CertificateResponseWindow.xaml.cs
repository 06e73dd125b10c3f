/*
 * Dialog whose displayed data lives in a CertificateResponseViewModel taken from its DataContext;
 * callers build it, then pass an SSH flag and a key through SetViewModel.
 */
using System.Windows;
using Daldevel.Launcher.ViewModels;

namespace Daldevel.Launcher.Windows
{
    /// <summary>
    /// Logique d'interaction pour CertificateResponseWindow.xaml
    /// </summary>
    public partial class CertificateResponseWindow : BaseWindow
    {
        public int Result;

        public CertificateResponseWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model takes the key first and the flag second.
        /// </summary>
        public void SetViewModel(bool isSSh, string key)
        {
            ((CertificateResponseViewModel)DataContext).SetViewModel(key, isSSh);
        }
    }
}
