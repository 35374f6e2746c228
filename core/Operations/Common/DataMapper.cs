/*
 * Copies values between objects by matching property names through reflection, reads an object's
 * properties into a JsonParameters set, and fills properties back from a string dictionary.
 * FillProperties passes each entry through GetValue, which tries enum, bool, Convert.ChangeType
 * and then JsonObject.GetObject in turn. All members are static and share no state.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Reflection;

namespace SelbeLix.Operations.Common
{
    public class DataMapper
    {
        public DataMapper()
        {
        }

        public static K Map<T, K>(T source) where K : class, new()
        {
            // A null source gives default(K), which is null because K is constrained to a class.
            if (source == null) return default(K);
            K destOb = new K();
            Map<T, K>(source, destOb);
            return destOb;
        }

        public static void Map<T, K>(T source, K destObj) where K : class, new()
        {
            Type sourceType = typeof(T);
            Type dest = typeof(K);

            var srcprops = (from p in sourceType.GetPublicProperties()
                            where (p.CanRead)
                            select p);
            // Names match case-sensitively, and destination properties with no source counterpart
            // keep their current values.
            foreach (var prop in dest.GetPublicProperties().Where(p => p.CanWrite).ToList())
            {
                var item = srcprops.FirstOrDefault(p => p.Name == prop.Name);
                if (item != null)
                {
                    var value = item.GetValue(source);
                    // Only a non-nullable DateTime source is checked. An unset value such as
                    // DeploymentInfo.CompletedTime arrives as DateTime.MinValue and is replaced by
                    // SqlDateTime.MinValue, the lowest value the SQL datetime type stores.
                    if (item.PropertyType == typeof(DateTime) && ((DateTime)value) == DateTime.MinValue)
                    {
                        prop.SetValue(destObj, SqlDateTime.MinValue.Value);
                    }
                    else
                    {
                        prop.SetValue(destObj, value);
                    }
                }
            }
        }

        public static JsonParameters GetInputProperties(object destObj, Type excludePropsDefinedInType)
        {
            // Only read/write public instance properties of the given type become exclusions, so
            // passing a base type leaves just the properties the object adds on top of it.
            var props = excludePropsDefinedInType.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where((p) => p.CanRead && p.CanWrite)
                .Select((p) => p.Name);
            return GetInputProperties(destObj, props.ToArray());
        }

        public static JsonParameters GetInputProperties(object destObj, params string[] excludedProps)
        {
            Type sourceType = destObj.GetType();
            var destProps = new JsonParameters();
            foreach (var p in sourceType.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where((p) => p.CanRead && p.CanWrite))
            {
                // Exclusions ignore case, so excluding "status" drops Status. With no names given,
                // every read/write property is copied.
                if (!excludedProps.Contains(p.Name, StringComparer.OrdinalIgnoreCase))
                {
                    destProps.Add(p.Name, p.GetValue(destObj));
                }
            }
            return destProps;
        }

        public static void FillProperties(object destObj, IDictionary<string, string> inputParameters)
        {
            Type sourceType = destObj.GetType();
            foreach (var p in sourceType.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where((p) => p.CanRead && p.CanWrite))
            {
                var val = GetValue(p.Name, p.PropertyType, inputParameters);
                // A null from GetValue leaves the property untouched, so missing keys, non-enum
                // empty text and text that no step could convert keep the existing value.
                if (val != null)
                {
                    p.SetValue(destObj, val);
                }
            }
        }

        private static object GetValue(string p, Type t, IDictionary<string, string> inputParameters)
        {
            string val = null;

            // Looks up the property name as given, then its lower-case form, so a key
            // "deploymentname" still fills DeploymentName.
            if (inputParameters.ContainsKey(p))
            {
                val = inputParameters[p];
            }
            else if (inputParameters.ContainsKey(p.ToLower()))
            {
                val = inputParameters[p.ToLower()];
            }

            if (val == null) return null;
            // Enum.Parse here is case-sensitive and not inside a try, so an unknown or empty name
            // throws out of FillProperties.
            if (t.IsEnum) return Enum.Parse(t, val);
            if (t == typeof(bool))
            {
                try
                {
                    bool output;
                    if (bool.TryParse(val, out output))
                    {
                        return output;
                    }
                    else if (!string.IsNullOrEmpty(val))
                    {
                        // Text that TryParse rejects becomes true only when it is exactly "1"; "0"
                        // or "yes" both give false.
                        return val == "1";
                    }
                }
                catch { }
            }
            if (string.IsNullOrEmpty(val)) return null;
            object converted = null;
            try
            {
                // Handles IConvertible targets, e.g. "42" to int gives 42. Any exception is
                // swallowed and the JsonObject.GetObject fallback is tried next.
                converted = Convert.ChangeType(val, t);
            }
            catch
            {
            }

            if (converted != null) return converted;

            try
            {
                return JsonObject.GetObject(val, t);
            }
            catch
            {
            }

            return null;
        }
    }
}
