/*
 * Declares the callback type that receives updated clipboard text.
 */
namespace Daldevel.Launcher.Utilities
{
    public delegate void ClipboardTextUpdateEventHandler(string text);
}
