/*
 * States whether a named permission is allowed.
 */
namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class SubscriptionPermissionQuotaIn
    {
        public string PermissionName { get; set; }

        public bool IsAllowed { get; set; }
    }
}
