/*
 * Serves admin CRUD, import, export and clone endpoints for pricing profiles, mostly passing
 * straight through to VPricingDataService. Base-profile links are stored separately through
 * BasePricingProfileMappingService. Read endpoints are output-cached for 30 seconds. Write
 * endpoints name the cached actions, in this and other controllers, whose results they make stale
 * so those caches are dropped. Every action calls Init first, so missing services are built lazily
 * from RepoFactory.
 */
using WebAPI.OutputCache;
using SelbeLix.Billing.WAP.Services;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Contracts;
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

namespace SelbeLix.WAP.Billing.Api.Controllers
{
    public class PricingProfileController : BillingCommonApiController
    {
        VPricingDataService _pricingService;
        BasePricingProfileMappingService _baseProfileMappingService;

        public PricingProfileController()
        {
            Init();
        }

        /// <summary>
        /// Builds only the services that are still null, so repeated calls on one instance are
        /// cheap. Exceptions are swallowed silently, so a failed setup surfaces later as a
        /// NullReferenceException in the calling action.
        /// </summary>
        private void Init()
        {
            try
            {
                if (_pricingService == null)
                {
                    _pricingService = new VPricingDataService(RepoFactory);
                }

                if(null == _baseProfileMappingService)
                {
                    _baseProfileMappingService = new BasePricingProfileMappingService(RepoFactory);
                }
            }
            catch (Exception)
            {
            }
        }

        // GET api/<controller>
        [HttpGet]
        [CacheOutput(ServerTimeSpan = 30)]
        public IEnumerable<PricingProfile> ListPricingProfile()
        {
            Init();
            // Soft-deleted profiles are filtered out before wrapping, so they never reach the
            // caller.
            var pricingProfiles = _pricingService.ListPricingProfileData().Where(p=>!p.IsDeleted).Select(pp => new PricingProfile(pp)).ToList();

            // Populate Provider Names for each pricing profile
            bool isWapDeployment = RPSettingsService.IsWapDeployment();
            foreach (PricingProfile profile in pricingProfiles)
            {
                // Provider names are fetched only for WAP deployments and otherwise left as
                // PricingProfile sets them. Base profile ids are filled in for every profile. Both
                // are one service call per profile, so a list of 20 profiles makes up to 40 extra
                // calls.
                if (isWapDeployment)
                {
                    List<string> providerNames = _pricingService.GetPricingProfileProviderNames(profile.Id);
                    profile.ProviderNames = providerNames;
                }
                List<int> basepricingProfileIds = _baseProfileMappingService.GetBaseProfilesForId(profile.Id);
                profile.BasePricingProfileIds = basepricingProfileIds;
            }
            return pricingProfiles;
        }

        // POST api/<controller>
        [HttpPost]
        [InvalidateCacheOutput("ListPricingProfile")]
        [InvalidateCacheOutput("GetEnabledFeatures", typeof(AdminLicenseController))]
        public void AddPricingProfile(PricingProfile pricingData)
        {
            Init();
            // The mapping update has to follow the add because it needs the id the service
            // assigned to the newly created profile.
            var pp = _pricingService.AddPricingProfile(pricingData);
            _baseProfileMappingService.UpdateBasePricingProfiles(pp.Id, pricingData.BasePricingProfileIds);
            
        }

        // POST api/<controller>
        [HttpPost]
        [InvalidateCacheOutput("ListPricingProfile")]
        [InvalidateCacheOutput("ListOverview", typeof(TenantOverviewController))]
        [InvalidateCacheOutput("ListBillingHistory", typeof(TenantOverviewController))]
        [InvalidateCacheOutput("ListBillingHistory", typeof(AdminBillingUsageController))]
        public void UpdatePricingProfile(PricingProfileIn modifiedPricingData)
        {
            Init();
            // Steps run in a fixed order: save the profile, recompute subscription expiry for it,
            // replace its base-profile links, then, only if requested, push the new promotion
            // settings onto existing subscriptions.
            _pricingService.UpdatePricingProfile(modifiedPricingData, modifiedPricingData.AddOneTimeFeeForExistingSubscriptions);
            _pricingService.SetExpiryDateForSubscription(modifiedPricingData.Id);
            _baseProfileMappingService.UpdateBasePricingProfiles(modifiedPricingData.Id, modifiedPricingData.BasePricingProfileIds);
            if (modifiedPricingData.UpdateExistingSubscriptions)
            {
                UpdatePromoForExistingSubscriptions(modifiedPricingData);
            }
        }

        /// <summary>
        /// Packs the profile's promotion type, credit and period into a PromotionDetails and
        /// applies it to subscriptions tied to that profile id.
        /// </summary>
        private void UpdatePromoForExistingSubscriptions(PricingProfileIn neww)
        {
            var subscriptionsService = RPSettingsService.CreateSubscriptionsService(RepoFactory);
            PromotionDetails promoDetails = new PromotionDetails(neww.PromotionType, neww.PromoCredit, neww.PromoPeriod);
            subscriptionsService.UpdatePromoDetailsForExistingSubscriptions(neww.Id, promoDetails);
        }


        // DELETE api/<controller>/5
        [HttpDelete]
        [InvalidateCacheOutput("ListPricingProfile")]
        [InvalidateCacheOutput("ListMeteredPricingData")]
        [InvalidateCacheOutput("GetAllActivePricingProfilesWithMapping")]        
        public async Task<string> DeletePricingProfile(int id)
        {
            Init();
            // If the awaited delete throws, the exception propagates and the "success" string is
            // not returned.
            await _pricingService.DeletePricingProfile(id);
            return "success";
        }

        [HttpPost]
        [InvalidateCacheOutput("ListPricingProfile")]
        [InvalidateCacheOutput("ListMeteredPricingData")]
        public string ImportPricingProfile(PricingProfileImportIn input)
        {
            Init();
            // Returns whatever string the service produces for the import unchanged.
            return _pricingService.ImportPricingProfile(input);
        }

        [HttpPost]
        [InvalidateCacheOutput("ListPricingProfile")]
        [InvalidateCacheOutput("ListMeteredPricingData")]
        public void UpdateImportedPricingProfile(PricingProfileImportIn input)
        {
            Init();
            _pricingService.UpdateImportedPricingProfile(input);
        }

        [HttpGet]
        public PricingProfileExportOut ExportPricingProfile(int id)
        {
            Init();
            return _pricingService.ExportPricingProfile(id);
        }

        [HttpGet]
        [InvalidateCacheOutput("ListPricingProfile")]
        [InvalidateCacheOutput("ListMeteredPricingData")]
        public IPricingProfileData ClonePricingProfile(int id, string newDisplayName)
        {
            Init();
            return _pricingService.ClonePricingProfile(id, newDisplayName);
        }

        [HttpGet]
        [CacheOutput(ServerTimeSpan = 30)]
        public List<BasePricingProfileMappingDataOut> GetAllActivePricingProfilesWithMapping()
        {
            Init();
            return _pricingService.GetAllActivePricingProfilesWithMapping();
        }

        [HttpGet]
        [CacheOutput(ServerTimeSpan = 30)]
        public List<BasePricingProfileDataOut> ShowEligiblePricingProfilesForId(int id)
        {
            Init();
            return _pricingService.ShowEligiblePricingProfilesForId(id);
        }
    }
}
