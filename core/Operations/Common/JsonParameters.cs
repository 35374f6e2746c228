namespace SelbeLix.Operations.Common
{
    using System;
    using System.Collections.Generic;

    using Newtonsoft.Json;

    /// <summary>
    ///     Exposes parameters which can be used pass parameters to operations.
    /// </summary>
    /// <example>
    ///     JsonParameters jp = new JsonParameters();
    ///     jp["MyParamName"] = "MyParamValue";
    ///     var env0 = jp.ToString();
    /// </example>
    public class JsonParameters : Dictionary<string, string>
    {
        /// <summary>Initializes a new instance of the <see cref="JsonParameters"/> class.</summary>
        public JsonParameters()
            : base(StringComparer.InvariantCultureIgnoreCase)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="JsonParameters"/> class.</summary>
        /// <param name="jsonData">The json data.</param>
        public JsonParameters(string jsonData)
            : this()
        {
            // A null string gives an empty collection; an empty or whitespace string deserializes
            // to null and makes the loop throw.
            if (jsonData != null)
            {
                var tempDictionary = JsonConvert.DeserializeObject<JsonParameters>(jsonData);
                foreach (var v in tempDictionary)
                {
                    // Goes through the object overload, which lowercases each key, so keys that
                    // differ only by case throw on duplicates.
                    Add(v.Key, v.Value);
                }
            }
        }

        /// <summary>Initializes a new instance of the <see cref="JsonParameters"/> class.</summary>
        /// <param name="jsonParams">The json params.</param>
        public JsonParameters(JsonParameters jsonParams)
            : this()
        {
            if (jsonParams != null)
            {
                foreach (var v in jsonParams)
                {
                    Add(v.Key, v.Value);
                }
            }
        }

        /// <summary>Initializes a new instance of the <see cref="JsonParameters"/> class.</summary>
        /// <param name="parameters">The parameters.</param>
        public JsonParameters(Dictionary<string, object> parameters)
            : this()
        {
            foreach (var p in parameters)
            {
                // Each value becomes its JSON text, so a string value arrives quoted and a null
                // value arrives as an empty string.
                Add(p.Key, new JsonObject(p.Value).ToString());
            }
        }

        /// <summary>Initializes a new instance of the <see cref="JsonParameters"/> class.</summary>
        /// <param name="parameters">The parameters.</param>
        public JsonParameters(Dictionary<string, string> parameters)
            : this()
        {
            foreach (var p in parameters)
            {
                // Calls the string Add of the base class, so keys keep their casing here, unlike
                // the other constructors.
                Add(p.Key, p.Value);
            }
        }

        /// <summary>
        ///     Bracket operator to get and set parameters. Uses the Parameters property internally.
        /// </summary>
        /// <example>
        ///     JsonParameters jp = new JsonParameters();
        ///     bool isPresent = jp.ContainsKey("Something");
        /// </example>
        /// <param name="key">
        ///     The key. Do not pass in null
        /// </param>
        /// <returns>Value associated with key</returns>
        public new string this[string key]
        {
            get
            {
                // Lowering is redundant with the case-insensitive comparer, but it means a key set
                // through here is stored in lower case.
                return base[key.ToLower()];
            }

            set
            {
                // Overwrites an existing entry instead of throwing, unlike Add.
                base[key.ToLower()] = value;
            }
        }

        /// <summary>
        ///     Checks to see if the parameter is present.
        /// </summary>
        /// <example>
        ///     bool isPresent = jp.ContainsKey("Something");
        /// </example>
        /// <param name="key">
        ///     The key. Do not pass in null
        /// </param>
        /// <returns>true if the value is present, false otherwise</returns>
        public bool ContainsKey(string key)
        {
            // This hides the base member rather than overriding it, so a call through a Dictionary
            // reference skips the lowering.
            return base.ContainsKey(key.ToLower());
        }

        /// <summary>
        /// Add or update a name-value pair to the collection.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value</param>
        public void AddOrUpdate(string name, string value)
        {
            // The comparer ignores case, so an existing key is found and updated in place whatever
            // its stored casing.
            if (base.ContainsKey(name))
            {
                base[name] = value;
            }
            else
            {
                // New keys are stored lower case, matching the indexer and Add.
                base.Add(name.ToLower(), value);
            }
        }

        /// <summary>
        /// The add.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        public void Add(string name, object value)
        {
            // Strings are kept raw; only other values are serialized, so the string "5" and the
            // number 5 end up stored identically.
            if (value is string castString)
            {
                base.Add(name.ToLower(), castString);
            }
            else if (value is JsonObject jo)
            {
                // An existing JsonObject is not serialized a second time.
                base.Add(name.ToLower(), jo.ToString());
            }
            else
            {
                // Throws ArgumentException when the key is already present, ignoring case.
                base.Add(name.ToLower(), new JsonObject(value).ToString());
            }
        }

        /// <summary>Returns a <see cref="System.String"/> that represents this instance.</summary>
        /// <returns>A <see cref="System.String"/> that represents this instance.</returns>
        public override string ToString()
        {
            // Serializes as a flat JSON object of string pairs, which the string constructor reads
            // back.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        ///     Returns a hash code for this <see cref="JsonParameters" /> instance.
        /// </summary>
        /// <returns>A hash code for this <see cref="JsonParameters" /> instance, suitable for use in hashing algorithms and data structures like a hash table. </returns>
        /// <filterpriority>2</filterpriority>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// One shared, mutable instance: anything added through Empty is seen by every other
        /// caller.
        /// </summary>
        private static JsonParameters _empty = new JsonParameters();

        /// <summary>Gets the empty.</summary>
        /// <value>The empty.</value>
        public static JsonParameters Empty
        {
            get
            {
                return _empty;
            }
        }
    }
}
