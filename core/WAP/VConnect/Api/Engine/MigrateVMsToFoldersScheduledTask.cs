using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Extensions;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;

namespace SelbeLix.WAP.VConnect.Api.Engine
{
    public class MigrateVMsToFoldersScheduledTask : VConnectScheduledTaskBase
    {
        private static TimeSpan Five_Minutes = TimeSpan.FromMinutes(5);
        //Constructor
        public MigrateVMsToFoldersScheduledTask(IVConnectRepositoryFactory repositoryFactory)
            : base(repositoryFactory, VConnectResources.TASK_MIGRATE_VMS_TO_FOLDERS, Five_Minutes)
        {
        }

        public override void DoProcess()
        {
            // In demo mode nothing is migrated.
            if (Utils.IsDemoMode)
            {
                return;
            }
            // The repository lives only for this run and is disposed when the migration ends.
            using (var repository = _repositoryFactory.Create())
            {
                MigrateVMsToFolders(repository);
            }
        }

        internal void MigrateVMsToFolders(IVConnectRepository repository)
        {
            //Get all enabled platform connections
            var flexVmPlatformConnections = repository.PlatformConnections;
            IQueryable<PlatformConnectionData> enabledPlatformConnectionsForProvisioning = from pc in flexVmPlatformConnections
                                                                                          where pc.IsEnabledForProvisioning && pc.ConnectionType == SelbeLix.WAP.VConnect.Public.Contracts.ConnectionTypeEnum.VSphere
                                                                                          select pc;

            // No enabled vSphere connection means there is nothing to migrate.
            if (enabledPlatformConnectionsForProvisioning.ToList().Count == 0)
            {
                //No platform connection configured as vSphere
                return;
            }

            foreach (var platformConnection in enabledPlatformConnectionsForProvisioning.ToList())
            {
                //Get Folder Name, Resource Pool Name specific for each connection
                VSphereConnectionData vSphereConnection = new VSphereConnectionData(platformConnection);

                //Get the vm that are in Partial Success states

                int maxCount = 100;
                // The offset advances by maxCount after every non-empty page, less the VMs that
                // received a folder name and so dropped out of the selection.
                int previousExecutionOffset = 0;
                VMListToMigrate vmListToMigrate = null;
                do
                {
                    //Group the VMs by resource pool
                    vmListToMigrate = GetVMsInPartialStateWithSameRP(repository, vSphereConnection, previousExecutionOffset, maxCount);
                    // The loop stops on the first null or empty page.
                    if (vmListToMigrate == null || vmListToMigrate.VMDetailsList == null || vmListToMigrate.VMDetailsList.Count == 0)
                    {
                        //Break out of the while loop if List is empty
                        break;
                    }
                    //get offset ready for next execution
                    previousExecutionOffset = previousExecutionOffset + maxCount;

                    MigrateVMsToFolders migrateVMsToFolders = new MigrateVMsToFolders(vSphereConnection,
                                                                                      vmListToMigrate,
                                                                                      null);

                    ExecutionTaskResult result = ScriptExecutionHelper.ExecuteScriptOperation<MigrateVMsToFoldersResult>(
                        _repositoryFactory,
                        migrateVMsToFolders,
                        repository.GetAdditionalSettings(),
                        null);

                    int migratedCount = 0;
                    if (!result.IsSuccess)
                    {
                        string errorMessage = result.Message;
                        string errorInMigrating = string.Format(VConnectResources.TASK_MIGRATE_VMS_TO_FOLDERS_MIGRATE_FAILED, errorMessage);
                        //update the state in the call check and update from Database
                        MigrateVMsToFoldersResultDetails details = result.GetResult<MigrateVMsToFoldersResult>()?.Details;
                        // A failed run may still carry per-VM details. VMs that passed get their
                        // folder recorded, and failed VMs get their reason recorded.
                        if (details != null)
                        {
                            if (details.PassedVMs.Count != 0)
                            {
                                migratedCount = FlipStateOfVM(repository, details.PassedVMs, details.PassedVMsRP);
                            }

                            for (int i = 0; i < details.FailedVMs.Count; i++)
                            {
                                FlipStateOfVM(repository, details.FailedVMs, details.FailedVMsRP, details.FailedVMsReason);
                            }
                        }
                    }
                    else
                    {
                        // On success only PassedVMs are recorded.
                        var migrateResult = result.GetResult<MigrateVMsToFoldersResult>().Details;
                        migratedCount = FlipStateOfVM(repository, migrateResult.PassedVMs, migrateResult.PassedVMsRP);
                    }
                    previousExecutionOffset = previousExecutionOffset - migratedCount;
                    // Changes are saved once per page, so earlier pages stay committed even if a
                    // later page throws.
                    repository.SaveChanges();

                } while (vmListToMigrate != null && (vmListToMigrate.VMDetailsList != null && vmListToMigrate.VMDetailsList.Count != 0));
            }// connection loop
        }
        /// <summary>
        /// Returns the list of VMs that are partial Resource Pool Name VMUniqueId and VMName
        /// </summary>
        private static VMListToMigrate GetVMsInPartialStateWithSameRP(IVConnectRepository repository, VSphereConnectionData vSpereConnection, int offset, int count)
        {
            var vmConfigSet = repository.VMConfigDatas;
            var subscriptionSet = repository.Subscriptions;

            //Joining the two tables SubscriptionData and VmConfigData
            var qJoinSubVM = vmConfigSet.Join(subscriptionSet,
                                             vm => vm.SubscriptionId,
                                             s => s.SubscriptionId,
                                             (vm, s) => new { vm = vm, s = s });

            //filter the VM for the states
            var qVMInPartial = qJoinSubVM
                                .Where(
                                        x => (x.vm.CurrentState != Public.Contracts.Provider.ResourceConfigState.Created) &&
                                              (!x.s.IsDeleted) &&
                                              (string.IsNullOrEmpty(x.vm.FolderName)) &&
                                              (x.vm.ConnectionId == vSpereConnection.ConnectionId) &&
                                              (x.vm.ConnectionType == vSpereConnection.ConnectionType));

            //sort the VM, defining it here as the next step is GroupBy, need to sorted before taking the top 100
            var vmsListSorted = qVMInPartial.OrderBy(x => x.s.SubscriptionId).ThenBy(x => x.vm.Id);

            // Skip/Take page through the sorted rows, so each page is the next block of up to
            // count VMs in that order. Example: offsets 0, 100, 200 give rows 1-100, 101-200,
            // 201-300.
            var vmsList = vmsListSorted.Select(
                x => new
                {
                    SubscriptionId = x.s.SubscriptionId,
                    VMName = x.vm.VMName,
                    ResourcePoolName = x.s.ResourcePoolName,
                    VMUniqueId = x.vm.UniqueId,
                }
                ).Skip(offset).Take(count).ToList();

            // An empty page returns null rather than an empty list, and the caller treats null and
            // an empty list alike as the end of paging.
            if (vmsList.Count == 0)
            {
                return null;
            }

            //GroupBy
            var grouped = vmsList.GroupBy(x => x.ResourcePoolName).ToDictionary(g => g.Key, g => g.Select(x => x.VMName).ToList());

            // Grouping runs in memory on this page only, so one resource pool can appear in
            // several successive pages.
            VMListToMigrate vmListToMigrate = new VMListToMigrate();

            foreach (var kvp in grouped)
            {
                vmListToMigrate.VMDetailsList.Add(new VMDetails()
                {
                    ResourcePoolName = kvp.Key,
                    VMList = kvp.Value,
                    IsMigrateToFolderAndRP = false
                });
            }

            return vmListToMigrate;
        }

