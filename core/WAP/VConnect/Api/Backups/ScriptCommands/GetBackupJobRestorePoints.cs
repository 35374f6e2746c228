/*
 * Holds inputs for a backup command that fetches restore points. The constructors pick the filter:
 * a wildcard over every job with the shared prefix, one over a subscription's prefix, or an exact
 * job name and id, optionally narrowed to given machines whose names VMList exposes.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands
{
    public class GetBackupJobRestorePoints : BackupCommandBase
    {
        public string NamePattern { get; set; }
        public string JobName { get; set; }
        public string JobId { get; set; }
        public string RepositoryName { get; set; }
        public List<IVMRuntimeData> VirtualMachines { get; set; }
        /// <summary>
        /// Computed on each read: never null, empty when no machines were given, otherwise one
        /// VMName per machine in list order.
        /// </summary>
        public List<string> VMList
        {
            get
            {
                if (VirtualMachines == null)
                {
                    return new List<string>();
                }
                return this.VirtualMachines.Select(vm => vm.VMConfig.VMName).ToList();
            }
        }
        
        /// <summary>
        /// A single-argument call binds here rather than to the next constructor, so that argument
        /// is a repository name; pass subscriptionId by name to filter by subscription. Unlike the
        /// others, this one does not add VMList to ParamsToSplitValidation.
        /// </summary>
        public GetBackupJobRestorePoints(string repositoryName)
        {
            this.NamePattern = string.Format("{0}*", BackupJobFormats.GetAllVConnectJobNamesPrefix());                 
            this.RepositoryName = repositoryName;
        }

        /// <summary>
        /// A null or empty subscription falls back to the all-jobs prefix; either way the pattern
        /// ends in the * wildcard.
        /// </summary>
        public GetBackupJobRestorePoints(string subscriptionId = null, string repositoryName = null)
        {
            if (string.IsNullOrEmpty(subscriptionId))
            {
                this.NamePattern = string.Format("{0}*", BackupJobFormats.GetAllVConnectJobNamesPrefix());
            }
            else
            {
                this.NamePattern = string.Format("{0}*", BackupJobFormats.GetJobNamePrefix(subscriptionId));
            }
            this.RepositoryName = repositoryName;
            this.ParamsToSplitValidation.Add("VMList");
        }

        /// <summary>
        /// A call with only two strings binds to the subscription and repository constructor
        /// instead, so pass the machine list, even null, or use named arguments to reach this one.
        /// </summary>
        public GetBackupJobRestorePoints(string jobName, string jobId, List<IVMRuntimeData> virtualMachines = null)
        {
            this.JobName = jobName;
            this.JobId = jobId;
            this.VirtualMachines = virtualMachines;
            this.ParamsToSplitValidation.Add("VMList");
        }
        
    }
}
