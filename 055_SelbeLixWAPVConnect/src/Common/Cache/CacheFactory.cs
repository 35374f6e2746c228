using System;
using System.Linq;
using System.Runtime.Caching;

namespace SelbeLix.WAP.VConnect.Common
{
    /// <summary>
    /// The tenant API's caches of lists it reads from the platforms (TenantController.10), kept in
    /// MemoryCache.Default under the item type's name.
    /// </summary>
    public static class CacheFactory
    {
        public static TenantCache<T> GetTenantCache<T>() where T : class
        {
            return new TenantCache<T>();
        }
    }

    public class TenantCache<T> where T : class
    {
        private static readonly string Prefix = "TenantCache:" + typeof(T).FullName + ":";
        private static ObjectCache Cache => MemoryCache.Default;

        /// <summary>The item stored under the key; else the value, stored for ten minutes.</summary>
        public T GetOrAdd(string key, T value)
        {
            return (T)Cache.AddOrGetExisting(Prefix + key, value, DateTimeOffset.UtcNow.AddMinutes(10)) ?? value;
        }

        public void Add(string key, T value, TimeSpan lifetime)
        {
            Cache.Set(Prefix + key, value, DateTimeOffset.UtcNow.Add(lifetime));
        }

        /// <summary>Removes this cache's items only.</summary>
        public void Clear()
        {
            foreach (var key in Cache.Select(x => x.Key).Where(k => k.StartsWith(Prefix)).ToList())
                Cache.Remove(key);
        }
    }
}
