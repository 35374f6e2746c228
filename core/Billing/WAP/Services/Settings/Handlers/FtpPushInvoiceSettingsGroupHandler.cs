/*
 * Supplies the FTP Server tab metadata for FtpPushInvoiceSettings. Its values are loaded from the
 * app-settings store and saved back through SettingsGroupHandlerBase without any extra validation
 * or post-save step.
 */
using SelbeLix.Billing.AppSettings.Model;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.CommonServices.API;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Common;
using Newtonsoft.Json;
using WebApi.OutputCache.Core.Cache;

namespace SelbeLix.Billing.WAP.Services.Settings.Handlers
{
    class FtpPushInvoiceSettingsGroupHandler : SettingsGroupHandlerBase<FtpPushInvoiceSettings>
    {
        public override SettingsGroupOut GetSettingDetails(string groupName)
        {
            return new SettingsGroupOut()
            {
                Name = groupName,
                TabTitle = "FTP Server",
                Description = ""
            };
        }
    }
}
