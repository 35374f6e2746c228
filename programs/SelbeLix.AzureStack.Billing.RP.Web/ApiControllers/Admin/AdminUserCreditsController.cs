/*
 * Exposes two admin GET endpoints over user credits. Each one awaits a UserCreditsProvider call
 * and returns the result as a 200 response. The provider is supplied once through the constructor
 * and shared by both actions.
 */
using SelbeLix.AzureStack.Billing.RP.Web.Providers;
using SelbeLix.WAP.Billing.Common.Contracts;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

namespace SelbeLix.AzureStack.Billing.RP.Web.ApiControllers.Admin
{
    public class AdminUserCreditsController : ApiController
    {
        private readonly UserCreditsProvider userCreditsProvider;

        internal AdminUserCreditsController(UserCreditsProvider userCreditsProvider)
        {
            this.userCreditsProvider = userCreditsProvider;
        }

        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{locationName}/userCredits")]
        public async Task<HttpResponseMessage> ListUserCredits(string subscriptionId, string locationName)
        {
            // The 200 response below is built only after this await completes. If the provider
            // throws, the exception propagates and no response is produced here.
            var userCreditsInfoList = await userCreditsProvider.ListUserCredits().ConfigureAwait(false);
            userCreditsInfoList.Select(i => i.UserId).ToList();
            return Request.CreateResponse(HttpStatusCode.OK, userCreditsInfoList);
        }

        /// <summary>
        /// Get Credits given to user
        /// </summary>
        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{locationName}/usercredits/{userId}/currencySymbol/{isoCurrencySymbol}/ListUserCredits")]
        public async Task<HttpResponseMessage> GetUserCreditsById(string subscriptionId, string locationName, string userId, string isoCurrencySymbol)
        {
            // userId and isoCurrencySymbol are passed straight from the route to the provider.
            // Whatever the provider returns, including null, is sent unchanged as the 200 body.
            var userCreditsInfo = await userCreditsProvider.GetUserCreditsById(userId, isoCurrencySymbol).ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK, userCreditsInfo);
        }


    }
}
