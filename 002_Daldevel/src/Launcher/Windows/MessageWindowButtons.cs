/*
 * Dialog button flags. Combinations are bitwise ORs: OkCancel is 1 | 8 = 9, and YesNoCancel is 2 |
 * 4 | 8 = 14.
 */
using System;

namespace Daldevel.Launcher.Windows
{
    [Flags]
    public enum MessageWindowButtons
    {
        None = 0,
        Ok = 1,
        Yes = 2,
        No = 4,
        Cancel = 8,
        OkCancel = Ok | Cancel,
        YesNo = Yes | No,
        YesNoCancel = Yes | No | Cancel,
    }
}
