namespace Daldevel.Launcher.Views
{
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using Daldevel.Launcher.Managers;
    using Daldevel.Launcher.Sessions;

    /// <summary>
    /// The sessions open in the main window, one tab each; a tab and its view go when its session
    /// closes.
    /// </summary>
    public class SessionsView : UserControl
    {
        private readonly TabControl tabControl = new TabControl();

        public SessionsView()
        {
            Content = tabControl;
        }

        public Task AddSessionAsync(InternalSession session)
        {
            return LauncherApp.Current.Get<ThreadManager>().InvokeOnMainThreadAsync(() =>
            {
                var closeButton = new Button { Content = "x", Margin = new Thickness(5, 0, 0, 0), Padding = new Thickness(4, 0, 4, 0) };
                closeButton.Click += (sender, e) => session.Close();

                var header = new StackPanel { Orientation = Orientation.Horizontal };
                header.Children.Add(new TextBlock { Text = session.DisplayName });
                header.Children.Add(closeButton);

                var tab = new TabItem { Header = header, Content = new SessionView(session) };
                session.OnStateChanged += (s, state) =>
                {
                    if (state == SessionState.Closed)
                    {
                        LauncherApp.Current.Get<ThreadManager>().InvokeOnMainThreadAsync(() =>
                        {
                            tabControl.Items.Remove(tab);
                            // The session's view lets go of its hooks and controls with the session.
                            ((tab.Content as SessionView)?.Content as System.IDisposable)?.Dispose();
                        });
                    }
                };

                tabControl.Items.Add(tab);
                tabControl.SelectedItem = tab;
                // Laid out now, so the session's view has its size before the session initializes.
                tabControl.UpdateLayout();
            });
        }
    }
}
