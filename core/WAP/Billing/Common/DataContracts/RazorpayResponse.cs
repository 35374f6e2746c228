/*
 * Holds a key id, key secret and transaction id.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
   public class RazorpayResponse
    {
        public string KeyId { get; set; }
        public string KeySecret { get; set; }
        public string TransactionId { get; set; }
    }
}
