/*
 * Keeps a monthly log of service catalog charges for each subscription and turns it into billing
 * summary lines. Incoming entries are matched by Id. A new entry is added with the current UTC
 * month's start and last-day bounds. An existing entry has its name, description, amount and
 * deletion state refreshed. Both paths take deletion state from the matching subscription. Reads
 * select rows whose StartTime equals GetDateTimeAtThisMonth of the requested month, which is the
 * helper Add uses to set StartTime. Changes are only staged on the context and saved elsewhere.
 */
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;


namespace SelbeLix.WAP.Billing.Persistence.Sql.Repositories
{
    public class ServiceCatalogTransactionLogRepository
    {
        private readonly BillingDbContext db;

        public ServiceCatalogTransactionLogRepository(ISelbeLixBillingRepository db)
        {
            // A direct cast: any other implementation throws InvalidCastException, while null
            // passes through as null.
            this.db = (BillingDbContext)db;
        }

        /// <summary>
        /// Entries are handled one at a time in list order, each with its own lookups.
        /// </summary>
        public void BulkAddOrUpdate(List<ServiceCatalogTransactionLogIn> serviceCatalogTransactionLogList)
        {
            foreach (var serviceCatalogTransactionLogIn in serviceCatalogTransactionLogList) 
            {
                AddOrUpdate(serviceCatalogTransactionLogIn);
            }
        }

        public void AddOrUpdate(ServiceCatalogTransactionLogIn serviceCatalogTransactionLogIn)
        {
            // Whether a row with this Id already exists decides between Add and Update.
            var existing = db.ServiceCatalogTransactionLog.FirstOrDefault(s => s.Id == serviceCatalogTransactionLogIn.Id);
            // A missing subscription is tolerated on add and update, where the row is marked
            // deleted.
            var subscription = db.Subscriptions.FirstOrDefault(s => s.SubscriptionId == serviceCatalogTransactionLogIn.SubscriptionId);

            // The time and month bounds are used only on the add path; an update keeps the row's
            // stored StartTime, EndTime and CreatedTime.
            var currentTime = System.DateTime.UtcNow;
            var start = currentTime.GetDateTimeAtThisMonth();
            var end = currentTime.GetDateTimeForLastDayInThisMonth();

            if (existing == null)
            {
                Add(serviceCatalogTransactionLogIn, subscription, currentTime, start, end);
            }
            else
            {
                Update(serviceCatalogTransactionLogIn, existing, subscription);
            }
        }

        /// <summary>
        /// Leaves SubscriptionId, OfferId, AdminId, the time bounds and IsProcessed as stored, so a
        /// row already marked processed stays processed even when its amount changes.
        /// </summary>
        private static void Update(ServiceCatalogTransactionLogIn serviceCatalogTransactionLogIn, ServiceCatalogTransactionLogData existing, SubscriptionData subscription)
        {
            existing.OfferName = serviceCatalogTransactionLogIn.OfferName;
            existing.Description = serviceCatalogTransactionLogIn.Description;
            existing.BillableAmount = serviceCatalogTransactionLogIn.BillableAmount;
            // With no subscription the row counts as deleted, and DeletedTime falls back to the
            // earliest value a SQL datetime column accepts, since DateTime.MinValue is outside
            // that range.
            existing.IsDeleted = subscription != null ? subscription.IsDeleted : true;
            existing.DeletedTime = subscription != null ? subscription.DeletedTime : SqlDateTime.MinValue.Value;
        }

        private void Add(ServiceCatalogTransactionLogIn serviceCatalogTransactionLogIn, SubscriptionData subscription, System.DateTime currentTime, System.DateTime start, System.DateTime end)
        {
            var newItem = db.ServiceCatalogTransactionLog;
            // New rows start unprocessed; AdminId is null when the subscription is not found.
            var newData = new ServiceCatalogTransactionLogData()
            {
                SubscriptionId = serviceCatalogTransactionLogIn.SubscriptionId,
                AdminId = subscription != null ? subscription.AdminId : null,
                OfferId = serviceCatalogTransactionLogIn.OfferId,
                OfferName = serviceCatalogTransactionLogIn.OfferName,
                Description = serviceCatalogTransactionLogIn.Description,
                BillableAmount = serviceCatalogTransactionLogIn.BillableAmount,
                IsProcessed = false,
                IsDeleted = subscription != null ? subscription.IsDeleted : true,
                StartTime = start,
                EndTime = end,
                CreatedTime = currentTime,
                DeletedTime = subscription != null ? subscription.DeletedTime : SqlDateTime.MinValue.Value
            };

            newItem.Add(newData);
        }

        /// <summary>
        /// An unknown id is ignored without error.
        /// </summary>
        public void MarkServiceCatalogTransactionLogAsDeleted(int id)
        {
            var existing = db.ServiceCatalogTransactionLog.FirstOrDefault(s => s.Id == id);
            if (existing != null)
            {
                existing.IsDeleted = true;
            }
        }

