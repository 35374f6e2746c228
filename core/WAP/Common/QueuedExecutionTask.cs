using System;
using System.Threading;
using System.Threading.Tasks;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.Common.Utility;

namespace SelbeLix.WAP.Common
{
	/// <summary>
	/// Holds a queued ExecutionTask together with its completion source.
	/// </summary>
	public class QueuedExecutionTask : IDisposable
	{
		/// <summary>
		/// Gets the completion source of the queued operation.
		/// </summary>
		public readonly TaskCompletionSource<Object> TaskSource;

		/// <summary>
		/// Gets the Operation that has been queued.
		/// </summary>
        public readonly ExecutionTask Op;

        /// <summary>
        /// Gets the Cancellation context.
        /// </summary>
        private CancellationTokenSource cancelSource;

        /// <summary>
        /// Execution result
        /// </summary>
        private ExecutionTaskResult result ;

		/// <summary>
		/// Initializes a new QueuedExecutionTask object.
		/// </summary>
        /// <param name="taskSource">Task source</param>
        /// <param name="op">Operation task</param>
        /// <param name="cancelSource">Cancellation source</param>
        public QueuedExecutionTask(TaskCompletionSource<Object> taskSource, ExecutionTask op, CancellationTokenSource cancelSource)
		{
			// The completion source is what Wait blocks on; whoever runs the task must complete
			// it, or Wait waits for the full timeout.
			TaskSource = taskSource;
			Op = op;
            CancelSource = cancelSource;
		}

        /// <summary>
        /// Gets the Cancellation context.
        /// </summary>
        public CancellationTokenSource CancelSource
        {
            get { return cancelSource; }
            private set
            {
                cancelSource = value;
            }
        }

        /// <summary>
        /// Gets or sets the execution result of the operation.
        /// </summary>
        public ExecutionTaskResult Result
        {
            get { return result; }
            set { result = value; }
        }

        /// <summary>
        /// Cancel the operation task
        /// </summary>
        public void Cancel()
        {
            // Throws ObjectDisposedException if the source has been disposed, and
            // NullReferenceException after Dispose has set it to null.
            this.CancelSource.Cancel();
        }

        /// <summary>
        /// Waits for the completion.
        /// </summary>
        /// <returns>
        /// Execution result
        /// </returns>
        public ExecutionTaskResult WaitForCompletion()
        {
            
            // A timeout still returns an error result that includes whatever partial Result has
            // been set so far.
            if (!this.Wait())
            {
                // The message states the configured OperationTimeout, so the caller can tell a
                // timeout apart from a script failure.
                return  ExecutionTaskResult.GetError(string.Format(Resources.ExecutionResult_Error_Format_ExecutionTime, this.Op.OperationTimeout, Resources.ExecutionResult_Error_ExecutionTimedOut), this.Result);
            }
            return this.Result;
        }

        /// <summary>
        /// Waits this instance.
        /// </summary>
        /// <returns>
        /// True or false based on whether it was completed successfully or not.
        /// </returns>
        public bool Wait()
        {
            // Returns false on timeout; if the task faulted, Task.Wait throws an
            // AggregateException instead of returning.
            return this.TaskSource.Task.Wait(this.Op.OperationTimeout);
        }

        /// <summary>
        /// Waits with timeout.
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        /// <returns>
        /// True or false based on whether it was completed successfully or not.
        /// </returns>
        public bool Wait(TimeSpan timeout)
        {
            return this.TaskSource.Task.Wait(timeout);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Only the cancellation source is released; the completion source and the task itself
            // are left alone.
            if (this.CancelSource != null)
            {
                this.CancelSource.Dispose();
                this.CancelSource = null;
            }
        }
	}
}
