/*
 * Exposes account and subscription operations to the billing API. CreateAccount picks a billing
 * provider by name and delegates to it. SuspendSubscription and UnsuspendSubscription toggle a
 * subscription through the WAP admin client and turn any failure into an error APIResponse instead
 * of throwing. Each public call opens its own repository and disposes it after the awaited work
 * finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Contracts.API;
using SelbeLix.WAP.Billing.Common.WAP;
using SelbeLix.Billing.WAP.BillingProviders;

namespace SelbeLix.Billing.WAP.Services.API
{
    public class BillingProvidersService
    {
        private readonly ISelbeLixBillingRepositoryFactory _repositoryFactory;
        private readonly List<IBillingProvider> _billingProviders;

        public BillingProvidersService(ISelbeLixBillingRepositoryFactory repositoryFactory)
        {
            _repositoryFactory = repositoryFactory;
            // The list holds one entry, WHMCSBillingProvider, fixed at construction.
            _billingProviders = new List<IBillingProvider>();
            _billingProviders.Add(new WHMCSBillingProvider());
        }

        public async Task<CreateAccountResponse> CreateAccount(NewAccountDetails accountIn)
        {
            using (var repo = _repositoryFactory.Create())
            {
                // Single throws InvalidOperationException when no provider, or more than one, has
                // the requested name.
                var billingProvider = _billingProviders.Single(bp => bp.ProviderName == accountIn.ProviderName);

                var billingProviderAccountHelper = new BillingProviderAccountHelper();

                var ret = await billingProvider.CreateSubscription(accountIn, repo, billingProviderAccountHelper);
                // IsSuccess is true whenever the provider call returns; a failure there surfaces
                // as an exception, not as a response flag.
                var apiResponse = new CreateAccountResponse { IsSuccess = true };
                apiResponse.Result = ret;
                return apiResponse;
            }
        }

        public async Task<APIResponse> UnsuspendSubscription(string subscription)
        {
            using (var repo = _repositoryFactory.Create())
            {
                return await EnableOrSuspendSubscription(subscription, true, repo);
            }
        }
        public async Task<APIResponse> SuspendSubscription(string subscription)
        {
            using (var repo = _repositoryFactory.Create())
            {
                return await EnableOrSuspendSubscription(subscription, false, repo);
            }
        }

        private static async Task<APIResponse> EnableOrSuspendSubscription(string subscription, bool isEnable, ISelbeLixBillingRepository repo)
        {
            if (string.IsNullOrWhiteSpace(subscription))
            {
                // Blank or whitespace ids are rejected before any call to WAP.
                return APIResponse.GetErrorResponse("'SubscriptionID' custom field is empty.", null);
            }

            try
            {
                await EnableDisableSubscription(subscription, isEnable);
            }
            catch (Exception ex)
            {
                // The full exception is logged, and only its message goes back in the response.
                Log.WriteError(typeof(BillingProvidersService).Name, 
                    "Error enabling/disabling subscription in WAP. Subscription Id: {0}.\nError:\n{1}", subscription, ex);
                return APIResponse.GetErrorResponse(ex.Message, null);
            }

            return new APIResponse { IsSuccess = true };
        }

        private static async Task EnableDisableSubscription(string subscriptionId, bool isEnable)
        {
            var adminClient = WAPAdminHelper.GetWAPHelper().GetAdminClient();
            // true enables the subscription and false disables it; UnsuspendSubscription passes
            // true and SuspendSubscription passes false.
            if (isEnable)
            {
                await adminClient.EnableSubscriptionAsync(subscriptionId);
            }
            else
            {
                await adminClient.DisableSubscriptionAsync(subscriptionId);
            }
        }

    }
}
