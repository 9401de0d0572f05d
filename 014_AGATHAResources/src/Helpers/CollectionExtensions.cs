using System.Collections.Generic;

namespace AGATHA_Resources.Helpers
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// The index of the first item equal to item, or -1.
        /// </summary>
        public static int IndexOf<T>(this IReadOnlyList<T> list, T item)
        {
            var comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < list.Count; i++)
            {
                if (comparer.Equals(list[i], item)) return i;
            }
            return -1;
        }

        /// <summary>
        /// The value stored under key; a new value is stored first when there is none.
        /// </summary>
        public static TValue GetOrCreate<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
            where TValue : new()
        {
            if (!dictionary.TryGetValue(key, out var value))
            {
                value = new TValue();
                dictionary[key] = value;
            }
            return value;
        }
    }
}
