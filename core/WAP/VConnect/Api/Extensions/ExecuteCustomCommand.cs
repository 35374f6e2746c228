/*
 * Runs a caller-chosen script file against one virtual machine. The constructor fixes the script
 * path, a base directory and the command parameters. GetScriptText later reads that file and
 * returns its lines, headed by a comment naming the path. IsAutoGenerateParamVariables is switched
 * on.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public class ExecuteCustomCommand : VMOperationBase
    {
        private readonly string _scriptPath;
        private readonly string _scriptsBaseDir;
        public ParameterValues CommandParams { get; set; }

        public ExecuteCustomCommand(IVSphereConnectionData hc, VirtualMachineDetails vmDetails, string scriptPath,
            ParameterValues commandParams,
            string scriptsBaseDir, string hostName= null) : base(hc, vmDetails, hostName)
        {
            _scriptPath = scriptPath;
            // A null or empty base directory falls back to the inherited ScriptsBaseDir value.
            _scriptsBaseDir = string.IsNullOrEmpty(scriptsBaseDir) ? ScriptsBaseDir : scriptsBaseDir;
            // A missing ParameterValues, or one whose Values is null, is replaced by a freshly
            // constructed instance, so CommandParams is never null after construction.
            if (commandParams != null && commandParams.Values != null)
            {
                CommandParams = commandParams;
            }
            else
            {
                CommandParams = new ParameterValues();
            }
            IsAutoGenerateParamVariables = true;
        }

        protected override IEnumerable<string> GetScriptText()
        {
            string scriptFilePath = _scriptPath;

            IEnumerable<string> contents = Utils.GetScriptFileByFullPath(_scriptsBaseDir, scriptFilePath, true);

            // The file's lines are prefixed by a PowerShell block comment such as "<#
            // custom\a.ps1  #>", recording which file produced the script.
            var scriptTextLines = new List<string>{string.Format("<#  {0}  #>", scriptFilePath)};
            scriptTextLines.AddRange(contents);
            return scriptTextLines;
        }
    }
}
