using System;
using System.Linq;
using System.Runtime.Remoting;
using System.Threading.Tasks;
using System.Windows;
using Daldevel.Launcher.DependencyServices;
using Daldevel.Launcher.Managers;

namespace Daldevel.Launcher
{
    public partial class App : Application
    {
        public static new App Current => (App)Application.Current;

        /// <summary>
        /// The window the user works in, else the main window: the owner of new dialogs.
        /// </summary>
        public Window ActiveWindow => Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? base.MainWindow;

        public Task ShowMainWindowAsync()
        {
            return LauncherApp.Current.Get<UIManager>().ShowMainWindowAsync();
        }

        /// <summary>
        /// Builds every service, hands the arguments to the running instance if there is one,
        /// else starts the application and, once it runs, the launcher's start sequence.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            var dependencyService = new DependencyService();
            new CascadingDependencyServiceTypeRegistrer(dependencyService, new AttributeDependencyServiceTypeProvider(new AppDomainDependencyServiceAssemblyProvider())).RegisterServices();

            var singleInstanceManager = dependencyService.Get<WindowsSingleInstanceManager>();
            try
            {
                singleInstanceManager.StartProxy();
            }
            catch (RemotingException)
            {
                // Another instance serves the channel: it gets the arguments and this one ends.
                if (args.Length > 0)
                {
                    singleInstanceManager.CommunicatorOpenSession(args);
                }
                else
                {
                    singleInstanceManager.CommunicatorShowMainWindow();
                }

                return 0;
            }

            var launcherApp = dependencyService.Get<LauncherApp>() ?? throw new InvalidOperationException("The launcher could not be built: a service it needs is missing.");

            var app = new App();
            app.InitializeComponent();
            app.Startup += async (sender, e) => await launcherApp.StartAsync(args);
            return app.Run();
        }
    }
}
