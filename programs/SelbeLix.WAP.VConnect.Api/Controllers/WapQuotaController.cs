/*
 * Web API endpoints for subscription quotas. UpdateQuota handles a batch of subscription IDs in
 * one data context. A subscription not stored yet is created after a license check on the active
 * subscription count, while an existing one has its stored limits zeroed. Then the base quota and
 * each add-on quota are applied through SubscriptionQuotaUpdater, and SaveChanges runs once after
 * the loop. ValidateQuota checks that every supplied quota list has parseable storage and core
 * values and a nonzero network value. GetDefaultQuota provides no defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using SelbeLix.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using Microsoft.WindowsAzure.Server.AdminManagement.DataContracts;
using Microsoft.WindowsAzurePack.Samples.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories.Quotas;
using Microsoft.WindowsAzure.Server.Management;
using SelbeLix.WAP.VConnect.Common.Tenant;
using SelbeLix.WAP.VConnect.Public.Contracts.Tenant;
using SelbeLix.WAP.VConnect.Api.Security;
using Subscription = SelbeLix.ApiClient.DataContracts.Subscription;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public class WapQuotaController : VConnectCommonController
    {
        #region contructors and initailization
        public WapQuotaController()
        {
        }
        #endregion

        #region Web API methods
        /// <summary> 
        /// Gets the default quota for a subscription. No default quota is provided.
        /// </summary>
        /// <returns>Always null</returns>
        [HttpGet]
        public ServiceQuotaSettingList GetDefaultQuota()
        { 
            return null;
        }
         
        /// <summary>
        /// Updates quotas for a subscription.
        /// </summary>
        /// <param name="quota">The quota to update</param>
        /// <returns>The result of the update</returns>
        [HttpPut]
        public QuotaUpdateResultBatch UpdateQuota(QuotaUpdateBatch quota)
        {
            // Both ID lists start empty. The same result object is passed to
            // SubscriptionQuotaUpdater for every quota applied, across all subscriptions in the
            // batch.
            QuotaUpdateResultBatch output = new QuotaUpdateResultBatch()
            {
                UpdatedSubscriptionIds = new List<string>(),
                FailedSubscriptionIds = new List<string>()
            };

            // One context serves the whole batch. Quota changes for every subscription are
            // committed by the single SaveChanges after the loop.
            using (var data = GetDataContext())
            {
                // process each subscription
                foreach (var subscriptionId in quota.SubscriptionIdsToUpdate)
                {
                    EventLogLogger.LogInfo("WapQuotaController::UpdateQuota: Processing subscription {0}", subscriptionId);

                    var subscriptionEntry = data.Subscriptions.FirstOrDefault(p => p.SubscriptionId == subscriptionId);
                    if (subscriptionEntry == null)
                    {
                        // Create a new subscrription entry since the subscription has been created through WAP portal
                        string tenantId = string.Empty;
                        // The tenant ID is taken from the current request's items. If it is absent
                        // or null, the new subscription is stored with an empty AdminId.
                        if (HttpContext.Current.Items.Contains(VConnectConstant.CurrentTenantId) && HttpContext.Current.Items[VConnectConstant.CurrentTenantId] != null)
                        {
                            tenantId = HttpContext.Current.Items[VConnectConstant.CurrentTenantId].ToString();
                        }
                        Subscription sub = new Subscription
                        {
                            SubscriptionId = subscriptionId,
                            AdminId = tenantId
                        };
                        // The license limit is checked against the count after adding, e.g. 9
                        // active subscriptions are checked as 10, before the repository stores the
                        // new entry.
                        VConnectLicenseManager.CheckMaxActiveSubscriptionCountQuota(data.GetActiveSubscriptionsCount() + 1);
                        new SubscriptionsRepository(data).AddSubscription(sub);
                        // The entry is re-read from the context so the quota updater works on the
                        // stored record for the subscription just added.
                        subscriptionEntry = data.Subscriptions.FirstOrDefault(p => p.SubscriptionId == subscriptionId);

                        EventLogLogger.LogInfo("WapQuotaController::UpdateQuota: Performed Subscription Add SubscriptionId {0}", subscriptionId);
                    }
                    else
                    {
                        // Subscription exists, so reset its quota values
                        HardResetSubscriptionQuotaValues(subscriptionEntry);
                    }

                    var quotaUpdater = new SubscriptionQuotaUpdater(data);

                    // update base quota (applies to all subscriptions)
                    if (quota.BaseQuota != null)
                    {
                        quotaUpdater.UpdateQuotaSettings(subscriptionId, subscriptionEntry, quota.BaseQuota, output, false);
                    }

                    // update 0 or more ADDITIONAL quotas (these are stacked on top of each other)
                    if (quota.AddOnQuotas != null)
                    {
                        foreach (var addOnQuota in quota.AddOnQuotas)
                        {
                            // Add-ons are applied in list order after the base quota, with the
                            // flag set to true, while the base quota uses false.
                            quotaUpdater.UpdateQuotaSettings(subscriptionId, subscriptionEntry, addOnQuota, output, true);
                        }
                    }
                }

                data.SaveChanges();
            }

            return output;
        }

        /// <summary>
        ///  Hard reset subscription quota values back to default which is zero
        /// </summary>
        /// <param name="subscription">The subscription to reset</param>
        private static void HardResetSubscriptionQuotaValues(SubscriptionData subscription)
        {
            // Hard reset values
            subscription.CoresQuota = 0;
            subscription.MemoryMBQuota = 0;
            subscription.StorageGBQuota = 0;
            subscription.SnapshotsPerVMQuota = 0;
            subscription.TotalBackupJobsQuota = 0;
            subscription.RestorePointsPerBackupQuota = 0;
            subscription.TotalVMCountQuota = 0;
            subscription.TotalNetworksQuota = 0;
        }

        /// <summary>
        /// A null base quota leaves the result true. An invalid base quota makes it false even when
        /// every add-on passes, because the add-on loop can only turn the result false. The first
        /// invalid add-on ends the loop.
        /// </summary>
        [HttpPut]
        public bool ValidateQuota(QuotaUpdateBatch quota, bool validateOnly)
        {
            // Make sure that quota values are valid
            bool quotaSet = true;

            // Validate base quota
            if (quota.BaseQuota != null)
            {
                quotaSet = ValidateQuotaValues(quota.BaseQuota);
            }

            if (quota.AddOnQuotas != null)
            {
                foreach (var addOnQuota in quota.AddOnQuotas)
                {
                    if (!ValidateQuotaValues(addOnQuota))
                    {
                        quotaSet = false;
                        break;
                    }
                }
            }

            return quotaSet;
        }

        /// <summary>
        /// Each list must contain storage, core and network entries, and a missing entry fails it.
        /// Storage must parse as a long and cores as an int. For example, "16" passes, while "16.5"
        /// or an empty string fails.
        /// </summary>
        private static bool ValidateQuotaValues(ServiceQuotaSettingList quota)
        {
            // Make sure all the values are numeric
            var storageQuota = quota.FirstOrDefault(p => p.QuotaName == DatabaseConstants.StorageQuota);
            if (storageQuota != null)
            {
                long storageQuotaValue;
                if (!long.TryParse(storageQuota.Value, out storageQuotaValue))
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            var cpuQuota = quota.FirstOrDefault(p => p.QuotaName == DatabaseConstants.CoresQuota);
            if (cpuQuota != null)
            {
                int cpuQuotaValue;
                if (!int.TryParse(cpuQuota.Value, out cpuQuotaValue))
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            var networkQuota = quota.FirstOrDefault(p => p.QuotaName == DatabaseConstants.VNetQuota);
            if (networkQuota != null)
            {
                int networkQuotaValue;
                // A value that cannot be parsed leaves 0, so "abc" and "0" are both rejected by
                // the check below. A negative value such as "-1" parses and passes.
                int.TryParse(networkQuota.Value, out networkQuotaValue);

                if (networkQuotaValue == 0)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
