/*
 * Holds two payment postback URLs, one for admins and one for tenants. Both are optional plain
 * strings in category PaymentGateway, with no format check here.
 */
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.Billing.AppSettings.Model
{
    public class PaymentGatewaySettings : BaseSettingsGroupModel
    {
        [AppSettingKey(Category = "PaymentGateway", Label = "Payment Postback URL for Admins")]
        public string PostbackUrlForAdmins { get; set; }

        [AppSettingKey(Category = "PaymentGateway", Label = "Payment Postback URL for Tenants")]
        public string PostbackUrlForTenants { get; set; }
    }
}
