/*
 * Provisions or links a Windows Azure Pack subscription for a WHMCS product order, keyed by the
 * order's email and the ProductInstanceId in its additional-info JSON. CreateSubscription
 * validates the input and loads settings once. It then finds or stores a per-product record,
 * creates the cloud user if needed and may send a welcome email. CreateOrAssociateSubscription
 * reuses an unlinked subscription of the plan or creates one, then writes its id back to the
 * record. GetResult returns that id with a due date built from a configured day of month, and a
 * record that already holds an id is returned unchanged, so repeating a request does not provision
 * twice.
 */
using SelbeLix.WAP.Billing.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Server.Management;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using System.Net.Http;
using Newtonsoft.Json;
using Microsoft.WindowsAzure.Server.AdminManagement;
using SelbeLix.WAP.Billing.Common.Contracts.API;
using SelbeLix.WAP.Billing.Common.Settings;
using System.Net.Http.Headers;
using System.Data.Entity;
using System.Net.Http.Formatting;
using System.Web.Security;

namespace SelbeLix.Billing.WAP.BillingProviders
{
    /// <summary>
    /// The settings fields start empty and are filled by InitSettings on the first
    /// CreateSubscription call, then reused for the life of the instance.
    /// </summary>
    public class WHMCSBillingProvider : IBillingProvider
    {
        private WHMCSSettings whmcsSettings;
        private NotificationsSettings notificationsSettings;
        /// <summary>
        /// Configured day of month for the next due date; stays null when the setting does not
        /// parse as an integer, which makes GetNextBillingDate return null.
        /// </summary>
        private int? nextDueDateOnActivation;
        private CoreSettings coreSettings;

        public string ProviderName => "WHMCS";

        public WHMCSBillingProvider()
        {
        }

        private void InitSettings(ISelbeLixBillingRepository repo)
        {
            // whmcsSettings serves as the loaded flag; it is assigned after coreSettings, so a
            // failure while building it leaves the guard open and the next call reads the settings
            // again.
            if (this.whmcsSettings != null)
                return;

            var settingReader = new Settings.SettingsReader(repo.GetAppSettings());
            this.coreSettings = new CoreSettings(settingReader);

            this.whmcsSettings = new WHMCSSettings(settingReader);
            this.notificationsSettings = new NotificationsSettings(settingReader);
            int parsedInt;
            // An empty or non-numeric value leaves nextDueDateOnActivation null rather than
            // failing.
            if (int.TryParse(this.whmcsSettings.NextDueDayOnProductActivation, out parsedInt))
            {
                this.nextDueDateOnActivation = parsedInt;
            }
        }

