/*
 * Reports a workflow operation's outcome: a success flag, a message, and the result both as an
 * object and as JSON text.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.DataContracts.WindowsServer;


namespace SelbeLix.WAP.VConnect.DataContracts.WorkFlowOperations
{
    public class WorkFlowOperationResultOut
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public object Result { get; set; }
        public string ResultJson { get; set; }
        public WorkFlowOperationResultOut() { }
    }
}
