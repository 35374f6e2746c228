namespace SelbeLix.Operations.Common
{
    using System;
    using System.Runtime.CompilerServices;

    using Newtonsoft.Json;

    /// <summary>
    /// The type that can be saved in the operation versions table. And can be used by the bootstrapper tasks
    /// to perform Deployment or OperationActions.
    /// </summary>
    public class JsonObject
    {
        /// <summary>
        /// Contains the Json string.
        /// </summary>
        protected string _jsonString;

        /// <summary>
        /// Contains the _type hint.
        /// </summary>
        protected string _typeHint;

        /// <summary>
        /// Initializes a new instance of the <see cref="JsonObject" /> class.
        /// </summary>
        public JsonObject()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JsonObject" /> class.
        /// </summary>
        /// <param name="jsonString">The json string.</param>
        public JsonObject(string jsonString)
        {
            // The text is stored as given and never parsed here, so malformed JSON only fails
            // later in GetObject.
            _jsonString = jsonString;

            // An empty hint marks a value built from raw text, where no runtime type is known.
            _typeHint = string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JsonObject" /> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public JsonObject(Object data)
        {
            // With null data both fields stay null, and ToString then yields an empty string.
            if (data != null)
            {
                _jsonString = JsonConvert.SerializeObject(data);
                // Records the runtime type, not the declared one, so a derived class keeps its own
                // full name.
                _typeHint = data.GetType().FullName;
            }
        }

        /// <summary>
        ///     Generic Template method to Get the Object out of it.
        /// </summary>
        /// <typeparam name="T">The type of the object.</typeparam>
        /// <returns>The Object.</returns>
        public T GetObject<T>()
        {
            // Throws if the stored text was null, as happens after construction from null data or
            // with the parameterless constructor.
            return JsonConvert.DeserializeObject<T>(_jsonString);
        }

        /// <summary>
        /// Gets the type of the object.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="jsonString">The json string.</param>
        /// <returns></returns>
        public static T GetObject<T>(string jsonString)
        {
            return JsonConvert.DeserializeObject<T>(jsonString);
        }

        /// <summary>
        /// The specific version of the deserialization
        /// </summary>
        /// <param name="jsonString">The json string.</param>
        /// <param name="t">The type to deserialize.</param>
        /// <returns>An instance of the type t.</returns>
        public static object GetObject(string jsonString, Type t)
        {
            return JsonConvert.DeserializeObject(jsonString, t);
        }

        /// <summary>
        ///     Method to get the Json string of the object.
        /// </summary>
        /// <returns>String representation of the object.</returns>
        public override string ToString()
        {
            // Callers never receive null, even when nothing was ever stored.
            return _jsonString ?? string.Empty;
        }

        /// <summary>
        /// Returns a hash code for this string.
        /// </summary>
        /// <returns>
        /// A 32-bit signed integer hash code.
        /// </returns>
        public override int GetHashCode()
        {
            // An empty or null string falls back to identity hashing, so two such instances can be
            // equal by Equals yet hash differently.
            if (!string.IsNullOrEmpty(_jsonString))
            {
                return _jsonString.GetHashCode();
            }
            return base.GetHashCode();
        }

        /// <summary>
        ///     Overridden method that determines if the another instance of this type is "Equal" to this instance. We define
        ///     "equal" to be that the
        ///     types are assignable and the underlying Json string is the same.
        ///     <see cref="M:System.Object.Equals(System.Object)" />
        ///     .
        /// </summary>
        /// <param name="obj">The obj to compare with.</param>
        /// <returns>True if they are equal, false otherwise.</returns>
        public override bool Equals(object obj)
        {
            bool result = true;

            // Any subclass of JsonObject counts, so two different derived types with identical
            // text compare equal; the type hint plays no part.
            if (!(obj is JsonObject castObj))
            {
                return false;
            }

            // Plain ordinal comparison: the same data serialized with different whitespace or
            // property order is not equal.
            if (castObj._jsonString != _jsonString)
            {
                return false;
            }

            return result;
        }
    }
}
