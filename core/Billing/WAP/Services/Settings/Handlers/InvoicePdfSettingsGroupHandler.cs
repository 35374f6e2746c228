/*
 * Gives the Invoice tab title for InvoicePdfSettings. Reading, UI generation, validation and
 * saving are left to SettingsGroupHandlerBase.
 */
using SelbeLix.Billing.AppSettings.Model;
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.Billing.WAP.Services.Settings.Handlers
{
    class InvoicePdfSettingsGroupHandler : SettingsGroupHandlerBase<InvoicePdfSettings>
    {
        public override SettingsGroupOut GetSettingDetails(string groupName)
        {
            return new SettingsGroupOut()
            {
                Name = groupName,
                TabTitle = "Invoice",
                Description = ""
            };
        }

    }

}
