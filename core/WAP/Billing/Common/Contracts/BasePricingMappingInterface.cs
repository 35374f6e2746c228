/*
 * Declares a mapping that pairs a pricing profile id with a base profile id, and a repository over
 * those pairs. The repository reads the mappings or base profiles for one profile, lists all
 * mappings, sets or removes one pair, clears every base profile of a profile, and lists the
 * eligible base profile ids.
 */
using System.Collections.Generic;
using SelbeLix.WAP.Billing.Common.DataContracts;
using System.Linq.Expressions;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    #region Interfaces

    public interface IBasePricingProfileMappingData
    {
        int ProfileId { get; set; }
        int BaseProfileId { get; set; }
    }

    #endregion

    public interface IBasePricingMappingRepository : IRepository
    {
        List<int> GetBaseProfileMappingsForId(int id);

        List<BasePricingProfileDataOut> GetBaseProfilesForId(int id);

        List<BasePricingProfileMappingDataOut> GetAllProfileMappings();

        void SetBaseProfile(BasePricingProfileMappingDataIn profileMapIn);

        void RemoveBaseProfile(BasePricingProfileMappingDataIn profileMapIn);

        void RemoveAllBaseProfiles(int profileId);

        List<int> GetEligibleBaseProfileIdsForId(int profileId);
    }
}
