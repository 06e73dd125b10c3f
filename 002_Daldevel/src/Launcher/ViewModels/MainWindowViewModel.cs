/*
 * Backs the main window, exposing the signed-in user's name, picture and login state from the
 * current web source, and opening the settings and quick launch windows. The constructor
 * subscribes to source changes and re-raises the three derived properties, because they are
 * computed on every read and have no fields of their own.
 */
#region Using Directives

using Daldevel.Launcher.Managers;
using Daldevel.Launcher.Windows;
using DevExpress.Mvvm;
using Daldevel.Launcher.Sources;
using Daldevel.Launcher.Wpf;
using System.Windows.Input;

#endregion

namespace Daldevel.Launcher.ViewModels
{
    public class MainWindowViewModel : ObservableObject, IBaseWindowViewModel
    {
        public MainWindowViewModel()
        {
            LauncherApp.Current.Get<WebSourceManager>().OnWebSourceChanged += WebSourceManager_OnWebSourceChanged;
        }
        
        public System.Windows.Window BaseWindow { get; set; }

        /// <summary>
        /// Null-propagating reads: with no current source both strings are null and IsLoggedIn is
        /// false.
        /// </summary>
        public string ProfileImageUrl => LauncherApp.Current.Get<WebSourceManager>().CurrentWebSource?.LoginInfo?.ProfileImageUrl;

        public string Username => LauncherApp.Current.Get<WebSourceManager>().CurrentWebSource?.LoginInfo?.Username;

        public bool IsLoggedIn => LauncherApp.Current.Get<WebSourceManager>().CurrentWebSource != null;

        public ICommand OpenDvlsSettingsCommand => new DelegateCommand(OpenDvlsSettings);

        public ICommand OpenSettingsCommand => new DelegateCommand(OpenSettings);

        public ICommand TestCommand => new DelegateCommand(Test);

        public ICommand OpenQuickLaunchCommand => new DelegateCommand(OpenQuickLaunch);
        
        private void OpenDvlsSettings()
        {
            var settingsWindow = new SettingsWindow();
            // The tab is chosen before ShowDialog, which blocks until the window closes.
            settingsWindow.SelectDvlsTab();
            settingsWindow.ShowDialog();
        }

        private void WebSourceManager_OnWebSourceChanged(WebSourceManager manager, WebSource source)
        {
            InvokePropertiesChanged();
        }

        private void InvokePropertiesChanged()
        {
            InvokePropertyChanged(nameof(ProfileImageUrl));
            InvokePropertyChanged(nameof(Username));
            InvokePropertyChanged(nameof(IsLoggedIn));
        }

        private void OpenSettings()
        {
            new SettingsWindow().ShowDialog();
        }

        private void OpenQuickLaunch()
        {
            // The quick launch window opens only when the current source implements
            // IQuickLaunchWebSource; Show leaves it modeless.
            if (LauncherApp.Current.Get<WebSourceManager>().CurrentWebSource is IQuickLaunchWebSource)
            {
                var quickLaunchWindow = new QuickLaunchWindow();
                quickLaunchWindow.Show();
            }
        }
        
        private void Test()
        {
        }
    }
}
