/*
 * Runs one deployment's operations in order on a dedicated thread, talking to the store through
 * AgentDataService. InternalProcess queues the deployment's operations unless it is already
 * Assigned, then marks it Running. It then fetches the next queued operation, runs it through
 * OperationProcessor with the deployment's current input parameters and folds the result back into
 * the deployment. The loop ends when no operation is left, when an operation does not succeed, or
 * when Stop sets the flag in the TemplatesProcessorState it shares with OperationProcessor. An
 * exception leaves the deployment in Retry with the exception text, and _isRunning is cleared in
 * every case.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelbeLix.Infra.Operations.Common.DomainModel;
using SelbeLix.Infra.Operations.Common.OperationContracts;
using SelbeLix.Operations.DeploymentService;
using OperationInfo = SelbeLix.Infra.Operations.Common.DomainModel.OperationInfo;

namespace SelbeLix.Infra.Operations.Common.Invoker
{
    public class TemplateProcessor:IDisposable
    {
        #region Class Variables
        /// <summary>
        /// Set to true and to false by the worker thread through UpdateRunning; Stop polls it to
        /// learn when the worker has finished.
        /// </summary>
        private bool _isRunning;
        private readonly AgentDataService _dataService;
        private readonly IOperationsProviderFactory _operationsProviderFactory;
        private readonly OperationProcessor _opProcessor;
        private readonly TemplateExecutionDataUpdater _deploymentDataUpdater;
        /// <summary>
        /// One instance shared with OperationProcessor, so both see a stop request and the
        /// heartbeat time.
        /// </summary>
        private readonly TemplatesProcessorState SharedState;
        private Task _asyncTask;
        private Thread _thread;
        
        private readonly object _runningUpdateLock = new object();
        #endregion

        #region Public
        public bool IsRunning
        {
            get { return _isRunning; }
            set { _isRunning = value; }
        }

        private IDeploymentData _deploymentData;
        public IDeploymentData DeploymentData
        {
            get
            {
                return _deploymentData;
            }
            set { _deploymentData = value; }
        }

        private DateTime _startTime;
        public DateTime StartTime
        {
            get
            {
                return _startTime;
            }
            set { _startTime = value; }
        }

        /// <summary>
        /// Comes from the shared state; this class never updates it itself.
        /// </summary>
        public DateTime LastHeartbeatTime
        {
            get { return SharedState.LastHeartBeatTime; }
        }
        #endregion Public

        public TemplateProcessor(AgentDataService dataService, IDeploymentData deploymentData, IOperationsProviderFactory operationsProviderFactory, TemplateProcessorSettings appSettings)
        {
            _dataService = dataService;
            _operationsProviderFactory = operationsProviderFactory;
            DeploymentData = deploymentData;
            SharedState = new TemplatesProcessorState();
            // OperationProcessor gets the same SharedState and writes results back through an
            // OpResultUpdater over the same data service.
            _opProcessor = new OperationProcessor(_operationsProviderFactory, SharedState, appSettings, new OpResultUpdater(_dataService));
            _deploymentDataUpdater = new TemplateExecutionDataUpdater(_dataService);
        }

        public void Process()
        {
            // The worker thread sets _isRunning once it starts, not this method.
            if (_isRunning)
            {
                throw new Exception("Already Processing a template. Process can not be called again.");
            }
            _thread = new Thread(InternalProcess);
            _thread.Start();
        }

        private void InternalProcess()
        {
            var startTime = System.DateTime.UtcNow;
            try
            {
                UpdateRunning(true);

                //If this was assigned then it was already queued on that agent.  
                if (DeploymentData.Status != OperationExecutionStatus.Assigned)
                {
                    // The returned deployment replaces the one held here, so later status changes
                    // are made on the state the data service returned.
                    DeploymentData = _dataService.QueueDeploymentOperationsForExecution(_deploymentData.DeploymentId);
                }

                DeploymentData.Status = OperationExecutionStatus.Running;
                DeploymentData.StartTime = DateTime.UtcNow;
                try
                {
                    // Saves Running and the start time before any operation runs.
                    _dataService.UpdateDeployment(DeploymentData);
                }
                catch (System.Data.DataException)
                {
                    //this can happen when someone deleted this deployment while this was executing. 
                    //trying to stop further processing.  
                    SharedState.StopProcessing();
                }


                while (!SharedState.IsStopped)
                {
                    // The data service moves the chosen operation out of Queued, so each pass gets
                    // a new one; null means none is queued.
                    var opToExecute = _dataService.FetchNextOperationToExecute(DeploymentData.DeploymentId);
                    if (opToExecute == null)
                    {
                        UpdateDeploymentForCompletion();
                        SharedState.StopProcessing();
                    }
                    else
                    {
                        // Reloaded on each pass so that parameters written back by earlier
                        // operations reach the next one.
                        DeploymentData = _dataService.GetDeployment(DeploymentData.DeploymentId);

                        _opProcessor.ProcessOp(opToExecute, DeploymentData.InputParameters);

                        // Runs for failed operations too, before the failure check.
                        _deploymentDataUpdater.UpdateDeploymentParamsFromOpResult(DeploymentData, opToExecute);
                        if (!IsOperationSuceeded(opToExecute))
                        {
                            // On failure the deployment takes its status and message from the
                            // operation, and no later operations run.
                            _deploymentDataUpdater.UpdateFromOpInfo(DeploymentData, opToExecute);
                            SharedState.StopProcessing();
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Any unexpected exception leads to Retry, including exceptions thrown by the data
                // service calls.
                _deploymentDataUpdater.UpdateStatusWithMessage(DeploymentData, OperationExecutionStatus.Retry, ex.Message, ex.ToString());
            }
            finally
            {
                // Cleared even after an exception, which ends Stop's wait early.
                UpdateRunning(false);
            }
            var timeToProcess = DateTime.UtcNow - startTime;
        }


        private void UpdateDeploymentForCompletion()
        {
            // Reached when no operation is queued. Any operation not in Completed, such as one
            // still Running or in Error, keeps this from counting as success. For example, 5
            // operations with 4 completed gives a count of 1 and status Error with "Number of
            // in-complete operations: 1".
            var notCompletedOperationCount = _dataService.GetNotCompletedOperationsCount(DeploymentData.DeploymentId);
            if (notCompletedOperationCount == 0)
            {
                var messages = "Completed successfully.";
                _deploymentDataUpdater.UpdateStatusWithMessage(DeploymentData, OperationExecutionStatus.Completed, messages, null);
            }
            else
            {
                var msg = "One or more operations is not completed, but we couldnt retrieve any operations at this time.\nNumber of in-complete operations: " + notCompletedOperationCount;
                _deploymentDataUpdater.UpdateStatusWithMessage(DeploymentData, OperationExecutionStatus.Error, msg, null);
                //Should not retry this.  
            }
        }

        #region Private
        private bool IsOperationSuceeded(OperationInfo opToExecute)
        {
            // Both fields must agree: a Completed operation with any other result status counts as
            // failed.
            return (opToExecute.ExecutionStatus == OperationExecutionStatus.Completed &&
                    opToExecute.ResultStatus == OperationResultStatus.CompletedWithSuccess);
        }

        private void UpdateRunning(bool isRunning)
        {
            lock (_runningUpdateLock)
            {
                _isRunning = isRunning;
            }
        }

        /// <summary>
        /// Waits at most sleepTime, checking every second or every sleepTime if shorter; returns
        /// early once _isRunning is false. With 30 seconds, that is up to 30 checks.
        /// </summary>
        private void SleepUntilIsRunning(TimeSpan sleepTime)
        {
            var startTime = DateTime.UtcNow;

            TimeSpan checkInterval = sleepTime > TimeSpan.FromSeconds(1) ? TimeSpan.FromSeconds(1) : sleepTime;

            while (startTime + sleepTime > DateTime.UtcNow && _isRunning)
            {
                Thread.Sleep(checkInterval);
            }
        }
        #endregion

        public Task StopAsync()
        {
            // Runs Stop on the thread pool. The task finishes after a wait of up to 30 seconds
            // plus the cleanup.
            return Task.Run(new Action(Stop));
        }

        private void Stop()
        {
            // Returns at once if processing has already stopped, including when the worker stopped
            // itself after the last operation or after a failed one.
            if (SharedState.IsStopped)
            {
                return;
            }

            SharedState.StopProcessing();

            // Gives the worker up to 30 seconds to see the flag and leave its loop before the
            // thread is aborted.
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
                    // Any exception from Abort is swallowed, and the reference is cleared either
                    // way.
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
            // Starts the stop without waiting for it to finish.
            StopAsync();
        }
    }
}
