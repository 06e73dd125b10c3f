/*
 * Adds nothing to TerminalSettings but the Telnet kind.
 */
namespace Daldevel.Launcher.Api
{
    public class TelnetSettings : TerminalSettings
    {
        public TelnetSettings() : base(SessionType.Telnet)
        { }
    }
}
