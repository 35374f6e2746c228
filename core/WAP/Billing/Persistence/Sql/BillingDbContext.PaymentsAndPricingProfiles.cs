/*
 * Adds the Entity Framework sets and data-access methods for tenant profiles, payment gateways,
 * payment methods, tenant payment profiles, payments and transactions, and pricing profiles. Most
 * methods find a tracked entity with Single, SingleOrDefault or FirstOrDefault, then change it,
 * add it or remove it through its DbSet, and return the entity. Updates copy the incoming values
 * onto the tracked row with DataMapper.Map. Nothing here calls SaveChanges, so every change
 * reaches the database only when the caller saves the context. Adding or cloning a pricing profile
 * first checks the license quota against the count of non-deleted profiles plus one, and deleting
 * a pricing profile only sets a flag.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq.Expressions;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;

using System.Data.Entity;
using SelbeLix.WAP.Common.Extensions;
using System.Linq;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Contracts.Repository;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.License;
using SelbeLix.Payment.Contracts.Interfaces;
using SelbeLix.Payment.Persistence.Sql.Data;
using SelbeLix.Infra.Operations.Persistence.Sql;

#endregion

namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    public partial class BillingDbContext
    {
        #region DbSets

        /// <summary>
        /// Gets or sets the Tenant's Basic profile
        /// </summary>
        public virtual DbSet<TenantBasicProfileData> TenantProfiles { get; set; }

        /// <summary>
        /// Gets or sets the MeteredResourcePricingData
        /// </summary>
        public virtual DbSet<MeteredResourcePricingData> MeteredResourcePricing { get; set; }

        /// <summary>
        /// Gets or sets the Subscriptions
        /// </summary>
        public virtual DbSet<SubscriptionData> Subscriptions { get; set; }

        #endregion DbSets

        #region Tenant Profile

        /// <summary>
        /// Single throws when no profile has this Id, or when more than one does; the new state is
        /// only tracked until the context is saved.
        /// </summary>
        public void ApproveSignupRequest(long id)
        {
            var profile = TenantProfiles.Single(x => x.Id == id);
            profile.SignupState = TenantSignupStateEnum.Approved;
        }

        /// <summary>
        /// Uses the same lookup rules as ApproveSignupRequest but moves the profile to Rejected.
        /// </summary>
        public void RejectSignupRequest(long id)
        {
            var profile = TenantProfiles.Single(x => x.Id == id);
            profile.SignupState = TenantSignupStateEnum.Rejected;
        }

        /// <summary>
        /// Wraps the argument in a new TenantBasicProfileData and returns that tracked object, not
        /// the argument, so later changes must go through the returned instance.
        /// </summary>
        public ITenantBasicProfile AddTenantProfile(ITenantBasicProfile tenantProfile)
        {
            var data = new TenantBasicProfileData(tenantProfile);
            this.TenantProfiles.Add(data);
            return data;
        }

        /// <summary>
        /// Looks the profile up by UserId rather than Id; Single throws if no profile or several
        /// profiles share the user id. LastUpdatedBy is set after the map, so the caller's value
        /// holds whatever Map copies.
        /// </summary>
        public ITenantBasicProfile UpdateTenantProfile(string userId, TenantBasicProfileUpdateIn tenantProfile, string updatedBy)
        {
            var data = this.TenantProfiles.Single(x => x.UserId == userId);
            DataMapper.Map(tenantProfile, data);
            data.LastUpdatedBy = updatedBy;
            return data;
        }

        public void UpdateCurrencyCodeInTenantProfile(string currencyCode)
        {
            // Writes the same currency code onto every profile that GetTenantBasicProfiles
            // returns.
            GetTenantBasicProfiles().ForEach(x => x.CurrencyCode = currencyCode);
        }

        public void DeleteTenantProfile(long id)
        {
            // Unlike the payment deletes below, this uses Single, so an unknown Id throws instead
            // of being ignored.
            var tenant = this.TenantProfiles.Single(x => x.Id == id);
            this.TenantProfiles.Remove(tenant);
        }

        /// <summary>
        /// Reads the UserProfile/DefaultCurrencyCode setting and splits it on commas; a blank or
        /// whitespace value gives an empty list.
        /// </summary>
        public List<string> GetCurrencyCodeForUserProfile()
        {
            var result = new List<string>();
            var appSetting = GetAppSetting("UserProfile", "DefaultCurrencyCode");
            if (!string.IsNullOrWhiteSpace(appSetting.Value))
            {
                result.AddRange(appSetting.Value.SplitX(new char[] { ',' }));
            }
            return result;
        }

        #endregion Tenant Profile

        #region Payment DbSets

        public virtual DbSet<PaymentGatewayConnectionData> PaymentGatewayConnections { get; set; }

        public virtual DbSet<PaymentMethodData> PaymentMethods { get; set; }

        public virtual DbSet<CreditCardPaymentMethodData> CreditCardPaymentMethods { get; set; }

        public virtual DbSet<TenantPaymentProfileData> TenantPaymentProfiles { get; set; }

        public virtual DbSet<TenantPaymentData> TenantPayments { get; set; }

        public virtual DbSet<PaymentTransactionData> PaymentTransactions { get; set; }

        #endregion

        #region Payment Gateway CRUD

        /// <summary>
        /// Returns null when no connection has this Id.
        /// </summary>
        public IPaymentGatewayConnectionData GetPaymentGatewayConnectionById(long id)
        {
            return this.PaymentGatewayConnections.FirstOrDefault(x => x.Id == id);
        }

        public IPaymentGatewayConnectionData GetPaymentGatewayConnectionByName(string name)
        {
            return this.PaymentGatewayConnections.FirstOrDefault(x => x.Name == name);
        }

        /// <summary>
        /// Returns the DbSet itself, so each enumeration by the caller runs a fresh query.
        /// </summary>
        public IEnumerable<IPaymentGatewayConnectionData> GetPaymentGatewayConnections()
        {
            return this.PaymentGatewayConnections;
        }

        public IPaymentGatewayConnectionData AddPaymentGatewayConnection(IPaymentGatewayConnectionData paymentGatewayConnectionData)
        {
            // DbSet.Add returns the entity it was given, so the caller receives the new
            // PaymentGatewayConnectionData copy and not its own argument.
            return this.PaymentGatewayConnections.Add(new PaymentGatewayConnectionData(paymentGatewayConnectionData));
        }

        public IPaymentGatewayConnectionData UpdatePaymentGatewayConnection(IPaymentGatewayConnectionData paymentGatewayConnectionData)
        {
            // Single throws when no connection has this Id.
            var data = this.PaymentGatewayConnections.Single(x => x.Id == paymentGatewayConnectionData.Id);

            DataMapper.Map(paymentGatewayConnectionData, data);
            return data;
        }

        public void DeletePaymentGatewayConnection(long id)
        {
            // An unknown Id is ignored, but SingleOrDefault still throws if more than one row
            // matches.
            var data = this.PaymentGatewayConnections.SingleOrDefault(x => x.Id == id);
            if (data != null)
            {
                this.PaymentGatewayConnections.Remove(data);
            }
        }

        #endregion Payment Gateway CRUD

        #region Payment Method CRUD

        public IPaymentMethod GetPaymentMethodById(long id)
        {
            return
               (from dt in this.PaymentMethods
                where dt.Id == id
                select dt).FirstOrDefault();
        }

        public IEnumerable<IPaymentMethod> GetPaymentMethods()
        {
            return this.PaymentMethods;
        }

        public IEnumerable<ICreditCardPaymentMethod> GetCreditCardPaymentMethods()
        {
            return this.CreditCardPaymentMethods;
        }

        /// <summary>
        /// Selects the cards whose CreatedBy equals adminId and materialises them into a list.
        /// </summary>
        public List<CreditCardPaymentMethodData> GetCreditCardPaymentMethodsOfUser(string adminId)
        {
            return this.CreditCardPaymentMethods.Where(x => x.CreatedBy == adminId).ToList();
        }

        public ICreditCardPaymentMethod AddCreditCardPaymentMethod(ICreditCardPaymentMethod paymentMethod)
        {
            return this.CreditCardPaymentMethods.Add(new CreditCardPaymentMethodData(paymentMethod));
        }

        /// <summary>
        /// Single throws for an unknown Id; the argument's values are then mapped onto the tracked
        /// row.
        /// </summary>
        public ICreditCardPaymentMethod UpdateCreditCardPaymentMethod(ICreditCardPaymentMethod paymentMethod)
        {
            var data = (from dt in this.CreditCardPaymentMethods
                        where dt.Id == paymentMethod.Id
                        select dt).Single();

            DataMapper.Map(paymentMethod, data);
            return data;
        }

        public void DeleteCreditCardPaymentMethod(long id)
        {
            var paymentMethodData =
                (from dt in this.CreditCardPaymentMethods
                 where dt.Id == id
                 select dt).SingleOrDefault();
            if (paymentMethodData != null)
            {
                this.CreditCardPaymentMethods.Remove(paymentMethodData);
            }
        }

        /// <summary>
        /// Follows the same pattern as DeleteCreditCardPaymentMethod, but against the
        /// PaymentMethods set.
        /// </summary>
        public void DeletePaymentMethod(long id)
        {
            var paymentMethodData =
                (from dt in this.PaymentMethods
                 where dt.Id == id
                 select dt).SingleOrDefault();
            if (paymentMethodData != null)
            {
                this.PaymentMethods.Remove(paymentMethodData);
            }
        }

        #endregion Payment Method CRUD

        #region Tenant Payment

        public ITenantPaymentProfileData GetTenantPaymentProfileById(long id)
        {
            return
                (from dt in this.TenantPaymentProfiles
                 where dt.Id == id
                 select dt).FirstOrDefault();
        }

        /// <summary>
        /// Matches on the basic-profile foreign key and returns the first match, or null when there
        /// is none.
        /// </summary>
        public ITenantPaymentProfileData GetTenantPaymentProfileByBasicProfileId(long basicProfileId)
        {
            return
                (from dt in this.TenantPaymentProfiles
                 where dt.TenantBasicProfileId == basicProfileId
                 select dt).FirstOrDefault();
        }

        /// <summary>
        /// Returned as IQueryable, so filters the caller adds are translated into the database
        /// query.
        /// </summary>
        public IQueryable<ITenantPaymentProfileData> GetTenantPaymentProfiles()
        {
            return this.TenantPaymentProfiles;
        }

        public ITenantPaymentProfileData AddTenantPaymentProfile(ITenantPaymentProfileData tenantPaymentProfile)
        {
            return this.TenantPaymentProfiles.Add(new TenantPaymentProfileData(tenantPaymentProfile));
        }

        public ITenantPaymentProfileData UpdateTenantPaymentProfile(ITenantPaymentProfileData tenantPaymentProfile)
        {
            var data = (from dt in this.TenantPaymentProfiles
                        where dt.Id == tenantPaymentProfile.Id
                        select dt).Single();

            DataMapper.Map(tenantPaymentProfile, data);
            return data;
        }

        /// <summary>
        /// The parameter is a basic-profile id, not a payment-profile Id. Nothing happens when no
        /// payment profile matches, and SingleOrDefault throws when more than one does.
        /// </summary>
        public void DeleteTenantPaymentProfile(long tenantBasicProfileId)
        {
            var tenantPaymentProfile =
                        (from dt in this.TenantPaymentProfiles
                         where dt.TenantBasicProfileId == tenantBasicProfileId
                         select dt).SingleOrDefault();
            if (tenantPaymentProfile != null)
            {
                this.TenantPaymentProfiles.Remove(tenantPaymentProfile);
            }
        }

        #endregion Tenant Payment

        #region Tenant Payments

        public ITenantPaymentData GetTenantPaymentById(long id)
        {
            return
                (from dt in this.TenantPayments
                 where dt.Id == id
                 select dt).FirstOrDefault();
        }

        public IEnumerable<ITenantPaymentData> GetTenantPayments()
        {
            return this.TenantPayments;
        }

        public ITenantPaymentData AddTenantPayment(ITenantPaymentData tenantPayment)
        {
            return this.TenantPayments.Add(new TenantPaymentData(tenantPayment));
        }

        public ITenantPaymentData UpdateTenantPayment(ITenantPaymentData tenantPayment)
        {
            // Single throws when no payment has this Id.
            var data = this.TenantPayments.Single(x => x.Id == tenantPayment.Id);

            DataMapper.Map(tenantPayment, data);
            return data;
        }

        /// <summary>
        /// Removes every payment of the given payment profile. ToList runs the query first, so the
        /// set is not changed while the query results are still being read.
        /// </summary>
        public void DeleteTenantPayments(long paymentProfileId)
        {
            foreach (var d in (from dt in this.TenantPayments
                               where dt.TenantPaymentProfileId == paymentProfileId
                               select dt).ToList())
            {
                this.TenantPayments.Remove(d);
            }
        }
        #endregion

        #region Payment Transaction

        public IPaymentTransaction GetPaymentTransactionById(long id)
        {
            return
                (from dt in this.PaymentTransactions
                 where dt.Id == id
                 select dt).FirstOrDefault();
        }

        public IQueryable<IPaymentTransaction> GetPaymentTransactions()
        {
            return this.PaymentTransactions;
        }

        public IPaymentTransaction AddPaymentTransaction(IPaymentTransaction paymentTransaction)
        {
            return this.PaymentTransactions.Add(new PaymentTransactionData(paymentTransaction));
        }

        /// <summary>
        /// Builds a fresh data object from the argument instead of loading the row, attaches it and
        /// marks it Modified. On save every mapped column is written from the argument, and Attach
        /// throws if the context already tracks an entity with the same key.
        /// </summary>
        public void UpdateTransaction(IPaymentTransaction paymentTransaction)
        {
            var paymentTransactionData = new PaymentTransactionData(paymentTransaction);
            this.PaymentTransactions.Attach(paymentTransactionData);
            this.Entry(paymentTransactionData).State = EntityState.Modified;
        }
        #endregion Payment Transaction

        #region Pricing Profiles

        public virtual DbSet<PricingProfileData> PricingProfiles { get; set; }

        #endregion Pricing Profiles

        #region PricingProfile

        public IPricingProfileData GetPricingProfileById(int id)
        {
            return this.PricingProfiles.FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// Projects each matching subscription onto its PricingProfile navigation; returns null
        /// when no subscription has this id.
        /// </summary>
        public virtual IPricingProfileData GetPricingProfileBySubscriptionId(string subscriptionId)
        {
            var subscription =
                Subscriptions.Include(s => s.PricingProfile)
                             .Where(s => s.SubscriptionId == subscriptionId)
                             .Select(s => s.PricingProfile);

            return subscription.FirstOrDefault();
        }

        public IEnumerable<IPricingProfileData> ListPricingProfileData()
        {
            // Eager-loads the MeteredResourcePricing navigation by its string path; soft-deleted
            // profiles are not filtered out.
            return PricingProfiles.Include("MeteredResourcePricing");
        }

        /// <summary>
        /// The quota is checked for the count after the add, e.g. with 4 non-deleted profiles the
        /// check is for 5. For a Days promotion, PromoPeriod is reset to 0 on the argument itself,
        /// before it is copied.
        /// </summary>
        public IPricingProfileData AddPricingProfile(IPricingProfileData pricingData)
        {
            BillingLicenseManager.CheckPricingProfilesQuota(GetPricingProfilesCount() + 1);

            if (pricingData.PromotionType == PromotionTypeEnum.Days &&
                pricingData.PromoPeriod != 0)
            {
                pricingData.PromoPeriod = 0;
            }
            return this.PricingProfiles.Add(new PricingProfileData(pricingData));
        }

        public IPricingProfileData UpdatePricingProfile(IPricingProfileData pricingData)
        {
            // These resets change the incoming object before it is mapped, e.g.
            // IsMinimumMonthlyFeeApplicable false with MonthlyFee 25 stores a fee of 0.
            if (pricingData.PromotionType == PromotionTypeEnum.Days &&
                pricingData.PromoPeriod != 0)
            {
                pricingData.PromoPeriod = 0;
            }
            if (!pricingData.IsMinimumMonthlyFeeApplicable)
            {
                pricingData.MonthlyFee = 0;
            }
            // Single throws when no profile has this Id.
            var data = this.PricingProfiles.Single(p => p.Id == pricingData.Id);
            DataMapper.Map(pricingData, data);

            // Applied to the tracked row after the map, so a None promotion type ends up stored
            // whatever Map copies.
            if (pricingData.PromotionType == PromotionTypeEnum.None)
            {
                data.PromotionType = PromotionTypeEnum.None;
            }

            return data;
        }

        /// <summary>
        /// Soft delete: the row stays in place with IsDeleted set, which drops it from
        /// GetPricingProfilesCount; an unknown id is ignored.
        /// </summary>
        public void DeletePricingProfile(int id)
        {
            var pricingProfile =
                        PricingProfiles.SingleOrDefault(p => p.Id == id);
            if (pricingProfile != null)
            {
                pricingProfile.IsDeleted = true;
            }

        }

        public IPricingProfileData ClonePricingProfile(int id, string newDisplayName)
        {
            // The quota check runs before the source is loaded. Single throws for an unknown id,
            // and the copy constructor receives the source together with its metered resource
            // pricing.
            BillingLicenseManager.CheckPricingProfilesQuota(GetPricingProfilesCount() + 1);

            var data = new PricingProfileData(PricingProfiles.Include("MeteredResourcePricing").Single(p => p.Id == id));
            data.ProfileName = newDisplayName;
            PricingProfiles.Add(data);
            return data;
        }

        public int GetPricingProfilesCount()
        {
            // Counts only profiles not flagged IsDeleted, which is the figure the quota checks
            // build on.
            return this.PricingProfiles.Count(pp => !pp.IsDeleted);
        }

        public List<string> GetPricingProfileProviderNames(int id)
        {
            // Returns each provider name once, taken from the metered resource pricing rows of one
            // profile.
            return MeteredResourcePricing.Where(m => m.PricingProfileId == id).Select(m => m.ProviderName).Distinct().ToList();
        }

        public IEnumerable<IPricingProfileData> GetPricingProfilesBySequenceNumber()
        {
            return PricingProfiles.Include("MeteredResourcePricing").OrderBy(s => s.CatalogSequenceNumber);
        }

        public List<int> GetPricingProfileIds(Expression<Func<IPricingProfileData, bool>> filter)
        {
            // A null filter returns the Ids of all profiles, soft-deleted ones included.
            if (filter == null)
            {
                return PricingProfiles.Select(p => p.Id).ToList<int>();
            }

            return GetPricingProfiles(filter).Select(p => p.Id).ToList<int>();
        }

        /// <summary>
        /// Only the promo credit counts, and only when it is positive and a promotion type is set.
        /// For example, a PromoCredit of 50 with a Days promotion gives 50, while the same credit
        /// with None gives 0.
        /// </summary>
        public decimal GetTotalPricingProfileLevelCostCredits(SubscriptionData subscription, PricingProfileData pricingProfileData)
        {
            decimal totalResourceLevelCostCredit = 0;

            #region Promo Profile Credit
            if (pricingProfileData.PromoCredit > 0 &&
                pricingProfileData.PromotionType != PromotionTypeEnum.None)
            {
                totalResourceLevelCostCredit += pricingProfileData.PromoCredit;
            }
            #endregion

            return totalResourceLevelCostCredit;
        }

        #endregion PricingProfile
    }

}
