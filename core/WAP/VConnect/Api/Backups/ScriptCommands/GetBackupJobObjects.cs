using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands
{
    /// <summary>
    /// Get a list of  backup job objects command.
    /// </summary>
    public class GetBackupJobObjects : BackupCommandBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GetBackupJobObjects"/> class.
        /// </summary>
        /// <param name="subscriptionId">The subscription id.</param>
        public GetBackupJobObjects(string subscriptionId)
        {
            // This limits the objects to jobs of this subscription.
            NamePattern = string.Format("{0}*", BackupJobFormats.GetJobNamePrefix(subscriptionId));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GetBackupJobObjects"/> class.
        /// </summary>
        /// <param name="jobName">Name of the job.</param>
        /// <param name="jobId">The job id.</param>
        public GetBackupJobObjects(string jobName, string jobId)
        {
            // NamePattern stays null, so the script must use the name or id.
            JobName = jobName;
            JobId = jobId;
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
    }
}
