/*
 * Exposes admin HTTP endpoints for notification rules and the notification outbox, passing each
 * call to one NotificationsService built from the base controller's RepoFactory when the
 * controller is constructed. Write actions use output-cache invalidation so that cached ListRules
 * and ListOutbox responses are dropped after rules or notifications change. Rule writes are
 * validated before they reach the service.
 */
using SelbeLix.Billing.WAP.Services;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Alerts;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using WebAPI.OutputCache;

namespace SelbeLix.WAP.Billing.Api.Controllers
{
    public class AdminNotificationsController : BillingCommonApiController
    {
        /// <summary>
        /// Assigned only by Init, which runs from the constructor; unlike the pricing controller,
        /// the actions here do not call Init again.
        /// </summary>
        NotificationsService _service;
        public AdminNotificationsController()
        {
            Init();
        }

        private void Init()
        {
            // Returns early once the service exists, so repeated calls construct it only once.
            if (_service != null)
                return;

            try
            {
                _service = new NotificationsService(RepoFactory);
            }
            catch (Exception)
            {

            }
        }

        [HttpGet]
        public IEnumerable<NotificationRuleOut> ListRules()
        {
            return _service.ListAdminRules();
        }

        [HttpPost]
        [InvalidateCacheOutput("ListRules")]
        [InvalidateCacheOutput("GetEnabledFeatures", typeof(AdminLicenseController))]
        public void AddRule(NotificationRuleIn input)
        {
            // Validation runs first, so its ArgumentException stops the request before the service
            // is touched.
            ValidateRuleInput(input);
            _service.AddRule(input);
        }

        [HttpPost]
        [InvalidateCacheOutput("ListRules")]
        public void UpdateRule(NotificationRuleIn input)
        {
            ValidateRuleInput(input);
            _service.UpdateRule(input);
        }

        private static void ValidateRuleInput(NotificationRuleIn input)
        {
            if (!EmailHelper.IsValidEmailsCSV(input.NotificationEmails, true))
                throw new ArgumentException("Invalid Additional Email Ids (CSV): " + input.NotificationEmails);
        }

        [HttpPost]
        [InvalidateCacheOutput("ListRules")]
        public void DeleteRule([FromBody]int id)
        {
            _service.DeleteRule(id);
        }

        [HttpGet]
        [InvalidateCacheOutput("ListRules")]
        public void ClearAllAlertRules()
        {
            _service.ClearAllAdminAlertRules();
        }

        [HttpGet]
        public IEnumerable<NotificationEvent> ListOutbox()
        {
            return _service.ListNotificationsForAdmin();
        }

        [HttpGet]
        [InvalidateCacheOutput("ListOutbox")]
        public void ClearAllNotifications()
        {
            _service.ClearAllAdminNotifications();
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
