using System;

namespace SelbeLix.Infra.Common
{
    public static class Utils
    {
        /// <summary>
        /// Resolves a type name, assembly-qualified or not: first through Type.GetType, then in the
        /// loaded assemblies, those whose name ends with assemblyNameEndsWith first.
        /// </summary>
        public static Type GetTypeFromName(string typeName, Type assignableFromType = null, string assemblyNameEndsWith = null)
        {
            var type = Type.GetType(typeName, false);
            if (type != null)
            {
                return type;
            }

            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var onlyMatchingNames in new[] { true, false })
            {
                foreach (var assembly in assemblies)
                {
                    bool nameMatches = string.IsNullOrEmpty(assemblyNameEndsWith) || assembly.GetName().Name.EndsWith(assemblyNameEndsWith, StringComparison.OrdinalIgnoreCase);
                    if (nameMatches != onlyMatchingNames)
                    {
                        continue;
                    }

                    type = assembly.GetType(typeName, false, true);
                    if (type != null && (assignableFromType == null || assignableFromType.IsAssignableFrom(type)))
                    {
                        return type;
                    }
                }
            }

            return null;
        }
    }
}
