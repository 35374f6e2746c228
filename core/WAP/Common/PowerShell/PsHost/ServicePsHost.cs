using System;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Host;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Threading;

namespace SelbeLix.WAP.Common.PowerShell.PsHost
{
	/// <summary>
	/// Simple implementation of PSHost
	/// </summary>
	public class ServicePsHost : System.Management.Automation.Host.PSHost, System.Management.Automation.Host.IHostSupportsInteractiveSession
	{
		/// <summary>
		/// The program
		/// </summary>
		private readonly IPsHosterApp hosterApp;

		/// <summary>
		/// The instance identifier
		/// </summary>
		private static readonly Guid hostInstanceId = Guid.NewGuid();

		/// <summary>
		/// The host user interface
		/// </summary>
		private readonly PSHostUserInterface userInterface;

		/// <summary>
		/// The pushed runspace
		/// </summary>
		public Runspace pushedRunspace;

		/// <summary>
		/// The original culture info for this thread.
		/// This ensures the release build works the same as the debug build
		/// when running using "Start without debugging" in VS or from IE.
		/// </summary>
		private readonly System.Globalization.CultureInfo originalCultureInfo = Thread.CurrentThread.CurrentCulture;

		/// <summary>
		/// The original UI culture info for this thread.
		/// This ensures the release build works the same as the debug build
		/// when running using "Start without debugging" in VS or from IE.
		/// </summary>
		private readonly System.Globalization.CultureInfo originalUICultureInfo = Thread.CurrentThread.CurrentUICulture;

		/// <summary>
		/// Initializes a new instance of the <see cref="ServicePsHost"/> class.
		/// </summary>
		/// <param name="program">The program.</param>
		/// <param name="hostUserInterface">The host user interface.</param>
		public ServicePsHost(IPsHosterApp program, PSHostUserInterface hostUserInterface)
		{
			// Runspace reads and writes on this host go straight through to the hoster app, so the
			// app owns the runspace, not the host.
			hosterApp = program;
			userInterface = hostUserInterface;
		}

		/// <summary>
		/// Sets the variable.
		/// </summary>
		/// <param name="variableName">Name of the variable.</param>
		/// <param name="value">The value.</param>
		private void SetVariable(string variableName, string value)
		{
			// With no runspace the call does nothing, so variables set before a runspace is
			// attached are lost.
			if (Runspace != null)
			{
				// Names ending in PASSWORD are stored as SecureString; the ADMINPASSWORD test is
				// already covered by the first suffix. Comparison ignores case, so "dbPassword"
				// matches too.
				if (variableName.EndsWith("PASSWORD", StringComparison.OrdinalIgnoreCase) ||
				    variableName.EndsWith("ADMINPASSWORD", StringComparison.OrdinalIgnoreCase))
				{
					// A null password is stored as null rather than an empty SecureString, so
					// scripts can tell "not supplied" from empty.
					if (value == null)
					{
						Runspace.SessionStateProxy.SetVariable(variableName, null);
						return;
					}

					// The SecureString is copied character by character and left writable; it is
					// not made read-only or disposed here.
					SecureString ss = new SecureString();
					(from c in value.ToCharArray() select c).ToList().ForEach(ss.AppendChar);
					Runspace.SessionStateProxy.SetVariable(variableName, ss);
				}
				else
				{
					// Non-password values are stored as plain strings, including null.
					Runspace.SessionStateProxy.SetVariable(variableName, value);
				}
			}
		}

		/// <summary>
		/// Sets the variable.
		/// </summary>
		/// <param name="variableName">Name of the variable.</param>
		private void SetVariable(string variableName)
		{
			if (Runspace != null)
			{
				Runspace.SessionStateProxy.SetVariable(variableName, null);
			}
		}

		/// <summary>
		/// Sets the variable to default value.
		/// </summary>
		/// <param name="variableName">Name of the variable.</param>
		/// <param name="value">The value.</param>
		private void SetVariableToDefault(string variableName, string value)
		{
			// Unlike SetVariable, there is no null check on Runspace, so calling this before a
			// runspace is attached throws NullReferenceException.
			if (variableName.EndsWith("PASSWORD", StringComparison.OrdinalIgnoreCase) ||
			    variableName.EndsWith("ADMINPASSWORD", StringComparison.OrdinalIgnoreCase))
			{
				if (value == null)
				{
					Runspace.SessionStateProxy.SetVariable(variableName, null);
					return;
				}

				SecureString ss = new SecureString();
				(from c in value.ToCharArray() select c).ToList().ForEach(ss.AppendChar);
				Runspace.SessionStateProxy.SetVariable(variableName, ss);
			}
			else
			{
				Runspace.SessionStateProxy.SetVariable(variableName, value);
			}
		}

		/// <summary>
		/// When implemented by a derived class, gets an instance of the culture information of the current host.
		/// </summary>
		/// <value></value>
		/// <returns>
		/// A <see cref="T:System.Globalization.CultureInfo"/> instance.
		/// </returns>
		public override System.Globalization.CultureInfo CurrentCulture => originalCultureInfo;

		/// <summary>
		/// When implemented by a derived class, gets an instance of the UI culture information 
		///             of the current host.
		/// </summary>
		/// <value></value>
		/// <returns>
		/// A <see cref="T:System.Globalization.CultureInfo"/> instance.
		/// </returns>
		public override System.Globalization.CultureInfo CurrentUICulture => originalUICultureInfo;

