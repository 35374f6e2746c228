/*
 * Reflection helpers that read and write the public, writable instance properties of an
 * IResourceDefProperty. SetPropertyValue finds a property by name and assigns a value to it, or
 * else falls back to a matching entry from GetPropertyValues. GetResourceDefProperties flattens
 * the properties into ParamVal records, each with a name, a type label and a string value. A
 * nested IResourceDefProperty adds the entries from its own GetPropertyValues.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SelbeLix.Operations.Common;

namespace SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates
{
    public static class ResourceDefPropertyExtensions
    {
        public static void SetPropertyValue(
            this IResourceDefProperty destObj,
            string propertyName,
            object value)
        {
            // The name match ignores case, so "hostname" finds a property named HostName.
            var prop = destObj
                .GetType()
                .GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(p => p.CanWrite)
                .FirstOrDefault(dp => dp.Name.Equals(propertyName, System.StringComparison.OrdinalIgnoreCase));

            // A name that is no such property sets the parameter value of that name (a template's
            // settings keep their values as a list); a name that is neither is silently ignored.
            if (prop == null)
            {
                // Unlike the property lookup, this parameter match is case-sensitive, and it
                // stores the value's ToString text, with null staying null.
                var paramVal = destObj.GetPropertyValues()?.FirstOrDefault(p => p.Name == propertyName);
                if (paramVal != null)
                    paramVal.Value = value?.ToString();
                return;
            }

            // Only primitive, string, List<string>-compatible and IResourceDefProperty properties
            // are assigned, and any other type is left unchanged. The value is passed as it is, so
            // its runtime type must fit the property or SetValue throws.
            if (prop.PropertyType.IsPrimitive)
            {
                prop.SetValue(destObj, value);
            }
            else if (prop.PropertyType == typeof (string))
            {
                prop.SetValue(destObj, value);
            }
            else if (prop.PropertyType.IsAssignableFrom(typeof (List<string>)))
            {
                prop.SetValue(destObj, value);
            }
            else if (typeof (IResourceDefProperty).IsAssignableFrom(prop.PropertyType))
            {
                prop.SetValue(destObj, value);
            }
        }

        public static IEnumerable<ParamVal> GetResourceDefProperties(
            this IResourceDefProperty destObj,
            params string[] excludedProps)
        {
            var destType = destObj.GetType();
            var properties = new List<ParamVal>();

            foreach (var propInfo in destType.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(p => p.CanWrite))
            {
                // The getter runs before the exclusion check, so excluded properties are still
                // read.
                var propVal = propInfo.GetValue(destObj);
                var value = propVal != null ? propVal.ToString() : null;

                // Exclusion uses exact, case-sensitive property names.
                if (excludedProps.Contains(propInfo.Name))
                    continue;

                if (propInfo.PropertyType.IsPrimitive)
                {
                    // A bool is labelled "Boolean" and a char "String". Every other primitive,
                    // such as int or double, is labelled "Number".
                    var type = (propInfo.PropertyType == typeof(bool)
                        ? "Boolean"
                        : propInfo.PropertyType == typeof(char)
                            ? "String"
                            : "Number");

                    properties.Add(new ParamVal
                    {
                        Name = propInfo.Name,
                        Type = type,
                        Value = value
                    });
                }
                else if (propInfo.PropertyType == typeof (string))
                {
                    var type = "String";

                    // Names ending in Password or Key, in any case, such as AdminPassword or
                    // apiKey, are labelled SecureString.
                    if (propInfo.Name.EndsWith("Password", System.StringComparison.OrdinalIgnoreCase) ||
                        propInfo.Name.EndsWith("Key", System.StringComparison.OrdinalIgnoreCase))
                    {
                        type = "SecureString";
                    }

                    properties.Add(new ParamVal
                    {
                        Name = propInfo.Name,
                        Type = type,
                        Value = value
                    });
                }
                else if (typeof (IEnumerable<string>).IsAssignableFrom(propInfo.PropertyType))
                {
                    // A string collection becomes one comma-joined value: ["a","b"] gives "a,b",
                    // an empty collection gives "", and null stays null.
                    var stringVal = propVal != null ? string.Join(",", (IEnumerable<string>) propVal) : null;

                    properties.Add(new ParamVal
                    {
                        Name = propInfo.Name,
                        Type = "StringArray",
                        Value = stringVal
                    });
                }
                else if (typeof (IResourceDefProperty).IsAssignableFrom(propInfo.PropertyType))
                {
                    // A nested property adds its own entries inline rather than one entry for
                    // itself. It is read again here and must not be null.
                    var depProps =
                        ((IResourceDefProperty) propInfo.GetValue(destObj)).GetPropertyValues().ToList();

                    if (depProps.Any())
                        properties.AddRange(depProps);
                }
            }

            // Properties of any other type produce no entry.
            return properties;
        }
    }
}