        public async Task<object> CreateSubscription(NewAccountDetails accountIn, ISelbeLixBillingRepository repo,
            IBillingProviderAccountHelper accountHelper)
        {
            // Validation runs before settings or the repository are touched, so bad email input
            // fails early.
            this.ValidateInput(accountIn, "CreateSubscription call");
            this.InitSettings(repo);

            var userEmailId = accountIn.EmailId;

            var wapPlan = await accountHelper.GetWAPPlan(accountIn.PlanName);
            var accountInWHMCSInfo = JsonConvert.DeserializeObject<WHMCSAdditionalInfo>(accountIn.AdditionalInfoJson);

            var userBillingProviderProducts = repo.GetBillingProviderUserProductsForEmail(userEmailId);
            // Each stored record for this email is deserialized to compare ProductInstanceId;
            // SingleOrDefault throws if two records share the same instance id.
            var bpUserProduct = userBillingProviderProducts.SingleOrDefault(bp => JsonConvert.DeserializeObject<WHMCSAdditionalInfo>(bp.AdditionalInfoJson).ProductInstanceId == accountInWHMCSInfo.ProductInstanceId);
            // Three cases: no record means a new one with a null subscription id is saved first,
            // so it exists even if provisioning later fails; a record with an id is returned as
            // is; a record without an id reuses that record and retries provisioning.
            if (bpUserProduct == null)
            {
                var newBPUserProduct = new AzurePackSubscriptionInfo
                {
                    SubscriptionId = null,
                    EmailId = userEmailId,
                    ProviderName = accountIn.ProviderName,
                    AdditionalInfoJson = accountIn.AdditionalInfoJson,
                    CreatedTime = DateTime.UtcNow
                };

                bpUserProduct = repo.AddBillingProviderUserProduct(newBPUserProduct);
                repo.SaveChanges();
            }
            else if (!String.IsNullOrEmpty(bpUserProduct.SubscriptionId))
            {
                return this.GetResult(bpUserProduct, repo);
            }

            // Taken from the list read before any insert: ids already linked to this user's other
            // products, which must not be reused for this one.
            var alreadyAssociatedSubscriptions = userBillingProviderProducts.Where(bp => !String.IsNullOrEmpty(bp.SubscriptionId)).Select(bp => bp.SubscriptionId).ToList();
            // Nine characters with at least two non-alphanumeric ones; only used if a new cloud
            // user is created below.
            var generatedUserPassword = System.Web.Security.Membership.GeneratePassword(9, 2); //to ensure the password adheres to complexity requirements
            // Link-only mode: neither a user nor a subscription may be created, only an existing
            // one linked.
            var isJustAssociate = Convert.ToBoolean(accountInWHMCSInfo.IsJustAssociate);

            var existingAccount = await accountHelper.GetWAPAccount(userEmailId);
            bool requireWelcomeEmailAndSubscription = false;
            if (existingAccount == null)
            {
                if (isJustAssociate)
                {
                    throw new Exception(String.Format("No Cloud User found matching Email Id: {0}", userEmailId));
                }
                existingAccount = await accountHelper.CreateNewWAPUser(userEmailId, generatedUserPassword);

                // The plan's quota for the registered service carries the ShouldSendEmail setting.
                var planQuota = wapPlan.ServiceQuotas.ToList().FirstOrDefault(c => c.ServiceName == Constants.RegisteredServiceName);
                var planSettings = planQuota?.Settings?.ToList();
                
                // A missing quota, settings list or key yields true; a present but unparsable
                // value yields false through defaultValue.
                bool shouldSendEmail = planSettings?.FirstOrDefault(c => c.Key == "ShouldSendEmail")?.Value.TryParseBool(defaultValue: false) ?? true;
                
                var adminAloneSetting = repo.GetAppSetting("EmailNotification", "ShouldSendEmailNotificationToAdminAlone");
                // Only consulted when shouldSendEmail is false; an absent setting means no
                // admin-only email.
                var shouldForwardEmailToAdminOnly = adminAloneSetting?.Value.TryParseBool(defaultValue: false) ?? false;

                if (shouldSendEmail)
                {
                    var emailService = new EmailHelper(this.notificationsSettings, this.coreSettings, repo);
                    emailService.SendWelcomeEmailMessage(existingAccount.Email, generatedUserPassword, accountIn.CCEmails, false);
                }
                else if(shouldForwardEmailToAdminOnly)
                {
                    var emailService = new EmailHelper(this.notificationsSettings, this.coreSettings, repo);
                    emailService.SendWelcomeEmailMessage(existingAccount.Email, generatedUserPassword, accountIn.CCEmails, shouldForwardEmailToAdminOnly);
                }
            }
            
            // Runs for both new and existing users; an existing user gets no new password and no
            // email.
            await this.CreateOrAssociateSubscription(accountIn, repo,
                                                     accountHelper, wapPlan, bpUserProduct, alreadyAssociatedSubscriptions, isJustAssociate);

            return this.GetResult(bpUserProduct, repo);
        }

        private void ValidateInput(NewAccountDetails accountIn, string logPrefix)
        {
            var errorMessages = new StringBuilder();
            // Errors are collected for both fields before throwing, so the log lists every failure
            // at once.
            if (!EmailHelper.IsValidEmail(accountIn.EmailId))
            {
                errorMessages.AppendFormat("Invalid User Email Id: {0}\n", accountIn.EmailId);
            }
            if (!EmailHelper.IsValidEmailsCSV(accountIn.CCEmails, canBeEmpty: true))
            {
                errorMessages.AppendFormat("Invalid CC Email Ids (CSV Format): {0}\n", accountIn.CCEmails);
            }

            if (!String.IsNullOrEmpty(errorMessages.ToString()))
            {
                var errorMsg = string.Format("WHMCSBillingProvider: Input Validation failed during {0}." +
                                             "\nValidation errors:\n{1}", logPrefix, errorMessages.ToString());
                             
                Log.WriteWarning("WHMCSBillingProvider", errorMsg);
                // The detailed reasons go only to the log; the caller gets a generic message.
                throw new Exception("Error occurred while validating the input. Please try again later or contact Administrator to resolve this issue.");
            }
        }