		/// <summary>
		/// When implemented by a derived class, gets an identifier that uniquely identifies the current instance of the host.
		/// </summary>
		/// <value></value>
		/// <returns>
		/// A <see cref="T:System.Guid"/> that uniquely identifies the current instance of the host.
		/// </returns>
		public override Guid InstanceId => hostInstanceId;

		/// <summary>
		/// When implemented by a derived class, gets the identification of the host, typically for host customizations.
		/// </summary>
		/// <value></value>
		/// <returns>
		/// A <see cref="T:System.String"/> that contains the name of the host.
		/// </returns>
		public override string Name => this.GetType().FullName;

		/// <summary>
		/// When implemented by a derived class, gets the host's user interface implementation.
		/// </summary>
		/// <value></value>
		/// <returns>
		/// An instance of a class derived from the <see cref="T:System.Management.Automation.Host.PSHostUserInterface"/> class.
		/// </returns>
		public override PSHostUserInterface UI => userInterface;

		/// <summary>
		/// When implemented by a derived class, gets the version object for the current host. Typically this should be the same version as reported in the host's displayed banner message on startup.
		/// </summary>
		/// <value></value>
		/// <returns>
		/// A Version object containing this host's version number.
		/// </returns>
		public override Version Version => new Version(1, 0, 0, 0);

		/// <summary>
		/// When implemented by a derived class, instructs the host to interrupt the currently running pipeline and start a new, nested input loop, 
		///             where the user can enter commands.   
		///             
		///             This method is optional; it is not called by Windows PowerShell but is made available to hosting developers. 
		///             It's also possible for a PSHost implementation to support IHostSupportsInteractiveSession and yet not support the
		///             EnterNestedPrompt and ExitNestedPrompt methods. This approach can be used if a host application does not 
		///             support an interactive prompt and instead depends on an external debugger to stop and start the pipeline.
		/// </summary>
		public override void EnterNestedPrompt()
		{
			// No interactive prompt exists in a service; any script path that tries to enter a
			// nested prompt fails with this exception.
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		/// <summary>
		/// When implemented by a derived class, instructs the host to exit the current input loop and resume the previous one.   
		///             
		///             This method is optional; it is not called by Windows PowerShell but is made available to hosting developers. 
		///             It's also possible for a PSHost implementation to support IHostSupportsInteractiveSession and yet not support the
		///             EnterNestedPrompt and ExitNestedPrompt methods. This approach can be used if a host application does not 
		///             support an interactive prompt and instead depends on an external debugger to stop and start the pipeline.
		/// </summary>
		public override void ExitNestedPrompt()
		{
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		/// <summary>
		/// When implemented by a derived class, notifies the host that PowerShell is beginning to execute a particular pipeline and the host should do any operations that should be initialized before a pipeline is executed.
		/// </summary>
		public override void NotifyBeginApplication()
		{
		}

		/// <summary>
		/// When implemented by a derived class, notifies the host that PowerShell has completed the execution of a pipeline and the host should do any cleanup that should be performed after completion of pipeline execution.
		/// </summary>
		public override void NotifyEndApplication()
		{
		}

		/// <summary>
		/// When implemented by a derived class, requests that the host terminate. The host should exit with the supplied
		///             exit code.
		/// </summary>
		/// <param name="exitCode">The exit code the host should use when exiting.</param>
		public override void SetShouldExit(int exitCode)
		{
			// Only flags are recorded; nothing here stops the pipeline, so the hosting code must
			// poll ShouldExit and ExitCode.
			hosterApp.ShouldExit = true;
			hosterApp.ExitCode = exitCode;
		}

		/// <summary>
		/// Gets a value indicating whether this instance is RunspacePushed
		/// </summary>
		public bool IsRunspacePushed => pushedRunspace != null;

		/// <summary>
		/// Pops the runspace (without closing it). The new runspace is the old runspace which was pushed last.
		/// </summary>
		public void PopRunspace()
		{
			// Only one level is remembered: popping twice leaves the current runspace as is, and
			// the popped-from runspace is not closed.
			if (IsRunspacePushed)
			{
				Runspace = pushedRunspace;
				pushedRunspace = null;
			}
		}

		/// <summary>
		/// Pushes the runspace and sets newly supplied runspace.
		/// </summary>
		/// <param name="runspace">The runspace.</param>
		public void PushRunspace(Runspace runspace)
		{
			// A second push overwrites the saved runspace, so only the most recent previous
			// runspace can be restored.
			pushedRunspace = Runspace;
			Runspace = runspace;
		}

		/// <summary>
		/// When implemented by a derived class, returns a reference to the Runspace instance that must be used in all
		///             PowerShell code execution for the host. Implementers of this interface must take care to
		///             ensure that multiple calls to this property always return the same instance. Any guarantee of thread-safe
		///             behavior is left to the implementing class. Please note that this version of the Runspace API only supports
		///             one runspace. However, the current architecture supports future evolution to a multiple runspace model.
		/// </summary>
		/// <value>The runspace instance that must be used in all PowerShell code execution for this host.</value>
		public Runspace Runspace
		{
			// Delegates to the hoster app, so replacing the app's runspace elsewhere also changes
			// what this host reports.
			get => hosterApp.Runspace;
			internal set => hosterApp.Runspace = value;
		}
	}
}
