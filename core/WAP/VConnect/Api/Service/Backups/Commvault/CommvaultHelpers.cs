/*
 * Static helpers that talk to a Commvault web console through a CommvaultClient built from the
 * URL, user name and password in the connection data. One path turns the configured storage policy
 * into a single display label: list policies, match by name, fetch its properties, then format the
 * first copy's retention rules. The usage path lists pseudo clients, keeps the client types
 * enabled in the connection, lists each client's subclients, and keeps those whose
 * underscore-split name has a selected resource group in the middle. For each kept subclient it
 * then reads the details and sums the on-disk media size of its backup jobs. The synchronous
 * methods block on Task.Run(...).Result, while the usage path awaits every call in sequence.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
using SelbeLix.WAP.VConnect.Api.Service.Backups;
using SelbeLix.WAP.VConnect.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault;
using SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses;

namespace SelbeLix.WAP.VConnect.Api.Service.Backups.Commvault
{
    using SelbeLix.WAP.VConnect.Platforms.Commvault;
    using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using SelbeLix.WAP.VConnect.DataContracts.Commvault;
    using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;

    internal class CommvaultHelpers
    {
        /// <summary>
        /// Blocks until the schedule properties arrive, then returns one string id per task
        /// association, in order and with duplicates kept.
        /// </summary>
        internal static List<string> GetSubClientIds(
            CommvaultClient commvaultClient,
            string policyId)
        {
            var getPolicyResponse = 
                Task.Run(
                    () => commvaultClient.GetScheduleProperties(policyId)).Result;
            var response = 
                getPolicyResponse.TaskInfo.Associations;

            return response.Select(x => x.SubclientId.ToString()).ToList();
        }

        /// <summary>
        /// Only builds the client from the connection's credentials; no request is sent until a
        /// client method is called.
        /// </summary>
        internal static CommvaultClient GetCommvaultClient(IConnectionData connectionData)
        {
            CommvaultConnection connection =
                new CommvaultConnection(connectionData);

            return new CommvaultClient(connection.WebConsoleUrl, connection.UserName, connection.Password);
        }

        internal static List<HyperVVirtualMachine> GetSelectedVMs(
            string subscriptionId,
            IEnumerable<string> selectedVMs,
            SpfVmCloudConnection connection)
        {
            // The service is created as non-admin, and the list is filtered to the VM names passed
            // in for the subscription.
            var service = new HyperVVirtualMachinesService(isAdmin: false);
            var vmList = service.GetVMsForSubscription(subscriptionId, selectedVMs, connection);
            // A null or empty result becomes an error, so a returned list always holds at least
            // one VM.
            if (vmList == null || vmList.Count == 0)
            {
                throw new SelbeLixOpError("No virtual machine found in selected resource group!");
            }

            return vmList;
        }

        /// <summary>
        /// The format call yields the one-character string "_", so every underscore is removed,
        /// e.g. "Gold_Daily" becomes "GoldDaily".
        /// </summary>
        internal static string GetBackupScheduleName(string fullPolicyName) =>
            fullPolicyName.Replace(string.Format("{0}", '_'), string.Empty);

        /// <summary>
        /// Keeps the text before the last underscore, e.g. "Gold_Daily_1" gives "Gold_Daily";
        /// without any underscore LastIndexOf returns -1 and Substring throws.
        /// </summary>
        internal static string GetBackupSetName(string fullPolicyName) =>
            fullPolicyName.Substring(0, fullPolicyName.LastIndexOf(string.Format("{0}", '_'), System.StringComparison.Ordinal));

        internal static System.DateTime ConvertUnixTimeToUTCTime(long unixTimeStamp)
        {
            System.DateTime dateTime = new System.DateTime(
                year : 1970,
                month : 1,
                day : 1,
                hour : 0,
                minute : 0,
                second : 0,
                kind : System.DateTimeKind.Utc
            );

            // Seconds are counted from the UTC epoch, e.g. 86400 gives exactly one day after it,
            // and negative values go before it.
            return dateTime.AddSeconds(unixTimeStamp);
        }

        internal static List<ApiClient.DataContracts.Backups.KeyValuePair> GetCommvaultStoragePolicies(IConnectionData connectionData)
        {
            // This reads the connection through CommvaultConnectionIn, which carries the
            // StoragePolicyName used for matching below.
            var connection = new CommvaultConnectionIn(connectionData);
            var commvaultClient = new CommvaultClient(connection.WebConsoleUrl, connection.UserName, connection.Password);

            var listPoliciesResponse =
                Task.Run(() => commvaultClient.GetStoragePolicy()).Result;
            if (listPoliciesResponse.Policies == null)
            {
                throw new SelbeLixOpError("No Backup Set found");
            }

            // The == comparison is ordinal and case-sensitive, and only the first policy with that
            // name is used.
            var selectedPolicy = listPoliciesResponse.Policies.FirstOrDefault(x => x.StoragePolicyName == connection.StoragePolicyName);
            if (selectedPolicy == null)
            {
                throw new SelbeLixOpError("Invalid Backup Set Id in configuration.");
            }
            var policyId = selectedPolicy.StoragePolicyId.ToString();

            // The numeric policy id found above is sent as a string to fetch the properties.
            var listPolicyPropertiesResponse =
                Task.Run(() => commvaultClient.GetStoragePolicyProperties(policyId)).Result;
            if (listPolicyPropertiesResponse.Copy == null)
            {
                throw new SelbeLixOpError(
                    $"Policy storage content is null for the selected {connection.StoragePolicyId} policy!");
            }

            // Only the first storage copy's retention rules feed the label.
            var crRules = listPolicyPropertiesResponse.Copy[0].RetentionRules;
            var storagePolicyName = listPolicyPropertiesResponse.StoragePolicy.StoragePolicyName;

            var pluralizeStoragePolicyName = PluralizeStoragePolicy(
                storagePolicyName,
                crRules.BackupDays,
                crRules.BackupCycles);

            // The label serves as both key and value, and the returned list always has exactly one
            // entry.
            var policy = new ApiClient.DataContracts.Backups.KeyValuePair(
                pluralizeStoragePolicyName,
                pluralizeStoragePolicyName);

            return new List<ApiClient.DataContracts.Backups.KeyValuePair>() { policy };
        }

        internal static string PluralizeStoragePolicy(string storagePolicyName, int backupCopyDays, int backupCycles)
        {
            //RetentionCriteria: "30 Days and 0 Cycles".
            var dayx = backupCopyDays <= 1 ? "Day" : "Days";
            // A count of 1, 0 or less takes the singular, e.g. "Gold", 1 day, 3 cycles gives
            // "Gold: 1 Day and 3 Cycles".
            var cyclex = backupCycles <= 1 ? "Cycle" : "Cycles";
            return $"{storagePolicyName}: {backupCopyDays} {dayx} and {backupCycles} {cyclex}";
        }

        internal static async Task<List<CommvaultBackupUsageDetails>> GetCommvaultBackupUsagesAsync(IConnectionData connectionData, CommvaultClient commvaultClient, List<string> resourceGroupNames)
        {

            var commvaultConnection = new CommvaultConnection(connectionData);
            CommvaultListClientResponse listClientResponse = null;
            try
            {
                // A failure while listing pseudo clients is logged and rethrown as
                // SelbeLixOpError, which stops the whole usage run, unlike failures per subclient.
                listClientResponse = await commvaultClient.GetPseudoClientsAsync();
            }
            catch (System.Exception ex)
            {
                var message = $"Error occurred while executing GetPseudoClients: {ex.Message}";
                EventLogLogger.LogError(message);
                throw new SelbeLixOpError(message);
            }

            var backupMachines = new List<VSPseudoClientsList>();

            if (commvaultConnection.IsVMwareBackupsEnabled == true)
            {
                // The client type is compared with ordinal, case-sensitive equality.
                var vmWareBackupEnabledMachines = listClientResponse.VSPseudoClientsList.Where(x =>
                        string.Equals(x.Client.ClientEntity.ClientType, "VMWAREPSEUDOCLIENT"))
                    .ToList();
                backupMachines.AddRange(vmWareBackupEnabledMachines);
            }

            // Either the Hyper-V flag or the VM cloud flag selects virtual-server pseudo clients;
            // since the two filters match different types, no client is added twice.
            if (commvaultConnection.IsHyperVBackupsEnabled == true
                || commvaultConnection.IsVMCloudBackupsEnabled == true)
            {
                var hyperVmBackedupMachines = listClientResponse.VSPseudoClientsList.Where(x =>
                        string.Equals(x.Client.ClientEntity.ClientType, "VIRTUALSERVERPSEUDOCLIENT"))
                    .ToList();
                backupMachines.AddRange(hyperVmBackedupMachines);
            }

            return await GetCommvaultBackupUsages(
                commvaultClient,
                backupMachines,
                resourceGroupNames);
        }

        /// <summary>
        /// Calls run one after another: one subclient listing per client, then detail and job
        /// requests per subclient that passes the name filter.
        /// </summary>
        private static async Task<List<CommvaultBackupUsageDetails>> GetCommvaultBackupUsages(CommvaultClient commvaultClient, List<VSPseudoClientsList> vsPseudoClientsList, List<string> resourceGroupNames)
        {
            var commvaultTempBackupUsageDetailsList = new List<CommvaultBackupUsageDetails>();

            foreach (var vsPseudoClientsItem in vsPseudoClientsList)
            {
                string clientId = vsPseudoClientsItem.Client.ClientId.ToString();

                var listSubClientsResponse =
                    await commvaultClient.ListSubClientAsync(clientId);

                foreach (CommvaultSubClientProperties subClientPropertiesListItem in listSubClientsResponse.SubClientProperties)
                {
                    // Include only backup resources from virtual machines within the selected resource group, excluding additional resources such as 'Folders' or 'Disks-{GUID}'.
                    if (!IsSubClientAutoCreated(subClientPropertiesListItem.SubClientEntity.SubClientName, resourceGroupNames))
                    {
                        // Subclients whose names fail the pattern are skipped without any request
                        // for their details.
                        continue;
                    }

                    var commvaultBackupUsageDetails = await GetCommvaultBackupUsage(
                        commvaultClient,
                        subClientPropertiesListItem.SubClientEntity.SubClientId);

                    // A null result comes from a missing id or a failed detail fetch, and such
                    // subclients are left out of the list.
                    if (commvaultBackupUsageDetails != null)
                    {
                        commvaultTempBackupUsageDetailsList.Add(commvaultBackupUsageDetails);
                    }
                }
            }

            return commvaultTempBackupUsageDetailsList;
        }

        /// <summary>
        /// Determine if the subclient is auto created from VM provisioning
        /// </summary>
        /// <param name="resourceName">Resource name.</param>
        /// <param name="resourceGroupNames">Resource Group Names.</param>
        /// <returns>boolean value.</returns>
        private static bool IsSubClientAutoCreated(string resourceName, List<string> resourceGroupNames)
        {
            if (string.IsNullOrEmpty(resourceName))
            {
                return false;
            }

            // Names without an underscore are rejected here before the split.
            if (!resourceName.Contains(string.Format("{0}", '_')))
            {
                return false;
            }
            // For example, "vm01_rgA_disk" splits into "vm01", "rgA" and "disk".
            var nameArray = resourceName.Split(new[] { string.Format("{0}", '_') }, System.StringSplitOptions.None).ToArray();
            // Exactly three parts are required, so "a_b" or "a_b_c_d" fail; the middle part must
            // be in the list, matched case-sensitively.
            if (nameArray != null && nameArray.Length == 3 && resourceGroupNames.Contains(nameArray[1]))
            {
                return true;
            }

            return false;
        }

        private static async Task<CommvaultBackupUsageDetails> GetCommvaultBackupUsage(
            CommvaultClient commvaultClient,
            int? subClientId)
        {
            // A missing id produces no entry instead of a request.
            if (!subClientId.HasValue)
            {
                return null;
            }

            CommvaultGetSubClientResponse commvaultGetSubClientResponse = null;
            try
            {
                commvaultGetSubClientResponse = 
                    await commvaultClient.GetSubClientAsync(subClientId.ToString());
            }
            catch (System.Exception ex)
            {
                // The error is logged and null is returned, so the caller skips this subclient and
                // continues.
                EventLogLogger.LogError($"Error occurred during 'GetBackupSize' : {ex.Message}");
                return null;
            }

            // Only the first properties entry of the response is used.
            CommvaultSubClientProperties subClientProperties = commvaultGetSubClientResponse.SubClientProperties.First();
            CommvaultEntity subClientEntity = subClientProperties.SubClientEntity;
            SubClientStorageDevice subclientStorageDevice = subClientProperties.CommonProperties.StorageDevice;
            // Owners are joined with semicolons, e.g. "ownerA" and "ownerB" become
            // "ownerA;ownerB".
            string clientOwnerList = string.Join(";", subClientProperties.CommonProperties.Security.ClientOwners.ToArray());

            // The job lookup uses the client and subclient ids from the fetched entity, not the id
            // passed in.
            var totalBackupSize = await GetCommvaultBackupJobSizeFromBackupJobsAsync(
                    commvaultClient,
                    subClientEntity.ClientId.ToString(),
                    subClientEntity.SubClientId.ToString());

            var commvaultBackupUsageDetails = new CommvaultBackupUsageDetails()
            {
                SubclientName = subClientEntity.SubClientName,
                SubclientId = subClientEntity.SubClientId.ToString(),
                ApplicationId = subClientEntity.ApplicationId.ToString(),
                ClientName = subClientEntity.ClientName,
                InstanceName = subClientEntity.InstanceName,
                StoragePolicyName = subclientStorageDevice.PerformanceMode.PerfSPName,
                ClientOwners = clientOwnerList,
                TotalBackupSize = totalBackupSize
            };

            return commvaultBackupUsageDetails;
        }

        private static async Task<long> GetCommvaultBackupJobSizeFromBackupJobsAsync(CommvaultClient client, string clientId, string subClientId)
        {
            CommvaultListBackupJobResponse listBackupJobResponse = null;
            try
            {
                listBackupJobResponse = await client.GetBackupJobsForSubClientAsync(clientId, subClientId);

            }
            catch (System.Exception ex)
            {
                EventLogLogger.LogError($"Error Occurred when executing 'GetJob' for subClientId: {subClientId} : {ex.Message}");
                // A failed job listing is logged and counted as size 0, so the usage entry is
                // still produced.
                return 0;
            }

            long subClientSize = 0;
            foreach (var item in listBackupJobResponse.Jobs)
            {
                // Sizes are summed over every job returned, e.g. jobs of 100 and 250 give 350, in
                // whatever unit the console reports.
                subClientSize += item.JobSummary.SizeOfMediaOnDisk;
            }

            return subClientSize;
        }
    }
}
