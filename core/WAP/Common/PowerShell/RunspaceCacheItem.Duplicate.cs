/*
 * Keeps one PowerShell runspace for a thread id and rebuilds it on demand when it is missing,
 * broken or disconnected. CheckAndGetRunspace checks first without locking, then takes ItemLock
 * and checks again, so only one thread builds a replacement. The Signal event starts set and is
 * reset during a rebuild, so callers that arrive meanwhile wait at WaitOne instead of reading a
 * runspace that is being swapped. Dispose releases the event and the runspace and clears both
 * properties.
 */
using System;
using System.Management.Automation.Runspaces;
using System.Threading;

namespace SelbeLix.WAP.Common.PowerShell
{
    public class RunspaceCacheItem : IDisposable
    {
        #region Implementing IDisposable

        private bool _isDisposed = false;

        #endregion

        public int ThreadId { get; set; }

        public object ItemLock { get; set; }

        public ManualResetEvent Signal { get; set; }

        public Runspace Runspace { get; set; }

        public RunspaceCacheItem(int threadId)
        {
            ThreadId = threadId;
            ItemLock = new object();
            Signal = new ManualResetEvent(true);
        }

        private Runspace CreateRunspace(WSManConnectionInfo conn)
        {
            var runspace = RunspaceFactory.CreateRunspace(conn);
            runspace.Open();
            return runspace;
        }

        public Runspace CheckAndGetRunspace(WSManConnectionInfo connectionInfo)
        {
            // Returns at once while the event is set, and blocks only while another thread is
            // inside the rebuild below.
            Signal.WaitOne();
            if (!IsRunspaceNotValid()) return Runspace;
            lock (ItemLock)
            {
                //Check again after locking the item for changes made by other threads.
                if (!IsRunspaceNotValid()) return Runspace;
                try
                {
                    //Send signal to other threads trying to acquire lock on the thread.
                    Signal.Reset();
                    // The new runspace is opened before the old one is disposed. If opening
                    // throws, the old Runspace stays in place, and the finally still sets the
                    // signal so waiting threads are not blocked forever.
                    var newRunspace = CreateRunspace(connectionInfo);
                    if (Runspace != null)
                    {
                        try
                        {
                            //Close the earlier runspace
                            Runspace.Dispose();
                        }
                        catch (Exception)
                        {
                            //Do nothing
                        }
                    }
                    Runspace = newRunspace;
                }
                finally
                {
                    //Send signal to allow other threads to use Runspace
                    Signal.Set();
                }
            }
            return Runspace;
        }

        /// <summary>
        /// Only null, Broken, Disconnected and Disconnecting count as invalid. Any other state,
        /// such as Opened or Opening, keeps the existing runspace.
        /// </summary>
        private bool IsRunspaceNotValid()
        {
            return
                Runspace == null || //Runspace is not created yet
                Runspace.RunspaceStateInfo.State == RunspaceState.Broken || //Runspace is broken. Need to create a new runspace.
                Runspace.RunspaceStateInfo.State == RunspaceState.Disconnected || //Runspace has been disconnected. Can't reconnect so need to create a new runspace.
                Runspace.RunspaceStateInfo.State == RunspaceState.Disconnecting; //Runspace is disconnecting. Can't reconnect so need to create a new runspace.
        }

        public void Dispose()
        {
            // After the first call, later calls return at once. A disposed item has a null Signal,
            // so CheckAndGetRunspace must not be called afterwards.
            if (_isDisposed) return;

            //Close and dispose ManualResetEvent
            if (Signal != null)
            {
                try
                {
                    Signal.Dispose();
                }
                catch (Exception)
                {
                    //Do nothing
                }
                Signal = null;
            }

            //Close and dispose Runspace
            if (Runspace != null)
            {
                try
                {
                    Runspace.Dispose();
                }
                catch (Exception)
                {
                    //Do nothing
                }
                Runspace = null;
            }

            _isDisposed = true;
        }
    }
}
