/*
 * Exposes two HTTP GET actions, PlanPrice and AddOnPrice, on a controller that builds a
 * VPricingDataService from the inherited RepoFactory when it is constructed. Both actions return
 * an empty string and never consult that service.
 */
using SelbeLix.Billing.WAP.Services;
using SelbeLix.WAP.Billing.Common;
using System;
using System.Net.Http;
using System.Web.Http;

namespace SelbeLix.WAP.Billing.Api.Controllers
{
    public class PlanAddOnPricingController : BillingCommonApiController
    {
        private VPricingDataService _pricingService = null;

        public PlanAddOnPricingController()
        {
            Init();
        }

        /// <summary>
        /// Any exception from constructing the service is discarded, so the controller is still
        /// created and _pricingService stays null.
        /// </summary>
        private void Init()
        {
            if (_pricingService != null) return;
            try
            {
                _pricingService = new VPricingDataService(RepoFactory);
            }
            catch (Exception)
            {
            }
        }

        [HttpGet, ActionName("PlanPrice")]
        public string GetPlanPrice(string id, string region, string username = null)
        {
            return string.Empty;
        }

        [HttpGet, ActionName("AddOnPrice")]
        public string GetAddOnPrice(string id, string region, string username = null, string subscriptionId = null)
        {
            return string.Empty;
        }
    }
}
