using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.Billing.Common.Settings
{
    /// <summary>
    /// Neither postback URL carries AppSettingKey, so neither has a category or sensitivity tag.
    /// </summary>
    public class PaymentGatewaySettings : BillingSettings
    {
        public string PostbackUrlForTenants { get; set; }

        public string PostbackUrlForAdmins { get; set; }

        public PaymentGatewaySettings(ISettingsReader sr) : base(sr, false)
        {
        }
    }   
}
