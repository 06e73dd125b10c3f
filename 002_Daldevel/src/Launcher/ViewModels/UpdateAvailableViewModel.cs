/*
 * Shows the running version and the offered one, and closes BaseWindow through one of three
 * commands. Close carries out the chosen action first. Download hands DownloadUrl to
 * Process.Start, SkipThisVersion stores NewVersion in the settings and saves them, and
 * RemindMeLater only closes.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using Daldevel.Launcher.Managers;
using Daldevel.Launcher.Wpf;
using DevExpress.Mvvm;

namespace Daldevel.Launcher.ViewModels
{
    /// <summary>
    /// Offers a newer version: download it, skip it (the update check no longer offers it), or be
    /// reminded at the next start.
    /// </summary>
    public class UpdateAvailableViewModel : ObservableObject, IBaseWindowViewModel
    {
        private readonly ApplicationSettingsManager applicationSettingsManager;
        private Version currentVersion;
        private Version newVersion;
        private string downloadUrl;

        public UpdateAvailableViewModel(ApplicationSettingsManager applicationSettingsManager)
        {
            this.applicationSettingsManager = applicationSettingsManager;
        }

        public Window BaseWindow { get; set; }

        public Version CurrentVersion
        {
            get => currentVersion;
            set => SetValue(ref currentVersion, value);
        }

        public Version NewVersion
        {
            get => newVersion;
            set => SetValue(ref newVersion, value);
        }

        public string DownloadUrl
        {
            get => downloadUrl;
            set => SetValue(ref downloadUrl, value);
        }

        public ICommand DownloadCommand => new DelegateCommand(() => Close(UpdateAction.Download));

        public ICommand SkipThisVersionCommand => new DelegateCommand(() => Close(UpdateAction.SkipThisVersion));

        public ICommand RemindMeLaterCommand => new DelegateCommand(() => Close(UpdateAction.RemindMeLater));

        private void Close(UpdateAction action)
        {
            switch (action)
            {
                case UpdateAction.Download:
                    // Process.Start with an address lets the shell open it. If it throws, the
                    // window stays open because Close below is not reached.
                    Process.Start(DownloadUrl);
                    break;
                case UpdateAction.SkipThisVersion:
                    // The settings are saved at once so the choice outlives this run. NewVersion
                    // must be set, or this line throws.
                    applicationSettingsManager.Settings.SkipUpdateVersion = NewVersion.ToString();
                    applicationSettingsManager.SaveSettings();
                    break;
            }

            // This line is reached for every action, including RemindMeLater, which matches no
            // case.
            BaseWindow.Close();
        }
    }
}
