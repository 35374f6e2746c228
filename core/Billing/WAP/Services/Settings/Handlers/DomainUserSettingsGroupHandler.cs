/*
 * Gives the Domain User tab title for DomainUserSettings. Reading, UI generation, validation and
 * saving are all left to SettingsGroupHandlerBase.
 */
using SelbeLix.Billing.AppSettings.Model;
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.Billing.WAP.Services.Settings.Handlers
{
    class DomainUserSettingsGroupHandler : SettingsGroupHandlerBase<DomainUserSettings>
    {
        public override SettingsGroupOut GetSettingDetails(string groupName)
        {
            return new SettingsGroupOut()
            {
                Name = groupName,
                TabTitle = "Domain User",
                Description = "",
            };
        }
    }
}
