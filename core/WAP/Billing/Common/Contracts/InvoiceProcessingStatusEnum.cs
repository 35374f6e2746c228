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
        Approved = ApprovedToProcess,

        // Names the invoice generator, invoice processor and FTP push use: a generated invoice
        // (Success, picked up as FreshCreated and auto-approved) or one held for an admin.
        Pending = Created,
        Success = 20,
        FreshCreated = Success,
        SpecialProcessingRequired = PendingApproval,
        Error = ErrorProcessing,
        Sent = ProcessedSuccessfully,
        ProcessingStarted = Processing,
        ProcessingComplete = ProcessedSuccessfully

    }
}
