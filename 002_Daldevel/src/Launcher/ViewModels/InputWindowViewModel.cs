/*
 * Holds Text, whether the input is a password, and the typed Input, which the caller reads after
 * the dialog returns. The two commands only set BaseWindow's DialogResult.
 */
using System.Windows;
using System.Windows.Input;
using Daldevel.Launcher.Wpf;
using DevExpress.Mvvm;

namespace Daldevel.Launcher.ViewModels
{
    /// <summary>
    /// Asks the user for one value, a password or plain text; OK closes the dialog with true.
    /// </summary>
    public class InputWindowViewModel : ObservableObject, IBaseWindowViewModel
    {
        private string text;
        private bool isPassword;
        private string input;

        public Window BaseWindow { get; set; }

        public string Text
        {
            get => text;
            set => SetValue(ref text, value);
        }

        public bool IsPassword
        {
            get => isPassword;
            set => SetValue(ref isPassword, value);
        }

        public string Input
        {
            get => input;
            set => SetValue(ref input, value);
        }

        /// <summary>
        /// Setting DialogResult closes a window shown with ShowDialog and makes ShowDialog return
        /// that value, so BaseWindow must be set before either command runs.
        /// </summary>
        public ICommand OkCommand => new DelegateCommand(() => BaseWindow.DialogResult = true);

        public ICommand CancelCommand => new DelegateCommand(() => BaseWindow.DialogResult = false);
    }
}
