/*
 * Names a permission for a subscription, with its SubscriptionPermission value and category.
 */
namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class SubscriptionPermissionIn
    {
        public string SubscriptionId { get; set; }

        public string PermissionName { get; set; }

        public SubscriptionPermission Permission { get; set; }

        public string Category { get; set; }
    }
}
