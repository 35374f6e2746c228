namespace SelbeLix.WAP.VConnect.Public.Contracts
{
    /// <summary>
    /// Scope of the paramspec.
    /// </summary>
    public enum SpecScopeType
    {
        /// <summary>
        /// No limitation and it is Default.
        /// </summary>
        Unrestricted,

        /// <summary>
        /// Only usable by admin requests.
        /// </summary>
        Admin = 100,

        /// <summary>
        /// Only usable by subscription level requests and tneant.
        /// </summary>
        TenantSubscription = 200
    }
}
