/*
 * Field names of a deployment request form; the first three are single words, while the last three
 * contain spaces and must be matched with the spaces included.
 */
namespace SelbeLix.WAP.Common
{
    public class RequestFormFieldsConstants
    {
        public const string DeploymentRequestId = "DeploymentRequestId";

        public const string SubscriptionId = "SubscriptionId";

        public const string ResourceGroup = "ResourceGroup";

        public const string ComputeInstances = "Compute Instances";

        public const string EstimatedTotalCost = "Estimated Total Cost";

        public const string TenantManagementPortal = "Tenant Management Portal";
    }
}
