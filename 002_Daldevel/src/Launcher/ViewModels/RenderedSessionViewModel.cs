/*
 * Holds four bindable values: the two zoom factors and the width and height the image is shown at.
 * Each setter goes through SetValue, so views bound to these properties are told when they change.
 * Nothing here ties the scale to the size.
 */
using Daldevel.Launcher.Wpf;

namespace Daldevel.Launcher.ViewModels
{
    /// <summary>
    /// The zoom of a rendered session and the size its image is shown at.
    /// </summary>
    public class RenderedSessionViewModel : ObservableObject
    {
        private float scaleX;
        private float scaleY;
        private double imageRendererWidth;
        private double imageRendererHeight;

        public float ScaleX
        {
            get => scaleX;
            set => SetValue(ref scaleX, value);
        }

        public float ScaleY
        {
            get => scaleY;
            set => SetValue(ref scaleY, value);
        }

        public double ImageRendererWidth
        {
            get => imageRendererWidth;
            set => SetValue(ref imageRendererWidth, value);
        }

        public double ImageRendererHeight
        {
            get => imageRendererHeight;
            set => SetValue(ref imageRendererHeight, value);
        }
    }
}
