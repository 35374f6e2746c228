using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.Api.License
{
    /// <summary>The licensed features service requests are checked against.</summary>
    public static class FeatureEditions
    {
        public const string StatusEnabled = VConnectConstants.ServiceRequestFeature;
        public const string WorkflowsSupportEnabled = VConnectConstants.RequestManagementServiceFeature;
    }
}
