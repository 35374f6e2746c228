namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    /// <summary>
    /// What a resource command applies to.
    /// </summary>
    public enum ResourceCommandScope
    {
        VM = 0,
        Resource = 1,
    }

    /// <summary>
    /// Where a resource command came from; rows stored before the column existed read as User.
    /// </summary>
    public enum ResourceCommandSource
    {
        User = 0,
        System = 1,
        Import = 2,
    }

    /// <summary>
    /// A subscription's permission for one operation.
    /// </summary>
    public enum SubscriptionPermission
    {
        Inherit = 0,
        Allowed = 1,
        Denied = 2,
        Visible = 3,
        Hide = 4,
        ReadOnly = 5,
    }
}
