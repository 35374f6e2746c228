/*
 * Settings handler for the usage processor group. It supplies the group's tab title and, in WAP
 * builds only, validates the endpoint by parsing its URL and fetching one usage record with the
 * supplied credentials. Other builds accept any settings.
 */
using System;
using System.Threading.Tasks;
using SelbeLix.Billing.AppSettings.Model;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Common;

namespace SelbeLix.Billing.WAP.Services.Settings.Handlers
{
    class UsageEndpointSettingsGroupHandler : SettingsGroupHandlerBase<UsageProcessorSettings>
    {
        #region ISettingsGroupHandler impl

        public override SettingsGroupOut GetSettingDetails(string groupName)
        {
            return new SettingsGroupOut
            {
                Name = groupName,
                TabTitle = "Usage Processor",
                Description = ""
            };
        }

        #endregion

        protected override async Task<bool> Validate(UsageProcessorSettings settingsIn)
        {
            if (BillingBuildConfigurationHelper.IsWap())
            {
                string endpointAddress = settingsIn.EndpointBaseAddress;

                Uri endpointUri;
                // verify that its a valid URL
                try
                {
                    // A null, empty or relative address makes the Uri constructor throw, and that
                    // error is rethrown as SelbeLixOpError naming the address.
                    endpointUri = new Uri(endpointAddress, UriKind.Absolute);
                }
                catch (Exception ex)
                {
                    throw new SelbeLixOpError(string.Format("Invalid Endpoint URL '{0}'. Error: {1}",
                        endpointAddress, ex.Message));
                }

                var client = new UsageRecordSourceService(endpointUri, settingsIn.EndpointUsername, settingsIn.EndpointPassword);

                // verify that endpoint is accesible and authentication is successful
                try
                {
                    // Any error here, including the null check below, is rewrapped, so a null
                    // reply reads "Invalid Endpoint settings. Error: Endpoint connection returned
                    // null. ...".
                    var response = await client.GetRecordsAsync(0, 1/*get just one item*/, true);
                    if (response == null)
                    {
                        throw new SelbeLixOpError("Endpoint connection returned null. Please check the settings or try again later.");
                    }
                }
                catch (Exception ex)
                {
                    throw new SelbeLixOpError("Invalid Endpoint settings. Error: " + ex.Message);
                }
            }
            // Reached only when no check threw; failures are reported by exception, never by
            // returning false.
            return true;
        }
    }
}
