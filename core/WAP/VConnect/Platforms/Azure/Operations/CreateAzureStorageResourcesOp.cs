/*
 * Makes sure a storage account and a blob container inside it exist, creating either only when its
 * lookup returns null, and reports where the container lives. Execute handles the account first
 * because the container calls are made against it; a null result after a create ends the run with
 * a completed-with-error result. On success it returns the account name, container name and
 * container URI as JSON parameters, with a message saying for each resource whether it was found
 * or created.
 */
namespace SelbeLix.WAP.VConnect.Platforms.Azure.Operations
{
    using SelbeLix.WAP.VConnect.DataContracts.IRepository;
    using SelbeLix.WAP.VConnect.Platforms.Azure;
    using SelbeLix.Operations.Common;
    using Public.Contracts;

    public class CreateAzureStorageResourcesOp : AzureOperationBase
    {
        public string ResourceGroupName { get; set; }
        public string Location { get; set; }
        public string StorageAccountName { get; set; }
        public string SkuName { get; set; }
        public string StorageAccountKind { get; set; }
        public string AccessTier { get; set; }
        public string StorageContainerName { get; set; }

        public CreateAzureStorageResourcesOp(
            IVConnectOpsProviderRepositoryFactory repository
            , SelbeLix.Operations.Common.JsonParameters inputParameters
            )
            : base(repository, inputParameters)
        {
        }

        public CreateAzureStorageResourcesOp(string scriptFileName, IVConnectRepositoryFactory repository,
            JsonParameters inputParameters)
            : base(repository, inputParameters) { }

        public override OperationResult Execute()
        {
            // Both start true and are cleared only when the matching lookup returns null; they
            // decide the wording of the success message.
            bool accountAlreadyExisted = true;
            bool containerAlreadyExisted = true;

            var azureAccount = this.Arm.GetStorageAccount(ResourceGroupName, StorageAccountName).Result;

            if (azureAccount == null)
            {
                accountAlreadyExisted = false;
                // Location, SkuName, StorageAccountKind and AccessTier are used only here, so they
                // have no effect when the account already exists.
                azureAccount = this.Arm.CreateStorageAccount(ResourceGroupName, Location, StorageAccountName, SkuName, StorageAccountKind, AccessTier).Result;
            }

            // A found account is non-null, so this only fires when creation returned nothing.
            if (azureAccount == null)
            {
                return OperationResult.GetCompletedWithError("Storage Account creation failed.");
            }

            var azureStorageContainer = this.Arm.GetStorageContainer(ResourceGroupName, StorageAccountName, StorageContainerName).Result;

            if (azureStorageContainer == null)
            {
                containerAlreadyExisted = false;
                azureStorageContainer = this.Arm.CreateStorageContainer(ResourceGroupName, StorageAccountName, StorageContainerName).Result;
            }

            // As with the account, this only fires when the create call returned nothing.
            if (azureStorageContainer == null)
            {
                return OperationResult.GetCompletedWithError("Storage Container creation failed.");
            }

            // Plain concatenation with no separator added: a blob endpoint ending in '/' plus
            // container 'data' gives that endpoint followed directly by 'data'.
            string containerUri = string.Format("{0}{1}", azureAccount.PrimaryEndpoints.Blob, azureStorageContainer.Name);

            JsonParameters outputResult = new JsonParameters();

            outputResult.Add("StorageAccountName", azureAccount.Name);
            outputResult.Add("StorageContainerName", azureStorageContainer.Name);
            outputResult.Add("ContainerPath", containerUri);

            // Joins two sentences, the second starting with a space; for a found account 'x' and a
            // new container 'y' it reads "Storage Account 'x' already available. Created Storage
            // Container 'y' successfully."
            return OperationResult.GetSuccessWithResult(
                    (accountAlreadyExisted ? string.Format("Storage Account '{0}' already available.", StorageAccountName) : string.Format("Created Storage Account '{0}' successfully.", StorageAccountName)) +
                    (containerAlreadyExisted ? string.Format(" Storage Container '{0}' already available.", StorageContainerName) : string.Format(" Created Storage Container '{0}' successfully.", StorageContainerName))
                    , outputResult);
        }
    }
}
