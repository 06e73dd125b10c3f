/*
 * Backs the exception window by holding the exception to show. Both commands close BaseWindow, and
 * one of them then passes the exception to the UIManager's error-report window. BaseWindow must be
 * set before either command runs.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Daldevel.Launcher.Managers;
using Daldevel.Launcher.Wpf;
using DevExpress.Mvvm;

namespace Daldevel.Launcher.ViewModels
{
    /// <summary>
    /// Shows an exception that reached the user; the user may send it as an error report.
    /// </summary>
    public class ExceptionWindowViewModel : ObservableObject, IBaseWindowViewModel
    {
        private Exception exception;

        public Window BaseWindow { get; set; }

        public Exception Exception
        {
            get => exception;
            set => SetValue(ref exception, value);
        }

        public ICommand SendErrorReportCommand => new DelegateCommand(SendErrorReport);

        public ICommand CloseCommand => new DelegateCommand(Close);

        private void SendErrorReport()
        {
            // The window is closed first. The report window's task is not awaited, so this method
            // returns at once.
            BaseWindow.Close();
            LauncherApp.Current.Get<UIManager>().ShowSendErrorReportWindowAsync(exception);
        }

        private void Close()
        {
            BaseWindow.Close();
        }
    }
}
