/*
 * Maps subscriptions between the API Subscription contract and stored SubscriptionData rows, and
 * reads attach each subscription's permission rows through SubscriptionDataMapper. AddSubscription
 * and UpdateSubscription both write the subscription row first and save. They then pass the quota
 * settings, and the quota Ids when present, to SubscriptionQuotaUpdater before a second save.
 * AddSubscription additionally creates the default resource group and roles. DeleteSubscription is
 * a soft delete that first cleans up the subscription's resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories.Quotas;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.Persistence.Sql.Repositories
{
    public class SubscriptionsRepository
    {
        private readonly IVConnectRepository _dbContext;

        public SubscriptionsRepository(IVConnectRepository dbContext)
        {
            _dbContext = dbContext;
        }

        public Subscription GetSubscription(string subscriptionId)
        {
            var subscription = _dbContext.Subscriptions.FirstOrDefault(s => s.SubscriptionId == subscriptionId);

            var permissionsData = _dbContext.GetSubscriptionPermissionsData(subscriptionId);

            // Null when no row has this Id; otherwise the mapper combines the row with its
            // permissions.
            return subscription != null ? SubscriptionDataMapper.Convert(subscription, permissionsData) : null;
        }

        public List<Subscription> GetSubscriptions()
        {
            var subscriptions = new List<Subscription>();

            // Every row is returned, including those flagged IsDeleted, and permissions are
            // queried once per subscription.
            foreach (var subscription in _dbContext.Subscriptions)
            {
                var permissionsData = _dbContext.GetSubscriptionPermissionsData(subscription.SubscriptionId);

                Subscription sub = SubscriptionDataMapper.Convert(subscription, permissionsData);
                subscriptions.Add(sub);
            }

            return subscriptions;
        }

        public List<string> GetAdminSubscriptionsForUser(ConnectedUserInfo userInfo)
        {
            // Matches only the primary AdminId and skips soft-deleted rows; co-administrators
            // listed in CoAdminIds are not matched.
            return _dbContext.Subscriptions.Where(s => s.AdminId == userInfo.UserId && !s.IsDeleted)
                .Select(s => s.SubscriptionId).ToList();
        }

        public void AddSubscription(Subscription receivedSub)
        {
            var currentTime = DateTime.UtcNow;
            if (_dbContext.Subscriptions.FirstOrDefault(s => s.SubscriptionId == receivedSub.SubscriptionId) != null)
            {
                // An Id that already exists is handed to UpdateSubscription, which applies its own
                // update rules and takes its own timestamp.
                UpdateSubscription(receivedSub);
                return;
            }

            SubscriptionData subData = GetNewSubscriptionData(receivedSub, currentTime);
            if (receivedSub.CoAdminIds != null)
            {
                // Co-admin Ids are stored as one comma-joined string, for example ["a","b"]
                // becomes "a,b"; a null list leaves the column unset.
                subData.CoAdminIds = string.Join(",", receivedSub.CoAdminIds);
            }

            subData = _dbContext.Subscriptions.Add(subData);
            // The new row is saved before quotas are applied, so the quota updater works on a
            // stored subscription.
            _dbContext.SaveChanges();

            //Update Quotas.
            var quotaUpdater = new SubscriptionQuotaUpdater(_dbContext);
            quotaUpdater.UpdateQuota(receivedSub.QuotaSettings, subData, currentTime);

            //Update Quota Ids, if available.
            if (receivedSub.QuotaIds != null)
            {
                quotaUpdater.UpdateSubscriptionQuotas(receivedSub.SubscriptionId, receivedSub.QuotaIds);
            }

            // Persists the changes made by the quota updater.
            _dbContext.SaveChanges();

            // Runs last, after both saves, and is keyed by the subscription Id.
            _dbContext.AddDefaultResourceGroupAndRolesForSubscription(receivedSub.SubscriptionId);
        }

        public void UpdateSubscription(Subscription receivedSub)
        {
            bool subAlreadyExists = true;
            var currentTime = DateTime.UtcNow;
            var dbsub = _dbContext.Subscriptions.FirstOrDefault(s => s.SubscriptionId == receivedSub.SubscriptionId);
            if (dbsub == null)
            {
                subAlreadyExists = false;
                // An unknown Id is created here instead of failing, with all fields taken from the
                // received subscription.
                dbsub = GetNewSubscriptionData(receivedSub, currentTime);
            }
            else
            {
                // Admin, error message and name are overwritten only when the received value is
                // non-empty, while LifeCycleState and State are always replaced.
                if (!string.IsNullOrEmpty(receivedSub.AdminId))
                {
                    dbsub.AdminId = receivedSub.AdminId;
                }

                if (!string.IsNullOrEmpty(receivedSub.LastErrorMessage))
                {
                    dbsub.LastErrorMessage = receivedSub.LastErrorMessage;
                }

                dbsub.LifeCycleState = receivedSub.LifeCycleState;
                dbsub.State = SubscriptionsRepository.MapResourceProviderSubscriptionState(receivedSub);

                if (!string.IsNullOrEmpty(receivedSub.SubscriptionName))
                {
                    dbsub.SubscriptionName = receivedSub.SubscriptionName;
                }
                dbsub.UpdatedTime = currentTime;

                // Rows missing a resource pool or folder name are filled from GetLocationName, the
                // same value used for new rows.
                if (string.IsNullOrEmpty(dbsub.ResourcePoolName))
                {
                    dbsub.ResourcePoolName = dbsub.GetLocationName();
                }

                if (string.IsNullOrEmpty(dbsub.FolderName))
                {
                    dbsub.FolderName = dbsub.GetLocationName();
                }
            }

            if (receivedSub.CoAdminIds != null)
            {
                // A non-null list always replaces the stored value, so an empty list stores an
                // empty string.
                dbsub.CoAdminIds = string.Join(",", receivedSub.CoAdminIds);
            }

            if (!subAlreadyExists)
            {
                _dbContext.Subscriptions.Add(dbsub);
            }
            _dbContext.SaveChanges();

            //Update Quotas.
            var quotaUpdater = new SubscriptionQuotaUpdater(_dbContext);
            quotaUpdater.UpdateQuota(receivedSub.QuotaSettings, dbsub, currentTime);

            //Update Quota Ids, if available.
            if (receivedSub.QuotaIds != null)
            {
                quotaUpdater.UpdateSubscriptionQuotas(receivedSub.SubscriptionId, receivedSub.QuotaIds);
            }

            _dbContext.SaveChanges();
        }

        public void DeleteSubscription(string subscriptionId)
        {
            var currentTime = DateTime.UtcNow;
            var dbsub = _dbContext.Subscriptions.FirstOrDefault(s => s.SubscriptionId == subscriptionId);

            if (dbsub == null)
                return;

            // Resources are cleaned up before the row is marked deleted; the row itself stays,
            // with IsDeleted and DeletedTime set.
            _dbContext.CleanupSubscriptionResources(subscriptionId);

            dbsub.IsDeleted = true;
            dbsub.DeletedTime = DateTime.UtcNow;
            _dbContext.SaveChanges();
        }

        private static SubscriptionData GetNewSubscriptionData(Subscription receivedSub, DateTime currentTime)
        {
            var subscriptionData = new SubscriptionData
            {
                AdminId = receivedSub.AdminId,
                LastErrorMessage = receivedSub.LastErrorMessage,
                LifeCycleState = receivedSub.LifeCycleState,
                State = SubscriptionsRepository.MapResourceProviderSubscriptionState(receivedSub),
                SubscriptionId = receivedSub.SubscriptionId,
                SubscriptionName = receivedSub.SubscriptionName,
                CreatedTime = currentTime,
                UpdatedTime = currentTime
            };

            // Resource pool and folder start with the same location-derived name; CoAdminIds are
            // set by the callers, not here.
            string locationName = subscriptionData.GetLocationName();
            subscriptionData.ResourcePoolName = locationName;
            subscriptionData.FolderName = locationName;
            return subscriptionData;
        }

        private static int MapResourceProviderSubscriptionState(Subscription subscription)
        {
            // Active, Registered and Suspended map to 1, 2 and 3, and any other state is stored as
            // 0.
            switch (subscription.State)
            {
                case SubscriptionState.Active:
                    return 1;
                case SubscriptionState.Registered:
                    return 2;
                case SubscriptionState.Suspended:
                    return 3;
                default:
                    return 0;
            }
        }
    }
}
