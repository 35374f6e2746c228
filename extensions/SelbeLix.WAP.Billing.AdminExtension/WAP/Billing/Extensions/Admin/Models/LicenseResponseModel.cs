/*
 * Pairs trial license information with a portal URL; the parameterless constructor leaves both
 * null, and the other sets both as given.
 */
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.License;
using SelbeLix.WAP.Billing.Common.License;

namespace SelbeLix.WAP.Billing.Extensions.Admin.Models
{
    public class LicenseResponseModel
    {
        public TrialLicenseResponse LicenseInfo { get; set; }

        public string PortalURL { get; set; }

        public LicenseResponseModel()
        {
        }

        public LicenseResponseModel(TrialLicenseResponse licenseInfo, string portalUrl)
        {
            LicenseInfo = licenseInfo;
            PortalURL = portalUrl;
        }
    }
}
