namespace Daldevel.Launcher.Rendering
{
    /// <summary>
    /// Carries the renderer's new width and height after a resize.
    /// </summary>
    public delegate void SessionRendererResizeEvent(SessionRenderer renderer, int width, int height);
}
