/*
 * Bit-flag mouse buttons that combine with |; for example, Left | Right is 3.
 */
using System;

namespace Daldevel.Launcher.Input
{
    [Flags]
    public enum MouseButtons
    {
        None = 0,
        Left = 1,
        Right = 2,
        Middle = 4
    }
}
