using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace SelbeLix.WAP.Common.PowerShell.PsHost
{
	/// <summary>
	/// base implementation of PowerShell runspace + ExitCode + ShouldExit
	/// </summary>
	/// <seealso cref="SelbeLix.WAP.Common.PowerShell.PsHost.IPsHosterApp" />
	public class PsHosterAppBase : IPsHosterApp
	{
		/// <summary>
		/// The should exit
		/// </summary>
		private bool shouldExit;

		/// <summary>
		/// The exit code
		/// </summary>
		private int exitCode;

		/// <summary>
		/// The runspace
		/// </summary>
		private Runspace runspace;

		/// <summary>
		/// The current PowerShell
		/// </summary>
		private System.Management.Automation.PowerShell currentPowerShell;

		/// <summary>
		/// Gets or sets a value indicating whether this instance should exit.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance should exit; otherwise, <c>false</c>.
		/// </value>
		public bool ShouldExit { get => shouldExit; set => shouldExit = value; }

		/// <summary>
		/// Gets or sets the exit code.
		/// </summary>
		/// <value>
		/// The exit code.
		/// </value>
		public int ExitCode { get => exitCode; set => exitCode = value; }

		/// <summary>
		/// Gets or sets the runspace.
		/// </summary>
		/// <value>
		/// The runspace.
		/// </value>
		public Runspace Runspace { get => runspace; set => runspace = value; }

		/// <summary>
		/// Gets or sets the current power shell.
		/// </summary>
		/// <value>
		/// The current power shell.
		/// </value>
		public System.Management.Automation.PowerShell CurrentPowerShell { get => currentPowerShell; set => currentPowerShell = value; }
	}
}
