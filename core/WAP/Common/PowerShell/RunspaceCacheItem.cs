using System;
using System.Management.Automation.Runspaces;
using System.Threading;
using SelbeLix.WAP.Common.PowerShell.PsHost;

namespace SelbeLix.WAP.Common.PowerShell
{
	/// <summary>
	/// Runspace cache
	/// </summary>
	/// <seealso cref="System.IDisposable" />
	public class RunspaceCacheItem : IDisposable
	{
		/// <summary>
		/// The already disposed
		/// </summary>
		private bool alreadyDisposed;

		/// <summary>
		/// The thread ID
		/// </summary>
		private int cachedThreadId;
		/// <summary>
		/// Gets or sets the thread identifier.
		/// </summary>
		/// <value>
		/// The thread identifier.
		/// </value>
		public int ThreadId { get => cachedThreadId; set => cachedThreadId = value; }

		/// <summary>
		/// The item lock
		/// </summary>
		private object itemLock;
		/// <summary>
		/// Gets or sets the item lock.
		/// </summary>
		/// <value>
		/// The item lock.
		/// </value>
		public object ItemLock { get => itemLock; set => itemLock = value; }
		
		/// <summary>
		/// The signal
		/// </summary>
		private ManualResetEvent signal;
		/// <summary>
		/// Gets or sets the signal.
		/// </summary>
		/// <value>
		/// The signal.
		/// </value>
		public ManualResetEvent Signal { get => signal; set => signal = value; }

		/// <summary>
		/// The runspace
		/// </summary>
		private Runspace cachedRunspace;
		/// <summary>
		/// Gets or sets the runspace.
		/// </summary>
		/// <value>
		/// The runspace.
		/// </value>
		public Runspace Runspace { get => cachedRunspace; set => cachedRunspace = value; }

		/// <summary>
		/// Initializes a new instance of the <see cref="RunspaceCacheItem"/> class.
		/// </summary>
		/// <param name="threadId">The thread identifier.</param>
		public RunspaceCacheItem(int threadId)
		{
			// ThreadId is handed to GetPsHost when the runspace is created; the item itself does
			// not check which thread calls it.
			ThreadId = threadId;
			ItemLock = new object();
			// Starts signalled so the first caller does not block before any runspace exists.
			Signal = new ManualResetEvent(true);
		}

        /// <summary>
        /// Gets the runspace.
        /// </summary>
        /// <param name="connectionInfo">The connection information.</param>
        /// <param name="psHostContext">The ps host context.</param>
        /// <returns>the newly created and opened runspace</returns>
        private Runspace CreateRunspace(WSManConnectionInfo connectionInfo, PsHostContext psHostContext)
		{
			// A null context, or a context without a default host, leads to runspaces using the
			// built-in host.
			System.Management.Automation.Host.PSHost host = psHostContext?.GetPsHost(ThreadId, connectionInfo);

			Runspace runspace;
            if (host != null)
            {
                // A connection info selects a remote WSMan runspace; null means a local runspace
                // in this process.
                runspace = connectionInfo != null ?
								System.Management.Automation.Runspaces.RunspaceFactory.CreateRunspace(host, connectionInfo) :
								System.Management.Automation.Runspaces.RunspaceFactory.CreateRunspace(host);
            }
            else
            {
                runspace = connectionInfo != null ?
								System.Management.Automation.Runspaces.RunspaceFactory.CreateRunspace(connectionInfo) :
								System.Management.Automation.Runspaces.RunspaceFactory.CreateRunspace();
            }

            if (psHostContext != null)
            {
                // The context sees the new runspace before Open, so if Open throws the context
                // still points at the unopened runspace.
                psHostContext.CurrentRunspace = runspace;
            }

            // Open is synchronous; a failure propagates out of CheckAndGetRunspace and the old
            // runspace is kept.
            runspace?.Open();

			return runspace;
		}

		/// <summary>
		/// Checks if runspace state is bad and get new runspace.
		/// </summary>
		/// <param name="connectionInfo">The connection information.</param>
		/// <param name="psHostContext">The ps host context.</param>
		/// <returns>a refreshed runspace</returns>
		public Runspace CheckAndGetRunspace(WSManConnectionInfo connectionInfo, PsHostContext psHostContext)
		{
			// Readers wait while another thread is rebuilding, so they do not pick up a runspace
			// that is being disposed.
			Signal.WaitOne();
			// A healthy runspace is returned without taking the lock; the state can still change
			// right after this check.
			if (!IsRunspaceStateBad())
			{
				return Runspace;
			}

			lock (ItemLock)
			{
				// Checked again under the lock because another thread may have rebuilt the
				// runspace while this one waited.
				if (IsRunspaceStateBad())
				{
					try
					{
						// Blocks lock-free readers for the rebuild; the finally block sets the
						// signal again even if creation throws.
						Signal.Reset();
						// The new runspace is opened before the old one is disposed, so a failed
						// open leaves the old reference in place.
						var runspace = CreateRunspace(connectionInfo, psHostContext);

						if (Runspace != null)
						{
							try
							{
								// Disposal errors of a broken runspace are swallowed so that the
								// replacement is still installed.
								Runspace.Dispose();
							}
							catch (Exception)
							{
							}
						}

						Runspace = runspace;
					}
					finally
					{
						Signal.Set();
					}
				}
			}

			return Runspace;
		}

		/// <summary>
		/// Is runspace state is bad.
		/// </summary>
		/// <returns><c>true</c> if there is no runspace or it is broken, closed or closing; otherwise, <c>false</c>.</returns>
		private bool IsRunspaceStateBad()
		{
			// Opening and BeforeOpen count as usable, so a runspace still opening is returned as
			// is.
			return Runspace == null ||
			       Runspace.RunspaceStateInfo.State == RunspaceState.Broken ||
			       Runspace.RunspaceStateInfo.State == RunspaceState.Closed ||
			       Runspace.RunspaceStateInfo.State == RunspaceState.Closing;
		}

		/// <summary>
		/// Executes application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			if (alreadyDisposed)
			{
				return;
			}

			// Later CheckAndGetRunspace calls throw on the null Signal; the item must not be used
			// after Dispose.
			if (Signal != null)
			{
				try
				{
					Signal.Dispose();
				}
				catch (Exception)
				{
				}
				Signal = null;
			}

			if (Runspace != null)
			{
				try
				{
					Runspace.Dispose();
				}
				catch (Exception)
				{
				}
				Runspace = null;
			}

			// Set last, so if disposal throws before this point a second Dispose retries the
			// remaining steps.
			alreadyDisposed = true;
		}
	}
}
