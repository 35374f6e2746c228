using System;
using System.Threading.Tasks;
using SelbeLix.Billing.AppSettings.Model;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.WAP;

namespace SelbeLix.Billing.WAP.Services.Settings.Handlers
{
    /// <summary>
    /// SettingsGroupHandler class for WAP Admin API group.
    /// </summary>
    class WapAdminApiEndpointSettingsHandler : SettingsGroupHandlerBase<WapAdminApiEndpointSettings>
    {
        #region ISettingsGroupHandler impl

        public override SettingsGroupOut GetSettingDetails(string groupName)
        {
            return new SettingsGroupOut
            {
                Name = groupName,
                TabTitle = "WAP Admin API",
                Description = ""
            };
        }

        #endregion

        /// <summary>
        /// In a WAP build the URL must be absolute and the admin API must answer a plan listing
        /// with these credentials. Any failure becomes one SelbeLixOpError carrying the inner
        /// message.
        /// </summary>
        protected override async Task<bool> Validate(WapAdminApiEndpointSettings settingsIn)
        {
            if (BillingBuildConfigurationHelper.IsWap())
            {
                // verify that its a valid URL
                try
                {
                    var tmp = new Uri(settingsIn.WAPAdminEndpointUrl, UriKind.Absolute);
                }
                catch (Exception ex)
                {
                    throw new SelbeLixOpError(string.Format("Invalid Endpoint URL '{0}'. Error: {1}",
                        settingsIn.WAPAdminEndpointUrl, ex.Message));
                }

                // verify that endpoint is accesible and authentication is successful
                try
                {
                    // SSL certificate checks stay on while validating, so an endpoint with a bad
                    // certificate fails here.
                    var ignoreSslCheck = false;
                    // An auth type that is missing or does not parse falls back to ActiveDirectory
                    // instead of failing.
                    var wapAuthType = StringExtenstions.TryParseEnum<WapAuthType>(settingsIn.WAPAdminAuthType, WapAuthType.ActiveDirectory);
                    var apiHelper = new WAPAdminHelper(settingsIn.WAPAdminEndpointUrl,
                        settingsIn.WAPAdminUserDomain,
                        settingsIn.WAPAdminUserName,
                        settingsIn.WAPAdminUserPassword,
                        wapAuthType,
                        settingsIn.WAPAdminImpersonationLogOnType,
                        ignoreSslCheck,
                        settingsIn.AuthSiteEndPoint);
                    // The plan list is discarded; the call only proves the endpoint is reachable
                    // and that authentication works.
                    await apiHelper.GetAdminClient().ListPlansAsync(false);
                }
                catch (Exception ex)
                {
                    throw new SelbeLixOpError("Invalid Endpoint settings. Error: " + ex.Message);
                }
            }
            return true;
        }
    }
}
