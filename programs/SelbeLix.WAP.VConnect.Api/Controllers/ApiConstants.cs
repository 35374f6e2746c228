namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    /// <summary>
    /// Quota setting names that WapQuotaController checks in a plan; they are the keys
    /// SubscriptionQuotaUpdater stores (Cores, StorageGB, TotalNetworksQuota).
    /// </summary>
    internal static class DatabaseConstants
    {
        public const string CoresQuota = "Cores";
        public const string StorageQuota = "StorageGB";
        public const string VNetQuota = "TotalNetworksQuota";
    }

    /// <summary>
    /// The HttpContext item that may carry the calling tenant's id (WapQuotaController).
    /// </summary>
    internal static class VConnectConstant
    {
        public const string CurrentTenantId = "CurrentTenantId";
    }
}
