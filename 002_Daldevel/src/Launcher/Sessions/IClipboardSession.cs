/*
 * A session that reports remote clipboard text through an event and accepts local text through
 * UpdateClipboardText.
 */
namespace Daldevel.Launcher.Sessions
{
    public delegate void ClipboardTextUpdateEventHandler(IClipboardSession session, string text);

    public interface IClipboardSession
    {
        event ClipboardTextUpdateEventHandler OnClipboardTextUpdate;

        void UpdateClipboardText(string text);
    }
}
