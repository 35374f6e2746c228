/*
 * Outbound portal summary of a CSP account: the admin user id plus counts of customer profiles,
 * subscriptions and users. The parameterless constructor leaves the admin null and the counts at
 * zero. The other constructor sets all four fields from its arguments.
 */
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(CspOverviewEssentialsOut),
    "BillingExtension.DataModels")]
    public class CspOverviewEssentialsOut
    {
        public string AccountAdmin { get; set; }
        public int CspCustomerProfilesCount { get; set; }
        public int CspSubscriptionsCount { get; set; }
        public int CspUsersCount { get; set; }
        public CspOverviewEssentialsOut() { }
        public CspOverviewEssentialsOut(string userId, int customerProfilesCount, int subscriptionsCount, int usersCount)
        {
            this.AccountAdmin = userId;
            this.CspCustomerProfilesCount = customerProfilesCount;
            this.CspSubscriptionsCount = subscriptionsCount;
            this.CspUsersCount = usersCount;
        }
    }
}
