/*
 * Carries edits to an existing template: its id, name, template JSON and parameter JSON, each as a
 * plain string.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates
{
    public class ResourceTemplateEditInput
    {
        public long ResourceTemplateId { get; set; }

        public string Name { get; set; }

        public string ResourceTemplateJson { get; set; }

        public string TemplateParametersJson { get; set; }
    }
}
