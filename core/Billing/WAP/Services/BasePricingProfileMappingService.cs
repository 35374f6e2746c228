/*
 * Keeps the mappings between a pricing profile and its base profiles by passing each call through
 * to the billing repository. Each public method gets a new repository from the factory through
 * CreateRepo and disposes it when its using block ends. Write methods call SaveChanges before that
 * disposal. UpdateBasePricingProfiles brings the stored mappings in line with a requested list: it
 * compares the two sets inside one repository and saves once.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Common;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.Billing.WAP.Services
{
    public class BasePricingProfileMappingService
    {
        public static readonly string LogSourceName = "SelbeLix.WAP.Billing.Core";
        /// <summary>
        /// Only the factory is kept between calls, so no repository or unsaved change outlives a
        /// single method call.
        /// </summary>
        private readonly ISelbeLixBillingRepositoryFactory _repositoryFactory;

        public BasePricingProfileMappingService(ISelbeLixBillingRepositoryFactory repositoryFactory)
        {
            _repositoryFactory = repositoryFactory;
        }

        public List<int> GetBaseProfilesForId(int id)
        {
            using (var db = CreateRepo())
            {
                return db.GetBaseProfileMappingsForId(id);
            }
        }

        public List<BasePricingProfileDataOut> GetBaseProfileDataForId(int id)
        {
            using (var db = CreateRepo())
            {
                return db.GetBaseProfilesForId(id);
            }
        }

        public List<BasePricingProfileMappingDataOut> GetAllProfileMappings()
        {
            using (var db = CreateRepo())
            {
                return db.GetAllProfileMappings();
            }
        }

        public void SetBaseProfile(BasePricingProfileMappingDataIn profileMapIn)
        {
            using (var db = CreateRepo())
            {
                db.SetBaseProfile(profileMapIn);
                db.SaveChanges();
            }
        }

        public void RemoveBaseProfile(BasePricingProfileMappingDataIn profileMapIn)
        {
            using (var db = CreateRepo())
            {
                db.RemoveBaseProfile(profileMapIn);
                db.SaveChanges();
            }
        }

        public void RemoveAllBaseProfiles(int profileId)
        {
            using (var db = CreateRepo())
            {
                db.RemoveAllBaseProfiles(profileId);
                db.SaveChanges();
            }
        }

        public void UpdateBasePricingProfiles(int pricingProfileId, List<int> baseProfileIdsIn)
        {
            UpdateBasePricingProfilesInternal(pricingProfileId, baseProfileIdsIn);
        }

        /// <summary>
        /// A null list leaves the mappings untouched, and an empty list clears them all. Otherwise
        /// stored and requested IDs are compared: with stored {1, 2, 3} and input {2, 4}, mappings
        /// 1 and 3 are removed, 4 is added and 2 is left alone.
        /// </summary>
        void UpdateBasePricingProfilesInternal(int pricingProfileId, List<int> baseProfileIdsIn)
        {
            // if no profiles to update
            if (baseProfileIdsIn == null)
            {
                return;
            }

            if (!baseProfileIdsIn.Any())
            {
                // The empty case goes to RemoveAllBaseProfiles, which opens and saves its own
                // repository, so it does not use the using block below.
                RemoveAllBaseProfiles(pricingProfileId);
                return;
            }

            using (var db = CreateRepo())
            {
                // The stored IDs are read once, before any change, so both loops compare against
                // the state that was there at the start.
                List<int> mappedProfileIds = db.GetBaseProfileMappingsForId(pricingProfileId);

                // Remove from mapping
                foreach (int profileId in mappedProfileIds)
                {
                    if (baseProfileIdsIn.Contains(profileId))
                        continue;

                    var input = new BasePricingProfileMappingDataIn {ProfileId = pricingProfileId, BaseProfileId = profileId};
                    db.RemoveBaseProfile(input);
                }


                // mappedProfileIds is not updated inside this loop, so an ID that appears twice in
                // the input reaches SetBaseProfile twice.
                foreach (int id in baseProfileIdsIn)
                {
                    if (mappedProfileIds.Contains(id))
                        continue;

                    var input = new BasePricingProfileMappingDataIn {ProfileId = pricingProfileId, BaseProfileId = id};
                    db.SetBaseProfile(input);
                }

                // Removals and additions are saved together in one call at the end.
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Each call returns a new repository, and the caller disposes it with a using block.
        /// </summary>
        private ISelbeLixBillingRepository CreateRepo()
        {
            return _repositoryFactory.Create();
        }
    }
}
