/*
 * Implements the string-keyed cache over the process-wide default MemoryCache. Each added item
 * gets an absolute expiry counted from the moment it is added.
 */
using System;
using System.Linq;
using System.Runtime.Caching;

namespace SelbeLix.WAP.VConnect.Common.Cache
{
    public class InMemoryCache<T> : ICache<T> where T : class
    {
        /// <summary>
        /// Every instance, whatever its T, shares MemoryCache.Default, so keys must stay unique
        /// across all of them.
        /// </summary>
        private static ObjectCache Cache => MemoryCache.Default;

        private TimeSpan ExpiryTimeSpan { get; set; }

        public InMemoryCache()
        {
            // The default lifetime is ten minutes from insertion.
            ExpiryTimeSpan = TimeSpan.FromMinutes(10);
        }

        public InMemoryCache(TimeSpan expiryTimeSpan)
        {
            ExpiryTimeSpan = expiryTimeSpan;
        }

        public void AddItem(string key, T item)
        {
            var policy = new CacheItemPolicy
            {
                AbsoluteExpiration = DateTimeOffset.UtcNow.Add(ExpiryTimeSpan)
            };
            Cache.Set(key, item, policy);
        }

        public bool Contains(string key)
        {
            return Cache.Contains(key);
        }

        public T GetItem(string key)
        {
            // The cast throws InvalidCastException if the key holds an object of another type.
            return !Contains(key) ? null : (T)Cache[key];
        }

        public bool RemoveItem(string key)
        {
            if (!Contains(key)) return false;
            Cache.Remove(key);
            return true;
        }

        public void ClearAll()
        {
            // Removes every key in the shared default cache, including keys added by other
            // instances or types.
            Cache.Select(x => x.Key).ToList().ForEach(k => Cache.Remove(k));
        }
    }
}
