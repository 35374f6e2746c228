/*
 * Declares a client that runs PowerShell script text, either one script or a list of scripts.
 * Results come back as raw PSObject collections or are mapped into instances of a class type.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace SelbeLix.Infra.Common
{
    public interface IScriptClient
    {
        Collection<PSObject> RunScript(string script, Dictionary<string, string> parameters = null);
        Collection<PSObject> RunScripts(List<string> scripts);
        /// <summary>
        /// The class and new() constraints let an implementation create T instances to fill from
        /// script output.
        /// </summary>
        List<T> GetResults<T>(string script, Dictionary<string, string> parameters = null) where T : class, new();
    }
}
