/*
 * Keeps one RunspacePool per script server, created lazily by Init or Get and rebuilt when the
 * pool reports a broken, closed or disconnected state. A ManualResetEvent acts as a gate: it is
 * reset while a pool is being created or rebuilt and set again afterwards, so Get blocks until
 * that work is over. Creation, rebuild and disposal all take the same static lock, which is shared
 * by every instance. The PsHostContext passed when the pool is created is stored and reused for
 * every rebuild.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Host;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Threading;
using SelbeLix.WAP.Common.PowerShell.PsHost;
using SelbeLix.WAP.Common.Utility;

namespace SelbeLix.WAP.Common.PowerShell
{
    /// <summary>
    /// Runspace pool wrapper class for maintaining runspace pool
    /// </summary>
    public class ScriptServerRunspacePool : IDisposable
    {
        private bool isDisposed;
        /// <summary>
        /// An int rather than a bool so Dispose can raise it with Interlocked; any nonzero value
        /// makes the state handler ignore events.
        /// </summary>
        private int isStopping;
        private ScriptServerInfo scriptServerInfo;
        private RunspacePool m_runspacePool;
        private PsHostContext psHostContext;
        /// <summary>
        /// Starts signalled so Get does not block before the first pool exists.
        /// </summary>
        private ManualResetEvent m_mutextEvent = new ManualResetEvent(true);
        /// <summary>
        /// States that trigger a rebuild; any other state, such as Opening, Opened or Connecting,
        /// is ignored by the handler.
        /// </summary>
        private readonly List<RunspacePoolState> runspacePoolStateIncludeToUpdate = new List<RunspacePoolState> { RunspacePoolState.Broken,RunspacePoolState.Closed,RunspacePoolState.Closing ,RunspacePoolState.Disconnected ,RunspacePoolState.Disconnecting };

        /// <summary>
        /// Script server runspace pool wrapper
        /// </summary>
        /// <param name="scriptServerInfo">Script server details</param>
        public ScriptServerRunspacePool(ScriptServerInfo scriptServerInfo)
        {
            this.scriptServerInfo = scriptServerInfo;
        }

        /// <summary>
        /// Static, so pool creation and rebuilds for different servers wait on one another.
        /// </summary>
        private static object LockObj = new object();

        /// <summary>
        /// Creates and opens a Runspace pool. 
        /// </summary>
        /// <param name="psHostContext">Pshost context</param>
        public void Init(PsHostContext psHostContext)
        {
            // Double-checked: the unlocked test skips locking once a pool exists, and the test
            // under the lock stops two threads from both creating one.
            if (m_runspacePool == null)
            {
                lock (LockObj)
                {
                    if (m_runspacePool == null)
                    {
                        try
                        {
                            this.m_mutextEvent.Reset();
                            m_runspacePool = CreateRunspacePool(psHostContext);
                        }
                        catch (Exception)
                        {
                            // A failed creation leaves the field null so the next Init tries
                            // again; the exception still reaches the caller.
                            this.m_runspacePool = null;
                            throw;
                        }
                        finally
                        {
                            // Reopens the gate on success and on failure alike, so waiting Get
                            // calls are released either way.
                            this.m_mutextEvent.Set();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the RunspacePool
        /// </summary>
        /// <returns>RunspacePool </returns>
        private RunspacePool CreateRunspacePool(PsHostContext psHostContext)
        {
            this.psHostContext = psHostContext;
            var connectionInfo = scriptServerInfo.GetConnectionInfo();
            // The host is obtained for the calling thread's id; without a host context the pool is
            // created without a custom host.
            PSHost psHost = psHostContext == null ? null : psHostContext.GetPsHost(System.Threading.Thread.CurrentThread.ManagedThreadId, connectionInfo);
            // Non-positive limits fall back to 20: for example 0 or -1 gives a pool of 1 to 20
            // runspaces, while 8 gives 1 to 8.
            var maxRunspacesInPool = scriptServerInfo.MaxRunspacesInPool <= 0 ? 20 : scriptServerInfo.MaxRunspacesInPool;
            // Null connection info creates a local pool instead of a remote one.
            RunspacePool runspacePool =  psHost != null ? (connectionInfo != null ? RunspaceFactory.CreateRunspacePool(1, maxRunspacesInPool, connectionInfo, psHost) : RunspaceFactory.CreateRunspacePool(1, maxRunspacesInPool, psHost as PSHost)) : (connectionInfo != null ? RunspaceFactory.CreateRunspacePool(1, maxRunspacesInPool, connectionInfo) : RunspaceFactory.CreateRunspacePool(1, maxRunspacesInPool));
			runspacePool.ThreadOptions = PSThreadOptions.UseNewThread;
            runspacePool.Open();
            // The handler is attached after Open, so state changes during opening do not trigger a
            // rebuild.
            runspacePool.StateChanged += runspacePool_StateChanged;
            return runspacePool;
        }

        /// <summary>
        /// On runspace pool state changed
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">RunspacePoolStateChangedEventArgs</param>
        private void runspacePool_StateChanged(object sender, RunspacePoolStateChangedEventArgs e)
        {
            // Dispose sets this before closing the pool, so the Closing and Closed events raised
            // by its own Close do not start a rebuild.
            if (this.isStopping != 0)
            {
                return;
            }
            if (this.isDisposed)
            {
                return;
            }
            if (!this.runspacePoolStateIncludeToUpdate.Contains(e.RunspacePoolStateInfo.State))
            {
                return;
            }
            lock (LockObj)
            {
                // Checked again under the lock, because Dispose may have finished while this
                // thread waited for it.
                if (this.isDisposed)
                {
                    return;
                }
                try
                {
                    // Closing the gate makes new Get calls wait until the replacement pool exists.
                    this.m_mutextEvent.Reset();
                    var runspacePoolUpdated = sender as RunspacePool;
                    if (runspacePoolUpdated == null)
                    {
                        return;
                    }
                    // Events from a pool that has already been replaced are ignored, so a late
                    // event from an old pool cannot discard the current one.
                    if (runspacePoolUpdated == this.m_runspacePool)
                    {
                        // Only a broken pool is disposed here; for the other states the old pool
                        // is dropped and a new one is opened.
                        if (runspacePoolUpdated.RunspacePoolStateInfo.State == RunspacePoolState.Broken)
                        {
                            try
                            {
                                runspacePoolUpdated.Dispose();
                            }
                            catch { }
                        }
                        this.m_runspacePool = this.CreateRunspacePool(this.psHostContext);
                    }
                }
                catch (Exception)
                {
                    // If the rebuild fails the field is cleared so the next Get calls Init and
                    // tries again; the exception is not rethrown on the thread that raised the event.
                    this.m_runspacePool = null;
                }
                finally
                {
                    this.m_mutextEvent.Set();
                }
            }
        }

        /// <summary>
        /// Get the RunspacePool
        /// </summary>
        /// <param name="psHostContext">Pshost context</param>
        /// <returns>RunspacePool</returns>
        public RunspacePool Get(PsHostContext psHostContext)
        {
            // Blocks while a creation or rebuild holds the gate closed; Init then creates a pool
            // if none exists, for example after a failed rebuild.
            this.m_mutextEvent.WaitOne();
            Init(psHostContext);
            return this.m_runspacePool;
        }

        /// <summary>
        /// Dispose method of the RunSpacePool
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Method to support the Dispose implementation
        /// </summary>
        /// <param name="disposing">true - can dispose, false- cannot dispose</param>
        protected virtual void Dispose(bool disposing)
        {
            // Raised before taking the lock so that state events raised from here on return
            // without waiting for the lock.
            Interlocked.Increment(ref this.isStopping);
            lock (LockObj)
            {
                try
                {
                    // A repeated Dispose returns here; the finally still marks the instance
                    // disposed.
                    if (this.isDisposed)
                    {
                        return;
                    }
                    // With disposing false nothing is released, yet the finally still marks the
                    // instance disposed, so a later Dispose(true) does nothing.
                    if (!disposing)
                    {
                        return;
                    }
                    if (m_runspacePool != null)
                    {
                        try
                        {
                            // Unsubscribed before Close so the pool's own shutdown events do not
                            // reach the handler. Failures while unsubscribing, closing or
                            // disposing are swallowed, so the field is always cleared.
                            m_runspacePool.StateChanged -= this.runspacePool_StateChanged;
                        }
                        catch { }
                        try
                        {
                            m_runspacePool.Close();
                            m_runspacePool.Dispose();
                        }
                        catch { }
                        finally
                        {
                            m_runspacePool = null;
                        }
                    }
                    if (this.m_mutextEvent == null)
                    {
                        return;
                    }
                    // The gate is disposed and cleared here, so Get must not be called after
                    // disposal.
                    this.m_mutextEvent.Dispose();
                    this.m_mutextEvent = null;
                }
                finally
                {
                    this.isDisposed = true;
                }
            }
        }
    }
}
