/*
 * Acts as a grouping node for child operations: it does no work of its own, and its Execute only
 * reports a waiting-execution status. The constructor just passes the repository factory and input
 * parameters to the base.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System;

namespace SelbeLix.WAP.VConnect.Common.Operations
{
    public class ParentWrapperOp : VConnectOperation
    {
        public string OpDescription
        {
            get { return "This simple operation does nothing.  But used to group other operation"; }
        }
        public ParentWrapperOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
        }

        /// <summary>
        /// Executes the operation.
        /// </summary>
        /// <returns> Operation Result Object (No child operations)</returns>
        public override OperationResult Execute()
        {
            // Returns immediately with a waiting-execution result instead of success or
            // wait-for-async, so no async state is produced.
            return OperationResult.GetWaitingExecutionStatus("This operation returns immediately without doing anything.  Used to group child operations");
        }

        public override OperationResult GetAsyncResult(string asyncState)
        {
            throw new NotImplementedException();
        }
    }
}
