/*
 * Holds one optional setting, the pricing catalog's terms of service URL, stored as a plain
 * string.
 */
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.Billing.AppSettings.Model
{
    public class PricingCatalogSettings : BaseSettingsGroupModel
    {
        [AppSettingKey(Category = "PricingCatalog", Label = "Terms of Service URL")]
        public string TermsOfServiceURL { get; set; }
    }
}
