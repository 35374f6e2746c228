/*
 * Returns the product features enabled for a tenant with status 200. They are looked up by
 * subscription id and by the caller's principal name from a request header.
 */
using SelbeLix.AzureStack.Billing.RP.Web.Providers;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

namespace SelbeLix.AzureStack.Billing.RP.Web.ApiControllers.Tenant
{
    public class TenantLicenseController : ApiController
    {
        private readonly LicenseProvider licenseProvider;

        internal TenantLicenseController(LicenseProvider tenantLicenseProvider)
        {
            this.licenseProvider = tenantLicenseProvider;
        }

        /// <summary>
        /// Get Tenant Enabled features
        /// </summary>
        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/locations/{location}/license/tenantLicense")]
        public async Task<HttpResponseMessage> GetEnabledFeaturesForTenantAsync(string subscriptionId, string location)
        {
            // GetValues throws if the header is absent; if several values are sent, only the first
            // is used.
            var username = this.Request.Headers.GetValues("x-ms-client-principal-name").FirstOrDefault();
            // ConfigureAwait(false) lets the rest of the method resume without the captured
            // request context.
            var productFeatures = await licenseProvider.GetEnabledFeaturesForTenantAsync(subscriptionId, username).ConfigureAwait(false);


            return Request.CreateResponse(HttpStatusCode.OK, productFeatures);
        }
    }
}
