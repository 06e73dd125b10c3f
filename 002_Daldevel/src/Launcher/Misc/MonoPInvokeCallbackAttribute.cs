using System;

namespace Daldevel.Launcher.Misc
{
    /// <summary>
    /// Marks a static method that native code calls back through a delegate of the given type.
    /// It only tells an ahead-of-time compiler (Mono) to keep a native entry for the method; the
    /// desktop runtime ignores it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type)
        {
            Type = type;
        }

        public Type Type { get; }
    }
}
