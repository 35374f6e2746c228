/*
 * Gives entities a set of extra string name/value pairs, stored as one JSON text column,
 * CustomPropertiesString. Each single-property read deserializes the whole dictionary and searches
 * it; each write also serializes the dictionary back, and both run under a per-instance lock.
 * Get<TK,T> builds a new T from the entity's mapped columns and then from these extra pairs.
 */
using SelbeLix.Infra.Operations.Common;
using SelbeLix.Operations.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace SelbeLix.Payment.Persistence.Sql.Data
{
    public abstract class DataWithCustomPropertiesBase
    {
        public string CustomPropertiesString { get; set; }

        public virtual Dictionary<string, string> GetCustomProperties()
        {

            // Null or empty text yields a fresh empty dictionary, so callers can add to the result
            // without a null check.
            if (!string.IsNullOrEmpty(CustomPropertiesString))
            {
                return JsonConvert.DeserializeObject<Dictionary<string, string>>(CustomPropertiesString);
            }
            

            return new Dictionary<string, string>();
        }

        public virtual void SetCustomProperties(Dictionary<string, string> ep)
        {
            // A null argument leaves the stored JSON unchanged rather than clearing it.
            if (ep != null)
            {
                CustomPropertiesString = JsonConvert.SerializeObject(ep);
            }
        }

        private readonly object _epLock = new object();

        public virtual string GetCustomProperty(string name)
        {
            lock (_epLock)
            {
                var ep = GetCustomProperties();

                // The deserialized dictionary compares keys case-sensitively, so this lookup scans
                // the keys ignoring case: with {"Color":"red"} stored, asking for "color" returns
                // "red".
                var epKey =
                    ep.Keys.FirstOrDefault(
                        k => k.Equals(name, StringComparison.OrdinalIgnoreCase));

                if (epKey != null)
                {
                    return ep[epKey];
                }

                return null;
            }
        }

        public virtual void SetCustomProperty(string name, string value)
        {
            lock (_epLock)
            {
                var ep = GetCustomProperties();

                var epKey =
                    ep.Keys.FirstOrDefault(
                        k => k.Equals(name, StringComparison.OrdinalIgnoreCase));

                // Writing "COLOR" when a "Color" key exists replaces the value under the original
                // spelling instead of adding a second entry.
                if (epKey != null)
                {
                    ep[epKey] = value;
                }
                else
                {
                    ep.Add(name, value);
                }

                SetCustomProperties(ep);
            }
        }

        public T Get<TK, T>() 
            where TK : DataWithCustomPropertiesBase
            where T : class, new()
        {
            var value = new T();
            // The cast throws InvalidCastException if this instance is not a TK.
            DataMapper.Map((TK)this,value);
            DataMapper.FillProperties(
                                    value,
                                    GetCustomProperties());
            return value;
        }
    }
}
