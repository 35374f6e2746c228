/*
 * Lists the public instance properties of a type, and for an interface also those of the
 * interfaces it extends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SelbeLix.Operations.Common
{
    public static class TypeExtensions
    {
        public static IEnumerable<PropertyInfo> GetPublicProperties(this Type type)
        {
            // Reflection on an interface type leaves out inherited interface members, so the type
            // and each of its base interfaces are queried.
            if (type.IsInterface)
            {
                return new[] { type }
                    .Concat(type.GetInterfaces())
                    .SelectMany(i => i.GetProperties(BindingFlags.Public | BindingFlags.Instance));
            }

            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
        }
    }
}
