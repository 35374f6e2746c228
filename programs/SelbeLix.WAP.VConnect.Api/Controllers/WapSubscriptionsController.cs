/*
 * Web API endpoints that list, read, add, update and delete subscriptions and report their usage.
 * Each call opens its own data context and passes storage work to SubscriptionsRepository. Adding
 * a subscription, or updating one that is not stored yet, first runs license checks. The active
 * subscription count plus one is always checked. The active user count plus one is checked only
 * when the subscription's admin is not already an active user. UsageSummary turns the stored quota
 * usage into four rows: virtual machines, CPU cores, memory and storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using SelbeLix.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.Api.Security;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Common.Tenant;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories.Quotas;
using SelbeLix.WAP.VConnect.Public.Contracts.Tenant;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using Microsoft.WindowsAzurePack.Samples.DataContracts;
using Microsoft.WindowsAzure.Server.Management;
using Subscription = SelbeLix.ApiClient.DataContracts.Subscription;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public class WapSubscriptionsController : VConnectCommonController
    {
        #region contructor and initailization
        public WapSubscriptionsController() { }
        #endregion

        #region Web API Methods
        [HttpGet]
        public List<Subscription> GetSubscriptionList()
        {
            using (var data = GetDataContext())
            {
                SubscriptionsRepository repository = new SubscriptionsRepository(data);
                return repository.GetSubscriptions();
            }
        }

        [HttpGet]
        public Subscription GetSubscription(string subscriptionId)
        {
            using (var data = GetDataContext())
            {
                var repository = new SubscriptionsRepository(data);
                return repository.GetSubscription(subscriptionId);
            }
        }

        /// <summary>
        /// Adds a subscription.
        /// </summary>
        /// <param name="subscription">The subscription to add</param>
        [HttpPost]
        public void AddSubscription(Subscription subscription)
        {
            if (subscription == null)
            {
                throw new ArgumentNullException("subscription");
            }

            using (var data = GetDataContext())
            {
                // The limit is checked against the count that the new subscription would create,
                // e.g. 4 active subscriptions are checked as 5, before the repository is called.
                VConnectLicenseManager.CheckMaxActiveSubscriptionCountQuota(data.GetActiveSubscriptionsCount() + 1);

                List<string> activeUsers = data.GetActiveUsers();
                // An admin who already owns an active subscription adds no new user, so only a new
                // admin raises the user count, e.g. 3 active users are checked as 4.
                if (!activeUsers.Contains(subscription.AdminId))
                {
                    VConnectLicenseManager.CheckMaxActiveUserCountQuota(activeUsers.Count + 1);
                }

                var repository = new SubscriptionsRepository(data);
                repository.AddSubscription(subscription);
            }
        }

        /// <summary>
        /// Updates a subscription.
        /// </summary>
        /// <param name="subscription">The subscription to update</param>
        [HttpPut]
        public void UpdateSubscription(Subscription subscription)
        {
            if (subscription == null)
            {
                throw new ArgumentNullException("subscription");
            }

            using (var data = GetDataContext())
            {
                // An update for an ID that is not stored yet gets the same license checks as
                // AddSubscription, because it adds a subscription. Updates to existing
                // subscriptions skip these checks.
                if (!data.Subscriptions.Any(p => p.SubscriptionId == subscription.SubscriptionId))
                {
                    VConnectLicenseManager.CheckMaxActiveSubscriptionCountQuota(data.GetActiveSubscriptionsCount() + 1);

                    List<string> activeUsers = data.GetActiveUsers();
                    if (!activeUsers.Contains(subscription.AdminId))
                    {
                        VConnectLicenseManager.CheckMaxActiveUserCountQuota(activeUsers.Count + 1);
                    }
                }

                var repository = new SubscriptionsRepository(data);
                repository.UpdateSubscription(subscription);
            }
        }

        /// <summary>
        /// Deletes a subscription.
        /// </summary>
        /// <param name="subscriptionId">Subscription ID</param>
        [HttpDelete]
        [ActionName("DeleteSubscription")]
        public void DeleteSubscription(string subscriptionId)
        {
            // Only null is rejected here. An empty ID is passed on to the repository unchanged.
            if (subscriptionId == null)
            {
                throw new ArgumentNullException(nameof(subscriptionId));
            }

            using (var data = GetDataContext())
            {
                var repository = new SubscriptionsRepository(data);
                repository.DeleteSubscription(subscriptionId);
            }
        }

        [HttpGet]
        public ServiceUsageSummary UsageSummary(string subscriptionId)
        {
            using (var data = GetDataContext())
            {
                var quotaUsage = data.GetSubscriptionQuotaUsage(subscriptionId);
                // Each usage row pairs an amount used with the matching quota as its limit, e.g. 3
                // of 10 virtual machines. The rows keep the order in which they are added below.
                ServiceUsageSummary summary = new ServiceUsageSummary()
                {
                    ServiceName = "VConnectService",
                    ServiceDisplayName = "VMware Connector",
                    RetrievedSuccessfully = true,
                    Usages = new List<Usage>()
                };

                summary.Usages.Add(new Usage()
                {
                    CurrentValue = quotaUsage.VMCountUsed,
                    DisplayName = "Virtual machine count",
                    GroupDisplayName = "VMware connector",
                    UnitDisplayName = "Virtual machine count",
                    Limit = quotaUsage.VMCountQuota
                });

                summary.Usages.Add(new Usage()
                {
                    CurrentValue = quotaUsage.CPUCoresUsed,
                    DisplayName = "CPU cores",
                    GroupDisplayName = "VMware connector",
                    UnitDisplayName = "CPU cores",
                    Limit = quotaUsage.CPUCoresQuota
                });

                // Memory is shown in megabytes and storage in gigabytes, matching the MB and GB
                // usage fields they are read from.
                summary.Usages.Add(new Usage()
                {
                    CurrentValue = quotaUsage.MemoryMBUsed,
                    DisplayName = "Memory",
                    GroupDisplayName = "VMware connector",
                    UnitDisplayName = "Memory(MB)",
                    Limit = quotaUsage.MemoryMBQuota
                });

                summary.Usages.Add(new Usage()
                {
                    CurrentValue = quotaUsage.StorageGBUsed,
                    DisplayName = "Storage",
                    GroupDisplayName = "VMware connector",
                    UnitDisplayName = "Storage(GB)",
                    Limit = quotaUsage.StorageGBQuota
                });

                return summary;
            }
        }
        #endregion
    }
}
