/*
 * Turns each operation result into a status write through AgentDataService and decides whether the
 * operation is finished. ProcessResult stores the latest result, and ReportStatus maps its status
 * to a save: Running is saved as a report only when something changed or a report is due; Success
 * and WaitForSuccess finish the operation; Incomplete resets it; other statuses are cancelled,
 * scheduled for retry or completed once retries run out. Every write stamps lastReportTime, and
 * statusReported records whether the last write counted as a report. ProcessResult must run before
 * CheckTimeout so that ReportStatus has a current result.
 */
using SelbeLix.Operations.Common;
using SelbeLix.Operations.DeploymentService;

using System;

internal sealed class OperationRetryHandler
{
    private AgentDataService dataService;

    /// <summary>
    /// Latest result passed to ProcessResult; null until then, and read by ReportStatus and
    /// SetRetryMessage.
    /// </summary>
    private OperationResult currentResult;

    /// <summary>
    /// Serves both as the heartbeat period in IsReportDue and as the elapsed-time threshold in
    /// CheckTimeout.
    /// </summary>
    private TimeSpan reportInterval = TimeSpan.FromSeconds(60);

    /// <summary>
    /// False at start and after a save with report false; every UpdateOperation write sets it true.
    /// </summary>
    private bool statusReported;

    /// <summary>
    /// MinValue makes the first IsReportDue check true at once.
    /// </summary>
    private DateTime lastReportTime = DateTime.MinValue;

    public OperationRetryHandler(AgentDataService service)
    {
        dataService = service;
    }

    private OperationResult GetCurrentResult()
    {
        return currentResult;
    }

    private void SetCurrentResult(OperationResult result)
    {
        currentResult = result;
    }

    /// <summary>
    /// Returns true only for Success, WaitForSuccess and failure with retries exhausted; Running,
    /// Incomplete, cancel and retry return false.
    /// </summary>
    public bool ProcessResult(IOperationData operation, OperationResult result)
    {
        SetCurrentResult(result);
        statusReported = false;
        return ReportStatus(operation, false);
    }

    private bool ReportStatus(IOperationData operation, bool forceReport)
    {
        bool finished = false;

        string message = null;
        switch (GetCurrentResult().ResultStatus)
        {
            case OperationResultStatus.Running:
            {
                /* Even if we're still running, we want to make a report
                   at the reporting intervals to show that we're still
                   alive and well. Do that here. */
                bool report = operation.ResultStatus != OperationResultStatus.Running
                    || operation.ExecutionStatus != OperationExecutionStatus.Running
                    || IsReportDue()
                    || forceReport;
                // For example, a second Running result 30 seconds after the last write, with the
                // stored record already Running on both statuses, is saved without a report.
                SaveOperation(operation, OperationExecutionStatus.Running, GetCurrentResult(), report);
                break;
            }
            
            case OperationResultStatus.Success:
            {
                SaveOperation(operation, OperationExecutionStatus.Succeeded, GetCurrentResult(), true);
                finished = true;

                break;
            }

            case OperationResultStatus.WaitForSuccess:
            {
                // The operation completes but keeps its previously stored result status rather
                // than the new one, and this run still counts toward RetryCount.
                message = string.Format(Settings.GetString(-1352520712), GetCurrentResult().ResultMessage);
                UpdateOperation(operation, System.DateTime.UtcNow, OperationExecutionStatus.Complete,
                    operation.ResultStatus, message, GetCurrentResult().ResultException, GetCurrentResult().AsyncState, GetCurrentResult().PercentComplete, GetCurrentResult().ResultData,
                    GetCurrentResult().HostOutput, operation.RetryCount + 1);
                finished = true;

                break;
            }

            case OperationResultStatus.Incomplete:
            {
                // Execution status goes back to NotStarted; no retry is counted and finished stays
                // false.
                SaveOperation(operation, OperationExecutionStatus.NotStarted, GetCurrentResult(), true);

                break;
            }

            default:
            {
                // A NotStarted result with Cancelled execution status is saved as Cancelled, using
                // no retry and returning false.
                if (GetCurrentResult().ResultStatus == OperationResultStatus.NotStarted
                    && GetCurrentResult().ExecutionStatus == OperationExecutionStatus.Cancelled)
                {
                    /* External cancel note. */
                    SaveOperation(operation, OperationExecutionStatus.Cancelled, GetCurrentResult(), true);
                }
                else if (operation.RetryCount < operation.MaxRetryAttempts)
                {
                    /* We're allowed to retry from here, so tell the system that
                       we want to retry. */
                    message = string.Format(Settings.GetString(-1352520780), operation.RetryCount + 1, GetCurrentResult().ResultMessage);
                    // The recorded count is the number of the upcoming attempt: RetryCount 0 with
                    // MaxRetryAttempts 3 records RetryCount 1 and RetryScheduled.
                    UpdateOperation(operation, System.DateTime.UtcNow, OperationExecutionStatus.RetryScheduled,
                        GetCurrentResult().ResultStatus, message, GetCurrentResult().ResultException, GetCurrentResult().AsyncState, GetCurrentResult().PercentComplete, GetCurrentResult().ResultData,
                        GetCurrentResult().HostOutput, operation.RetryCount + 1);
                }
                else
                {
                    /* We're out of retries, so this is the end of the line. Report
                       the problem. */
                    message = string.Format(Settings.GetString(-1352520892), operation.MaxRetryAttempts, GetCurrentResult().ResultMessage);
                    // With RetryCount 3 and MaxRetryAttempts 3, this branch completes the
                    // operation under its previously stored result status and records RetryCount
                    // 4.
                    UpdateOperation(operation, System.DateTime.UtcNow, OperationExecutionStatus.Complete,
                        operation.ResultStatus, message, GetCurrentResult().ResultException, GetCurrentResult().AsyncState, GetCurrentResult().PercentComplete, GetCurrentResult().ResultData,
                        GetCurrentResult().HostOutput, operation.RetryCount + 1);
                    finished = true;
                }

                break;
            }
        }

        return finished;
    }

