/*
 * Supplies the CSP tab metadata for CspAdminSettings and inherits every other step from
 * SettingsGroupHandlerBase. SettingsGroupService lists this group only when the CSPIntegration
 * feature is enabled.
 */
using SelbeLix.Billing.AppSettings.Model;
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.Billing.WAP.Services.Settings.Handlers
{
    class CspAdminSettingsGroupHandler : SettingsGroupHandlerBase<CspAdminSettings>
    {
        public override SettingsGroupOut GetSettingDetails(string groupName)
        {
            return new SettingsGroupOut()
            {
                Name = groupName,
                TabTitle = "CSP",
                Description = ""
            };
        }
    }
}
