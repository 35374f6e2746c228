/*
 * Exposes a read-only console that host code writes to and reads from.
 */
namespace SelbeLix.WAP.Common.PowerShell.PsHost
{
    public interface IClientConsoleProvider
    {
        IClientConsole ClientConsole { get;  }
    }
}
