/*
 * Base for entities that keep a free-form set of string properties as one JSON object in
 * CustomPropertiesString, optionally protected with DataProtector under a purpose string. Every
 * read deserializes the whole string into a new dictionary, and every write reserializes it, so
 * changing one property rewrites the full text. Lookups by name ignore case.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    public abstract class DataWithCustomPropertiesBase
    {
        #region Private fields

        /// <summary>
        /// The lock belongs to each instance, so it serializes read-modify-write cycles on a single
        /// object only.
        /// </summary>
        private readonly object _epLock = new object();

        #endregion

        public string CustomPropertiesString
        {
            get; set;
        }

        public virtual Dictionary<string, string> GetCustomProperties()
        {
            // A null or empty string yields an empty dictionary. This overload never unprotects,
            // so it can only read unencrypted text.
            if (!string.IsNullOrEmpty(CustomPropertiesString))
            {
                return JsonConvert.DeserializeObject<Dictionary<string, string>>(CustomPropertiesString);
            }
            return new Dictionary<string, string>();
        }

        public virtual Dictionary<string, string> GetCustomProperties(bool isEncrypted, string protectPurpose = null)
        {
            if (string.IsNullOrEmpty(CustomPropertiesString))
                return new Dictionary<string, string>();

            string propertiesString = CustomPropertiesString;

            if (isEncrypted)
                propertiesString = DataProtector.Unprotect(CustomPropertiesString, protectPurpose);

            return JsonConvert.DeserializeObject<Dictionary<string, string>>(propertiesString);
        }

        public virtual void SetCustomProperties(Dictionary<string, string> ep, bool isEncrypted = false, string protectPurpose = null)
        {
            if (ep == null) return;

            var serialized = JsonConvert.SerializeObject(ep);

            // A null dictionary returns early and leaves the stored text untouched. An empty
            // dictionary stores "{}".
            CustomPropertiesString = (isEncrypted) ? DataProtector.Protect(serialized, protectPurpose) : serialized;
        }

        public virtual string GetCustomProperty(string name)
        {
            lock (_epLock)
            {
                var ep = GetCustomProperties();

                // Matches keys ignoring case, so a request for "Size" finds a stored "size".
                var key = ep.Keys.FirstOrDefault(k => k.Equals(name, StringComparison.OrdinalIgnoreCase));
                if (key != null)
                {
                    return ep[key];
                }
                else
                {
                    return null;
                }
            }
        }

        public virtual void SetCustomProperty(string name, string value, bool isEncrypted = false, string protectPurpose = null)
        {
            lock (_epLock)
            {
                var ep = GetCustomProperties(isEncrypted, protectPurpose);

                var key = ep.Keys.FirstOrDefault(k => k.Equals(name, StringComparison.OrdinalIgnoreCase));
                // An existing key keeps its stored casing and takes the new value. Otherwise the
                // name is added as given.
                if (key != null)
                {
                    ep[key] = value;
                }
                else
                {
                    ep.Add(name, value);
                }

                // The whole dictionary is reserialized and, when isEncrypted is true, protected
                // again under the same purpose.
                SetCustomProperties(ep, isEncrypted, protectPurpose);
            }
        }

        public virtual void SerializeAndSetCustomProperty<T>(string name, T value, bool isEncrypted = false, string protectPurpose = null)
        {
            // The value is stored as JSON text, so the string a is kept with its quotes as "\"a\""
            // and the number 5 is kept as "5".
            var newValue = JsonConvert.SerializeObject(value);

            SetCustomProperty(name, newValue, isEncrypted, protectPurpose);
        }

        public T Get<TK, T>()
                        where TK : DataWithCustomPropertiesBase
                        where T : class, new()
        {
            var response = new T();
            // Casting this to TK throws if the instance is not a TK. The mapped fields are set
            // first, and then the custom properties are filled into T.
            DataMapper.Map((TK)this, response);
            DataMapper.FillProperties(response, GetCustomProperties());

            return response;
        }
    }
}
