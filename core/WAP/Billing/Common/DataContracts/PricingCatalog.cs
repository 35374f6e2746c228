/*
 * One plan's entry in a pricing catalog: ids, name, invitation code, states, subscription limits
 * and counts, plan settings and a pricing profile.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    using Microsoft.WindowsAzure.Server.Management;
    using System.Collections.Generic;

    public class PricingCatalog
    {
        public string PlanId { get; set; }
        public string PlanName { get; set; }
        public string InvitationCode { get; set; }
        public QuotaConfigurationState ConfigState { get; internal set; }
        public int MaxSubscriptionsPerAccount { get; set; }
        public int SubscriptionCount { get; set; }
        public QuotaSyncState QuotaSyncState { get; internal set; }
        public PlanState State { get; set; }
        public int ProfileId { get; set; }

        public Dictionary<string, string> PlanSettings { get; set; }

        public PricingProfile PricingProfile { get; set; }

        public PricingCatalog()
        {
            this.PlanSettings = new Dictionary<string, string>();
        }

        /// <summary>
        /// Runs DataMapper.Map first, then sets PlanId and PlanName from the plan's Id and
        /// DisplayName, so those two always come from the plan.
        /// </summary>
        public PricingCatalog(Plan p)
        {
            DataMapper.Map(p, this);
            this.PlanId = p.Id;
            this.PlanName = p.DisplayName;
        }
    }
}
