/*
 * Runs a script command as a queued task on a script server and turns its typed output into a task
 * result. A caller queues the task through ServerInfo.Enqueue and then waits on the returned
 * handle for up to OperationTimeout. DoOperation, the handler for queued execution, builds a
 * ScriptClient, runs the command and keeps the first result object. Errors in DoOperation and
 * WaitForCompletion are returned as error results rather than thrown, and a host context flagged
 * to close its runspace is closed after each run. ScriptResult carries the status, message, error
 * code and output, and ScriptResult<T> adds typed details.
 */
using System;
using System.Linq;
using System.Management.Automation;
using System.Threading;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.Common.PowerShell.PsHost;

namespace SelbeLix.WAP.Common
{
    /// <summary>
    /// K needs a parameterless constructor because RunScriptToGetResult creates a K itself when the
    /// script produces no output.
    /// </summary>
    public class ScriptExecutionTask<K> : ScriptExecutionTask where K : ScriptResult, new()
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="operationCommand">operation command to run</param>
        /// <param name="scriptServerInfo">information about script server - used to schedule operation</param>
        /// <param name="psHostContext"></param>
        public ScriptExecutionTask(Script operationCommand, ScriptServerInfo scriptServerInfo, PsHostContext psHostContext = null)
            : base(operationCommand, scriptServerInfo, psHostContext)
        {
        }

        public ScriptExecutionTask(Script operationCommand, FileBasedScript beforeCommand, FileBasedScript successCommand,
            FileBasedScript errorCommand, ScriptServerInfo scriptServerInfo, PsHostContext psHostContext = null)
            : base(operationCommand, beforeCommand, successCommand, errorCommand, scriptServerInfo, psHostContext)
        {
        }


        /// <summary>
        /// Syncronous call to queue operation for execution and wait for it to complete within defined timeout
        /// </summary>
        /// <returns>result of execution of operations</returns>
        public ExecutionTaskResult QueueAndWaitForCompletion()
        {
            // QueueForExecution is called here without a cancellation source.
            var queuedOp = QueueForExecution();
            return WaitForCompletion(queuedOp);
        }

        /// <summary>
        /// Asyncronously queues execution of operation
        /// </summary>
        /// <param name="cancellationTokenSource">cancellation point</param>
        /// <returns>queued item used to monitor execution</returns>
        public QueuedExecutionTask QueueForExecution(
            CancellationTokenSource cancellationTokenSource = null)
        {
            return ServerInfo.Enqueue(this, cancellationTokenSource);
        }

        /// <summary>
        /// Wait for queued operation to be executed or timeout
        /// </summary>
        /// <param name="queuedOp">queued operation handle</param>
        /// <returns>result of execution of operations</returns>
        public ExecutionTaskResult WaitForCompletion(QueuedExecutionTask queuedOp)
        {
            // The start time is used only to report elapsed time in the abort message.
            var start = DateTime.UtcNow;
            try
            {
                // Nothing here cancels the queued task when the wait runs out; the caller only
                // gets an error result that names the remote server.
                if (!queuedOp.Wait(OperationTimeout))
                {
                    return ExecutionTaskResult.GetError(
                        $"Operation Timeout Error: Operation did not complete within {OperationTimeout}. This could have been caused by heavy load on hosting machine {ServerInfo.RemoteServer}", null);
                }
                return queuedOp.Result;
            }
            catch (ThreadAbortException ex)
            {
                // The third GetError argument is true here, the position the SelbeLixOpError catch
                // uses for its retryable flag.
                var elapsed = DateTime.UtcNow - start;
                return ExecutionTaskResult.GetError(
                    $"Operation cancelled to abort due to recycle of application. Elapsed:{elapsed} Timeout: {OperationTimeout} {ex.Message}-{ex.InnerException?.Message}", null, true, ex.ToString());
            }
        }



