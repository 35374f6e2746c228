/*
 * Maps a named, versioned assembly set to software products and finds which of those products
 * reference any assembly in a given list of full names, listing each product once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.WAP.VConnect.DataContracts.Discovery
{
    public class AssemblyDependencyMapping
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public List<DependentSoftware> Softwares { get; set; }

        public AssemblyDependencyMapping()
        {
            Softwares = new List<DependentSoftware>();
        }

        public List<DependentSoftware> GetDependentProducts(List<string> assemblyFullNameList)
        {
            // Pairs every input assembly name with every product and keeps a product whenever it
            // lists that assembly, so a product matching three assemblies appears three times
            // here; an empty input gives an empty result.
            var list = assemblyFullNameList.SelectMany(assembly => Softwares, (assembly, product) => new { assembly, product })
                .Where(a => a.product.HasReferenceAssembly(a.assembly)).Select(a => a.product);

            //remove duplicate entries

            List<DependentSoftware> tempList = new List<DependentSoftware>();

            foreach(var software in list)
            {
                // A product counts as a duplicate when both name and version match an earlier one
                // ignoring case, and the first one seen is the one kept.
                if(! tempList.Any(x => x.Name.Equals(software.Name, StringComparison.InvariantCultureIgnoreCase) &&
                    x.Version.Equals(software.Version,StringComparison.CurrentCultureIgnoreCase)))
                {
                    tempList.Add(software);
                }
            }

            return tempList;
        }
    }
}
