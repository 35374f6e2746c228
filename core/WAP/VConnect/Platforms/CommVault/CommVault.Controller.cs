/*
 * Polls a Commvault backup job until its status reaches a success state, and throws if the status
 * is a failure state or "Pending". WaitForJobCompletion blocks the calling thread: it fetches the
 * job summary synchronously through Task.Run and sleeps two seconds between polls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses;
using SelbeLix.WAP.VConnect.Platforms.Commvault;

namespace SelbeLix.WAP.VConnect.Platforms.CommVault
{
    #region class CommvaultJobStatus

    public class CommvaultJobStatus
    {
        /// <summary>
        /// Statuses are matched exactly and case-sensitively by List.Contains, so a job that
        /// completes with errors or warnings still counts as success.
        /// </summary>
        private static List<String> JobSuccessStates
        {
            get
            {
                return new List<string>
                {
                    "Completed",
                    "Completed w/ one or more errors",
                    "Completed w/ one or more warnings"
                };
            }
        }

        /// <summary>
        /// Any of these statuses ends the wait with an exception.
        /// </summary>
        private static List<string> JobFailureStates
        {
            get
            {
                return new List<string>
                {
                    "Failed",
                    "Failed to Start",
                    "Killed",
                    "Suspended",
                    "Suspend Pending",
                    "Abnormal Terminated Cleanup",
                    "Kill Pending"
                };
            }
        }

        public static void WaitForJobCompletion(CommvaultClient commvaultClient, string jobId)
        {
            bool isJobCompleted = false;

            while (!isJobCompleted)
            {
                // Reading .Result blocks until the call finishes, and a faulted call surfaces as
                // an AggregateException.
                CommvaultBackupJobSummaryResponse jobResponse = Task.Run(() => commvaultClient.GetBackupJobPropAsync(jobId)).Result;

                // Only the first job in the response is examined, so an empty Jobs list throws
                // here.
                var jobStatus = jobResponse.Jobs[0].JobSummary.Status;
                if (JobSuccessStates.Contains(jobStatus))
                {
                    isJobCompleted = true;
                }
                if (JobFailureStates.Contains(jobStatus))
                {
                    throw new SelbeLixOpError($"Restoring VM Backup failed during restoration." +
                                              $"Error Message: Status of Restore Job is{jobStatus}");
                }

                // A pending job is not waited on; the wait ends with an exception that carries the
                // reported reason.
                if (jobStatus.Equals("Pending"))
                {
                    string pendingReason = jobResponse.Jobs[0].JobSummary.PendingReason;
                    throw new SelbeLixOpError($"Restoring VM Backup failed during restoration." +
                                              $"Error Message: Status of Restore Job is{jobStatus} and Pending Reason is {pendingReason} ");
                }

                // Any other status, such as "Running", loops again after the pause, and the loop
                // has no timeout or retry limit.
                if (!isJobCompleted)
                {
                    Thread.Sleep(2000);
                }
            }
        }
    }
    #endregion
}
