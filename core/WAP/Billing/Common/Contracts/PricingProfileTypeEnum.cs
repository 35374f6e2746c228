namespace SelbeLix.WAP.Billing.Common.Contracts
{
    /// <summary>
    /// Source of a pricing profile; UserDefined is zero, so it is the default.
    /// </summary>
    public enum PricingProfileTypeEnum
    {
        UserDefined,
        System=100,

        // Names the billing persistence and jobs use.
        BasePricingProfile = 200,
        ScalableCloud = 300,
        // The CSP Azure rate-card profile the general tasks job creates.
        CSPUsage = 400
    }
}
