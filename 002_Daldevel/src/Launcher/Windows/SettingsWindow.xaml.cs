/*
 * Settings window bound to its view model, with an entry point that opens the Dvls tab directly.
 */
using System;
using System.Windows.Controls;
using Daldevel.Launcher.ViewModels;

namespace Daldevel.Launcher.Windows
{
    public partial class SettingsWindow
    {
        private SettingsWindowViewModel viewModel;

        public SettingsWindow()
        {
            this.DataContext = this.viewModel = LauncherApp.Current.CreateInstance<SettingsWindowViewModel>();
            this.InitializeComponent();
        }

        /// <summary>
        /// Call after construction: OnInitialized has already picked the default tab by then, and
        /// this replaces it.
        /// </summary>
        public void SelectDvlsTab()
        {
            tabs.SelectedItem = dvlsTab;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Falls back to the first tab when the markup leaves none selected.
            if (this.tabs.SelectedIndex == -1)
            {
                this.tabs.SelectedIndex = 0;
            }
        }
    }
}
