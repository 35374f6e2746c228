/*
 * Defines the contract for tenant profiles: basic and full listings, lookup by user id, and signup
 * approval, rejection and notification by profile id. It also covers create, update and delete,
 * where create and update record who acted. Profile settings are read synchronously, but updated
 * asynchronously with an output cache provider supplied by the caller.
 */
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Settings;
using System.Collections.Generic;
using System.Threading.Tasks;
using WebApi.OutputCache.Core.Cache;

namespace SelbeLix.Billing.WAP.Services.Contracts
{
    public interface IUserProfileService
    {
        IEnumerable<TenantBasicProfile> GetTenantBasicProfiles();
        List<TenantFullProfile> GetTenantFullProfiles();
        TenantFullProfile GetTenantProfileByUserId(string userId);
        void ApproveSignupRequest(long tenantProfileId);
        void RejectSignupRequest(long tenantProfileId);
        void DeleteUserProfile(long tenantProfileId);
        ITenantBasicProfile CreateUserProfile(TenantBasicProfileIn tenantBasicProfileIn, string createdBy);
        /// <summary>
        /// This line declares two members: UpdateTenantProfile and GetCreateUserProfileOptions.
        /// </summary>
        ITenantBasicProfile UpdateTenantProfile(string userId, TenantBasicProfileUpdateIn tenantBasicProfileIn, string updatedBy); CreateUserProfileOption GetCreateUserProfileOptions();
        UserProfileSettingsOut GetUserProfileSettings();
        Task<UserProfileSettingsOut> UpdateUserProfileSettings(UserProfileSettingsOut userProfileSettingsIn, IApiOutputCache cacheProvider);
        void SendSignupEmailNotification(long tenantProfileId);
    }
}
