/*
 * Asynchronous lookups and creation of Windows Azure Pack plans, users and subscriptions. Plans
 * are found by name, users by email, and subscriptions by user email and plan id. A billing
 * provider receives this helper in CreateSubscription.
 */
using Microsoft.WindowsAzure.Server.AdminManagement;
using Microsoft.WindowsAzure.Server.Management;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SelbeLix.WAP.Billing.Common.Contracts.API
{
    public interface IBillingProviderAccountHelper
    {
        Task<Plan> GetWAPPlan(String wapPlanName);

        Task<User> GetWAPAccount(String userEmailId);
        Task<User> CreateNewWAPUser(String userEmail, String tenantPassword);

        Task<List<AdminSubscription>> GetSubscriptionsForPlan(String userEmailId, String wapPlanId);
        /// <summary>
        /// The friendly name defaults to null when the caller leaves it out.
        /// </summary>
        Task<AdminSubscription> CreateNewSubscription(String clientEmail, String planId, String subscriptionFriendlyName = null);
    }
}
