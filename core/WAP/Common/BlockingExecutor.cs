/*
 * Runs queued ExecutionTask items on a fixed pool of background threads that all consume one
 * shared bounded BlockingCollection. Init creates the queue, the threads and a shared cancellation
 * source; Enqueue calls Init first, so the first Enqueue is what starts the pool. For each item, a
 * worker runs the operation on a separate long-running TPL task and waits up to the operation's
 * OperationTimeout. It then completes the item's TaskCompletionSource and sets its Result.
 * CompleteAndWait and Dispose seal the queue, flag every worker to stop, cancel the shared token
 * and abort the threads. Creation and teardown of the queue, thread list and cancel source happen
 * under syncLock.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SelbeLix.WAP.Common
{
    /// <summary>
    /// Implementation of the executor tasks in blocking collection
    /// </summary>
    public class BlockingExecutor : IDisposable
    {
        /// <summary>
        /// Number of worker threads Init starts, one consumer loop each.
        /// </summary>
        private int parallelLimit;
        /// <summary>
        /// Bounded capacity of the queue: once this many items are waiting, Enqueue's Add blocks
        /// the caller until a worker takes one.
        /// </summary>
        private int queueLengthLimit;
        /// <summary>
        /// Guards creation and teardown of opQueue, runningThreads and cancelSource, and each
        /// worker's removal of itself from runningThreads.
        /// </summary>
        private object syncLock = new object();
        private BlockingCollection<QueuedExecutionTask> opQueue;
        /// <summary>
        /// One entry per started worker. A worker removes its own entry when its loop ends, and the
        /// list becomes null when the last one leaves, so the next Init starts a fresh set of
        /// threads.
        /// </summary>
        private List<ExecutionInfo> runningThreads;
        /// <summary>
        /// Its token is passed to every worker's GetConsumingEnumerable; cancelling it ends the
        /// blocking wait of all workers at once. It is replaced each time Init recreates the
        /// threads.
        /// </summary>
        private CancellationTokenSource cancelSource = null;

        /// <summary>
        /// Queue capacity equals the thread count; for example, BlockingExecutor(4) starts 4
        /// threads and lets at most 4 items wait.
        /// </summary>
        public BlockingExecutor(int maxParallelThreads, string name = null) : this(maxParallelThreads, maxParallelThreads, name)
        {
        }
        /// <summary>
        /// Initializes a new instance with the given thread and queue limits.
        /// </summary>
        public BlockingExecutor(int maxParallelThreads, int maxQueueLength, string name = null)
        {
            this.parallelLimit = maxParallelThreads;
            this.queueLengthLimit = maxQueueLength;

            // Set a unique name for the task executor
            this.Name = name ?? Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Gets or sets the operation queue.
        /// </summary>
        /// <value>The operation queue.</value>
        public BlockingCollection<QueuedExecutionTask> OpQueue
        {
            // A worker reads this once, when its loop starts enumerating, so replacing the queue
            // here does not redirect loops that are already running.
            get { return this.opQueue; }
            set { this.opQueue = value; }
        }
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        private string name;
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        /// <summary>
        /// Inits this instance.
        /// </summary>
        public void Init()
        {
            // Fast check without the lock; the null checks are repeated inside the lock so that
            // two concurrent callers create each object only once.
            if (this.opQueue != null && this.runningThreads != null)
                return;

            lock (this.syncLock)
            {
                if (this.opQueue == null)
                {
                    // The queue is created only once. If all workers have exited but the queue
                    // remains, only the threads are recreated, and they keep consuming the
                    // existing queue.
                    this.opQueue = new BlockingCollection<QueuedExecutionTask>(this.queueLengthLimit);
                }

                if (this.runningThreads == null)
                {
                    this.runningThreads = new List<ExecutionInfo>();
                    // The new source goes with the new set of threads, because the previous one
                    // may already be cancelled.
                    this.cancelSource = new CancellationTokenSource();
                    for (int i = 0; i < this.parallelLimit; i++)
                    {
                        Thread t = new Thread(new ParameterizedThreadStart(this.ExecuteOperations));
                        // Set the thread as a background thread,
                        // so that they'll exit when all foreground threads exit
                        // without having to wait for operation timeout to elapse and finish
                        t.IsBackground = true;
                        // Gives names such as "BlockingExecutor:jobs:Thread-0" for an executor
                        // named "jobs".
                        t.Name = "BlockingExecutor:" + Name + ":Thread-" + i;
                        var execInfo = new ExecutionInfo() { RunningThread = t };
                        this.runningThreads.Add(execInfo);
                        // The ExecutionInfo is the thread argument, so the worker can read its
                        // IsCanceled flag and later remove exactly this entry from runningThreads.
                        t.Start(execInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Blocks while the queue is full. After CompleteAdding, BlockingCollection.Add throws
        /// InvalidOperationException. The returned item's TaskSource task completes once a worker
        /// has processed it; the optional cancelSource lets the caller cancel this one item.
        /// </summary>
        public QueuedExecutionTask Enqueue(ExecutionTask op, CancellationTokenSource cancelSource = null)
        {
            Init();

            var taskCompletionSource = new TaskCompletionSource<object>();
            QueuedExecutionTask queuedExecutionTask = new QueuedExecutionTask(taskCompletionSource, op, cancelSource);

            this.OpQueue.Add(queuedExecutionTask);

            return queuedExecutionTask;
        }

        /// <summary>
        /// Thread entry point. Any exception that ends the consumer loop, such as the
        /// OperationCanceledException thrown when the shared token is cancelled, is swallowed. The
        /// worker then unregisters itself.
        /// </summary>
        private void ExecuteOperations(object obj)
        {
            ExecutionInfo info = obj as ExecutionInfo;
            try
            {
                ExecuteOperations(info);
            }
            catch (Exception)
            {
            }
            lock (this.syncLock)
            {
                if (this.runningThreads.Contains(info))
                {
                    this.runningThreads.Remove(info);
                }
                // Setting the list to null is what makes Init's null check start new threads on
                // the next Enqueue.
                if (this.runningThreads.Count == 0)
                    this.runningThreads = null;
            }
        }

        /// <summary>
        /// Consumer loop: takes items until the queue is sealed and drained, the shared token is
        /// cancelled, or this worker's IsCanceled flag is set.
        /// </summary>
        private void ExecuteOperations(ExecutionInfo obj)
        {
            // Keep trying to take ops from the queue and execute them, until the thread is canceled
            // We highly rely on the manager killing the thread after the operation timeout elapses

            if (obj.IsCanceled)
            {
                return;
            }

            // Blocks until an item arrives. It ends normally once CompleteAdding has been called
            // and the queue is empty, and throws OperationCanceledException when the shared token
            // is cancelled.
            foreach (QueuedExecutionTask queuedTask in this.OpQueue.GetConsumingEnumerable(this.cancelSource.Token))
            {
                // An item whose own cancel source was cancelled before a worker took it is never
                // run. Its task is marked canceled, and the exception SetCanceled throws if the
                // task was already completed is ignored.
                if (queuedTask.CancelSource != null && queuedTask.CancelSource.IsCancellationRequested)
                    try
                    {
                        queuedTask.TaskSource.SetCanceled();
                        continue;
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                try
                {

                    // Use the TPL's StartNew and Wait methods

                    // We can not call our operation with just Task.Wait,
                    // because it merges inner exceptions from the operations into a single AggregateException
                    // which would make it impossible for different logic from commands/controls
                    // because it would always be required to parse the inner exceptions and
                    // try dealing with inner exceptions. Therefore we use task.Wait(timeout)

                    var task = System.Threading.Tasks.Task<ExecutionTaskResult>.Factory.StartNew(
                        () =>
                        {
                            return ExecuteOperation(queuedTask.Op, obj, queuedTask.CancelSource);
                        }, TaskCreationOptions.LongRunning);
                    using (task)
                    {
                        // Waits at most OperationTimeout, 30 minutes unless the operation sets
                        // another value. On timeout the inner task is left running, and the item
                        // is reported as canceled with an error result.
                        if (task.Wait(queuedTask.Op.OperationTimeout))
                        {
                            // The completion source may already have been completed as canceled or
                            // faulted while the operation ran. In that case the item gets an error
                            // result and TrySetCanceled leaves the existing outcome in place.
                            if (!queuedTask.TaskSource.Task.IsCanceled && !queuedTask.TaskSource.Task.IsFaulted)
                            {
                                queuedTask.Result = task.Result;
                                queuedTask.TaskSource.SetResult(task.Result);
                            }
                            else
                            {
                                var message = string.Format("Error executing task. Timeout: {0}, Error: {1}", queuedTask.Op.OperationTimeout, "Task cancelled or faulted.");
                                queuedTask.Result = ExecutionTaskResult.GetError(message);
                                queuedTask.TaskSource.TrySetCanceled();
                            }
                        }
                        else
                        {
                            var message = string.Format("Error executing task. Timeout: {0}, Error: {1}", queuedTask.Op.OperationTimeout, "Task took longer than timeout to execute");
                            queuedTask.Result = ExecutionTaskResult.GetError(message);
                            queuedTask.TaskSource.SetCanceled();
                        }
                    }
                }
                catch (System.InvalidOperationException ex)
                {
                    // Reached, for example, when SetResult or SetCanceled finds the completion
                    // source already completed. The Try variants keep this handler from throwing
                    // for the same reason.
                    queuedTask.Result = ExecutionTaskResult.GetError("Task cancelled");
                    if (queuedTask.CancelSource != null)
                        queuedTask.TaskSource.TrySetCanceled();
                    else
                        queuedTask.TaskSource.TrySetException(ex);
                }
                catch (OperationCanceledException ex)
                {
                    queuedTask.Result = ExecutionTaskResult.GetError("Task cancelled");

                    // Marked canceled only when the exception carries this item's own token; any
                    // other cancellation faults the item's task with the exception.
                    if (queuedTask.CancelSource != null && ex.CancellationToken == queuedTask.CancelSource.Token)
                        queuedTask.TaskSource.SetCanceled();
                    else
                        queuedTask.TaskSource.SetException(ex);
                }
                catch (Exception ex)
                {
                    // Other exceptions, such as an AggregateException from Wait, fault the item's
                    // task and record the message in Result.
                    queuedTask.Result = ExecutionTaskResult.GetError("Error executing task:" + ex.Message);
                    queuedTask.TaskSource.SetException(ex);
                }

                // Checked after each item, so a flagged worker finishes its current item before it
                // stops. Items still queued stay for any remaining workers.
                if (obj.IsCanceled)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Turns every exception from DoOperation into an error result, so the wrapping task
        /// normally completes with a value. SOAP faults record actor, code and detail XML; other
        /// exceptions record type name, message and stack trace.
        /// </summary>
        private static ExecutionTaskResult ExecuteOperation(ExecutionTask task, ExecutionInfo obj,
            CancellationTokenSource cancelsSource)
        {
            string t = "Error executing task";
            try
            {
                t = "Error executing task. Cancelled";

                return task.DoOperation(obj, cancelsSource);
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                return ExecutionTaskResult.GetError(t + "; SoapActor:" + ex.Actor + "; SoapErrorCode:" + ex.Code +
                                                 "; Detail:" + ex.Detail.OuterXml);
            }
            catch (Exception ex)
            {
                return ExecutionTaskResult.GetError(t + "; ExceptionType:" + ex.GetType().Name + "; Exception:" +
                                                 ex.Message + "; StackTrace:" + ex.StackTrace);
            }
        }


        /// <summary>
        /// Seals the queue, flags all workers, then sleeps for the whole timeout while holding the
        /// lock, even if the workers finish sooner. After that it cancels the shared token and
        /// aborts the threads.
        /// </summary>
        public void CompleteAndWait(TimeSpan timeout)
        {
            if (this.OpQueue == null && this.runningThreads == null)
                return;

            lock (this.syncLock)
            {
                if (this.OpQueue != null)
                {
                    this.OpQueue.CompleteAdding();
                }
                // Firstly, let all threads finish while the lock is being held.
                if (this.runningThreads != null)
                {

                    // Allow threads to quit quietly once the Queue has been sealed
                    foreach (ExecutionInfo info in this.runningThreads)
                    {
                        info.IsCanceled = true;
                    }

                    // The lock is held during the sleep, so a worker that finishes in this time
                    // waits at its cleanup lock until this method returns.
                    Thread.Sleep(timeout);

                    // Cancelling wakes workers that are still blocked waiting for an item before
                    // the abort below.
                    if (this.cancelSource != null && !this.cancelSource.IsCancellationRequested)
                        this.cancelSource.Cancel();

                    // Now brutally abort() remaining threads.
                    foreach (ExecutionInfo info in this.runningThreads)
                    {
                        try
                        {
                            info.RunningThread.Abort();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public virtual void Dispose()
        {
            // Unlike CompleteAndWait, this does not wait: it seals and disposes the queue, cancels
            // and disposes the shared source, then flags and aborts every worker. Errors from each
            // step are ignored so that teardown continues.
            if (this.OpQueue == null && this.runningThreads == null)
                return;

            lock (this.syncLock)
            {
                if (this.OpQueue != null)
                {
                    try
                    {
                        if (!this.OpQueue.IsAddingCompleted)
                        {
                            this.OpQueue.CompleteAdding();
                        }
                        this.OpQueue.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                    // With the queue and the thread list both null, a later Enqueue makes Init
                    // build a new queue and a new set of threads.
                    this.OpQueue = null;
                    try
                    {
                        if (this.cancelSource != null)
                        {
                            if (!this.cancelSource.IsCancellationRequested)
                                this.cancelSource.Cancel();
                            this.cancelSource.Dispose();
                            this.cancelSource = null;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // Firstly, let all threads finish while the lock is being held.
                if (this.runningThreads != null)
                {

                    // Allow threads to quit quietly once the Queue has been sealed
                    foreach (ExecutionInfo info in this.runningThreads)
                    {
                        try
                        {
                            info.IsCanceled = true;
                            if (info.RunningThread != null)
                                info.RunningThread.Abort();
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // The list is dropped here, so exiting workers find their entries gone.
                    this.runningThreads = null;
                }
            }
        }
    }

}
