/*
 * Builds an optional App Service plan SKU from its inputs and asks the shared Arm helper to create
 * the server farm in the given resource group and location. A non-null result becomes a success
 * message naming the farm, and a null one becomes a completed-with-error result.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Platforms.Azure.Operations;
using SelbeLix.WAP.VConnect.Public.Contracts;
using Microsoft.Azure.Management.WebSites.Models;


namespace SelbeLix.WAP.VConnect.Platforms.Azure.Operations
{
    public class CreateAzureServerFarmOp : AzureOperationBase
    {
        public string ResourceGroupName { get; set; }
        public string ServerFarmName { get; set; }
        public string Location { get; set; }
        public string SkuName { get; set; }
        public string SkuTier { get; set; }
        public string SkuSize { get; set; }
        public string SkuFamily { get; set; }
        public int? SkuCapacity { get; set; }

        public CreateAzureServerFarmOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
        {
        }

        public CreateAzureServerFarmOp(string scriptFileName, DataContracts.IRepository.IVConnectRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
        {
        }

        public override OperationResult Execute()
        {
            SkuDescription skuDescription = null;

            // A SKU is sent only when name and tier are both set; if either is empty, size, family
            // and capacity are ignored and null is passed as the SKU.
            if (!string.IsNullOrEmpty(SkuName) && !string.IsNullOrEmpty(SkuTier))
            {
                skuDescription = new SkuDescription(SkuName, SkuTier, SkuSize, SkuFamily, SkuCapacity);
            }

            // .Result blocks until the task ends, so a failed call surfaces as an exception rather
            // than as an error result.
            var result = Arm.CreateServerFarmIfNotExists(ResourceGroupName, ServerFarmName, Location, skuDescription).Result;
            if (result != null)
            {
                return OperationResult.GetSuccess($"Created Server Farm '{result.Name}' Successfully");
            }

            return OperationResult.GetCompletedWithError($"Server Farm creation result returned nothing.");
        }
    }
}
