/*
 * A session that raises OnCursorChanged with a SessionCursor when its cursor changes.
 */
namespace Daldevel.Launcher.Sessions
{
    public delegate void CursorChangedEventHandler(ICursorSession session, SessionCursor cursor);

    public interface ICursorSession
    {
        event CursorChangedEventHandler OnCursorChanged;
    }
}
