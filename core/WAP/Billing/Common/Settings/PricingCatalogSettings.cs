using SelbeLix.Billing.AppSettings;
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.Billing.Common.Settings
{
    /// <summary>
    /// TermsOfServiceURL is read from the PricingCatalog group.
    /// </summary>
    public class PricingCatalogSettings : BillingSettings, ISettingsGroupModel
    {
        [AppSettingKey(Category = "PricingCatalog", Label = "Terms of Service URL")]
        public string TermsOfServiceURL { get; set; }

        /// <summary>
        /// Passes isMAS as false to the base; the parameterless constructor below leaves the URL
        /// null.
        /// </summary>
        public PricingCatalogSettings(ISettingsReader sr) : base(sr, false)
        {
        }

        public PricingCatalogSettings()
        {
        }
    }
}
