/*
 * Exposes two admin POST actions on resource credits. Both hand their input to a
 * ResourceCreditsService built from the base controller's RepoFactory.
 */
using SelbeLix.Billing.WAP.Services;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using System;

namespace SelbeLix.WAP.Billing.Api.Controllers.Admin
{
    public class AdminResourceCreditsController : BillingCommonApiController
    {
        private readonly ResourceCreditsService _resourceCreditService;
        public AdminResourceCreditsController()
        {
            _resourceCreditService = new ResourceCreditsService(RepoFactory);
        }

        /// <summary>
        /// Returns nothing, so a call that does not throw gets an empty success response.
        /// </summary>
        [System.Web.Http.HttpPost]
        public void AddResourceCredit(ResourceCreditDefinitionInfo creditDefinition)
        {
            _resourceCreditService.AddResourceCreditDefinition(creditDefinition);
        }

        [System.Web.Http.HttpPost]
        public RemainingResourceCreditOut GetRemainingResourceCredit(RemainingResourceCreditIn resourceCreditIn)
        {
            // A null body is rejected here, before the service sees it.
            if (resourceCreditIn == null)
            {
                throw new ArgumentNullException(nameof(resourceCreditIn));
            }

            return _resourceCreditService.GetRemainingResourceCredit(resourceCreditIn);
        }
    }
}
