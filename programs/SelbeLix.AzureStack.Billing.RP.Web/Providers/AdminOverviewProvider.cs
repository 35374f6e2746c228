/*
 * Serves the admin overview figures by calling the billing admin REST client and converting each
 * raw result into extension data models through Helper. Each async method makes one client call
 * followed by one Helper conversion and does no other work. The client is built once per instance
 * from the configured endpoint and credentials, and every method on the instance shares it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web;

using Microsoft.Azure.ResourceProvider.Contracts;

using SelbeLix.WAP.Billing.Common;
using SelbeLix.AzureStack.Billing.RP.Web.Common;
using WapBillingModel = SelbeLix.WAP.Billing.Common.DataContracts;
using WapBillingApiClient = SelbeLix.WAP.Billing.ApiClient;

namespace SelbeLix.AzureStack.Billing.RP.Web.Providers
{
    /// <summary>
    ///     Admin overview provider class for the azure stack billing resource provider.
    /// </summary>
    internal class AdminOverviewProvider
    {
        /// <summary>
        ///     The REST API for the billing resource provider.
        /// </summary>
        private readonly WapBillingApiClient.SelbeLixBillingAdminClient adminClient;


        /// <summary>
        ///     Initializes a new instance of the <see cref="AdminOverviewProvider"/> class.
        /// </summary>
        internal AdminOverviewProvider()
        {
            // The Uri constructor throws if the configured base URI is null or is not a
            // well-formed absolute URI, so a bad setting makes construction fail before any client
            // call is made.
            var billingRpBaseUri = new Uri(BillingRpConfiguration.BillingMainRpEndpointBaseUri);
            adminClient = new WAP.Billing.ApiClient.SelbeLixBillingAdminClient(billingRpBaseUri, BillingRpConfiguration.BillingMainRpEndpointUsername, BillingRpConfiguration.BillingMainRpEndpointPassword);
        }

        public async Task<List<AzureStack.Billing.Extension.DataModels.ResourceCostOutModel>> GetTotalCostPerResourceAsync(string isoCurrencySymbol)
        {
            var totalCostResult = await this.adminClient.GetTotalCostPerResource(isoCurrencySymbol);
            return Helper.GetResourceCostOutModelList(totalCostResult);
        }

        public async Task<List<AzureStack.Billing.Extension.DataModels.ResourceCostOutModel>> GetTotalCostPerServiceTypeAsync(string isoCurrencySymbol)
        {
            // This is the same client call as in the per-resource method, with true as the extra
            // argument. That flag is the only difference between the two results.
            var totalCostResult = await this.adminClient.GetTotalCostPerResource(isoCurrencySymbol, true); 
            return Helper.GetResourceCostOutModelList(totalCostResult);
        }

        public async Task<List<AzureStack.Billing.Extension.DataModels.UserCostModel>> GetTopUsersByCostAsync(string isoCurrencySymbol)
        {
            // The list is passed on as the client returns it, with no further sorting or trimming
            // here.
            var topCostUsersResult = await this.adminClient.GetTopUsersByCost(isoCurrencySymbol); 
            return Helper.GetUserCostModelList(topCostUsersResult);
        }

        public async Task<List<AzureStack.Billing.Extension.DataModels.DailyCostModelList>> GetDailyCostListAsync(string isoCurrencySymbol)
        {
            // The daily summary call takes no currency. The currency symbol is given to Helper for
            // the conversion instead.
            var dailyCostResult = await this.adminClient.GetDashboardDailyCostSummary();
            return Helper.GetDailyCostModelList(dailyCostResult, isoCurrencySymbol);
        }

        public async Task<List<AzureStack.Billing.Extension.DataModels.ResourceCountOutModel>> GetResourceCountForSubscriptionsAsync()
        {
            // The client is called with a null argument, and the result is converted as returned.
            var resourceCountResult = await this.adminClient.GetAzureStackResourceCountForSubscriptions(null);
            return Helper.GetResourceCountOutModelList(resourceCountResult);
        }
    }
}
