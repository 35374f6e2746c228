/*
 * Exposes tenant user profiles over HTTP by passing each request to the injected
 * UserProfileService. Reads are cached on the server for 100 seconds, and creating or updating a
 * profile clears the cached profile lookups so later reads see the change.
 */
using System;
using System.Web.Http;
using Unity;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.Billing.WAP.Services;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Common;
using System.Net;
using System.Net.Http;
using WebAPI.OutputCache;


namespace SelbeLix.WAP.Billing.Api.Controllers
{
    public class TenantUserProfileController : BillingCommonApiController
    {
        /// <summary>
        /// Unity sets this after construction, and every action uses it.
        /// </summary>
        [Dependency]
        public UserProfileService _userProfileService { get; set; }

        
        [HttpGet]
        [CacheOutput(ServerTimeSpan = 100)]
        public TenantFullProfile GetTenantProfileByUserId(String userId)
        {
            TenantFullProfile tenantFullProfile = _userProfileService.GetTenantProfileByUserId(userId);
            // Null means no profile, so the caller gets a 404 with this reason phrase instead of
            // an empty 200 response.
            if(tenantFullProfile == null)
            {
                String errorMessage = string.Format("User Profile for user id '{0}' was not found", userId);
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    ReasonPhrase = errorMessage
                });
            }

            return tenantFullProfile;
        }




        [HttpPost]
        [InvalidateCacheOutput("GetTenantProfileByUserId")]
        public ITenantBasicProfile CreateUserProfile(String userId, TenantBasicProfileIn tenantBasicProfile)
        {
            // The id from the request replaces any UserId sent in the body.
            tenantBasicProfile.UserId = userId;
            return _userProfileService.CreateUserProfile(tenantBasicProfile, "Tenant");
        }



        [HttpPut]
        [InvalidateCacheOutput("GetTenantProfileByUserId")]
        public ITenantBasicProfile UpdateTenantProfile(String userId, TenantBasicProfileUpdateIn tenantBasicProfile)
        {
            return _userProfileService.UpdateTenantProfile(userId, tenantBasicProfile, "Tenant");
        }


        /// <summary>
        /// With no arguments, each of these caches holds one response for all callers, and profile
        /// writes do not clear it.
        /// </summary>
        [HttpGet]
        [CacheOutput(ServerTimeSpan = 100)]
        public CreateUserProfileOption GetCreateUserProfileOptions()
        {
            return _userProfileService.GetCreateUserProfileOptions();
        }


        [HttpGet]
        [CacheOutput(ServerTimeSpan = 100)]
        public UserProfileSettingsOut GetUserProfileSettings()
        {
            return _userProfileService.GetUserProfileSettings();
        }


    }
}
