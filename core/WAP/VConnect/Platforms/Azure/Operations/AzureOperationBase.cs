/*
 * Base for Azure operations: it loads a stored platform connection by PlatformConnectionId and
 * builds an ArmHelper from its application id, password, subscription and tenant. Derived
 * operations reach Azure through Arm, which creates the helper on first use and reuses it
 * afterwards, so PlatformConnectionId has to be set before the first Arm access, and changing it
 * later does not rebuild the helper.
 */
namespace SelbeLix.WAP.VConnect.Platforms.Azure.Operations
{
    using Common;
    using DataContracts;
    using Microsoft.Azure.Management.Network.Models;
    using Public.Contracts;
    using Microsoft.Azure.Management.Compute.Models;
    using Microsoft.Azure.Management.Storage.Models;
    using Microsoft.Azure.Management.Websites.Models;

    public abstract class AzureOperationBase : VConnectOperation
    {
        private const string resourceIdRegEx = @"/subscriptions/(?<subscriptionId>.+)/resourceGroups/(?<resourceGroup>.+)/providers/(?<provider>.+)/{resourceType}/(?<resourceName>.+)";
        private ArmHelper _arm;

        public int PlatformConnectionId { get; set; }

        public virtual string OpDescription
        {
            // Defaults to the runtime class name, such as CreateAzureStorageResourcesOp.
            get { return GetType().Name; }
        }

        /// <summary>
        /// Each read opens a new repository, loads the connection and disposes the repository, so
        /// every read goes back to the store.
        /// </summary>
        protected internal AzureConnection Connection
        {
            get
            {
                AzureConnection platformConnection;
                using (var repository = RepositoryFactory.Create())
                {
                    platformConnection = new AzureConnection(repository.GetPlatformConnection(PlatformConnectionId));
                }

                return platformConnection;
            }
        }

        protected internal ArmHelper Arm
        {
            get
            {
                // Null means not yet built; once built, the helper is kept for the life of this
                // operation instance.
                if (_arm == null)
                {
                    AzureConnection connection = this.Connection;
                    _arm = new ArmHelper(connection.AADApplicationId, connection.AADApplicationPassword, connection.SubscriptionGuid, connection.AADSubscriptionTenantId);
                }

                return _arm;
            }
        }

        public AzureOperationBase(IVConnectOpsProviderRepositoryFactory repository,
            SelbeLix.Operations.Common.JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
        }
    }
}
