using System.Collections.Generic;
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.DataContracts.Azure
{
    /// <summary>
    /// An Azure resource: its name, type, resource group, location and tags.
    /// </summary>
    public class AzureResource
    {
        public string Name { get; set; }
        public string ResourceType { get; set; }
        public string ResourceGroup { get; set; }
        public string Location { get; set; }
        public IDictionary<string, string> Tags { get; set; }
    }

    /// <summary>
    /// An Azure resource to create.
    /// </summary>
    public class AzureResourceIn : AzureResource
    {
    }

    /// <summary>
    /// ARM resource types (provider namespace and type) an AzureResource's ResourceType holds.
    /// </summary>
    public static class AzureServiceType
    {
        public const string VirtualMachine = "Microsoft.Compute/virtualMachines";
    }

    /// <summary>
    /// Who controls an Azure resource.
    /// </summary>
    public enum ControllingType
    {
        Selt
    }

    /// <summary>
    /// An Azure resource as listed to (or named by) the tenant portal.
    /// </summary>
    public class AzureResourceOut : AzureResource
    {
        public string SubscriptionId { get; set; }
        public string Subscription_Id { get; set; }
        public int SubscriptionConnectionId { get; set; }
        public string ResourceName { get; set; }
        public ControllingType ControllingType { get; set; }
        public string Status { get; set; }
    }

    /// <summary>
    /// A stored ARM template offered for deployment: its name and resource template id.
    /// </summary>
    public class ArmTemplateBasicInfo
    {
        public string Name { get; set; }
        public long ResourceTemplateId { get; set; }
    }

    /// <summary>
    /// An ARM template to store: its name, JSON and parameter definition.
    /// </summary>
    public class ArmTemplateInput
    {
        public string Name { get; set; }
        public string TemplateJson { get; set; }
        public ParametersList TemplateParameters { get; set; }
    }

    /// <summary>
    /// A stored ARM template with its JSON and parameter definition.
    /// </summary>
    public class ArmTemplateOut : ArmTemplateBasicInfo
    {
        public string TemplateJson { get; set; }
        public ParametersList TemplateParameters { get; set; }
    }
}
