using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.DataContracts.Authoring
{
    /// <summary>
    /// What a script run from the authoring page gave: the execution result and the script that was run.
    /// </summary>
    public class ExecuteScriptResult
    {
        public ExecutionTaskResult Result { get; set; }
        public string GeneratedScriptText { get; set; }
        public bool IsLongRunning { get; set; }
    }
}
