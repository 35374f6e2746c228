/*
 * Runs one deployment on its own thread. It queues the deployment's operations if the deployment
 * is new, then marks it started. It then loops: fetch the next operation, run it through
 * OperationProcessor, and copy the results onto the deployment. The loop ends at the first failed
 * operation or when no operation is left. A DeploymentProcessorState shared with
 * OperationProcessor holds the stop flag and the heartbeat time. Stop sets that flag, waits up to
 * 30 seconds for the running flag to clear, then aborts the thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelbeLix.Infra.Operations.Persistence.Sql;
using SelbeLix.Infra.Operations.Common;
using SelbeLix.Infra.Operations.Common.DomainModel;

namespace SelbeLix.Infra.Operations.DeploymentService
{
    internal class DeploymentProcessor : IDisposable
    {
        private bool _isRunning;
        private AgentDataService _dataService;
        private IOperationsProviderFactory _operationsProviderFactory;
        private OperationProcessor _opProcessor;
        private DeploymentDataUpdater _deploymentDataUpdater;
        /// <summary>
        /// Passed to the OperationProcessor built in the constructor; its stop flag ends the loop
        /// in InternalProcess, and its heartbeat time backs LastHeartbeatTime.
        /// </summary>
        private DeploymentProcessorState SharedState;
        private Task _asyncTask;
        private Thread _thread;

        public bool IsRunning { get => _isRunning; set => _isRunning = value; }
        private IDeploymentData _deploymentData;
        public IDeploymentData DeploymentData { get => _deploymentData; set => _deploymentData = value; }
        private DateTime _startTime;
        public DateTime StartTime { get => _startTime; set => _startTime = value; }
        public DateTime LastHeartbeatTime { get { return SharedState.LastHeartBeatTime; } }

        public DeploymentProcessor(AgentDataService dataService, IDeploymentData deploymentData, IOperationsProviderFactory operationsProviderFactory, TemplateProcessorSettings appSettings)
        {
            _dataService = dataService;
            _operationsProviderFactory = operationsProviderFactory;
            this.DeploymentData = deploymentData;
            this.SharedState = new DeploymentProcessorState();
            this._opProcessor = new OperationProcessor(_dataService, _operationsProviderFactory, SharedState, appSettings);
            this._deploymentDataUpdater = new DeploymentDataUpdater(_dataService);
        }

        public void Process()
        {
            // The running flag is set by the worker thread itself, so this only rejects a call
            // made after a run has actually begun.
            if(_isRunning)
            {
                throw new Exception("Already Processing a deployment. Process can not be called again.");
            }
            _thread = new Thread(InternalProcess);
            _thread.Start();

        }
        private object _runningUpdateLock = new object();
        private void InternalProcess()
        {
            DateTime start = DateTime.UtcNow;
            try
            {
                UpdateRunning(true);
                // Only a New deployment has its operations queued, and the returned record
                // replaces the current one; any other status resumes from what is already stored.
                if (DeploymentData.Status == OperationExecutionStatus.New)
                {
                    this.DeploymentData = _dataService.QueueDeploymentOperationsForExecution(_deploymentData.DeploymentId);                    
                }
                
                DeploymentData.Status = OperationExecutionStatus.DeploymentProcessStarted;
                DeploymentData.StartTime = DateTime.UtcNow;
                // A DataException here is taken to mean the deployment is gone, so the stop flag
                // is set, the loop never runs, and no status is written.
                try
                {
                    _dataService.UpdateDeployment(DeploymentData);
                }
                catch(System.Data.DataException)
                {
                    //as of now deployment is just deleted or the deployment table is not found

                    SharedState.DeploymentIsStopped();
                }
                while (!SharedState.IsDeploymentStopped)
                {
                    OperationInfo opToExecute = _dataService.FetchNextOperationToExecute(DeploymentData.DeploymentId);
                    // No fetchable operation ends the run; UpdateDeploymentForCompletion then
                    // picks completed or stalled by counting unfinished operations.
                    if (opToExecute == null)
                    {
                        UpdateDeploymentForCompletion();
                        SharedState.DeploymentIsStopped();
                    }
                    else
                    {
                        // Reloaded before each operation so the processor sees the stored status,
                        // including changes made outside this thread.
                        DeploymentData = _dataService.GetDeployment(DeploymentData.DeploymentId); //get the latest deployment information, presently its only for getting the status.
                        _opProcessor.ProcessOp(DeploymentData, opToExecute);

                        _deploymentDataUpdater.UpdateDeploymentParamsFromOpResult(DeploymentData, opToExecute);
                        // Success needs both OperationCompleted and ExecutionSuccess, so a
                        // completed operation with any other result also stops the run after its
                        // info is copied onto the deployment.
                        if (!IsOperationSuceeded(opToExecute))
                        {
                            _deploymentDataUpdater.UpdateFromOpInfo(DeploymentData, opToExecute);
                            SharedState.DeploymentIsStopped();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other exception, including one from queueing or fetching, ends the run with
                // a status carrying the message and full exception text.
                _deploymentDataUpdater.UpdateStatusWithMessage(DeploymentData, OperationExecutionStatus.DeploymentProcessStopToUnExpectedException, message: ex.Message, stackTrace: ex.ToString());
            }
            finally
            {
                // Cleared on every exit path so SleepUntilIsRunning in Stop can return early.
                UpdateRunning(false); //this ensures to run the same deployment next time. To identify as a running process, this will be the flag to indicate it.
            }
            TimeSpan timeTakenToProcess = DateTime.UtcNow - start;
        }

        private void UpdateDeploymentForCompletion()
        {
            // For example, a count of 3 yields DeploymentHasNotCompletedOperations with 3 in the
            // message, and 0 yields DeploymentProcessCompleted.
            int notCompletedOperationsCount = _dataService.GetNotCompletedOperationsCount(DeploymentData.DeploymentId);
            if (notCompletedOperationsCount == 0)
            {
                string message = "Completed successfully.";
                _deploymentDataUpdater.UpdateStatusWithMessage(DeploymentData, OperationExecutionStatus.DeploymentProcessCompleted, message);
            }
            else
            {
                string message = $"One or more operations is not completed, but we couldnt retrieve any operations at this time.\nNumber of in-complete operations: {notCompletedOperationsCount}";
                _deploymentDataUpdater.UpdateStatusWithMessage(DeploymentData, OperationExecutionStatus.DeploymentHasNotCompletedOperations, message);
            }
        }

        private bool IsOperationSuceeded(OperationInfo opToExecute)
        {
            return opToExecute.ExecutionStatus == OperationExecutionStatus.OperationCompleted && opToExecute.ResultStatus == ResultStatus.ExecutionSuccess;
        }

        private void UpdateRunning(bool isRunning)
        {
            lock (_runningUpdateLock)
            {
                _isRunning = isRunning;
            }
        }
        private void SleepUntilIsRunning(TimeSpan sleepTime)
        {
            DateTime start = DateTime.UtcNow;
            // Polls at most once a second: a 30-second wait uses a 1-second delay and a 500 ms
            // wait uses 500 ms, so it returns within about one delay of the flag clearing.
            TimeSpan delay = sleepTime > TimeSpan.FromSeconds(1) ? TimeSpan.FromSeconds(1) : sleepTime;
            while (start + sleepTime > DateTime.UtcNow)
            {
                if (!_isRunning)
                {
                    break;
                }
                Thread.Sleep(delay);
            }
        }
        /// <summary>
        /// Stops the deployment execution and waits for 30 secs max to abort the thread
        /// </summary>
        /// <returns></returns>
        public Task StopAsync()
        {
            return Task.Run(Stop);
        }

        private void Stop()
        {
            // Repeated calls, or calls after the run stopped on its own, skip the wait and the
            // abort.
            if (SharedState.IsDeploymentStopped)
            {
                return;
            }
            this.SharedState.DeploymentIsStopped();
            // Gives the loop up to 30 seconds to see the flag and finish its current operation
            // before the thread is aborted.
            SleepUntilIsRunning(TimeSpan.FromSeconds(30));
            if (_asyncTask != null)
            {
                try
                {
                    _asyncTask.Dispose();
                }
                catch
                {
                }
                _asyncTask = null;
            }
            if (_thread != null)
            {
                try
                {
                    _thread.Abort();
                }
                catch
                {

                }
                _thread = null;
            }
        }

        public void Dispose()
        {
            // Starts Stop on a pool thread and returns without waiting for it.
            this.StopAsync();
        }
    }
}
