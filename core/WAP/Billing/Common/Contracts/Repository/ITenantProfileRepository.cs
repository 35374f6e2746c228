/*
 * Storage contract for countries and tenant basic profiles that extends IRepository. A profile can
 * be fetched by 64-bit id or by user id string. Profiles can be listed whole or through a LINQ
 * expression filter. An update is made by user id from a TenantBasicProfileUpdateIn, together with
 * the updater's name.
 */
using SelbeLix.WAP.Billing.Common.DataContracts;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace SelbeLix.WAP.Billing.Common.Contracts.Repository
{
    public interface ITenantProfileRepository : IRepository
    {
        ICountryData GetCountryById(Int64 id);
        List<ICountryData> GetCountries();
        ICountryData AddCountry(ICountryData countryData);
        ICountryData UpdateCountry(ICountryData countryData);
        void DeleteCountry(Int64 id);

        ITenantBasicProfile GetTenantProfileById(Int64 id);
        ITenantBasicProfile GetTenantProfileByUserId(String userId);
        String GetTenantProfileUserIdById(Int64 id);

        List<ITenantBasicProfile> GetTenantBasicProfiles();
        /// <summary>
        /// The filter is an expression tree rather than a delegate, so an implementation can
        /// inspect or translate it.
        /// </summary>
        IEnumerable<ITenantBasicProfile> GetTenantBasicProfiles(Expression<Func<ITenantBasicProfile, bool>> filter);
        ITenantBasicProfile AddTenantProfile(ITenantBasicProfile tenantProfile);

        ITenantBasicProfile UpdateTenantProfile(String userId, TenantBasicProfileUpdateIn tenantProfile,string updatedBy);
        /// <summary>
        /// Takes only a currency code, with no user or profile id.
        /// </summary>
        void UpdateCurrencyCodeInTenantProfile(String currencyCode);
        void DeleteTenantProfile(Int64 id);

        List<String> GetCurrencyCodeForUserProfile();

        void ApproveSignupRequest(Int64 id);
        void RejectSignupRequest(Int64 id);
    }
}
