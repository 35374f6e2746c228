/*
 * Holds the tenant-side path pieces: a controller URL format with three placeholders, and fixed
 * segment names for individual tenant areas. The constructor picks the format by access mode and
 * fills the segment names once.
 */
namespace SelbeLix.WAP.Billing.ApiClient.Tenant
{
    public class TenantRequestUrls
    {
        public string ServiceName { get; set; }

        public string RegisteredPath { get; set; }

        public string TenantControllerUrlFormat { get; set; }

        //urls to access tenant operations
        public string TenantOverviewPath { get; set; }

        public string TenantInvoicesPath { get; set; }

        public string TenantPricingCatalogPath { get; set; }

        public string TenantMeteredPricingPath { get; set; }

        public string TenantUserProfilePath { get; set; }

        public string TenantPaymentsPath { get; set; }

        public string TenantCspPath { get; set; }
        public string TenantUserCreditsPath { get; set; }

        public string TenantDailyTenantCostReportPath { get; set; }


        public TenantRequestUrls(string serviceName, string registeredPath, bool isDirectAccess)
        {
            ServiceName = serviceName;
            RegisteredPath = registeredPath;

            // Direct access uses a fixed "subscriptions" prefix. Otherwise RegisteredPath is baked
            // into the format at this moment, e.g. "billing" gives "{0}/billing/{1}/{2}", so later
            // changes to RegisteredPath do not update it.
            if (isDirectAccess) TenantControllerUrlFormat = "subscriptions/{0}/{1}/{2}";
            else TenantControllerUrlFormat = "{0}/" + RegisteredPath + "/{1}/{2}";

            // Segment names are constants, the same regardless of access mode.
            TenantOverviewPath = "UsageOverview";
            TenantInvoicesPath = "Invoices";
            TenantPricingCatalogPath = "PricingCatalog";
            TenantUserProfilePath = "UserProfile";
            TenantPaymentsPath = "Payments";
            TenantCspPath = "TenantCsp";
            TenantUserCreditsPath = "UserCredits";
            TenantDailyTenantCostReportPath = "DailyTenantCostReport";
        }
    }
}
