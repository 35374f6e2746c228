/*
 * Synchronizes one subscription's virtual machines from a vSphere connection. It builds a client
 * from the connection data and the subscription's placement settings, and collects VM references
 * from the subscription's folder and resource pool. It then loads their VM details, keeps the VMs
 * whose parent resource pool is in the configured cluster, and hands them to
 * VMConnectionSyncProcessor. Failures inside the sync are added as "Alert" entries to the caller's
 * operationLogs list and written to the event log instead of propagating.
 */
using SimpleClient;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Api.Tasks.Sync
{
    internal class VSphereConnectionSyncProcessor
    {
        public static void SyncForSubscription(IVConnectRepositoryFactory vc, SubscriptionData subscriptionData,
                                                         PlatformConnectionData platformConnectionData,
                                                         List<OperationLogData> operationLogs,
                                                         IVConnectRepository vConnectRepository)
        {
            // Holds the VM count returned by the VM sync step. It stays 0 when the details load
            // fails, the cluster pool lookup fails, or an exception is caught, so the completion
            // message then reports 0.
            int c = 0;
            VSphereConnectionInfo vSphereConnectionInfo = new VSphereConnectionInfo((IConnectionData)platformConnectionData);

            EventLogLogger.LogInfo("SubscriptionId : {0}, Excecuting VSphere SyncService for Connection '{1}' with Id : '{2}'",
                                   subscriptionData.SubscriptionId, vSphereConnectionInfo.ConnectionName, vSphereConnectionInfo.ConnectionId);

            try
            {
                VSphereClient vSphereClient = new VSphereClient(vSphereConnectionInfo.HostServerUrl, vSphereConnectionInfo.UserName, vSphereConnectionInfo.Password,
                                                                vSphereConnectionInfo.IsNotDisableSSO, vSphereConnectionInfo.IsNotIgnoreCert,
                                                                vSphereConnectionInfo.Datacenter, vSphereConnectionInfo.Cluster, null,
                                                                subscriptionData.ResourcePoolName, subscriptionData.FolderName, subscriptionData.RootFolderPathForVMFolders);
                // This one flag is passed to reference collection, detail loading and the VM sync,
                // so all three steps use the same folder scope.
                bool isSyncingVMOnSubFolder = vConnectRepository.IsSyncVMsOnSubFolder();

                List<VMMorsInfo> vmMorsInfoList = GetVMMorsInfoList(vSphereClient, subscriptionData, isSyncingVMOnSubFolder);
                // Returning here skips the completion log entry below.
                if (vmMorsInfoList == null || vmMorsInfoList.Count == 0)
                    return;
                // The success of this lookup is checked only after the VM details have loaded.
                SimpleClient.Providers.VSphereClientResult result = vSphereClient.GetRpsOfCluster(vSphereConnectionInfo.Datacenter, vSphereConnectionInfo.Cluster);
                List<string> rpIds = result.GetResult<List<string>>();
                
                SimpleClient.Providers.VSphereClientResult result1 = vSphereClient.GetVMInfosWithMORs(vmMorsInfoList, true, isSyncingVMOnSubFolder);
                List<VMInfo> vSphereVMInfoLst = new List<VMInfo>();
                // A failed detail load records an Alert entry and skips the VM sync. Execution
                // still reaches the completion log.
                if (!result1.IsSuccess)
                {
                    AddErrorInOperationLog(subscriptionData, vSphereConnectionInfo, operationLogs, result1.Message);
                }
                else
                {
                    List<VMInfo> vmLst = result1.GetResult<List<VMInfo>>();
                    VMConnectionSyncProcessor vmSyncProcessor = new VMConnectionSyncProcessor(platformConnectionData, subscriptionData, operationLogs, vConnectRepository);
                    // If the cluster's pool list could not be loaded, no VM is synced and only the
                    // event log records the error. Nothing is added to operationLogs.
                    if (!result.IsSuccess)
                    {
                        EventLogLogger.LogError("Error loading VMssGetRPMorsUnderCluster {0}", vSphereConnectionInfo.Cluster);
                    }
                    else
                    {
                        // Get VMs based on filter and parent RP found under cluster
                        foreach (var vmInfo in vmLst)
                        {
                            // Example: with rpIds ["resgroup-1", "resgroup-2"], a VM whose
                            // ParentResourcePoolId is "resgroup-9" is dropped even if it was found
                            // in the subscription's folder.
                            if (rpIds.Contains(vmInfo.ParentResourcePoolId))
                                vSphereVMInfoLst.Add(vmInfo);
                        }
                        c = vmSyncProcessor.SyncForSubscription(vSphereVMInfoLst, isSyncingVMOnSubFolder);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from creating the client, the remote calls or the VM sync are turned
                // into one Alert entry, and the completion log still runs.
                AddErrorInOperationLog(subscriptionData, vSphereConnectionInfo, operationLogs, ex.Message);
            }

            EventLogLogger.LogInfo(string.Format("SubscriptionId : {0}, Completed VSphere SyncService for Connection '{1}' with Id : '{2}' and total VM's : {3}",
                                   subscriptionData.SubscriptionId, vSphereConnectionInfo.ConnectionName, vSphereConnectionInfo.ConnectionId, c));
        }

        /// <summary>
        /// Writes the error to the event log and appends one Alert entry to the shared list.
        /// ResourceName holds the subscription id, and ResourceId falls back to FolderName only
        /// when ResourcePoolName is null, not when it is empty.
        /// </summary>
        private static void AddErrorInOperationLog(SubscriptionData subscriptionData, 
            VSphereConnectionInfo vSphereConnectionInfo, List<OperationLogData> operationLogs, string message)
        {
            OperationLogData operationLog = new OperationLogData()
            {

                LogLevel = "Alert",
                OpMessage = message,
                OpTime = DateTime.UtcNow,
                ResourceType = "VC Server",
                ResourceName = subscriptionData.SubscriptionId,
                ServerName = vSphereConnectionInfo.ConnectionName,
                SubscriptionId = subscriptionData.SubscriptionId,
                Timestamp = DateTime.UtcNow,
                UserId = subscriptionData.AdminId,
                ResourceId = subscriptionData.ResourcePoolName ?? subscriptionData.FolderName
            };

            EventLogLogger.LogError("SubscriptionId : {0}, Error in Excecuting VSphere SyncService for Connection '{1}' with Id : '{2}', Message : {3}",
                                   subscriptionData.SubscriptionId, vSphereConnectionInfo.ConnectionName, vSphereConnectionInfo.ConnectionId, message);

            operationLogs.Add(operationLog);
        }

        /// <summary>
        /// The first element is always the folder group, even when it has no references. A second
        /// element is added only for VMs reached through the resource pool but not through the
        /// folder. Example: folder [vm-1, vm-2] and pool [vm-2, vm-3] give a second group [vm-3].
        /// </summary>
        public static List<VMMorsInfo> GetVMMorsInfoList(VSphereClient vSphereClient, SubscriptionData subscriptionData, bool isSyncingVMOnSubFolder)
        {
            List<VMMorsInfo> vmMorsInfoList = new List<VMMorsInfo>();
            ArrayList vmMorsByFolder = vSphereClient.GetVMMorsByFolder(isSyncingVMOnSubFolder).GetResult<ArrayList>();
            if (vmMorsByFolder == null)
                vmMorsByFolder = new ArrayList();
            vmMorsInfoList.Add(new VMMorsInfo()
            {
                VMMors = VSphereClient.GetMors(vmMorsByFolder).ToList(),
                ParentFolderName = subscriptionData.FolderName
            });

            ArrayList vmMorsByRP = vSphereClient.GetVMMorsByResourcePool().GetResult<ArrayList>();
            // A null pool result leaves only the folder group.
            if (vmMorsByRP == null) return vmMorsInfoList;
            // Except also drops repeated pool references, so each reference appears once in the
            // second group.
            List<string> vmsByRPOnlyNotInFolder = VSphereClient.GetMors(vmMorsByRP).Except(vmMorsInfoList[0].VMMors).ToList();
            if (vmsByRPOnlyNotInFolder.Count != 0)
                vmMorsInfoList.Add(new VMMorsInfo()
                {
                    VMMors = vmsByRPOnlyNotInFolder.ToList(),
                    ParentResourcePoolName = subscriptionData.ResourcePoolName
                });

            return vmMorsInfoList;
        }

        /// <summary>
        /// Converts a list of managed object references into their Value strings, keeping order and
        /// duplicates. A null list gives an empty list, and an element of any other type makes the
        /// foreach cast throw InvalidCastException.
        /// </summary>
        public static IEnumerable<string> GetMors(ArrayList morReferencesList)
        {
            List<string> morlst = new List<string>();

            if (morReferencesList == null)
                return morlst;

            foreach (Vim25Api.ManagedObjectReference mor in morReferencesList)
            {
                morlst.Add(mor.Value);
            }
            return morlst;
        }
    }
}
