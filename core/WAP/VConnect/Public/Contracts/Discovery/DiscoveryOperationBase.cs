using SelbeLix.Operations.Common;

namespace SelbeLix.WAP.VConnect.Public.Contracts.Discovery
{
    /// <summary>
    /// Base of the platforms' discovery operations: the discovery job's id comes with the inputs,
    /// Run stores what the platform holds as discovered resources of that job and says what it found.
    /// </summary>
    public abstract class DiscoveryOperationBase : VConnectOperation
    {
        protected DiscoveryOperationBase(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
        }

        public long DiscoveryJobId { get; set; }

        public abstract string OpDescription { get; }

        public abstract string Run(long discoveryJobId, IVConnectOpsProviderRepository context);

        public override OperationResult Execute()
        {
            using (var context = RepositoryFactory.Create())
            {
                return OperationResult.GetSuccess(Run(DiscoveryJobId, context));
            }
        }
    }
}
