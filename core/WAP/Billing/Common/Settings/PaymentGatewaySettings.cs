/*
 * Holds the tenant and admin payment postback URLs as one settings group. Its only constructor
 * passes the reader to the base class with isMAS false; there is no parameterless or isMAS form.
 */
using SelbeLix.Billing.AppSettings;
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.Billing.Common.Settings
{
    /// <summary>
    /// Both postback URLs are read from the PaymentGateway group.
    /// </summary>
    public class PaymentGatewaySettings : BillingSettings, ISettingsGroupModel
    {
        [AppSettingKey(Category = "PaymentGateway", Label = "Payment Postback URL for Tenants")]
        public string PostbackUrlForTenants { get; set; }

        [AppSettingKey(Category = "PaymentGateway", Label = "Payment Postback URL for Admins")]
        public string PostbackUrlForAdmins { get; set; }

        public PaymentGatewaySettings(ISettingsReader sr) : base(sr, false)
        {
        }
    }   
}
