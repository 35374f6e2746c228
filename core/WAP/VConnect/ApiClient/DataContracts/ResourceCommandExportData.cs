/*
 * Bundles a name with file contents as raw bytes, keyed by string.
 */
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class ResourceCommandExportData
    {
        public string Name { get; set; }

        public Dictionary<string, byte[]> FileContents { get; set; }

        public ResourceCommandExportData()
        {
            FileContents = new Dictionary<string, byte[]>();
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so FileContents is an empty dictionary
        /// rather than null.
        /// </summary>
        public ResourceCommandExportData(string name)
            : this()
        {
            Name = name;
        }
    }
}
