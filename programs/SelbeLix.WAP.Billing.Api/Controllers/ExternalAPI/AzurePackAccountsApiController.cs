/*
 * HTTP endpoints for creating accounts and suspending or unsuspending subscriptions, all delegated
 * to a BillingProvidersService. The service is built once in the constructor from the base
 * controller's RepoFactory. Each action awaits the service and turns any exception into a failed
 * response object, so the request itself completes normally.
 */
using SelbeLix.Billing.WAP.Services.API;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts.API;
using System;
using System.Threading.Tasks;
using System.Web.Http;


namespace SelbeLix.WAP.Billing.Api.Controllers.ExternalAPI
{
    public class AzurePackAccountsApiController : BillingCommonApiController
    {
        private BillingProvidersService _billingProvidersService;

        public AzurePackAccountsApiController()
        {
            Init();
        }

        void Init()
        {
            // The constructor is the only caller, so the field is still null at this point and the
            // service is always built here.
            if (_billingProvidersService != null) return;
            try
            {
                _billingProvidersService = new BillingProvidersService(RepoFactory);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// The service's response is returned unchanged. Its IsSuccess flag only chooses whether
        /// the message is logged as info or as an error.
        /// </summary>
        [HttpPost, ActionName("createaccount")]
        public async Task<CreateAccountResponse> CreateAccount(NewAccountDetails accountIn)
        {
            var logSourceName = this.GetType().Name;
            try
            {
                var ret = await _billingProvidersService.CreateAccount(accountIn);

                if (ret.IsSuccess)
                {
                    Log.WriteInfo(logSourceName, "AzurePackAccountsApiController - Success. Response: " + ret.Message);
                }
                else
                {
                    Log.WriteError(logSourceName, "AzurePackAccountsApiController - Error. Response: " + ret.Message);
                }

                return ret;
            }
            catch (Exception ex)
            {
                // The full exception text, with its stack trace, goes to the log and is also
                // copied into the Exception field of the response.
                Log.WriteError(logSourceName, "AzurePackAccountsApiController - Exception: " + ex.ToString());

                return new CreateAccountResponse() { IsSuccess = false, Message = ex.Message, Exception = ex.ToString() };
            }
        }
       
        /// <summary>
        /// Only SubscriptionId is read from the posted body. Unlike CreateAccount, neither outcome
        /// is logged here.
        /// </summary>
        [HttpPost, ActionName("unsuspendsubscription")]
        public async Task<APIResponse> UnSuspendSubscription(ClientSubscription clientSubscription)
        {
            try
            {
                return await _billingProvidersService.UnsuspendSubscription(clientSubscription.SubscriptionId);
            }
            catch (Exception ex)
            {
                return new APIResponse() { IsSuccess = false, Message = ex.Message, Exception = ex.ToString() };
            }

     
        }
        /// <summary>
        /// This mirrors UnSuspendSubscription step for step. Only the service method it calls
        /// differs.
        /// </summary>
        [HttpPost, ActionName("suspendsubscription")]
        public async Task<APIResponse> SuspendSubscription(ClientSubscription clientSubscription)
        {
            try
            {
                return await _billingProvidersService.SuspendSubscription(clientSubscription.SubscriptionId);
            }
            catch (Exception ex)
            {
                return new APIResponse() { IsSuccess = false, Message = ex.Message, Exception = ex.ToString() };
            }


        }       
    }
}
