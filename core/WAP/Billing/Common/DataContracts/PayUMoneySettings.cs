/*
 * Settings for the PayUMoney payment service: merchant key and salt, success and failure URLs, and
 * service provider.
 */
using SelbeLix.Payment.Contracts;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class PayUMoneySettings
    {
        public string MerchantKey { get; set; }
        public string MerchantSalt { get; set; }
        public string SuccessUrl { get; set; }
        public string FailureUrl { get; set; }
        public string ServiceProvider { get; set; }
       
    }
}