        /// <summary>
        /// Handler for pending operations in queued execution
        /// </summary>
        /// <param name="executionInfo">Execution context for operations</param>
        /// <param name="cancellationTokenSource">cancellation point</param>
        /// <returns>Result of operation execution</returns>
        public override ExecutionTaskResult DoOperation(ExecutionInfo executionInfo,
            CancellationTokenSource cancellationTokenSource = null)
        {
            // The result starts as a failure and becomes a success only through the script result,
            // or when there is no operation command, which reports "No Command".
            var rs = new ExecutionTaskResult(false);
            K op = default(K);
            try
            {
                if (OnOperationCommand != null)
                {
                    op = RunScriptToGetResult(OnOperationCommand, executionInfo, cancellationTokenSource);
                    rs.IsSuccess = op.IsSuccess;
                    rs.Message = op.Message;
                    // A nonzero error code is appended without a separator, so message "Failed"
                    // with code 5 gives "FailedERRORCODE $5".
                    if (op.ErrorCode != 0)
                    {
                        rs.Message += $"ERRORCODE ${op.ErrorCode}";
                    }
                    rs.Exception = op.Exception;
                    // The whole K is kept as Result so that GetResult can cast it back.
                    rs.Result = op;
                }
                else
                {
                    rs.IsSuccess = true;
                    rs.Message = "No Command";
                }
            }
            catch (SelbeLixOpError ex)
            {
                // Only SelbeLixOpError carries its retryable flag through; other exceptions below
                // use the GetError defaults.
                return ExecutionTaskResult.GetError("Execution Error:" + ex.Message, null, ex.IsRetryable);
            }
            catch (Exception ex)
            {
                return ExecutionTaskResult.GetError("Execution Error:" + ex.Message);
            }
            finally
            {
                // This runs on success and on each catch path, so a context flagged
                // IsCloseRunspaceAfterCompletion has its runspace closed even when the script
                // throws.
                if (CurrentPsHostContext != null && CurrentPsHostContext.IsCloseRunspaceAfterCompletion)
                {
                    ServerInfo.CloseRunspace(executionInfo, CurrentPsHostContext);
                }
            }
            return rs;
        }

        /// <summary>
        /// Returns null when Result is null or holds another type, because of the "as" cast.
        /// </summary>
        public K GetResult(ExecutionTaskResult result)
        {
            return result.Result as K;
        }

        protected override void OnDispose()
        {
        }

        /// <summary>
        /// Creates a new ScriptClient for each call from the server info, execution info and host
        /// context, runs the command and takes its first K.
        /// </summary>
        K RunScriptToGetResult(Script cmd, ExecutionInfo executionInfo, CancellationTokenSource cancellationTokenSource)
        {
            var pshost = new ScriptClient(ServerInfo, executionInfo, CurrentPsHostContext); 
            var ops = cmd.Run<K>(pshost, cancellationTokenSource);
            K rs;
            // FirstOrDefault returning null covers both an empty sequence and a null first
            // element. The outcome is a success only for a file-based script marked to skip
            // missing files; otherwise it is a failure naming the script type.
            if (ops == null || ops.FirstOrDefault() == null)
            {
                if (cmd is FileBasedScript && ((FileBasedScript)cmd).IsSkipIfFileNotExist)
                {
                    rs = new K()
                    {
                        IsSuccess = true,
                        Message = $"No output script '{(FileBasedScript)cmd}' file does not exist on hosting machine"
                    };
                }
                else
                {
                    rs = new K()
                    {
                        IsSuccess = false,
                        Message =
                            $"Execution Error: No output from execution of script {cmd.GetType().Name} on hosting machine"
                    };
                }
            }
            else
            {
                rs = ops.First();
            }
            // When the global IsNotThrowOnPowerShellErrors switch is on, a failed result is logged
            // and then reported as success, including the no-output failure above.
            if (ScriptExecutionTask.IsNotThrowOnPowerShellErrors && !rs.IsSuccess)
            {
                EventLogLogger.LogError("Ignore PowerShell Error", new object[] { rs.Message });
                rs.IsSuccess = true;
            }
            return rs;
        }
    }

    /// <summary>
    /// Values a script reports back; DoOperation copies IsSuccess, Message, ErrorCode and Exception
    /// into the task result.
    /// </summary>
    public class ScriptResult
    {
        public ScriptResult()
        {
        }

        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public string Exception { get; set; }
        public int ErrorCode { get; set; }

        public bool IsWaitingForAsyncCompletion { get; set; }
        public string DetailsJson { get; set; }
        public string HostOutput { get; set; }
    }

    /// <summary>
    /// Adds a typed Details value; nothing in this class links it to DetailsJson.
    /// </summary>
    public class ScriptResult<T> : ScriptResult
    {
        private T details;

        public ScriptResult()
        {
        }

        public T Details
        {
            get { return details; }
            set { details = value; }
        }
    }
}
