namespace SelbeLix.WAP.Billing.Common.Contracts
{
    /// <summary>
    /// Values are spaced apart and explicit, so existing numbers must stay fixed if stored; None is
    /// zero, the default.
    /// </summary>
    public enum UsageSourceEnum
    {
        None,
        WAP = 10,
        Extension = 100,
        Csp = 200,
        CspUsage = 300,
        AzureStackUsage = 400,
        AzureUsage = 500,
        ResourceUtilization = 600,
        CommvaultUsage = 700,
        VConnectUsage = 800,
        Aws = 900
    }
}