    /// <summary>
    /// Forces a report only when the caller's elapsed time is strictly greater than reportInterval
    /// and the last write was not a report, so exactly 60 seconds does nothing.
    /// </summary>
    public void CheckTimeout(IOperationData operation, TimeSpan elapsed)
    {
        if (elapsed > reportInterval)
        {
            if (statusReported == false)
            {
                ReportStatus(operation, true);
            }
        }
    }

    /// <summary>
    /// Completes an operation still waiting on a retry it may no longer take, for example
    /// RetryScheduled at RetryCount 3 of 3. Percent complete is written as -1, the retry count
    /// stays unchanged, and statusReported is left as it was.
    /// </summary>
    public bool FailIfRetriesExhausted(IOperationData operation)
    {
        if (operation.ExecutionStatus == OperationExecutionStatus.RetryScheduled
            && operation.RetryCount >= operation.MaxRetryAttempts)
        {
            string message = string.Format(Settings.GetString(-1352520959), operation.MaxRetryAttempts, operation.ResultMessage);
            dataService.UpdateOperation(operation, System.DateTime.UtcNow, OperationExecutionStatus.Complete,
                operation.ResultStatus, message, operation.ResultException, operation.AsyncState, -1, operation.ResultData, operation.HostOutput, operation.RetryCount);
            lastReportTime = System.DateTime.UtcNow;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Both branches write RetryScheduled without changing RetryCount. When an unreported current
    /// result exists, the caller's message and exception are combined with that result's own.
    /// Otherwise the operation's stored values are reused.
    /// </summary>
    public void SetRetryMessage(IOperationData operation, string message, string exception)
    {
        if (GetCurrentResult() != null && statusReported == false)
        {
            string resultMessage = string.Format(Settings.GetString(-1352520918), message, GetCurrentResult().ResultMessage);
            string resultException = string.Format(Settings.GetString(-1352521018), exception, GetCurrentResult().ResultException);

            UpdateOperation(operation, System.DateTime.UtcNow, OperationExecutionStatus.RetryScheduled,
                GetCurrentResult().ResultStatus, resultMessage, resultException, GetCurrentResult().AsyncState, GetCurrentResult().PercentComplete,
                GetCurrentResult().ResultData, operation.HostOutput, operation.RetryCount);
        }
        else
        {
            UpdateOperation(operation, System.DateTime.UtcNow, OperationExecutionStatus.RetryScheduled,
                operation.ResultStatus, message, exception, operation.AsyncState, operation.PercentComplete, operation.ResultData,
                operation.HostOutput, operation.RetryCount);
        }
    }

    /// <summary>
    /// The report flag is copied into statusReported, so an unreported save leaves CheckTimeout
    /// free to force one later.
    /// </summary>
    public void SaveOperation(IOperationData operation, OperationExecutionStatus executionStatus, OperationResult result, bool report)
    {
        dataService.UpdateOperation(operation, executionStatus, result, report);
        lastReportTime = System.DateTime.UtcNow;
        statusReported = report;
    }

    /// <summary>
    /// Used by the retry, WaitForSuccess and exhausted-retry paths; every write here counts as a
    /// report.
    /// </summary>
    private void UpdateOperation(IOperationData operation, System.DateTime timestamp, OperationExecutionStatus executionStatus,
        OperationResultStatus resultStatus, string message, string exception, string asyncState, double percentComplete, JsonParameters resultData, string hostOutput, int retryCount)
    {
        dataService.UpdateOperation(operation, timestamp, executionStatus, resultStatus, message, exception, asyncState, percentComplete, resultData, hostOutput, retryCount);
        lastReportTime = System.DateTime.UtcNow;
        statusReported = true;
    }

    private bool IsReportDue()
    {
        // A write at time t makes a report due only strictly after t plus 60 seconds.
        return lastReportTime + reportInterval < System.DateTime.UtcNow;
    }
}
