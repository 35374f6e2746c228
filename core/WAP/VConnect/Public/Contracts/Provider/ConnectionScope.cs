namespace SelbeLix.WAP.VConnect.Public.Contracts.Provider
{
    /// <summary>
    /// Values are stored; the gap leaves room for more scopes.
    /// </summary>
    public enum ConnectionScope
    {
        /// <summary>Same within cloud environment</summary>
        GlobalShared = 0,
        /// <summary>Only for a tenant (A subscrition id)</summary>
        TenantSubscription = 200
    }
}
