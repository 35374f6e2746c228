/*
 * Runs date-driven lifecycle actions for subscriptions whose properties hold expiry, warning and
 * deletion dates. DoProcessing loads the six property keys for every subscription and groups them
 * by subscription. It then hands each group in turn to ProcessSubscription, but only when a saved
 * state exists and lies in the past. That method parses the values and, for a subscription not
 * marked deleted, compares each date with today's UTC date. On the due day it suspends,
 * deprovisions or emails through ProcessSubscriptions; once a date has passed unprocessed, it
 * passes the day count since the last run to the repository. Warning emails mark their property
 * processed, and several branches write the run time under StateName, which DoProcessing reads as
 * the base for the next run's day count.
 */
using System; 
using System.Linq; 
using System.Collections.Generic;
using Microsoft.WindowsAzure.Server.AdminManagement;
using Microsoft.WindowsAzure.Server.Management;
using SelbeLix.Billing.WAP.Services;
using SelbeLix.WAP.Billing.Common; 
using SelbeLix.WAP.Billing.Common.Contracts; 
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;
using System.Threading.Tasks;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Models;
using SelbeLix.WAP.Billing.Common.DataContracts;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors
{
    /// <summary>
    /// Per subscription, acts on expiry, warning and deletion dates kept as "date,processed"
    /// property values.
    /// </summary>
    internal class SubscriptionStateProcessor : BillingJobProcessorBase
    {
        private readonly SubscriptionStateProcessorSettings settings;
        private readonly NotificationsSettings _notificationSettings;
        private readonly CoreSettings _coreSettings;
        /// <summary>
        /// Date part of the state's last processed time, set once per DoProcessing run before any
        /// subscription is handled; ProcessSubscription reads it to count elapsed days, so outside
        /// DoProcessing it holds the previous run's value or the default DateTime.
        /// </summary>
        private DateTime runLastProcessedDate;

        public static readonly string LogSourceName = "SubscriptionStateProcessor";
        /// <summary>
        /// Key for the stored state: the class name, read at the start of DoProcessing and
        /// overwritten with the current UTC time after some actions.
        /// </summary>
        public static string StateName { get { return typeof(SubscriptionStateProcessor).Name; } }

        public SubscriptionStateProcessor(SubscriptionStateProcessorSettings settings, NotificationsSettings notificationSettings, CoreSettings coreSettings, string instanceIdentifier, IStateManager stateManager, IAgentManager agentManager, ISelbeLixBillingRepositoryFactory repoFactory)
            : base(settings, instanceIdentifier, stateManager, agentManager, repoFactory)
        {
            _notificationSettings = notificationSettings;
            this.settings = settings;
            _coreSettings = coreSettings;
        }

        internal override async Task<bool> DoProcessing()
        {
            using (ISelbeLixBillingRepository db = this.RepoFactory.Create())
            {
                // The null-conditional turns a missing state into a null time instead of throwing
                // here.
                DateTime? lastUpdatedTime = stateManager.GetState(StateName)?.LastProcessedTime;
                // Against a null state the comparison is false, so nothing runs until a state
                // exists.
                if (DateTime.UtcNow > lastUpdatedTime)
                {
                    // The key list goes in as one comma-separated string, and grouping by
                    // SubscriptionId gives one group per subscription, each holding that
                    // subscription's rows.
                    var subProb = db.GetSubscriptionPropertiesByKey("ExpiryInDays,WarningDate1,WarningDate2,WarningDaysBeforeDeletion,DeleteAfterDays,IsAutoRenewable")
                                                      .GroupBy(s => s.SubscriptionId).ToList();
                    // Value cannot throw here because the comparison above is only true for a
                    // non-null time; keeping only the date makes the later day count whole
                    // calendar days.
                    this.runLastProcessedDate = lastUpdatedTime.Value.Date;
                    foreach (var subscriptions in subProb)
                    {      
                        // Each subscription is processed in turn and awaited before the next, and
                        // a failure of one is logged without stopping the rest.
                        try
                        {
                            await this.ProcessSubscription(subscriptions?.ToList());
                        }
                        catch (Exception e)
                        {
                            // Also catches what ProcessSubscription raises before its own try: a
                            // bad date format, a value with no comma, a duplicate key or a missing
                            // subscription record.
                            Log.WriteError(LogSourceName, "Error processing subscription properties.\nException:\n{0}", e.ToString());
                        }
                    }
                    // The helper methods open and save their own repositories, so this single save
                    // covers only this outer repository.
                    db.SaveChanges();
                }
            }
            // Reports false whether or not anything ran.
            return await Task.FromResult<bool>(false);
        }

        private async Task ProcessSubscription(List<ISubscriptionPropertiesData> subProb)
        {
            AdminManagementClient adminClient = WAPAdminHelper.GetWAPHelper()?.GetAdminClient();
            // Maps each date key to its parsed date and processed flag; IsAutoRenewable is kept in
            // the two locals below instead because it holds two flags rather than a date.
            Dictionary<string, KeyValuePair<DateTime, bool>> subPropertiesDict = new Dictionary<string, KeyValuePair<DateTime, bool>>();
            bool isAutoRenewable = false;
            bool isAutoRenewableProcessed = false;
            // Taken once before any work so every state update for this subscription writes the
            // same time.
            var updatedTime = DateTime.UtcNow;

            foreach (var subProp in subProb)
            {
                // Each value must hold at least two comma-separated parts; IsAutoRenewable holds
                // "renewable,processed", the others "date,processed".
                string[] values = subProp.Value.Split(',');
                if (subProp.Key == "IsAutoRenewable")
                {
                    isAutoRenewable = values[0].TryParseBool();
                    isAutoRenewableProcessed = values[1].TryParseBool();
                }
                else
                {
                    // Add throws on a duplicate key, so each key may occur only once per
                    // subscription.
                    subPropertiesDict.Add(subProp.Key, new KeyValuePair<DateTime, bool>(Convert.ToDateTime(values[0]), values[1].TryParseBool()));
                }
            }

            using (ISelbeLixBillingRepository db = this.RepoFactory.Create())
            {
                // Every row in the group shares one SubscriptionId, and a group is never empty, so
                // the first row gives the id.
                ISubscriptionData subscription = db.GetSubscriptionById(subProb.FirstOrDefault().SubscriptionId);
                string subscriptionId = subscription.SubscriptionId;

                try
                {
                    // Subscriptions marked deleted are skipped without any WAP call.
                    if (!subscription.IsDeleted)
                    {
                        DateTime currentDate = DateTime.UtcNow.Date;
                        // Fetched once before the key loop; its State feeds the suspend check and
                        // its CoAdminNames the email copy list.
                        AdminSubscription wapSubscripiton = await adminClient.GetSubscriptionAsync(subscriptionId);

                        foreach (var pair in subPropertiesDict)
                        {
                            string setting = pair.Key;
                            // Only the date part is compared, so a stored time of day has no
                            // effect.
                            DateTime settingValue = pair.Value.Key.Date;
                            bool isprocessed = pair.Value.Value;

                            // Acts only on the exact date, only once per flag, and only for
                            // subscriptions that do not renew automatically.
                            if (currentDate == settingValue && isprocessed == false && isAutoRenewable == false)
                            {
                                await ProcessSubscriptions(setting, subProb, adminClient, wapSubscripiton, subscription);
                            }
                            else if (setting == "ExpiryInDays" && currentDate == settingValue && isAutoRenewableProcessed == false && isAutoRenewable == true)
                            {
                                // On the expiry day of an auto-renewing subscription, the renewal
                                // notice is sent instead of a suspension, guarded by the separate
                                // IsAutoRenewable processed flag.
                                this.SendSubscriptionExpiryOrWarningEmailNotification(subscription, wapSubscripiton.CoAdminNames, "IsAutoRenewable", subProb);
                                SelbeLix.Billing.WAP.Services.RPSettingsService.CreateSubscriptionsService(this.RepoFactory).AddOrUpdateSubscriptionProperties(subscriptionId, DateTime.UtcNow);
                                stateManager.UpdateState(StateName, updatedTime);
                            }
                            else if (currentDate > settingValue && isprocessed == false)
                            {
                                // Reached when today is past the stored date and its flag is still
                                // unset; unlike the first branch, it ignores auto-renewal.
                                DateTime lastprocessedTime = this.runLastProcessedDate;
                                // Example: last run on the 3rd and today the 5th gives 2 days.
                                int totalDays = (currentDate - lastprocessedTime).Days;
                                // Only the elapsed day count is passed; no property is marked
                                // processed in this branch.
                                this.UpdatePlanSettingsToSubscriptionProperty(subscriptionId, totalDays);
                                stateManager.UpdateState(StateName, updatedTime);
                                // Returning ends the key loop, so the remaining keys of this
                                // subscription wait for a later run.
                                return;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    string errorMessage = string.Format("Error getting WAP subscripiton{0}\n{1}", subscriptionId, e.ToString());
                    // Failures of the WAP lookup or of any action are logged with the subscription
                    // id and do not reach DoProcessing.
                    Log.WriteError(LogSourceName, errorMessage);
                }
            }
        }

        /// <summary>
        /// Opens its own repository and saves at once, so the update is committed apart from the
        /// caller's repository.
        /// </summary>
        private void UpdatePlanSettingsToSubscriptionProperty(string subscriptionId, int noOfDays)
        {
            using (ISelbeLixBillingRepository db = this.RepoFactory.Create())
            {
                db.UpdatePlanSettingsSubscriptionProperties(subscriptionId, noOfDays);
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Handles a key due today and not yet processed: suspension and deprovisioning return as
        /// soon as the WAP call succeeds, while failures and all other cases fall through to the
        /// email and state update at the end.
        /// </summary>
        private async Task ProcessSubscriptions(string setting, List<ISubscriptionPropertiesData> subProb, AdminManagementClient adminClient, AdminSubscription wapSubscripiton, ISubscriptionData subscription)
        {
            string subscriptionId = subscription.SubscriptionId;
            // Suspends only a subscription WAP reports as enabled; a successful call returns
            // without email or state update.
            if (setting == "ExpiryInDays" && wapSubscripiton.State == SubscriptionState.Enabled)
            {
                try
                {
                    await adminClient.DisableSubscriptionAsync(subscriptionId);
                    return;
                }
                catch (Exception e)
                {
                    // A failed suspension is logged and then falls through to the email step and
                    // the state update.
                    string errorMessage = string.Format("Error suspending subscription {0} of User '{1}'.\nException:\n{2}", subscriptionId, subscription.AdminId, e.ToString());
                    Log.WriteError(LogSourceName, errorMessage);
                }
            }
            else if (setting == "DeleteAfterDays" && (subscription.SuspendedTime != null))
            {
                try
                {
                    // Deprovisioning needs a recorded suspension time; without one, this key skips
                    // to the state update.
                    await adminClient.DeprovisionSubscriptionAsync(subscriptionId, true);
                    return;
                }
                catch (Exception e)
                {
                    string errorMessage = string.Format("Error Deleting subscription {0} of User '{1}'.\nException:\n{2}", subscriptionId, subscription.AdminId, e.ToString());
                    Log.WriteError(LogSourceName, errorMessage);
                }
            }
            else if (setting == "WarningDaysBeforeDeletion" && (subscription.SuspendedTime == null))
            {
                // A deletion warning for a never-suspended subscription gets no email, flag or
                // state update, so on later days it meets the past-date branch in
                // ProcessSubscription.
                return;
            }
            // Keys other than the warnings have no email case, so for them this only updates the
            // state.
            this.SendSubscriptionExpiryOrWarningEmailNotification(subscription, wapSubscripiton.CoAdminNames, setting, subProb);
            // Takes a fresh UtcNow, unlike ProcessSubscription, which reuses the time taken at its
            // start.
            stateManager.UpdateState(StateName, DateTime.UtcNow);
        }

        private void SendSubscriptionExpiryOrWarningEmailNotification(ISubscriptionData subscription, IList<String> coAdminNames, string key, List<ISubscriptionPropertiesData> subProb)
        {
            using (ISelbeLixBillingRepository db = this.RepoFactory.Create())
            {
                EmailHelper _emailService = new EmailHelper(_notificationSettings, _coreSettings, db);
                string expiryDate;
                string subId = subscription.SubscriptionId;
                // If email should not be sent, warning flags stay unset and the same date is tried
                // again on the next run.
                if (_emailService.ShouldSendEmail(subId))
                {
                    SubscriptionExpirationMailParams specData = new SubscriptionExpirationMailParams(subscription);
                    // Co-admins, if any, are copied as one comma-joined list.
                    if (coAdminNames.Count() != 0)
                    {
                        var split = String.Join(",", coAdminNames?.Select(x => x.ToString()).ToArray());
                        specData.CCMailIds = split;
                    }
                    switch (key)
                    {
                        case "WarningDate1":
                            // Warning emails quote the ExpiryInDays date as stored, so subProb
                            // must contain that key or GetExpiryOrDeleteDate throws.
                            expiryDate = GetExpiryOrDeleteDate(subProb, "ExpiryInDays");
                            specData.ExpiryOrDeletionDate = expiryDate;
                            _emailService.SendSubscriptionExpiryWarningEmailMessage(specData);
                            // The flag is set only after the send call returns, so a send that
                            // throws leaves the key unprocessed for the next run.
                            this.UpdateSubProperty(subId, key);
                            break;
                        case "WarningDate2":
                            expiryDate = GetExpiryOrDeleteDate(subProb, "ExpiryInDays");
                            specData.ExpiryOrDeletionDate = expiryDate;
                            _emailService.SendSubscriptionExpiryWarningEmailMessage(specData);
                            this.UpdateSubProperty(subId, key);
                            break;
                        case "WarningDaysBeforeDeletion":
                            // The deletion warning quotes the DeleteAfterDays date instead, which
                            // must also be present in subProb.
                            var deleteDate = GetExpiryOrDeleteDate(subProb, "DeleteAfterDays");
                            specData.ExpiryOrDeletionDate = deleteDate;
                            _emailService.SendSubscriptionDeletionWarningEmailMessage(specData);
                            this.UpdateSubProperty(subId, key);
                            break;
                        // The renewal notice leaves no property flag here; the caller records it
                        // through the properties service.
                        case "IsAutoRenewable":
                            _emailService.SendSubscriptionAutoRenewdEmailMessage(specData);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the date part of "date,processed" exactly as stored, unformatted.
        /// </summary>
        private static string GetExpiryOrDeleteDate(List<ISubscriptionPropertiesData> subProb, string key)
        {
            // FirstOrDefault yields null when no row has the key, and reading Value then throws; a
            // value without a comma returns the whole string.
            List<string> subData = new List<string>(subProb.FirstOrDefault(x => x.Key == key).Value.Split(','));
            return subData[0];
        }

        private void UpdateSubProperty(string subscriptionId, string key)
        {
            using (ISelbeLixBillingRepository db = this.RepoFactory.Create())
            {
                // Reads the stored row rather than the copy in subProb, so the date written back
                // is the database's own; a missing row throws on the next line.
                var data = db.GetSubscriptionProperties(s => s.SubscriptionId == subscriptionId && s.Key == key).FirstOrDefault();
                List<string> subData = new List<string>(data.Value.Split(','));
                // Keeps the date and marks the key processed so the same notice is not sent again.
                string updatedValue = subData[0] + ",true";
                db.AddOrUpdateSubscriptionProperties(subscriptionId, key, updatedValue, DateTime.UtcNow);
                db.SaveChanges();
            }
        }
    }
}
