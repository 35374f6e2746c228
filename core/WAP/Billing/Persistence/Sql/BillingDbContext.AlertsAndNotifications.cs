using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

using Microsoft.WindowsAzure.Management.Models;
using System.Linq.Dynamic.Core;

using SelbeLix.Csp.Persistence.Sql;
using SelbeLix.Payment.Persistence.Sql;
using SelbeLix.WAP.Billing.Common.Contracts.Repository;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Operations;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.Infra.Operations.Persistence.Sql;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Alerts;
using SelbeLix.WAP.Billing.Common.License;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;


namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    public partial class BillingDbContext
    {

        #region pricingProfile - tables and callbacks



        #endregion
        #region pricingProfile 

        public List<BasePricingProfileMappingDataOut> GetAllActivePricingProfilesWithMapping(bool includeSystemPricingProfiles = false)
        {
            // Get all active profiles: not marked as deleted
            var profiles = PricingProfiles.Where(i=> i.IsDeleted == false).ToList();

            // get the configured max number of levels of hierarchy
            int maxCount = GetMaxBaseProfileLinkCount();

            // for non operators, don't return the system pricing profile, by default
            if(includeSystemPricingProfiles == false)
            {
                // The IsDeleted check repeats the one above; this pass only drops System profiles
                // for callers that did not ask for them.
                profiles = profiles.Where(i =>
                    (i.IsDeleted == false)
                    && (i.PricingProfileType != PricingProfileTypeEnum.System)
                ).ToList();
            }

            var pricingProfileWithMapping = new List<BasePricingProfileMappingDataOut>();
            // This runs one base-profile lookup per active profile, so the number of queries grows
            // with the number of profiles.
            foreach (var profile in profiles)
            {
                // Base profiles are ordered by BaseProfileId so each profile's list comes back in
                // a fixed order.
                var baseProfiles = GetBaseProfilesForId(profile.Id).OrderBy<BasePricingProfileDataOut, int>((i) => i.BaseProfileId).ToList();
                

                pricingProfileWithMapping.Add(new BasePricingProfileMappingDataOut()
                {
                    MaxBaseProfileLinkCount = maxCount,
                    ProfileId = profile.Id,
                    ProfileName = profile.ProfileName,
                    MarkupPercent = profile.MarkupPercent,
                    BaseProfiles = baseProfiles
                });
            }
            return pricingProfileWithMapping;
        }

        public List<BasePricingProfileDataOut> ShowEligiblePricingProfilesForId(int id)
        {

            var eligiblePricingProfilesIds = GetEligibleBaseProfileIdsForId(id);

            List<BasePricingProfileDataOut> eligibleProfileList = new List<BasePricingProfileDataOut>();
            foreach (int ppId in eligiblePricingProfilesIds)
            {
                // FirstOrDefault returns null for an id with no profile row, and reading
                // ProfileName on that throws. Deleted profiles are not excluded here.
                var ppData = PricingProfiles.FirstOrDefault(i => i.Id == ppId);
                eligibleProfileList.Add(new BasePricingProfileDataOut()
                {
                    BaseProfileId = ppId,
                    BaseProfileName = ppData.ProfileName
                });
            }
            return eligibleProfileList;
        }


        #endregion

        #region alert and notification APIs

        public virtual DbSet<AlertRuleData> AlertRules { get; set; }
        public virtual DbSet<NotificationEventData> Notifications { get; set; }
        public virtual DbSet<EmailDispatchQueueData> EmailDispatchQueue { get; set; }


        public IEnumerable<IAlertRuleData> GetAlertRuleDefs()
        {
            return AlertRules.OrderBy(ad => ad.Id).ToList();
        }
        public IEnumerable<IAlertRuleData> GetAdminAlertRuleDefs()
        {

            return AlertRules.Where(x => x.IsCreatedByAdmin).OrderBy(ad => ad.Id).ToList();
        }


        public IEnumerable<IAlertRuleData> GetAlertRuleDefsForSubscription(string subscriptionId)
        {
            return AlertRules.Where(ad => ad.SubscriptionID == subscriptionId).OrderBy(ad => ad.Id).ToList();
        }

        public IEnumerable<IAlertRuleData> GetAlertDefsToBeChecked()
        {
            // Only enabled rules whose next check time has passed, by UTC, are returned, earliest
            // due first.
            return AlertRules.Where(ad => ad.NextCheck < DateTime.UtcNow && ad.IsEnabled).OrderBy(ad=>ad.NextCheck).ToList();
        }
        public IAlertRuleData GetAlertRuleDef(long id)
        {
            return AlertRules.Find(id);
        }


        public void AddAlertRuleDef(IAlertRuleData alertDef)
        {

            // The quota is checked against the count after this add, so the license check sees the
            // total that would exist, not the current one.
            BillingLicenseManager.CheckNotificationRulesQuota(this.GetAlertRulesCount() + 1);
            AlertRules.Add(new AlertRuleData(alertDef));
            this.SaveChanges();


        }
        public IAlertRuleData UpdateAlertRuleDef(IAlertRuleData alertDef)
        {

            // Single throws if no rule has this id; the incoming values are then copied onto the
            // tracked entity before saving.
            AlertRuleData existingRuleData = AlertRules.Single(p => p.Id == alertDef.Id);
            DataMapper.Map(alertDef, existingRuleData);
            this.SaveChanges();

            return existingRuleData;
        }

        public void DeleteAlertRuleDef(int id)
        {
            // Deleting an id with no rule does nothing and does not save.
            var ruleData = AlertRules.SingleOrDefault(p => p.Id == id);
            if (ruleData != null)
            {
                AlertRules.Remove(ruleData);
                this.SaveChanges();
            }
        }

        /// <summary>
        /// Rules are only marked for removal; nothing is saved here, so the caller must call
        /// SaveChanges. Returns false when the subscription has no rules.
        /// </summary>
        public bool ClearAllAlertRules(string subscriptionId)
        {
            var listofruleData = AlertRules.Where(p => p.SubscriptionID == subscriptionId);

            bool deleted = false;
            foreach (var ruleData in listofruleData)
            {
                if (ruleData != null)
                {
                    AlertRules.Remove(ruleData);
                    deleted = true;
                }
            }
            return deleted;
        }

        /// <summary>
        /// As above, removals are pending until the caller saves; the return is true only if at
        /// least one admin rule was found.
        /// </summary>
        public bool ClearAllAdminAlertRules()
        {
            var listofruleData = AlertRules.Where(p => p.IsCreatedByAdmin);

            bool deleted = false;
            foreach (var ruleData in listofruleData)
            {
                if (ruleData != null)
                {
                    AlertRules.Remove(ruleData);
                    deleted = true;
                }
            }
            return deleted;
        }

        /// <summary>
        /// Removals are pending until the caller saves; rows linked to each notification are
        /// expected to go by cascading delete in the database.
        /// </summary>
        public void ClearAllNotifications(string subscriptionId)
        {
            // DB - cascading delete should blow away all the other things.
            foreach(NotificationEventData nd in Notifications.Where(n => n.SubscriptionID == subscriptionId))
            {
               Notifications.Remove(nd);
            }
        }

        /// <summary>
        /// Admin notifications are the ones with no subscription id.
        /// </summary>
        public void ClearAllAdminNotifications()
        {
            // DB - cascading delete should blow away all the other things.
            foreach (NotificationEventData nd in Notifications.Where(n => n.SubscriptionID == null))
            {
                Notifications.Remove(nd);
            }
        }

        public void DeleteNotification(long id)
        {
            var notificationData = Notifications.SingleOrDefault(n => n.Id == id);
            if (notificationData != null)
            {
                // DB - cascading delete should blow away all the other things.
                Notifications.Remove(notificationData);
                //we are calling save changes outside this asynchronously not to slow down the notification
            }

        }

        /// <summary>
        /// The flag is changed on the tracked entity only; it is stored when the caller saves. An
        /// unknown id is ignored.
        /// </summary>
        public void DismissNotification(long id)
        {
            var notificationData = Notifications.SingleOrDefault(n => n.Id == id);
            if (notificationData != null)
            {
                notificationData.IsDismissed = true;
            }
        }

        public IEnumerable<INotificationEventData> GetNotifications()
        {
            return Notifications.OrderBy(n => n.Id).ToList();
        }

        public IEnumerable<INotificationEventData> GetAdminNotifications()
        {
            return Notifications.Where(x => x.SubscriptionID == null).OrderBy(n => n.Id).ToList();
        }

        public int GetAlertRulesCount()
        {
            return this.AlertRules.Count();
        }

        /// <summary>
        /// Results are ordered by Id descending before Take, so the cap keeps the 100 highest ids for the
        /// subscription, dismissed ones included; they are returned in ascending Id order.
        /// </summary>
        public IEnumerable<INotificationEventData> GetNotifications(string subscriptionId)
        {
            // Get notifications does not look to respect the dismissed field. We need it to maintain history.
            // We check for dismissed notifications when we return the user the notifications list.

            // At most 100 items are returned.
            return Notifications.Where(n => n.SubscriptionID == subscriptionId).OrderByDescending(n => n.Id).Take<NotificationEventData>(100).OrderBy(n => n.Id).ToList();
        }

        public INotificationEventData GetNotification(long id)
        {
            return Notifications.Find(id);
        }


        /// <summary>
        /// The input is copied into a new entity and saved at once, so the returned object carries
        /// the id set on save.
        /// </summary>
        public INotificationEventData AddNotification(INotificationEventData notif)
        {
            NotificationEventData nd = new NotificationEventData(notif);
            Notifications.Add(nd);
            this.SaveChanges();
            return nd;
        }

        public IEnumerable<IEmailDispatchQueueData> GetEmailDispatchQueueItems()
        {
            return this.EmailDispatchQueue.OrderBy(nq=>nq.Id).ToList();
        }

        public IEnumerable<IEmailDispatchQueueData> GetItemsToDispatchFromEmailQueue()
        {
            // Items already sent or currently queued are left out; every other status is returned
            // for dispatch, oldest id first.
            return this.EmailDispatchQueue.Where(
                nq => ( nq.Status != DispatchStatus.Dispatched)
                   && ( nq.Status != DispatchStatus.Queued)
            ).OrderBy(nq=>nq.Id).ToList();
        }

        public IEmailDispatchQueueData GetEmailDispatchQueueItem(long id)
        {
            return this.EmailDispatchQueue.Find(id);
        }

        /// <summary>
        /// Saved at once, so the item is stored before this returns.
        /// </summary>
        public void AddItemToEmailDispatchQueue(IEmailDispatchQueueData queue)
        {
             EmailDispatchQueueData qd = new EmailDispatchQueueData(queue);
            EmailDispatchQueue.Add(qd);
            this.SaveChanges();
        }

        #endregion

        #region meteredinfo APIs




        public QueryResult<IMeteredResourcePricingData> ListPaginatedMeteredPricingData(
            int profileId,
            string providerName,
            bool isOnlyEnabled,
            Query gridOptions)
        {
            // A null grid query is replaced by defaults: sort by Id ascending, no filter, first 25
            // rows.
            if (gridOptions == null)
            {
                gridOptions = new Query();
            }
            QueryResult<IMeteredResourcePricingData> toReturn = new QueryResult<IMeteredResourcePricingData>();
            IQueryable<IMeteredResourcePricingData> query = MeteredResourcePricing.Where(mp => mp.PricingProfileId== profileId);

            if (!string.IsNullOrWhiteSpace(providerName))
            {
                query = query.Where(m => m.ProviderName == providerName);
            }
            if (isOnlyEnabled)
            {
                query = query.Where(m => m.IsCollectionEnabled);
            }
            // totalCount is taken before the grid filter and sort, so it counts every row of the
            // profile after the provider and enabled checks only; filteredTotalCount below also
            // reflects the text filter.
            toReturn.totalCount = query.Count();

            query = this.SortAndFilter(query, gridOptions);

            toReturn.filteredTotalCount = query.Count();

            // Paging runs after sorting, as Skip needs an ordered query. A missing Skip starts at
            // 0 and a missing Take gives a page of 25.
            query = query.Skip<IMeteredResourcePricingData>(gridOptions.Skip.GetValueOrDefault()).Take<IMeteredResourcePricingData>(gridOptions.Take ?? 25);

            // include profile details...
            List<IMeteredResourcePricingData> data = query.Include("PricingProfile").ToList();

            // data is already a List, so this cast never yields null.
            toReturn.items = data as IList<IMeteredResourcePricingData>;
            return toReturn;
        }

        /// <summary>
        /// Function that wraps the standard query to sort based on what the user wants from that list.
        /// Use this method only to get a limited number of items out.
        /// Do not use this to get a full list - use standard query for that.
        /// </summary>
        /// <param name="query"></param>
        /// <param name="gridOptions"></param>
        /// <returns></returns>
        private IQueryable<IMeteredResourcePricingData> SortAndFilter(IQueryable<IMeteredResourcePricingData> query, Query gridOptions)
        {
            // The sort name is passed as text to System.Linq.Dynamic, so only names from the fixed
            // map in GetSortProperty reach OrderBy; anything else throws before the query is
            // built.
            string sortFieldName = GetSortProperty(gridOptions); // throws if invalid.


            // Why do we say sortFieldname + ", Id" .... ?
            // Note: To make paging work correctly, you must ensure you choose a sort order that returns a distinct ordering of your data. The following example uses the Id column as a tie-breaker for the case where SomeOtherColumn is identical for two or more rows:
            // descending vs. ascending. 
            if (gridOptions.SortDirection != null && gridOptions.SortDirection.ToLower() == "descending")
            {
                // The ", Id" suffix is a tie-breaker so rows with equal sort values keep a stable
                // order between pages; without it Skip/Take could repeat or drop rows. Only the
                // sort column turns descending; Id stays ascending.
                query = query.OrderBy(sortFieldName + " DESC, Id");
            }
            else
            {
                query = query.OrderBy(sortFieldName + ", Id");
            }

            // filter
            if (!string.IsNullOrEmpty(gridOptions.Filter))
            {
                string filterString = gridOptions.Filter;
                // The filter matches a substring in any of three text columns; an empty or null
                // filter leaves the query as it is.
                query = query.Where(v => 
                    v.ProviderName.Contains(filterString)
                    || v.ServiceType.Contains(filterString)
                    || v.MeteredResourceName.Contains(filterString)
                    );
            }
            
            return query;
        }


        /// <summary>
        /// Only looks at most common properties to sort on. Extend this if you need to sort by additional 
        /// attributes.
        /// Make sure that any property you add here to sort by in gridoptions query is a real SQL query.
        /// </summary>
        /// <param name="gridOptions"></param>
        /// <returns></returns>
        private static string GetSortProperty(Query gridOptions)
        {
            // map from grid column name to database column name.
            // client names are same as db names
            var sortFields = new Dictionary<string, string> {
                { "Id", "Id" },
                { "ProviderName", "ProviderName" },
                { "ServiceType", "ServiceType" },
                { "MeteredResourceName", "MeteredResourceName" },
                { "MonthlyUnitCredits", "MonthlyUnitCredits" },
                { "Region", "Region" },
                { "MonthlyUnitPrice", "MonthlyUnitPrice" },
                { "IsCollectionEnabled", "IsCollectionEnabled" }
            };


            // An empty or blank sort property falls back to Id. The lookup is case-sensitive, so
            // "id" is rejected.
            string columnName = gridOptions.SortProperty;
            if (string.IsNullOrWhiteSpace(columnName))
            {
                columnName = "Id";
            }

            if (!sortFields.ContainsKey(columnName))
            {
                throw new ApplicationException("Get Metered Pricing - No such property to sort on: " + columnName);
            }

            return sortFields[columnName];
        }



        /// <summary>
        /// The query is returned without running, so it executes each time the caller enumerates
        /// it, while the context is still open.
        /// </summary>
        public IEnumerable<IMeteredResourcePricingData> ListMeteredPricingData()
        {
            return this.MeteredResourcePricing.Include("PricingProfile");
        }


        /// <summary>
        /// Gets the metered pricing items of the given pricing profile.
        /// </summary>
        /// <param name="pricingProfileId">id of the pricing profile.</param>
        /// <returns></returns>
        public virtual IEnumerable<IMeteredResourcePricingData> ListMeteredPricingData(int pricingProfileId)
        {
            // AsEnumerable does not run the query here; it runs when the caller enumerates it.
            return MeteredResourcePricing.Where(p => p.PricingProfileId == pricingProfileId).AsEnumerable();
        }

        /// <summary>
        /// The match on both provider and service type is exact; the query runs when enumerated.
        /// </summary>
        public IEnumerable<IMeteredResourcePricingData> ListMeteredPricingData(string providerName, string serviceType)
        {
            // return items for this service type, configuration tuple.
            return this.MeteredResourcePricing.Include("PricingProfile").Where(
                p =>
                    (p.ProviderName == providerName)
                    && (p.ServiceType == serviceType)
                );
        }
        #endregion
    }
}
