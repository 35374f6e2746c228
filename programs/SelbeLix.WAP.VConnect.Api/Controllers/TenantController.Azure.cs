using SelbeLix.WAP.VConnect.Api.Data;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    // What the tenant's Azure files (TenantController.ResourceTemplateEditAndDeploy, .AzureAndTemplateAsync,
    // .AzureAndStorageUnits) call and no built file holds.
    public sealed partial class TenantController
    {
        // True when the Azure connection is scoped to this tenant's subscription alone (not shared with other tenants).
        private static bool IsAzureSubscriptionExclusiveToTenant(PlatformConnectionData platformConnection, string subscriptionId)
        {
            return platformConnection.IsExclusiveToTenant(subscriptionId);
        }
    }
}
