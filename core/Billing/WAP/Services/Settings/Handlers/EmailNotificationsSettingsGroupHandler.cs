using System;
using System.Threading.Tasks;
using SelbeLix.Billing.AppSettings.Model;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Common;

namespace SelbeLix.Billing.WAP.Services.Settings.Handlers
{
    /// <summary>
    /// SettingsGroupHandler class for Notifications group.
    /// </summary>
    class EmailNotificationsSettingsGroupHandler : SettingsGroupHandlerBase<EmailNotificationsSettings>
    {
        #region ISettingsGroupHandler impl

        public override SettingsGroupOut GetSettingDetails(string groupName)
        {
            return new SettingsGroupOut
            {
                Name = groupName,
                TabTitle = "EMail",
                Description = ""
            };
        }

        #endregion

        protected override Task<bool> Validate(EmailNotificationsSettings settingsIn)
        {
            return IsTenantPortalUrlValid(settingsIn.TenantPortalUrl);
        }

        /// <summary>
        /// Only the WAP build checks the URL; any other build accepts every value. The Uri
        /// constructor throws on null, empty or relative text, and that error is rethrown as
        /// SelbeLixOpError carrying the bad value.
        /// </summary>
        private async Task<bool> IsTenantPortalUrlValid(string tenantPortalUrl)
        {
            if (BillingBuildConfigurationHelper.IsWap())
            {
                // verify that its a valid URL
                try
                {
                    // The parsed Uri is thrown away; it is built only so that it throws on an
                    // address that is not absolute.
                    var tmp = new Uri(tenantPortalUrl, UriKind.Absolute);
                }
                catch (Exception ex)
                {
                    throw new SelbeLixOpError(string.Format("Invalid Tenant Portal URL '{0}'. Error: {1}",
                        tenantPortalUrl, ex.Message));
                }
            }
            return true;
        }
    }
}
