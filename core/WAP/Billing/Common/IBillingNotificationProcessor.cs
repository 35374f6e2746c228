/*
 * Contract for reacting to change notifications about plans, add-ons, their links to each other,
 * subscriptions, subscription add-ons, and the services attached to plans and add-ons, using types
 * from the Microsoft.WindowsAzure.Server management namespaces. Every method is asynchronous and
 * receives a NotificationState, and the interface also inherits InitializeAsync from
 * IBillingAdapter. Plans, add-ons and the links have only create and delete, while subscriptions
 * and plan or add-on services also have update.
 */
using System;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Server.AdminManagement;
using Microsoft.WindowsAzure.Server.Management;

namespace SelbeLix.WAP.Billing.Common
{
    public interface IBillingNotificationProcessor : IBillingAdapter
    {
        Task CreatePlanAsync(Plan plan, NotificationState state);

        Task DeletePlanAsync(Plan plan, NotificationState state);

        Task CreateAddOnAsync(PlanAddOn addOn, NotificationState state);

        Task DeleteAddOnAsync(PlanAddOn addOn, NotificationState state);

        /// <summary>
        /// Link methods receive the plan id string and a reference, not a full Plan object.
        /// </summary>
        Task CreatePlanAddOnAsync(string planId, PlanAddOnReference planAddOn, NotificationState state);

        Task DeletePlanAddOnAsync(string planId, PlanAddOnReference planAddOn, NotificationState state);

        /// <summary>
        /// Only subscription-level methods also receive notificationEventTimeCreated, the creation
        /// time of the notification event, alongside the state.
        /// </summary>
        Task CreateSubscriptionAsync(Subscription subscription, NotificationState state, DateTime notificationEventTimeCreated);

        Task UpdateSubscriptionAsync(Subscription subscription, NotificationState state, DateTime notificationEventTimeCreated);

        Task DeleteSubscriptionAsync(Subscription subscription, NotificationState state, DateTime notificationEventTimeCreated);

        Task CreateSubscriptionAddOnAsync(string subscriptionId, PlanAddOnReference subscriptionAddOn, NotificationState state, DateTime notificationEventTimeCreated);

        Task DeleteSubscriptionAddOnAsync(string subscriptionId, PlanAddOnReference subscriptionAddOn, NotificationState state, DateTime notificationEventTimeCreated);

        Task CreatePlanServiceAsync(string planId, ResourceProviderReference planService, NotificationState state);

        Task UpdatePlanServiceAsync(string planId, ResourceProviderReference planService, NotificationState state);

        Task DeletePlanServiceAsync(string planId, ResourceProviderReference planService, NotificationState state);

        Task CreateAddOnServiceAsync(string addOnId, ResourceProviderReference addOnService, NotificationState state);

        Task UpdateAddOnServiceAsync(string addOnId, ResourceProviderReference addOnService, NotificationState state);

        Task DeleteAddOnServiceAsync(string addOnId, ResourceProviderReference addOnService, NotificationState state);
    }
}
