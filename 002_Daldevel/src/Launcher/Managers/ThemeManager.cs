/*
 * Keeps a name-keyed set of themes supplied by subclasses and applies the selected one by running
 * its ApplyThemeAction. The selection is stored as a theme name in the application settings. The
 * CurrentTheme getter looks that name up among the registered themes and falls back to
 * DefaultTheme, and initialization applies it again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Daldevel.Launcher.Extensions;
using Daldevel.Launcher.Themes;

namespace Daldevel.Launcher.Managers
{
    public abstract class ThemeManager : Manager
    {
        public delegate void ThemeChangedEventHandler(Theme theme);

        public event ThemeChangedEventHandler OnThemeChanged;

        private readonly Dictionary<string, Theme> themes = new Dictionary<string, Theme>();

        public abstract Theme DefaultTheme { get; }
        public Theme CurrentTheme
        {
            // Falls back to DefaultTheme when no name is stored or the stored name isn't
            // registered.
            get => applicationSettingsManager.Settings.Theme != null && themes.TryGetValue(applicationSettingsManager.Settings.Theme, out var theme) ? theme : DefaultTheme;
            set
            {
                SetTheme(value ?? DefaultTheme);
                // Setting null stores no name, so the getter then returns DefaultTheme. The event
                // gets the getter's result, which is DefaultTheme if the given theme's name isn't
                // registered.
                applicationSettingsManager.Settings.Theme = value?.Name;
                OnThemeChanged?.Invoke(CurrentTheme);
            }
        }

        public Theme[] Themes => themes.Values.ToArray();
        private readonly ApplicationSettingsManager applicationSettingsManager;

        internal ThemeManager(ApplicationSettingsManager applicationSettingsManager)
        {
            this.applicationSettingsManager = applicationSettingsManager;
        }

        protected override Task InitializeCoreAsync()
        {
            ReloadTheme();
            return base.InitializeCoreAsync();
        }

        internal void ReloadTheme()
        {
            SetTheme(CurrentTheme);
        }

        protected void AddThemes(params Theme[] themes)
        {
            foreach (var theme in themes)
                this.themes.AddOrSet(theme.Name, theme);
        }

        protected void RemoveThemes(params Theme[] themes)
        {
            foreach (var theme in themes)
                this.themes.Remove(theme.Name);
        }

        protected void SetTheme(Theme theme)
        {
            theme.ApplyThemeAction.Invoke();
        }
    }
}
