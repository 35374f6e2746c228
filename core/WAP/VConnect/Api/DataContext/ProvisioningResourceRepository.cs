namespace SelbeLix.WAP.VConnect.Api.DataContext
{
    /// <summary>
    /// The resource types a deployment row names (Deployments.ResourceType): a VM deployment names
    /// its VM config id, a resource-group deployment its resource group id, and the scope types the
    /// subscription or tenant as a whole.
    /// </summary>
    public static class ProvisioningResourceRepository
    {
        public const string ResourceTypeVirtualMachine = "VM";
        public const string ResourceTypeResourceGroup = "ResourceGroup";
        public const string ResourceTypeScopeSubscription = "Subscription";
        public const string ResourceTypeScopeTenant = "Tenant";
    }
}
