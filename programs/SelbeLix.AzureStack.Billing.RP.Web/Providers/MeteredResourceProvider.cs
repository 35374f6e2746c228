/*
 * Lets the admin screens manage metered resource pricing for a profile: list, get, clone, update
 * and delete meter entries, and check whether formulas are valid. Every method awaits one call on
 * the admin client that the constructor builds from configuration. Results are either cast to
 * MeteredResourcePricingOut, mapped into a MeteredResourceModel, or reduced to a valid or invalid
 * flag.
 */
namespace SelbeLix.AzureStack.Billing.RP.Web.Providers
{
    using System;
    using System.Linq;
    using System.Net.Http;
    using System.Threading.Tasks;
    using SelbeLix.WAP.Billing.ApiClient;
    using Microsoft.Azure.ResourceProvider.Contracts;
    using Contracts;
    using SelbeLix.WAP.Billing.Common;
    using SelbeLix.WAP.Billing.Common.DataContracts;
    using SelbeLix.AzureStack.Billing.RP.Web.Common;
    using SelbeLix.AzureStack.Billing.Extension.DataModels;
    using Microsoft.Azure.ResourceProvider.Contracts.ResourceManagement;

    internal class MeteredResourceProvider
    {
        private readonly SelbeLixBillingAdminClient adminClient;

        internal MeteredResourceProvider()
        {
            var baseUri = new Uri(BillingRpConfiguration.BillingMainRpEndpointBaseUri);
            this.adminClient = new SelbeLixBillingAdminClient(baseUri, BillingRpConfiguration.BillingMainRpEndpointUsername, BillingRpConfiguration.BillingMainRpEndpointPassword);
        }

        /// <summary>
        /// Asks for at most 200 entries with a null second argument and false. It then copies the
        /// page into a new QueryResult, casting each item to MeteredResourcePricingOut, which
        /// throws if an item has another type. totalCount and filteredTotalCount are copied
        /// unchanged, so they can exceed the 200 items returned.
        /// </summary>
        public async Task<Microsoft.WindowsAzure.Management.Models.QueryResult<MeteredResourcePricingOut>> ListMeteredPricingDataAsync(int profileId)
        {
            var query = new Microsoft.WindowsAzure.Management.Models.Query() { Take = 200 };            
            var result = await this.adminClient.ListMeteredPricingData(profileId, null, false, query);
            return new Microsoft.WindowsAzure.Management.Models.QueryResult<MeteredResourcePricingOut>
            {
                items = result.items.Cast<MeteredResourcePricingOut>().ToList(),
                totalCount = result.totalCount,
                filteredTotalCount = result.filteredTotalCount
            };
        }
        
        /// <summary>
        /// Casts the clone result to MeteredResourcePricingOut, so an object of any other type
        /// throws InvalidCastException.
        /// </summary>
        public async Task<MeteredResourcePricingOut> CloneMeteredPricingDataAsync(long id)
        {
            return (MeteredResourcePricingOut)await this.adminClient.CloneMeteredPricingData(id);
        }
       
        public async Task DeleteMeteredPricingDataAsync(long id)
        {
            await this.adminClient.DeleteMeteredPricingData(id);       
        }

        /// <summary>
        /// Fills a new MeteredResourceModel through DataMapper rather than returning the admin
        /// client's object directly.
        /// </summary>
        public async Task<MeteredResourceModel> GetMeteredPricingDataAsync(long id)
        {
            var meterResourceData = new MeteredResourceModel();
            var meterData = await this.adminClient.GetMeteredPricingData(id);
            DataMapper.Map(meterData, meterResourceData);
            return meterResourceData;
        }
        
        public async Task UpdateMeteredPricingDataAsync(MeteredResourcePricing meterData)
        {
            await this.adminClient.UpdateMeteredPricingData(meterData);           
        }

        /// <summary>
        /// Both evaluate methods keep only the IsValid flag from the result and drop any other
        /// detail the admin client returns.
        /// </summary>
        public async Task<bool> EvaluateUnitMultiplierFormulaAsync(string formula)
        {
            var evaluateResult = await this.adminClient.EvaluateUnitMultiplierFormula(formula);
            return evaluateResult.IsValid;
        }

        public async Task<bool> EvaluateCustomFormulaAsync(string formula)
        {
            var evaluateResult = await this.adminClient.EvaluateCustomrFormula(formula);
            return evaluateResult.IsValid;
        }
        
    }
}
