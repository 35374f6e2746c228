/*
 * Serves notification rules and sent notifications for a tenant's subscriptions by passing each
 * request on to a NotificationsService. The subscription service decides which subscriptions a
 * user may see before rules or notifications are listed. Actions that change rules clear the
 * cached ListRules output, and actions that change notifications clear the cached ListOutbox
 * output, so later GETs return current data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using Unity;
using Microsoft.WindowsAzure.Server.Management;
using WebAPI.OutputCache;
using SelbeLix.Infra.Operations.DeploymentService;
using SelbeLix.WAP.Billing.Common.Operations;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Alerts;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Providers;
using SelbeLix.WAP.Billing.Common.Reporting;

namespace SelbeLix.WAP.Billing.Api.Controllers
{
    public class TenantNotificationsController : BillingCommonApiController
    {
        /// <summary>
        /// Created once by Init in the constructor from the inherited RepoFactory, and every action
        /// calls it.
        /// </summary>
        private SelbeLix.Billing.WAP.Services.NotificationsService _service;
        /// <summary>
        /// Unity sets this by property injection after the constructor runs, so it is only used
        /// inside actions and never in Init.
        /// </summary>
        [Dependency]
        public SelbeLix.Billing.WAP.Services.Contracts.ISubscriptionsService _subService { get; set; }

        public TenantNotificationsController()
        {
            Init();
        }

        private void Init()
        {
            if (_service != null)
                return;

            try
            {
                _service = new SelbeLix.Billing.WAP.Services.NotificationsService(RepoFactory);
            }
            catch (Exception e)
            {
            }
        }
        [HttpGet]
        public IEnumerable<NotificationRuleOut> ListRules(String subscriptionId, string userId)
        {
            // The user's subscriptions are sorted by SubscriptionID and then cut down to those
            // that qualify as co-admin subscriptions, and only their IDs go to ListRules.
            var userSubscriptions = _subService.GetUAndBCoAdminSubscriptions(userId).OrderBy(i => i.SubscriptionID).ToList();
            var coadminSubs= _subService.GetEligibleCoAdminSubsForTenant(userSubscriptions);
            return _service.ListRules(userId, coadminSubs.Select(i => i.SubscriptionID).ToList());
        }
		[HttpPost]
		public IEnumerable<NotificationRuleOut> ListRulesForSubscriptions(String subscriptionId, string userId,List<string> subscriptionIdList)
		{
            // Requested IDs are first limited to those valid for the logged-in user, and then
            // subscriptions the user administers are removed. For example, if A, B and C are
            // requested, A and B are valid and the user is AdminId of B, only A goes on to the
            // co-admin eligibility check.
            var eligibleSubscriptionList = SubscriptionHelper.GetValidSubscriptionIdsForLoggedInUser(_subService, subscriptionIdList);
            var uncommonSubscriptionIds = _subService.GetSubscriptions(s => s.AdminId == userId).Select(i => i.SubscriptionId).ToList();
            var subscriptionsNotAddedAsUser = eligibleSubscriptionList.Except(uncommonSubscriptionIds).ToList();

            var eligibleSubsIds = _subService.GetEligibleCoAdminSubIdsForTenant(subscriptionsNotAddedAsUser);

            return _service.ListRules(userId, eligibleSubsIds);
		}
        
        /// <summary>
        /// Clears the cached ListRules responses so the new rule shows up on the next listing.
        /// </summary>
        [HttpPost]
        [InvalidateCacheOutput("ListRules")]
        public void AddRule(string subscriptionId, NotificationRuleIn input)
        {
            ValidateRuleInput(subscriptionId, input);
            _service.AddRule(input);
        }
        [HttpPost]
        [InvalidateCacheOutput("ListRules")]
        public void UpdateRule(string subscriptionId, NotificationRuleIn input)
        {
            ValidateRuleInput(subscriptionId, input);
            _service.UpdateRule(input);
        }

        /// <summary>
        /// Shared by AddRule and UpdateRule, so it throws ArgumentException before anything is
        /// written. The subscription in the route must match the one in the body, and
        /// NotificationEmails must pass the CSV email check.
        /// </summary>
        private static void ValidateRuleInput(string subscriptionId, NotificationRuleIn input)
        {
            if (subscriptionId != input.SubscriptionId)
                throw new ArgumentException("Invalid subscription Id");

            if (!EmailHelper.IsValidEmailsCSV(input.NotificationEmails, true))
                throw new ArgumentException("Invalid Additional Email Ids (CSV): " + input.NotificationEmails);
        }

        [HttpDelete]
        [InvalidateCacheOutput("ListRules")]
        public void DeleteRule(int id)
        {
            _service.DeleteRule(id);
        }
        
        [HttpPost]
        [InvalidateCacheOutput("ListRules")]
        public void ClearAllAlertRules(String subscriptionId)
        {
            _service.ClearAllAlertRules(subscriptionId);
        }

        /// <summary>
        /// userId defaults to null when the query omits it and is passed on unchanged.
        /// </summary>
        [HttpGet]
        public IEnumerable<NotificationEvent> ListOutbox(String subscriptionId, string userId = null)
        {
            return _service.ListNotifications(subscriptionId, userId);
        }

        [HttpPost]
        public IEnumerable<NotificationEvent> ListNotificationsForSubscriptions(String subscriptionId, string userId, List<string> subscriptionIdList)
        {
            // Unlike ListRulesForSubscriptions, it only checks that the subscriptions are valid
            // for the user and applies no admin exclusion or co-admin filter.
            var eligibleSubscriptionList = SubscriptionHelper.GetValidSubscriptionIdsForLoggedInUser(_subService, subscriptionIdList);
            return _service.GetNotificationsForUser(userId, eligibleSubscriptionList);
        }


        /// <summary>
        /// The subscription ID is read from the request body, not the URL, and the cached
        /// ListOutbox output is cleared afterwards.
        /// </summary>
        [HttpPost]
        [InvalidateCacheOutput("ListOutbox")]
        public void ClearAllNotifications([FromBody]String subscriptionId)
        {
            _service.ClearAllNotifications(subscriptionId);
        }
        [HttpPost]
        [InvalidateCacheOutput("ListOutbox")]
        public void DeleteNotification([FromBody]long id)
        {
            _service.DeleteNotification(id);
        }
        [HttpPost]
        [InvalidateCacheOutput("ListOutbox")]
        public void DismissNotification([FromBody]long id)
        {
            _service.DismissNotification(id);
        }
    }

}
