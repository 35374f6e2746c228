/*
 * Adds subscriptions after checking license limits. It also lists which subscriptions allow a
 * named operation, going by their stored tenant permission settings. Both actions work through a
 * data context and a SubscriptionsRepository built on it for the call.
 */
using SelbeLix.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public class SubscriptionsController : VConnectCommonController
    {
        public SubscriptionsController() { }

        [ActionName("AddSubscription")]
        [HttpPost]
        public void AddSubscription(SubscriptionInput subscriptionInput)
        {
            var subscription = subscriptionInput.Subscription;
            // A missing subscription is rejected before any database work starts.
            if (subscription == null)
                throw new ArgumentNullException("subscription", "Parameter subscription is required.");
            var quotaService = new QuotasService(RepositoryFactory, true);
            using (var context = GetDataContext())
            {
                // Quota names are resolved to IDs, and the settings for those IDs are attached to
                // the subscription before it is saved.
                var quotaIds = context.GetQuotaIds(subscriptionInput.QuotaNames).ToArray();
                List<QuotaSetting> quotaSettings = quotaService.GetQuotaSettings(quotaIds);

                subscription.QuotaIds = quotaIds;
                subscription.QuotaSettings = quotaSettings;

                // The count plus one is the total once this subscription is added; for example, 9
                // active subscriptions are checked as 10.
                VConnectLicenseManager.CheckMaxActiveSubscriptionCountQuota(context.GetActiveSubscriptionsCount() + 1);
                var activeUsers = context.GetActiveUsers();
                // The active user limit is checked only when the admin is not already an active
                // user, so an existing admin adds no new user.
                if (!activeUsers.Contains(subscriptionInput.Subscription.AdminId))
                {
                    VConnectLicenseManager.CheckMaxActiveUserCountQuota(activeUsers.Count);
                }
                new SubscriptionsRepository(context).AddSubscription(subscription);

            }
        }

        [HttpGet]
        [ActionName("ListSubscriptionsWithTenantPermission")]
        public List<string> ListSubscriptionsWithTenantPermission(string operationName)
        {
            List<string> subsWithPermission = new List<string>();
            using (var context = GetDataContext())
            {
                var subs = new SubscriptionsRepository(context).GetSubscriptions();
                foreach (var sub in subs)
                {
                    // Subscriptions without a TenantPermissions setting are skipped; the setting's
                    // value holds a JSON list of permission entries.
                    var quotaSetting = sub.QuotaSettings.Find(qs => qs.Key == "TenantPermissions");
                    if (quotaSetting != null)
                    {
                        var permQuotaList = JsonConvert.DeserializeObject<List<SubscriptionPermissionQuotaIn>>(quotaSetting.Value);
                        // Find returns the first entry with the matching name, and the
                        // subscription is listed only if that entry is allowed.
                        var perm = permQuotaList.Find(pq => pq.PermissionName == operationName);
                        if (perm != null && perm.IsAllowed)
                        {
                            subsWithPermission.Add(sub.SubscriptionId);
                        }
                    }
                }
            }
            return subsWithPermission;
        }
    }
}
