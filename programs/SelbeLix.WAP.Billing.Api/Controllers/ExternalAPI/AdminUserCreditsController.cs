/*
 * Admin-facing credit endpoints that do no work of their own. Each action forwards its arguments
 * to a CreditsApiController that this controller builds when it is constructed, and returns
 * whatever that controller returns.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using System;
using System.Collections.Generic;
using System.Web.Http;

namespace SelbeLix.WAP.Billing.Api.Controllers.ExternalAPI
{
    public class AdminUserCreditsController : BillingCommonApiController
    {
        /// <summary>
        /// This is created with new inside Init rather than resolved by Web API, so it is the same
        /// inner instance for every action on this controller.
        /// </summary>
        private CreditsApiController creditsApiController;

        public AdminUserCreditsController()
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

        /// <summary>
        /// The UserCreditsAPIResponse from the inner call is discarded because this action returns
        /// void. The caller therefore gets no success flag or error message in the body.
        /// </summary>
        [HttpPost, ActionName("AddUserCredits")]
        public void AddUserCredits(UserCreditsInfo credit)
        {
            creditsApiController.AddUserCredits(credit);
        }

        [HttpPost, ActionName("UpdateUserCredits")]
        public void UpdateUserCredits(UserCreditsInfo credit)
        {
            creditsApiController.UpdateUserCredits(credit);
        }

        [HttpGet, ActionName("ListUserCredits")]
        public List<UserCreditsInfo> ListUserCredits()
        {
            return creditsApiController.ListUserCredits();
        }

        [HttpGet, ActionName("ListUserIds")]
        public Dictionary<string, List<String>> ListUserIds()
        {
            return creditsApiController.ListUserIds();
        }

        [HttpGet, ActionName("ListEligibileUsersForAddingCredits")]
        public Dictionary<string, List<String>> ListEligibileUsersForAddingCredits()
        {
            return creditsApiController.ListEligibileUsersForAddingCredits();
        }
    }
}
