// Stand-in for Strathweb CacheOutput's cache store (WebApi.OutputCache.Core.Cache): an in-memory cache.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;

namespace WebApi.OutputCache.Core.Cache
{
    public interface IApiOutputCache
    {
        IEnumerable<string> AllKeys { get; }
        void RemoveStartsWith(string key);
        T Get<T>(string key) where T : class;
        object Get(string key);
        void Remove(string key);
        bool Contains(string key);
        void Add(string key, object o, DateTimeOffset expiration, string dependsOnKey = null);
    }

    public class MemoryCacheDefault : IApiOutputCache
    {
        private readonly MemoryCache cache = new MemoryCache("WebApi.OutputCache");

        public IEnumerable<string> AllKeys => cache.Select(e => e.Key).ToList();

        public void RemoveStartsWith(string key)
        {
            foreach (var k in AllKeys.Where(k => k.StartsWith(key, StringComparison.Ordinal)))
                cache.Remove(k);
        }

        public T Get<T>(string key) where T : class => cache.Get(key) as T;

        public object Get(string key) => cache.Get(key);

        public void Remove(string key) => cache.Remove(key);

        public bool Contains(string key) => cache.Contains(key);

        /// <summary>
        /// Entries are keyed under their base key (dependsOnKey), so RemoveStartsWith of it drops them. The base key
        /// is kept as an entry too, until the newest of its entries expires, so that Contains(baseKey) tells whether
        /// anything is cached under it.
        /// </summary>
        public void Add(string key, object o, DateTimeOffset expiration, string dependsOnKey = null)
        {
            if (!string.IsNullOrEmpty(dependsOnKey))
                cache.Set(dependsOnKey, dependsOnKey, new CacheItemPolicy { AbsoluteExpiration = expiration });
            cache.Set(key, o, new CacheItemPolicy { AbsoluteExpiration = expiration });
        }
    }
}
