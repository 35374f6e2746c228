using System.Collections.Generic;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using ParamVal = SelbeLix.WAP.Common.ParamVal;

namespace SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates
{
    /// <summary>
    /// A resource template to add (isAdd) or edit (by Id), built from its resource roles.
    /// </summary>
    public class CreateResourceTemplateInput
    {
        public long Id { get; set; }
        public bool isAdd { get; set; }
        public string Name { get; set; }
        public List<ResourceRoleInput> ResourceRoles { get; set; }

        public CreateResourceTemplateInput()
        {
            ResourceRoles = new List<ResourceRoleInput>();
        }
    }

    /// <summary>
    /// One resource of a template being created: its name, type, the VM template it uses and the
    /// parameter values entered for it.
    /// </summary>
    public class ResourceRoleInput
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public int TemplateId { get; set; }
        public List<ParamVal> ParamValues { get; set; }
    }

    /// <summary>
    /// A resource template to deploy into a resource group, with the values of its parameters.
    /// </summary>
    public class DeployResourceTemplateInput
    {
        public long ResourceTemplateId { get; set; }
        public string ResourceGroupName { get; set; }
        public ParameterValues TemplateParamValues { get; set; }
        public string StorageAccountName { get; set; }
        public ParametersList TemplateParameters { get; set; }
        public bool RunAsynchronously { get; set; }
    }

    /// <summary>
    /// How a parameter value carries more than one part: "resourceGroup|tenantId" for the resource
    /// group of an ARM deployment.
    /// </summary>
    public static class ParamValue
    {
        public const string SplitokensWithIndex = "|";
    }

    /// <summary>
    /// The resource definitions of a template (JSON) and the parameter definition entered so far,
    /// from which the deployment's user parameters are worked out.
    /// </summary>
    public class ResourceTemplateParamsInput
    {
        public string ResourceTemplateParamsJson { get; set; }
        public ParamDef ParamDefInput { get; set; }
    }
}
