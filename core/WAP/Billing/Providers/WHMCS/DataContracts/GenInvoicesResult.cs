/*
 * Wraps an invoice-generation response carrying the newest invoice id, the client id and a client
 * product. The processor's GenerateInvoice throws GetErrorMessage whenever IsErrorResult is true.
 */
namespace SelbeLix.WAP.Billing.Providers.WHMCS.DataContracts
{
    using SelbeLix.WAP.Billing.Common.WHMCS.DataContracts;

    public class GenInvoicesResult : GenericResult
    {
        public int LatestInvoiceId { get; set; }

        public string ClientId { get; set; }

        public ClientProduct ClientProduct { get; set; }

        /// <summary>
        /// A success status is not enough: a LatestInvoiceId of 0 or below also counts as an error.
        /// </summary>
        public bool IsErrorResult
        {
            get
            {
                return !IsSuccess || LatestInvoiceId <= 0;
            }
        }

        public string GetErrorMessage()
        {
            if (string.IsNullOrEmpty(Message))
            {
                // Reached when no message came back and the id is not positive; the text points at
                // a bad due date or an invoice already made for it.
                if (LatestInvoiceId <= 0)
                {
                    return string.Format(
                        "Created Invoice Id is not valid. Response Status: {0} . LatestInvoiceId Returned: {1} .\nCheck if the Due Date is valid or if an invoice has already been created for the current Due Date\n",
                        Result,
                        LatestInvoiceId);
                }
                 
                return string.Format("Empty Message. Response Status: {0}", Result);
            }

            return Message;
        }
    }
}