        private async Task CreateOrAssociateSubscription(NewAccountDetails accountIn, ISelbeLixBillingRepository repo,
            IBillingProviderAccountHelper accountHelper, Plan wapPlan, IAzurePackSubscriptionData bpUserProduct,
            List<string> alreadyAssociatedSubscriptions, bool isJustAssociate)
        {
            var userEmailId = accountIn.EmailId;

            var subscriptions = await accountHelper.GetSubscriptionsForPlan(userEmailId, wapPlan.Id);

            // Counted before removing already-linked ones, so the error can report, for example,
            // that all 3 subscriptions of the plan are taken.
            var existingSubsriptionsCount = subscriptions.Count;
            subscriptions.RemoveAll(s => alreadyAssociatedSubscriptions.Contains(s.SubscriptionID));

            var subscriptionToAssociate = accountIn.SubscriptionToAssociate;

            AdminSubscription newSubscription;
            var isSubscriptionToAssociateSpecified = !String.IsNullOrWhiteSpace(subscriptionToAssociate);
            if (isSubscriptionToAssociateSpecified)
            {
                //get existing only if it is not an already associated subscription
                newSubscription = subscriptions.FirstOrDefault(s => s.SubscriptionID == subscriptionToAssociate);
            }
            else
            {
                // With no requested id, the first unlinked subscription of the plan is reused
                // before creating a new one.
                newSubscription = subscriptions.FirstOrDefault();
            }

            if (newSubscription == null)
            {
                //create new subscription for this product
                if (isJustAssociate)
                {
                    // HandleAssociationError always throws, so in link-only mode the creation
                    // below is never reached.
                    HandleAssociationError(accountIn, existingSubsriptionsCount, subscriptionToAssociate, isSubscriptionToAssociateSpecified);
                }

                newSubscription = await accountHelper.CreateNewSubscription(userEmailId, wapPlan.Id);
            }

            // Storing the id makes later calls for the same product take the early return in
            // CreateSubscription.
            bpUserProduct.SubscriptionId = newSubscription.SubscriptionID;
            bpUserProduct.UpdatedTime = DateTime.UtcNow;
            repo.SaveChanges();
        }

        private static void HandleAssociationError(NewAccountDetails accountIn, int existingSubsriptionsCount, string subscriptionToAssociate, bool isSubscriptionToAssociateSpecified)
        {
            // The message is chosen by cause: a requested id that is not usable, a plan whose
            // subscriptions are all linked (count inserted), or no subscriptions at all.
            var baseErrorMessage = "Error associating WHMCS product with an existing subscription of WAP Plan '{0}'. ";

            string finalErrorMessage;
            if (isSubscriptionToAssociateSpecified)
            {
                baseErrorMessage += "Specified Subscription Id '{1}' either does not exist or not associated with this WAP Plan or already associated with another WHMCS Product.";
                finalErrorMessage = String.Format(baseErrorMessage, accountIn.PlanName, subscriptionToAssociate);
            }
            else if (existingSubsriptionsCount > 0)
            {
                baseErrorMessage += "All {1} subscriptions of this WAP Plan are already associated with other Client Products";
                finalErrorMessage = String.Format(baseErrorMessage, accountIn.PlanName, existingSubsriptionsCount);
            }
            else
            {
                baseErrorMessage = "No existing subscriptions found for this WAP Plan.";
                finalErrorMessage = String.Format(baseErrorMessage, accountIn.PlanName);
            }
            throw new Exception(finalErrorMessage);
        }

        private object GetResult(IAzurePackSubscriptionData bpUserProduct, ISelbeLixBillingRepository repo)
        {
            // The due date is computed on each call from the repository's next billing cycle, not
            // stored with the record.
            string strFormattedDueDate = GetNextBillingDate(repo);

            return new WHMCSCreateAccountResult()
            {
                SubscriptionId = bpUserProduct.SubscriptionId,
                NextDueDate = strFormattedDueDate
            };
        }

        private string GetNextBillingDate(ISelbeLixBillingRepository db)
        {
            if (this.nextDueDateOnActivation == null)
            {
                return null;
            }

            DateTime curmonthBillingCycleDate = db.GetNextBillingCycle();
            // Clamps the configured day to the length of the cycle's month: a setting of 31 in a
            // 30-day month gives day 30.
            var dueDay = Math.Min(this.nextDueDateOnActivation.Value, DateTime.DaysInMonth(curmonthBillingCycleDate.Year, curmonthBillingCycleDate.Month));
            var dueDate = new DateTime(curmonthBillingCycleDate.Year, curmonthBillingCycleDate.Month, dueDay);
            return dueDate.ToString("yyyy-MM-dd");
        }
    }
}
