/*
 * Identifies a user's product instance under a named provider.
 */
namespace SelbeLix.WAP.Billing.Common.Contracts.API
{
    public class ClientProductInfo
    {
        public string UserId { get; set; }
        public string ProviderName { get; set; }
        public string ProductInstanceId { get; set; }
    }
}
