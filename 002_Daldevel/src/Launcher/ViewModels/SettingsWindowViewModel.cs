/*
 * Gives the settings window its data by reading through to the injected managers, so settings,
 * current web source, languages and version come straight from them. Login and logout run on a
 * worker thread and then raise a change for CurrentWebSource, because that property reads the
 * manager and has no notification of its own. The other commands save the settings or open modal
 * windows.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Daldevel.Launcher.Localization;
using Daldevel.Launcher.Managers;
using Daldevel.Launcher.Settings;
using Daldevel.Launcher.Sources;
using Daldevel.Launcher.Sources.Dps;
using Daldevel.Launcher.Windows;
using Daldevel.Launcher.Wpf;
using DevExpress.Mvvm;

namespace Daldevel.Launcher.ViewModels
{
    /// <summary>
    /// Backs the settings window: the DVLS sign-in, the settings the launcher keeps, its language,
    /// its logs and what it is built on.
    /// </summary>
    public class SettingsWindowViewModel : ObservableObject
    {
        private readonly ApplicationSettingsManager applicationSettingsManager;
        private readonly LocalizationManager localizationManager;
        private readonly LogManager logManager;
        private readonly WebSourceManager webSourceManager;
        private readonly UpdateManager updateManager;

        public SettingsWindowViewModel(ApplicationSettingsManager applicationSettingsManager, LocalizationManager localizationManager, LogManager logManager, WebSourceManager webSourceManager, UpdateManager updateManager)
        {
            this.applicationSettingsManager = applicationSettingsManager;
            this.localizationManager = localizationManager;
            this.logManager = logManager;
            this.webSourceManager = webSourceManager;
            this.updateManager = updateManager;
        }

        /// <summary>
        /// This is the same object the manager holds, so edits bound to it change the live
        /// settings. SaveCommand calls SaveSettings to keep them.
        /// </summary>
        public ApplicationSettings Settings => applicationSettingsManager.Settings;

        public WebSource CurrentWebSource => webSourceManager.CurrentWebSource;

        public Language[] Languages => localizationManager.Languages;

        /// <summary>
        /// Takes effect at the next start, when the language manager applies it.
        /// </summary>
        public Language Language
        {
            get => localizationManager.CurrentLanguage;
            set => localizationManager.CurrentLanguage = value;
        }

        public Version Version => updateManager.CurrentVersion;

        /// <summary>
        /// Each read of a command property builds a new DelegateCommand.
        /// </summary>
        public ICommand LoginCommand => new DelegateCommand(Login);

        public ICommand LogoutCommand => new DelegateCommand(Logout);

        public ICommand SaveCommand => new DelegateCommand(() => applicationSettingsManager.SaveSettings());

        /// <summary>
        /// The log entries are read once, when the command runs. ShowDialog keeps the settings
        /// window waiting until the logs window closes.
        /// </summary>
        public ICommand ShowLogsCommand => new DelegateCommand(() => new LogsWindow { DataContext = logManager.GetLogEntries() }.ShowDialog());

        public ICommand SendLogsCommand => new DelegateCommand(() => new SendErrorReportWindow(string.Empty, true).ShowDialog());

        public ICommand ShowOpenSourceLicensesCommand => new DelegateCommand(() => new OpenSourceLicenseWindow { DataContext = applicationSettingsManager.OpenSourceItems }.ShowDialog());

        /// <summary>
        /// Signs in off the UI thread: the web source's requests wait on their answers.
        /// </summary>
        private async void Login()
        {
            // A new DvlsWebSource is created for each sign-in attempt. The await resumes on the
            // captured context, so when the command runs on the UI thread, the change notification
            // below is raised there.
            await Task.Run(() => webSourceManager.TryLoginAsync(false, LauncherApp.Current.CreateInstance<DvlsWebSource>()));
            InvokePropertyChanged(nameof(CurrentWebSource));
        }

        private async void Logout()
        {
            await Task.Run(() => webSourceManager.LogoutAsync());
            InvokePropertyChanged(nameof(CurrentWebSource));
        }
    }
}
