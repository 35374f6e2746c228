/*
 * Handler signature taking PowerShell's DataAddedEventArgs, the event data raised when an item
 * joins a data collection.
 */
using System.Management.Automation;

namespace SelbeLix.WAP.Common.PowerShell.PsHost
{

    public delegate void ErrorDataAddedDelegate(object sender, DataAddedEventArgs e);
}
