/*
 * Manages quota rows in the billing database context. It adds, clones, updates and deletes quotas,
 * keeping each quota's settings as JSON text, and reads them back as BillingQuotaSettings or
 * BillingQuotaOut objects. Lookups go through GetQuotaById, which the settings, clone and update
 * paths all build on. When an update changes the pricing profile, every subscription on that quota
 * gets the new profile and a recomputed minimum monthly fee. Adds and removes only stage changes
 * in the context, and SaveChanges is called here only inside that subscription loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using Newtonsoft.Json;
using System.Linq.Expressions;
using SelbeLix.WAP.Billing.Persistence.Sql.Data.Quota;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Repositories
{
    /// <summary>
    /// Works on the context passed in as ISelbeLixBillingRepository; that object must be a
    /// BillingDbContext or the constructor throws InvalidCastException.
    /// </summary>
    public class QuotaRepository
    {
        private readonly BillingDbContext db;
        public QuotaRepository(ISelbeLixBillingRepository db)
        {
            this.db = (BillingDbContext)db;
        }

        /// <summary>
        /// Returns InvalidInput without touching the context when name is null or empty or the
        /// settings are null; otherwise the new QuotaData is only added to the context, not saved
        /// here.
        /// </summary>
        public QuotaProcessingStatusEnum AddQuota(string name, BillingQuotaSettings billingQuotaSettings)
        {
            if (!name.IsNullOrEmpty() && billingQuotaSettings !=null)
            {
                
                db.Quota.Add(new QuotaData(name, billingQuotaSettings));
                return QuotaProcessingStatusEnum.Success;
            }

            return QuotaProcessingStatusEnum.InvalidInput;
        }

        public QuotaProcessingStatusEnum CloneQuota(int quotaId, string name)
        {
            // An unknown quotaId gives a freshly constructed settings object rather than null, so
            // the clone is still added, with default settings, whenever name is non-empty.
            var billingQuotaSettings = GetBillingQuotaSettingsById(quotaId);
            return AddQuota(name, billingQuotaSettings);
        }

        public QuotaProcessingStatusEnum UpdateQuota(BillingQuotaIn quotaIn)
        {
            IQuotaData quota = GetQuotaById(quotaIn.QuotaId);
            if (quota != null)
            {
                // The old pricing profile must be read from the stored JSON before SettingsJson is
                // overwritten below, because comparing it with the new one decides whether
                // subscriptions need repricing.
                int oldPricingProfile = JsonConvert.DeserializeObject<BillingQuotaSettings>(quota.SettingsJson).PricingProfileId.Value;
                int newPricingProfile = quotaIn.BillingQuotaSettings.PricingProfileId.Value;

                quota.Name = quotaIn.Name;
                quota.SettingsJson = JsonConvert.SerializeObject(quotaIn.BillingQuotaSettings);

                if(oldPricingProfile !=newPricingProfile)
                {
                    // Each subscription on this quota gets the new profile id and is saved before
                    // its minimum monthly fee is recalculated from that id, then saved again;
                    // these saves also persist the quota's own name and settings edits, which are
                    // otherwise left unsaved in this method.
                    List<ISubscriptionData> subscriptions = this.db.GetSubscriptions(s => s.QuotaId == quotaIn.QuotaId).ToList();
                    if (!subscriptions.IsNullOrEmpty())
                    {
                        foreach (var sub in subscriptions)
                        {
                            sub.PricingProfileId = newPricingProfile;
                            this.db.UpdateSubscription(sub, false);
                            this.db.SaveChanges();
                            this.db.UpdateMinimumMonthlyFeeForSubscription(sub.SubscriptionId, sub.PricingProfileId.Value);
                            this.db.SaveChanges();
                        }
                    }
                }
               

                return QuotaProcessingStatusEnum.Success;
            }
            return QuotaProcessingStatusEnum.InvalidInput;
        }

        public QuotaProcessingStatusEnum DeleteQuota(int quotaId)
        {
            //Delete only if it has no subscriptions associated.
            var quota = this.db.Quota.FirstOrDefault(q => q.QuotaId == quotaId);
            List<ISubscriptionData> subscriptions = this.db.GetSubscriptions(s => s.QuotaId == quotaId).ToList();
            if (quota != null && subscriptions.IsNullOrEmpty())
            {
                this.db.Quota.Remove(quota);
                return QuotaProcessingStatusEnum.Success;
            }
            else
            {
                // Any other case is logged as an error and reported as InvalidInput; the removal
                // above is only staged in the context.
                Log.WriteError("BillingDbContext", string.Format("Quota with Id -'{0}' either has subscriptions associated with it or it doesn't exist", quotaId));
                return QuotaProcessingStatusEnum.InvalidInput;
            }
        }

        public IQuotaData GetQuotaById(int quotaId)
        {
            return this.db.Quota.FirstOrDefault(q => q.QuotaId == quotaId);
        }

        /// <summary>
        /// Falls back to a freshly constructed BillingQuotaSettings when no quota has this id.
        /// </summary>
        public BillingQuotaSettings GetBillingQuotaSettingsById(int quotaId)
        {
            var quota = GetQuotaById(quotaId);
            var settings = new BillingQuotaSettings();
            if (quota != null)
            {
                settings = JsonConvert.DeserializeObject<BillingQuotaSettings>(quota.SettingsJson);
            }

            return settings;
        }

        public List<BillingQuotaOut> GetBillingQuotaListOut()
        {
            var list = new List<BillingQuotaOut>();
            // Loads every quota row and wraps each in a BillingQuotaOut; with no quotas the result
            // is an empty list.
            List<IQuotaData> quotaList = this.db.Quota.ToList<IQuotaData>();

            if (!quotaList.IsNullOrEmpty())
            {
                foreach (var item in quotaList)
                {
                    list.Add(GetBillingQuotaOut(item));
                }
            }

            return list;
        }

        private BillingQuotaOut GetBillingQuotaOut(IQuotaData quota)
        {
            return new BillingQuotaOut(quota);
        }

        /// <summary>
        /// Keeps only the ids from subscriptionIdList whose subscription sits on a quota with
        /// IsCspEnabledForTenant set; for example, input [a, b], with a on CSP-enabled quota 1 and
        /// b on quota 2 without it, returns [a].
        /// </summary>
        public List<string> GetCspEnabledSubscriptions(List<string> subscriptionIdList)
        {
            var quotaList = GetBillingQuotaListOut();
            var cspEnabledQuotaIds = quotaList
                                            .Where(q=>q.BillingQuotaSettings.IsCspEnabledForTenant.Value)
                                            .Select(q => q.QuotaId).ToList();

            var list = this.db.GetSubscriptions(s => subscriptionIdList.Contains(s.SubscriptionId) &&
                                                     cspEnabledQuotaIds.Contains(s.QuotaId.Value))
                                                     .Select(s=>s.SubscriptionId).ToList();
            return list;
           
        }
    }
}
