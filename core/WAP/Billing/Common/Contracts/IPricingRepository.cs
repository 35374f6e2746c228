/*
 * Lists the data operations for pricing profiles and their metered resource prices, and through
 * IRepository also transactions and saves. Profiles are keyed by Int32 ids and metered prices by
 * Int64 ids, so the two kinds of id are not interchangeable.
 */
using Microsoft.WindowsAzure.Management.Models;

using SelbeLix.WAP.Billing.Common.DataContracts;


namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public interface IPricingRepository : IRepository
    {
        #region Pricing profile

        /// <summary>
        /// profileId is the same Int32 kind of id that ISubscriptionData.PricingProfileId holds.
        /// </summary>
        int GetNumberOfSubscriptionsAssociatedWithPricingProfile(int profileId);
        
        IPricingProfileData GetPricingProfileById(int id);

        System.Collections.Generic.IEnumerable<IPricingProfileData> ListPricingProfileData();

        IPricingProfileData AddPricingProfile(IPricingProfileData pricingData);

        IPricingProfileData UpdatePricingProfile(IPricingProfileData pricingData);

        void DeletePricingProfile(System.Int32 id);

        /// <summary>
        /// Takes the source profile's id and a new display name, and returns an IPricingProfileData
        /// rather than void.
        /// </summary>
        IPricingProfileData ClonePricingProfile(System.Int32 id, System.String newDisplayName);

        /// <summary>
        /// Bulk entry point: one call takes a whole List of MeteredResourcePriceJson for one
        /// profile id, whereas AddMeteredPricingData takes one item.
        /// </summary>
        System.Int32 ImportMeteredResources(int pricingProfileId, System.Collections.Generic.List<MeteredResourcePriceJson> meteredResources);

        System.Collections.Generic.List<System.String> GetPricingProfileProviderNames(int id);

        #endregion

        #region Metered Pricing

        /// <summary>
        /// The only paged read: it takes a Query of grid options plus a profile id, a provider name
        /// and the isOnlyEnabled switch, and wraps the result in QueryResult rather than a plain
        /// sequence.
        /// </summary>
        QueryResult<IMeteredResourcePricingData> ListPaginatedMeteredPricingData(System.Int32 profileId, System.String providerName, System.Boolean isOnlyEnabled, Query gridOptions);

        /// <summary>
        /// The ListMeteredPricingData overloads narrow step by step: no argument, a profile id,
        /// provider plus service type, then also a metered resource name. The string forms bind by
        /// position only, so ListMeteredPricingData("a", "b") takes "a" as providerName and "b" as
        /// serviceType.
        /// </summary>
        System.Collections.Generic.IEnumerable<IMeteredResourcePricingData> ListMeteredPricingData();

        System.Collections.Generic.IEnumerable<IMeteredResourcePricingData> ListMeteredPricingData(int pricingProfileId);

        System.Collections.Generic.IEnumerable<IMeteredResourcePricingData> ListMeteredPricingData(
                                                                       System.String providerName,
                                                                       System.String serviceType);

        System.Collections.Generic.IEnumerable<IMeteredResourcePricingData> ListMeteredPricingData(
                                                            System.String providerName,
                                                            System.String serviceType,
                                                            System.String meteredResourceName);

        IMeteredResourcePricingData GetMeteredResourceFromResourceName(System.String meteredResourceName);

        System.Collections.Generic.IEnumerable<IMeteredResourcePricingData> ListFixedFeeAddOnMeterdPricing(int profileId, string serviceType);

        IMeteredResourcePricingData GetMeteredPricingData(System.Int64 id);

        IMeteredResourcePricingData AddMeteredPricingData(IMeteredResourcePricingData pricingData);

        IMeteredResourcePricingData UpdateMeteredPricingData(IMeteredResourcePricingData pricingData);

        /// <summary>
        /// Unlike UpdateMeteredPricingData, this takes a list of CSPMeteredPricingDataIn for one
        /// profile and returns a Boolean instead of an updated object.
        /// </summary>
        System.Boolean UpdateCSPMeteredPricingData(int pricingProfileId, System.Collections.Generic.List<CSPMeteredPricingDataIn> meteredPricings);

        void DeleteMeteredPricingData(System.Int64 id);

        #endregion
    }
}
