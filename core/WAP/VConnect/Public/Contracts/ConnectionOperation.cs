using SelbeLix.Operations.Common;

namespace SelbeLix.WAP.VConnect.Public.Contracts
{
    /// <summary>
    /// Base of the operations that work on one platform connection, whose id comes with the inputs
    /// under ConnectionIdParamKey.
    /// </summary>
    public abstract class ConnectionOperation : VConnectOperation
    {
        public const string ConnectionIdParamKey = "PlatformConnectionId";

        protected ConnectionOperation(IVConnectOpsProviderRepositoryFactory repositoryFactory, JsonParameters inputParameters)
            : base(repositoryFactory, inputParameters)
        {
        }

        public int PlatformConnectionId { get; set; }
    }
}
