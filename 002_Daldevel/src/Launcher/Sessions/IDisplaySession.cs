/*
 * A session with several displays: Displays lists them, SelectedDisplayIndex picks one by its
 * index in that array, and the events report either a new list or a single changed display.
 */
namespace Daldevel.Launcher.Sessions
{
    public delegate void DisplaysChangedEventHandler(IDisplaySession session, SessionDisplay[] displays);

    public delegate void DisplayChangedEventHandler(IDisplaySession session, SessionDisplay display);

    public interface IDisplaySession
    {
        event DisplaysChangedEventHandler OnDisplaysChanged;
        event DisplayChangedEventHandler OnDisplayChanged;

        int SelectedDisplayIndex { get; set; }
        SessionDisplay[] Displays { get; }
    }
}
