/*
 * Gives the Pricing Catalog tab title for PricingCatalogSettings. SettingsGroupService places the
 * optional CSP group directly before this group in its list.
 */
using SelbeLix.Billing.AppSettings.Model;
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.Billing.WAP.Services.Settings.Handlers
{
    class PricingCatalogSettingsGroupHandler : SettingsGroupHandlerBase<PricingCatalogSettings>
    {
        public override SettingsGroupOut GetSettingDetails(string groupName)
        {
            return new SettingsGroupOut()
            {
                Name = groupName,
                TabTitle = "Pricing Catalog",
                Description = ""
            };
        }
    }
}
