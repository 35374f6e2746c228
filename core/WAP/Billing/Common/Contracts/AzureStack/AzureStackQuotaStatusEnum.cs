namespace SelbeLix.WAP.Billing.Common.Contracts.AzureStack
{
    /// <summary>
    /// Health of an Azure Stack quota, from OK to Critical.
    /// </summary>
    public enum AzureStackQuotaStatusEnum
    {
        None , OK = 10 , Warning = 20 , Critical = 30,

        // Names the billing persistence and jobs use.
        NoAction = None
    }
}
