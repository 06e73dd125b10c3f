/*
 * Shows a given text under a given title.
 */
using Daldevel.Launcher.ViewModels;

namespace Daldevel.Launcher.Windows
{
    public partial class TextWindow
    {
        public TextWindowViewModel ViewModel => this.DataContext as TextWindowViewModel;

        public TextWindow(string text, string title)
        {
            // The view model comes from the DataContext the markup sets, so text and title can
            // only be assigned after this call.
            this.InitializeComponent();

            ViewModel.Text = text;
            ViewModel.Title = title;
        }
    }
}
