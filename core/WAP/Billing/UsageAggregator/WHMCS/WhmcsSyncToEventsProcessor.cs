/*
 * Reacts to Windows Azure Pack subscription notifications by forwarding two kinds of them to the
 * remote billing REST client. An update whose subscription state is Suspended triggers a
 * cancellation there, and a deletion is passed through with its notification state and time.
 * Updates in any other state do nothing. The plan, add-on, service, creation and initialization
 * handlers return completed tasks without side effects.
 */
using System;
using System.Threading.Tasks;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using Subscription = Microsoft.WindowsAzure.Server.Management.Subscription;
using SubscriptionState = Microsoft.WindowsAzure.Server.Management.SubscriptionState;

namespace SelbeLix.WAP.Billing.UsageAggregator.WHMCS
{
    /// <summary>
    /// Implements both the notification processor and the adapter contracts, so one instance can
    /// serve either caller.
    /// </summary>
    public class WhmcsSyncToEventsProcessor : IBillingNotificationProcessor, IBillingAdapter
    {
        private readonly SelbeLix.WAP.Billing.Common.WHMCS.WHMCSRestClient _client;

        public WhmcsSyncToEventsProcessor(SelbeLix.WAP.Billing.Common.WHMCS.WHMCSRestClient client)
        {
            _client = client;
        }

        /// <summary>
        /// Creation is not forwarded; with no await inside, the async method finishes synchronously
        /// and returns a completed task.
        /// </summary>
        public async Task CreateSubscriptionAsync(Subscription subscription, Microsoft.WindowsAzure.Server.AdminManagement.NotificationState state, DateTime NotificationEventTimeCreated)
        {
        }

        public async Task UpdateSubscriptionAsync(Subscription subscription, Microsoft.WindowsAzure.Server.AdminManagement.NotificationState state, DateTime NotificationEventTimeCreated)
        {
            // Only the Suspended state is acted on; an update for an Active subscription makes no
            // call, and the false argument goes unchanged to CancelSubscriptionAsync.
            if (subscription.State == SubscriptionState.Suspended)
            {
                await _client.CancelSubscriptionAsync(subscription, false);
            }
        }

        public async Task DeleteSubscriptionAsync(Subscription subscription, Microsoft.WindowsAzure.Server.AdminManagement.NotificationState state, DateTime NotificationEventTimeCreated)
        {
            // Deletion forwards every argument, so the remote side receives the original
            // notification state and event time.
            await _client.DeleteSubscriptionAsync(subscription, state, NotificationEventTimeCreated);
        }

        /// <summary>
        /// Add-on changes on a subscription are not forwarded, and the method completes at once.
        /// </summary>
        public async Task CreateSubscriptionAddOnAsync(string subscriptionId, Microsoft.WindowsAzure.Server.Management.PlanAddOnReference subscriptionAddOn, Microsoft.WindowsAzure.Server.AdminManagement.NotificationState state, DateTime NotificationEventTimeCreated)
        {
        }

        public async Task DeleteSubscriptionAddOnAsync(string subscriptionId, Microsoft.WindowsAzure.Server.Management.PlanAddOnReference subscriptionAddOn, Microsoft.WindowsAzure.Server.AdminManagement.NotificationState state, DateTime NotificationEventTimeCreated)
        {
        }

        /// <summary>
        /// Plan, add-on and service catalogue changes below all complete without contacting the
        /// client.
        /// </summary>
        public async Task CreatePlanAsync(Microsoft.WindowsAzure.Server.Management.Plan plan, Microsoft.WindowsAzure.Server.AdminManagement.NotificationState state)
        {
        }

        public async Task DeletePlanAsync(Microsoft.WindowsAzure.Server.Management.Plan plan, Microsoft.WindowsAzure.Server.AdminManagement.NotificationState state)
        {
        }


        public async Task CreateAddOnAsync(Microsoft.WindowsAzure.Server.Management.PlanAddOn addOn, Microsoft.WindowsAzure.Server.AdminManagement.NotificationState state)
        {
        }

        public async Task DeleteAddOnAsync(Microsoft.WindowsAzure.Server.Management.PlanAddOn addOn, Microsoft.WindowsAzure.Server.AdminManagement.NotificationState state)
        {
        }


        public async Task CreatePlanAddOnAsync(string planId, Microsoft.WindowsAzure.Server.Management.PlanAddOnReference planAddOn, Microsoft.WindowsAzure.Server.AdminManagement.NotificationState state)
        {
        }

        public async Task DeletePlanAddOnAsync(string planId, Microsoft.WindowsAzure.Server.Management.PlanAddOnReference planAddOn, Microsoft.WindowsAzure.Server.AdminManagement.NotificationState state)
        {
        }

        public async Task CreatePlanServiceAsync(string planId, Microsoft.WindowsAzure.Server.AdminManagement.ResourceProviderReference planService, Microsoft.WindowsAzure.Server.AdminManagement.NotificationState state)
        {
        }

        public async Task UpdatePlanServiceAsync(string planId, Microsoft.WindowsAzure.Server.AdminManagement.ResourceProviderReference planService, Microsoft.WindowsAzure.Server.AdminManagement.NotificationState state)
        {
        }

        public async Task DeletePlanServiceAsync(string planId, Microsoft.WindowsAzure.Server.AdminManagement.ResourceProviderReference planService, Microsoft.WindowsAzure.Server.AdminManagement.NotificationState state)
        {
        }


        public async Task CreateAddOnServiceAsync(string addOnId, Microsoft.WindowsAzure.Server.AdminManagement.ResourceProviderReference addOnService, Microsoft.WindowsAzure.Server.AdminManagement.NotificationState state)
        {
        }

        public async Task UpdateAddOnServiceAsync(string addOnId, Microsoft.WindowsAzure.Server.AdminManagement.ResourceProviderReference addOnService, Microsoft.WindowsAzure.Server.AdminManagement.NotificationState state)
        {
        }

        public async Task DeleteAddOnServiceAsync(string addOnId, Microsoft.WindowsAzure.Server.AdminManagement.ResourceProviderReference addOnService, Microsoft.WindowsAzure.Server.AdminManagement.NotificationState state)
        {
        }

        /// <summary>
        /// Initialization does nothing; the only state is the client passed to the constructor.
        /// </summary>
        public async Task InitializeAsync()
        {
        }
    }
}
