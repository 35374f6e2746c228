/*
 * Decides whether an add-on may be removed from a subscription, and sums the network quotas of a
 * list of add-ons. IsAllowAddOnDeletion gets the subscription, the add-on's service quotas and the
 * usage summaries from the admin management client. It then applies an admin block setting and a
 * per-service check handed to SystemCenterQuotaValidator in an AddOnValidationArgs bundle. When
 * VAC is enabled, it also runs a PowerShell script whose JSON output decides. Each admin call
 * blocks on its async task.
 */
using SelbeLix.Billing.WAP.VAC;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.DataContracts.VAC;
using SelbeLix.WAP.Common;
using Microsoft.WindowsAzure.Server.AdminManagement;
using Microsoft.WindowsAzure.Server.Management;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Threading.Tasks;
using Constants = SelbeLix.WAP.Billing.Common.Settings.Constants;

namespace SelbeLix.Billing.WAP.Quota
{
    internal class AddOnQuotaValidator
    {
        private readonly AdminManagementClient _adminClient;
        private readonly ISelbeLixBillingRepositoryFactory _dbFactory;
        /// <summary>
        /// Source name passed to every Log call in this class.
        /// </summary>
        public static readonly string LogSource = "Application";

        public AddOnQuotaValidator(AdminManagementClient adminClient, ISelbeLixBillingRepositoryFactory dbFactory)
        {
            _adminClient = adminClient;
            _dbFactory = dbFactory;
        }

        /// <summary>
        /// Sums the MaximumNetwork value of the converted 'actions' setting from each add-on's
        /// 'systemcenter' quota, matching both names case-insensitively, with 0 passed to
        /// TryParseInt as the fallback. For example, two add-ons giving "3" and "5" return 8, and
        /// an empty list returns 0.
        /// </summary>
        public static int GetSubscriptionAddOnQuota(IList<PlanAddOn> subscriptionAddOns)
        {
            int quota = 0;
            foreach (var addon in subscriptionAddOns)
            {
                foreach (ServiceQuota sq in addon.ServiceQuotas)
                {
                    string serviceName = sq.ServiceName;
                    if (serviceName.ToLowerInvariant() == "systemcenter")
                    {
                        var quotaSetting = sq.Settings.FirstOrDefault(q => q.Key.ToLowerInvariant() == "actions");
                        if (quotaSetting != null)
                        {
                            // Get the actual converted quota
                            SystemCenterQuotaSettings sce = SystemCenterQuotaValidator.ConvertToSystemCenterQuotaSettings(serviceName, quotaSetting.Value, quotaSetting.Key.ToLowerInvariant());
                            quota += sce.Actions.Stamp.GetActionQuota().MaximumNetwork.TryParseInt(0);
                            // Leaves only the inner loop, so each add-on adds at most one value. A
                            // 'systemcenter' quota without an 'actions' setting lets the scan go
                            // on to that add-on's later quotas.
                            break;
                        }
                    }
                }
            }
            return quota;
        }

