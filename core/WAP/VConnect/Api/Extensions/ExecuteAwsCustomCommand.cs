/*
 * Runs a caller-chosen script file against an AWS resource. The constructor wraps the connection
 * data, resolves the scripts base directory and ensures CommandParams is not null; GetScriptText
 * later loads the script from that directory and puts a block-comment header naming the script
 * path before its lines.
 */
using SelbeLix.WAP.VConnect.DataContracts.Aws;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.ScriptExtensions.Aws;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public class ExecuteAwsCustomCommand : AwsResourceOperationBase
    {
        private readonly string _scriptPath;
        private readonly string _scriptsBaseDir;

        public ParameterValues CommandParams { get; set; }

        public ExecuteAwsCustomCommand(string subscriptionId,
                                       IConnectionData c,
                                       string vmUniqueId,
                                       string scriptPath,
                                       ParameterValues commandParams,
                                       string scriptsBaseDir)
            : base(subscriptionId, new AwsConnection(c), vmUniqueId)
        {
            _scriptPath = scriptPath;
            // A null or empty directory falls back to the inherited ScriptsBaseDir.
            _scriptsBaseDir = string.IsNullOrEmpty(scriptsBaseDir) ? ScriptsBaseDir : scriptsBaseDir;

            // A ParameterValues whose Values is null is replaced by a new ParameterValues, so the
            // caller's object is kept only when it has values.
            if (commandParams != null &&
                commandParams.Values != null)
            {
                CommandParams = commandParams;
            }
            else
            {
                CommandParams = new ParameterValues();
            }

            this.IsAutoGenerateParamVariables = true;
        }

        protected override IEnumerable<string> GetScriptText()
        {
            var script = _scriptPath;
            var scriptLines =
                Utils.GetScriptFileByFullPath(_scriptsBaseDir, script, true);

            // Example: scriptPath Aws\Stop.ps1 gives a first line <#  Aws\Stop.ps1  #>, a
            // PowerShell block comment, followed by the file's own lines.
            var commandScriptLines = new List<string>(new[] { string.Format("<#  {0}  #>", script) });
            commandScriptLines.AddRange(scriptLines);
            return commandScriptLines;
        }
    }
}
