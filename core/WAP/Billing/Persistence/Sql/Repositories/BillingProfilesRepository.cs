/*
 * Keeps one billing profile per subscription in the BillingProfiles table and reads it back.
 * MapBillingProfileToSubscription works as an upsert: it looks up the row for the subscription
 * through GetExistingMapping, then either changes that row's profile id or adds a new row, and
 * saves in both cases. The lookups share GetExistingMapping and never return null. The constructor
 * needs the repository to be a BillingDbContext.
 */
using System.Linq;
using SelbeLix.Billing.AppSettings.Utilities;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Repositories
{
    public class BillingProfilesRepository
    {
        private readonly BillingDbContext db;

        public BillingProfilesRepository(ISelbeLixBillingRepository db)
        {
            // The cast throws if the ISelbeLixBillingRepository passed in is not a
            // BillingDbContext.
            this.db = (BillingDbContext)db;
        }

        /// <summary>
        /// Map a BillingProfileId to Subscription.
        /// </summary>
        /// <param name="billingProfileIn"></param>
        public void MapBillingProfileToSubscription(BillingProfileIn billingProfileIn)
        {
            var mapping = GetExistingMapping(billingProfileIn.SubscriptionId);
            if (mapping != null)
            {
                // The new id is stored only because the context tracks the row returned by
                // GetExistingMapping, and SaveChanges below writes it.
                mapping.BillingProfileId = billingProfileIn.BillingProfileId;
            }
            else
            {
                BillingAccountProfileMapperData mapper = new BillingAccountProfileMapperData(billingProfileIn);
                db.BillingProfiles.Add(mapper);
            }
            db.SaveChanges();
        }

        /// <summary>
        /// Get the Billing profile Id mapped to the subscriptionId
        /// </summary>
        public string GetMappedBillingProfileIdForSubscription(string subscriptionId)
        {
            var mapping = GetMappedBillingProfileForSubscription(subscriptionId);

            if (mapping != null)
            {
                // Returns the profile's UserId as the id. The string.Empty fallback covers a null
                // profile.
                return mapping.UserId;
            }

            return string.Empty;
        }

        /// <summary>
        /// Get the Billing profile mapped to the subscriptionId
        /// </summary>
        public ITenantBasicProfile GetMappedBillingProfileForSubscription(string subscriptionId)
        {
            var mapping = GetExistingMapping(subscriptionId);
            if (mapping != null)
            {
                return mapping.GetBillingProfile();
            }
            // A subscription with no mapping gets a new, empty TenantBasicProfileData instead of
            // null, so callers need no null check.
            return new TenantBasicProfileData();
        }

        private IBillingProfile GetExistingMapping(string subscriptionId)
        {
            // Returns the first row whose subscription id matches exactly, or null if there is
            // none.
            return db.BillingProfiles.FirstOrDefault(o => o.SubscriptionId == subscriptionId);
        }
    }
}
