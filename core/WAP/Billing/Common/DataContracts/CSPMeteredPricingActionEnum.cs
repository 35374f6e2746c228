namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    /// <summary>
    /// Change action for a CSP metered price entry.
    /// </summary>
    public enum CSPMeteredPricingActionEnum
    {
        NONE=0,

        ADD=10,

        CHG=20,

        DEL=30,

        UNC=40,

        // Names the persistence code uses for the same actions; Remove is a delete.
        Add = ADD,

        Update = CHG,

        Delete = DEL,

        Remove = DEL
    }
}