        /// <summary>
        /// As with deletion, an id with no row is ignored.
        /// </summary>
        public void MarkServiceCatalogTransactionLogAsProcessed(int id)
        {
            var existing = db.ServiceCatalogTransactionLog.FirstOrDefault(s => s.Id == id);
            if (existing != null)
            {
                existing.IsProcessed = true;
            }
        }

        /// <summary>
        /// Only unprocessed rows for this subscription and offer whose StartTime matches the month
        /// start are returned, so any time within the month selects the same rows.
        /// </summary>
        public List<ServiceCatalogTransactionLogOut> GetExistingUnprocessedServiceCatalogLogForSubscription(string subscriptionId, string offerId, System.DateTime month)
        {
            var loggedData = new List<ServiceCatalogTransactionLogOut>();
            System.DateTime start = month.GetDateTimeAtThisMonth();
            var resourceList = db.ServiceCatalogTransactionLog.Where(s => s.SubscriptionId == subscriptionId && s.OfferId == offerId && s.StartTime == start && s.IsProcessed == false);
            // Enumerating runs the query, and each row is mapped into a fresh output object.
            foreach (var item in resourceList)
            {
                var data = new ServiceCatalogTransactionLogOut();
                DataMapper.Map(item, data);
                loggedData.Add(data);
            }
            return loggedData;
        }

        /// <summary>
        /// Same selection as above, but across all offers of the subscription.
        /// </summary>
        public List<ServiceCatalogTransactionLogOut> GetUnprocessedServiceCatalogLogForSubscription(string subscriptionId, System.DateTime month)
        {
            var loggedData = new List<ServiceCatalogTransactionLogOut>();
            System.DateTime start = month.GetDateTimeAtThisMonth();
            var resourceList = db.ServiceCatalogTransactionLog.Where(s => s.SubscriptionId == subscriptionId && s.StartTime == start && s.IsProcessed == false);
            foreach (var item in resourceList)
            {
                var data = new ServiceCatalogTransactionLogOut();
                DataMapper.Map(item, data);
                loggedData.Add(data);
            }
            return loggedData;
        }

        /// <summary>
        /// Includes processed and unprocessed rows of the month alike.
        /// </summary>
        public List<ServiceCatalogTransactionLogOut> GetServiceCatalogTransactionsForSubscription(string subscriptionId, System.DateTime month)
        {
            var loggedData = new List<ServiceCatalogTransactionLogOut>();
            System.DateTime start = month.GetDateTimeAtThisMonth();
            var serviceCatalogTransactionLogList = db.ServiceCatalogTransactionLog.Where(s => s.SubscriptionId == subscriptionId && s.StartTime == start);
            foreach (var item in serviceCatalogTransactionLogList)
            {
                var data = new ServiceCatalogTransactionLogOut();
                DataMapper.Map(item, data);
                loggedData.Add(data);
            }
            return loggedData;
        }

        /// <summary>
        /// Builds one summary line per logged entry of the month, using the subscription's pricing
        /// profile for currency and the subscription row for plan, name and admin.
        /// </summary>
        public List<BillingResourceDailySummary> GetServiceCatalogTransactionsItemList(string subscriptionId, System.DateTime month)
        {
            var pricingProfile = db.GetPricingProfileBySubscriptionId(subscriptionId);
            var serviceCatalogTranscationLogOutList = GetServiceCatalogTransactionsForSubscription(subscriptionId, month);
            var subscription = db.Subscriptions.FirstOrDefault(s => s.SubscriptionId == subscriptionId);
            var planName = subscription.PlanName;
            // An empty or null plan name gives empty properties; plan name Gold gives "Plan:
            // Gold.".
            var planInfo = System.String.IsNullOrEmpty(planName) ? "" : "Plan: " + planName + ".";

            var response = new List<BillingResourceDailySummary>();

            foreach (var serviceCatalogTransactionLogOut in serviceCatalogTranscationLogOutList)
            {
                // Entries with a zero amount produce no summary line.
                if (serviceCatalogTransactionLogOut.BillableAmount == decimal.Zero)
                {
                    continue;
                }

                // Cost and BillableCost are both the logged amount, and the offer id and name
                // serve as the metered resource name and display name.
                var billingResourceDailySummary = new BillingResourceDailySummary()
                {
                    Cost = serviceCatalogTransactionLogOut.BillableAmount,
                    BillableCost = serviceCatalogTransactionLogOut.BillableAmount,
                    MeteredResourceDisplayName = serviceCatalogTransactionLogOut.OfferName,
                    MeteredResourceName = serviceCatalogTransactionLogOut.OfferId,
                    PropertiesJson = planInfo,
                    ServiceType = "ServiceCatalogOffer",
                    SubscriptionId = subscriptionId,
                    StartTime = serviceCatalogTransactionLogOut.StartTime,
                    EndTime = serviceCatalogTransactionLogOut.EndTime,
                    CurrencySymbol = pricingProfile.CurrencySymbol,
                    ISOCurrencySymbol = pricingProfile.ISOCurrencySymbol,
                    PlanName = planName,
                    SubscriptionName = subscription.SubscriptionName,
                    AdminId = subscription.AdminId
                };
                response.Add(billingResourceDailySummary);
            }

            return response;
        }
    }
}
