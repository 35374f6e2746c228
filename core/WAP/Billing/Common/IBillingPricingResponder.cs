/*
 * Adds price lookups for plans and add-ons by id and region, returned as strings, on top of
 * subscription responding and initialization.
 */
using System.Threading.Tasks;

namespace SelbeLix.WAP.Billing.Common
{
    public interface IBillingPricingResponder : IBillingSubscriptionResponder, IBillingAdapter
    {
        Task<string> GetPlanPriceAsync(string planId, string region, string username = null);

        Task<string> GetAddOnPriceAsync(string addonId, string region, string username = null, string subscriptionId = null);
    }
}
