namespace SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands
{
    using SelbeLix.WAP.Common;

    /// <summary>
    /// Get details of a jobid command
    /// </summary>
    public class GetBackupJobDetail : BackupCommandBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GetBackupJobDetail"/> class.
        /// </summary>
        public GetBackupJobDetail()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GetBackupJobDetail"/> class.
        /// </summary>
        /// <param name="subscriptionId">The subscription id.</param>
        public GetBackupJobDetail(string subscriptionId)
        {
            // This constructor limits results to jobs of one subscription, matching
            // "VConnect::<subscriptionId>::*".
            NamePattern = string.Format("{0}*", BackupJobFormats.GetJobNamePrefix(subscriptionId));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GetBackupJobDetail"/> class.
        /// </summary>
        /// <param name="jobName">Name of the job.</param>
        /// <param name="jobId">The job id.</param>
        public GetBackupJobDetail(string jobName, string jobId)
        {
            // In this form NamePattern stays null and the job is looked up by name or id.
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
