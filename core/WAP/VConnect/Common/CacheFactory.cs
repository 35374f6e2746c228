using System;
using System.Linq;
using System.Runtime.Caching;
using SelbeLix.WAP.VConnect.Common.Cache;

namespace SelbeLix.WAP.VConnect.Common
{
    /// <summary>
    /// The tenant API's caches of lists it reads from the platforms (TenantController.ResourceGroupsAndAzure): the
    /// project's InMemoryCache under keys prefixed with the item type's name.
    /// </summary>
    public static class CacheFactory
    {
        public static TenantCache<T> GetTenantCache<T>() where T : class
        {
            return new TenantCache<T>();
        }
    }

    public class TenantCache<T> : InMemoryCache<T> where T : class
    {
        private static readonly string Prefix = "TenantCache:" + typeof(T).FullName + ":";

        /// <summary>The item stored under the key; else the value, stored for ten minutes.</summary>
        public T GetOrAdd(string key, T value)
        {
            var item = GetItem(Prefix + key);
            if (item != null) return item;
            AddItem(Prefix + key, value);
            return value;
        }

        public void Add(string key, T value, TimeSpan lifetime)
        {
            new InMemoryCache<T>(lifetime).AddItem(Prefix + key, value);
        }

        /// <summary>Removes this cache's items only.</summary>
        public void Clear()
        {
            foreach (var key in MemoryCache.Default.Select(x => x.Key).Where(k => k.StartsWith(Prefix)).ToList())
                RemoveItem(key);
        }
    }
}
