/*
 * Fetches usage-aggregation status and agent logs through an admin client built once from
 * BillingRpConfiguration, converting each result to view models with Helper. Client exceptions are
 * not caught and reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SelbeLix.AzureStack.Billing.Extension.DataModels;
using SelbeLix.AzureStack.Billing.RP.Web.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.ApiClient;

namespace SelbeLix.AzureStack.Billing.RP.Web.Providers
{
    internal class UsageAggregationStatusProvider
    {
        private readonly SelbeLixBillingAdminClient adminClient;

        internal UsageAggregationStatusProvider()
        {
            var baseUri = new Uri(BillingRpConfiguration.BillingMainRpEndpointBaseUri);
            adminClient = new SelbeLixBillingAdminClient(baseUri,
                BillingRpConfiguration.BillingMainRpEndpointUsername,
                BillingRpConfiguration.BillingMainRpEndpointPassword);
        }

        public async Task<UsageAggregationStatusModel> GetUsageAggregationStatusAsync()
        {
            var usageAggregationStatus = await adminClient.GetUsageAggregationStatus();
            // Helper copies the States, ProviderStatus and RecordCount collections into a new
            // model; a null collection in the result makes that conversion throw.
            return Helper.GetUsageProcessingStatusModel(usageAggregationStatus);
        }

        public async Task<List<AgentLogInfoModel>> GetAgentLogsAsync()
        {
            var agentLogs = await adminClient.GetAgentLogs();
            // Each agent log entry becomes one model, in the order the client returned them.
            return Helper.GetAgentLogsModel(agentLogs);
        }
    }
}
