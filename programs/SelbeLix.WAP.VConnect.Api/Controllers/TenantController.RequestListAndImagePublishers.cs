/*
 * Serves three tenant calls: listing a subscription's deployment requests, building an Azure VM
 * image catalogue grouped by location, and forwarding a VM configuration update. GetDeployments
 * filters the subscription's requests in one query, then turns each into an output record through
 * BuildDeploymentRequestInfo, sharing one user info, one set of default custom parameters and one
 * licence flag across all items. GetPublisherList resolves the tenant's platform connection, asks
 * ArmHelper for the subscription's locations, then fills images and per-location publisher lists
 * from the database. UpdateVMConfigData hands its work to ForwardUpdateVMConfig.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Security;
using SelbeLix.Api;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.Api.Models;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Common.Service;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Azure;
using SelbeLix.WAP.VConnect.DataContracts.DataDomain;
using SelbeLix.WAP.VConnect.DataContracts.IsilonOneFS;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Platforms.Azure;
using SelbeLix.WAP.VConnect.Platforms.DataDomain;
using SelbeLix.WAP.VConnect.Platforms.IsilonOneFs;
using SelbeLix.WAP.VConnect.Platforms.SqlServer;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Services;
using Microsoft.Azure;
using Microsoft.Rest.Azure;
using Newtonsoft.Json;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public sealed partial class TenantController : AdminTenantCommonController
    {
        public async Task<List<DeploymentRequestInfoOut>> GetDeployments(GetDeploymentInput input, string subscriptionId)
        {
            // Tags the call log before any work, so the failure status written in the outer catch
            // is recorded against this subscription and method.
            this.UpdateCallLogSubscriptionAndMethodProperties(subscriptionId, "GetDeployments");
            try
            {
                using (var dataContext = this.GetDataContext())
                {
                    var response = new List<DeploymentRequestInfoOut>();

                    // Read once and passed to every item build, so all records in one response
                    // follow the same licence setting.
                    bool isGovernanceV2 = VConnectLicenseManager.IsFeatureEnabled(VConnectLicenseManager.Features.IaasWhitelisting);

                    // Superseded requests are excluded unless they match the requested id, so all
                    // other deployments of the subscription come back; no match gives an empty
                    // list, not null.
                    var deploymentList = dataContext.DeploymentRequests.Where(t => t.SubscriptionId == input.SubscriptionId && (t.Status != DeploymentRequestStatus.Superseded || t.Id == input.DeploymentRequestId)).ToList();
                    // The user info and default custom parameters are fetched once outside the
                    // loop and reused for each deployment request.
                    ConnectedUserInfo userInfo = SelbeLixApi.GetCurrentUserInfo(System.Web.HttpContext.Current);
                    var customParameters = CommonVirtualMachineService.GetDeploymentRequestDefaultCustomParameters(dataContext);
                    foreach (var item in deploymentList)
                    {
                        // A non-fatal error on one item is logged and the item skipped, so the
                        // response can hold fewer entries than deploymentList; a fatal one is
                        // rethrown and reaches the outer catch.
                        try
                        {
                            var deploymentRequest = this.BuildDeploymentRequestInfo(dataContext, item, userInfo, customParameters, isGovernanceV2);
                            response.Add(deploymentRequest);
                        }
                        catch (Exception ex)
                        {
                            if (SelbeLixExtensions.IsFatal(ex))
                            {
                                throw;
                            }

                            EventLogLogger.LogWarning($"Exception getting deployment request data for {item.Id}");
                        }
                    }

                    return response;
                }
            }
            catch (Exception ex)
            {
                this.UpdateCallLogMessageStatus($"Failed to get deployment. Error {ex.Message}");
            }

            // Null is returned only after an exception escaped the body, which separates a failure
            // from an empty list.
            return null;
        }

        public async Task<AzureVMImagesOut> GetPublisherList(string azureSubscriptionGuid, int connectionId)
        {
            AzureVMImagesOut vmimagesList = new AzureVMImagesOut();
            var CurrentUser = SelbeLix.Api.SelbeLixApi.GetCurrentUserName(System.Web.HttpContext.Current);
            using (var dataContext = this.GetDataContext())
            {

                // The subscription GUID and connection id select the connection info, whose
                // ConnectionId then picks the platform connection row that supplies the
                // credentials for ArmHelper.
                var connectionInfo = dataContext.GetSubscriptionConnectionInfo(azureSubscriptionGuid, connectionId);
                var connection = new AzureConnection(dataContext.PlatformConnections.FirstOrDefault(t => t.ConnectionId == connectionInfo.ConnectionId));

                var azureRMHelper = new ArmHelper(
                    connection.AADApplicationId,
                    connection.AADApplicationPassword,
                    connection.SubscriptionGuid,
                    connection.AADSubscriptionTenantId);

                // Locations come from Azure, while the images for each location come from the
                // local database below.
                vmimagesList.LocationList.AddRange(await azureRMHelper.ListLocations());

                // Only location names are used; ToList takes them as a fixed list before the loop
                // starts.
                foreach (var location in vmimagesList.LocationList.Select(x => x.Name).ToList())
                {
                    var imageList = dataContext.GetAllVMImages(location);

                    // A location with no stored images gets neither images nor a publisher entry,
                    // so three locations with one empty give two PublisherList keys.
                    if (imageList.Count > 0)
                    {
                        vmimagesList.VMImages.AddRange(imageList);

                        // Publisher names are deduplicated per location, for example images from
                        // publishers A, A and B give [A, B].
                        var publishers = imageList.Select(x => x.Publisher).Distinct().ToList();
                        vmimagesList.PublisherList.Add(location, publishers);
                    }
                }
                return vmimagesList;
            }
        }

        /// <summary>
        /// This method is used to update the VM Config Data
        /// </summary>
        public async Task<VMConfigDataInfo> UpdateVMConfigData(string vmId, UpdateVMConfigInput updateVMConfigInput)
        {
            // ForwardUpdateVMConfig does the whole update, and its result is returned unchanged.
            return await this.ForwardUpdateVMConfig(vmId, updateVMConfigInput);
        }
    }
}
