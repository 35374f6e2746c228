/*
 * Supplies the SPF tab metadata, including help text shown above the fields. Values are loaded,
 * checked and stored by SettingsGroupHandlerBase unchanged.
 */
using SelbeLix.Billing.AppSettings.Model;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.Billing.WAP.Services.Settings.Handlers
{
    class SpfConnectionSettingsGroupHandler : SettingsGroupHandlerBase<SpfConnectionSettings>
    {

        public override SettingsGroupOut GetSettingDetails(string groupName)
        {
            return new SettingsGroupOut()
            {
                Name = groupName,
                TabTitle = "SPF",
                Description = "",
                HelpText = "<p>Fill out the settings below if quota validations need to be enabled on Subscription and Add-On creation / deletion.</p>"
            };
        }
    }
}
