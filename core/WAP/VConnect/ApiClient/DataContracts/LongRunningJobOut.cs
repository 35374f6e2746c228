/*
 * Describes a long-running job: LongRunningJobInfo identifies it by JobId and an optional
 * deployment, and LongRunningJobStatus reports completion, result, errors, progress and success
 * messages, completion time and extra data as a JSON string.
 */
using System;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class LongRunningJobStatus
    {
        public bool IsComplete { get; set; }

        public string Result { get; set; }

        public string ErrorMessage { get; set; }

        public string ProgressMessage { get; set; }

        /// <summary>
        /// Stored as a plain int; nothing here keeps it within 0 to 100.
        /// </summary>
        public int ProgressPercentage { get; set; }

        public string SuccessMessage { get; set; }

        public DateTime CompletedTime { get; set; }

        public string DataJson { get; set; }
    }

    public class LongRunningJobInfo
    {
        public string JobId { get; set; }

        /// <summary>The deployment running the job, where a deployment runs it (AssessmentController).</summary>
        public long DeploymentId { get; set; }
    }
}
