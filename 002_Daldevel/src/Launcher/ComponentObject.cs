using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.Launcher
{
    /// <summary>
    /// An object that carries extra parts added at run time, such as the logo of a web source,
    /// found again by their type.
    /// </summary>
    public abstract class ComponentObject
    {
        private readonly List<object> components = new List<object>();

        public void AddComponent<T>(T component)
        {
            lock (components)
            {
                components.Add(component);
            }
        }

        /// <summary>
        /// The last component added that is a T, or null.
        /// </summary>
        public T GetComponent<T>() where T : class
        {
            lock (components)
            {
                return components.OfType<T>().LastOrDefault();
            }
        }
    }
}
