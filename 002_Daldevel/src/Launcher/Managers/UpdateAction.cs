/*
 * Update prompt choices, numbered implicitly 0, 1 and 2 in declaration order.
 */
namespace Daldevel.Launcher.Managers
{
    public enum UpdateAction
    {
        RemindMeLater,
        SkipThisVersion,
        Download
    }
}
