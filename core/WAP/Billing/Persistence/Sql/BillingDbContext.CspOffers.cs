/*
 * Keeps the CSP offer catalog, license purchase and event logs, customer subscriptions and daily
 * cost totals in the billing context. Offers are built by GetOffersOutFromDb, which runs
 * MapToCspOfferOut on each purchasable non-add-on offer; the mapper then queries the prerequisite,
 * category, product, link, header and upgrade tables by OfferId. GetOffersOut keeps only offers
 * with no prerequisites. Customer subscriptions are matched on CustomerId plus
 * OfferSubscriptionId. The add and update methods only stage changes on the tracked context, so
 * the caller must call SaveChanges for them to be stored.
 */
using SelbeLix.Csp.Common.Models;
using SelbeLix.Csp.Persistence.Sql;
using SelbeLix.Csp.Persistence.Sql.Data;
using SelbeLix.Infra.Operations.Persistence.Sql;
using SelbeLix.Payment.Persistence.Sql;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Contracts.Repository;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Linq;

namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    public partial class BillingDbContext
    {
        // CSP Dataset
        public virtual DbSet<CustomerProfileData> CustomerProfile { get; set; }
        public virtual DbSet<LicensePurchaseLogData> LicensePurchaseLog { get; set; }
        public virtual DbSet<EventsLogData> EventsLog { get; set; }
        public virtual DbSet<BaseOfferCategoryData> BaseOfferCategory { get; set; }
        public virtual DbSet<BaseOfferData> BaseOffer { get; set; }
        public virtual DbSet<BaseOfferLinkHeaderData> BaseOfferLinkHeader { get; set; }
        public virtual DbSet<BaseOfferLinksData> BaseOfferLinks { get; set; }
        public virtual DbSet<BaseOfferProductData> BaseOfferProduct { get; set; }
        public virtual DbSet<PreRequisiteOfferData> PreRequisiteOffer { get; set; }
        public virtual DbSet<UpgradeTargetOfferData> UpgradeTargetOffer { get; set; }
        public virtual DbSet<CustomerSubscriptions> CustomerSubscriptions { get; set; }

        #region CSP Methods
        /// <summary>
        /// Stages one open-ended license row for a WAP subscription, with LicenseEndTime left null.
        /// The row records the CSP subscription it belongs to, plus the offer and quantity taken
        /// from the CSP subscription.
        /// </summary>
        private void AddLicensePurchaseLogData(string subscriptionId, string customerTenantId,
            string wapUserId, DateTime currentTime, CspSubscriptionOut customerSubscription)
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();
            Dictionary<string, string> resources = new Dictionary<string, string>();

            var cspSubscriptionId = "";

            // The parent id wins when present: ParentSubscriptionId "P1" with Id "S1" records
            // "P1", while an empty parent records "S1".
            if (!customerSubscription.ParentSubscriptionId.IsNullOrEmpty())
            {
                cspSubscriptionId = customerSubscription.ParentSubscriptionId;
            }
            else
            {
                cspSubscriptionId = customerSubscription.Id;
            }


            string offerName = customerSubscription.OfferName;
            string offerId = customerSubscription.OfferId;
            int quantity = customerSubscription.Quantity;

            // The three keys are distinct and the dictionary is new, so these Add calls cannot hit
            // a duplicate key.
            properties.Add("CustomerTenantId", customerTenantId);
            properties.Add("CspSubscriptionId", cspSubscriptionId);
            properties.Add("OfferName", offerName);

            // Resources holds one entry from the offer id to the quantity as text, e.g. offer "O1"
            // with quantity 5 gives {"O1": "5"}.
            resources.Add(offerId, quantity.ToString());

            LicensePurchaseLog.Add(new LicensePurchaseLogData()
            {
                SubscriptionId = subscriptionId,
                AdminId = wapUserId,
                CustomerTenantId = customerTenantId,
                CspSubscriptionId = cspSubscriptionId,
                OfferId = offerId,
                OfferName = offerName,
                Quantity = quantity,

                LicenseStartTime = currentTime, //LicenseStartTime and LicenseEndTime
                LicenseEndTime = null, //Need to update at the time of license delete

                UpdatedByUser = "System",
                Properties = properties,
                Resources = resources
            });
        }

        /// <summary>
        /// Despite the name, each call appends a new event row with the current UTC time rather
        /// than changing an existing one.
        /// </summary>
        public void UpdateEventsLog(string subscriptionId, string customerTenantId, string eventMessage, bool errored, string updatedBy)
        {
            var currentTime = DateTime.UtcNow;
            EventsLog.Add(new EventsLogData()
            {
                SubscriptionId = subscriptionId,
                CustomerTenantId = customerTenantId,
                Event = eventMessage,
                Errored = errored,
                UpdatedBy = updatedBy,
                UpdatedTime = currentTime
            });
        }

        public CustomerProfileData GetCustomerProfileDataForCustomer(string customerTenantId)
        {
            // Returns null when no profile matches. FirstOrDefault has no ordering here, so if
            // several rows share the id, which one comes back is not defined.
            return CustomerProfile.FirstOrDefault(cp => cp.CustomerId == customerTenantId);
        }

        public List<string> GetExistingOfferIdsForWapSubscription(string subscriptionId)
        {
            // One entry per log row with no de-duplication, so an offer logged twice for the
            // subscription appears twice. The list is empty when none match.
            return LicensePurchaseLog.Where(lp => lp.SubscriptionId == subscriptionId)
                .Select(o => o.OfferId)
                .ToList();
        }

        public List<CspOfferOut> GetOffersOut()
        {
            // Together with the filter in GetOffersOutFromDb, the result holds only offers that
            // are not add-ons, are available for purchase and list no prerequisite offers.
            var offers = GetOffersOutFromDb();
            var filteredOffers = offers.Where(offer => (offer.PrerequisiteOffers == null) || (!offer.PrerequisiteOffers.Any())).ToList();
            return (filteredOffers == null) ? new List<CspOfferOut>() : filteredOffers;
        }

        public CspOfferOut GetCspOfferById(string offerId)
        {
            // An unknown id yields an empty CspOfferOut instead of null, so callers must check its
            // Id to detect a miss.
            var offer = GetBaseOfferById(offerId);
            return (offer == null) ? new CspOfferOut() : MapToCspOfferOut(offer);
        }

        public BaseOfferData GetBaseOfferById(string offerId)
        {
            // Returns null when no offer has this id.
            return BaseOffer.FirstOrDefault(o => o.OfferId == offerId);
        }

        public BaseOfferLinksData GetBaseOfferLinkByOfferId(string offerId)
        {
            return BaseOfferLinks.FirstOrDefault(ol => ol.OfferId == offerId);
        }

        /// <summary>
        /// These Add methods only stage the entity; nothing is written until the context is saved.
        /// </summary>
        public void AddBaseOffer(BaseOfferData offer)
        {
            BaseOffer.Add(offer);
        }

        public void AddBaseOfferCategory(BaseOfferCategoryData category)
        {
            BaseOfferCategory.Add(category);
        }

        public void AddBaseOfferProduct(BaseOfferProductData product)
        {
            BaseOfferProduct.Add(product);
        }

        public void AddBaseOfferLinks(BaseOfferLinksData link)
        {
            BaseOfferLinks.Add(link);
        }

        public void AddBaseOfferLinkHeader(BaseOfferLinkHeaderData linkHeader)
        {
            BaseOfferLinkHeader.Add(linkHeader);
        }

        public void AddPreRequisiteOffer(PreRequisiteOfferData preRequestOffrer)
        {
            PreRequisiteOffer.Add(preRequestOffrer);
        }

        public void AddUpgradeTargetOffer(UpgradeTargetOfferData targetOffer)
        {
            UpgradeTargetOffer.Add(targetOffer);
        }

        private List<CspOfferOut> GetOffersOutFromDb()
        {
            // Rows whose IsAvailableForPurchase is not true, and all add-ons, are left out. The
            // query runs when the foreach below enumerates it.
            var offersInDb = BaseOffer?.Where(offer => !offer.IsAddOn && offer.IsAvailableForPurchase == true);
            var offers = new List<CspOfferOut>();

            if (offersInDb == null) { return offers; }

            // Each offer triggers six more queries in MapToCspOfferOut: prerequisites, category,
            // product, link, link headers and upgrade targets. For example, 10 offers cost 1 + 60
            // queries.
            foreach (var offer in offersInDb)
            {
                var cspOffer = MapToCspOfferOut(offer);
                offers.Add(cspOffer);
            }
            return offers;
        }

        /// <summary>
        /// Copies the scalar fields, then fills the related parts from the side tables keyed by
        /// OfferId. The category, product and link lookups read fields of the row they find, so
        /// each mapped offer must have one row in each of those tables.
        /// </summary>
        private CspOfferOut MapToCspOfferOut(BaseOfferData offer)
        {
            var offerId = offer.OfferId;
            var cspOffer = new CspOfferOut();

            cspOffer.Id = offerId;
            cspOffer.Name = offer.Name;
            cspOffer.Description = offer.Description;

            cspOffer.MinimumQuantity = offer.MinimumQuantity;
            cspOffer.MaximumQuantity = offer.MaximumQuantity;

            cspOffer.Rank = offer.Rank;
            cspOffer.Uri = offer.Uri;
            cspOffer.Locale = offer.Locale;
            cspOffer.Country = offer.Country;

            cspOffer.IsAddOn = offer.IsAddOn;
            cspOffer.IsAvailableForPurchase = offer.IsAvailableForPurchase;

            cspOffer.Billing = offer.Billing;
            cspOffer.IsAutoRenewable = offer.IsAutoRenewable;
            cspOffer.UnitType = offer.UnitType;
            cspOffer.ThumbnailImageUri = offer.ThumbnailImageUri;

            // Prerequisite and upgrade ids are appended with AddRange onto the lists the output
            // object already holds, instead of being assigned.
            cspOffer.PrerequisiteOffers.AddRange(GetPrerequisitesByOfferId(offerId));
            cspOffer.Category = GetCategoriesByOfferId(offerId);
            cspOffer.Product = GetProductsByOfferId(offerId);
            cspOffer.Links = GetLinksByOfferId(offerId);
            cspOffer.UpgradeTargetOffers.AddRange(GetUpgradeOffersByOfferId(offerId));

            return cspOffer;
        }

        /// <summary>
        /// One upgrade target id per matching row; an offer with no rows yields an empty list.
        /// </summary>
        private List<string> GetUpgradeOffersByOfferId(string offerId)
        {
            var upgradeOffers = UpgradeTargetOffer.Where(i => i.OfferId == offerId).Select(s => s.UpgradeTargetOffer);
            return upgradeOffers.ToList();
        }

        /// <summary>
        /// Only the first links row for the offer is used, and it becomes LearnMore. Its headers
        /// are every BaseOfferLinkHeader row whose LinkId equals that row's Id, turned into
        /// key/value pairs.
        /// </summary>
        private CspOfferLinksOut GetLinksByOfferId(string offerId)
        {
            var link = BaseOfferLinks.FirstOrDefault(i => i.OfferId == offerId);
            var cspOfferLinksOut = new CspOfferLinksOut();

            cspOfferLinksOut.LearnMore = GetCspLinkOutFromLink(link);

            var headers = BaseOfferLinkHeader.Where(i => i.LinkId == link.Id);
            if (!headers.IsNullOrEmpty())
            {
                var headerList = new List<KeyValuePair<string, string>>();
                foreach (var header in headers)
                {
                    headerList.Add(new KeyValuePair<string, string>(header.Key, header.Value));
                }
                // GetCspLinkOutFromLink always sets Headers to null, so the list is created here
                // only when headers exist. An offer with no header rows keeps Headers null rather
                // than getting an empty list.
                if (cspOfferLinksOut.LearnMore.Headers == null)
                {
                    cspOfferLinksOut.LearnMore.Headers = new List<KeyValuePair<string, string>>();
                }
                cspOfferLinksOut.LearnMore.Headers.AddRange(headerList);
            }

            return cspOfferLinksOut;
        }

        private CspLinkOut GetCspLinkOutFromLink(BaseOfferLinksData link)
        {
            // A null Uri becomes an empty string, so the output Uri is never null.
            var uri = link.Uri != null ? link.Uri.ToString() : string.Empty;
            var cspLinkOut = new CspLinkOut();

            cspLinkOut.Uri = uri;
            cspLinkOut.Method = link.Method;
            cspLinkOut.Headers = null;

            return cspLinkOut;
        }

        /// <summary>
        /// Takes the first product row for the offer and copies its id, name and unit. A missing
        /// row leaves product null, so the field reads below need one row per offer.
        /// </summary>
        private CspProductOut GetProductsByOfferId(string offerId)
        {
            var product = BaseOfferProduct.FirstOrDefault(i => i.OfferId == offerId);
            var cspProductOut = new CspProductOut();

            cspProductOut.Id = product.ProductId;
            cspProductOut.Name = product.Name;
            cspProductOut.Unit = product.Unit;

            return cspProductOut;
        }

        private CspOfferCategoryOut GetCategoriesByOfferId(string offerId)
        {
            // As with products, the first category row is used and must exist for the field copies
            // below.
            var category = BaseOfferCategory.FirstOrDefault(i => i.OfferId == offerId);
            var cspOfferCategoryOut = new CspOfferCategoryOut();

            cspOfferCategoryOut.Id = category.CategoryId;
            cspOfferCategoryOut.Name = category.Name;
            cspOfferCategoryOut.Rank = category.Rank;
            cspOfferCategoryOut.Locale = category.Locale;
            cspOfferCategoryOut.Country = category.Country;

            return cspOfferCategoryOut;
        }

        private List<string> GetPrerequisitesByOfferId(string offerId)
        {
            // One prerequisite offer id per matching row; none gives an empty list.
            var prerequisites = PreRequisiteOffer.Where(i => i.OfferId == offerId).Select(s => s.PrerequisiteOffers);
            return prerequisites.ToList();
        }

        /// <summary>
        /// Upserts each incoming subscription by CustomerId plus OfferSubscriptionId.
        /// SingleOrDefault queries the database, so it throws when more than one stored row
        /// matches. Rows added earlier in this loop are not yet saved, so two inputs with the same
        /// key both get added.
        /// </summary>
        public void AddOrUpdateCspCustomerSubscriptions(List<CspCustomerSubscriptionsIn> allCspCustomerSubscriptionsList)
        {
            foreach (var subscription in allCspCustomerSubscriptionsList)
            {
                var existingData = this.CustomerSubscriptions.SingleOrDefault(cs =>
                                                                cs.CustomerId == subscription.CustomerId
                                                            && cs.OfferSubscriptionId == subscription.OfferSubscriptionId);
                if (existingData != null)
                {
                    // Update subscription
                    UpdateCspCustomerSubscriptions(existingData, subscription);
                }
                else
                {
                    // Add subscription
                    AddCspCustomerSubscriptions(subscription);
                }
            }
        }

        /// <summary>
        /// The fields come from DataMapper.Map; only LastUpdatedTime is set here, to the current
        /// UTC time.
        /// </summary>
        public void AddCspCustomerSubscriptions(CspCustomerSubscriptionsIn subscriptionIn)
        {
            var utcNow = DateTime.UtcNow;
            var subscription = new CustomerSubscriptions();
            DataMapper.Map(subscriptionIn, subscription);
            subscription.LastUpdatedTime = utcNow;

            this.CustomerSubscriptions.Add(subscription);
        }

        /// <summary>
        /// Only Status, Quantity, FriendlyName and LastUpdatedTime change, and other stored fields
        /// keep their values. The entity is tracked, so these assignments are stored on the next
        /// save.
        /// </summary>
        public void UpdateCspCustomerSubscriptions(CustomerSubscriptions existingData,
            CspCustomerSubscriptionsIn subscription)
        {
            var utcNow = DateTime.UtcNow;
            existingData.Status = subscription.Status;
            existingData.Quantity = subscription.Quantity;
            existingData.FriendlyName = subscription.FriendlyName;
            existingData.LastUpdatedTime = utcNow;
        }

        /// <summary>
        /// Matches the CSP subscription's Id against OfferSubscriptionId. A miss changes nothing,
        /// and unlike UpdateCspCustomerSubscriptions this leaves LastUpdatedTime as it was.
        /// </summary>
        public void UpdateCspCustomerSubscriptionStatus(string customerId,
            CspSubscriptionOut subscription)
        {
            var existingData = this.CustomerSubscriptions.SingleOrDefault(cs =>
                                                            cs.CustomerId == customerId
                                                        && cs.OfferSubscriptionId == subscription.Id);
            if (existingData != null)
            {
                existingData.Status = subscription.Status;
            }

        }

        public List<CustomerSubscriptions> GetAllCspCustomerSubscriptions()
        {
            return this.CustomerSubscriptions.ToList();
        }

        /// <summary>
        /// Only rows with BillingType exactly "Usage" and Status exactly "Active" are returned.
        /// </summary>
        public List<CustomerSubscriptions> GetAllCspUsageBasedSubscriptions()
        {
            var result = CustomerSubscriptions
                        .Where(cs => cs.BillingType == "Usage" && cs.Status == "Active")
                        .ToList();
            return result;
        }

        /// <summary>
        /// Loads all of the customer's rows, then maps each to a new output object. A customer with
        /// none gets an empty list.
        /// </summary>
        public List<CspCustomerSubscriptionsOut> GetCspCustomerSubscriptions(string customerId)
        {
            var cspCustomerSubscriptions = CustomerSubscriptions.Where(cs => cs.CustomerId == customerId).ToList();
            var result = new List<CspCustomerSubscriptionsOut>();
            foreach (var subscription in cspCustomerSubscriptions)
            {
                CspCustomerSubscriptionsOut cspSubscriptions = new CspCustomerSubscriptionsOut();
                DataMapper.Map(subscription, cspSubscriptions);
                result.Add(cspSubscriptions);
            }

            return result;
        }

        public CspCustomerSubscriptionsOut GetCspCustomerSubscriptionsForOffer(string customerId,
            string offerSubscriptionId)
        {
            // Throws if more than one row has this customer and offer subscription pair.
            var cspCustomerSubscription = CustomerSubscriptions.SingleOrDefault(cs => cs.CustomerId == customerId
                                                            && cs.OfferSubscriptionId == offerSubscriptionId);

            var result = new CspCustomerSubscriptionsOut();
            DataMapper.Map(cspCustomerSubscription, result);
            return result;
        }
        #endregion

        #region Daily Billing summary
        public virtual DbSet<DashboardDailyCostSummary> DailySummaryCostData { get; set; }

        /// <summary>
        /// Each call stages a new summary row. Nothing checks for an existing row with the same
        /// period, so repeated calls for a day give several rows.
        /// </summary>
        public void AddBillingDailyCostData(DateTime startTime, DateTime endTime, decimal dailyCost
            , string isoCurrency, string currency)
        {
            this.DailySummaryCostData
                .Add(new DashboardDailyCostSummary
                {
                    StartTime = startTime,
                    EndTime = endTime,
                    CostPerDay = dailyCost,
                    ISOCurrencySymbol = isoCurrency,
                    CurrencySymbol = currency
                }
                );
        }

        /// <summary>
        /// Returns a deferred query that runs against this context each time it is enumerated, so
        /// the context must still be alive then.
        /// </summary>
        public IEnumerable<IDashboardDailyCostSummary> GetDailyCostSummaryForDay(DateTime date)
        {
            // StartTime must equal the stored value exactly, time part included: a row stored at
            // 00:00 is not found by a date carrying 12:00.
            return this.DailySummaryCostData.Where(i => i.StartTime == date);
        }
        #endregion Daily Billing summary
    }
}
