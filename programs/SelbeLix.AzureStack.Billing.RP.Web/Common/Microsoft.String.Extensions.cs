namespace SelbeLix.AzureStack.Billing.RP.Web.Common
{
    /// <summary>
    /// Enumeration of usage metered resource type for azure stack quota.
    /// </summary>
    public enum UsageMeteredResourceType
    {
        /// <summary>
        /// Default value, so an uninitialized field reads as None rather than a real meter kind.
        /// </summary>
        None,
        UsageTotalProvisionedSpace,
        UsageTotalConsumedSpace,
    }
}
