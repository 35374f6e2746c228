/*
 * Provides billing operations for subscription add-ons: checking whether an add-on may be deleted,
 * reading a subscription's expiry date, reading add-on quota flags, and queuing a deployment
 * record for an add-on operation. Each lookup opens its own short-lived repository from the
 * factory and disposes it before returning. When the build is WAP, the constructor loads app
 * settings to initialize the shared admin helper and the notification settings. Queuing reads the
 * subscription and the add-on quota settings, builds a template that also carries SMTP details,
 * and saves it as a deployment through the factory cast to an operations context factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.Billing.WAP.Quota;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Persistence.Sql;
using Microsoft.WindowsAzure.Server.AdminManagement;
using Microsoft.WindowsAzure.Server.Management;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.Billing.WAP.Settings;
using SelbeLix.Infra.Operations.Common;
using SelbeLix.Infra.Operations.Persistence.Sql;
using SelbeLix.Billing.Operations;

namespace SelbeLix.Billing.WAP.Services
{
    public class BillingAdapterService
    {
        private readonly ISelbeLixBillingRepositoryFactory _factory;
        private readonly AdminManagementClient adminClient;
        /// <summary>
        /// Assigned only in InitWAPAdminHelper, so it stays null outside the WAP build; building a
        /// deployment template reads its SMTP fields.
        /// </summary>
        private NotificationsSettings _notificationSettings;

        public BillingAdapterService(ISelbeLixBillingRepositoryFactory factory)
        {
            _factory = factory;
            adminClient = WAPAdminHelper.GetWAPHelper().GetAdminClient();

            if (BillingBuildConfigurationHelper.IsWap())
            {
                InitWAPAdminHelper();
            }
        }
        
        private void InitWAPAdminHelper()
        {
            IList<IAppSettingData> appSettingDataItems;
            using (var repo = _factory.Create())
            {
                // ToList materializes the settings while the repository is still open, so the
                // readers built below never touch a disposed repository.
                appSettingDataItems = repo.GetAppSettings().ToList();
                
            }
            var settingsReader = new SettingsReader(appSettingDataItems);
            var settings = new CoreSettings(settingsReader);
            _notificationSettings = new NotificationsSettings(settingsReader);
            WAPAdminHelper.InitWAPHelper(settings);
        }


        public bool CanAddOnBeDeleted(string subscriptionId, string addOnId, bool isVacEnabled)
        {
            // A new validator is created on every call; the decision is delegated to it entirely.
            var quotaValidator = new AddOnQuotaValidator(adminClient, _factory);
            return quotaValidator.IsAllowAddOnDeletion(subscriptionId, addOnId, isVacEnabled);
        }

        public DateTime? GetExpiryDatForSubscription(string subscriptionId)
        {
            using (var repo = _factory.Create())
            {
                return repo.GetExpiryDateForSubscriptionId(subscriptionId);
            }
        }

        public void QueueVacAddOnCrudOperationTemplate(string subId, string addOnId, string addOnOperation)
        {
            var subscription = GetSubscription(subId);
            var vacTenantName = subscription.AdminId.Replace('@', '_');
            var deploymentData = GetDeploymentDataToUpdateVacTenant(addOnOperation, subscription, addOnId, vacTenantName);
            
            // The factory must also implement IOperationsDBContextFactory, or this cast throws
            // InvalidCastException.
            using (var context = ((IOperationsDBContextFactory)_factory).Create())
            {
                context.Deployments.Add(deploymentData);
                context.SaveChanges();
            }
        }

        public bool IsVacEnabledInAddon(string addOnId)
        {
            // A missing "EnableVac" key yields false; a present value is handed to TryParseBool.
            var addOnMetaData = GetAddOnQuotaSettings(addOnId).FirstOrDefault(s => s.Key == "EnableVac");
            if (addOnMetaData == null)
            {
                return false;
            }
            
            return addOnMetaData.Value.TryParseBool();

        }

        private List<ServiceQuotaSetting> GetAddOnQuotaSettings(string addOnId)
        {
            var quotaValidator = new AddOnQuotaValidator(adminClient, _factory);
            // Only the first service quota returned is used, and at least one must exist, because
            // Settings is read from it without a null check.
            return quotaValidator.GetAddOnServiceQuota(addOnId).FirstOrDefault().Settings.ToList();
        }

        private ISubscriptionData GetSubscription(string subId)
        {
            ISubscriptionData subscription;
            using (var repo = _factory.Create())
            {
                subscription = repo.GetSubscriptionById(subId);
            }

            return subscription;
        }

        private DeploymentData GetDeploymentDataToUpdateVacTenant(string addOnOperation, ISubscriptionData subscription, string addOnId, string vacTenantName)
        {
            var addOnSetting = GetAddOnQuotaSettings(addOnId);
            string wanName = addOnSetting.FirstOrDefault(s => s.Key == "VacWanAcceleration")?.Value ?? string.Empty;
            var quotaData = addOnSetting.FirstOrDefault(s => s.Key == "VacUserQuota");
            // A missing key yields 0, and a present value goes through TryParseInt with 1 as its
            // argument; bandwidth below follows the same pattern with 100.
            int usersQuota = quotaData == null ? 0 : quotaData.Value.TryParseInt(1);
            var bandwidthMetaData = addOnSetting.FirstOrDefault(s => s.Key == "VacBandwidth");
            int bandwidth = bandwidthMetaData == null ? 0 : bandwidthMetaData.Value.TryParseInt(100);

            // The comparison is case-sensitive, so only "Delete" negates the amounts, e.g. quota 5
            // and bandwidth 100 become -5 and -100 and the deployment carries decrements.
            if (addOnOperation.Equals("Delete"))
            {
                usersQuota = usersQuota * -1;
                bandwidth = bandwidth * -1;
            }

            var newVac = new VacAddOnTemplate(string.Empty, string.Empty)
            {
                AdminId = subscription.AdminId,
                SubscriptionName = subscription.SubscriptionName,
                SubscriptionId = subscription.SubscriptionId,
                AddOnOperation = addOnOperation,
                VacTenantName = vacTenantName,
                VacWanName = wanName,
                VacUserQuota = usersQuota,
                VacBandwidth = bandwidth,
                AddOnId = addOnId,
AddOnName = GetAddOnName(subscription.SubscriptionId, addOnId),
EmailFrom = _notificationSettings.SMTPUser,
EmailTo = subscription.AdminId,
SmtpServer = _notificationSettings.SMTPHost,
SmtpPassword = _notificationSettings.SMTPPassword,
SmtpPort = _notificationSettings.SMTPPort,
EnableSsl = _notificationSettings.SMTPIsSSL

            };
            // The template's own GetDeploymentData output becomes the record that
            // QueueVacAddOnCrudOperationTemplate saves.
            var deploymentData = new DeploymentData(newVac.GetDeploymentData());
            return deploymentData;
        }

        private string GetAddOnName(string subId, string addOnId)
        {
            using (var repo = _factory.Create())
            {
                return repo.GetAddOnName(subId,addOnId);
            }
        }
    }
}
