using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Linq;
using System.Web.Security;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Common.WHMCS;
using SelbeLix.WAP.Billing.Common.WHMCS.DataContracts;
using SelbeLix.WAP.Billing.Providers.WHMCS.DataContracts;
using Microsoft.WindowsAzure.Server.AdminManagement;
using Microsoft.WindowsAzure.Server.Management;


namespace SelbeLix.WAP.Billing.UsageAggregator.WHMCS
{
    /// <summary>
    /// Brings an active client product in line with the portal: it re-enables an existing
    /// subscription, or creates the user and the plan subscription and records the new id back on
    /// the product.
    /// </summary>
    internal sealed class WhmcsActiveProductProcessor
    {

        readonly WHMCSRestClient client;
        private readonly NotificationsSettings notificationsSettings;
        private readonly ISelbeLixBillingRepositoryFactory _repoFactory;
        private int? nextDueDateOnActivation;
        private readonly CoreSettings coreSettings;

        public WhmcsActiveProductProcessor(WHMCSRestClient client, string nextDueDateOnActivation, NotificationsSettings notificationsSettings, CoreSettings coreSettings, ISelbeLixBillingRepositoryFactory repoFactory)
        {
            this.client = client;
            this.notificationsSettings = notificationsSettings;
            this.coreSettings = coreSettings;
            _repoFactory = repoFactory;
            int nxtDueDateVal;
            // A value that is not an integer leaves the due-date override unset, so activation
            // never changes the next due date.
            if (Int32.TryParse(nextDueDateOnActivation, out nxtDueDateVal))
            {
                this.nextDueDateOnActivation = nxtDueDateVal;
            }
        }

        /// <summary>
        /// There are two paths. A product that already holds a subscription id is only re-enabled.
        /// A product without one goes through plan lookup, user lookup or creation, then
        /// subscription lookup or creation.
        /// </summary>
        public async Task ProcessActiveProduct(ClientProduct cp)
        {
            string subscriptionID = WhmcsHelper.GetSubscriptionId(cp);
            if (!string.IsNullOrEmpty(subscriptionID))
            {
                try
                {
                    // Sub exists. Try to re-enable it. Because WHMCS says our product is Active, WAP should also have and expect an Enabled subscription.
                    var productSubscription = await WAPAdminHelper.GetWAPHelper().GetAdminSubscription(subscriptionID);
                    // Notes and due date are written only when a re-enable actually happens. An
                    // already enabled subscription costs no update call.
                    if (productSubscription.State == SubscriptionState.Disabled)
                    {
                        // Try re-enabling it. If this call fails, we will retry next time this CRON is run by WHMCS.
                        await WAPAdminHelper.GetWAPHelper().GetAdminClient().EnableSubscriptionAsync(subscriptionID);

                        ClientDetails clientDetails = await client.GetClientDetailsAsync(cp.ClientId);
                        await UpdateSubscriptionFieldInWHMCS(cp, clientDetails, productSubscription);
                    }
                }
                catch (Exception sEx)
                {
                    Log.WriteError(this.GetType().Name, "Error ReEnabling subscription in WAP. Client Id: {0}\nSubscription Id: {1}.\nError:\n{2}", cp.ClientId, subscriptionID, sEx);
                }
                // Returns even after an error, so a product with a subscription id never reaches
                // the creation path and cannot get a second subscription.
                return;
            }

            var adminClient = WAPAdminHelper.GetWAPHelper().GetAdminClient();

            // WHMCS configuration error. Plan name specified with the WHMCS product should match an actual plan in WAP.
            Plan plan = await GetPlan(cp, adminClient);
            // Without a matching plan nothing is created. GetPlan has already logged the warning.
            if (plan == null) return;

            string planId = plan.Id;

            ClientDetails clientDetails1 = await client.GetClientDetailsAsync(cp.ClientId);

            string clientEmail = clientDetails1.Email;

            User existingUser = null;
            try
            {
                existingUser = await adminClient.GetUserAsync(clientEmail);
            }
            catch (ManagementClientException wapEx)
            {
                // Only NotFound means the user is missing and should be created. Any other portal
                // error stops processing for this product.
                if (wapEx.StatusCode != System.Net.HttpStatusCode.NotFound)
                {
                    Log.WriteError(GetType().Name, "WHMCSSync.ActiveProduct - Error getting WAP User with id '{0}'\nException:\n{1}", clientEmail, wapEx.ToString());
                    return;
                }
            }

            if (existingUser == null)
            {
                if (!await CreateNewWAPUser(clientEmail))
                {
                    return;     // Error already logged
                }
            }

            // if we are here, a WAP User exists with the WHMCS client-email.
            // now Make sure a subscription with the client-email & plan-id exists with the WAP User account
            try
            {
                var subs = await WAPAdminHelper.GetWAPHelper().GetSubscriptions(clientEmail);
                // A new subscription is created when the user has none at all, or when none of the
                // user's subscriptions is on the product's plan.
                if (subs.filteredTotalCount > 0)
                {
                    AdminSubscription sub = subs.items.FirstOrDefault(s => s.PlanId == planId);
                    // Is there a subscription that matches the user & the required plan in WHMCS product?
                    if (sub != null)
                    {
                        await ProcessExistingSubscription(cp, clientDetails1, planId, sub);
                        return;     // Nothing else to do.
                    }
                    await CreateNewSubscription(cp, clientDetails1, plan);
                }
                else
                {
                    await CreateNewSubscription(cp, clientDetails1, plan);
                }
            }
            catch (Exception subEx)
            {
                Log.WriteError(this.GetType().Name, "Error configuring subscription information in WHMCS. Client Email: {0}.\nError:\n{1}", clientEmail, subEx);
            }
        }

