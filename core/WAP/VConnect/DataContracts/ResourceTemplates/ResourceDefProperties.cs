/*
 * Stores a resource's typed property objects in a case-insensitive dictionary keyed by the
 * camel-cased class name, so each property class has at most one entry. Get<T> creates and adds a
 * default instance when its key is missing, so callers can read or fill a property object without
 * adding it first. GetKnownTypes scans loaded assemblies for implementations of the property
 * interface.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates
{
    public class ResourceDefProperties : Dictionary<string, IResourceDefProperty>
    {
        /// <summary>
        /// Filled on the first GetKnownTypes call and reused after that, so assemblies loaded later
        /// are not included.
        /// </summary>
        private static Type[] _knownTypes;
        /// <summary>
        /// Finds every exported IResourceDefProperty type in loaded assemblies whose name starts
        /// with "selbelix", and caches the result on first call.
        /// </summary>
        public static IEnumerable<Type> GetKnownTypes()
        {
            return _knownTypes
                ?? (_knownTypes = AppDomain.CurrentDomain.GetAssemblies()
                        .Where(a => a.FullName.StartsWith("selbelix", StringComparison.OrdinalIgnoreCase))
                        .SelectMany(domainAssembly => domainAssembly.GetExportedTypes(), (domainAssembly, assemblyType) => new { domainAssembly, assemblyType })
                        .Where(a => typeof(IResourceDefProperty).IsAssignableFrom(a.assemblyType))
                        .Select(a => a.assemblyType)
                        .ToArray());
        }

        /// <summary>
        /// OrdinalIgnoreCase means a key looked up with different casing, such as
        /// "VirtualMachineProps" against "virtualMachineProps", finds the same entry.
        /// </summary>
        public ResourceDefProperties()
            : base(StringComparer.OrdinalIgnoreCase)
        {

        }

        /// <summary>
        /// Keys by runtime type name: an instance of a class named VirtualMachineProps goes under
        /// "virtualMachineProps". A second instance of the same class throws ArgumentException from
        /// Dictionary.Add.
        /// </summary>
        public void Add(IResourceDefProperty property)
        {
            var key = GetKey(property.GetType().Name);
            Add(key, property);
        }

        /// <summary>
        /// Builds the key from T's name, so it finds an entry only if it was added from an object
        /// whose runtime type is named like T. If an entry under that key holds another type, the
        /// as cast returns null. T needs a public parameterless constructor for
        /// Activator.CreateInstance.
        /// </summary>
        public T Get<T>() where T : class, IResourceDefProperty
        {
            var key = GetKey(typeof(T).Name);
            if (!ContainsKey(key))
            {
                var val = (IResourceDefProperty)Activator.CreateInstance(typeof(T));

                Add(val);
            }
            return this[key] as T;
        }

        private string GetKey(string name)
        {
            return CodeIdentifier.MakeCamel(name);
        }
    }
}
