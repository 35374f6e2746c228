/*
 * Defines template parameters as a name-keyed dictionary of definitions, each with a type, default
 * value, allowed values, configurable flag and description.
 */
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates
{
    public class ResourceTemplateParameters : Dictionary<string, ResourceTemplateParameterDef>
    {
        /// <summary>
        /// Keys compare ignoring case, so "vmSize" and "VMSIZE" name one parameter, and adding both
        /// throws.
        /// </summary>
        public ResourceTemplateParameters()
            : base(System.StringComparer.InvariantCultureIgnoreCase)
        {

        }
    }

    public class ResourceTemplateParameterDef
    {
        public string Type { get; set; }

        public string DefaultValue { get; set; }

        public List<string> AllowedValues { get; set; }

        public bool? IsConfigurable { get; set; }

        public ResourceTemplateParameterDefMetadata Metadata { get; set; }
    }

    public class ResourceTemplateParameterDefMetadata
    {
        public string Description { get; set; }
    }
}
