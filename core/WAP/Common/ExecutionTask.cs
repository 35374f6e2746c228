/*
 * Base for operations run by BlockingExecutor: subclasses implement DoOperation and OnDispose.
 * OperationTimeout limits how long a worker waits for the operation, and Dispose follows the
 * standard dispose pattern.
 */
using System;
using System.Threading;

namespace SelbeLix.WAP.Common
{
    public abstract class ExecutionTask : IDisposable
    {
        #region Private fields

        private bool isDisposed;
        /// <summary>
        /// Defaults to 30 minutes; BlockingExecutor passes this to Task.Wait as the limit before
        /// reporting the item as timed out.
        /// </summary>
        private TimeSpan operationTimeout = TimeSpan.FromMinutes(30);

        #endregion Private fields

        #region Public Properties

        public TimeSpan OperationTimeout
        {
            get { return operationTimeout; }
            set { operationTimeout = value; }
        }

        public virtual string Name
        {
            get { return this.GetType().Name; }
        }

        #endregion Public Properties

        #region Public methods

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs OnDispose at most once, and only when called with disposing true. A second call
        /// returns at once because isDisposed is already set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                this.OnDispose();
            }

            isDisposed = true;
        }

        /// <summary>
        /// Performs the operation.
        /// </summary>
        /// <returns></returns>
        public abstract ExecutionTaskResult DoOperation(ExecutionInfo executionInfo, CancellationTokenSource cancellationTokenSource=null);

        #endregion Public methods

        #region Abstract Methods

        /// <summary>
        /// Releases unmanaged resources held by this object
        /// </summary>
        protected abstract void OnDispose();

        #endregion Abstract Methods
    }
}
