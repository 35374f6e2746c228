namespace SelbeLix.WAP.Billing.Common.Contracts
{
    /// <summary>
    /// How a plan or add-on is charged; Free is zero, so it is also the default value.
    /// </summary>
    public enum PaymentFrequencies
    {
        Free = 0,
        Onetime = 100,
        Recurring = 500,

        // Names the billing persistence and jobs use.
        Monthly = Recurring
    }
}
