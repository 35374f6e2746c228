/*
 * Builds a typed object from a PowerShell PSObject. It creates the target type and copies each
 * public instance property whose name exactly matches a PSObject property. The property's type
 * picks the conversion: string lists are split from text, other generic lists and nested PSObjects
 * recurse back into Get, and hashtables are rebuilt by GetHashtable. Dates, enums and remaining
 * types are parsed or converted. Properties with no matching source or a null value keep the
 * default the constructor set.
 */
using System;
using System.Collections;
using System.Linq;
using System.Management.Automation;
using System.Reflection;
using System.Collections.Generic;

namespace SelbeLix.Infra.Common.PowerShell
{
    /// <summary>
    ///     Utility class that knows how to convert a PSObject to a real C# object.
    /// </summary>
    internal static class PSObjectParser
    {
        /// <summary>
        ///     Converts a PSObject instance to an instance of the target output type.
        /// </summary>
        /// <param name="type">The target output type to convert the PSObject into.</param>
        /// <param name="obj">The PSObject instance to convert.</param>
        /// <returns>The converted PSObject instance.</returns>
        public static Object Get(Type type, PSObject obj)
        {
            return InternalGet(type, obj);
        }

        private static Object InternalGet(Type type, PSObject obj)
        {
            // Activator.CreateInstance needs a public parameterless constructor on type; without
            // one it throws before any property is read.
            var instance = Activator.CreateInstance(type);
            var typeProps = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);

