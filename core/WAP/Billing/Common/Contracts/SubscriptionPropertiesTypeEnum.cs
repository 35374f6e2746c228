namespace SelbeLix.WAP.Billing.Common.Contracts
{
    /// <summary>
    /// Category of a subscription property; Misc is zero, so it is the default.
    /// </summary>
    public enum SubscriptionPropertiesTypeEnum
    {
        Misc=0,
        Credits=10,

        // Names the billing persistence and jobs use.
        Admin = 20,
        Credit = Credits
    }
}
