namespace SelbeLix.WAP.Billing.Common.Contracts
{
    /// <summary>
    /// Processing stage of an invoice; values are spaced out, so keep existing numbers unchanged
    /// when adding stages.
    /// </summary>
    public enum InvoiceProcessingStatusEnum
    {
        Created,
        PendingApproval = 10,
        ApprovedToProcess = 50,
        Processing = 100,
        InProgress = Processing,
        ProcessedSuccessfully = 200,
        Processed = ProcessedSuccessfully,
        ErrorProcessing = 400,
        Cancelled =500,

        // Names the billing persistence and jobs use.
        Validated = 60,
        InvoiceBillCalculationApproved = 70,
        Approved = ApprovedToProcess

    }
}
