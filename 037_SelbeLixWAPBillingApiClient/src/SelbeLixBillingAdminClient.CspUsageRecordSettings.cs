using System.Net.Http;
using System.Threading.Tasks;
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.WAP.Billing.ApiClient
{
    public partial class SelbeLixBillingAdminClient
    {
        /// <summary>
        /// Saves the CSP usage record processor's settings through the settings controller, as the
        /// other settings updates do.
        /// </summary>
        public async Task UpdateCspUsageRecordProcessorSettings(CspUsageRecordSettings cspUsageRecordProcessorSettings)
        {
            var uri = CreateRequestUri(Urls.UpdateCspUsageRecordProcessorSettingsUrl, "");
            var response = await httpClient.PutAsJsonAsync(uri.AbsoluteUri, cspUsageRecordProcessorSettings);
            EnsureSucessStatusCode(response);
        }
    }
}
