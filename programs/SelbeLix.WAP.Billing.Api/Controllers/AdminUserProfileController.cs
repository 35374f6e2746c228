/*
 * Serves admin HTTP actions over an injected user profile service, which does all of the work. The
 * read actions for tenant profiles, countries and profile settings are output-cached on the server
 * for 100 seconds. The approve, reject and delete actions clear the two cached tenant profile
 * lists here and the per-user profile action of TenantUserProfileController, so later reads see
 * the change. The settings update gets the request's cache provider and hands it to the service.
 */
namespace SelbeLix.WAP.Billing.Api.Controllers
{
    using SelbeLix.Billing.WAP;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Web.Http;
    using System.Web.Http.Description;
    using Newtonsoft.Json;
    using SelbeLix.Infra.Logger;
    using Unity;
    using SelbeLix.WAP.Billing.Common.Contracts;
    using SelbeLix.Billing.WAP.Services;
    using SelbeLix.WAP.Billing.Common.DataContracts;
    using System.Configuration;
    using SelbeLix.WAP.Billing.Common;
    using WebAPI.OutputCache;
    using SelbeLix.WAP.Billing.Common.Settings;
    using System.Threading.Tasks;

   
  
    public class AdminUserProfileController : BillingCommonApiController
    {
        
       
        /// <summary>
        /// Set through Unity property injection; every action calls it, so it must be set before
        /// any request is handled.
        /// </summary>
        [Dependency]
        public UserProfileService _userProfileService { get; set; }
        #region Private functions

        /// <summary>
        /// Looks up the output cache provider registered in this controller's HttpConfiguration for
        /// the given request.
        /// </summary>
        private WebApi.OutputCache.Core.Cache.IApiOutputCache GetCacheProvider(HttpRequestMessage request)
        {
            var config = this.Configuration.CacheOutputConfiguration();
            return config.GetCacheOutputProvider(request);
        }

        #endregion

        [HttpGet]
        [CacheOutput(ServerTimeSpan = 100)]
        public  IEnumerable<TenantBasicProfile> GetTenantBasicProfiles()
        {
            // Wraps each profile from the service in a TenantBasicProfile and builds the list at
            // once, so the cached response holds finished data instead of a deferred query.
            return _userProfileService.GetTenantBasicProfiles().Select(up =>
            {
                return new TenantBasicProfile(up);
            }).ToList();
        }

        [HttpGet]
        [CacheOutput(ServerTimeSpan = 100)]
        public List<TenantFullProfile> GetTenantFullProfiles()
        {
            return _userProfileService.GetTenantFullProfiles();
        }

        /// <summary>
        /// Approving a request changes tenant data, so all three cached profile actions are
        /// cleared; "success" is returned only when the service call does not throw.
        /// </summary>
        [HttpGet]
        [InvalidateCacheOutput("GetTenantBasicProfiles")]
        [InvalidateCacheOutput("GetTenantFullProfiles")]
        [InvalidateCacheOutput("GetTenantProfileByUserId", typeof(TenantUserProfileController))]
        public string ApproveSignupRequest(long id)
        {
            _userProfileService.ApproveSignupRequest(id);
            return "success";
        }

        /// <summary>
        /// Clears the same three caches as approval.
        /// </summary>
        [HttpGet]
        [InvalidateCacheOutput("GetTenantBasicProfiles")]
        [InvalidateCacheOutput("GetTenantFullProfiles")]
        [InvalidateCacheOutput("GetTenantProfileByUserId", typeof(TenantUserProfileController))]
        public string RejectSignupRequest(long id)
        {
            _userProfileService.RejectSignupRequest(id);
            return "success";
        }

        /// <summary>
        /// Uses HTTP DELETE but clears the same three caches as approve and reject.
        /// </summary>
        [HttpDelete]
        [InvalidateCacheOutput("GetTenantBasicProfiles")]
        [InvalidateCacheOutput("GetTenantFullProfiles")]
        [InvalidateCacheOutput("GetTenantProfileByUserId", typeof(TenantUserProfileController))]
        public string DeleteUserProfile(long id)
        {
            _userProfileService.DeleteUserProfile(id);
            return "success";
        }

        [HttpGet]
        [CacheOutput(ServerTimeSpan = 100)]
        public IEnumerable<ICountryData> GetCountries()
        {
            // Returns only the Countries part of the profile creation options.
            return _userProfileService.GetCreateUserProfileOptions().Countries;
            
        }

        [HttpGet]
        [CacheOutput(ServerTimeSpan = 100)]
        public UserProfileSettingsOut GetUserProfileSettings()
        {
            
            return _userProfileService.GetUserProfileSettings();
        }

        /// <summary>
        /// Has no cache attribute; the service gets the request's cache provider with the new
        /// settings.
        /// </summary>
        [HttpPut]
        public async Task<UserProfileSettingsOut> UpdateUserProfileSettings(UserProfileSettingsOut userProfileSettingsIn)
        {
            var cache = GetCacheProvider(Request);
            return await _userProfileService.UpdateUserProfileSettings(userProfileSettingsIn, cache);
        }
    }
}
