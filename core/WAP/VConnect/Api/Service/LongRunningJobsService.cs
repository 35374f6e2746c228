/*
 * Keeps an in-memory, process-wide registry of long-running jobs keyed by a generated job id, so
 * one caller can start a job and report progress and an outcome while another polls its status by
 * id. Every public method works on the dictionary only while holding a lock on the dictionary
 * itself, and the private helpers assume that lock is already held. A job's expected sequence is
 * CreateNewJob, any number of UpdateProgress calls, then JobSucceeded or JobFailed, which stamp a
 * completion time. Completed jobs older than fifteen minutes are purged whenever a job is created
 * or completed, and unfinished jobs are never purged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.Common;
namespace SelbeLix.WAP.VConnect.Api.Service
{
    public sealed class LongRunningJobsService
    {
        /// <summary>
        /// Marked volatile to work with the double-checked lock below, so a thread that sees a
        /// non-null reference also sees a fully constructed instance.
        /// </summary>
        private static volatile LongRunningJobsService _instance;
        private static readonly object SyncRoot = new Object();
        /// <summary>
        /// Maps each job id to its status object; read and written only while locked on this same
        /// dictionary.
        /// </summary>
        private readonly Dictionary<string, LongRunningJobStatus> _currentOperations;

        public static LongRunningJobsService Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        // Checked again inside the lock because another thread may have created
                        // the instance between the outer check and taking the lock.
                        if (_instance == null)
                            _instance = new LongRunningJobsService();
                    }
                }

                return _instance;
            }
        }

        private LongRunningJobsService() => this._currentOperations = new Dictionary<string, LongRunningJobStatus>();

        public LongRunningJobInfo CreateNewJob(string subscriptionId)
        {
            lock (this._currentOperations)
            {
                CleanupOldOperations(); // remove some old ones
                // Produces keys such as "subs-abc-job-" followed by a new GUID, so repeated jobs
                // for one subscription never collide; a null subscriptionId leaves that segment
                // empty.
                string key = "subs-" +subscriptionId+ "-job-"+Guid.NewGuid() ;

                this._currentOperations.Add(key, new LongRunningJobStatus()
                                                    {IsComplete = false, ProgressPercentage = 0} );

                return new LongRunningJobInfo() { JobId = key};
            }
        }

        public LongRunningJobStatus GetJobStatus(string jobId)
        {
            lock (this._currentOperations)
            {
                // Unknown ids throw ArgumentException here, whereas the update methods throw
                // ApplicationException.
                if (!this._currentOperations.ContainsKey(jobId))
                    throw new ArgumentException("Job Id not found: " + jobId);

                return this._currentOperations[jobId];
            }
        }

        public void UpdateProgress(string jobId, int percent, object data = null)
        {
            lock (this._currentOperations)
            {
                if (!this._currentOperations.ContainsKey(jobId))
                    throw new ApplicationException("Job Id not found: " + jobId);

                // Values above 100 are clamped, so 130 is stored as 100; negative values are
                // stored unchanged.
                this._currentOperations[jobId].ProgressPercentage = (percent < 100) ? percent : 100;
                // Null data keeps any DataJson set by an earlier call.
                UpdateData(this._currentOperations[jobId], data);
            }
        }

        public void JobSucceeded(string jobId, string message, object data = null)
        {
            lock (this._currentOperations)
            {
                if (!this._currentOperations.ContainsKey(jobId))
                    throw new ApplicationException("Job Id not found: " + jobId);

                UpdateData(this._currentOperations[jobId], data);
                SetOperationCompleted(jobId);
                // Progress is forced to 100 only on success; JobFailed keeps the last reported
                // percentage.
                this._currentOperations[jobId].ProgressPercentage = 100;

                if (string.IsNullOrEmpty(message))
                    this._currentOperations[jobId].Result = "OK";
                else
                {
                    this._currentOperations[jobId].Result = "OKMessage";
                    this._currentOperations[jobId].SuccessMessage = message;
                }
            }
        }

        public void JobFailed(string jobId, string message, object data = null)
        {
            lock (this._currentOperations)
            {
                if (!this._currentOperations.ContainsKey(jobId))
                    throw new ApplicationException("Job Id not found: " + jobId);

                UpdateData(this._currentOperations[jobId], data);
                SetOperationCompleted(jobId);
                this._currentOperations[jobId].Result = "Failed";
                this._currentOperations[jobId].ErrorMessage = message;
            }
            // Logged after the lock is released, so logging does not block other job calls.
            EventLogLogger.LogError(message);
        }

        /// <summary>
        /// Caller must hold the lock on _currentOperations. Cleanup runs before the existence
        /// check, so a job that completed more than fifteen minutes earlier and is completed again
        /// gets purged and then reported as not found.
        /// </summary>
        private void SetOperationCompleted(string opId)
        {
            CleanupOldOperations();

            if (!this._currentOperations.ContainsKey(opId))
                throw new ApplicationException("Job Id not found: " + opId);

            this._currentOperations[opId].CompletedTime = DateTime.UtcNow;
            this._currentOperations[opId].IsComplete = true;
        }

        private void UpdateData(LongRunningJobStatus currentOp, object data)
        {
            if (data == null)
                return;

            currentOp.DataJson = Newtonsoft.Json.JsonConvert.SerializeObject(data);
        }

        private void CleanupOldOperations()
        {
            // With the clock at 12:20 the limit is 12:05, so a job completed at 12:04 is removed
            // while one completed at 12:06 stays.
            var limit = DateTime.UtcNow.AddMinutes(-15);
            // Keys are copied into a list first because removing entries while enumerating the
            // dictionary would throw.
            List<string> listToRemove = this._currentOperations.Where(s => s.Value.IsComplete && s.Value.CompletedTime < limit).Select(s => s.Key).ToList();
            
            foreach (var opId in listToRemove)
                _currentOperations.Remove(opId);
                
            if (listToRemove.Count > 0)
                EventLogLogger.LogInfo(string.Format("Cleaned up {0} old long running jobs", listToRemove.Count));
        }
    }
}
