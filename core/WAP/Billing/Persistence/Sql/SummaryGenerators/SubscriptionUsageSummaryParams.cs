/*
 * Bundles the inputs for building one subscription's usage summary for a month into a single
 * object. These are the subscription, pricing profile, database context, user credit list, tenant
 * user id and flags. The constructor only copies its arguments into settable properties, and
 * IsSimulationSource defaults to false when it is not passed.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;

using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
using SelbeLix.WAP.Billing.Persistence.Sql.Logic;

namespace SelbeLix.WAP.Billing.Persistence.Sql.SummaryGenerators
{
    internal class SubscriptionUsageSummaryParams
    {
        public ISubscriptionData Subscription { get; set; }
        public IPricingProfileData PricingProfile { get; set; }
        public DateTime Month { get; set; }
        public BillingDbContext Db { get; set; }
        public List<UserCreditsInfo> UserCreditsList { get; set; }
        public string TenantUserId { get; set; }
        public bool IsForTenant { get; set; }
        public bool IsSimulationSource { get; set; }

        /// <summary>
        /// No argument is validated, so null references and a default month are stored as given and
        /// surface only where the properties are used.
        /// </summary>
        public SubscriptionUsageSummaryParams(
            ISubscriptionData subscription,
            IPricingProfileData pricingProfile,
            DateTime month,
            BillingDbContext db,
            List<UserCreditsInfo> userCreditsList,
            string tenantUserId, 
            bool isForTenant,
            bool isSimulationSource = false)
        {
            this.Subscription = subscription;
            this.PricingProfile = pricingProfile;
            this.Month = month;
            this.Db = db;
            this.UserCreditsList = userCreditsList;
            this.TenantUserId = tenantUserId;
            this.IsForTenant = isForTenant;
            this.IsSimulationSource = isSimulationSource;
        }
    }
}
