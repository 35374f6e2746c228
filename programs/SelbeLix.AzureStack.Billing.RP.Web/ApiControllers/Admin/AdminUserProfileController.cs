/*
 * Maps admin HTTP routes for user profiles onto AdminUserProfileProvider calls. A GET lists tenant
 * basic profiles, two PUTs approve or reject a signup request, and a DELETE removes a profile.
 * Each action awaits its provider call and then answers 200, carrying either the listed profiles
 * or a fixed confirmation string. A provider call that throws does so before any response is
 * built. The subscriptionId segment must satisfy the guid constraint for any of these routes to be
 * selected.
 */
using SelbeLix.AzureStack.Billing.RP.Contracts;
using SelbeLix.AzureStack.Billing.RP.Web.Providers;
using SelbeLix.WAP.Billing.Common.Contracts;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

namespace SelbeLix.AzureStack.Billing.RP.Web.ApiControllers.Admin
{
    public class AdminUserProfileController : ApiController
    {
        private readonly AdminUserProfileProvider adminUserProfileProvider;

        internal AdminUserProfileController(AdminUserProfileProvider adminUserProfileProvider)
        {
            this.adminUserProfileProvider = adminUserProfileProvider;
        }

        [HttpGet]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/adminUserProfiles")]
        public async Task<HttpResponseMessage> GetTenantBasicProfilesAsync(string subscriptionId, string location)
        {
            var adminUserProfiles = await adminUserProfileProvider.GetTenantBasicProfilesAsync().ConfigureAwait(false);

            return Request.CreateResponse(HttpStatusCode.OK, adminUserProfiles);
        }


        /// <summary>
        /// userProfileId has no route constraint, so the segment is converted to long during
        /// parameter binding rather than during route matching. The same holds for the reject and
        /// delete actions below.
        /// </summary>
        [HttpPut]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/adminUserProfiles/{userProfileId}/approveSignupRequest")]
        public async Task<HttpResponseMessage> ApproveSignupRequestAsync(string subscriptionId, string location, long userProfileId)
        {
            // The confirmation text is returned only after this await finishes, so the client sees
            // approval only once the provider call has completed.
            await adminUserProfileProvider.ApproveSignupRequestAsync(userProfileId).ConfigureAwait(false);

            return Request.CreateResponse(HttpStatusCode.OK, "Approved User Profile");
        }

        [HttpPut]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/adminUserProfiles/{userProfileId}/rejectSignupRequest")]
        public async Task<HttpResponseMessage> RejectSignupRequestAsync(string subscriptionId, string location, long userProfileId)
        {
            await adminUserProfileProvider.RejectSignupRequestAsync(userProfileId).ConfigureAwait(false);

            return Request.CreateResponse(HttpStatusCode.OK, "Rejected User Profile");
        }

        [HttpDelete]
        [Route("subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/adminUserProfiles/{userProfileId}/deleteUserProfile")]
        public async Task<HttpResponseMessage> DeleteUserProfileAsync(string subscriptionId, string location, long userProfileId)
        {
            await adminUserProfileProvider.DeleteUserProfileAsync(userProfileId).ConfigureAwait(false);

            return Request.CreateResponse(HttpStatusCode.OK, "Deleted User Profile");
        }
    }
}
