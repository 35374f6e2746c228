using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.Api.License
{
    /// <summary>The licensed features the tenant's shared folders and prompts are checked against.</summary>
    public static class LicenseConstants
    {
        public const string VCLic_IsilonEntitlement = SelbeLix.WAP.Common.VConnect.Constants.Features.FileStorageManager;
        public const string VCLic_ApiAccessEntitlement = VConnectConstants.RequestManagementServiceFeature;
    }
}
