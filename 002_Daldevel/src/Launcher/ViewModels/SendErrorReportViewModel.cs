/*
 * Backs the error report window: it collects an email, a company and a message, validates the
 * email, saves email and company back to application settings, and sends the report. Settings are
 * read in the constructor, so a later report starts with the last values that were saved. The send
 * starts on a background task, and the window closes without waiting for it.
 */
#region Using Directives

using DevExpress.Mvvm;
using Daldevel.Launcher.Api.Helpers;
using Daldevel.Launcher.Managers;
using Daldevel.Launcher.Sources.Dps.Models;
using Daldevel.Launcher.Wpf;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

#endregion

namespace Daldevel.Launcher.ViewModels
{
    public class SendErrorReportViewModel : ObservableObject, IBaseWindowViewModel
    {
        private readonly ApplicationSettingsManager applicationSettingsManager;
        private string diagnosticString;
        private string email;
        private string company;
        private string message;
        private bool sendLogFile;
        
        /// <summary>
        /// The backing fields are set directly because no view is bound yet, so no change
        /// notification is needed.
        /// </summary>
        public SendErrorReportViewModel(ApplicationSettingsManager applicationSettingsManager)
        {
            company = applicationSettingsManager.Settings.ErrorCompany;
            email = applicationSettingsManager.Settings.ErrorEmail;
            this.applicationSettingsManager = applicationSettingsManager;
        }
        
        public ICommand SendErrorReportCommand => new DelegateCommand(SendErrorReport);

        public ICommand CloseCommand => new DelegateCommand(Close);

        public Window BaseWindow { get; set; }
        
        public string DiagnosticString
        {
            get => diagnosticString;
            set => SetValue(ref diagnosticString, value);
        }

        public bool SendLogFile
        {
            get => sendLogFile;
            set => SetValue(ref sendLogFile, value);
        }

        public string Email
        {
            get => email;
            set => SetValue(ref email, value);
        }

        public string Company
        {
            get => company;
            set => SetValue(ref company, value);
        }
        
        public string Message
        {
            get => message;
            set => SetValue(ref message, value);
        }

        private void Close()
        {
            BaseWindow.Close();
        }

        private IEnumerable<LauncherEmailAttachment> GetAttachments()
        {
            // Yields at most one attachment: the log file, only when it exists and is not empty;
            // otherwise the sequence is empty.
            if (File.Exists(applicationSettingsManager.Settings.LogFilePath))
            {
                var file = File.ReadAllBytes(applicationSettingsManager.Settings.LogFilePath);
                if (file.Length > 0)
                {
                    yield return new LauncherEmailAttachment()
                    {
                        Bytes = file,
                        Name = Path.GetFileName(applicationSettingsManager.Settings.LogFilePath),
                    };
                }
            }
        }

        private void SendErrorReport()
        {
            // An invalid email shows a message and returns, leaving the window open and settings
            // unsaved; the message call is not awaited.
            if (!StringHelper.IsEmail(Email))
            {
                LauncherApp.Current.Get<UIManager>().ShowMessageAsync(
                    MsgResources.PleaseEnterAValidEmail,
                    UIResources.lblEmail);
                return;
            }

            // Email and company are saved before sending, so they persist even if the send fails.
            applicationSettingsManager.Settings.ErrorCompany = Company;
            applicationSettingsManager.Settings.ErrorEmail = Email;
            applicationSettingsManager.SaveSettings();

            if (SendLogFile)
            {
                // With the log file chosen, the message and the attachments are sent, and
                // DiagnosticString is not passed. The log is read inside the task, on a
                // thread-pool thread.
                Task.Run(() => LauncherApp.Current.Get<ReportManager>().SendErrorLogWithAttachementAsync(Message, GetAttachments().ToArray())).ConfigureAwait(true);
            }
            else
            {
                // Without the log file, the message and diagnostic string are sent instead.
                Task.Run(() => LauncherApp.Current.Get<ReportManager>().SendErrorLog(Message, DiagnosticString)).ConfigureAwait(true);
            }

            // Closes right after starting the task, without waiting for the send to finish.
            BaseWindow.Close();
        }
    }
}