        /// <summary>
        /// Resolves the plan in order: the id inside "name(id)" in the plan custom field, then the
        /// field value as an id, then the field value as a display name, then the product name as a
        /// display name. Returns null if every attempt fails.
        /// </summary>
        private async Task<Plan> GetPlan(ClientProduct cp, AdminManagementClient adminClient)
        {
            Plan plan = null;

            // "Windows Azure Pack Plan" is checked first, with "Hosting Plan" as the fallback
            // field name.
            CustomField planField = cp.CustomFields.CustomField.FirstOrDefault(s => s.Name == "Windows Azure Pack Plan");
            if (planField == null)
            {
                planField = cp.CustomFields.CustomField.FirstOrDefault(s => s.Name == "Hosting Plan");
            }

            if (planField == null)
            {
                string message =
                    "Not able to find WHMCS Custom field 'Windows Azure Pack Plan' in the WHMCS Product. "
                    + "Will try with the product name matching a plan name.\nClient ID: {0} | Product ID: {1} | Order ID: {2}";

                Log.WriteWarning(this.GetType().Name, message, cp.ClientId, cp.Id, cp.OrderId);
            }

            string planId = null;
            if (planField != null && !string.IsNullOrEmpty(planField.Value))
            {
                // Greedy name group: for "Gold (A)(B)" the planId group is "B". The 150 ms timeout
                // bounds matching on admin-entered text.
                Regex planIdRegex = new Regex(@"^(?<name>.+)\((?<planId>.+)\)", RegexOptions.None, TimeSpan.FromMilliseconds(150));
                var m = planIdRegex.Match(planField.Value);
                if (m.Success && !string.IsNullOrEmpty(m.Groups["planId"].Value))
                {
                    // this value get written in the format: planName(planId)
                    planId = m.Groups["planId"].Value.Trim();
                }

                if (!string.IsNullOrEmpty(planId))
                {
                    // Not a meaningful check, but any problem really should have been caught during startup workflow validation.
                    plan = await adminClient.GetPlanAsync(planId);
                }
                else
                {
                    try
                    {
                        // Now a days gallery item installer inserts GUID instead of planname with plan id in round bracket.
                        planId = planField.Value;
                        // Lookup errors are swallowed so that a value that is not an id falls back
                        // to matching by display name.
                        plan = await adminClient.GetPlanAsync(planId);
                    }
                    catch (Exception) { }

                    if (plan == null)
                    {
                        // No parantheses '(...)' around the id in WHMCS config; so likely the name of the plan configured here will match the name of a plan created in WAP.
                        var plans = await adminClient.ListPlansAsync(true);
                        plan = plans.FirstOrDefault(p => p.DisplayName == planField.Value);
                    }
                }
            }

            if (plan == null)
            {
                var plans = await adminClient.ListPlansAsync(true);
                // planId holds the last name tried, so the warning below reports it.
                planId = cp.Name;
                plan = plans.FirstOrDefault(p => p.DisplayName == planId);
            }

            if (plan == null)
            {
                Log.WriteWarning(GetType().Name,
                    "Plan Not Found for the given client product.\nWHMCS Client Id: {0}, Product Id: {1}\nPlan Name Configured in WHMCS: {2}\nLast Queried Plan Name: {3}",
                    cp.ClientId, cp.Id, planField != null ? planField.Value : null, planId);

                return null;
            }

            return plan;
        }


        private async Task<bool> CreateNewWAPUser(string userEmail)
        {
            // user WAP GetUserAsync threw Not Found, it means a user for the email does not exist.... might need to create one

            // Apr'15 value reduced to help WAP Portal login
            string tenantPassword = "CHANGE_ME_DEFAULT_TENANT_PASSWORD";
            // Only these release builds generate a random nine-character password with at least
            // two non-alphanumeric characters. Every other build gives new tenants the fixed
            // default.
            if (BillingBuildConfigurationHelper.IsWapRelease() || BillingBuildConfigurationHelper.IsMasRelease() || BillingBuildConfigurationHelper.IsHybrRelease())
            {
                tenantPassword = Membership.GeneratePassword(9, 2);
            }

            var createUserResult = await WAPAdminHelper.GetWAPHelper().CreateUser(userEmail, tenantPassword);
            if (!createUserResult.IsSuccess)
            {
                Log.WriteError(this.GetType().Name, "WHMCS Sync - Error creating new WAP user: {0}. Error: {1}", userEmail, createUserResult.Message);
                return false;
            }

            
            Log.WriteInfo(GetType().Name, "New User Created in WAP: {0}", userEmail);
            using (var repo = _repoFactory.Create())
            {
                // The welcome email carries the plain password, and it is sent only after the user
                // is created successfully.
                new EmailHelper(notificationsSettings, coreSettings, repo).SendWelcomeEmailMessage(userEmail, tenantPassword, null);
            }
            return true;
        }

