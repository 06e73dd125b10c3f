using System;

namespace Daldevel.Launcher.Themes
{
    /// <summary>
    /// A named theme and the action that applies it.
    /// </summary>
    public class Theme
    {
        public Theme(string name, Action applyThemeAction)
        {
            Name = name;
            ApplyThemeAction = applyThemeAction;
        }

        public string Name { get; }
        public Action ApplyThemeAction { get; }
    }
}