        /// <summary>
        /// Returns true at once when no add-on quota's service name contains the registered service
        /// name. Otherwise deletion needs the admin block setting to allow it, the 'systemcenter'
        /// check to pass and, when isVacEnabled is set, the VAC script to agree.
        /// </summary>
        public bool IsAllowAddOnDeletion(string subscriptionId, string addOnId, bool isVacEnabled)
        {
            bool allowAddOnDeletion = true;
            var adminSubscription = GetAdminSubscription(subscriptionId);

            var addOn = adminSubscription.AddOns.ToList().Find(a => a.Id == addOnId);
            var addOnName = addOn.DisplayName;
            var addOnServiceQuotas = GetAddOnServiceQuota(addOnId).ToList();

            if (!addOnServiceQuotas.Any(c => c.ServiceName.Contains(Constants.RegisteredServiceName)))
            {
                return true; //legacy Add-Ons, not using Registered service name
            }

            // Settings come only from the first registered-service quota, and they feed both the
            // block check here and the VacUserQuota lookup later.
            var addOnSettings = addOnServiceQuotas.FirstOrDefault(c => (c.ServiceName.Contains(Constants.RegisteredServiceName))).Settings.ToList();

            var isAllowedToDeleteSettings = addOnSettings.FirstOrDefault(x => x.Key.Contains("IsAllowedToDeleteAddOn"));

            // A missing key allows deletion. A value that is false, or that TryParseBool cannot
            // read with its false fallback, blocks it.
            if (isAllowedToDeleteSettings != null && !(isAllowedToDeleteSettings.Value.TryParseBool(false)))
            { //Prevent deletion if allow is false
                var message = string.Format("Add-On: {0} can't be deleted since its deletion is blocked by admin.", addOnId);
                Log.WriteError(LogSource, message);
                return false;
            }

            List<ServiceUsageSummary> subscriptionUsageQuotas = ListSubscriptionUsageSummaries(subscriptionId);

            foreach (ServiceQuota sq in addOnServiceQuotas)
            {
                string serviceName = sq.ServiceName;
                // Both lookups match the service name exactly and use First, which throws when the
                // service is absent from either list.
                SubscriptionService subQuota = adminSubscription.Services.First(s => s.Type == serviceName);
                ServiceUsageSummary subQuotaUsed = subscriptionUsageQuotas.First(c => c.ServiceName == serviceName);

                // The switch is case-sensitive, so only the exact name 'systemcenter' is
                // validated. Other services are logged and leave the current result unchanged.
                switch (serviceName)
                {
                    case "systemcenter":
                        allowAddOnDeletion = SystemCenterQuotaValidator.CanAddOnBeDeleted(new AddOnValidationArgs(serviceName, addOnName, addOnId, adminSubscription, subQuota, sq, subQuotaUsed, _dbFactory));
                        break;
                    default:
                        var message = string.Format("Quota Validation skipped for Service: {0}. Not supported currently.", serviceName);
                        Log.WriteError(LogSource, message);
                        break;
                }

            }

            // Stays true when VAC is disabled, so the result then rests on the service checks
            // alone.
            var canVacAddonBeDeleted = true;

            if (isVacEnabled)
            {
                canVacAddonBeDeleted = IsVacAddOnAllowedToDelete(subscriptionId, addOnId, addOnSettings);
            }

            return allowAddOnDeletion && canVacAddonBeDeleted;
        }

