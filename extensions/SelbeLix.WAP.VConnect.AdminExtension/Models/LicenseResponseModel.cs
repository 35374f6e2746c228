/*
 * Pairs a trial license response from the API client with a portal URL in one model; the
 * parameterless constructor leaves both null until they are set.
 */
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.License;

namespace SelbeLix.WAP.VConnect.AdminExtension.Models
{
    public class LicenseResponseModel
    {
        /// <summary>
        /// License Info
        /// </summary>
        public TrialLicenseResponse LicenseInfo { get; set; }

        /// <summary>
        /// Portal URL
        /// </summary>
        public string PortalURL { get; set; }

        public LicenseResponseModel() { }

        public LicenseResponseModel(TrialLicenseResponse licenseInfo, string portalUrl)
        {
            LicenseInfo = licenseInfo;
            PortalURL = portalUrl;
        }
    }
}
