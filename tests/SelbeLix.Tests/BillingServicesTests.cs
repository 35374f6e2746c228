using SelbeLix.WAP.Billing.Common.License;
using SelbeLix.WAP.Common;
using Xunit;

namespace SelbeLix.Tests
{
    // Billing services (012, licence manager in 038): work behind the licence check.
    public class BillingServicesTests
    {
        [Fact]
        public void LicenceQuotaChecks_RefuseWithNoLicence()
        {
            BillingLicenseManager.Initialize();

            Assert.Null(BillingLicenseManager.GetProductFeatures());
            Assert.False(BillingLicenseManager.IsFeatureEnabled("Core"));
            Assert.Throws<SelbeLixOpError>(() => BillingLicenseManager.CheckAllSubscriptionsQuota(1));
            Assert.Throws<SelbeLixOpError>(() => BillingLicenseManager.CheckVacSubscriptionsQuota(1));
            Assert.Throws<SelbeLixOpError>(() => BillingLicenseManager.CheckPricingProfilesQuota(1));
            Assert.Throws<SelbeLixOpError>(() => BillingLicenseManager.CheckNotificationRulesQuota(1));
            // An activation the licensing server did not sign is not installed.
            Assert.Throws<SelbeLixOpError>(() => BillingLicenseManager.ReplaceActivationFile("{\"MachineId\":\"x\",\"Features\":\"{}\",\"Signature\":\"AA==\"}"));
        }
    }
}
