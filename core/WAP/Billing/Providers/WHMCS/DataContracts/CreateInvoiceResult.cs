/*
 * Wraps an invoice-creation response and treats it as failed unless the shared success check
 * passes and a positive invoice id came back.
 */
namespace SelbeLix.WAP.Billing.Providers.WHMCS.DataContracts
{
    public class CreateInvoiceResult : GenericResult
    {
        public int InvoiceId { get; set; }

        public string ClientId { get; set; }

        public bool IsErrorResult
        {
            get
            {
                return !IsSuccess || InvoiceId <= 0;
            }
        }

        /// <summary>
        /// Prefers the response's own Message. With none, e.g. Result "success" and InvoiceId 0, it
        /// builds a text naming the status and the id; with a positive id it reports only the
        /// status.
        /// </summary>
        public string GetErrorMessage()
        {
            if (string.IsNullOrEmpty(Message))
            {
                if (InvoiceId <= 0)
                {
                    return string.Format(
                        "Invoice Id is not valid in the result. Response Status: {0} . InvoiceId Returned: {1}",
                        Result,
                        InvoiceId);
                }
                 
                return string.Format("Empty Message. Response Status: {0}", Result);
            }

            return Message;
        }
    }
}
