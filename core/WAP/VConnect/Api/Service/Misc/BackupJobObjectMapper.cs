/*
 * Converts backup-platform records into the API's output contracts. The four VM mappers treat a
 * null input list as empty. The VMware mappers look up each VM in the repository's VM configs,
 * while the Hyper-V mappers copy only the name and id. CommvaultSubClientPropertiesMapper fetches
 * one subclient, turns its content children into restore points and records each one in an
 * addedVMs dictionary that the caller shares across jobs. BackupJobSessionMapper copies Veeam
 * session fields one to one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts.Backups;
using SelbeLix.WAP.VConnect.Platforms.Commvault;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Api.Backups.Objects;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses;

namespace SelbeLix.WAP.VConnect.Api.Service.Misc
{
    /// <summary>
    /// Maps the VMs a backup job protects (Veeam job objects, Commvault subclient content) to the
    /// backup schedule's VM list; VMware VMs are matched to the subscription's VMs by name or unique id.
    /// </summary>
    public class BackupJobObjectMapper
    {
        public static List<BackupVirtualMachineOut> MapVMware(IVConnectRepository repo, string subscriptionId, List<BackupJobObject> jobObjects)
        {
            // Runs one repository query per job object while ToList evaluates. The object id is
            // kept as the vSphere id.
            return (jobObjects ?? new List<BackupJobObject>()).Select(o => MapVMwareVM(repo, subscriptionId, o.Name, o.ObjectId)).ToList();
        }

        public static List<BackupVirtualMachineOut> MapHyperV(IVConnectRepository repo, string subscriptionId, List<BackupJobObject> jobObjects)
        {
            // Does no repository lookup, so VMConfigId stays at its default.
            return (jobObjects ?? new List<BackupJobObject>()).Select(o => new BackupVirtualMachineOut { Name = o.Name, HyperVId = o.ObjectId }).ToList();
        }

        public static List<BackupVirtualMachineOut> MapCommvaultVMware(IVConnectRepository repo, string subscriptionId, List<CommvaultSubClientChild> children)
        {
            // DisplayName is preferred, with Name as the fallback, both for the lookup and for the
            // output name. The child's id becomes the vSphere id.
            return (children ?? new List<CommvaultSubClientChild>()).Select(c => MapVMwareVM(repo, subscriptionId, c.DisplayName ?? c.Name, c.Id)).ToList();
        }

        public static List<BackupVirtualMachineOut> MapCommvaultHyperV(IVConnectRepository repo, string subscriptionId, List<CommvaultSubClientChild> children)
        {
            return (children ?? new List<CommvaultSubClientChild>()).Select(c => new BackupVirtualMachineOut { Name = c.DisplayName ?? c.Name, HyperVId = c.Id }).ToList();
        }

        /// <summary>
        /// One restore point per VM of a finished Commvault backup job's subclient; a VM already listed
        /// (from a later job) is skipped, so each VM shows its newest restore point.
        /// </summary>
        public static List<BackupRestorePointOut> CommvaultSubClientPropertiesMapper(CommvaultClient commvaultClient, Job job, int backupConnectionId, string subClientId,
            string subscriptionId, Dictionary<string, CommvaultEntity> addedVMs, IVConnectRepository repository)
        {
            // Task.Run moves the async call onto the thread pool before blocking on .Result, so
            // finishing it does not depend on the caller's synchronization context. A failed call
            // throws an AggregateException.
            var properties = System.Threading.Tasks.Task.Run(() => commvaultClient.GetSubClientAsync(subClientId)).Result.SubClientProperties;
            // Only the first subclient properties entry is read. Missing properties or missing
            // content yield null rather than an empty list, so callers must handle both outcomes.
            if (properties == null || properties.Count == 0 || properties[0].Content == null || properties[0].Content.Children == null)
            {
                return null;
            }
            var entity = properties[0].SubClientEntity;
            // The short job name is derived from the subclient name, which holds the job's full
            // name.
            var jobName = BackupJobFormats.GetJobNameFromJobFullNameParts(entity.SubClientName);
            var points = new List<BackupRestorePointOut>();
            // The filter is evaluated lazily while the loop adds ids. A repeated id within the
            // same children list is therefore skipped after its first appearance, and Add never
            // meets a duplicate.
            foreach (var vm in properties[0].Content.Children.Where(c => !addedVMs.ContainsKey(c.Id)))
            {
                // Writes to the caller's dictionary. The value stored is the subclient entity that
                // produced the restore point.
                addedVMs.Add(vm.Id, entity);
                // Id holds the Commvault job id, while JobId holds the subclient id.
                // CreationTimeUtc reads LastUpdateTime as Unix seconds: for example, 3600 becomes
                // one hour after the Unix epoch, in UTC.
                points.Add(new BackupRestorePointOut
                {
                    Id = job.JobSummary.JobId.ToString(),
                    Name = vm.DisplayName ?? vm.Name,
                    VirtualMachine = vm.DisplayName ?? vm.Name,
                    VMPlatform = entity.InstanceName,
                    BackupConnectionId = backupConnectionId,
                    BackupConnectionType = ConnectionTypeEnum.Commvault,
                    JobId = entity.SubClientId.ToString(),
                    JobFullName = entity.SubClientName,
                    JobName = jobName,
                    CreationTimeUtc = DateTimeOffset.FromUnixTimeSeconds(job.JobSummary.LastUpdateTime).UtcDateTime,
                    ApproxSize = job.JobSummary.SizeOfMediaOnDisk,
                    State = job.JobSummary.Status,
                    SubscriptionId = subscriptionId,
                    BackupClientId = entity.ClientId,
                    SubClientId = entity.SubClientId
                });
            }
            return points;
        }

        private static BackupVirtualMachineOut MapVMwareVM(IVConnectRepository repo, string subscriptionId, string name, string id)
        {
            // Matches by name or unique id within the subscription. With several matches, the
            // first in repository order wins; with no match, VMConfigId is 0.
            var vm = repo.VMConfigDatas.FirstOrDefault(v => v.SubscriptionId == subscriptionId && (v.VMName == name || v.UniqueId == id));
            return new BackupVirtualMachineOut { Name = name, VSphereVMId = id, VMConfigId = vm != null ? vm.Id : 0 };
        }
    }

    /// <summary>
    /// Maps a Veeam job's sessions to the schedule's session list.
    /// </summary>
    public class BackupJobSessionMapper
    {
        public static List<BackupSessionOut> Map(string subscriptionId, List<BackupJobSession> sessions)
        {
            // A null session list gives an empty result. SessionId is converted to a string, and
            // the session's JobId becomes TaskId.
            return (sessions ?? new List<BackupJobSession>()).Select(s => new BackupSessionOut
            {
                Name = s.Name,
                TaskId = s.JobId,
                SessionId = s.SessionId.ToString(),
                SessionCreationTime = s.SessionCreationTime,
                SessionResult = s.SessionResult,
                Status = s.Status,
                VirtualMachine = s.VirtualMachine,
                Reason = s.Reason,
                QueuedTime = s.QueuedTime,
                IsFullBackup = s.IsFullBackup
            }).ToList();
        }
    }
}
