/*
 * Counts for a dashboard: active users and subscriptions, VMs, databases and CSP licences.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class DashboardDataOut
    {
        public int ActiveUsersCount { get; set; }

        public int ActiveSubscriptionsCount { get; set; }

        public int VmCount { get; set; }

        public int DbCount { get; set; }

        public int CspLicenseCount { get; set; }
    }
}
