/*
 * Decides whether an add-on can be removed from a subscription without leaving the subscription
 * over its limits. CanAddOnBeDeleted runs three checks in a fixed order and stops at the first
 * failure: cloud resource usage against the limit minus the add-on's share, tenant-created
 * networks against the allowed network count, and admin VLANs attached through the add-on. It
 * returns true as soon as a needed quota section is missing on either the add-on or the
 * subscription side. Quota values are stored as XML strings, which
 * ConvertToSystemCenterQuotaSettings turns into SystemCenterQuotaSettings by way of JSON. Both
 * network checks query SPF through an SpfVmHelper built from app settings read via the repository
 * factory.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Xml;
using SelbeLix.Billing.SpfClient;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Common;
using Microsoft.WindowsAzure.Server.Management;
using Newtonsoft.Json;

namespace SelbeLix.Billing.WAP.Quota
{
    using System;

    /// <summary>
    /// Stateless, and every member is static. LogSource tags all log entries written here.
    /// </summary>
    internal class SystemCenterQuotaValidator
    {
        public static readonly string LogSource = "BillingAdapter Service";

        /// <summary>
        /// Returns false after logging an error when a check fails. It throws SelbeLixOpError when
        /// stored quota XML cannot be parsed.
        /// </summary>
        internal static bool CanAddOnBeDeleted(AddOnValidationArgs addOnValidationArgs)
        {
            string subscriptionId = addOnValidationArgs.Subscription.SubscriptionID;
            // Keys are compared case-insensitively, and only the first matching entry is used.
            var newAddOnCloudQuota = addOnValidationArgs.AddOnServiceQuota.Settings.FirstOrDefault(q => q.Key.ToLowerInvariant() == "clouds");
            if (newAddOnCloudQuota == null)
            {
                // No cloud quotas, maybe it's some other service p
                return true;
            }

            var existingCloudQuota = addOnValidationArgs.SubServiceQuota.BaseQuotaSettings.FirstOrDefault(q => q.Key.ToLowerInvariant() == "clouds");
            if (existingCloudQuota == null)
            {
                // No cloud quotas, maybe it's some other service p
                return true;
            }

            // Both quotas are parsed from stored XML. A value that cannot be parsed throws a
            // SelbeLixOpError instead of returning false.
            SystemCenterQuotaSettings newAddOnScQuota = ConvertToSystemCenterQuotaSettings(addOnValidationArgs.ServiceName, newAddOnCloudQuota.Value, newAddOnCloudQuota.Key.ToLowerInvariant());
            // existingScQuota is kept because both network checks take their SPF stamp id from its
            // Clouds.Cloud.StampId.
            SystemCenterQuotaSettings existingScQuota = ConvertToSystemCenterQuotaSettings(addOnValidationArgs.ServiceName, existingCloudQuota.Value, existingCloudQuota.Key.ToLowerInvariant());

            // Only the add-on's cloud quota is passed. The subscription's limits and current
            // values come from the usage summary in ConsumedServiceQuota.
            QuotaValidationResult quotaValidationResult = IsSystemCenterQuotaValid(
                    subscriptionId,
                    addOnValidationArgs.ServiceName,
                    newAddOnScQuota.GetCloudQuota(),
                    addOnValidationArgs.ConsumedServiceQuota
                    );

            string consoleLog = string.Join("\n", quotaValidationResult.LogMessages);

            // The joined usage log is written on success only in debug builds. On failure it is
            // always included in the error.
            if (BillingBuildConfigurationHelper.IsDebug())
            {
                string log = "Checking if Add-On " + addOnValidationArgs.AddOnName
                + " can be allowed to be deleted. System Center Quota Validation Debug Log:\n" + consoleLog;
                Log.WriteInfo(LogSource, log);
            }

            if (!quotaValidationResult.IsValid)
            {
                string log = $"Not allowing Addon deletion since one or more of the resources are being used from type '{addOnValidationArgs.AddOnName}'. Please delete the resource(s) and then try again.\nDetails:\n{consoleLog}";
                Log.WriteError(LogSource, log);
                return false;
            }

            //Validation for Actions and Networks done here
            var newAddOnScActionQuota = addOnValidationArgs.AddOnServiceQuota.Settings.FirstOrDefault(q => q.Key.ToLowerInvariant() == "actions");
            if (newAddOnScActionQuota == null)
            {
                // No Action quotas, maybe it's some other service p
                return true;
            }

            var existingScActionQuota = addOnValidationArgs.SubServiceQuota.BaseQuotaSettings.FirstOrDefault(q => q.Key.ToLowerInvariant() == "actions");
            if (existingScActionQuota == null)
            {
                // No Action quotas, maybe it's some other service p
                return true;
            }

            SystemCenterQuotaSettings newAddOnScActionQuotaSettings = ConvertToSystemCenterQuotaSettings(addOnValidationArgs.ServiceName, newAddOnScActionQuota.Value, newAddOnScActionQuota.Key.ToLowerInvariant());
            SystemCenterQuotaSettings existingScActionQuotaSettings = ConvertToSystemCenterQuotaSettings(addOnValidationArgs.ServiceName, existingScActionQuota.Value, existingScActionQuota.Key.ToLowerInvariant());

            // The existing side supplies the subscription's base MaximumNetwork and the add-on
            // side supplies the amount this add-on would remove.
            if (!IsTenantSpfNetworkQuotaValid(subscriptionId, existingScActionQuotaSettings.Actions.Stamp.GetActionQuota(), newAddOnScActionQuotaSettings.Actions.Stamp.GetActionQuota(), addOnValidationArgs.Subscription.AddOns, existingScQuota, addOnValidationArgs.DBFactory))
            {
                string log = $"Addon Deletion failed due to Tenant Provisoned Networks being used from : {addOnValidationArgs.AddOnName} Please Delete the nework and then Try.";
                Log.WriteError(LogSource, log);
                return false;

            }

            // The network sections hold admin VLANs. The "networks" key also triggers the
            // single-network rename in ConvertToSystemCenterQuotaSettings.
            var newAddOnScActionNetworkQuota = addOnValidationArgs.AddOnServiceQuota.Settings.FirstOrDefault(q => q.Key.ToLowerInvariant() == "networks");
            if (newAddOnScActionNetworkQuota == null)
            {
                // No Network quotas, maybe it's some other service p
                return true;
            }

            var existingScActionNetworkQuota = addOnValidationArgs.SubServiceQuota.BaseQuotaSettings.FirstOrDefault(q => q.Key.ToLowerInvariant() == "networks");
            if (existingScActionNetworkQuota == null)
            {
                // No Network quotas, maybe it's some other service p
                return true;
            }

            SystemCenterQuotaSettings newAddOnScActionNetworkQuotaSettings = ConvertToSystemCenterQuotaSettings(addOnValidationArgs.ServiceName, newAddOnScActionNetworkQuota.Value, newAddOnScActionNetworkQuota.Key.ToLowerInvariant());
            SystemCenterQuotaSettings existingScActionNetworkQuotaSettings = ConvertToSystemCenterQuotaSettings(addOnValidationArgs.ServiceName, existingScActionNetworkQuota.Value, existingScActionNetworkQuota.Key.ToLowerInvariant());

            //Quota validation for admin networks 
            bool resultA = IsAdminSpfNetworkQuotaValid(subscriptionId, addOnValidationArgs.Subscription.AddOns, addOnValidationArgs.AddOnId, existingScQuota, newAddOnScActionNetworkQuotaSettings, addOnValidationArgs.DBFactory);

            if (!resultA)
            {
                string log = $"Addon Deletion failed due to One of the VLANs being used from : {addOnValidationArgs.AddOnName} Please detach the network and then try again";
                Log.WriteError(LogSource, log);
                return false;
            }
            else
            {
                // Reached only when resultA is true.
                return resultA;
            }

            
        }


        /// <summary>
        /// Checks each consumed usage against its limit minus what the add-on contributes. A
        /// negative Limit or a negative add-on value means unlimited and skips that resource. For
        /// example, with Limit 20 cores, an add-on worth 4 cores and CurrentValue 17, 17 &gt; 20 -
        /// 4 fails, while CurrentValue 16 passes. Every usage is evaluated even after a failure, so
        /// LogMessages lists all violations. Display names other than the four handled are logged
        /// as errors and do not affect the result.
        /// </summary>
        internal static QuotaValidationResult IsSystemCenterQuotaValid(
            string subscriptionId,
            string serviceName,
            SystemCenterCloudQuota addOnQuota,
            ServiceUsageSummary consumedServiceQuota)
        {
            List<string> logMessages = new List<string>();
            bool result = true;
            foreach (Usage usage in consumedServiceQuota.Usages)
            {
                logMessages.Add($"Usage Limit is '{usage.Limit}' for resource type '{usage.DisplayName}'");

                // Ignoring resource Types with unlimited quota
                if (usage.Limit < 0)
                {
                    logMessages.Add($"Not checking limits for resource type '{usage.DisplayName}', as it has unlimited Usage quota");
                }
                else
                {
                    long newAddOnSingleCoreQuota;
                    string log;

                    // Display names are matched after lowercasing. Each case reads the matching
                    // Member* field of the add-on quota.
                    switch (usage.DisplayName.ToLowerInvariant())
                    {
                        case "virtual machines":
                            newAddOnSingleCoreQuota = addOnQuota.MemberVMCount.TryParseLong();
                            if (newAddOnSingleCoreQuota < 0)
                            {
                                // Ignoring resource Types with unlimited quota
                                logMessages.Add($"Not checking limits for resource type '{usage.DisplayName}', as it has unlimited Add-On quota");
                                // The switch is the last statement in the loop, so continue has
                                // the same effect as break here.
                                continue;
                            }
                            else if (usage.CurrentValue > usage.Limit - newAddOnSingleCoreQuota)
                            {
                                logMessages.Add($"Resource type '{usage.DisplayName}' has current usage value of {usage.CurrentValue}. But eligible quota is only {usage.Limit - newAddOnSingleCoreQuota}");
                                result = false;
                            }

                            break;
                        case "storage":
                            newAddOnSingleCoreQuota = addOnQuota.MemberStorageGB.TryParseLong();
                            if (newAddOnSingleCoreQuota < 0)
                            {
                                // Ignoring resource Types with unlimited quota
                                logMessages.Add($"Not checking limits for resource type '{usage.DisplayName}', as it has unlimited Add-On quota");
                                continue;
                            }
		                    else if (usage.CurrentValue > usage.Limit - newAddOnSingleCoreQuota)
                            {
                                logMessages.Add($"Resource type '{usage.DisplayName}' has current usage value of {usage.CurrentValue}. But eligible quota is only {usage.Limit - newAddOnSingleCoreQuota}");
                                result = false;
                            }

                            break;
                        case "ram":
                            newAddOnSingleCoreQuota = addOnQuota.MemberMemoryMB.TryParseLong();
                            if (newAddOnSingleCoreQuota < 0)
                            {
                                // Ignoring resource Types with unlimited quota
                                logMessages.Add($"Not checking limits for resource type '{usage.DisplayName}', as it has unlimited Add-On quota");
                                continue;
                            }
		                    else if (usage.CurrentValue > usage.Limit - newAddOnSingleCoreQuota)
                            {
                                logMessages.Add($"Resource type '{usage.DisplayName}' has current usage value of {usage.CurrentValue}. But eligible quota is only {usage.Limit - newAddOnSingleCoreQuota}");
                                result = false;
                            }

                            break;
                        case "cores":
                            newAddOnSingleCoreQuota = addOnQuota.MemberCPUCount.TryParseLong();
                            if (newAddOnSingleCoreQuota < 0)
                            {
                                // Ignoring resource Types with unlimited quota
                                logMessages.Add($"Not checking limits for resource type '{usage.DisplayName}', as it has unlimited Add-On quota");
                                continue;
                            }
		                    else if (usage.CurrentValue > usage.Limit - newAddOnSingleCoreQuota)
                            {
                                logMessages.Add($"Resource type '{usage.DisplayName}' has current usage value of {usage.CurrentValue}. But eligible quota is only {usage.Limit - newAddOnSingleCoreQuota}");
                                result = false;
                            }

                            break;
                        default:
                            log = $"Quota Validation skipped for Service '{serviceName}'. Quota setting '{usage.DisplayName}' is not supported.";
                            Log.WriteError(LogSource, log);
                            break;
                    }
                }
            }

            return new QuotaValidationResult()
            {
                IsValid = result,
                LogMessages = logMessages
            };
        }

        /// <summary>
        /// Despite the parameter name, quotaJson is parsed as XML. Json.NET's SerializeXmlNode
        /// prefixes attribute names with "@" and names text nodes "#text". Stripping those
        /// characters lets the keys match plain property names. Any failure is logged with the full
        /// exception and rethrown as SelbeLixOpError carrying only the message.
        /// </summary>
        internal static SystemCenterQuotaSettings ConvertToSystemCenterQuotaSettings(string serviceName, string quotaJson, string key)
        {
            try
            {
                var xmldoc = new XmlDocument();
                xmldoc.LoadXml(quotaJson);

                string json = JsonConvert.SerializeXmlNode(xmldoc);

                // Replace works on the whole JSON string, not just on property names.
                json = json.Replace("@", string.Empty);
                json = json.Replace("#", string.Empty);

                // Bypassing WAP API bug where singe network is represented as an array in the Subscription/Plan/AddOn quota
                if (key == "networks" && !json.Contains("["))
                {
                    return JsonConvert.DeserializeObject<SystemCenterQuotaSettings>(json.Replace("Networks", "SingleNetwork"));
                }

                return JsonConvert.DeserializeObject<SystemCenterQuotaSettings>(json);
            }
            catch (Exception ex)
            {
                string message = $"Exception while validating quota for Service: '{serviceName}'. \nException:\n{ex.Message}";
                string log = $"{message}\nFull Exception:\n{ex}";
                Log.WriteError(LogSource, log);
                throw new SelbeLixOpError(message);
            }
        }

        /// <summary>
        ///     Validates the quota set to the addOn against the provisoned tenant networks.
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <param name="actionQuotaSettings"></param>
        /// <param name="subAddOns"></param>
        /// <param name="dbFactory"></param>
        /// <returns></returns>
        internal static bool IsTenantSpfNetworkQuotaValid(
            string subscriptionId,
            SystemCenterActionQuota subActionQuota,
            SystemCenterActionQuota addOnActionQuota,
            IList<PlanAddOn> subAddOns,
            SystemCenterQuotaSettings subCloudQuota,
            ISelbeLixBillingRepositoryFactory dbFactory
            )
        {
            // The SPF count is taken first. Zero tenant networks on the stamp passes without
            // reading any quota values.
            var result = true;
            var spfClient = new SpfVmHelper(GetSpfServerSettings(dbFactory));
            string stampId = subCloudQuota.Clouds.Cloud.StampId;
            int tenantNetworksCount = spfClient.GetTenantNetworksCount(subscriptionId, stampId);
            if (tenantNetworksCount == 0) //No Tenant networks present
            {
                return result;
            }

            // Allowed networks are the subscription's base MaximumNetwork plus the total network
            // quota of all its add-ons, minus this add-on's MaximumNetwork. For example, with a
            // base of 2, add-ons totalling 3 and this add-on giving 1, 4 networks are allowed, so
            // 5 tenant networks fail and 4 pass.
            int subAddOnQuota = AddOnQuotaValidator.GetSubscriptionAddOnQuota(subAddOns.ToList());
            int allowedTenantNetworks = subActionQuota.MaximumNetwork.TryParseInt(0) + subAddOnQuota -
                                        addOnActionQuota.MaximumNetwork.TryParseInt();

            if (tenantNetworksCount > allowedTenantNetworks)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        ///     Validates the quota set to the addOn against the attached vlan networks.
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <param name="subAddOns"></param>
        /// <param name="addOnId"></param>
        /// <param name="subscriptionCloudQuota"></param>
        /// <param name="addOnNetwork"></param>
        /// <param name="dbFactory"></param>
        /// <returns></returns>
        internal static bool IsAdminSpfNetworkQuotaValid(
            string subscriptionId,
            IList<PlanAddOn> subAddOns,
            string addOnId,
            SystemCenterQuotaSettings subscriptionCloudQuota,
            SystemCenterQuotaSettings addOnNetwork,
            ISelbeLixBillingRepositoryFactory dbFactory
           )
        {
            // An add-on without a Networks or SingleNetwork section has no VLANs to check.
            if (addOnNetwork == null || (addOnNetwork.Networks == null && addOnNetwork.SingleNetwork == null))
            {
                return true;
            }

            var valid = true;

            //Do not validate Networks when
                //We are deleting duplicate addOn.
                //Multiple instances of Network Addons are present.
            if (subAddOns.ToList().Count(a => a.Id == addOnId) > 1)
            {
                return true;
            }

            List<string> customNetworkIds = new List<string>();
            var spfClient = new SpfVmHelper(GetSpfServerSettings(dbFactory));

            // Networks is filled when ConvertToSystemCenterQuotaSettings found an array. Otherwise
            // the single VLAN was renamed into SingleNetwork.
            if (addOnNetwork.Networks != null)
            {
                // Multiple VLANS
                customNetworkIds = addOnNetwork.Networks.Network.Select(x => x.Id).ToList();
            }
            else
            {
                // Single VLAN
                customNetworkIds.Add(addOnNetwork.SingleNetwork.Network.Id);
            }

            string stampId = subscriptionCloudQuota.Clouds.Cloud.StampId;
            // Counts how many of the add-on's VLAN ids are attached as admin networks for this
            // subscription on the stamp. Any count above zero blocks deletion.
            int vLanNetworksTobeDeleted = spfClient.GetAdminNetworksCount(subscriptionId, stampId, customNetworkIds.ToList());

            if (vLanNetworksTobeDeleted > 0) //Addon can not be deleted due to networks being attached
            {
                valid = false;
            }
            return valid;
        }

        /// <summary>
        /// The repository is disposed when the using block ends. ToList materializes the app
        /// settings before that happens, so SettingsReader never reads from a closed repository.
        /// </summary>
        internal static SpfServerSettings GetSpfServerSettings(ISelbeLixBillingRepositoryFactory dbFactory)
        {
            // Get Storage Urls
            using (var db = dbFactory.Create())
            {
                return new SpfServerSettings(new Billing.WAP.Settings.SettingsReader(db.GetAppSettings().ToList()));
            }
        }
    }
}
