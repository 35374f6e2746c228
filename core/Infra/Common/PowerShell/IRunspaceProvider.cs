/*
 * Supplies a PowerShell Runspace selected by a caller-supplied thread id.
 */
using System.Management.Automation.Runspaces;

namespace SelbeLix.Infra.Common.PowerShell
{
    public interface IRunspaceProvider
    {
        Runspace GetRunspace(int threadId);
    }
}
