/*
 * Holds four settable, unvalidated strings for subscription, resource group, resource type and
 * default location; any of them may be null.
 */
namespace SelbeLix.WAP.VConnect.TenantExtension.Models
{
    public class AzureResourceFilterCallContext
    {
        public string SubscriptionId { get; set; }

        public string ResourceGroup { get; set; }

        public string ResourceType { get; set; }

        public string DefaultLocation { get; set; }
    }
}
