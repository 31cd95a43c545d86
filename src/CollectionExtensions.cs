/*
 * Provides a dictionary lookup that tolerates absent keys, and a ForEach that runs an action on
 * every item in order.
 */
using System;
using System.Collections.Generic;

namespace VALNEVIK.Huxley.Utilities
{
    public static class CollectionExtensions
    {
        public static TValue GetValueElseDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            TValue value;
            // A missing key gives default(TValue), such as 0 for int, which looks the same as a
            // stored 0.
            return dictionary.TryGetValue(key, out value) ? value : default(TValue);
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
            {
                action(item);
            }
        }
    }
}