        private async Task<bool> CreateNewSubscription(ClientProduct cp, ClientDetails clientDetails, Plan plan)
        {
            // createUserResult says User was created.... this means, no subscriptions exist. So create the subscription.

            string clientEmail = clientDetails.Email;
            string planId = plan.Id;
            var subsResult = await WAPAdminHelper.GetWAPHelper().CreateSubscription(clientEmail, planId, plan.DisplayName);
            if (subsResult.IsSuccess)
            {
                // Assumes a successful result carries an AdminSubscription. Any other type would
                // fail on the next line.
                AdminSubscription sub = subsResult.Result as AdminSubscription;
                string subsId = sub.SubscriptionID;

                string subscrName = sub.SubscriptionName;

                Log.WriteInfo(this.GetType().Name, "Created WAP Subscription. Client Email: {0}. WAP SubscriptionId: {1}", clientEmail, subsId);

                using (var repo = _repoFactory.Create())
                {
                    new EmailHelper(notificationsSettings, coreSettings, repo).SendNewSubscriptionEmailMessage(clientEmail, plan.DisplayName, subsId, subscrName, sub.State.ToString());
                }

                return await UpdateSubscriptionFieldInWHMCS(cp, clientDetails, sub);
            }
            else
            {
                Log.WriteError(GetType().Name, "WHMCSSyncFromProcessor - Error creating a new subscription for Client: " + clientEmail + "\nError: " + subsResult.Message);
                return false;
            }
        }

        private async Task<bool> ProcessExistingSubscription(ClientProduct cp, ClientDetails clientDetails, string planId, AdminSubscription sub)
        {
            CustomField subIdField = cp.CustomFields.CustomField.FirstOrDefault(s => s.Name == "SubscriptionID");

            string clientEmail = clientDetails.Email;
            string subId = sub.SubscriptionID;

            // Without a SubscriptionID field the association can't be stored. Returning false
            // leaves the product unlinked, so the same existing subscription is found and retried
            // on the next run.
            if (subIdField == null)
            {
                // Can't proceed, though this probably indicates an admin config error / misunderstanding of the process. So throwing back to admins to fix it...
                Log.WriteError(this.GetType().Name, "Error associating WAP subscription with the WHMCS Product. Custom field 'SubscriptionID' missing in the WHMCS Product.\nUser: {0} has existing subscription in the plan: {1}, WAP Subscription: {2}", clientEmail, planId, subId);
                return false;
            }

            Log.WriteInfo(this.GetType().Name, "User '{0}' has existing subscription in the plan: {1}. Associating the product with this existing subscription: {2}", clientEmail, planId, subId);
            return await UpdateSubscriptionFieldInWHMCS(cp, clientDetails, sub);
        }

        /// <summary>
        /// This is the FINAL step in the state machine.
        /// </summary>
        private async Task<bool> UpdateSubscriptionFieldInWHMCS(ClientProduct cp, ClientDetails clientDetails, AdminSubscription sub)
        {
            string subsId = sub.SubscriptionID;

            // Now UPDATE WHMCS Product Custom field 'SubscriptionID'
            CustomField subIdField = cp.CustomFields.CustomField.FirstOrDefault(s => s.Name == "SubscriptionID");
            // Fails when the product has no SubscriptionID custom field. The active-product path
            // catches the exception and logs it.
            subIdField.Value = subsId;

            string newOurNotePart = WhmcsHelper.ConstructOurNotesPart(subsId, SubscriptionState.Enabled.ToString(), DateTime.UtcNow.ToString());
            string newNotes = WhmcsHelper.GetUpdatedNotes(cp.Notes, newOurNotePart);

            var nextDueDate = GetNextBillingDate();

            // The custom fields, including the new subscription id, the notes and an optional due
            // date, are written in a single call.
            await client.UpdateClientProductsAsync(clientDetails.Id, cp.ServiceId, cp.CustomFields, newNotes, nextDueDate);

            return true;
        }

        /// <returns>Null if need to not set a date.</returns>
        private DateTime? GetNextBillingDate()
        {
            // Null leaves the product's due date unchanged.
            if (!this.nextDueDateOnActivation.HasValue)
            {
                return null;
            }

            using (var repo = _repoFactory.Create())
            {
                var cycle = repo.GetNextBillingCycle();
                // Clamps the configured day to the month's length: a setting of 31 becomes the
                // 28th or 29th in February, and the 30th in April.
                int day = Math.Min(this.nextDueDateOnActivation.Value, DateTime.DaysInMonth(cycle.Year, cycle.Month));
                return new DateTime(cycle.Year, cycle.Month, day);
            }
        }

    }
}
