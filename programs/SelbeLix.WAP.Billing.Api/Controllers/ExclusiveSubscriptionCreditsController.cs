/*
 * Web API controller that hands every action to an ExclusiveSubscriptionCreditsService created on
 * first use from the controller's RepoFactory. The one GET action is cached server-side by
 * WebAPI.OutputCache. Every POST action, whether it adds, updates or deletes, invalidates that
 * cached GET. This way a read that follows a write does not serve stale properties for up to the
 * cache lifetime.
 */
using System.Collections.Generic;
using System.Web.Http;

using SelbeLix.Billing.WAP.Services;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Common;

using Microsoft.WindowsAzure.Management;
using WebAPI.OutputCache;

namespace SelbeLix.WAP.Billing.Api.Controllers
{
    public class ExclusiveSubscriptionCreditsController : BillingCommonApiController
    {
        private ExclusiveSubscriptionCreditsService _exclusiveCreditsService;
        /// <summary>
        /// The service is built once per controller instance and reused by later calls on the same
        /// instance.
        /// </summary>
        private ExclusiveSubscriptionCreditsService ExclusiveCreditsService
        {
            get
            {
                if (_exclusiveCreditsService == null)
                    _exclusiveCreditsService = new ExclusiveSubscriptionCreditsService(this.RepoFactory);
                return _exclusiveCreditsService;
            }
        }

        [HttpGet]
        [CacheOutput(ServerTimeSpan = 30)]
        public List<SubscriptionPropertiesOut> GetSubscriptionPropertiesWithExclusiveCredits(string subscriptionId)
        {
            return ExclusiveCreditsService.GetSubscriptionPropertiesWithExclusiveCredits(subscriptionId);
        }

        [HttpPost]
        [InvalidateCacheOutput("GetSubscriptionPropertiesWithExclusiveCredits")]
        public void AddExclusiveSubscriptionCredits(ExclusiveSubscriptionCreditsIn creditsIn)
        {
            ExclusiveCreditsService.AddExclusiveSubscriptionCredits(creditsIn);
        }

        [HttpPost]
        [InvalidateCacheOutput("GetSubscriptionPropertiesWithExclusiveCredits")]
        public void DeleteExclusiveSubscriptionCredits(ExclusiveSubscriptionCreditsIn creditsIn)
        {
            ExclusiveCreditsService.DeleteExclusiveSubscriptionCredits(creditsIn);
        }

        [HttpPost]
        [InvalidateCacheOutput("GetSubscriptionPropertiesWithExclusiveCredits")]
        public void DeleteExclusiveSubscriptionCreditsById(SubscriptionPropertiesOut subProps)
        {
            // Only the Id of the posted properties object is used; the rest of the body is
            // ignored.
            ExclusiveCreditsService.DeleteExclusiveSubscriptionCreditsById(subProps.Id.Value);
        }

        [HttpPost]
        [InvalidateCacheOutput("GetSubscriptionPropertiesWithExclusiveCredits")]
        public void DeleteSubscriptionPropertyById(SubscriptionPropertiesOut subProps)
        {
            // Unlike the action above, this calls the service's property deletion by id rather
            // than the credits deletion.
            ExclusiveCreditsService.DeleteSubscriptionPropertyById(subProps.Id.Value);
        }

        [HttpPost]
        [InvalidateCacheOutput("GetSubscriptionPropertiesWithExclusiveCredits")]
        public void UpdateExclusiveSubscriptionCredits(ExclusiveSubscriptionCreditsIn creditsIn)
        {
            ExclusiveCreditsService.UpdateExclusiveSubscriptionCredits(creditsIn);
        }
    }
}