        /// <summary>
        /// VMNamesToFlip and ResourcePoolNames are parallel lists, so entry i of each describes the
        /// same VM. The folder name recorded is the resource pool name. Returns how many VMs got
        /// their first folder name.
        /// </summary>
        private static int FlipStateOfVM(IVConnectRepository repository, List<string> VMNamesToFlip, List<string> ResourcePoolNames)
        {
            int migratedCount = 0;
            for (int i = 0; i < VMNamesToFlip.Count; i++)
            {
                string resourcePoolName = ResourcePoolNames[i];
                string vmName = VMNamesToFlip[i];
                var vmConfigSet = repository.VMConfigDatas;
                //Flip VM to Migrated - Set the folder name
                var migratedDetails = vmConfigSet.FirstOrDefault(model => model.ResourcePoolName == resourcePoolName && model.VMName == vmName);
                // Setting FolderName removes the VM from the selection filter on later queries,
                // because only rows with an empty FolderName are picked.
                if (migratedDetails != null)
                {
                    if (string.IsNullOrEmpty(migratedDetails.FolderName) && !string.IsNullOrEmpty(resourcePoolName))
                    {
                        migratedCount++;
                    }
                    migratedDetails.FolderName = resourcePoolName;
                }
            }
            return migratedCount;
        }

        /// <summary>
        /// VMNamesToFlip, ResourcePoolNames and FailedReason are parallel lists matched by index.
        /// The failure reason goes into LastOperationMessage, and FolderName stays empty.
        /// </summary>
        private static void FlipStateOfVM(IVConnectRepository repository, List<string> VMNamesToFlip, List<string> ResourcePoolNames, List<string> FailedReason)
        {
            for (int i = 0; i < VMNamesToFlip.Count; i++)
            {
                string resourcePoolName = ResourcePoolNames[i];
                string vmName = VMNamesToFlip[i];
                string failedReason = FailedReason[i];
                var vmConfigSet = repository.VMConfigDatas;
                //Set the failure reason as the OperationMessage
                var migratedDetails = vmConfigSet.FirstOrDefault(model => model.ResourcePoolName == resourcePoolName && model.VMName == vmName);
                if (migratedDetails != null)
                {
                    migratedDetails.LastOperationMessage = failedReason;
                }
            }
        }
    }
}
