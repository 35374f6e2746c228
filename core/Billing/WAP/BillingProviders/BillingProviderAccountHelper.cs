/*
 * Looks up and creates Windows Azure Pack (WAP) plans, users and subscriptions through the admin
 * client and helper returned by WAPAdminHelper.GetWAPHelper(), which each method fetches anew, so
 * the class itself holds no state. A missing user is reported as null, a missing plan as an
 * exception, and every failed create or subscription fetch is logged and raised as
 * ApplicationException with the service's message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts.API;
using Microsoft.WindowsAzure.Server.AdminManagement;
using Microsoft.WindowsAzure.Server.Management;

namespace SelbeLix.Billing.WAP.BillingProviders
{
	public class BillingProviderAccountHelper  : IBillingProviderAccountHelper
    {
        public BillingProviderAccountHelper()
        {
          
        }

         /// <summary>
         /// Matching lowercases both sides, so names are compared case-insensitively and plans
         /// without a DisplayName are skipped. SingleOrDefault throws InvalidOperationException if
         /// two plans share a name ignoring case. A null wapPlanName throws at ToLower before any
         /// call is made.
         /// </summary>
         public async Task<Plan> GetWAPPlan(string wapPlanName)
         {
            string wapPlanNameLower = wapPlanName.ToLower();
            Plan wapPlan = (await WAPAdminHelper.GetWAPHelper().GetAdminClient().ListPlansAsync(false)).SingleOrDefault(p => p.DisplayName != null && p.DisplayName.ToLower() == wapPlanNameLower);
            if (wapPlan == null)
            {
                throw new ApplicationException("No Cloud Plan found with name '" + wapPlanNameLower + "'");
            }
            return wapPlan;
        }

         public async Task<User> GetWAPAccount(string userEmailId)
         {
            var clouldPlatformAdmin = WAPAdminHelper.GetWAPHelper().GetAdminClient();
            User existingWAPUser = null;
            // A 404 from the service means the user does not exist, and the method returns null.
            // Any other status is logged and rethrown with its original stack.
            try
            {
                existingWAPUser = await clouldPlatformAdmin.GetUserAsync(userEmailId);
            }
            catch (ManagementClientException e)
            {
                if (e.StatusCode != HttpStatusCode.NotFound)
                {
                    Log.WriteError(GetType().Name, "Error getting Cloud User with Id '{0}'\nException:\n{1}", userEmailId, e.ToString());
                    throw;
                }
            }
            return existingWAPUser;
        }

         public async Task<User> CreateNewWAPUser(string userEmail, string tenantPassword)
         {
            // On failure the helper reports IsSuccess false and a Message instead of throwing, so
            // the check below turns that into an exception.
            var userCreationResult = await WAPAdminHelper.GetWAPHelper().CreateUser(userEmail, tenantPassword);
            if (!userCreationResult.IsSuccess)
            {
                string log = string.Format("Error creating new Cloud User: {0}. Error: {1}", userEmail, userCreationResult.Message);
                Log.WriteError(GetType().Name, log);
                throw new ApplicationException(log);
            }

            Log.WriteInfo(GetType().Name, "New User Created in WAP: {0}", userEmail);
            // The cast throws InvalidCastException if Result is not a User.
            return (User)userCreationResult.Result;
        }

         /// <summary>
         /// Returns an empty list when the service reports no subscriptions for the user. Otherwise
         /// it keeps only those whose PlanId equals wapPlanId exactly. Any exception, including one
         /// from the filtering, is rethrown as ApplicationException carrying only its message.
         /// </summary>
         public async Task<List<AdminSubscription>> GetSubscriptionsForPlan(string userEmailId, string wapPlanId)
         {
            try
            {
                var result = await WAPAdminHelper.GetWAPHelper().GetSubscriptions(userEmailId);
                if (result.filteredTotalCount == 0)
                {
                    return new List<AdminSubscription>();
                }
                return result.items.Where(s => s.PlanId == wapPlanId).ToList();
            }
            catch (Exception e)
            {
                string log = string.Format("Error fetching existing Cloud Subscriptions for User: {0}.\nError:\n{1}", userEmailId, e.Message);
                Log.WriteError(GetType().Name, log);
                throw new ApplicationException(log);
            }
        }
         /// <summary>
         /// subscriptionFriendlyName defaults to null and is passed through unchanged.
         /// </summary>
         public async Task<AdminSubscription> CreateNewSubscription(string clientEmail, string planId, string subscriptionFriendlyName = null)
         {
            var subCreationResult = await WAPAdminHelper.GetWAPHelper().CreateSubscription(clientEmail, planId, subscriptionFriendlyName);
            if (subCreationResult.IsSuccess)
            {
                var adminSubscription = subCreationResult.Result as AdminSubscription;
                string subId = adminSubscription.SubscriptionID;
                Log.WriteInfo(GetType().Name, "Created WAP Subscription. Client Email: {0}. WAP SubscriptionId: {1}", clientEmail, subId);
                return adminSubscription;
            }
            else
            {
                string log = "Error creating a new subscription for Client: " + clientEmail + "\nError: " + subCreationResult.Message;
                Log.WriteError(GetType().Name, log);
                throw new ApplicationException(log);
            }
        }
    }
}
