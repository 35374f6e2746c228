/*
 * Sends VMware backup work to Veeam or Commvault, depending on the type of a platform connection.
 * Update opens a repository context, reads the backup connection named in the input and hands the
 * schedule update to the matching platform class; any other type raises an error.
 * RemoveVMFromBackupSchedules reads the backup connection ids stored on the subscription's vCenter
 * connection. For each id it either runs a Veeam removal script and waits for it, or starts the
 * Commvault removal in the background without waiting. Veeam failures are logged and thrown, while
 * Commvault failures are only logged.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands;
using SelbeLix.WAP.VConnect.Api.Service.Backups.Commvault;
using SelbeLix.WAP.VConnect.Api.Service.Backups.Veeam;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses;
using SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.XmlRequests;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Platforms.Commvault;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;

namespace SelbeLix.WAP.VConnect.Api.Service.Backups
{
    public class VMwareBackupVMListUpdater
    {
        public void Update(IVConnectRepositoryFactory repositoryFactory, string subscriptionId, int connectionId, ConnectionTypeEnum connectionType, UpdateBackupScheduleIn input,
            string userName)
        {
            // The context is disposed when this block ends, so both platform calls must finish
            // their work with it inside the block.
            using(var context = repositoryFactory.Create())
            {
                // The platform is chosen by input.BackupConnectionId; connectionId and
                // connectionType describe the VMware side and are only passed through.
                var cp = context.GetPlatformConnection(input.BackupConnectionId);
                switch (cp.ConnectionType)
                {
                    case ConnectionTypeEnum.Veeam:
                        var veeam = new VeeamForVMwareBackups();
                        veeam.UpdateScheduleForVeeam(context, subscriptionId, connectionId, connectionType, input, cp, userName);
                        break;
                    case ConnectionTypeEnum.Commvault:
                        var commvault = new CommvaultForVMwareBackups();
                        commvault.UpdateScheduleForCommvault(repositoryFactory, cp, subscriptionId, connectionId, connectionType, input, userName, context);
                        break;
                    default: throw new SelbeLixOpError("Bad platform.");
                }
            }
        }



        public static void RemoveVMFromBackupSchedules(string subscriptionId, string vmId, string vmName, int connectionId,
            IVConnectOpsProviderRepository context)
        {
            var subConn = context.GetSubscriptionConnectionInfo(subscriptionId, connectionId,
                ConnectionTypeEnum.VCenter);

            // A subscription with no vCenter connection has nothing to remove, so the method
            // returns without error.
            if (subConn == null)
            {
                return;
            }

            var prop = subConn.GetCustomProperty(BackupConstants.BACKUP_CONNECTIONS_KEY_NAME);

            if (String.IsNullOrEmpty(prop))
            {
                return;
            }

            // The property holds a JSON array of ints; for example "[3,7]" makes the loop handle
            // connection 3 and then connection 7.
            var connIds = JsonConvert.DeserializeObject<List<int>>(prop);

            foreach (var connId in connIds)
            {
                var conn = context.GetPlatformConnections(t => t.ConnectionId == connId).FirstOrDefault();

                // Connection types other than Veeam and Commvault match no case and are skipped.
                switch (conn.ConnectionType)
                {
                    case ConnectionTypeEnum.Veeam:
                        var info = ServerInfoFactory.GetInstance((IVConnectRepository)context)
                            .GetVeeamServerInfo(connId);
                        var script = new RemoveVMFromBackupJobs(subscriptionId, vmId, vmName);
                        var task = new ScriptExecutionTask<ScriptResult>(script, info, null);
                        // This call blocks until the script finishes. A failed result goes to
                        // LogError, which throws and so ends the loop before any later connection
                        // ids are handled.
                        var result = task.QueueAndWaitForCompletion();
                        if (!result.IsSuccess)
                        {
                            LogError(vmName, result.Message);
                        }
                        break;
                    case ConnectionTypeEnum.Commvault:

                        var client = CommvaultHelpers.GetCommvaultClient(conn);
                        
                        var vsphereConn = new VSphereConnectionInfo(context.GetPlatformConnection(connectionId));

                        // Only the host part of the vCenter URL is kept, without scheme, port or
                        // path, because it is matched against Commvault client names below.
                        var hostName = new Uri(vsphereConn.HostServerUrl).Host;



                        // The task is not awaited, so this method returns before Commvault is
                        // updated, and errors from it never reach this caller.
                        Task.Run(() => RemoveVmFromCommvaultBackup(client, subscriptionId, vmName, hostName));
                        break;
                }
            }
        }

        /// <summary>
        /// Because the method is async void, callers cannot await it. Every exception is caught
        /// below and logged rather than thrown.
        /// </summary>
        public static async void RemoveVmFromCommvaultBackup(CommvaultClient commvaultClient, string subscriptionId, string vmName, string hostName)
        {
            try
            {
            var resp = await commvaultClient.GetCommvaultClientsAsync();


                if (resp.VsPseudoClientsList.Count != 0)
                {

                    // Client names are compared with the host name case-insensitively, and only
                    // the first matching client is used.
                    var filteredList = resp.VsPseudoClientsList.Where(t => t.Client.ClientName.ToUpper().Equals(hostName.ToUpper())).ToList();

                    if (filteredList.Any())
                    {
                        var subClientResp = await commvaultClient.ListSubClientAsync(filteredList[0].Client.ClientId.ToString());


                        if (subClientResp.SubClientProperties.Count != 0)
                        {


                            // Each subclient whose client name equals the subscription id,
                            // ignoring case, is processed in turn.
                            var subClients = subClientResp.SubClientProperties.Where(t => t.SubClientEntity.ClientName.ToUpper().Equals(subscriptionId.ToUpper())).ToList();

                            if (subClients.Any())
                            {
                                foreach (var subClient in subClients)
                                {
                                    var subClientId = subClient.SubClientEntity.SubClientId.ToString();

                                    var subClientResponse = await commvaultClient.GetSubClientAsync(subClientId);

                                    // Only the first property entry's content children are read.
                                    var children = subClientResponse.SubClientProperties[0].Content.Children;

                                    var vmToDelete =
                                        children.Where(t => t.DisplayName.ToUpper().Equals(vmName.ToUpper())).ToList();
                                    if (vmToDelete.Count != 0)
                                    {
                                        // The update replaces the subclient's whole content with
                                        // the children that remain. For example, children A, B and
                                        // C with B removed sends A and C. Each child's Id is set
                                        // to its display name.
                                        var test = children.Except(vmToDelete).ToList();

                                        var content = new CommvaultPutVMContent();

                                        foreach (var vm in test)
                                        {
                                            content.Children.Add(new SubChildren()
                                                {SubDisplayName = vm.DisplayName, Id = vm.DisplayName, SubType = "VM"});
                                        }

                                        var updateResponse = await commvaultClient.UpdateVmContent(content, subClientId);

                                        // An error code other than "0" throws. The catch below
                                        // logs it, and any subclients not yet handled are skipped.
                                        if (updateResponse.ErrorCode != "0")
                                        {
                                            throw new SelbeLixOpError(updateResponse.ErrorMesage);
                                        }


                                    }

                                }
                            }


                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EventLogLogger.LogError($"Unable to remove {vmName} from Selbelix backups: {ex.Message}");
            }
        }

        /// <summary>
        /// Writes the failure to the event log, then always throws it as a SelbeLixOpError so the
        /// caller sees it.
        /// </summary>
        public static void LogError(string vmName, string opMessage)
        {
            // The same message text is written to the event log and carried by the thrown error.
            string errorMessageForUser = $"Unable to remove {vmName} from Selbelix backups: {opMessage}";
            EventLogLogger.LogError(errorMessageForUser);
            throw new SelbeLixOpError(errorMessageForUser);
        }
    }
}
