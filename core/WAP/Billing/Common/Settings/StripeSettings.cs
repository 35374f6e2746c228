/*
 * Holds the payment gateway keys and the tenant extension URL. Only the secret key is flagged
 * sensitive, and the publishable key is not.
 */
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.Billing.Common.Settings
{
    public class StripeSettings : BillingSettings
    {
        [AppSettingKey(Category = "PaymentGateway")]
        public string StripePublishableKey { get;  set; }

        [AppSettingKey(Category = "PaymentGateway", IsSensitiveData = true)]
        public string StripeSecretKey { get; set; }

        /// <summary>
        /// All zero-decimal currencies are held in one string, and how they are separated is not
        /// decided here.
        /// </summary>
        [AppSettingKey(Category = "PaymentGateway")]
        public string StripeZeroDecimalCurrencies { get; set; }

        [AppSettingKey(Category = "PaymentGateway")]
        public string BillingTenantExtUrl { get; set; }

        public StripeSettings(ISettingsReader sr) : base(sr, false)
        {
        }

        public StripeSettings(ISettingsReader sr, bool isMAS) : base(sr, isMAS)
        {
        }

        public StripeSettings()
        {

        }
    }
}
