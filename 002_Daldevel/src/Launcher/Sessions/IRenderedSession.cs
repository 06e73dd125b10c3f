/*
 * Declares a disconnection callback type and a session contract holding a settable IRenderer.
 */
using Daldevel.Launcher.Rendering;

namespace Daldevel.Launcher.Sessions
{
    public delegate void RenderedSessionDisconnectionEventHandler(DisconnectedEventArgs args);

    public interface IRenderedSession
	{
		IRenderer Renderer { get; set; }
	}
}
