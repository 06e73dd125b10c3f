namespace Daldevel.Launcher
{
    public partial class App
    {
        /// <summary>
        /// The launcher's main window, which hosts the sessions.
        /// </summary>
        public new Windows.MainWindow MainWindow
        {
            get => (Windows.MainWindow)base.MainWindow;
            set => base.MainWindow = value;
        }
    }
}
