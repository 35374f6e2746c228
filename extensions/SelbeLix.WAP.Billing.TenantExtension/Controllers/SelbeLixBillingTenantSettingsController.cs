using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Client;
using SelbeLix.WAP.Billing.Common.License;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.PortalCommon.Billing;
using Microsoft.WindowsAzure.Server.Management;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Mvc;

namespace SelbeLix.WAP.Billing.TenantExtension.Controllers
{
    /// <summary>
    /// MVC controller for the tenant portal; each action renders a view from data about the
    /// signed-in user and that user's first billing subscription.
    /// </summary>
    public sealed class SelbeLixBillingTenantSettingsController : Controller
    {
        public ActionResult GetTenantEnabledFeatures()
        {
            var tenantFeatures = GetEnabledFeaturesSynchronously();
            return View(tenantFeatures);
        }

        public ActionResult GetTenantSubscriptionIds()
        {
            var tenantSubscriptionIds = ListTenantSubscriptionIds();
            return View(tenantSubscriptionIds);
        }

        /// <summary>
        /// The view gets the decision as the text "True" or "False", since the bool is passed
        /// through ToString.
        /// </summary>
        public ActionResult IsUsageAndBillingEnabledForCoAdmins()
        {
            string userId = System.Web.HttpContext.Current.User.Identity.Name;
            bool showUandBForTenant = ShouldShowTenantExtensionForUser(userId);

            return View(showUandBForTenant.ToString());
        }

        #region Private Methods

        private IEnumerable<string> GetEnabledFeaturesSynchronously()
        {
            var resultFeatureNames = new List<string>();

            // The name is lowercased before the billing client gets it, while
            // ListTenantSubscriptionIds passes it unchanged.
            string userId = HttpContext.User.Identity.Name.ToLowerInvariant();
            if (string.IsNullOrEmpty(userId))
            {
                return new List<string>();
            }

            // Features are read through the first billing subscription only; with no such
            // subscription the list is empty.
            var subscription = SelbeLixBillingTenantController.GetFirstSubscriptionForSelbeLixBillingSynchronously();
            if (subscription == null)
            {
                return resultFeatureNames;
            }

            ProductFeatures productFeatures = ClientFactory.SelbeLixBillingDirectClient.GetEnabledFeatures(subscription.SubscriptionID, userId);

            // A missing response or a missing feature list both give an empty list, never null.
            if (productFeatures == null || productFeatures.EnabledFeatures == null)
            {
                return resultFeatureNames;
            }

            foreach (var feature in productFeatures.EnabledFeatures)
            {
                resultFeatureNames.Add(feature.Name);
            }

            return resultFeatureNames;
        }

        private IEnumerable<string> ListTenantSubscriptionIds()
        {
            var requestUserId = System.Web.HttpContext.Current.User.Identity.Name;
            if (string.IsNullOrEmpty(requestUserId))
            {
                return new List<string>();
            }

            var subscription = SelbeLixBillingTenantController.GetFirstSubscriptionForSelbeLixBillingSynchronously();
            if (subscription == null)
            {
                return new List<string>();
            }

            IEnumerable<string> tenantSubscriptionIds = ClientFactory.SelbeLixBillingDirectClient.ListTenantSubscriptionIds(subscription.SubscriptionID, requestUserId);
            return tenantSubscriptionIds;
        }

        private bool ShouldShowTenantExtensionForUser(string userId)
        {
            if (string.IsNullOrEmpty(userId))
            {
                return false;
            }

            // the U and B subscriptions where the user is a co admin
            var listOfSubscriptionsWhereTheRequestUserIsACoAdmin = GetUAndBSubscriptionsWhereUserIsACoAdmin(userId);

            // A user who is co-admin on no billing subscription is shown the tab; only co-admin
            // access is gated.
            if (listOfSubscriptionsWhereTheRequestUserIsACoAdmin.Count == 0)
            {
                return true;
            }

            var tenantFeatures = GetEnabledFeaturesSynchronously();
            // This feature flag overrides the per-subscription quota checks below.
            bool showCoadminExtensionToTenantForSubscriptionsWhereTheyAreACoadmin = tenantFeatures.Any(f => f == "ShowCoAdminSubscriptionsToTenants");
            if (showCoadminExtensionToTenantForSubscriptionsWhereTheyAreACoadmin)
            {
                return true;
            }

            // are tenant controls visible for U and B?
            var shouldExtensionBeVisible
                = listOfSubscriptionsWhereTheRequestUserIsACoAdmin
                    .SelectMany(s => s.Services)
                    .Where(ser => ser.Type == Constants.RegisteredServiceName)
                    .ToList()
                    .All(uAndBService =>
                    {
                        // some subscription quota is set to say "please show this extension even if the user is a co admin"
                        return !ShouldHideUAndBExtension(uAndBService);
                    });

            // All() is true on an empty sequence, and every listed subscription has at least one
            // billing service, so the result rests only on those services' quota settings. One
            // service without the setting hides the tab.
            return shouldExtensionBeVisible;
        }

        /// <summary>
        /// Blocks on the async call, so this runs synchronously on the request thread.
        /// </summary>
        private static List<Subscription> GetUAndBSubscriptionsWhereUserIsACoAdmin(string userId)
        {
            // all of the subscriptions that this extension knows about in Azure Wapack
            var
            uAndBSubscriptionsPromise = ClientFactory.TenantApiClient.ListSubscriptionsAsync(userId);
            uAndBSubscriptionsPromise.Wait();

            return
                uAndBSubscriptionsPromise.Result
                    // they must have U and B services
                    .Where(sub => sub.Services != null && sub.Services.Any(s => s.Type == Constants.RegisteredServiceName))
                    .ToList()

                    // the user must be a co admin for that subscription, or else we can't help
                    .Where(sub => IsUserACoAdminFor(userId, sub))
                    .ToList();
        }

        private static bool IsUserACoAdminFor(string userId, Subscription sub)
        {
            if (sub.CoAdminNames == null) // if no one is a coadmin, then they are definitely not a coadmin
            {
                return false;
            }

            // Names are compared case-insensitively, so "User@x" matches "user@x".
            return sub.CoAdminNames.Any(coAdminId => string.Equals(coAdminId, userId, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Returns true (hide) unless the quota setting is present and parses as true; a missing,
        /// null or unparsable value hides the tab.
        /// </summary>
        private static bool ShouldHideUAndBExtension(SubscriptionService uAndBService)
        {
            if (uAndBService.BaseQuotaSettings == null)
            {
                return true;
            }
            // Only the first entry with this key is read; any later duplicates are ignored.
            var quotaSetting = uAndBService.BaseQuotaSettings.FirstOrDefault(qs => qs.Key == "DisplayUsageAndBillingTabForCoAdmins");

            // if the setting isn't there, then we don't want to show it
            if (quotaSetting == null || quotaSetting.Value == null)
            {
                return true;
            }

            // if the setting exists, but it isn't bool-parsable or is false, then we don't want to show it
            if (!quotaSetting.Value.TryParseBool(false))
            {
                return true;
            }

            // otherwise the quota has been set to "true" in the management service, so show it
            return false;
        }

        #endregion
    }
}
