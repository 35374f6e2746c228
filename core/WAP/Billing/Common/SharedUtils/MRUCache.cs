/*
 * Fixed-size cache from keys to value-type values, guarded by a lock on the instance. The priority
 * list orders keys from least to most recently touched, and both reads and writes move a key to
 * its end. When Capacity is positive and the cache is full, a write evicts priority[0]; with
 * capacity 2, setting A, setting B, reading A, then setting C removes B. A Capacity of zero or
 * less never evicts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.WAP.Billing.Common.SharedUtils
{
    public class MRUCache<K, T> where T : struct
    {
        private Dictionary<K, T> cache = new Dictionary<K, T>();
        private List<K> priority = new List<K>();

        public MRUCache()
        {
        }

        public MRUCache(int capacity)
            : this()
        {
            this.Capacity = capacity;
        }

        public T? this[K key]
        {
            get
            {
                lock (this)
                {
                    if (!cache.ContainsKey(key))
                        return default(T?);

                    priority.Remove(key);
                    priority.Add(key);

                    return cache[key];
                }
            }

            set
            {
                lock (this)
                {
                    if (this.Capacity > 0 && cache.Count == Capacity)
                    {
                        cache.Remove(priority[0]);
                        priority.RemoveAt(0);
                    }

                    // Assigning null throws here, because Value is read from an empty nullable.
                    cache[key] = value.Value;
                    priority.Remove(key);
                    priority.Add(key);

                    if (priority.Count != cache.Count)
                        throw new Exception("Capacity mismatch.");
                }
            }
        }

        public int Count
        {
            get { return cache.Count; }
        }

        public int Capacity
        {
            get;
            set;
        }

        public void Clear()
        {
            lock (this)
            {
                priority.Clear();
                cache.Clear();
            }
        }
    }
}
