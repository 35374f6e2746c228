/*
 * Pairs an ExecutionTask with the TaskCompletionSource that signals its end and the
 * CancellationTokenSource that can stop it. A caller can then block until the work finishes or the
 * task's OperationTimeout passes. Result is read after waiting, so whoever completes TaskSource
 * must set Result first. ScriptResult and ScriptResult<T> carry the IsSuccess shape that
 * Script.GetResults filters on.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SelbeLix.WAP.Common
{
    public class QueuedExecutionTask : IDisposable
    {
        public readonly TaskCompletionSource<object> TaskSource;
        public CancellationTokenSource CancelSource { get; private set; }

        public readonly ExecutionTask Op;
        public ExecutionTaskResult Result { get; set; }

        public QueuedExecutionTask(TaskCompletionSource<object> taskSource, ExecutionTask op, CancellationTokenSource cancelSource)
        {
            this.TaskSource = taskSource;
            this.Op = op;
            this.CancelSource = cancelSource;
        }

        public void Cancel()
        {
            CancelSource.Cancel();
        }

        public ExecutionTaskResult WaitForCompletion()
        {
            var t = Wait();
            // On timeout, an error result is built from the message and whatever Result holds at
            // that moment, which may still be null.
            if (!t)
            {
                var text = String.Format("Operation Timedout after {0} timespan in {1}", Op.OperationTimeout, "QueuedOperation");
                return ExecutionTaskResult.GetError(text, Result);
            }
            return Result;
        }

        public bool Wait()
        {
            return TaskSource.Task.Wait(Op.OperationTimeout);
        }

        public bool Wait( TimeSpan timeout )
        {
            return TaskSource.Task.Wait( timeout );
        }

        /// <summary>
        /// After Dispose, CancelSource is null, so Cancel must only be called before it.
        /// </summary>
        public void Dispose()
        {
            if ( CancelSource != null )
            {
                this.CancelSource.Dispose();
                this.CancelSource = null;
            }
        }
    }

    public class ScriptResult
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public string Exception { get; set; }
        public int ErrorCode { get; set; }
        public bool IsWaitingForAsyncCompletion { get; set; }
    }

    public class ScriptResult <T> : ScriptResult
    {
        public T Details { get; set; }
    }
}
