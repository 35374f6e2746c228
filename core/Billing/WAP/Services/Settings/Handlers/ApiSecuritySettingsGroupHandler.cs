/*
 * Shows the API Security tab for the ApiSecuritySettings group. Only the tab metadata is
 * overridden, so loading, UI definition, validation and saving all come from
 * SettingsGroupHandlerBase.
 */
using SelbeLix.Billing.AppSettings.Model;
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.Billing.WAP.Services.Settings.Handlers
{
    class ApiSecuritySettingsGroupHandler : SettingsGroupHandlerBase<ApiSecuritySettings>
    {

        public override SettingsGroupOut GetSettingDetails(string groupName)
        {
            return new SettingsGroupOut()
            {
                Name = groupName,
                TabTitle = "API Security",
                Description = ""
            };
        }
    }
}
