/*
 * Base for a unit of work run through DoOperation. It carries a timeout that defaults to thirty
 * minutes and is read by QueuedExecutionTask.Wait, and a Name that defaults to the runtime type
 * name.
 */
using System;
namespace SelbeLix.WAP.Common
{
    public abstract class ExecutionTask : IDisposable
    {
        public abstract ExecutionTaskResult DoOperation(ExecutionInfo executionInfo);

        private TimeSpan _operationTimeout = TimeSpan.FromMinutes(30);

        public TimeSpan OperationTimeout
        {
            get { return _operationTimeout; }
            set { _operationTimeout = value; }
        }

        public virtual string Name
        {
            get
            {
                return GetType().Name;
            }
        }

        #region Disposable Pattern Implementation

        private bool _isDisposed;

        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _isDisposed guard makes OnDispose run at most once, however often Dispose is called.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed) return;
            if (disposing)
                OnDispose();
            _isDisposed = true;
        }

        protected abstract void OnDispose();

        #endregion
    }
}
