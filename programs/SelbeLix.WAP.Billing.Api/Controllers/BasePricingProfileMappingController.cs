/*
 * Exposes base pricing profile mappings through Web API by handing each action straight to a
 * BasePricingProfileMappingService built from the inherited RepoFactory. Reads are cached on the
 * server for 30 seconds. The two POST actions change mappings and clear the cached
 * GetAllActivePricingProfilesWithMapping output of PricingCatalogController, so that listing
 * reflects the change.
 */
using SelbeLix.Billing.WAP.Services;
using SelbeLix.WAP.Billing.Api.Models;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Exceptions;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using WebAPI.OutputCache;

namespace SelbeLix.WAP.Billing.Api.Controllers
{
    public class BasePricingProfileMappingController : BillingCommonApiController
    {
        BasePricingProfileMappingService _baseProfileMappingService;
        
        public BasePricingProfileMappingController() : base() 
        {
            Init();
        }

        /// <summary>
        /// Creates the service only while the field is null. The constructor and every action call
        /// it, so an action retries creation when an earlier attempt left the field unset. Any
        /// exception thrown while constructing the service is discarded here.
        /// </summary>
        private void Init()
        {
            try
            {
                if (_baseProfileMappingService == null)
                {
                    _baseProfileMappingService = new BasePricingProfileMappingService(RepoFactory);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Results for a given id can be up to 30 seconds old after SetBaseProfile or
        /// RemoveBaseProfile runs, because those actions invalidate only the other controller's
        /// cached action and not these reads.
        /// </summary>
        [HttpGet]
        [CacheOutput(ServerTimeSpan = 30)]
        public List<int> GetBaseProfilesForId(int id)
        {
            Init();
            return _baseProfileMappingService.GetBaseProfilesForId(id);
        }

        [HttpGet]
        [CacheOutput(ServerTimeSpan = 30)]
        public List<BasePricingProfileMappingDataOut> GetAllProfileMappings()
        {
            Init();
            return _baseProfileMappingService.GetAllProfileMappings();
        }

        [HttpGet]
        [CacheOutput(ServerTimeSpan = 30)]
        public List<BasePricingProfileDataOut> GetBaseProfileDataForId(int id)
        {
            Init();
            return _baseProfileMappingService.GetBaseProfileDataForId(id);
        }

        [HttpPost]
        [InvalidateCacheOutput("GetAllActivePricingProfilesWithMapping", typeof(PricingProfileController))]
        public void SetBaseProfile(BasePricingProfileMappingDataIn profileMapIn)
        {
            Init();
            _baseProfileMappingService.SetBaseProfile(profileMapIn);
        }

        [HttpPost]
        [InvalidateCacheOutput("GetAllActivePricingProfilesWithMapping", typeof(PricingProfileController))]
        public void RemoveBaseProfile(BasePricingProfileMappingDataIn profileMapIn)
        {
            Init();
            _baseProfileMappingService.RemoveBaseProfile(profileMapIn);
        }
    }
}
