using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.Operations.Common
{
    public static class CollectionExtensions
    {
        /// <summary>True when the sequence is there and holds at least one item.</summary>
        public static bool AnyAndNotNull<T>(this IEnumerable<T> items)
        {
            return items != null && items.Any();
        }

        /// <summary>The value under the key, or defaultValue when the key is not there.</summary>
        public static TValue TryGetValue<TKey, TValue>(this IDictionary<TKey, TValue> items, TKey key, TValue defaultValue)
        {
            TValue value;
            return items.TryGetValue(key, out value) ? value : defaultValue;
        }
    }
}
