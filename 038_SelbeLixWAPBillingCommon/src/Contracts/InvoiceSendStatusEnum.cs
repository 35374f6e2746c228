namespace SelbeLix.WAP.Billing.Common.Contracts
{
    /// <summary>
    /// Sending state of an invoice; stored numbers must not be renumbered.
    /// </summary>
    public enum InvoiceSendStatusEnum
    {
        Unknown,
        SkippedSending = 10,
        PickedUpForSending = 50,
        Sending = 100,
        SentSuccessfully = 200,
        ErrorSending = 400,
        // The invoice system answered that the invoice is already there (HTTP 409).
        Conflict = 409
    }
}
