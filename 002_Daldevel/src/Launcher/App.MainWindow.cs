namespace Daldevel.Launcher
{
    public partial class App
    {
        /// <summary>
        /// The launcher's main window, which hosts the sessions; null until it is made (the
        /// application's first window may be another one).
        /// </summary>
        public new Windows.MainWindow MainWindow
        {
            get => base.MainWindow as Windows.MainWindow;
            set => base.MainWindow = value;
        }
    }
}
