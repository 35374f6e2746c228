using System;
using SelbeLix.Operations.Common;

namespace SelbeLix.WAP.VConnect.Public.Contracts
{
    /// <summary>
    /// Base of the operations that the vConnect operations providers run: an operation with the
    /// repository factory through which it reads and updates vConnect data.
    /// </summary>
    public abstract class VConnectOperation : AbstractOperation
    {
        protected VConnectOperation(IVConnectOpsProviderRepositoryFactory repositoryFactory, JsonParameters inputParameters)
            : base(inputParameters)
        {
            RepositoryFactory = repositoryFactory;
        }

        public IVConnectOpsProviderRepositoryFactory RepositoryFactory { get; private set; }

        /// <summary>
        /// Operations that finish within Execute never return a wait state, so there is nothing to poll.
        /// </summary>
        public override OperationResult GetAsyncResult(string asyncState)
        {
            throw new NotSupportedException(GetType().Name + " does not run asynchronously.");
        }
    }
}
