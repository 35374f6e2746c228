/*
 * Holds an invoice PDF's bytes with its file name and subscription id.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class InvoicePDF
    {
        public string SubscriptionId { get; set; }
        public string FileName { get; set; }
        public byte[] Data { get; set; }
    }
}
