using SelbeLix.WAP.VConnect.Platforms.Azure;

namespace SelbeLix.WAP.VConnect.Api.Service
{
    /// <summary>
    /// Tag names and message texts of the Azure network operations (AzureNetworksService).
    /// A network created here is tagged as managed by vConnect, as resource groups are.
    /// </summary>
    public static class AppConstants
    {
        public const string WAPSubscriptionIdTag = ArmHelper.RgwapTenantIdTagName;
        public const string TenantUserIdTag = ArmHelper.RgwapTenantUserTagName;
        public const string ManagedByTag = ArmHelper.RgwapCreatedByServiceTagName;
        public const string SelbeLixIdentifier = "VConnect";

        public const string CreateNetworkOpr = "create";
        public const string ModifyNetworkOpr = "modify";
        public const string CannotListNetworksErrorMsg = "Cannot list the {0} networks: {1}";
        public const string NetworkOperationStatusTxt = "Failed to {0} the network: {1}";
        public const string ReadableErrMsgTxt = "Error: {0}";
        public const string FailedToUpdateNetworkOpr = "Failed to {0} the network: {1}";
    }
}
