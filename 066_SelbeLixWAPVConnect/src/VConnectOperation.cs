namespace SelbeLix.WAP.VConnect.Public.Contracts
{
    using System;
    using SelbeLix.Operations.Common;

    /// <summary>
    /// An operation of the vConnect operations providers: its input parameters are filled into its
    /// properties, and it reaches the database through the repository factory of the provider that
    /// created it.
    /// </summary>
    public abstract class VConnectOperation : AbstractOperation
    {
        protected VConnectOperation(IVConnectOpsProviderRepositoryFactory repositoryFactory, JsonParameters inputParameters)
            : base(inputParameters)
        {
            RepositoryFactory = repositoryFactory;
        }

        public IVConnectOpsProviderRepositoryFactory RepositoryFactory { get; }

        /// <summary>
        /// Operations that complete in Execute have no asynchronous result to poll.
        /// </summary>
        public override OperationResult GetAsyncResult(string asyncState)
        {
            throw new NotSupportedException(GetType().Name + " completes synchronously and has no asynchronous result.");
        }
    }
}