        /// <summary>
        /// Runs VacAddOnDeletionBlock.ps1 from bin\Scripts under the application base directory in
        /// a VAC runspace. It passes the subscription's admin id and the add-on's VacUserQuota
        /// setting as one input object. It returns CanAddOnBeDeleted only when IsSuccess is true; a
        /// missing script, an unsuccessful result or an exception inside the try block returns
        /// false.
        /// </summary>
        private bool IsVacAddOnAllowedToDelete(string subscriptionId, string addOnId, List<ServiceQuotaSetting> billingQuotaSettings)
        {
            using (SelbeLix.WAP.Billing.Common.ISelbeLixBillingRepository repository = _dbFactory.Create())
            {
                var vacSettings = repository.GetVacSettings();
                var subscription = repository.GetSubscriptionById(subscriptionId);
                var wapSubscriptionAdminId = subscription.AdminId;

                // Matches the key exactly, unlike the substring match used for
                // IsAllowedToDeleteAddOn.
                var vacUserQuota = billingQuotaSettings.FirstOrDefault(x => x.Key == "VacUserQuota").Value;
                var vacAddOnQuotaIn = new VacAddOnQuotaIn(wapSubscriptionAdminId, vacUserQuota);

                var runspaceForVac = new VacRunspaceCreator(vacSettings);
                var script = string.Empty;

                try
                {
                    var vacScriptPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin\\Scripts\\VacAddOnDeletionBlock.ps1");

                    if (File.Exists(vacScriptPath))
                    {
                        script = File.ReadAllText(vacScriptPath);
                    }
                    else
                    {
                        Log.WriteError(LogSource, "VacAddOnDeletionBlock.ps1 file not found ");
                        return false;
                    }

                    using (var powerShell = PowerShell.Create())
                    {
                        var rs = runspaceForVac.GetOrCreateRunspaceForVac();

                        powerShell.Runspace = rs;
                        powerShell.Commands.Clear();

                        powerShell.AddScript(script, false);
                        powerShell.AddParameter("inputParam", vacAddOnQuotaIn);

                        var result = powerShell.Invoke();

                        // Only the first object of the pipeline output is deserialized, and any
                        // further output is ignored.
                        var vacAddOnQuotaResultOut = JsonConvert.DeserializeObject<VacAddOnQuotaResultOut>(result[0].ToString());

                        if (vacAddOnQuotaResultOut.IsSuccess)
                        {
                            Log.WriteInfo(LogSource, "Can VAC addon be deleted: "
                                + vacAddOnQuotaResultOut.CanAddOnBeDeleted.ToString()
                                + ". WAP Subscription Id : " + subscriptionId
                                + ". WAP Admin Id : " + wapSubscriptionAdminId
                                + ".");

                            return vacAddOnQuotaResultOut.CanAddOnBeDeleted;
                        }
                        else
                        {
                            Log.WriteError(LogSource, "Error validating VAC add-on quota for deletion block: " + vacAddOnQuotaResultOut.Details);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.WriteError(LogSource, "Error validating VAC add-on quota for deletion block: " + e.Message);
                }
            }
            return false;
        }

        private AdminSubscription GetAdminSubscription(string subscriptionId)
        {
            // Wait blocks the caller until the task ends, and a failed call surfaces as an
            // AggregateException.
            Task<AdminSubscription> adminSubscriptionGetter = _adminClient.GetSubscriptionAsync(subscriptionId);
            adminSubscriptionGetter.Wait();

            return adminSubscriptionGetter.Result;
        }

        /// <summary>
        /// IsAllowAddOnDeletion uses this list for both the registered-service check and the
        /// per-service loop.
        /// </summary>
        public IList<ServiceQuota> GetAddOnServiceQuota(string addOnId)
        {
            Task<PlanAddOn> addOnGetter = _adminClient.GetAddOnAsync(addOnId);
            addOnGetter.Wait();
            return addOnGetter.Result.ServiceQuotas;
        }

        /// <summary>
        /// Failures are logged with the full exception text, then rethrown as SelbeLixOpError
        /// carrying only the subscription id and exception message.
        /// </summary>
        private List<ServiceUsageSummary> ListSubscriptionUsageSummaries(string subscriptionId)
        {
            try
            {
                var usageSummariesGetter = _adminClient.ListUsageSummariesAsync(subscriptionId);
                usageSummariesGetter.Wait();

                return usageSummariesGetter.Result.ToList();
            }
            catch (Exception e)
            {
                var extMessage = string.Format("Exception while receiving UsageSummaries for Subscription: '{0}'. \nException:\n{1}", subscriptionId, e.Message);
                var message = string.Format("{0}\nFull Exception:\n{1}", extMessage, e);

                Log.WriteError(LogSource, message);

                throw new SelbeLixOpError(extMessage);
            }
        }
    }

    /// <summary>
    /// Read-only bundle handed to a per-service validator: the names, the subscription, its entry
    /// for the service, the add-on's quota for that service, current usage and the repository
    /// factory.
    /// </summary>
    internal class AddOnValidationArgs
    {
        public AddOnValidationArgs(string serviceName, string addOnName, string addOnId, AdminSubscription subscription, SubscriptionService subServiceQuota, ServiceQuota addOnServiceQuota, ServiceUsageSummary consumedServiceQuota, ISelbeLixBillingRepositoryFactory dbFactory)
        {
            ServiceName = serviceName;
            AddOnName = addOnName;
            AddOnId = addOnId;
            Subscription = subscription;
            SubServiceQuota = subServiceQuota;
            AddOnServiceQuota = addOnServiceQuota;
            ConsumedServiceQuota = consumedServiceQuota;
            DBFactory = dbFactory;
        }

        public string ServiceName { get; private set; }
        public string AddOnName { get; private set; }
        public string AddOnId { get; private set; }
        public AdminSubscription Subscription { get; private set; }
        public SubscriptionService SubServiceQuota { get; private set; }
        public ServiceQuota AddOnServiceQuota { get; private set; }
        public ServiceUsageSummary ConsumedServiceQuota { get; private set; }
        public ISelbeLixBillingRepositoryFactory DBFactory { get; private set; }
    }

    /// <summary>
    /// Pairs a validity flag with collected log messages. LogMessages starts as null until
    /// assigned.
    /// </summary>
    internal class QuotaValidationResult
    {
        public bool IsValid { get; set; }
        public List<string> LogMessages { get; set; }

    }
}
