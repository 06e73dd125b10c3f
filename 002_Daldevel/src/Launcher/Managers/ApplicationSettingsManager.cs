using System.Threading.Tasks;
using Daldevel.Launcher.Misc;
using Daldevel.Launcher.Settings;

namespace Daldevel.Launcher.Managers
{
    /// <summary>
    /// Creates, loads and saves the application settings, and lists the open-source components.
    /// </summary>
    public abstract class ApplicationSettingsManager : Manager
    {
        private OpenSourceLicense[] openSourceItems;

        public ApplicationSettings Settings { get; set; }

        public OpenSourceLicense[] OpenSourceItems => this.openSourceItems ?? (this.openSourceItems = CreateOpenSourceItemList());

        /// <summary>
        /// Replaces the settings with the saved ones; false when they could not be read.
        /// </summary>
        public abstract bool LoadSettings();

        public abstract bool SaveSettings();

        protected abstract OpenSourceLicense[] CreateOpenSourceItemList();

        protected abstract ApplicationSettings CreateSettings();

        /// <summary>
        /// The settings are created here and not in a constructor: creating them may need
        /// LauncherApp.Current, which exists only once every service is built.
        /// </summary>
        protected override async Task PreInitializeCoreAsync()
        {
            await base.PreInitializeCoreAsync();

            Settings = CreateSettings();
            LoadSettings();
        }
    }
}
