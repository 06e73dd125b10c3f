using Daldevel.Launcher.Api;
using Daldevel.Launcher.ViewModels;
using System.Security;
using System.Windows;
using System.Windows.Controls;

namespace Daldevel.Launcher.Windows
{
    /// <summary>
    /// Logique d'interaction pour InputWindow.xaml
    /// </summary>
    public partial class InputWindow : BaseWindow
    {
        public InputWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Title, text and mode are set before the modal call, so the view shows them from the
        /// start.
        /// </summary>
        public bool? ShowDialog(string title, string text, bool isPassword = true)
        {
            Title = title;
            viewModel.Text = text;
            viewModel.IsPassword = isPassword;
            return ShowDialog();
        }

        /// <summary>
        /// Converts the entered text to a SecureString on every read, so each access yields a new
        /// instance.
        /// </summary>
        public SecureString Result => viewModel.Input.FromString();

        /// <summary>
        /// A password box cannot be bound: what the user types goes to the input by hand.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            viewModel.Input = ((PasswordBox)sender).Password;
        }
    }
}
