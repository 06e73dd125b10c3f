using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Daldevel.Launcher.Helpers
{
    public static class TypeHelper
    {
        /// <summary>
        /// Gets the concrete types deriving from T, in the assemblies loaded now, that match the
        /// predicate. Types that cannot be loaded are skipped.
        /// </summary>
        public static IEnumerable<Type> GetTypes<T>(Func<Type, bool> predicate)
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(GetLoadableTypes)
                .Where(t => Matches<T>(t, predicate))
                .ToArray();
        }

        /// <summary>
        /// A type whose base or fields cannot be loaded (for example WPF types where WPF is
        /// missing) fails only when it is tested here, and then does not match.
        /// </summary>
        private static bool Matches<T>(Type type, Func<Type, bool> predicate)
        {
            try
            {
                return !type.IsAbstract && typeof(T).IsAssignableFrom(type) && predicate(type);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Builds the type with the constructor, public or not, that takes the arguments. Returns
        /// false when no such constructor exists or it throws.
        /// </summary>
        public static bool TryCreateInstance(Type type, out object instance, params object[] args)
        {
            try
            {
                instance = Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
            }
            catch
            {
                instance = null;
            }

            return instance != null;
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
            catch
            {
                return Enumerable.Empty<Type>();
            }
        }
    }
}
