/*
 * Base for background jobs. Start registers a job with the shared LongRunningJobsService, then
 * starts two background threads: one runs the subclass's Execute through Run, and one nudges the
 * progress percentage. Run reports any exception as a job failure and always sets isJobCompleted,
 * which ends the progress loop. Subclasses must report success themselves.
 */
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Platforms.OpenStack;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System;
using System.Threading;

namespace SelbeLix.WAP.VConnect.Api.Service
{
    public abstract class LongRunningJobBase
    {
        protected readonly IVConnectRepositoryFactory _repositoryFactory;
        protected readonly string subscriptionId;
        protected readonly string ownerUserId;

        protected abstract void Execute();
        public LongRunningJobBase(IVConnectRepositoryFactory repositoryFactory, string subscriptionId, string ownerUserId)
        {
            _repositoryFactory = repositoryFactory;
            this.subscriptionId = subscriptionId;
            this.ownerUserId = ownerUserId;
            // A missing owner id is replaced by a random GUID, so thread names always carry some
            // id.
            if(string.IsNullOrEmpty(this.ownerUserId))
            {
                this.ownerUserId = Guid.NewGuid().ToString();
            }
        }
        protected static readonly LongRunningJobsService LongRunningJobs = LongRunningJobsService.Instance;

        protected Thread mainThread;
        protected Thread progressUpdateThread;
        protected bool isJobCompleted = false;

        private string _jobId;
        public string JobId { get => _jobId;  set => _jobId = value; }
        /// <summary>
        /// JobId is set before either thread starts, so Execute and UpdateProgress can use it.
        /// Start returns without waiting for the work to finish.
        /// </summary>
        public LongRunningJobInfo Start()
        {
            var longRunningJobInfo = LongRunningJobs.CreateNewJob(subscriptionId);
            JobId = longRunningJobInfo.JobId;
            string workerThreadName = $"LRJobWrk, {GetJobType()}, {ownerUserId}, {JobId}";
            mainThread = new Thread(Run)
            {
                IsBackground = true,
                Name = workerThreadName
            };
            mainThread.Start();

            string updateProgressThreadName = $"LRJobWrk, {GetJobType()}, {ownerUserId}, {JobId}";
            progressUpdateThread = new Thread(UpdateProgress)
            {
                IsBackground = true,
                Name = updateProgressThreadName
            };
            progressUpdateThread.Start();
            return longRunningJobInfo;
        }
        protected void Run()
        {
            try
            {
                Execute();
            }
            catch (Exception ex)
            {
                // Errors while reporting the failure are swallowed so that no exception escapes
                // the worker thread, where an unhandled exception would end the process.
                try
                {
                    LongRunningJobs.JobFailed(JobId, $"Unable to complete the Operation. Error: {ex.Message}");
                }
                catch { }
            }
            finally
            {
                isJobCompleted = true;
            }
        }
        /// <summary>
        /// Every 5 seconds adds 5 to the stored percentage until it reads 90 or more or the job
        /// completes. From 0, the value reaches 90 after 18 passes (about 90 seconds), and the next
        /// pass stops. From 88, one pass writes 93. Any exception, such as a failed status read,
        /// silently ends the loop.
        /// </summary>
        protected void UpdateProgress()
        {
            try
            {
                while (!isJobCompleted)
                {
                    Thread.Sleep(5000); //sleep for 5 seconds
                    var status = LongRunningJobs.GetJobStatus(JobId);
                    if(status.ProgressPercentage >= 90)
                    {
                        break;
                    }
                    var latestStatus = status.ProgressPercentage + 5; //increment by 5 
                    LongRunningJobs.UpdateProgress(JobId, latestStatus);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Uses the runtime subclass name, so thread names show the concrete job type.
        /// </summary>
        protected string GetJobType() => GetType().Name;

        /// <summary>
        /// Returns a new repository from the factory on each call.
        /// </summary>
        protected IVConnectRepository GetDataContext()
        {
            return _repositoryFactory.Create();
        }
    }
}
