/*
 * Serves the admin billing overview over HTTP GET. Each action awaits one query on the shared
 * provider and returns the result as a 200 OK response. All actions except the resource-count one
 * pass the currency symbol from their route to that query. The provider is supplied once through
 * the constructor and kept for the controller's lifetime. The actions hold no other state and can
 * be called in any order. Every route needs a GUID subscription segment, a location segment and a
 * currency segment before its overview path.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;
using SelbeLix.AzureStack.Billing.Extension.DataModels;
using SelbeLix.AzureStack.Billing.RP.Web.Providers;
using Microsoft.Azure.ResourceProvider.WebApiLayer.ErrorHandling;

namespace SelbeLix.AzureStack.Billing.RP.Web.ApiControllers.Admin
{
    /// <summary>
    /// AdminOverviewController
    /// </summary>
    public class AdminOverviewController : ApiController
    {
        /// <summary>
        /// Single source of all overview data: every action reads through it, and nothing replaces
        /// it after construction.
        /// </summary>
        private readonly AdminOverviewProvider adminOverviewProvider;
        /// <summary>
        /// Because the constructor is internal, only code in this assembly can create the
        /// controller, so that code must hand in the provider.
        /// </summary>
        internal AdminOverviewController(AdminOverviewProvider adminOverviewProvider)
        {
            this.adminOverviewProvider = adminOverviewProvider;
        }


        /// <summary>
        /// Get Total Cost for the subscription
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <param name="isoCurrencySymbol"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/overview/{isoCurrencySymbol}")]
        public async Task<HttpResponseMessage> GetTotalCostPerResourceAsync(string subscriptionId, string isoCurrencySymbol)
        {
            var controller = this;            
            // ConfigureAwait(false) lets the continuation run without the captured request
            // context, and Request is still read from the controller afterwards. Nothing is caught
            // here, so a provider exception leaves the action unhandled.
            var groupingTypeResourceListOutModels = await controller.adminOverviewProvider.GetTotalCostPerResourceAsync(isoCurrencySymbol).ConfigureAwait(false);
            // CreateResponse uses Web API content negotiation, so the model is serialized in the
            // format chosen by the client's Accept header, falling back to the configured default.
            var httpResponse = controller.Request.CreateResponse(HttpStatusCode.OK, groupingTypeResourceListOutModels);
            return httpResponse;
        }

        /// <summary>
        /// Get Total Cost Per Service
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <param name="isoCurrencySymbol"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/overview/{isoCurrencySymbol}/GetTotalCostPerServiceType")]
        public async Task<HttpResponseMessage> GetTotalCostPerServiceTypeAsync(string subscriptionId, string isoCurrencySymbol)
        {
            var controller = this;
            // Same pattern as the total-cost action, but the provider groups the costs by service
            // type instead of by resource.
            var groupingTypeResourceListOutModels = await controller.adminOverviewProvider.GetTotalCostPerServiceTypeAsync(isoCurrencySymbol).ConfigureAwait(false);
            var httpResponse = controller.Request.CreateResponse(HttpStatusCode.OK, groupingTypeResourceListOutModels);
             return httpResponse;
        }

        /// <summary>
        /// Get Top Users by Cost 
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <param name="isoCurrencySymbol"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/overview/{isoCurrencySymbol}/GetTopUsersByCost")]
        public async Task<HttpResponseMessage> GetTopUsersByCost(string subscriptionId, string isoCurrencySymbol)
        {
            var controller = this;            
            // The currency symbol is passed on exactly as it came from the route, and the provider
            // decides which users count as top and how many are returned.
            var userCostModels = await controller.adminOverviewProvider.GetTopUsersByCostAsync(isoCurrencySymbol).ConfigureAwait(false);
            var httpResponse = controller.Request.CreateResponse(HttpStatusCode.OK, userCostModels);
             return httpResponse;            
        }

        /// <summary>
        /// Gets Daily Recourse Overview like total cost and total resources 
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <param name="isoCurrencySymbol"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/overview/{isoCurrencySymbol}/GetDailyCostList")]
        public async Task<HttpResponseMessage> GetDailyCostList(string subscriptionId, string isoCurrencySymbol)
        {
            var controller = this;
            // The list comes back as the provider builds it, and its order and number of days are
            // passed through unchanged.
            var dailyCostModelList = await controller.adminOverviewProvider.GetDailyCostListAsync(isoCurrencySymbol).ConfigureAwait(false);
            var httpResponse = controller.Request.CreateResponse(HttpStatusCode.OK, dailyCostModelList);
            return httpResponse;
        }

        /// <summary>
        /// Get the resources details for subscriptions
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/overview/{isoCurrencySymbol}/GetResourceCountForSubscriptions")]
        public async Task<HttpResponseMessage> GetResourceCountForSubscriptions(string subscriptionId)
        {
            var controller = this;
            // This is the only action that passes nothing to the provider. The route still needs a
            // currency segment to match, for example
            // .../overview/USD/GetResourceCountForSubscriptions.
            var dailyCostModelList = await controller.adminOverviewProvider.GetResourceCountForSubscriptionsAsync().ConfigureAwait(false);;
            var httpResponse = controller.Request.CreateResponse(HttpStatusCode.OK, dailyCostModelList);
             return httpResponse;
        }
    }


}
