using System.Collections.Generic;

namespace Daldevel.Launcher.Extensions
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Adds the value, or replaces the value already stored under the key.
        /// </summary>
        public static void AddOrSet<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            dictionary[key] = value;
        }

        /// <summary>
        /// Gets the value stored under the key, or the given default when the key is absent.
        /// </summary>
        public static TValue GetValueOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            return dictionary.TryGetValue(key, out var value) ? value : defaultValue;
        }
    }
}
