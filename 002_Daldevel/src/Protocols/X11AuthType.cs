/*
 * Lists X11 authentication kinds, with None at zero as the default value.
 */
namespace Daldevel.Protocols
{
    public enum X11AuthType
    {
        None = 0,
        Mit = 1,
        Xdm = 2,
        Xauth = 3,
    }
}
