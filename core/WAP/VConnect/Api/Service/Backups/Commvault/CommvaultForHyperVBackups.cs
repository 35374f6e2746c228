/*
 * Synchronizes the Commvault subclients of a Hyper-V backup schedule with the VM selection in an
 * update request, then passes the result on so the schedule is saved. UpdateScheduleForCommvault
 * reads every subclient of the schedule, keeps only the children that are still selected, and
 * works out two differences by name between the selection and the current content.
 * HandleSubClientsProperties finds the host agent of each selected VM that is not yet in any
 * subclient. It adds that VM to the existing subclient of its client, or else groups it into a
 * NewSubClientsInfo entry. It then overwrites the content of every existing subclient. The
 * asynchronous Commvault calls made here are waited on synchronously through Result.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Service.LongRunning;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault;
using SelbeLix.WAP.VConnect.DataContracts.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.Platforms.Commvault;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JsonResponses = SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses;
using XmlRequests = SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.XmlRequests;

namespace SelbeLix.WAP.VConnect.Api.Service.Backups.Commvault
{
    /// <summary>
    /// Keeps no state between calls; each update builds its own Commvault client and helpers from
    /// the connection data.
    /// </summary>
    class CommvaultForHyperVBackups
    {
        /// <summary>
        /// Commvault children and selected VMs are matched only by name, comparing each child's
        /// DisplayName with the selected VM's Name.
        /// </summary>
        public void UpdateScheduleForCommvault(IVConnectRepositoryFactory repositoryFactory, string subscriptionId, UpdateBackupScheduleIn updateSchedule, SpfVmCloudConnection spfVmCloudConnection, IConnectionData connectionData, string callingProvider, IVConnectRepository vConnectRepository)
        {
            CommvaultUpdateScheduleHelper updateScheduleHelper = new CommvaultUpdateScheduleHelper(repositoryFactory, updateSchedule, connectionData, vConnectRepository, subscriptionId);
            UpdateBackupScheduleHelper updateBackupScheduleHelper = new UpdateBackupScheduleHelper();
            var commvaultClient = CommvaultHelpers.GetCommvaultClient(connectionData);
            var hyperVVirtualMachines = CommvaultHelpers.GetSelectedVMs(subscriptionId, updateSchedule.VirtualMachines, spfVmCloudConnection);
            var vms = hyperVVirtualMachines.Select(vm => vm.Name).ToList();
            var newSubClientInfoDic = new Dictionary<string, SubClientPropertiesInfo>();
            var oldVmList = new List<string>();
            var subClientIds = CommvaultHelpers.GetSubClientIds(commvaultClient, updateSchedule.Id);
            updateBackupScheduleHelper.SubClientIds.AddRange(subClientIds);
            // True only when the schedule has exactly one subclient; with zero or several
            // subclients it is false.
            updateBackupScheduleHelper.IsDeleteSchedule = subClientIds.Count() == 1;
            foreach (var subClientId in subClientIds)
            {
                // Only the first SubClientProperties entry of each response is used, and an empty
                // array there throws.
                var subClientProperties = Task.Run(async () => await commvaultClient.GetSubClientAsync(subClientId)).Result.SubClientProperties[0];
                var clientName = subClientProperties.SubClientEntity.ClientName;
                var children = subClientProperties.Content.Children;
                // Collects the name of every current child, selected or not, so the differences
                // below see the full existing content.
                var oldCV = children.Select(child => child.DisplayName).ToList();
                var cvHyperVList = new List<HyperVVirtualMachine>();
                foreach (var oldVm in children)
                {
                    // Unselected children are left out of cvHyperVList, and the OVERWRITE sent
                    // later drops them from the subclient.
                    if (vms.Contains(oldVm.DisplayName))
                    {
                        var hyperVVirtualMachine = new HyperVVirtualMachine
                        {
                            Name = oldVm.DisplayName,
                            Id = oldVm.Id,
                        };
                        cvHyperVList.Add(hyperVVirtualMachine);
                    }
                }
                oldVmList.AddRange(oldCV);
                var subClientInfo = new SubClientPropertiesInfo
                {
                    CommvaultEntity = subClientProperties.SubClientEntity,
                    ChildList = cvHyperVList
                };
                // Keyed by client name, so Dictionary.Add throws ArgumentException if two
                // subclients of the schedule share a client name.
                newSubClientInfoDic.Add(clientName, subClientInfo);
            }
            // Example: selection {A,B} and content {A,C} give deletedVmsFromGui {B}, the selected
            // VMs not yet in any subclient, and addedVmsFromGui {C}, the content that is no longer
            // selected; cvHyperVList holds {A}.
            var deletedVmsFromGui = vms.Except(oldVmList).ToList();
            var addedVmsFromGui = oldVmList.Except(vms).ToList();
            // Continuing the example, B is resolved to its client and added, then the subclient is
            // overwritten with A and B, so C is removed.
            List<NewSubClientsInfo> newSubClientInfoList = HandleSubClientsProperties(spfVmCloudConnection, deletedVmsFromGui, addedVmsFromGui, hyperVVirtualMachines, commvaultClient, newSubClientInfoDic);
            updateBackupScheduleHelper.NewSubClientsInfoList = newSubClientInfoList;
            updateScheduleHelper.UpdateHyperVSchedule(subscriptionId, callingProvider, vConnectRepository, updateBackupScheduleHelper);
        }

        /// <summary>
        /// Changes the existing entries in newSubClientInfoDic in place and sends them; it returns
        /// only VMs whose client has no subclient in this schedule, grouped by client.
        /// </summary>
        private static List<NewSubClientsInfo> HandleSubClientsProperties(
            SpfVmCloudConnection spfVmCloudConnection,
            List<string> deletedVms,
            List<string> addVms,
            List<HyperVVirtualMachine> hyperVVirtualMachines,
            CommvaultClient commvaultClient,
            Dictionary<string, SubClientPropertiesInfo> newSubClientInfoDic)
        {
            var newSubClients = new List<NewSubClientsInfo>();
            // When the selection and the current content match in both directions, nothing is sent
            // to Commvault and an empty list is returned.
            if (deletedVms.Count <= 0 && addVms.Count <= 0)
                return newSubClients;

            if (deletedVms.Count > 0)
            {
                // Host details are requested only for the VMs named in deletedVms, looked up by Id
                // in hyperVVirtualMachines; a name missing from that list adds nothing.
                var hostClusterDetails = CreateCommvaultBackupJob.GetHostDetails(hyperVVirtualMachines.Where(vm => deletedVms.Contains(vm.Name)).Select(vm => vm.Id).ToList(), spfVmCloudConnection);

                // The VSA client list is fetched once and reused to resolve the agent of every
                // host.
                JsonResponses.VsaClients clientResponse = Task.Run(async () => await commvaultClient.GetVSAClientsAsync()).Result;

                foreach (var hostClusterDetail in hostClusterDetails)
                {
                    var agentInfo = CreateCommvaultBackupJob.GetAgents(clientResponse, hostClusterDetail);
                    // All subclient updates happen after this loop, so a host with no agent aborts
                    // before any Commvault content is changed.
                    if (agentInfo == null)
                    {
                        throw new SelbeLixOpError(@"Error occured while fetching agent info");
                    }

                    SubClientPropertiesInfo subClientPropertiesInfo = new SubClientPropertiesInfo();

                    // The client already has a subclient in the schedule, so these VMs join its
                    // child list and are written by the overwrite below.
                    if (newSubClientInfoDic.TryGetValue(agentInfo.ClientName, out subClientPropertiesInfo))
                    {
                        subClientPropertiesInfo.ChildList.AddRange(hostClusterDetail.VmInfoList);
                    }
                    else
                    {
                        // Hosts that belong to the same new client are merged into one
                        // NewSubClientsInfo entry, not one per host.
                        var newSubClientInfo = newSubClients.FirstOrDefault(newSubClient => newSubClient.CommandCenterNameEquals(agentInfo.ClientName));

                        if (newSubClientInfo != null)
                        {
                            newSubClientInfo.VmInfoList.AddRange(hostClusterDetail.VmInfoList);
                        }
                        else
                        {
                            var commandCenterNewSubClientInfo = new NewSubClientsInfo(agentInfo.ClientName);
                            commandCenterNewSubClientInfo.VmInfoList.AddRange(hostClusterDetail.VmInfoList);
                            newSubClients.Add(commandCenterNewSubClientInfo);
                        }
                    }
                }
            }

            // Every existing subclient is overwritten, including those whose child list did not
            // change.
            foreach (KeyValuePair<string, SubClientPropertiesInfo> subClientProperties in newSubClientInfoDic)
            {
                UpdateCvSubClientArgs(commvaultClient, subClientProperties);
            }

            return newSubClients;
        }

        /// <summary>
        /// Sends one subclient update with every child in ChildList, using operation type "OVERWRITE". It
        /// throws if the first response entry reports a nonzero error code.
        /// </summary>
        private static void UpdateCvSubClientArgs(CommvaultClient commvaultClient, KeyValuePair<string, SubClientPropertiesInfo> subClientProperties)
        {
            var commvaultEntity = subClientProperties.Value.CommvaultEntity;
            var listChildren = new List<XmlRequests.SubChildren>();
            foreach (var child in subClientProperties.Value.ChildList)
            {
                var children = new XmlRequests.SubChildren
                {
                    SubDisplayName = child.VMName,
                    Id = child.Id,
                    SubEqualsOrNotEquals = @"is",
                    SubType = @"SUBCLIENT",
                };
                listChildren.Add(children);
            }

            var association = new XmlRequests.SubAssociation
            {
                SubEntity = new XmlRequests.SubEntity
                {
                    SubAppName = commvaultEntity.AppName,
                    SubInstanceName = commvaultEntity.InstanceName,
                    SubBackupsetName = commvaultEntity.BackupsetName,
                    ClientName = commvaultEntity.ClientName,
                    SubClientName = commvaultEntity.SubClientName,
                }
            };
            var subClientProperty = new XmlRequests.SubSubClientProperties
            {
                SubVmContentOperationType = @"OVERWRITE",
                SubVmContent = new XmlRequests.SubVmContent
                {
                    SubChildren = listChildren
                }
            };

            var updateSubClientArgs = new XmlRequests.CommvaultUpdateSubClientPropertiesXmlReq
            {
                SubAssociation = association,
                SubSubClientProperties = subClientProperty
            };

            var subClientId = subClientProperties.Value.CommvaultEntity.SubClientId.ToString();

            // Only the first response entry is checked; a failure on one subclient stops the loop,
            // and the subclients before it stay updated.
            var updateSubClientResponse = commvaultClient.UpdateSubClientAsync(updateSubClientArgs, subClientId).Result;
            if (updateSubClientResponse.Response[0].ErrorCode != 0)
            {
                throw new Exception(@"Error in update Sub Client: "+ updateSubClientResponse.Response[0].ErrorMessage);
            }
        }
    }
}
