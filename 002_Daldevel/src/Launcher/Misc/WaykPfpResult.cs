/*
 * Holds two read-only strings, FriendlyName and FriendlyText, set once through the constructor.
 */
namespace Daldevel.Launcher.Misc
{
    public class WaykPfpResult
    {
        public WaykPfpResult(string friendlyName, string friendlyText)
        {
            FriendlyName = friendlyName;
            FriendlyText = friendlyText;
        }

        public string FriendlyName { get; }
        public string FriendlyText { get; }
    }
}
