/*
 * Shared state of a PowerShell host: the exit request and code, the open runspace and the running
 * PowerShell instance.
 */
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace SelbeLix.WAP.Common.PowerShell.PsHost
{
    public interface IPsHosterApp
    {
        bool ShouldExit { get; set; }
        int ExitCode { get; set; }
        Runspace Runspace { get; set; }
        System.Management.Automation.PowerShell CurrentPowerShell { get; set; }
        
    }
}
