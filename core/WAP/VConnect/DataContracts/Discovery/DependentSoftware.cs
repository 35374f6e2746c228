/*
 * Describes a software product by name and version with the assembly full names it references.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.WAP.VConnect.DataContracts.Discovery
{
    public class DependentSoftware
    {
        public string Name { get; set; }
        public string Version { get; set; }

        public List<string> Assemblies { get; set; }

        public DependentSoftware()
        {
            Assemblies = new List<string>();
        }

        public bool HasReferenceAssembly(string assemblyFullName)
        {
            // Matches ignoring case under the invariant culture; an empty Assemblies list always
            // gives false.
            return Assemblies.Any(x => x.Equals(assemblyFullName, StringComparison.InvariantCultureIgnoreCase));
        }

    }
}
