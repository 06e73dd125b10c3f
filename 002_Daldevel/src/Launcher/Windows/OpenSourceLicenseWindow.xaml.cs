/*
 * Window that only loads its XAML layout, with no logic of its own beyond what the markup and
 * BaseWindow provide.
 */
using System.Windows;
using Daldevel.Launcher.Api;
using Daldevel.Launcher.ViewModels;

namespace Daldevel.Launcher.Windows
{
    /// <summary>
    /// Logique d'interaction pour OpenSourceLicenseWindow.xaml
    /// </summary>
    public partial class OpenSourceLicenseWindow : BaseWindow 
    {

        public OpenSourceLicenseWindow()
        {
            InitializeComponent();
        }

        

    }
}
