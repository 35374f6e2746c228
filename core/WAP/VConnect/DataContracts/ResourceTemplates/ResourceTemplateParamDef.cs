/*
 * Describes a template's parameters: its id, name, description and type, with the parameter
 * definitions in two forms, a ParamDef and a ParametersList.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates
{
    public class ResourceTemplateParamDef
    {
        public long ResourceTemplateId { get; set; }

        public string ResourceTemplateName { get; set; }

        public string Description { get; set; }

        public ResourceTemplateType TemplateType { get; set; }

        public ParamDef Params { get; set; }

        public ParametersList TemplateParameters { get; set; }
    }
}
