/*
 * Modal message dialog: ShowDialog puts the title, text and button set into the view model and
 * blocks until closing, then OnClosed copies the view model's chosen button into MessageResult.
 */
using Daldevel.Launcher.ViewModels;
using System;
using System.Windows;

namespace Daldevel.Launcher.Windows
{
    /// <summary>
    /// Logique d'interaction pour MessageWindow.xaml
    /// </summary>
    public partial class MessageWindow : BaseWindow
    {
        public MessageWindow()
        {
            InitializeComponent();
        }

        public MessageWindowButtons MessageResult { get; private set; }

        public bool? ShowDialog(string title, string text, MessageWindowButtons buttons)
        {
            Title = title;
            viewModel.Text = text;
            viewModel.Buttons = buttons;
            // The boolean result comes from the base dialog; the button actually picked is read
            // from MessageResult afterwards.
            return ShowDialog();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Set while closing, so MessageResult is already filled when ShowDialog returns to the
            // caller.
            MessageResult = viewModel.MessageResult;
        }
    }
}
