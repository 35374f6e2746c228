using System;

namespace SelbeLix.Infra.Common
{
    /// <summary>
    /// The infra name of the WAP common Utils (its static helpers are reached through this name).
    /// </summary>
    public class Utils : SelbeLix.WAP.Common.Utils
    {
        /// <summary>
        /// Resolves a type name, assembly-qualified or not: first through Type.GetType, then in the
        /// loaded assemblies, those whose name ends with assemblyNameEndsWith first.
        /// </summary>
        public new static Type GetTypeFromName(string typeName, Type assignableFromType = null, string assemblyNameEndsWith = null)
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
