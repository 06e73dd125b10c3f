/*
 * Window for sending an error report, whose view model gets diagnostic text built from an
 * exception or from log text.
 */
using System;
using Daldevel.Launcher.Managers;
using Daldevel.Launcher.ViewModels;

namespace Daldevel.Launcher.Windows
{
    public partial class SendErrorReportWindow
    {
        private SendErrorReportViewModel viewModel;

        /// <summary>
        /// Uses the exception's full ToString text, stack trace included, as the logs.
        /// </summary>
        public SendErrorReportWindow(Exception exception) : this(exception.ToString())
        {
        }

        /// <summary>
        /// The chained parameterless constructor runs first, so viewModel already exists here.
        /// </summary>
        public SendErrorReportWindow(String logs, Boolean sendLogFile = false) : this()
        {
            this.viewModel.SendLogFile = sendLogFile;
            // When the log file is sent, the logs are dropped and an empty string is passed
            // instead.
            this.viewModel.DiagnosticString = LauncherApp.Current.Get<DiagnosticsManager>().GetErrorReportContent(sendLogFile ? String.Empty : logs);
        }

        public SendErrorReportWindow()
        {
            this.DataContext = this.viewModel = LauncherApp.Current.CreateInstance<SendErrorReportViewModel>();
            this.InitializeComponent();
        }
    }
}
