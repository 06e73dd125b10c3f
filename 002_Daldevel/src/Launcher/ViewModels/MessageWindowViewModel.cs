/*
 * Backs a message dialog whose visible buttons come from the Buttons flags. Each button command
 * records which button was pressed in MessageResult and sets the window's DialogResult before
 * closing it. The window must be assigned to BaseWindow before a button is pressed.
 */
#region Using Directives

using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm;
using Daldevel.Launcher.Windows;
using Daldevel.Launcher.Wpf;

#endregion

namespace Daldevel.Launcher.ViewModels
{
    public class MessageWindowViewModel : ObservableObject, IBaseWindowViewModel
    {
        private string text;
        private MessageWindowButtons buttons;
        public Window BaseWindow { get; set; }

        public string Text
        {
            get => text;
            set => SetValue(ref text, value);
        }

        public MessageWindowButtons Buttons
        {
            get => buttons;
            set
            {
                // The four visibility properties are derived from buttons, so they are re-raised
                // here; SetValue alone would notify only Buttons.
                SetValue(ref buttons, value);
                InvokePropertyChanged(nameof(IsOkButtonVisible));
                InvokePropertyChanged(nameof(IsYesButtonVisible));
                InvokePropertyChanged(nameof(IsNoButtonVisible));
                InvokePropertyChanged(nameof(IsCancelButtonVisible));
            }
        }
        
        public ICommand OkCommand => new DelegateCommand(Ok);

        public ICommand YesCommand => new DelegateCommand(Yes);

        public ICommand NoCommand => new DelegateCommand(No);

        public ICommand CancelCommand => new DelegateCommand(Cancel);

        /// <summary>
        /// Keeps the exact button, since DialogResult is true for both Ok and Yes and cannot tell
        /// them apart.
        /// </summary>
        public MessageWindowButtons MessageResult { get; private set; }

        /// <summary>
        /// Computed from the flag on each read. A Buttons value that includes Yes and No shows both
        /// of those buttons.
        /// </summary>
        public bool IsOkButtonVisible => buttons.HasFlag(MessageWindowButtons.Ok);

        public bool IsYesButtonVisible => buttons.HasFlag(MessageWindowButtons.Yes);

        public bool IsNoButtonVisible => buttons.HasFlag(MessageWindowButtons.No);

        public bool IsCancelButtonVisible => buttons.HasFlag(MessageWindowButtons.Cancel);

        private void Ok()
        {
            MessageResult = MessageWindowButtons.Ok;
            // WPF allows DialogResult to be set only on a window opened with ShowDialog and throws
            // otherwise.
            this.BaseWindow.DialogResult = true;
            this.BaseWindow.Close();
        }

        private void Yes()
        {
            MessageResult = MessageWindowButtons.Yes;
            this.BaseWindow.DialogResult = true;
            this.BaseWindow.Close();
        }

        private void No()
        {
            MessageResult = MessageWindowButtons.No;
            this.BaseWindow.DialogResult = false;
            this.BaseWindow.Close();
        }

        private void Cancel()
        {
            MessageResult = MessageWindowButtons.Cancel;
            // Cancel reports a null dialog result, No reports false, and Ok and Yes report true.
            this.BaseWindow.DialogResult = null;
            this.BaseWindow.Close();
        }
    }
}
