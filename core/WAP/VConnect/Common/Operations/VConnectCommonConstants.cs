namespace SelbeLix.WAP.VConnect.Common.Operations
{
    /// <summary>
    /// Names of the built-in operations providers, as the operation templates name them.
    /// </summary>
    public static class VConnectCommonConstants
    {
        public const string OperationsProviderVConnect = "VConnectOperationsProvider";
        public const string OperationsProviderWapWebsite = "WapWebsitesOperationsProvider";
        public const string OperationsProviderWapAzure = "AzureOperationsProvider";
    }

    /// <summary>
    /// Names of the platform operations providers, as the operation templates name them.
    /// </summary>
    public static class CommonPlatformConstants
    {
        public const string OperationsProviderSpfVmCloud = "SpfVmCloudOperationsProvider";
    }
}
