/*
 * Tenant-facing endpoint that only lists user credits. It forwards to a CreditsApiController that
 * it creates when constructed, and returns that list unchanged.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using System.Collections.Generic;
using System.Web.Http;

namespace SelbeLix.WAP.Billing.Api.Controllers.ExternalAPI
{
    public class TenantUserCreditsController : BillingCommonApiController
    {
        /// <summary>
        /// This is built in Init with new, not by Web API. Only its ListUserCredits method is used.
        /// </summary>
        private CreditsApiController creditsApiController;

        public TenantUserCreditsController()
        {
            Init();
        }

        void Init()
        {
            try
            {
                creditsApiController = new CreditsApiController();
            }
            catch (System.Exception)
            { }
        }

        [HttpGet, ActionName("ListUserCredits")]
        public List<UserCreditsInfo> ListUserCredits()
        {
            return creditsApiController.ListUserCredits();
        }        
    }
}
