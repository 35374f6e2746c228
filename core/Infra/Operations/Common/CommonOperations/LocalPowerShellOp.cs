using System;
using System.Collections.Generic;
using System.IO;
using SelbeLix.Infra.Operations.Common.OperationContracts;
using SelbeLix.WAP.Common.PowerShell;

namespace SelbeLix.Infra.Operations.Common.CommonOperations
{
    /// <summary>
    /// Runs the PowerShell text in the "Script" parameter on this machine; every other input
    /// parameter reaches the script as a variable of the same name (and fills its @(Name) tokens).
    /// </summary>
    public class LocalPowerShellOp : AbstractOperation
    {
        public LocalPowerShellOp(JsonParameters inputParameters) : base(inputParameters)
        {
        }

        public string Script { get; set; }

        public override OperationResult Execute()
        {
            return RunLocal(this.Script.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None), "Script", this.InputParameters);
        }

        internal static OperationResult RunLocal(IEnumerable<string> lines, string scriptParameter, JsonParameters parameters)
        {
            var script = new ParameterScript(lines);
            foreach (var p in parameters)
            {
                if (p.Key != scriptParameter && p.Value != null)
                {
                    script.AddVariable(p.Key, p.Value);
                }
            }
            var result = ScriptExecutionTask.QueueAndWaitForCompletion(
                new ScriptServerInfo(null, null, null, false, 0, false), script);
            return result.IsSuccess
                ? OperationResult.GetSuccess(result.Message)
                : OperationResult.GetCompletedWithError(result.Message, result.Exception);
        }

        private class ParameterScript : TextScript
        {
            public ParameterScript(IEnumerable<string> lines) : base(lines)
            {
            }

            public void AddVariable(string name, string value)
            {
                this.ScriptVariables[name] = value;
            }
        }
    }

    /// <summary>
    /// Runs the PowerShell file named in the "ScriptFileName" parameter on this machine, like
    /// LocalPowerShellOp.
    /// </summary>
    public class LocalPowerShellScriptFileOp : AbstractOperation
    {
        public LocalPowerShellScriptFileOp(JsonParameters inputParameters) : base(inputParameters)
        {
        }

        public string ScriptFileName { get; set; }

        public override OperationResult Execute()
        {
            return LocalPowerShellOp.RunLocal(File.ReadAllLines(this.ScriptFileName), "ScriptFileName", this.InputParameters);
        }
    }
}
