/*
 * Gives the WHMCS tab title for WhmcsSettings. The values that WhmcsProviderService reads from the
 * WHMCS group are edited and stored through SettingsGroupHandlerBase here.
 */
using SelbeLix.Billing.AppSettings.Model;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Common;
using Newtonsoft.Json;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
using SelbeLix.WAP.Billing.Common.CommonServices.API;

namespace SelbeLix.Billing.WAP.Services.Settings.Handlers
{
    class WhmcsSettingsGroupHandler : SettingsGroupHandlerBase<WhmcsSettings>
    {
        public override SettingsGroupOut GetSettingDetails(string groupName)
        {
            return new SettingsGroupOut()
            {
                Name = groupName,
                TabTitle = "WHMCS",
                Description = ""
            };
        }
    }
}
