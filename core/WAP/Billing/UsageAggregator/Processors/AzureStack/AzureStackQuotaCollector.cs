/*
 * Collects hourly Azure Stack quota figures for every active subscription and stores them as
 * hourly records. DoProcessing checks the enabled setting, a license check and the stored
 * last-processed time, then GetAzureStackQuotasAsync walks the subscriptions and calls four
 * per-provider methods in a fixed order. Each of those builds a tenant ARM URL, fetches JSON
 * through GetResponseAsync (which asks for a new bearer token on every request), deserializes it
 * and passes a quota payload to AddAureStackQuota. AddAureStackQuota writes one row per quota
 * value inside its own transaction. Managed disk and snapshot consumption is not read from a
 * usages endpoint but summed from the disks and snapshots of every resource group.
 */
using System;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using SelbeLix.WAP.Billing.Common;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Lanvitor;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;
using System.Collections.Generic;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
using SelbeLix.WAP.Billing.Persistence.Sql.Data.Quota;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors.AzureStack
{
    /// <summary>
    /// Class to collect quota data for Azure Stack
    /// </summary>
    internal sealed class AzureStackQuotaCollector : AggregatorBase
    {
        public static readonly string LogSourceName = "AzureStackQuotaCollector";

        /// <summary>
        /// Provider namespace used in request URLs and stored as ServiceProvider on each record;
        /// the compute one serves both the usages request and the disk and snapshot quota request.
        /// </summary>
        public static readonly string ComputeServiceProviderName = "Microsoft.Compute";

        public static readonly string NetworkServiceProviderName = "Microsoft.Network";

        public static readonly string StorageServiceProviderName = "Microsoft.Storage";

        readonly AzureStackUsageRecordProcessorSettings _settings;

        readonly CoreSettings _coreSettings;

        readonly string _tenantId;

        readonly string _applicationId;

        readonly string _tenantAuthorityUrl;

        readonly string _certificateThumbprint;

        readonly string _tokenRequestResourceUrl;

        readonly string _tenantArmEndpoint;

        readonly string _location;

        readonly bool _isAdfs;

        /// <summary>
        /// Key under which the state manager keeps this collector's last processed time;
        /// typeof(...).Name yields the bare class name, so the key follows the class name.
        /// </summary>
        public static string StateName
        {
            get { return typeof(AzureStackQuotaCollector).Name; }
        }

        /// <summary>
        /// Initializes an instance of the <see cref="AzureStackQuotaCollector"/> class
        /// </summary>
        /// <param name="settings">AzureStackUsageRecordProcessor settings</param>
        /// <param name="coreSettings">Billing core settings</param>
        /// <param name="instanceIdentifier">instance identifier</param>
        /// <param name="stateManager">state manager</param>
        /// <param name="agentManager">agent manager</param>
        /// <param name="repoFactory">db factory</param>
        public AzureStackQuotaCollector(AzureStackUsageRecordProcessorSettings settings,
                                         CoreSettings coreSettings,
                                         string instanceIdentifier,
                                         IStateManager stateManager,
                                         IAgentManager agentManager, 
                                         ISelbeLixBillingRepositoryFactory repoFactory)
            : base(settings, instanceIdentifier, stateManager, agentManager, repoFactory)
        {
            _settings = settings;

            _coreSettings = coreSettings;

            _tenantId = settings.TenantId;

            _applicationId = settings.ApplicationId;

            _tenantAuthorityUrl = settings.AzureStackAuthorityEndpointUrl;

            _certificateThumbprint = settings.CertificateThumbprint;

            //Replace adminarmendpoint with arm endpoint of tenant
            _tokenRequestResourceUrl = settings.AzureStackTokenRequestResourceUrl.Replace("adminmanagement", "management");

            _isAdfs = settings.IsADFS.TryParseBool(false);

            //Replace adminarmendpoint with arm endpoint of tenant
            _tenantArmEndpoint = settings.AzureStackAdminArmEndpointUrl.Replace("adminmanagement", "management");

            _location = _tenantArmEndpoint.Split('.')[1];
        }

        /// <summary>
        /// Always completes with false; the only work is the quota collection, run at most once per
        /// hourly window.
        /// </summary>
        internal override async Task<bool> DoProcessing()
        {
            // bool.Parse accepts only "true" or "false" (case-insensitive, surrounding whitespace
            // ignored); any other value throws FormatException and null throws
            // ArgumentNullException, so the setting must hold one of those two words.
            if (!bool.Parse(_settings.Enabled))
            {
                Log.WriteInfo(LogSourceName, "AzureStackQuotaCollector: Disabled in settings file.");
                return await Task.FromResult(false);
            }

            if (!LicenseHelper.IsAzureStackQuotaCollectorFeatureEnabled(_coreSettings))
            {
                Log.WriteError(LogSourceName,"AzureStackQuotaCollector License is not enabled. Please contact support@vendor.example to enable this feature");
                return await Task.FromResult(false);
            }

            Log.WriteInfo(LogSourceName, "AzureStackQuotaCollector: Started processing");
            var currentTime = DateTime.UtcNow;

            // Runs only when an hour has passed since the stored time: with LastProcessedTime
            // 10:00, a run at 10:45 compares 11:00 < 10:45 and skips, while a run at 11:05
            // collects.
            if (stateManager.GetState(StateName).LastProcessedTime.AddHours(1) < currentTime)
            {
                //Collect Quota data
                await GetAzureStackQuotasAsync(currentTime);
                // The state is updated only after every subscription has been handled, so an
                // exception from the collection leaves the old time in place and the next run
                // tries again. Rows already committed by AddAureStackQuota for earlier
                // subscriptions are not rolled back.
                stateManager.UpdateState(StateName, currentTime.GetDateTimeAtThisHour());
            }

            return await Task.FromResult(false);
        }

        private async Task GetAzureStackQuotasAsync(DateTime currentTime)
        {
            // Every record written in this run shares the same start and end, one hour apart.
            var startTime = currentTime.GetDateTimeAtThisHour();
            var endTime = startTime.AddHours(1);

            // This repository only reads the subscription list; each write in AddAureStackQuota
            // opens its own repository and transaction.
            using (var repo = RepoFactory.Create())
            {
                var allActiveSubscriptions = repo.GetActiveSubscriptionsList();

                foreach (var subscription in allActiveSubscriptions)
                {
                    // Each of the four provider calls below is blocked on with Wait, so requests
                    // for one subscription run one after another and subscriptions are handled in
                    // turn. A failed provider request only skips that provider's rows; the
                    // remaining providers still run.
                    var subscriptionId = subscription.SubscriptionId;
                    // The subscription's AdminId is what gets stored as UserId on each quota row.
                    var userId = subscription.AdminId;

                    //Get compute quota for subscription
                    GetComputeQuotaForSubscriptionAsync(subscriptionId, userId, startTime, endTime).Wait();

                    //Get managed disk and snapshot quota for subscriptions
                    GetManagedDiskAndSnapshotQuotaForSubscriptionAsync(subscriptionId, userId, startTime, endTime).Wait();

                    //Get network quota for subscription
                    GetNetworkQuotaForSubscriptionAsync(subscriptionId, userId, startTime, endTime).Wait();

                    //Get storage quota for subscription
                    GetStorageQuotaForSubscriptionAsync(subscriptionId, userId, startTime, endTime).Wait();
                }
            }
        }

        private async Task GetComputeQuotaForSubscriptionAsync(string subscriptionId, string userId, DateTime startTime, DateTime endTime)
        {
            // Compute usages are scoped to the location taken from the tenant ARM endpoint.
            var requestUrl = $"{_tenantArmEndpoint}/subscriptions/{subscriptionId}/providers/{ComputeServiceProviderName}/locations/{_location}/Usages/?api-version=2017-03-30";

            var computeQuotaResult = GetQuotaAsync(requestUrl);
            computeQuotaResult.Wait();
            var computeQuotaPayLoad = computeQuotaResult.Result;
            // Null means GetResponseAsync failed or returned an empty body; nothing is stored for
            // this provider and subscription in that case.
            if (computeQuotaPayLoad == null)
            {
                //request was not successful
                return;
            }

            AddAureStackQuota(subscriptionId, userId, startTime, endTime, ComputeServiceProviderName, computeQuotaPayLoad);
        }

        private async Task GetNetworkQuotaForSubscriptionAsync(string subscriptionId, string userId, DateTime startTime, DateTime endTime)
        {
            var requestUrl = $"{_tenantArmEndpoint}/subscriptions/{subscriptionId}/providers/{NetworkServiceProviderName}/locations/{_location}/Usages/?api-version=2016-09-01";

            var networkQuotaResult = GetQuotaAsync(requestUrl);
            networkQuotaResult.Wait();
            var networkQuotaPayLoad = networkQuotaResult.Result;
            if (networkQuotaPayLoad == null)
            {
                //request was not successful
                return;
            }

            AddAureStackQuota(subscriptionId, userId, startTime, endTime, NetworkServiceProviderName, networkQuotaPayLoad);
        }

        private async Task GetStorageQuotaForSubscriptionAsync(string subscriptionId, string userId, DateTime startTime, DateTime endTime)
        {
            // Unlike the compute and network requests, the storage usages URL has no locations
            // segment.
            var requestUrl = $"{_tenantArmEndpoint}/subscriptions/{subscriptionId}/providers/{StorageServiceProviderName}/Usages/?api-version=2016-01-01";

            var storageQuotaResult = GetQuotaAsync(requestUrl);
            storageQuotaResult.Wait();
            var storageQuotaPayLoad = storageQuotaResult.Result;
            if (storageQuotaPayLoad == null)
            {
                //request was not successful
                return;
            }

            AddAureStackQuota(subscriptionId, userId, startTime, endTime, StorageServiceProviderName, storageQuotaPayLoad);
        }

        /// <summary>
        /// Builds a two-entry payload in GB whose limits come from the compute quota resource and
        /// whose current values are the summed sizes of all managed disks and snapshots. It is
        /// stored under the compute provider name, next to the compute usages rows.
        /// </summary>
        private async Task GetManagedDiskAndSnapshotQuotaForSubscriptionAsync(string subscriptionId, string userId, DateTime startTime, DateTime endTime)
        {
            //Get Managed disk and snapshots quota for subscription
            var requestUrl = $"{_tenantArmEndpoint}/subscriptions/{subscriptionId}/providers/{ComputeServiceProviderName}/locations/{_location}/quotas/?api-version=2017-03-30";

            // The quotas endpoint returns a JSON array and only its first element is used; an
            // empty body or an empty array yields null and nothing is stored.
            var computeQuotaResult = await GetComputeQuotaAsync(requestUrl);
            if (computeQuotaResult == null)
            {
                //request was not successful
                return;
            }

            var managedDiskandSnapshotQuotaPayLoad = computeQuotaResult.Properties;
            var diskTypesSizes = await GetManagedDiskAndSnapshotConsumptionForSubscriptionsAsync(subscriptionId);
            // Null here only when the resource group list could not be fetched, so no disk and
            // snapshot rows are written for this subscription.
            if (diskTypesSizes == null)
            {
                return;
            }

            var quotaPayload = new AzureStackQuotaPayLoad();
            // name.value becomes ResourceName and localizedValue the display name in
            // AddAureStackQuota, so these fixed strings identify the two rows.
            quotaPayload.value.Add(new AzureStackQuotaValue() { unit = "GB", limit = managedDiskandSnapshotQuotaPayLoad.MaxAllocationStandardManagedDisksAndSnapshots, currentValue = diskTypesSizes.StandardDiskOrSnapshotSizeGB, name= new AzureStackQuotaResourceName() { localizedValue= "Standard Managed Disks And Snapshots Size", value= "MaxAllocationStandardManagedDisksAndSnapshots" } });
            quotaPayload.value.Add(new AzureStackQuotaValue() { unit = "GB", limit = managedDiskandSnapshotQuotaPayLoad.MaxAllocationPremiumManagedDisksAndSnapshots, currentValue = diskTypesSizes.PremiumDiskOrSnapshotSizeGB, name= new AzureStackQuotaResourceName() { localizedValue= "Premium Managed Disks And Snapshots Size", value= "MaxAllocationPremiumManagedDisksAndSnapshots" } });
            AddAureStackQuota(subscriptionId, userId, startTime, endTime, ComputeServiceProviderName, quotaPayload);
        }

        private async Task<AzureStackDiskAndSnapshotSize> GetManagedDiskAndSnapshotConsumptionForSubscriptionsAsync(string azsTenantSubscriptionId)
        {
            // Running totals across every resource group of the subscription, passed by ref into
            // GetDiskOrSnapshotSize.
            decimal standardDiskSizeInGb = default(decimal), premiumDiskSizeInGb = default(decimal);

            var diskTypeSize = new AzureStackDiskAndSnapshotSize();
            var resourceGroups = await GetResourceGoupsForSubscriptionsAsync(azsTenantSubscriptionId);
            if (resourceGroups == null)
            {
                return null;
            }

            // For each group, disks are summed first and then snapshots. A failed fetch for one
            // list skips only that list, so the totals can cover fewer groups or items without any
            // signal to the caller.
            foreach (var rg in resourceGroups.value)
            {
                // Receives only the size of the last item processed; the totals do not depend on
                // it.
                decimal sizeInGb = default(decimal);

                var diskOrSnapshots = new List<AzureStackDiskAndSnapsotValue>();
                var managedDisks = await GetManagedDiskConsumptionForSusbcriptionAsync(azsTenantSubscriptionId, rg);
                if (managedDisks != null)
                {
                    diskOrSnapshots = managedDisks.value;
                    GetDiskOrSnapshotSize(ref standardDiskSizeInGb, ref premiumDiskSizeInGb, ref sizeInGb, diskOrSnapshots);
                }

                var snapshots = await GetSnapshotConsumptionForSusbcriptionAsync(azsTenantSubscriptionId, rg);
                if (snapshots != null)
                {
                    diskOrSnapshots = snapshots.value;
                    GetDiskOrSnapshotSize(ref standardDiskSizeInGb, ref premiumDiskSizeInGb, ref sizeInGb, diskOrSnapshots);
                }
            }

            diskTypeSize.StandardDiskOrSnapshotSizeGB = standardDiskSizeInGb;
            diskTypeSize.PremiumDiskOrSnapshotSizeGB = premiumDiskSizeInGb;
            return diskTypeSize;
        }

        private async Task<AzureStackResourceGroupPayload> GetResourceGoupsForSubscriptionsAsync(string subscriptionId)
        {
            // An empty or failed response returns null, which makes the whole disk and snapshot
            // quota skip this subscription.
            var requestUrl = _tenantArmEndpoint + "/subscriptions/" + subscriptionId + "/resourcegroups/?api-version=2018-02-01";

            var completeString = GetResponseAsync(requestUrl);
            completeString.Wait();
            var response = completeString.Result;

            if (response.IsNullOrEmpty())
            {
                return null;
            }

            var payload = JsonConvert.DeserializeObject<AzureStackResourceGroupPayload>(response);
            return payload;
        }

        private async Task<AzureStackDiskAndSnapshotPayload> GetManagedDiskConsumptionForSusbcriptionAsync(string subscriptionId, AzureStackResourceGroupValue rg)
        {
            // Lists managed disks in one resource group; the group name comes from the resource
            // group list response.
            string requestUrl = _tenantArmEndpoint + "/subscriptions/" + subscriptionId + "/resourcegroups/" + rg.name + "/providers/" + ComputeServiceProviderName + "/disks/?api-version=2017-03-30";

            var completeString = GetResponseAsync(requestUrl);
            completeString.Wait();
            var response = completeString.Result;

            if (response.IsNullOrEmpty())
            {
                //request was not successful
                return null;
            }

            var payLoad = JsonConvert.DeserializeObject<AzureStackDiskAndSnapshotPayload>(response);
            return payLoad;
        }

        private async Task<AzureStackDiskAndSnapshotPayload> GetSnapshotConsumptionForSusbcriptionAsync(string subscriptionId, AzureStackResourceGroupValue rg)
        {
            // Same shape as the disk request but for snapshots, so both lists deserialize into the
            // same payload type.
            var requestUrl = _tenantArmEndpoint + "/subscriptions/" + subscriptionId + "/resourcegroups/" + rg.name + "/providers/" + ComputeServiceProviderName + "/Snapshots/?api-version=2017-03-30";

            var completeString = GetResponseAsync(requestUrl);
            completeString.Wait();
            var response = completeString.Result;

            if (response.IsNullOrEmpty())
            {
                //request was not successful
                return null;
            }

            var payLoad = JsonConvert.DeserializeObject<AzureStackDiskAndSnapshotPayload>(response);
            return payLoad;
        }

        /// <summary>
        /// Adds each item's diskSizeGB to the standard total when sku.tier is exactly "Standard"
        /// (case-sensitive) and to the premium total for any other tier. Example: disks of 128
        /// Standard, 64 Premium and 32 Standard add 160 to standard and 64 to premium.
        /// </summary>
        private static void GetDiskOrSnapshotSize(ref decimal standardDiskSizeInGb, ref decimal premiumDiskSizeInGb, ref decimal sizeInGb, List<AzureStackDiskAndSnapsotValue> result)
        {
            foreach (var diskOrSnapshot in result)
            {
                sizeInGb = diskOrSnapshot.properties.diskSizeGB;
                if (diskOrSnapshot.sku.tier.Equals("Standard"))
                {
                    standardDiskSizeInGb += sizeInGb;
                }
                else
                {
                    premiumDiskSizeInGb += sizeInGb;
                }
            }
        }

        /// <summary>
        /// Opens a new repository and transaction per call and adds one hourly row per quota value.
        /// SaveChanges runs before Commit so the inserts are flushed inside the transaction. An
        /// empty value list still commits an empty transaction.
        /// </summary>
        private void AddAureStackQuota(string subscriptionId, string userId, DateTime startTime, DateTime endTime, string serviceProvider, AzureStackQuotaPayLoad quotaPayload)
        {
            using (var repo = RepoFactory.Create())
            using (var transaction = repo.BeginTransaction())
            {
                var azureStackQuotaRepository = new AzureStackQuotaRepository(repo);
                foreach (var quotaValue in quotaPayload.value)
                {
                    var resourceName = quotaValue.name.value;
                    var resourceDisplayName = quotaValue.name.localizedValue;

                    azureStackQuotaRepository.AddAzureStackQuotaHourlyData(new AzureStackQuotaHourlyData
                    {
                        SubscriptionId = subscriptionId,
                        UserId = userId,
                        ServiceProvider = serviceProvider,
                        ResourceName = resourceName,
                        ResourceDisplayName = resourceDisplayName.IsNullOrEmpty() ? resourceName : resourceDisplayName,
                        MaxQuota = quotaValue.limit,
                        ConsumedQuota = quotaValue.currentValue,
                        UnitDisplayName = quotaValue.unit,
                        StartTime = startTime,
                        EndTime = endTime
                    });
                }

                repo.SaveChanges();
                transaction.Commit();
            }
        }

        /// <summary>
        /// Shared by the compute, network and storage usages requests; returns null on a failed or
        /// empty response so callers can skip storing.
        /// </summary>
        private async Task<AzureStackQuotaPayLoad> GetQuotaAsync(string requestUrl)
        {
            var completeString = GetResponseAsync(requestUrl);
            completeString.Wait();
            var response = completeString.Result;

            if (response.IsNullOrEmpty())
            {
                //request was not successful
                return null;
            }

            var payLoad = JsonConvert.DeserializeObject<AzureStackQuotaPayLoad>(response);
            return payLoad;
        }

        private async Task<AzureStackComputeQuotaPayload> GetComputeQuotaAsync(string requestUrl)
        {
            var completeString = GetResponseAsync(requestUrl);
            completeString.Wait();
            var response = completeString.Result;

            if (response.IsNullOrEmpty())
            {
                //request was not successful
                return null;
            }

            // The quotas endpoint answers with an array, unlike the usages endpoints, which answer
            // with a single object.
            var payLoad = JsonConvert.DeserializeObject<AzureStackComputeQuotaPayload[]>(response);
            return payLoad.FirstOrDefault();
        }

        /// <summary>
        /// Sends a GET with a bearer token and returns the UTF-8 body. Any exception while sending
        /// or reading, including the WebException HttpWebRequest raises for non-success status
        /// codes, is logged and turned into null. Callers treat null and an empty body alike as
        /// failure.
        /// </summary>
        private async Task<string> GetResponseAsync(string requestUrl)
        {
            var request = (HttpWebRequest)WebRequest.Create(requestUrl);
            string completeString = string.Empty;

            // The token is fetched outside the try block, so a failure to obtain it propagates to
            // the caller instead of returning null.
            var accessToken = GetAzureStackAccessToken();
            request.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + accessToken);
            request.ContentType = "application/json";
            
            try
            {
                var response = (HttpWebResponse)await request.GetResponseAsync();
                StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                completeString = reader.ReadToEnd();
                response.Close();
                reader.Close();
            }
            catch (Exception e)
            {
                Log.WriteError(LogSourceName, "Error getting response. \n" + e.ToString());
                return null;
            }

            return completeString;
        }

        /// <summary>
        /// Creates and initializes a new AzureStackConnection from the constructor's settings on
        /// every call, so each HTTP request in a run asks GetToken for its own token.
        /// </summary>
        private string GetAzureStackAccessToken()
        {
            var azureStackConnection = new AzureStackConnection();

            azureStackConnection.Initialize(_tenantId, _applicationId,
                _tenantAuthorityUrl, _certificateThumbprint, _tokenRequestResourceUrl, _isAdfs);
            return azureStackConnection.GetToken();
        }
    }
}
