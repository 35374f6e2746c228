/*
 * Runs PowerShell script text, either one script or a list, tagged with a file name, with optional
 * cancellation and named parameters, and returns the PowerShell output objects.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation.Runspaces;
using System.Threading;
using System.Management.Automation;

namespace SelbeLix.WAP.Common
{
    public interface IScriptClient
    {
        Collection<PSObject> RunScript(string script, string scriptFileName,
            CancellationTokenSource cancellationTokenSource = null, Dictionary<string, object> parameters = null);
        Collection<PSObject> RunScripts(List<string> scripts, string scriptFileName,
            CancellationTokenSource cancellationTokenSource = null, Dictionary<string, object> parameters = null);
    }
}
