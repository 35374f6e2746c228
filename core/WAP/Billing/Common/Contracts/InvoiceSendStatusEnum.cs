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
        Conflict = 409,

        // The names the invoice processor uses: sent, skipped (nothing to send), failed, and still
        // on its way (picked up, or being sent and retried).
        Sucess = SentSuccessfully,
        SuccessButRecordsNotFound = SkippedSending,
        Error = ErrorSending,
        None = PickedUpForSending,
        NoneFailedWillRetry = Sending
    }
}
