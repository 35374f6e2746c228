/*
 * Runs PowerShell script text with optional string parameters and returns the raw PSObject
 * results. GetResults returns a list of T, which must be a class with a parameterless constructor.
 */
namespace SelbeLix.WAP.Common
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Management.Automation;
    using System.Security.Cryptography.X509Certificates;

    using SelbeLix.WAP.Common.PowerShell;

    public interface IScriptClient
    {
        List<T> GetResults<T>(string script, Dictionary<string, string> parameters = null) where T : class, new();
        Collection<PSObject> RunScript(string script, Dictionary<string, string> parameters = null);
        Collection<PSObject> RunScripts(List<string> scripts);
    }
    
}
