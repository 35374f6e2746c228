namespace SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands
{
    /// <summary>
    /// Enable or disable a backup job command.
    /// </summary>
    public class EnableBackupJob : BackupCommandBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EnableBackupJob"/> class.
        /// </summary>
        /// <param name="jobName">Name of the job.</param>
        /// <param name="jobId">The job id.</param>
        /// <param name="isEnabled">if set to <c>true</c> [is enabled].</param>
        public EnableBackupJob(string jobName, string jobId, bool isEnabled)
        {
            // Both the name and the id are passed on. The script decides which one identifies the
            // job.
            JobName = jobName;
            JobId = jobId;
            // The target state is given explicitly, so the same command both enables and disables.
            IsEnabled = isEnabled;
        }

        /// <summary>
        /// Gets or sets the name of the job.
        /// </summary>
        /// <value>The name of the job.</value>
        public string JobName { get; set; }

        /// <summary>
        /// Gets or sets the job id.
        /// </summary>
        /// <value>The job's id</value>
        public string JobId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this job's IsEnabled property should be updated to IsEnabled
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsEnabled { get; set; }

    }
}