            // Branch order matters: List<string> is tested before the general List<T> case, and
            // the nested-PSObject case runs only for types no earlier branch claimed.
            foreach (var property in typeProps)
            {
                if (property.PropertyType == typeof(List<string>))
                {
                    var propPsObj = obj.Properties.FirstOrDefault(p => p.Name == property.Name);
                    if (propPsObj == null || propPsObj.Value == null)
                        continue;

                    // The value's text form is split on commas and spaces with empty pieces
                    // dropped, e.g. "a, b c" gives a, b and c.
                    var propValue = propPsObj.Value.ToString().Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);

                    property.SetValue(instance, new List<string>(propValue));
                }
                else if (property.PropertyType.IsGenericType &&
                         property.PropertyType.FullName.StartsWith("System.Collections.Generic.List"))
                {
                    var propPsObj = obj.Properties.FirstOrDefault(p => p.Name == property.Name);
                    if (propPsObj == null || propPsObj.Value == null)
                        continue;

                    // If the value is not a PSObject, the cast yields null and GetList returns an
                    // empty list.
                    var list = GetList(property.PropertyType, propPsObj.Value as PSObject);
                    property.SetValue(instance, list);
                }
                else if (property.PropertyType.FullName == "System.Collections.Hashtable" &&
                    (
                        obj.Properties.FirstOrDefault(p => p.Name == property.Name)?.TypeNameOfValue ==
                            "System.Collections.Hashtable" ||
                        obj.Properties.FirstOrDefault(p => p.Name == property.Name)?.Value?.GetType() ==
                            typeof(PSPrimitiveDictionary) ||
                        obj.Properties.FirstOrDefault(p => p.Name == property.Name)?.Value?.GetType() ==
                            typeof(Hashtable)
                    )
                   )
                {
                    var propPsObj = obj.Properties.FirstOrDefault(p => p.Name == property.Name);
                    if (propPsObj == null || propPsObj.Value == null)
                        continue;

                    // PSPrimitiveDictionary derives from Hashtable, so the as-cast keeps it;
                    // GetHashtable copies it into a plain Hashtable.
                    property.SetValue(instance, GetHashtable(propPsObj.Value as Hashtable));
                }
                else if (property.PropertyType == typeof(DateTime) || property.PropertyType == typeof(DateTime?))
                {
                    var propPsObj = obj.Properties.FirstOrDefault(p => p.Name == property.Name);
                    if (propPsObj == null || propPsObj.Value == null)
                        continue;

                    DateTime result;
                    // Parsing uses the current culture. Text that does not parse leaves the
                    // property at its default instead of failing.
                    if (DateTime.TryParse(propPsObj.Value.ToString(), out result))
                    {
                        property.SetValue(instance, result);
                    }
                }
                else if (property.PropertyType == typeof(string))
                {
                    var propPsObj = obj.Properties.FirstOrDefault(p => p.Name == property.Name);
                    if (propPsObj == null || propPsObj.Value == null)
                        continue;

                    property.SetValue(instance, propPsObj.Value.ToString());
                }
                else if (property.PropertyType.IsEnum)
                {
                    var propPsObj = obj.Properties.FirstOrDefault(p => p.Name == property.Name);
                    if (propPsObj == null || propPsObj.Value == null)
                        continue;

                    try
                    {
                        // Names match case-insensitively, e.g. "running" fits a member named
                        // Running. A non-string value becomes null here, so Enum.Parse throws and
                        // the empty catch leaves the property at its default.
                        var value = Enum.Parse(property.PropertyType, propPsObj.Value as string, true);
                        property.SetValue(instance, value);
                    }
                    catch
                    {
                    }
                }
                else if (!property.PropertyType.IsPrimitive &&
                         obj.Properties.FirstOrDefault(p => p.Name == property.Name)?.Value?.GetType() ==
                         typeof(PSObject))
                {
                    var psObj = obj.Properties.FirstOrDefault(p => p.Name == property.Name);
                    if (psObj == null || psObj.Value == null)
                        continue;

                    // A PSObject wrapping a Hashtable is copied as a hashtable; any other wrapped
                    // object is converted recursively into the property's own type.
                    var isPsHash = (((PSObject) psObj.Value).BaseObject).GetType() == typeof(Hashtable);
                    if (isPsHash)
                    {
                        property.SetValue(instance, GetHashtable(((PSObject) psObj.Value).BaseObject as Hashtable));
                    }
                    else
                    {
                        property.SetValue(instance, Get(property.PropertyType, (PSObject) psObj.Value));
                    }
                }
                else
                {
                    var propPsObj = obj.Properties.FirstOrDefault(p => p.Name == property.Name);
                    if (propPsObj == null || propPsObj.Value == null)
                        continue;

                    try
                    {
                        // ChangeType handles IConvertible values, e.g. a long 5 into an int
                        // property. Values it cannot convert are ignored and the property keeps
                        // its default.
                        var value = Convert.ChangeType(propPsObj.Value, property.PropertyType);
                        property.SetValue(instance, value);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return instance;
        }

        private static object GetHashtable(Hashtable propPsObj)
        {
            var hashtable = new Hashtable();

            // Each value is expected to be a non-null PSObject. Its BaseObject decides between
            // recursing into a nested Hashtable and a plain copy.
            foreach (var key in propPsObj.Keys)
            {
                var propValue = propPsObj[key];

                var baseObjIsHash = (((PSObject) propValue)?.BaseObject).GetType() == typeof(Hashtable);

                if (baseObjIsHash)
                {
                    hashtable.Add(key, GetHashtable(((PSObject) propValue)?.BaseObject as Hashtable));
                }
                else
                {
                    // Converting a base object to its own runtime type returns that value, so
                    // non-hashtable entries are stored unwrapped from their PSObject.
                    hashtable.Add(key, Convert.ChangeType(
                        ((PSObject) propValue)?.BaseObject,
                        ((PSObject) propValue)?.BaseObject.GetType()));
                }
            }

            return hashtable;
        }

        private static object GetList(Type gt, PSObject propPsObj)
        {
            var list = Activator.CreateInstance(gt);

            if (propPsObj == null)
                return list;

            var propPsObjValues = propPsObj.BaseObject as ArrayList;
            // Only values whose type names include Deserialized.System.Object[] are filled,
            // reading the base object as an ArrayList of PSObjects. Any other shape returns the
            // empty list.
            if (propPsObj.TypeNames.Contains("Deserialized.System.Object[]"))
            {
                foreach (var psObject in propPsObjValues)
                {
                    // Each element is converted to the list's single generic argument and added
                    // through the Add method found by reflection.
                    var propValue = Get(gt.GetGenericArguments()[0], (PSObject) psObject);
                    gt.GetMethod("Add").Invoke(list, new[] {propValue});
                }
            }

            return list;
        }
    }
}
