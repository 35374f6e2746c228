/*
 * Declares the asynchronous checks a billing adapter runs before subscriptions and their plan
 * add-ons are created or deleted.
 */
using System.Threading.Tasks;
using Microsoft.WindowsAzurePack.Samples.DataContracts;
using PlanAddOnReference = Microsoft.WindowsAzure.Server.Management.PlanAddOnReference;

namespace SelbeLix.WAP.Billing.Common
{
    /// <summary>
    /// Each method answers whether the subscription change may go ahead.
    /// </summary>
    public interface IBillingSubscriptionResponder : IBillingAdapter
    {
        Task<bool> ValidateCreateSubscriptionAsync(Subscription subscription);

        Task<bool> ValidateDeleteSubscriptionAsync(Subscription subscription);

        /// <summary>
        /// The add-on checks identify the subscription by its id alone, paired with the add-on
        /// reference being changed.
        /// </summary>
        Task<bool> ValidateCreateSubscriptionAddonAsync(string subscriptionId, PlanAddOnReference subscriptionAddOn);

        Task<bool> ValidateDeleteSubscriptionAddonAsync(string subscriptionId, PlanAddOnReference subscriptionAddOn);
    }
}
