/*
 * Lists the Azure VMs for one subscription and connection, turns each into a SimpleClient.VMInfo
 * whose memory and CPU come from a matching compute instance record, and hands the list to
 * VMConnectionSyncProcessor. The connection provider is built from the repository factory, while
 * the compute instance lookup and the sync processor both use repositoryOverride. The async
 * listing call is waited on so that the method stays synchronous. Start and completion are written
 * to the event log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleClient;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Common.VmRuntime;
using SelbeLix.WAP.VConnect.Platforms.Azure;
using System.Threading.Tasks;

namespace SelbeLix.WAP.VConnect.Api.Tasks.Sync
{
    internal class AzureConnectionSyncProcessor
    {
        #region Static Functions

        public static void SyncForSubscription(IVConnectRepositoryFactory p_repositoryFactory,
            SubscriptionData p_Subscription,
            PlatformConnectionData p_Connection,
            List<OperationLogData> p_OperationLog,
            IVConnectRepository repositoryOverride)
        {
            EventLogLogger.LogInfo("SubscriptionSyncService:: Started EXECUTED for Subsciption: {0} and Connection Name: {1} with Id: {2}", p_Subscription.SubscriptionId, p_Connection.ConnectionName, p_Connection.ConnectionId);

            // Use SDK to get VM info
            AzureConnectionProvider AzureProvider = AzureVmRuntimeDataFinder.GetAzureConnectionProvider(p_repositoryFactory, p_Connection);
            // Joins the subscription id and the connection's Name property, then strips every
            // space, so "abc" and "My Group" give "abcMyGroup".
            string resourceGroupName = (p_Subscription.SubscriptionId + " " + p_Connection.GetCustomProperty(CustomPropertyKeys.Name)).Replace(" ", string.Empty);
            // The value stored under the ApiVersion key is what gets passed as the storage account
            // name argument.
            string storageAccountNameKeyName = p_Connection.GetCustomProperty(CustomPropertyKeys.ApiVersion);
            // Task.Run with .Result blocks this thread until the listing finishes, and a failure
            // surfaces as an AggregateException thrown here.
            List<VMInfoOut> vmInfoOutList = Task.Run<List<VMInfoOut>>(async delegate
            {
                return await AzureProvider.ListAllVmresulItem(resourceGroupName: resourceGroupName, storageAccountName: storageAccountNameKeyName);
            }).Result;
            List<SimpleClient.VMInfo> vms = new List<SimpleClient.VMInfo>();
            foreach (VMInfoOut vmInfoOut in vmInfoOutList)
            {
                // The RoleSize property must be present on every VM, because the lookup below
                // matches it against compute instance names.
                string computeInstanceGroup = vmInfoOut.CustomProperties["RoleSize"];
                // Only compute instances in the VM hardware model group are considered, and
                // FirstOrDefault yields null when none matches.
                ComputeInstanceData computeInstanceData = repositoryOverride.ComputeInstances.FirstOrDefault((ComputeInstanceData i) => i.Name == computeInstanceGroup && i.ComputeInstanceGroup == "Microsoft.Azure.ComputeMgmt.VMHardwareModel");
                // A missing match is only logged, and the VM is still added with zero memory and
                // zero CPU.
                if (computeInstanceData == null)
                {
                    EventLogLogger.LogError(string.Format("AzureConnectionSyncProcessor::SyncForSubscription: No match found for VMName:{0} and roleSize:{1}", vmInfoOut.VMName, computeInstanceGroup));
                }
                // VMName is filled from Name, while the log line above reports the separate VMName
                // field.
                SimpleClient.VMInfo item = new SimpleClient.VMInfo
                {
                    UniqueId = vmInfoOut.UniqueId,
                    VMName = vmInfoOut.Name,
                    ConfigMemoryMB = (computeInstanceData != null) ? computeInstanceData.MemoryMB : 0,
                    ConfigNumCpu = (computeInstanceData != null) ? computeInstanceData.CPUCores : 0,
                    CustomProperties = vmInfoOut.CustomProperties
                };
                vms.Add(item);
            }

            // The sync processor receives the mapped list along with the same connection,
            // subscription, operation log and repository.
            new VMConnectionSyncProcessor(p_Connection, p_Subscription, p_OperationLog, repositoryOverride)
                .SyncForSubscription(vms, false);

            // This line is reached only if the listing and sync did not throw.
            EventLogLogger.LogInfo("SubscriptionSyncService:: Completed task for Subsciption: {0} and Connection Name: {1} with Id: {2}", p_Subscription.SubscriptionId, p_Connection.ConnectionName, p_Connection.ConnectionId);
        }

        #endregion
    }
}
