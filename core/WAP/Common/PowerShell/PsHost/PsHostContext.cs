using System;
using System.Collections.Generic;
using System.Management.Automation.Host;
using System.Management.Automation.Runspaces;

namespace SelbeLix.WAP.Common.PowerShell.PsHost
{
	/// <summary>
	/// Class that maintains PsHost instance context.
	/// </summary>
	public class PsHostContext
	{
		/// <summary>
		/// Instance ID
		/// </summary>
		private string instanceId;

		/// <summary>
		/// Gets or sets the instance ID.
		/// </summary>
		/// <value>
		/// The instance ID.
		/// </value>
		public string InstanceId { get => instanceId; set => instanceId = value; }

		/// <summary>
		/// Initializes a new instance of the <see cref="PsHostContext"/> class.
		/// </summary>
		public PsHostContext()
		{
			// Each context gets a fresh GUID string, so two contexts never share an InstanceId
			// unless it is overwritten through the setter.
			InstanceId = Guid.NewGuid().ToString();
		}

		/// <summary>
		/// Raised when error data added.
		/// </summary>
		public event ErrorDataAddedDelegate OnErrorDataAddedEvent;

		/// <summary>
		/// Clears the subscribers error data added.
		/// </summary>
		public void ClearErrorDataSubscribers()
		{
			// Removing the whole invocation list from itself leaves null, which drops every
			// subscriber at once; later raises become no-ops because of the null-conditional call.
			OnErrorDataAddedEvent = (ErrorDataAddedDelegate)Delegate.RemoveAll(OnErrorDataAddedEvent, OnErrorDataAddedEvent);
		}

		/// <summary>
		/// Output data collection
		/// </summary>
		private System.Management.Automation.PSDataCollection<System.Management.Automation.PSObject> outputCollection;
		/// <summary>
		/// Gets or sets the output collection.
		/// </summary>
		/// <value>
		/// The output collection.
		/// </value>
		public System.Management.Automation.PSDataCollection<System.Management.Automation.PSObject> OutputCollection { get => outputCollection; set => outputCollection = value; }

		/// <summary>
		/// ps host
		/// </summary>
		private System.Management.Automation.Host.PSHost defaultPsHost;
		/// <summary>
		/// Gets or sets the default ps host.
		/// </summary>
		/// <value>
		/// The default ps host.
		/// </value>
		public System.Management.Automation.Host.PSHost DefaultPsHost { get => defaultPsHost; set => defaultPsHost = value; }
		
		/// <summary>
		/// Gets the ps host.
		/// </summary>
		/// <param name="threadId">The thread identifier.</param>
		/// <param name="connectionInfo">The connection information.</param>
		/// <returns>current instance of host</returns>
		public PSHost GetPsHost(int threadId,WSManConnectionInfo connectionInfo)
		{
			// Both arguments are ignored, so every thread and connection gets the same
			// DefaultPsHost; a null DefaultPsHost makes the cache create runspaces without a
			// custom host.
			return DefaultPsHost;
		}

		/// <summary>
		/// The is close runspace after completion
		/// </summary>
		private bool isCloseRunspaceAfterCompletion;
		/// <summary>
		/// Gets or sets a value indicating whether this instance is close runspace after completion.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is close runspace after completion; otherwise, <c>false</c>.
		/// </value>
		public bool IsCloseRunspaceAfterCompletion { get => isCloseRunspaceAfterCompletion; set => isCloseRunspaceAfterCompletion = value; }

		/// <summary>
		/// The ps data streams
		/// </summary>
		private List<System.Management.Automation.PSDataStreams> dataStreams;
		/// <summary>
		/// Gets or sets the ps data streams.
		/// </summary>
		/// <value>
		/// The ps data streams.
		/// </value>
		public List<System.Management.Automation.PSDataStreams> PsDataStreams { get => dataStreams; set => dataStreams = value; }

		/// <summary>
		/// Adds the ps data stream.
		/// </summary>
		/// <param name="psDataStreams">The ps data streams.</param>
		public void AddPSDataStream(System.Management.Automation.PSDataStreams psDataStreams)
		{
			// The list is never created here, so streams are silently dropped until a caller
			// assigns PsDataStreams.
			if (PsDataStreams != null)
			{
				PsDataStreams.Add(psDataStreams);
			}
		}

		/// <summary>
		/// The runspace
		/// </summary>
		private Runspace currentRunspace;
		/// <summary>
		/// Gets or sets the current runspace.
		/// </summary>
		/// <value>
		/// The current runspace.
		/// </value>
		public Runspace CurrentRunspace { get => currentRunspace; set => currentRunspace = value; }

		/// <summary>
		/// The run in local scope
		/// </summary>
		private bool? isRunInLocalScope;
		/// <summary>
		/// Gets or sets the is run in local scope.
		/// </summary>
		/// <value>
		/// The is run in local scope.
		/// </value>
		public bool? IsRunInLocalScope { get => isRunInLocalScope; set => isRunInLocalScope = value; }

		
		/// <summary>
		/// Errors the data added.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="dataAddedEventArgs">The <see cref="System.Management.Automation.DataAddedEventArgs"/> instance containing the event data.</param>
		public void ErrorDataAdded(object sender, System.Management.Automation.DataAddedEventArgs dataAddedEventArgs)
		{
			// Each handler is queued on the thread pool and the call returns at once, so the
			// pipeline writing the error is not held up; handler exceptions are not observed here
			// and arrive in no fixed order. Every attached handler is notified.
			var handlers = OnErrorDataAddedEvent;
			if (handlers != null)
			{
				foreach (ErrorDataAddedDelegate handler in handlers.GetInvocationList())
				{
					System.Threading.Tasks.Task.Run(() => handler(sender, dataAddedEventArgs));
				}
			}
		}
	}
}
