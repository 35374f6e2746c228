/*
 * Lists, creates, reverts and removes snapshots of VMs hosted on vSphere, on behalf of an admin or
 * a tenant user. Each mutating operation loads the VM config, adds a call-log entry, checks tenant
 * permissions for non-admins, and gets a VSphereClient from GetVSphereClient. Listing and creation
 * call vSphere directly. Revert and removal build a long-running job and return what its Start
 * returns. Failures caught by the outer methods mark the call log as failed and are rethrown as
 * SelbeLixOpError. The service uses one repository, created in its constructor, for every call on
 * the instance, while each job opens its own repository from the factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.WindowsAzure.Management.Models;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Snapshots;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Common.Permissions;
using SelbeLix.WAP.VConnect.Common.Service;
using SelbeLix.WAP.VConnect.Common.Service.RestoreVM;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.DataContracts.Veeam;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using SimpleClient;
using SimpleClient.Providers;
using System.Data.Entity;
using Vim25Api;
using LongRunningJobInfo = SelbeLix.WAP.VConnect.ApiClient.DataContracts.LongRunningJobInfo;

namespace SelbeLix.WAP.VConnect.Api.Service
{
    /// <summary>
    /// Reverts a VM to a snapshot inside Execute, then brings the stored compute instance (CPU
    /// cores and memory) in line with what vSphere reports after the revert. The caller passes the
    /// subscription id as jobId, and the base constructor receives it for both of its string
    /// parameters.
    /// </summary>
    internal class RestoreSnapshotLongRunningJob : LongRunningJobBase
    {
        private readonly SnapshotInput m_input;
        private readonly VSphereClient m_vSphereClient;
        /// <summary>
        /// The VM config as loaded by the service; its CPU and memory values are compared with
        /// vSphere after the revert to decide whether the stored config needs updating.
        /// </summary>
        private readonly IVMConfigData m_currVmConfigData;
        private readonly ICallLogData m_callLog;

        public RestoreSnapshotLongRunningJob(
            IVConnectRepositoryFactory repositoryFactory,
            string jobId, 
            SnapshotInput input,
            IVMConfigData currVmConfigData,
            VSphereClient vSphereClient,
            ICallLogData callLog)
            : base(repositoryFactory, jobId, jobId)
        {
            m_input = input;
            m_currVmConfigData = currVmConfigData;
            m_vSphereClient = vSphereClient;
            m_callLog = callLog;
        }

        protected override void Execute()
        {
            // The revert runs before any repository is opened, so a vSphere failure is only
            // recorded once the repository below exists.
            VSphereClientResult vSphereClientResult = m_vSphereClient.RevertToSnapshot(m_currVmConfigData.VMName, m_input.SnapshotName, m_input.SnapshotId, m_currVmConfigData.UniqueId);

            // The job opens its own repository from the factory instead of using the service's,
            // and disposes it at the end of the block.
            using (IVConnectRepository repository = _repositoryFactory.Create())
            {
                // The cast requires the factory to produce a VConnectDataContext; any other
                // repository type throws InvalidCastException here.
                CallLogsRepository logsRepository = new CallLogsRepository((VConnectDataContext)repository);

                if (!vSphereClientResult.IsSuccess)
                {
                    // On failure the call log is marked failed with the vSphere message and
                    // Execute throws, so the compute-instance refresh and the success log entry
                    // are skipped.
                    logsRepository.UpdateCallLog(m_callLog.TrackingId, true, vSphereClientResult.Message);
                    throw new SelbeLixOpError(String.Format(Consts.ErrorSnapshotOpFailedSnapName, vSphereClientResult.Message));
                }

                // Success is reported to the job tracker before the config refresh, so an
                // exception in the steps below comes after the job is already marked succeeded.
                LongRunningJobBase.LongRunningJobs.JobSucceeded(JobId, "", null);

                VMInfo vmInfo = m_vSphereClient.GetVMInfo(m_currVmConfigData.VMName).GetResult<VMInfo>();

                //refresh vm configuration in case it changed due to the restore operation
                if (vmInfo.ConfigNumCpu != m_currVmConfigData.ComputeInstance.CPUCores || vmInfo.ConfigMemoryMB != m_currVmConfigData.ComputeInstance.MemoryMB)
                {
                    // Example: the VM runs with 4 cores and 8192 MB, the snapshot was taken at 2
                    // cores and 4096 MB; after the revert vmInfo shows 2 and 4096, so a matching
                    // compute instance is looked up, or added if none exists, and the config is
                    // pointed at it.
                    IComputeInstanceData computeInstanceData = repository.GetComputeInstance(vmInfo.ConfigNumCpu, vmInfo.ConfigMemoryMB, null);
                    if (computeInstanceData == null)
                    {
                        computeInstanceData = repository.AddCustomComputeInstanceIfNotExists(vmInfo.ConfigNumCpu, vmInfo.ConfigMemoryMB);
                    }

                    // The config is reloaded through this job's repository, so the new
                    // ComputeInstanceId is set on an entity that SaveChanges on this repository
                    // persists.
                    IVMConfigData vmConfigData = repository.GetVMConfig(m_currVmConfigData.SubscriptionId, m_currVmConfigData.Id);
                    vmConfigData.ComputeInstanceId = computeInstanceData.Id;
                    repository.SaveChanges();
                }

                // The call log is marked successful only after the refresh has been saved.
                logsRepository.UpdateCallLog(m_callLog.TrackingId, false);
            }
        }
    }
    
    public class SnapshotsService : AbstractService
    {
        private readonly IVConnectRepositoryFactory m_repositoryFactory;
        private readonly ConnectedUserInfo m_loggedOnUser;
        
        /// <summary>
        /// Created once in the constructor and shared by every method on this instance;
        /// CallLogsRepository instances wrap this same context.
        /// </summary>
        private IVConnectRepository m_repository;


        public SnapshotsService(
            IVConnectRepositoryFactory repositoryFactory,bool isAdmin, ConnectedUserInfo connectedUser)
            : base (isAdmin)
        {
            m_repositoryFactory = repositoryFactory;
            m_loggedOnUser = connectedUser;
            m_repository = m_repositoryFactory.Create();
        }

        /// <summary>
        /// Resolves the VM and client with the tenant permission check turned off, then delegates
        /// to the internal overload.
        /// </summary>
        public List<SnapshotInfo> GetSnapshots(string subscriptionId, int vmConfigDataId, Query gridOptions = null)
        {
            var snapshotsContext = GetVSphereClient(subscriptionId, vmConfigDataId, false);
            return GetSnapshots(subscriptionId, snapshotsContext.VSphereClient, snapshotsContext.VMConfigData);
        }

        /// <summary>
        /// Returns an empty list in demo mode or when the VM is not in the Created state, without
        /// contacting vSphere; otherwise a failed tree fetch throws with the vSphere message.
        /// </summary>
        internal List<SnapshotInfo> GetSnapshots(string subscriptionId, VSphereClient vSphereClient, IVMConfigData vmConfig)
        {
            if (Utils.IsDemoMode)
            {
                return new List<SnapshotInfo>();
            }

            if (vmConfig.CurrentState != ResourceConfigState.Created)
            {
                return new List<SnapshotInfo>();
            }
           
            VSphereClientResult result = vSphereClient.GetSnapshotsTree(vmConfig.VMName, vmConfig.UniqueId);

            if (!result.IsSuccess)
            {
                throw new SelbeLixOpError(result.Message);
            }

            // Flattens the nested vSphere snapshot tree into one list, starting with a null
            // parent.
            return SnapshotInfo.GetSnapshotsFlatten(subscriptionId, vmConfig.Id, vmConfig.VMName, result.GetResult<List<VirtualMachineSnapshotTree>>(),null, vmConfig.UniqueId);
        }

        public VMOperationResultOut CreateSnapshot(string subscriptionId, SnapshotInput input)
        {
            // An unknown VM id returns an empty result with no call-log entry and no exception.
            IVMConfigData vmConfigData = m_repository.GetVMConfig(subscriptionId, input.VMConfigDataId);

            if (vmConfigData == null)
            {
                return new VMOperationResultOut();
            }

            CallLogsRepository logsRepository = new CallLogsRepository((VConnectDataContext)m_repository);
            // The call log is added before any checks so that every later failure, including
            // permission and quota errors, can be recorded under its TrackingId.
            ICallLogData callLog = logsRepository.AddCallLog(subscriptionId, m_loggedOnUser.ToString(), CallLogOperationNames.CreateVMSnapshot, vmConfigData.VMName, null, null);

            bool isUserRole = !IsAdmin;

            try
            {
                // Passing the already-loaded config lets GetVSphereClient skip a second lookup.
                TenantVMData tenantVMData = GetVSphereClient(subscriptionId, input.VMConfigDataId, isUserRole, vmConfigData);

                if (isUserRole)
                {
                    ResourceGroupUserRolePermissionManager.CheckIfUserHasAccess(m_repository, subscriptionId, tenantVMData.VMConfigData.ResourceGroupId, this.m_loggedOnUser);
                }
                
                IVMConfigData currVmConfigData = tenantVMData.VMConfigData;

                // A negative quota means no limit; see SnapshotsQuotaExceeded.
                int permittedSnapshots = tenantVMData.SubscriptionData.SnapshotsPerVMQuota;

                VSphereClientResult treeResult = tenantVMData.VSphereClient.GetSnapshotsTree(currVmConfigData.VMName, currVmConfigData.UniqueId);
                if (treeResult.IsSuccess)
                {
                    List<SnapshotInfo> existingSnapshots = SnapshotInfo.GetSnapshotsFlatten(subscriptionId, currVmConfigData.Id, currVmConfigData.VMName, treeResult.GetResult<List<VirtualMachineSnapshotTree>>(), null, currVmConfigData.UniqueId);
                    // Counts every snapshot in the flattened tree, nested ones included. Example:
                    // quota 3 with 3 existing throws; quota 3 with 2 existing continues.
                    if (SnapshotsQuotaExceeded(permittedSnapshots, existingSnapshots.Count))
                    {
                        throw new SelbeLixOpError(String.Format(Consts.ErrorSnapshotOpFailedQuotaExceed, currVmConfigData.VMName, permittedSnapshots));
                    }

                    // Duplicate names are rejected by exact, case-sensitive comparison against
                    // every existing snapshot.
                    foreach (SnapshotInfo sInfo in existingSnapshots)
                    {
                        if (NamesMatch(sInfo.Name, input.SnapshotName))
                        {
                            throw new SelbeLixOpError(String.Format(Consts.ErrorSnapshotOpFailedSnapNameDuplicate, input.SnapshotName));
                        }
                    }
                }
                else
                {
                    throw new SelbeLixOpError(treeResult.Message);
                }

                VSphereClientResult result = tenantVMData.VSphereClient.CreateSnapshot(currVmConfigData.VMName, input.SnapshotName, input.Description, currVmConfigData.UniqueId);

                // A vSphere failure during creation is returned as a result with IsSuccess false
                // rather than thrown, after the call log is marked failed.
                if (!result.IsSuccess)
                {
                    logsRepository.UpdateCallLog(callLog.TrackingId, true, result.Message);
                    return new VMOperationResultOut { VMName = currVmConfigData.VMName, Operation = CallLogOperationNames.CreateVMSnapshot, Message = result.Message, IsSuccess = false };
                }

                logsRepository.UpdateCallLog(callLog.TrackingId, false);
                return new VMOperationResultOut { VMName = currVmConfigData.VMName, Operation = CallLogOperationNames.CreateVMSnapshot, Message = Consts.SuccessSnapshotCreatedMsg, IsSuccess = result.IsSuccess };
            }
            catch (Exception ex)
            {
                // This also catches the quota, duplicate-name and permission errors thrown above,
                // logs them as failures and rethrows only their message in a new SelbeLixOpError.
                logsRepository.UpdateCallLog(callLog.TrackingId, true, ex.Message);
                throw new SelbeLixOpError(ex.Message);
            }
            
        }

        /// <summary>
        /// Plain string equality: ordinal and case-sensitive, and two null names count as a match.
        /// </summary>
        private bool NamesMatch(string snapNameInList, string snapNameUserEntered)
        {
            if (snapNameInList == snapNameUserEntered)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false when the quota is negative (unlimited) or when fewer snapshots exist than
        /// permitted. Example: permitted 0 with 0 created returns true, so a zero quota blocks
        /// every creation.
        /// </summary>
        private bool SnapshotsQuotaExceeded(int permittedSnapsCount, int createdSnapshotsCount)
        {
            if (permittedSnapsCount < 0 || (createdSnapshotsCount < permittedSnapsCount))
            {
                return false;
            }

            return true;
        }

        

        /// <summary>
        /// Validates access and hands the revert to RestoreSnapshotLongRunningJob; an unknown VM id
        /// returns an empty job info without logging.
        /// </summary>
        public LongRunningJobInfo RevertToSnapshot(string subscriptionId, SnapshotInput input)
        {
            IVMConfigData vmConfigData = m_repository.GetVMConfig(subscriptionId, input.VMConfigDataId);

            if (vmConfigData == null)
            {
                return new LongRunningJobInfo();
            }

            CallLogsRepository logsRepository = new CallLogsRepository((VConnectDataContext)m_repository);
            ICallLogData callLog = logsRepository.AddCallLog(subscriptionId, m_loggedOnUser.ToString(), CallLogOperationNames.RevertVMToSnapshot, vmConfigData.VMName, null, null);

            bool isUserRole = !IsAdmin;

            try
            {
                TenantVMData tenantVMData = GetVSphereClient(subscriptionId, input.VMConfigDataId, isUserRole, vmConfigData);

                if (isUserRole)
                {
                    ResourceGroupUserRolePermissionManager.CheckIfUserHasAccess(m_repository, subscriptionId, tenantVMData.VMConfigData.ResourceGroupId, this.m_loggedOnUser);
                }

                IVMConfigData currVmConfigData = tenantVMData.VMConfigData;
              
                 // The subscription id is passed as the job id.
                 RestoreSnapshotLongRunningJob job =
                 new RestoreSnapshotLongRunningJob(m_repositoryFactory, subscriptionId, input, currVmConfigData, tenantVMData.VSphereClient, callLog);
                
               return job.Start();

            }
            catch (Exception ex)
            {
                logsRepository.UpdateCallLog(callLog.TrackingId, true, ex.Message);
                // Unlike the other operations, the rethrown message here is prefixed with the
                // snapshot-failure header.
                throw new SelbeLixOpError(Consts.ErrorSnapshotOpFailedHeader + ex.Message);
            }
        }

        /// <summary>
        /// Validates access and starts a RemoveSnapshotLongRunningJob for one snapshot; an unknown
        /// VM id returns an empty job info without logging.
        /// </summary>
        public LongRunningJobInfo RemoveSnapshot(string subscriptionId, SnapshotInput input)
        {
            IVMConfigData vmConfigData = m_repository.GetVMConfig(subscriptionId, input.VMConfigDataId);

            if (vmConfigData == null)
            {
                return new LongRunningJobInfo();
            }

            CallLogsRepository logsRepository = new CallLogsRepository((VConnectDataContext)m_repository);
            ICallLogData callLog = logsRepository.AddCallLog(subscriptionId, m_loggedOnUser.ToString(), CallLogOperationNames.RemoveSnapshot, vmConfigData.VMName, null, null);

            bool isUserRole = !IsAdmin;

            // Fixed flag values passed to the job; their effect is decided inside
            // RemoveSnapshotLongRunningJob.
            bool removeByUniqueId = false;
            bool allSnapshots = true;

            try
            {
                TenantVMData vmData = GetVSphereClient(subscriptionId, input.VMConfigDataId, isUserRole, vmConfigData);

                if (isUserRole)
                {
                    ResourceGroupUserRolePermissionManager.CheckIfUserHasAccess(m_repository, subscriptionId, vmData.VMConfigData.ResourceGroupId, this.m_loggedOnUser);
                }

                IVMConfigData currentVmConfigData = vmData.VMConfigData;

                RemoveSnapshotLongRunningJob job = new RemoveSnapshotLongRunningJob(m_repositoryFactory, subscriptionId, input, currentVmConfigData, vmData.VSphereClient, removeByUniqueId, allSnapshots, callLog);
                return job.Start();
            }
            catch (Exception ex)
            {
                logsRepository.UpdateCallLog(callLog.TrackingId, true, ex.Message);
                throw new SelbeLixOpError(ex.Message);
            }
        }

        /// <summary>
        /// Unlike the single-snapshot methods, this one has no VM pre-check: the call log uses the
        /// VM name from the input, and a missing config surfaces as GetVSphereClient's invalid-id
        /// exception, which is caught and logged.
        /// </summary>
        public LongRunningJobInfo RemoveAllSnapshots(string subscriptionId, VMOperationInput input)
        {

            CallLogsRepository logsRepository = new CallLogsRepository((VConnectDataContext)m_repository);
            ICallLogData callLog = logsRepository.AddCallLog(subscriptionId, m_loggedOnUser.ToString(), CallLogOperationNames.RemoveAllSnapshots, input.VMName, null, null);

            bool removeByUniqueId = true;
            bool isUserRole = !IsAdmin;

            try
            {
                TenantVMData vmData = GetVSphereClient(subscriptionId, input.VMConfigId, isUserRole);

                if (isUserRole)
                {
                    ResourceGroupUserRolePermissionManager.CheckIfUserHasAccess(m_repository, subscriptionId, vmData.VMConfigData.ResourceGroupId, this.m_loggedOnUser);
                }

                IVMConfigData currentVmConfigData = vmData.VMConfigData;

                // Uses the job constructor without the allSnapshots argument, with
                // removeByUniqueId set to true.
                RemoveSnapshotLongRunningJob job = new RemoveSnapshotLongRunningJob(m_repositoryFactory, subscriptionId, input, currentVmConfigData, vmData.VSphereClient, removeByUniqueId, callLog);
                return job.Start();
            }
            catch (Exception ex)
            {
                logsRepository.UpdateCallLog(callLog.TrackingId, true, ex.Message);
                throw new SelbeLixOpError(ex.Message);
            }
        }

        /// <summary>
        /// For tenant users, checks the create/delete snapshot permission first, then loads the VM
        /// config if none was given, and then resolves the vSphere connection and subscription data
        /// needed to build the client.
        /// </summary>
        private TenantVMData GetVSphereClient(string subscriptionId, int vmConfigDataId, bool isUserRole, IVMConfigData vmConfig = null)
        {
            if (isUserRole)
            {
                SubscriptionPermissionsHelper.CheckOperationPermission(m_repository, subscriptionId, Consts.TENANT_USER_OP_CREATE_DELETE_SNAPSHOT);
            }

            if (vmConfig == null)
            {
                vmConfig = m_repository.GetVMConfig(subscriptionId, vmConfigDataId);
                if (vmConfig == null)
                {
                    // Plain exceptions from here reach the callers' catch blocks, which log them
                    // and rewrap them as SelbeLixOpError.
                    throw new Exception(Consts.ErrorInvalidVmId);
                }
            }

            IVSphereConnectionData vsphereConnectionData = m_repository.GetVSphereConnection(vmConfig.ConnectionId);

            if (vsphereConnectionData == null)
            {
                throw new Exception(Consts.ErrorInvalidVSphereConnectionId);
            }

            // Subscription data is read by the config's own SubscriptionId, not by the
            // subscriptionId argument.
            ISubscriptionData subscriptionData = m_repository.GetSubscriptionData(vmConfig.SubscriptionId);

            // The location built from the VM config and subscription is what scopes the client to
            // this VM.
            VMwareVMLocation loc = new VMwareVMLocation(vmConfig, subscriptionData);
            VSphereClient vSphereClient = new VSphereClient(vsphereConnectionData, loc);

            return new TenantVMData
            {
                SubscriptionData = subscriptionData,
                VSphereClient = vSphereClient,
                VMConfigData = vmConfig
            };
        }
    }
}
