/*
 * Adds a parameterless Invalidate that marks the renderer's whole area, from origin to Width by
 * Height.
 */
using Daldevel.Wayk.Native;
using Daldevel.Wayk.Net;

namespace Daldevel.Launcher.Rendering
{
    public static class IRendererExtensions
    {
        public static void Invalidate(this IRenderer renderer)
        {
            renderer.Invalidate(0, 0, renderer.Width, renderer.Height);
        }
    }
}
