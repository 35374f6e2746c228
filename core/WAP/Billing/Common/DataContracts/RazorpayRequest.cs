/*
 * Payment request with a float amount, a receipt id and a currency.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
   public class RazorpayRequest
    {
        public float Amount { get; set; }
        public string ReceiptId { get; set; }
        public string Currency { get; set; }
    }
}
