/*
 * Holds a window's Title and Text as bindable properties. Each setter goes through SetValue, so a
 * bound view is told when either changes.
 */
using Daldevel.Launcher.Wpf;

namespace Daldevel.Launcher.ViewModels
{
    /// <summary>
    /// A text shown read-only under a title.
    /// </summary>
    public class TextWindowViewModel : ObservableObject
    {
        private string text;
        private string title;

        public string Text
        {
            get => text;
            set => SetValue(ref text, value);
        }

        public string Title
        {
            get => title;
            set => SetValue(ref title, value);
        }
    }
}
