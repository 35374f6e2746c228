/*
 * A PDF invoice as raw bytes, with its file name and admin ID.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class InvoiceUserPDF
    {
        public string AdminId { get; set; }

        public string FileName { get; set; }

        public byte[] Data { get; set; }
    }
}
