using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Daldevel.Launcher.Helpers
{
    public static class ImageHelper
    {
        /// <summary>
        /// Gets the image a logo address names. WPF draws no SVG by itself: the logos the launcher
        /// ships are PNG images, read as bitmaps.
        /// </summary>
        public static ImageSource GetSvgImageSource(Uri uri)
        {
            return new BitmapImage(uri);
        }
    }
}
