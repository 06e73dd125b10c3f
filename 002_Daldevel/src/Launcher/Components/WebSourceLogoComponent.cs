using System.Windows.Media;

namespace Daldevel.Launcher.Components
{
    /// <summary>
    /// The logo of a web source, added to it as a component for the windows that show the source.
    /// </summary>
    public class WebSourceLogoComponent
    {
        public WebSourceLogoComponent(ImageSource imageSource)
        {
            ImageSource = imageSource;
        }

        public ImageSource ImageSource { get; }
    }
}
