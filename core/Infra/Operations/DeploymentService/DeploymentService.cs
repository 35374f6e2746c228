/*
 * Runs a background loop that, on each check interval, either hands over to the operations path
 * when an operations repository is set, or purges old deployments at most once a day and then
 * fills free slots of the local queue with unassigned deployments. Start creates one background
 * thread running that loop. Stop sets the stop event, waits for the loop, and then stops the
 * queued deployments. The loop and Stop both take the queue's lock, so stopping never interleaves
 * with a round that is adding deployments.
 */
using System;
using System.Linq;
using System.Threading;
using SelbeLix.Infra.Operations.Common;
using SelbeLix.Infra.Operations.Common.Invoker;

namespace SelbeLix.Infra.Operations.DeploymentService
{
    /// <summary>
    /// The in-process agent: every check interval it frees the slots of finished deployments, purges
    /// deployments past the retention period once a day, and starts waiting deployments while a slot
    /// is free.
    /// </summary>
    public partial class DeploymentService
    {
        private readonly SelbeLix.Operations.DeploymentService.AgentDataService _dataService;
        private readonly IOperationsRepository _repository;
        private readonly TemplateProcessorSettings _settings;
        private readonly LocalDeploymentQueue _queue;
        /// <summary>
        /// Set by Stop. Run waits on it between rounds, and the slot-filling loop polls it, so a
        /// stop request ends a round before another deployment is added.
        /// </summary>
        private readonly ManualResetEvent _stopEvent = new ManualResetEvent(false);
        private Thread _thread;
        /// <summary>
        /// Starts at MinValue so the first round after construction purges at once; after that a
        /// purge runs only once more than a day has passed.
        /// </summary>
        private DateTime _lastPurge = DateTime.MinValue;

        public DeploymentService(string agentId, IOperationsRepository repository, IOperationsProviderFactory operationsProviderFactory, TemplateProcessorSettings settings, int maxParallelDeployments)
        {
            _repository = repository;
            _settings = settings;
            _dataService = new SelbeLix.Operations.DeploymentService.AgentDataService(agentId, repository);
            // The queue gets the same data service this loop fetches deployments with.
            _queue = new LocalDeploymentQueue(maxParallelDeployments, _dataService, operationsProviderFactory, settings);
        }

        public void Start()
        {
            if (_thread != null)
            {
                throw new InvalidOperationException("The deployment service is already started.");
            }
            // Needed after an earlier Stop, which leaves the event set and would end the new loop
            // after its first round.
            _stopEvent.Reset();
            _thread = new Thread(Run) { IsBackground = true, Name = "DeploymentService" };
            _thread.Start();
        }

        public void Stop()
        {
            _stopEvent.Set();
            // Waits at most 30 seconds; the field is cleared either way so Start can be called
            // again.
            _thread?.Join(TimeSpan.FromSeconds(30));
            _thread = null;
            if (_queue == null)
            {
                StopOperationsDeployments();
                return;
            }
            lock (_queue.QueueOperationLockObject)
            {
                _queue.StopAllAsync();
            }
        }

        private void Run()
        {
            // The do-while runs the first check at once, then waits the check interval or until
            // Stop sets the event, which ends the loop; the wait is at least one second, so a
            // setting of 0 gives 1.
            do
            {
                try
                {
                    // Any exception from a round is written to standard error and swallowed, so
                    // one failing round does not end the loop.
                    CheckDeployments();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("DeploymentService: " + ex);
                }
            }
            while (!_stopEvent.WaitOne(TimeSpan.FromSeconds(Math.Max(1, _settings?.NewTemplatesCheckIntervalSeconds ?? _opsSettings.NewDeploymentsCheckIntervalSeconds))));
        }

        private void CheckDeployments()
        {
            if (_opsRepository != null)
            {
                CheckOperationsDeployments();
                return;
            }

            // Example: retention 30 days and last purge 25 hours ago gives a purge of deployments
            // past 30 days and a reset of the clock. A retention of 0 or less turns purging off.
            if (_settings.RetentionPeriodDays > 0 && DateTime.UtcNow - _lastPurge > TimeSpan.FromDays(1))
            {
                _repository.PurgeDeployments(_settings.RetentionPeriodDays);
                _lastPurge = DateTime.UtcNow;
            }

            lock (_queue.QueueOperationLockObject)
            {
                // Runs first so finished deployments give back their slots before IsSlotAvailable
                // is read.
                _queue.Cleanup();
                while (_queue.IsSlotAvailable && !_stopEvent.WaitOne(0))
                {
                    // A deployment stays claimable until its processor has queued its operations, so
                    // one that is already being processed ends this round.
                    var deployment = _dataService.TryFetchUnAssignedDeploymentForExecution();
                    // Stops when nothing is waiting, or when the fetched deployment is already in
                    // the queue.
                    if (deployment == null || _queue.DeploymentQueue.Any(p => p.DeploymentData.DeploymentId == deployment.DeploymentId))
                    {
                        break;
                    }
                    _queue.Add(deployment);
                }
            }
        }
    }
}
