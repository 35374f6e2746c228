using SelbeLix.WAP.Common;
using System.Linq;

namespace SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands
{
    /// <summary>
    /// Get details of a jobid command - including state from the job and from the schedules
    /// </summary>
    public class GetBackupJobExtended : BackupCommandBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GetBackupJobExtended"/> class.
        /// </summary>
        public GetBackupJobExtended()
        {
            // This matches jobs of all subscriptions.
            NamePattern = string.Format("{0}*", BackupJobFormats.GetAllVConnectJobNamesPrefix());
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GetBackupJobExtended"/> class.
        /// </summary>
        /// <param name="repositoryName">Name of the repository.</param>
        public GetBackupJobExtended(string repositoryName)
        {
            NamePattern = string.Format("{0}*", BackupJobFormats.GetAllVConnectJobNamesPrefix());
            RepositoryName = repositoryName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GetBackupJobExtended"/> class.
        /// </summary>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="repositoryName">Name of the repository.</param>
        public GetBackupJobExtended(string subscriptionId, string repositoryName = null)
        {
            // This constructor and the (jobName, jobId, repositoryName) constructor can both be
            // chosen for the same arguments. A call with two strings binds here, so job id lookups
            // need a third argument.
            NamePattern = string.Format("{0}*", BackupJobFormats.GetJobNamePrefix(subscriptionId));
            RepositoryName = repositoryName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GetBackupJobExtended"/> class.
        /// </summary>
        /// <param name="jobName">Name of the job.</param>
        /// <param name="jobId">The job id.</param>
        /// <param name="repositoryName">Name of the repository.</param>
        public GetBackupJobExtended(string jobName, string jobId, string repositoryName = null)
        {
            // NamePattern stays null in this form.
            JobName = jobName;
            JobId = jobId;
            RepositoryName = repositoryName;
        }

        /// <summary>
        /// Gets or sets the name pattern.
        /// </summary>
        /// <value>The name pattern.</value>
        public string NamePattern { get; set; }
        /// <summary>
        /// Gets or sets the name of the job.
        /// </summary>
        /// <value>The name of the job.</value>
        public string JobName { get; set; }
        /// <summary>
        /// Gets or sets the job id.
        /// </summary>
        /// <value>The job id.</value>
        public string JobId { get; set; }

        /// <summary>
        /// Gets or sets the name of the repository.
        /// </summary>
        /// <value>The name of the repository.</value>
        public string RepositoryName { get; set; }
    }
}
