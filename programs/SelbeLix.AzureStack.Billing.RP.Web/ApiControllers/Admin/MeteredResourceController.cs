/*
 * Admin Web API controller for metered resource pricing: list by pricing profile, fetch, clone,
 * update and delete meters, and check unit-multiplier and custom formulas. Each action hands its
 * route or body value to the shared MeteredResourceProvider, awaits it, and wraps the outcome in
 * an HTTP 200 response. Any exception from the provider propagates out of the action unchanged.
 */
using SelbeLix.AzureStack.Billing.Extension.DataModels;
using SelbeLix.AzureStack.Billing.RP.Web.Providers;
using SelbeLix.WAP.Billing.Common.DataContracts;
using Microsoft.Azure.ResourceProvider.Authorization;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

namespace SelbeLix.AzureStack.Billing.RP.Web.ApiControllers.Admin
{
    /// <summary>
    /// Routes are attribute-based; every action shares the same subscription and location prefix
    /// under the SelbeLix.Billing.Admin provider namespace.
    /// </summary>
    public class MeteredResourceController : ApiController
    {
        /// <summary>
        /// Set once in the constructor and used by every action; the controller holds no other
        /// state.
        /// </summary>
        private readonly MeteredResourceProvider meteredResourceProvider;

        /// <summary>
        /// The provider is stored as given without a null check, so a null provider fails with a
        /// NullReferenceException on the first action call.
        /// </summary>
        internal MeteredResourceController(MeteredResourceProvider meteredResourceProvider)
        {
            this.meteredResourceProvider = meteredResourceProvider;
        }

        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/meteredResource/{pricingProfileId}/listMeteredResources")]
        public async Task<HttpResponseMessage> ListMeteredPricingDataAsync(string subscriptionId, string location, int pricingProfileId)
        {
            // ConfigureAwait(false) skips resuming on the captured request context; the response
            // is then built from the controller's own Request. Only the items member of the
            // provider's result is returned, so callers receive the bare collection rather than
            // its wrapper.
            var meteredList = await this.meteredResourceProvider.ListMeteredPricingDataAsync(pricingProfileId).ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK, meteredList.items);
        }

        [HttpPut]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/meteredResource/{meterId}/cloneMeter")]
        public async Task<HttpResponseMessage> CloneMeteredPricingDataAsync(string subscriptionId, string location, long meterId)
        {
            // The meterId from the route selects the meter to copy, and the provider's result is
            // returned as the response body.
            var clonedmeter = await this.meteredResourceProvider.CloneMeteredPricingDataAsync(meterId).ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK, clonedmeter);
        }

        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/meteredResource/{meterId}/getMeteredResource")]
        public async Task<HttpResponseMessage> GetMeteredPricingDataAsync(string subscriptionId, string location, long meterId)
        {
            var meteredResource = await this.meteredResourceProvider.GetMeteredPricingDataAsync(meterId).ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK, meteredResource);
        }

        [HttpPut]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/meteredResource/updateMetredResource")]
        public async Task<HttpResponseMessage> UpdateMeteredPricingDataAsync(string subscriptionId, string location, MeteredResourcePricing meterData)
        {
            // The provider returns nothing here, so the body is a fixed confirmation string rather
            // than the updated record.
            await this.meteredResourceProvider.UpdateMeteredPricingDataAsync(meterData).ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK, "Updated Metered Resource");
        }

        [HttpDelete]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/meteredResource/{meterId}/deleteMeter")]
        public async Task<HttpResponseMessage> DeleteMeteredPricingDataAsync(string subscriptionId, string location, long meterId)
        {
            // As with update, a fixed message is returned once the provider call completes.
            await this.meteredResourceProvider.DeleteMeteredPricingDataAsync(meterId).ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK, "Deleted Metered Resource");
        }

        [HttpPut]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/meteredResource/evaluateUnitFormula")]
        public async Task<HttpResponseMessage> EvaluateUnitMultiplierFormulaAsync(string subscriptionId, string location, [FromBody]string formula)
        {
            // The formula arrives as a raw string from the request body via FromBody, and the
            // provider's verdict is passed back unchanged.
            var isFormulaValid = await this.meteredResourceProvider.EvaluateUnitMultiplierFormulaAsync(formula).ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK, isFormulaValid);
        }

        [HttpPut]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/meteredResource/evaluateCustomFormula")]
        public async Task<HttpResponseMessage> EvaluateCustomFormulaAsync(string subscriptionId, string location, [FromBody]string formula)
        {
            // Same flow as the unit formula check, but routed to the provider's custom-formula
            // evaluation.
            var isCustomFormulaValid = await this.meteredResourceProvider.EvaluateCustomFormulaAsync(formula).ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK, isCustomFormulaValid);
        }

    }
}
