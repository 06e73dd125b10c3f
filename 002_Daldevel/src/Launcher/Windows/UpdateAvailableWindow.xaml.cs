/*
 * Window announcing an update: it shows the current and new versions with a download address, and
 * loads the release notes into an embedded browser.
 */
using System;
using System.Windows.Controls;
using Daldevel.Launcher.Managers;
using Daldevel.Launcher.ViewModels;

namespace Daldevel.Launcher.Windows
{
    public partial class UpdateAvailableWindow
    {
        private UpdateAvailableViewModel viewModel;

        public UpdateAvailableWindow(Version currentVersion, Version newVersion, string downloadUrl)
        {
            // The view model is filled before InitializeComponent so bindings see the values when
            // the markup loads.
            this.DataContext = this.viewModel = LauncherApp.Current.CreateInstance<UpdateAvailableViewModel>();
            this.viewModel.CurrentVersion = currentVersion;
            this.viewModel.NewVersion = newVersion;
            this.viewModel.DownloadUrl = downloadUrl;
            this.InitializeComponent();

            // The release-note address must be an absolute URI, or the Uri constructor throws and
            // the window is not built.
            this.Browser.Source = new Uri(LauncherApp.Current.Get<UpdateManager>().GetReleaseNote());
        }
    }
}
