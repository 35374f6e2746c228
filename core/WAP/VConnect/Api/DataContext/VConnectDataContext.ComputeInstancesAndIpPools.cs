/*
 * Stores and queries compute-instance sizes, IP address pool allocations, connection policies,
 * backup schedules, deployment records and call logs through Entity Framework sets on one shared
 * context. IP allocation is the most involved path: the public lookup loads a pool with its ranges
 * and tries each range in turn through a private retry loop that reserves one address per attempt.
 * Most write methods call SaveChanges themselves, but the call-log, purge and deployment helpers
 * only stage changes on the context, so the caller must save afterwards. Every method works on the
 * same change tracker, so a failed save left attached here would resurface in later saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data.Entity;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Common.Data;
using SelbeLix.Operations.Common;
using System.Data.Entity.Migrations;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.Operations.Persistence.Sql;
using System.Data.Entity.Infrastructure;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.DataContracts.IpPools;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.Backups;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using System.ComponentModel.DataAnnotations.Schema;
using System.Threading;
using System.Data.Entity.Core;

namespace SelbeLix.WAP.VConnect.Api.DataContext
{
    public partial class VConnectDataContext
    {
        /// <summary>
        /// Looks up an ungrouped instance with the same cores and memory and returns it only when
        /// it is user-defined; a matching built-in row does not stop a new Custom row from being
        /// inserted next to it.
        /// </summary>
        public IComputeInstanceData AddCustomComputeInstanceIfNotExists(int cpuCores, long memoryMB)
        {
            var computeInstance = GetComputeInstance(cpuCores: cpuCores, memoryMB: memoryMB, ciGroup: null);

            if (computeInstance != null && computeInstance.IsUserDefined)
            {
                return computeInstance;
            }

            // The zero check runs after the lookup, so an existing user-defined match is returned
            // even when the arguments would fail validation.
            if (memoryMB == 0 || cpuCores == 0)
            {
                throw new SelbeLixOpError("Valid values are not provided for Cpu Cores and Memory");
            }

            var computeInstanceData = new ComputeInstanceData
            {
                Category = "Custom",
                MemoryMB = memoryMB,
                CPUCores = cpuCores,
                IsEnabled = true,
                IsUserDefined = true,
                CreatedDate = DateTime.UtcNow,
                UpdatedDate = DateTime.UtcNow
            };

            // For example, 4 cores and 8192 MB give the name "C-4Cores-8192MB" and the description
            // "Custom: CPU=4 Cores. Memory=8192 MB.".
            computeInstanceData.Name = string.Format("C-{0}Cores-{1}MB", cpuCores, computeInstanceData.MemoryMB);
            computeInstanceData.Description = string.Format("Custom: CPU={0} Cores. Memory={1} MB.", cpuCores, computeInstanceData.MemoryMB);

            // The entity is saved right away, so the caller gets back a persisted row rather than
            // a pending one.
            ComputeInstanceData computeInstanceAdded = this.ComputeInstances.Add(computeInstanceData);
            this.SaveChanges();

            return computeInstanceAdded;
        }

        public IComputeInstanceData GetComputeInstance(int computeInstanceId)
        {
            // Find checks entities the context already tracks before querying the database, and
            // yields null when no row has this key.
            ComputeInstanceData computeInstance = this.ComputeInstances.Find(computeInstanceId);
            return computeInstance;
        }

        /// <summary>
        /// Fetches list of ComputeInstance records based on filter specified
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public IEnumerable<IComputeInstanceData> GetComputeInstances(System.Linq.Expressions.Expression<Func<IComputeInstanceData, bool>> filter)
        {
            // The query is deferred and runs only when the caller enumerates it, so it must be
            // enumerated while this context is still alive.
            var computeInstances = this.ComputeInstances.Where(filter);
            return computeInstances;
        }

        public IEnumerable<IComputeInstanceData> GetComputeInstances(string computeInstanceGroup = null)
        {
            // Without a group, only enabled ungrouped rows are returned and the "Unknown"
            // placeholder is left out; with a group, every enabled row of that group is returned,
            // "Unknown" included.
            if (string.IsNullOrEmpty(computeInstanceGroup))
            {
                return ComputeInstances.Where(c => c.IsEnabled
                    && c.ComputeInstanceGroup == null
                    && c.Name != "Unknown"
                    ).ToList();
            }
            else
            {
                return ComputeInstances.Where(c => c.IsEnabled
                    && c.ComputeInstanceGroup == computeInstanceGroup
                    ).ToList();
            }
        }

        public IComputeInstanceData GetComputeInstance(int cpuCores, long memoryMB, string ciGroup)
        {
            // Passing a null group matches rows that have no group, which is how the
            // custom-instance check finds ungrouped sizes; with several matches, an unordered
            // first row is returned.
            return this.ComputeInstances.FirstOrDefault(c => c.CPUCores == cpuCores && c.MemoryMB == memoryMB
                && c.ComputeInstanceGroup == ciGroup);
        }

        public IComputeInstanceData GetComputeInstance(string computeInstanceName, string ciGroup)
        {
            return this.ComputeInstances.FirstOrDefault(c => c.Name == computeInstanceName
                && c.ComputeInstanceGroup == ciGroup);
        }

        public IEnumerable<IComputeInstanceData> GetComputeInstances(List<int> computeInstanceIds)
        {
            // The id list becomes an IN condition in the generated SQL, and the query is deferred
            // until it is enumerated.
            return this.ComputeInstances.Where(ci => computeInstanceIds.Contains(ci.Id));
        }

        public IEnumerable<IComputeInstanceData> GetComputeInstances(string computeInstanceGroup, int computeInstanceId)
        {
            // Returns the group's enabled rows plus the row with the given id even if that row
            // belongs to another group, as long as it is enabled.
            return this.ComputeInstances.Where(c => c.IsEnabled
                 && (c.ComputeInstanceGroup == computeInstanceGroup
                 || c.Id == computeInstanceId
                 ));
        }

        /// <summary>
        /// Returns the enabled, non-custom compute instances of the given compute instance group.
        /// If group is not specified, it returns those IComputeInstance that doesn't specify a group.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IComputeInstanceData> GetComputeInstancesForCreateVM(string computeInstanceGroup = null)
        {
            // The ungrouped 1-core, 256 MB size is left out of the default list; if no such row
            // exists the Id is null and that condition excludes nothing.
            var sizeA0ComputeInstanceId = GetComputeInstance(cpuCores: 1, memoryMB: 256, ciGroup: null)?.Id;

            if (string.IsNullOrEmpty(computeInstanceGroup))
            {
                return ComputeInstances.Where(c => c.IsEnabled
                    && c.Category != "Custom"
                    && c.Name != "Unknown"
                    && c.ComputeInstanceGroup == null
                    && c.Id != sizeA0ComputeInstanceId
                ).ToList();
            }
            else
            {
                // Grouped lists skip only disabled and Custom rows; the "Unknown" and 1-core, 256
                // MB exclusions apply only to the ungrouped branch.
                return ComputeInstances.Where(c => c.IsEnabled
                    && c.Category != "Custom"
                    && c.ComputeInstanceGroup == computeInstanceGroup
                ).ToList();
            }
        }

        public string GetComputeinstanceGroupFromConenctionType(string connectionType)
        {
            // The match is exact and case-sensitive; for example "Aws" gives "AwsDefault", while
            // "VCenter" and any unlisted type both give null, which selects the ungrouped sizes.
            switch (connectionType)
            {
                case "VCenter":
                    return null;
                case "Azure":
                    return "AzureDefault";
                case "SpfVmCloud":
                    return "SpfVmCloudDefault";
                case "Aws":
                    return "AwsDefault";
                case "OpenStack":
                    return "OpenStackDefault";
                default:
                    break;
            }

            return null;
        }

        public List<ComputeInstanceOut> ListComputeInstances(string groupName = null)
        {
            List<ComputeInstanceOut> lst = new List<ComputeInstanceOut>();
            // Matches the group exactly and includes disabled rows; a null group name lists the
            // ungrouped rows.
            foreach (var cd in this.ComputeInstances.Where(c => c.ComputeInstanceGroup == groupName).ToList())
            {
                var obj = new ComputeInstanceOut();
                DataMapper.Map<ComputeInstanceData, ComputeInstanceOut>(cd, obj);
                lst.Add(obj);
            }

            return lst;
        }

        public void AddOrUpdateComputeInstance(ComputeInstanceInput computeInstance)
        {
            // An input whose Id matches no row goes down the add path; otherwise the input's
            // fields are copied onto the tracked entity, and change tracking makes SaveChanges
            // write them.
            var existing = this.ComputeInstances.FirstOrDefault(c => c.Id == computeInstance.Id);
            if (existing == null)
            {
                AddComputeInstance(computeInstance);
            }
            else
            {
                DataMapper.Map<ComputeInstanceInput, ComputeInstanceData>(computeInstance, existing);
            }

            this.SaveChanges();
        }

        public void DeleteComputeInstance(int id)
        {
            var existing = this.ComputeInstances.FirstOrDefault(c => c.Id == id);
            this.ComputeInstances.Remove(existing);
            this.SaveChanges();
        }

        public DbSet<IpAddressPoolData> IpAddressPools { get; set; }

        public DbSet<IpAddressRangeData> IpAddressRanges { get; set; }

        public DbSet<IpAddressAllocationData> IpAddressAllocations { get; set; }

        /// <summary>
        /// Ranges are tried in the order the pool's collection yields them, and the first range
        /// that produces a saved allocation wins; the result combines the pool's network settings
        /// with the allocation row. Null means the pool is missing, has no ranges, or no range
        /// yielded an address.
        /// </summary>
        public IIpAddressAssignmentInfo GetNextAvailableIp(IVMConfigData v, string ipAddressPoolName)
        {
            // The ranges are eager-loaded here because the loop below walks them after this query
            // has run.
            IpAddressPoolData ipPool = this.IpAddressPools
                .Include("IpAddressRanges")
                .FirstOrDefault(p => p.Name == ipAddressPoolName);
            if (ipPool == null || ipPool.IpAddressRanges == null)
            {
                return null;
            }

            IIpAddressAllocationData ipAddressAllocation = null;

            foreach (IpAddressRangeData ipAddressRange in ipPool.IpAddressRanges)
            {
                ipAddressAllocation = GetNextAvailableIp(this, v, ipPool, ipAddressRange);
                if (ipAddressAllocation != null)
                {
                    // IP allocated from one of the ranges, return its assignment info
                    return new SelbeLix.WAP.VConnect.DataContracts.IpPools.IpAddressAssignmentInfo
                    {
                        AlternateGateway = ipPool.AlternateGateway,
                        DefaultGateway = ipPool.DefaultGateway,
                        SubnetMask = ipPool.SubnetMask,
                        Dns = ipPool.Dns,
                        Wins = ipPool.Wins,
                        IpAddress = ipAddressAllocation.IpAddress,
                        Id = ipAddressAllocation.Id,
                        IpAddressPoolId = ipAddressAllocation.IpAddressPoolId,
                        IpAddressRangeId = ipAddressAllocation.IpAddressRangeId,
                        IsAllocated = ipAddressAllocation.IsAllocated,
                        IsReserved = ipAddressAllocation.IsReserved,
                        LinkedVMConfigDataId = ipAddressAllocation.LinkedVMConfigDataId,
                        RowVersion = ipAddressAllocation.RowVersion,
                        UpdatedOn = ipAddressAllocation.UpdatedOn
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// Makes up to six attempts (0 through 5) to reserve one address in the range. Each attempt
        /// reloads the range's allocation rows, asks the helper for a candidate, stamps it for the
        /// VM and saves. Concurrency and update failures discard the candidate and retry after a
        /// random pause; any other exception is logged and ends the loop. If every attempt fails,
        /// the last failure has cleared the result, so null is returned.
        /// </summary>
        private static IIpAddressAllocationData GetNextAvailableIp(VConnectDataContext context, IVMConfigData v, IpAddressPoolData poolData, IpAddressRangeData ipRange)
        {
            // limit the maximum number of allocation attempts to avoid getting into an infinite loop
            IIpAddressAllocationData ipAddressAllocation = null;
            for (int attempt = 0; attempt <= 5; attempt++)
            {
                // The allocations are re-read on every attempt so that rows committed by other
                // transactions since the previous try are taken into account.
                var addressAllocationSet = context.IpAddressAllocations.Where(ipa => ipa.IpAddressPoolId == ipRange.IpAddressPoolId && ipa.IpAddressRangeId == ipRange.Id);
                ipAddressAllocation = IpAddressHelper.GetNextAvailableIpAllocation(
                    ipRange: ipRange,
                    addressAllocationSet: addressAllocationSet.ToList());

                // Quit if no free IPs left
                if (ipAddressAllocation == null)
                {
                    break;
                }

                // These stamps mark the row as taken by this VM, so the next read, here or in
                // another transaction, sees the address as allocated.
                ipAddressAllocation.LinkedVMConfigDataId = v.Id;
                ipAddressAllocation.UpdatedOn = DateTime.UtcNow;
                ipAddressAllocation.IpAddressPoolId = poolData.Id;
                ipAddressAllocation.IpAddressRangeId = ipRange.Id;
                ipAddressAllocation.IsAllocated = true;

                // This is a new row and hence row version would be not set
                if (ipAddressAllocation.Id <= 0)
                {
                    ipAddressAllocation = context.IpAddressAllocations.Add(new IpAddressAllocationData(ipAddressAllocation));
                }

                // The concurrency catch has to come before the DbUpdateException catch, because
                // DbUpdateConcurrencyException derives from DbUpdateException and would otherwise
                // never be reached.
                try
                {
                    context.SaveChanges();
                    break;
                }
                catch (DbUpdateConcurrencyException)
                {
                    // Ho-hum. Row was modified by another transaction.
                    context.Entry(ipAddressAllocation).State = EntityState.Detached;
                    // Detaching drops the failed change from this shared context; left attached,
                    // it would be submitted again by every later SaveChanges. Clearing the result
                    // means a loop that runs out of attempts returns null.
                    ipAddressAllocation = null;
                }
                catch (UpdateException)
                {
                    // Couldn't save the allocation. Return null so that we will try again with a
                    // different IP address
                    context.Entry(ipAddressAllocation).State = EntityState.Detached;
                    ipAddressAllocation = null;
                }
                catch (DbUpdateException)
                {
                    // Couldn't save the allocation. Return null so that we will try again with a
                    // different IP address
                    context.Entry(ipAddressAllocation).State = EntityState.Detached;
                    ipAddressAllocation = null;
                }
                catch (Exception exc)
                {
                    // An unexpected failure is logged with the VM config id and the exception
                    // text, then ends the loop without retrying.
                    EventLogLogger.LogError(string.Format("CreateVM error while allocating IP from IP Address Pool.\nVMConfigId: {0}.\n Exception:\n{1}", v.Id, exc));
                    context.Entry(ipAddressAllocation).State = EntityState.Detached;
                    ipAddressAllocation = null;
                    break;
                }

                // Let's wait for other transactions to complete and then try again.
                Thread.Sleep(new Random((int)DateTime.UtcNow.Ticks).Next(3000));
            }

            // The result is either the saved allocation from the successful attempt or null.
            return ipAddressAllocation;
        }

        public IEnumerable<IIpAddressAllocationData> GetIpAddressAllocations()
        {
            // Returns the whole set with no filter, so enumerating it reads every allocation row.
            return this.IpAddressAllocations;
        }

        public IEnumerable<IIpAddressAllocationData> GetIpAddressAllocations(int linkedVMConfigDataId, bool isAllocated, bool isReserved)
        {
            // All three conditions must match; for example, (7, true, false) returns addresses
            // allocated to VM config 7 that are not reserved.
            return this.IpAddressAllocations.Where(i => i.LinkedVMConfigDataId == linkedVMConfigDataId
                && i.IsAllocated == isAllocated
                && i.IsReserved == isReserved
            );
        }

        public IEnumerable<string> GetIpPoolNames()
        {
            // The projection is deferred and reads only the Name column once it is enumerated.
            return this.IpAddressPools.Select(ip => ip.Name);
        }

        public DbSet<ConnectionPolicyData> ConnectionPolicies { get; set; }

        public List<ConnectionPolicyData> GetConnectionPolicies(Expression<Func<ConnectionPolicyData, bool>> filter = null)
        {
            if (filter != null)
            {
                // Include loads each policy's Connection in the same query, so callers can read it
                // after this context is gone.
                return this.ConnectionPolicies.Include(nameof(ConnectionPolicyData.Connection)).Where(filter).ToList();
            }
            else
            {
                return this.ConnectionPolicies.Include(nameof(ConnectionPolicyData.Connection)).ToList();
            }
        }

        public ConnectionPolicyData GetConnectionPolicy(long id)
        {
            // Unlike the list method, this lookup does not load the Connection navigation.
            return this.ConnectionPolicies.FirstOrDefault(cp => cp.Id == id);
        }

        public DbSet<BackupScheduleData> BackupSchedules { get; set; }

        public void AddBackupSchedule(BackupScheduleData data)
        {
            this.BackupSchedules.Add(data);
            this.SaveChanges();
        }

        public void UpdateBackupScheduleResources(List<int> attachedVMs, string JobId)
        {
            // The JobId argument is compared with ScheduleId, not with the JobId column.
            var changeSchedule = this.BackupSchedules.FirstOrDefault(bs => bs.ScheduleId.Equals(JobId));
            // An empty list leaves Resources unchanged; for example, VMs 3 and 7 are stored as the
            // JSON text "[3,7]". SaveChanges still runs when nothing matched.
            if (changeSchedule != null && attachedVMs.Count > 0)
            {
                // serialize VM id's
                changeSchedule.Resources = JsonConvert.SerializeObject(attachedVMs);
            }

            this.SaveChanges();
        }

        public List<BackupScheduleData> GetBackupSchedulesInCreatingStatus(String subscriptionId, int connectionId)
        {
            // Only schedules still in Creating that were created within the last hour are
            // returned; older stuck rows drop out. The cutoff is computed first so the query
            // receives it as a parameter.
            DateTime minTime = DateTime.UtcNow - TimeSpan.FromHours(1);
            return this.BackupSchedules.Where(bs => bs.SubscriptionId == subscriptionId
                && bs.Status == ResourceConfigOperationStatus.Creating
                && bs.ConnectionId == connectionId
                && bs.CreatedTime > minTime).ToList();
        }

        public List<BackupScheduleData> GetBackupSchedulesInDB(int connectionId)
        {
            // Returns every schedule of the connection except those marked Deleted, pending
            // deletes included.
            return this.BackupSchedules.Where(bs => bs.Status != ResourceConfigOperationStatus.Deleted && bs.ConnectionId == connectionId).ToList();
        }

        public void UpdateBackupScheduleStatus(string subscriptionId, string jobId, ResourceConfigOperationStatus status, string scheduleId = null)
        {
            // Rows are matched by subscription and job id, and ScheduleId is overwritten each
            // time, so leaving scheduleId out sets it to null.
            var jobEntity = this.BackupSchedules.FirstOrDefault(bs => bs.SubscriptionId == subscriptionId && bs.JobId == jobId);

            if (jobEntity != null)
            {
                jobEntity.Status = status;
                jobEntity.ScheduleId = scheduleId;
                this.SaveChanges();
            }
        }

        public void UpdateBackupScheduleStatus(ResourceConfigOperationStatus status, string scheduleId)
        {
            // Only the first row with this ScheduleId is updated, and nothing is saved when none
            // matches.
            var jobEntity = this.BackupSchedules.FirstOrDefault(bs => bs.ScheduleId == scheduleId);

            if (jobEntity != null)
            {
                jobEntity.Status = status;
                this.SaveChanges();
            }
        }

        public int GetSubscriptionBackupJobsCount(string subscriptionId)
        {
            // Counts rows in ResourceConfigs, not in BackupSchedules, and excludes only Deleted
            // rows, whereas the total below also excludes DeletePending.
            return this.ResourceConfigs.Count(bs => bs.SubscriptionId == subscriptionId
                && bs.ResourceType == ResourceConfigType.BackupSchedule
                && bs.OperationStatus != ResourceConfigOperationStatus.Deleted
            );
        }

        public int GetTotalBackupJobsCount(ConnectionTypeEnum connectionType)
        {
            return ResourceConfigs.Count(bs => bs.ConnectionType == connectionType
                && bs.ResourceType == ResourceConfigType.BackupSchedule
                && bs.OperationStatus != ResourceConfigOperationStatus.DeletePending
                && bs.OperationStatus != ResourceConfigOperationStatus.Deleted
            );
        }
        public DbSet<DeploymentData> Deployments { get; set; }

        public DbSet<OperationData> Operations { get; set; }

        public DbSet<DeploymentRequestData> DeploymentRequests { get; set; }

        public void AddCallLogData(DeploymentData data, string message)
        {
            // Each call gets a fresh tracking id and is always flagged as an error; the caller's
            // later SaveChanges writes the row.
            var callLogData = new CallLogData()
            {
                TrackingId = Guid.NewGuid().ToString(),
                SubscriptionId = data.OwnerId,
                CallingUserId = data.OwnerEmailId,
                CallingMethodName = string.Format("VMDeployment-{0}", data.ResourceName),
                TargetResourceName = data.ResourceName,
                IsError = true,
                Message = message,
                Timestamp = DateTime.UtcNow
            };

            this.CallLogs.Add(callLogData);
        }
        public void PurgeCallLogs(DateTime fromDate)
        {
            // The cutoff is inclusive, so entries stamped exactly at fromDate are removed as well;
            // the deletion is staged and takes effect only on the next SaveChanges.
            var oldLogEntries = this.CallLogs.Where(d => d.Timestamp <= fromDate);
            if (oldLogEntries != null)
            {
                this.CallLogs.RemoveRange(oldLogEntries);
            }
        }

        public DeploymentData AddDeployment(DeploymentData data)
        {
            // The returned entity is only marked for insertion; it is written when the caller
            // saves the context.
            return this.Deployments.Add(data);
        }
        public DbSet<OperationsTemplateStoreData> OperationsTemplateStore { get; set; }

        public DbSet<GlobalDeploymentTemplatesData> GlobalDeploymentTemplates { get; set; }

        public DbSet<ConnectionDeploymentTemplatesData> ConnectionDeploymentTemplates { get; set; }

        public IEnumerable<IOperationsTemplateStoreData> ListOperationTemplate()
        {
            // Returns the whole template set with no filter, so enumerating it reads every row.
            return OperationsTemplateStore;
        }
    }
}
