namespace SelbeLix.WAP.Billing.Common.WHMCS.Utilities
{
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Null-tolerant JToken helpers, so a missing part of an API response becomes null or a default
    /// instead of an exception.
    /// </summary>
    public static class JsonExtensions
    {
        /// <summary>
        /// ToString method that handles null references.
        /// </summary>
        /// <param name="jtoken">A json token.</param>
        /// <returns>A string representation of the json token.</returns>
        public static string ToStringSafe(this JToken jtoken)
        {
            if (jtoken == null)
            {
                return null;
            }

            return jtoken.ToString();
        }

        /// <summary>
        /// Selects a sub token safely, rather than throwing exceptions.
        /// </summary>
        /// <param name="jtoken">A json token.</param>
        /// <param name="propertyNames">The property names.</param>
        /// <returns>The sub token if found, otherwise, null.</returns>
        public static JToken PropertyLookupSafe(this JToken jtoken, params string[] propertyNames)
        {
            if (jtoken == null)
            {
                return null;
            }

            // Each name is a JSON path step; the first missing step makes the whole lookup null.
            foreach (var propertyName in propertyNames)
            {
                // errorWhenNoMatch false makes a missing path return null instead of throwing.
                jtoken = jtoken.SelectToken(propertyName, false);
                if (jtoken == null)
                {
                    return null;
                }
            }

            return jtoken;
        }

        /// <summary>
        /// Converts a json token into an object of any type.
        /// </summary>
        /// <typeparam name="T">The type of the object to return.</typeparam>
        /// <param name="jtoken">The json token.</param>
        /// <returns>The deserialized object from the token.</returns>
        /// <remarks>
        /// This method will handle null references.
        /// </remarks>
        public static T ToObjectSafe<T>(this JToken jtoken)
        {
            if (jtoken == null)
            {
                // For value types this is the type's default, so a missing int reads as 0.
                return default(T);
            }

            return jtoken.ToObject<T>();
        }

        /// <summary>
        /// Return the first element of a non-null token as a token.
        /// </summary>
        /// <param name="jtoken">The json token.</param>
        /// <returns>The first element of the token, or null if none is found.</returns>
        public static JToken FirstSafe(this JToken jtoken)
        {
            if (jtoken == null)
            {
                return null;
            }

            // For an array this is the first element; for an object it is the first property, not
            // its value.
            return jtoken.First;
        }
    }
}
