/*
 * Describes one resource in a template by name and type string, with a property dictionary, tags,
 * and the names and types of the resources it depends on. The constructor creates all three
 * collections, so a new instance never starts with a null Properties, Tags or DependsOn.
 */
using SelbeLix.Operations.Common;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates
{
    public class ResourceDef
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public ResourceDefProperties Properties { get; set; }

        public List<ResourceTag> Tags { get; set; }

        public List<DependsOnResource> DependsOn { get; set; }

        public ResourceDef()
        {
            Tags = new List<ResourceTag>();
            Properties = new ResourceDefProperties();
            DependsOn = new List<DependsOnResource>();
        }

        /// <summary>
        /// String constants for Type; because they are plain constants, Type itself accepts any
        /// string.
        /// </summary>
        public static class ResourceTypes
        {
            public const string VirtualMachineRole = "VirtualMachineRole";
            public const string VirtualMachine = "VirtualMachine";
            public const string VirtualMachineCustomScriptExtension = "VirtualMachineCustomScriptExtension";
            public const string VirtualNetwork = "VirtualNetwork";
            public const string OperationTemplate = "OperationTemplate";
        }
    }

    public class DependsOnResource
    {
        public string Name { get; set; }

        public string Type { get; set; }
    }
}
