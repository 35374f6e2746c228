/*
 * Downloads a web site's publish profile XML through the Arm helper and returns it as a single
 * output parameter. When the call yields null, it returns a completed-with-error result instead.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Platforms.Azure.Operations;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.Platforms.Azure.Operations
{
    public class DownloadAzureWebsitePublishProfileOp : AzureOperationBase
    {
        public string ResourceGroupName { get; set; }
        public string SiteName { get; set; }

        public DownloadAzureWebsitePublishProfileOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
        {
        }
        public DownloadAzureWebsitePublishProfileOp(string scriptFileName, DataContracts.IRepository.IVConnectRepositoryFactory repository, JsonParameters inputParameters)  : base(repository, inputParameters)
        {
        }

        public override OperationResult Execute()
        {
            string publishXml = Arm.DownloadWebSitePublishXml(ResourceGroupName, SiteName).Result;

            if (publishXml != null)
            {
                // The key is the site name with a "-PublishProfile" suffix, e.g.
                // "shop-PublishProfile" for site "shop", so several sites' profiles can sit side
                // by side in one parameter set.
                var publishProfile = new JsonParameters {
                    { $"{SiteName}-PublishProfile", publishXml }
                };

                return OperationResult.GetSuccessWithResult($"Downloaded Website Publish Profile '{SiteName}' Successfully.", publishProfile);
            }

            return OperationResult.GetCompletedWithError($"Website publish profile result returned nothing.");
        }
    }
}
