/*
 * Implements the Veeam side of backup-job creation. Each of the base class's two platform hooks
 * gathers the VMs to protect, builds a platform-specific script command and hands it to RunScript.
 * RunScript queues the command on the Veeam server of the backup connection and waits until it
 * ends. Both hooks read the backup repository from that same connection, so
 * input.BackupConnectionId must name a Veeam connection. All work runs synchronously, and the
 * result is returned as an already completed Task.
 */
namespace SelbeLix.WAP.VConnect.Api.Service.Backups.Veeam
{
    using System.Linq;
    using System.Threading.Tasks;
    using SelbeLix.WAP.Common;
    using SelbeLix.WAP.VConnect.Api.Backups;
    using SelbeLix.WAP.VConnect.Api.Backups.Objects;
    using SelbeLix.WAP.VConnect.Api.Backups.Results;
    using SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands;
    using SelbeLix.WAP.VConnect.Api.Service.Backups.Commvault;
    using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
    using SelbeLix.WAP.VConnect.Common.Service;
    using SelbeLix.WAP.VConnect.DataContracts;
    using SelbeLix.WAP.VConnect.DataContracts.IRepository;
    using SelbeLix.WAP.VConnect.DataContracts.Veeam;
    using SelbeLix.WAP.VConnect.Public.Contracts;

    /// <summary>
    /// Creates a backup schedule as a Veeam job: the job-creating script runs on the connection's
    /// Veeam server with the selected VMs, the subscription's job quota and the server's backup repository.
    /// </summary>
    public class CreateVeeamBackupJob : CreateBackupJobBase
    {
        /// <summary>
        /// All arguments go straight to the base class. The fields used below (input,
        /// subscriptionId, jobFullName, jobDesc, subscriptionData, _repositoryFactory) come from
        /// there.
        /// </summary>
        public CreateVeeamBackupJob(IVConnectRepositoryFactory repositoryFactory, string subscriptionId, CreateBackupScheduleIn input, string jobId, ISubscriptionData subscription)
            : base(repositoryFactory, subscriptionId, input, jobId, subscription)
        {
        }

        /// <summary>
        /// Resolves the SPF connection of input.ConnectionId and narrows the requested VMs to the
        /// subscription's selected ones through the Commvault helper. Only their names reach the
        /// Hyper-V script, together with the job quota and the repository.
        /// </summary>
        public override Task<BackupJobDetail> AddHyperVBackupJob(IVConnectRepository context)
        {
            var spfConnection = SpfConnectionHelper.GetSpfConnectionDetails(context, input.ConnectionId);
            var vmNames = CommvaultHelpers.GetSelectedVMs(subscriptionId, input.VirtualMachines, spfConnection).Select(vm => vm.Name).ToList();
            return Task.FromResult(RunScript(new AddBackupJobHyperV(jobFullName, jobDesc, subscriptionId, subscriptionData.TotalBackupJobsQuota, vmNames, spfConnection, GetBackupRepository(context))));
        }

        public override Task<BackupJobDetail> AddVMWareBackupJob(int connectionId, ConnectionTypeEnum connectionType, IVConnectRepository context)
        {
            // VM resolution is shared with the Commvault creator, and the list it returns is
            // passed to the script unchanged.
            var vmList = CreateCommvaultBackupJob.AddVMWareVMs(context, subscriptionId, connectionId, connectionType, input.VirtualMachines);
            return Task.FromResult(RunScript(new AddBackupJobVMWare(jobFullName, jobDesc, subscriptionId, subscriptionData.TotalBackupJobsQuota, vmList, backupRespositoryName: GetBackupRepository(context))));
        }

        private string GetBackupRepository(IVConnectRepository context)
        {
            // Reads the repository name from the backup connection's stored settings, not from the
            // VM connection passed to the hooks.
            return new VeeamBackupConnectionOut(context.GetPlatformConnection(input.BackupConnectionId)).BackupRepository;
        }

        /// <summary>
        /// A failed result becomes a SelbeLixOpError that carries the script's message. On success,
        /// the job details are read from the parsed result.
        /// </summary>
        private BackupJobDetail RunScript(BackupCommandBase command)
        {
            var task = new ScriptExecutionTask<BackupJobDetailResult>(command, VeeamHelpers.GetVeeamServerInfo(_repositoryFactory, input.BackupConnectionId));
            // Blocks the calling thread until the script has finished.
            var result = task.QueueAndWaitForCompletion();
            if (!result.IsSuccess)
            {
                throw new SelbeLixOpError("Failed to create the Veeam backup job: " + result.Message);
            }
            return task.GetResult(result).Details;
        }
    }
}
