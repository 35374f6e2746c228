/*
 * Keeps one lazily opened remote PowerShell runspace pool for a server description and rebuilds it
 * when it becomes unusable. Get waits on a manual-reset event, which is cleared while a pool is
 * being created or replaced, and then calls Init. Init builds the pool only if none exists, under
 * a lock shared by every instance. The StateChanged handler replaces the current pool when it
 * enters a failed or closing state, and a failed rebuild leaves the field null so the next Get
 * retries. Dispose unhooks the handler, closes the pool and releases the event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Threading;
using System.Security;
using System.Security.Principal;

namespace SelbeLix.WAP.Common.PowerShell
{   
    public class ScriptServerRunspacePool : IDisposable
    {
        /// <summary>
        /// Static, so one lock serializes creation, replacement and disposal across all instances,
        /// not per server.
        /// </summary>
        private static Object _initLock = new Object();
        bool _disposed;
        ScriptServerInfo serverInfo;

        /// <summary>
        /// Starts signaled so the first Get goes straight to Init; it is reset only while a pool is
        /// being built or replaced.
        /// </summary>
        private ManualResetEvent _initSignal = new ManualResetEvent(true);
        /// <summary>
        /// A pool entering any of these states is treated as unusable and rebuilt by the handler.
        /// </summary>
        private readonly List<RunspacePoolState> InvalidRunspacePoolStates = new List<RunspacePoolState> { RunspacePoolState.Broken, RunspacePoolState.Closed, RunspacePoolState.Closing, RunspacePoolState.Disconnected, RunspacePoolState.Disconnecting };
        private RunspacePool runspacePool;

        public ScriptServerRunspacePool(ScriptServerInfo scriptServerInfo)
        {
            serverInfo = scriptServerInfo;
        }

        public void Init()
        {
            // Checked once without the lock for the common case, and again inside it because
            // another thread may have created the pool while this one waited.
            if (runspacePool == null)
            {
                lock (_initLock)
                {
                    if (runspacePool == null)
                    {
                        var _shouldSignal = false;
                        try
                        {
                            _initSignal.Reset();
                            _shouldSignal = true;
                            var rp = CreateRunspacePool();
                            runspacePool = rp;
                        }
                        catch(Exception)
                        {
                            runspacePool = null;
                            throw;
                        }
                        finally
                        {
                            if (_shouldSignal) _initSignal.Set();
                        }
                    }
                }
            }
        }

        private RunspacePool CreateRunspacePool()
        {
            var wsmanConnectionInfo = serverInfo.GetConnectionInfo();
            // A non-positive limit, for example 0, gives a pool of 1 to 20 runspaces.
            var maxRunspaces = serverInfo.MaxRunspacesInPool <= 0 ? 20 : serverInfo.MaxRunspacesInPool;
            var runspacePool = RunspaceFactory.CreateRunspacePool(1, maxRunspaces, wsmanConnectionInfo);
            runspacePool.ThreadOptions = PSThreadOptions.UseNewThread;
            runspacePool.Open();
            // Subscribed after Open, so state changes during opening never reach the handler.
            runspacePool.StateChanged += runspacePool_StateChanged;

            return runspacePool;
        }

        private void runspacePool_StateChanged(object sender, RunspacePoolStateChangedEventArgs e)
        {
            if (_disposed) return;

            // States such as Opening or Opened return here without taking the lock.
            if (!InvalidRunspacePoolStates.Contains(e.RunspacePoolStateInfo.State)) return;

            lock (_initLock)
            {
                // Checked again because Dispose may have run while this thread waited for the
                // lock.
                if (_disposed) return;

                var _shouldSignal = false;
                try
                {
                    _initSignal.Reset();
                    _shouldSignal = true;
                    var rp = sender as RunspacePool;
                    if (rp == null)
                        return;

                    // Events from a pool that has already been replaced are ignored, so one
                    // failure leads to one rebuild.
                    if (rp == runspacePool)
                    {
                        // Only a broken pool is disposed here; a closed or disconnected one is
                        // replaced without being disposed.
                        if (rp.RunspacePoolStateInfo.State == RunspacePoolState.Broken)
                        {
                            try
                            {
                                rp.Dispose();
                            }
                            catch { }
                        }

                        runspacePool = CreateRunspacePool();
                    }
                }
                catch(Exception)
                {
                    // Clearing the field lets the next Get retry through Init; the exception is
                    // not rethrown on the event's thread.
                    runspacePool = null;
                }
                finally
                {
                    if (_shouldSignal) _initSignal.Set();
                }
            }
        }

        public RunspacePool Get()
        {
            // Blocks while the handler rebuilds the pool; Init then recreates it if the last
            // rebuild left the field null.
            _initSignal.WaitOne();
            Init();
            
            return runspacePool;
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            lock (_initLock)
            {
                if (!_disposed)
                {
                    if (disposing)
                    {
                        if (runspacePool != null)
                        {
                            try
                            {
                                // Unhooked before Close so the Closing and Closed events that
                                // Close raises do not start a rebuild.
                                runspacePool.StateChanged -= runspacePool_StateChanged;
                                runspacePool.Close();
                                runspacePool.Dispose();
                            }
                            catch { }
                            runspacePool = null;
                        }
                        if (_initSignal != null)
                        {
                            _initSignal.Dispose();
                            _initSignal = null;
                        }
                    }
                }
                // Set even on repeated calls; the handler reads this flag to stop rebuilding.
                _disposed = true;
            }
        }
    }
}
