/*
 * Tells whether an array is null or has no elements.
 */
using System;

namespace Daldevel.Launcher.Utilities
{
    public static class ArrayUtils
    {
        public static bool IsNullOrEmpty(Array array)
        {
            return array == null || array.Length == 0;
        }
    }
}
