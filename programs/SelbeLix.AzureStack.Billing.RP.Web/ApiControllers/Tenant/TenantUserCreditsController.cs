/*
 * Returns the calling user's credits within a subscription. The GET action reads the caller's
 * principal name from a request header and passes it with the subscription id to
 * UserCreditsProvider. It answers with status 200 and the resulting list.
 */
using System;
using System.Net.Http;
using System.Web.Http;
using System.Linq;
using Microsoft.Azure.ResourceProvider.Contracts.ResourceManagement;
using System.Threading.Tasks;
using Microsoft.Azure.ResourceProvider.Common;
using Microsoft.Azure.ResourceProvider.WebApiLayer;
using System.Collections.Generic;
using Microsoft.WindowsAzure.ResourceStack.Common.Extensions;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.AzureStack.Billing.RP.Web.Providers;

namespace SelbeLix.AzureStack.Billing.RP.Web.ApiControllers.Tenant
{
    public class TenantUserCreditsController : ApiController
    {
        readonly UserCreditsProvider userCreditsProvider;

        internal TenantUserCreditsController(UserCreditsProvider userCreditsProvider)
        {
            this.userCreditsProvider = userCreditsProvider;
        }

        [HttpGet]
        [Route("~/subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/locations/{location}/userCredits")]
        public async Task<HttpResponseMessage> ListUserCredits(string subscriptionId)
        {
            // GetValues throws when the header is absent. When the header is present, its first
            // value becomes the user id.
            string userId = this.Request.Headers.GetValues("x-ms-client-principal-name").FirstOrDefault();
            List<UserCreditsInfo> resultList = await userCreditsProvider.GetUserCredits(subscriptionId, userId).ConfigureAwait(false);

            return Request.CreateResponse(System.Net.HttpStatusCode.OK, resultList);
        }
    }
}
