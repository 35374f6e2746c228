namespace SelbeLix.WAP.Billing.Common.Contracts
{
    /// <summary>
    /// Outcome of processing a quota; None is the default zero value.
    /// </summary>
    public enum QuotaProcessingStatusEnum
    {
        None,Successfull=100,Error=200,

        // Names the billing persistence and jobs use.
        Success = Successfull,
        InvalidInput = 300
    }
}
