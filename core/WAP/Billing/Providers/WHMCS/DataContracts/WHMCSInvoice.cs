/*
 * An invoice as the fetch call returns it. It inherits the result status, so FetchGeneratedInvoice
 * can check IsSuccess and status on one object, and it embeds line items and transactions. Dates
 * and money arrive as strings.
 */
namespace SelbeLix.WAP.Billing.Providers.WHMCS.DataContracts
{
    public class WHMCSInvoice : GenericResult
    {
        public string invoiceid { get; set; }

        public string invoicenum { get; set; }

        public string userid { get; set; }

        public string date { get; set; }

        public string duedate { get; set; }

        public string datepaid { get; set; }

        public string subtotal { get; set; }

        public string credit { get; set; }

        public string tax { get; set; }

        public string tax2 { get; set; }

        public string total { get; set; }

        public string balance { get; set; }

        public string taxrate { get; set; }

        public string taxrate2 { get; set; }

        public string status { get; set; }

        public string paymentmethod { get; set; }

        public string notes { get; set; }

        /// <summary>
        /// ccgateway is the only boolean; every other scalar field on the invoice is a string.
        /// </summary>
        public bool ccgateway { get; set; }

        public InvoiceLineItems items { get; set; }

        public Transactions transactions { get; set; }
    }
}
