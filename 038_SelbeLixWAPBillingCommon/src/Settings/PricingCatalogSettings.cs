using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.Billing.Common.Settings
{
    /// <summary>
    /// TermsOfServiceURL carries no AppSettingKey, so it has no category or sensitivity tag.
    /// </summary>
    public class PricingCatalogSettings : BillingSettings
    {
        public string TermsOfServiceURL { get; set; }

        public PricingCatalogSettings(ISettingsReader sr) : base(sr, false)
        {
        }
    }
}
