namespace SelbeLix.WAP.Billing.Common.Contracts
{
    /// <summary>
    /// Whether a setting or credit applies to a user or to a subscription.
    /// </summary>
    public enum ScopeTypeEnum
    {
        None,
        User = 100,
        Subscription = 200
    }
}
