using System.Threading.Tasks;
using System.Windows;
using Daldevel.Launcher.Api;
using Daldevel.Launcher.Managers;
using Daldevel.Launcher.Sources;

namespace Daldevel.Launcher.Windows
{
    /// <summary>
    /// Searches the entries of the current web source by name and opens the chosen one as a
    /// session.
    /// </summary>
    public partial class QuickLaunchWindow : BaseWindow
    {
        public QuickLaunchWindow()
        {
            InitializeComponent();
            searchTextBox.Focus();
        }

        private static IQuickLaunchWebSource WebSource => (IQuickLaunchWebSource)LauncherApp.Current.Get<WebSourceManager>().CurrentWebSource;

        /// <summary>
        /// The search runs off the UI thread: the web source's requests wait on their answers.
        /// </summary>
        private async void Search_Click(object sender, RoutedEventArgs e)
        {
            var text = searchTextBox.Text;
            var source = WebSource;
            var result = await Task.Run(() => source.MultiRepoSearch(text));
            entriesListView.ItemsSource = result?.Entries;
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            if (entriesListView.SelectedItem is QuickLaunchEntry entry)
            {
                LauncherApp.Current.OpenSessionAsync(new[] { WebSource.CreateQuickLaunchArgument(entry.Id) });
                Close();
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
