/*
 * Exposes subscription mappings over Web API by passing each request to one SubscriptionsService
 * built from the controller's repository factory. Each action first calls Init, and the three
 * write actions invalidate cached output of GetAllSubscriptionMappingOut.
 */
using SelbeLix.Billing.WAP.Services;
using SelbeLix.WAP.Billing.Common.DataContracts;
using System;
using System.Net.Http;
using System.Web.Http;
using WebAPI.OutputCache;

namespace SelbeLix.WAP.Billing.Api.Controllers
{
    public class SubscriptionMapperController : BillingCommonApiController
    {
        private SubscriptionsService _subscriptionService;
        public static readonly string LogSourceName = "SelbeLix.WAP.Billing.Core";

        public SubscriptionMapperController() :base()
        {
            Init();
        }

        private void Init()
        {
            try
            {
                // An exception from construction is swallowed below, leaving the field null, so a
                // later Init call in the same request tries again.
                if(_subscriptionService == null)
                {
                    _subscriptionService = new SubscriptionsService(RepoFactory);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Invalidating after the add keeps a later read from being served a stale mapping list.
        /// </summary>
        [HttpPost]
        [InvalidateCacheOutput(nameof(GetAllSubscriptionMappingOut))]
        public void AddSubscriptionMapping(SubscriptionMapperIn subMapIn)
        {
            Init();

            _subscriptionService.AddSubscriptionMapping(subMapIn);
        }

        [HttpPost]
        [InvalidateCacheOutput(nameof(GetAllSubscriptionMappingOut))]
        public void UpdateRegisteredSubscriptionId(SubscriptionMapperIn subMapIn)
        {
            Init();

            _subscriptionService.UpdateRegisteredSubscriptionId(subMapIn);
        }

        /// <summary>
        /// The id, a simple type, binds from the URI.
        /// </summary>
        [HttpDelete]
        [InvalidateCacheOutput(nameof(GetAllSubscriptionMappingOut))]
        public void DeleteSubscriptionMapping(int id)
        {
            Init();
            _subscriptionService.DeleteSubscriptionMapping(id);
        }

        [HttpGet]
        public SubscriptionMapperOut GetAllSubscriptionMappingOut()
        {
            Init();
            return _subscriptionService.GetAllSubscriptionMappingOut();
        }
    }
}
