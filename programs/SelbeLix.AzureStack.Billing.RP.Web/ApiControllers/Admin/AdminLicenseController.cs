/*
 * Exposes three admin HTTP endpoints under a subscription and location route, each forwarding to a
 * license provider: one GET returns the enabled features, one GET returns activation text, and a
 * PUT extends the license using body data. Each action awaits the provider and wraps its result in
 * a 200 response.
 */
using SelbeLix.AzureStack.Billing.RP.Web.Providers;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.License;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

namespace SelbeLix.AzureStack.Billing.RP.Web.ApiControllers.Admin
{
    public class AdminLicenseController : ApiController
    {
        private readonly LicenseProvider licenseProvider;

        /// <summary>
        /// Internal, so only code in this assembly can create the controller; the provider it
        /// supplies serves all three actions.
        /// </summary>
        internal AdminLicenseController(LicenseProvider adminLicenseProvider)
        {
            this.licenseProvider = adminLicenseProvider;
        }

        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/adminLicense")]
        public async Task<HttpResponseMessage> GetEnabledFeaturesAsync(string subscriptionId, string location)
        {
            
            var features = await this.licenseProvider.GetEnabledFeaturesAsync().ConfigureAwait(false);

            return Request.CreateResponse(HttpStatusCode.OK, features);
        }

        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/adminLicense/generateActivationText")]
        public async Task<HttpResponseMessage> GenerateActivationTextAsync(string subscriptionId, string location)
        {
            // Both provider arguments are null, so nothing from the request feeds this call.
            var activationText = await this.licenseProvider.GenerateActivationTextAsync(null, null).ConfigureAwait(false);

            return Request.CreateResponse(HttpStatusCode.OK, activationText);

        }


        [HttpPut]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/adminLicense/extendLicense")]
        public async Task<HttpResponseMessage> ExtendLicenseAsync(string subscriptionId, string location, [FromBody] ActivationInfoIn licenseInfo)
        {
  
            // The body-bound licenseInfo is forwarded unchanged, as this action does no validation
            // of its own.
            var response = await this.licenseProvider.ExtendLicenseAsync(licenseInfo).ConfigureAwait(false);

            return Request.CreateResponse(HttpStatusCode.OK, response);
        }
      
    }
}
