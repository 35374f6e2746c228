/*
 * Serves the tenant-side endpoints for user groups, resource groups, Azure resources and networks.
 * Each action runs license checks and then hands off to a service or the data context. Write
 * actions carry InvalidateCacheOutput naming the read action whose cached output they affect:
 * resource-group writes clear GetVConnectResourceGroups, role writes clear
 * GetResourceGroupRoleInfos, and vCenter network writes clear GetNetworks and
 * GetConnectionNetworks. User-group deletion works on the data context directly and requires the
 * caller to be a subscription admin. Most Azure actions build their answers in place, and Azure
 * connection providers are kept in a dictionary shared across requests and built at most once per
 * connection id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Common.Permissions;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Azure;
using SelbeLix.WAP.VConnect.DataContracts.DataContracts.Azure;
using SelbeLix.WAP.VConnect.DataContracts.ResourceGroups;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.DataContracts.UserGroups;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.UserGroups;
using SelbeLix.WAP.VConnect.Platforms.Azure;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using WebAPI.OutputCache;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public sealed partial class
        TenantController : AdminTenantCommonController
    {
        #region UserGroup

        [HttpPost]
        [InvalidateCacheOutput(nameof(GetUserGroups))]
        public void DeleteUserGroup(string subscriptionId, UserGroupInput input)
        {
            // License and feature checks come first, ahead of any database access.
            VConnectLicenseManager.CheckLicenseViolations();
            VConnectLicenseManager.CheckFeatureValidity(VConnectConstants.LicensedNavigationHierarchyNames
                .CyrenexXAndCyrenexVirtualRecoveryFeatures);

            
                using(var data = GetDataContext())
                {
                    // Admin rights are checked against input.SubscriptionId, the subscription
                    // carried in the body, which is also the one the stored group must belong to
                    // below.
                    RequireSubscriptionAdmin(data, input.SubscriptionId);

                    var entity = data.GetUserGroupData(input.Id);
                    // A missing id and a group owned by another subscription produce the same
                    // message, so the response doesn't reveal which case occurred.
                    if (entity == null)
                    {
                        SelbeLixOpError.Throw($"Trying to delete record that doesn't exist. Id {input.Id}");
                    }

                    // Subscription ids are compared ordinally while ignoring case, so an input of
                    // "Sub-A" matches a stored "sub-a".
                    if (!string.Equals(entity.SubscriptionId, input.SubscriptionId, StringComparison.OrdinalIgnoreCase))
                    {
                        SelbeLixOpError.Throw($"Trying to delete record that doesn't exist. Id {input.Id}");
                    }

                    // The permissions cache is told only when some resource group role names this
                    // group's GroupName as its identity; the check runs while the entity is still
                    // tracked, before Remove and SaveChanges, and the notification goes out before
                    // the removal is saved.
                    if (data.ResourceGroupRoles.Any(bgr => bgr.Identity.Identity == entity.GroupName))
                    {
                        NotifyUserGroupCacheUpdate(entity);
                    }

                    // Remove only marks the row; nothing reaches the database until SaveChanges
                    // below, and the context is disposed at the end of the using block.
                    data.UserGroups.Remove(entity);

                    
                    data.SaveChanges();
                }
               
            
        }

        /// <summary>
        /// Wraps the group in a UserGroupInfo and passes it to
        /// TenantUserPermissionsCacheManager.OnUpdateUserGroupRole.
        /// </summary>
        private static void NotifyUserGroupCacheUpdate(UserGroupData entity)
        {
            TenantUserPermissionsCacheManager.OnUpdateUserGroupRole(new UserGroupInfo(entity));
        }

        /// <summary>
        /// Resolves the current user from HttpContext.Current and asks PermissionManager whether
        /// that user id administers the given subscription; a false answer goes to
        /// SelbeLixOpError.Throw with a fixed message.
        /// </summary>
        private void RequireSubscriptionAdmin(IVConnectRepository data, string subscriptionId)
        {
            var connectedUserInfo = SelbeLix.Api.SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);
            var subscriptionRoleInfo = PermissionManager.IsSubscriptionAdmin(data, subscriptionId, connectedUserInfo.UserId);
            
            if (!subscriptionRoleInfo)
            {
                SelbeLixOpError.Throw("Cannot update user resource group.");
            }
        }
        #endregion

        #region Resource Groups
        /// <summary>
        /// Answers from the service for the subscription; the output is cached for 300 seconds and
        /// cleared by the create, update and delete resource-group actions through
        /// InvalidateCacheOutput.
        /// </summary>
        [HttpGet]
        [CacheOutput(ServerTimeSpan = 300)]
        public List<ResourceGroupUserRoleInfo> GetVConnectResourceGroups(string subscriptionId, string userId)
        {
            return ResourceGroupsService.GetVConnectResourceGroups(subscriptionId);
        }

        [HttpPost]
        [InvalidateCacheOutput(nameof(GetVConnectResourceGroups))]
        public void CreateResourceGroup(string subscriptionId, CreateUpdateResourceGroupInput input)
        {
            VConnectLicenseManager.CheckLicenseViolations();

            VConnectLicenseManager.CheckFeatureValidity(VConnectConstants.LicensedNavigationHierarchyNames
                .CyrenexXAndCyrenexVirtualRecoveryFeatures);

            // A null or empty input.SubscriptionId is accepted and the route value is used; a
            // non-empty one must equal the route value exactly, case included, so "sub1" against
            // "SUB1" throws InvalidOperationException.
            if (!string.IsNullOrEmpty(input.SubscriptionId) && subscriptionId != input.SubscriptionId)
            {
                throw new InvalidOperationException("PreReqs not met for sync of resource group role");
            }

            // Create and update share CreateUpdateResourceGroup, so both reach the service with
            // the same arguments.
            ResourceGroupsService.CreateUpdateResourceGroup(subscriptionId, input);
        }

        [HttpPost]
        [InvalidateCacheOutput(nameof(GetVConnectResourceGroups))]
        public void UpdateResourceGroup(string subscriptionId, CreateUpdateResourceGroupInput input)
        {
            VConnectLicenseManager.CheckLicenseViolations();
            VConnectLicenseManager.CheckFeatureValidity(VConnectConstants.LicensedNavigationHierarchyNames
                .CyrenexXAndCyrenexVirtualRecoveryFeatures);

            if (!string.IsNullOrEmpty(input.SubscriptionId) && subscriptionId != input.SubscriptionId)
            {
                throw new InvalidOperationException("PreReqs not met for sync of resource group role");
            }

            ResourceGroupsService.CreateUpdateResourceGroup(subscriptionId, input);
        }


        [HttpPost]
        [InvalidateCacheOutput(nameof(GetVConnectResourceGroups))]
        public void DeleteResourceGroup(string subscriptionId, CreateUpdateResourceGroupInput input)
        {
            VConnectLicenseManager.CheckLicenseViolations();
            VConnectLicenseManager.CheckFeatureValidity(VConnectConstants.LicensedNavigationHierarchyNames
                .CyrenexXAndCyrenexVirtualRecoveryFeatures);

            // Deletion takes the same subscription guard as create and update before the service
            // removes the group.
            if (!string.IsNullOrEmpty(input.SubscriptionId) && subscriptionId != input.SubscriptionId)
            {
                throw new InvalidOperationException("PreReqs not met for sync of resource group role");
            }

            ResourceGroupsService.DeleteResourceGroup(subscriptionId, input);
        }

        [HttpGet]
        [CacheOutput(ServerTimeSpan = 300)]
        public List<UserIdentityResourceGroupRoleInfo> GetResourceGroupRoleInfos(string subscriptionId, string userId, long resourceGroupId)
        {
            // Roles are looked up by resourceGroupId and cached for 300 seconds; the three role
            // write actions below clear that cached output.
            return ResourceGroupsService.GetResourceGroupRoleInfos(resourceGroupId);
        }

        [HttpPost]
        [InvalidateCacheOutput(nameof(GetResourceGroupRoleInfos))]
        public void CreateResourceGroupRole(string subscriptionId, ResourceGroupUserRoleInput input)
        {
            VConnectLicenseManager.CheckLicenseViolations();

            VConnectLicenseManager.CheckFeatureValidity(VConnectConstants.LicensedNavigationHierarchyNames
                .CyrenexXAndCyrenexVirtualRecoveryFeatures);

            // Role create and update both go to CreateUpdateResourceGroupRole with the input
            // alone.
            ResourceGroupsService.CreateUpdateResourceGroupRole(input);
        }

        [HttpPost]
        [InvalidateCacheOutput(nameof(GetResourceGroupRoleInfos))]
        public void UpdateResourceGroupRole(string subscriptionId, ResourceGroupUserRoleInput input)
        {
            VConnectLicenseManager.CheckLicenseViolations();

            VConnectLicenseManager.CheckFeatureValidity(VConnectConstants.LicensedNavigationHierarchyNames
                .CyrenexXAndCyrenexVirtualRecoveryFeatures);

            ResourceGroupsService.CreateUpdateResourceGroupRole(input);
        }

        [HttpPost]
        [InvalidateCacheOutput(nameof(GetResourceGroupRoleInfos))]
        public void DeleteResourceGroupRole(string subscriptionId, ResourceGroupUserRoleInput input)
        {
            VConnectLicenseManager.CheckLicenseViolations();
            VConnectLicenseManager.CheckFeatureValidity(VConnectConstants.LicensedNavigationHierarchyNames
                .CyrenexXAndCyrenexVirtualRecoveryFeatures);

            ResourceGroupsService.DeleteResourceGroupRole(input);
        }

        [HttpGet]
        public CreateResourceGroupRoleOptions GetCreateResourceGroupRoleOptions(string subscriptionId)
        {
            VConnectLicenseManager.CheckLicenseViolations();

            VConnectLicenseManager.CheckFeatureValidity(VConnectConstants.LicensedNavigationHierarchyNames
                .CyrenexXAndCyrenexVirtualRecoveryFeatures);

            // This action carries no output caching, so each call goes back to the service after
            // the license checks.
            return ResourceGroupsService.GetCreateResourceGroupRoleOptions();
        }

        #endregion

        #region Azure

        #region new dashboard base functions

        /// <summary>
        /// Double-checked creation: the unlocked ContainsKey lets the common case skip lockObject,
        /// and the second check inside the lock ensures that two requests racing past the first
        /// check build and Add only one provider per ConnectionId.
        /// </summary>
        private AzureConnectionProvider GetOrCreateConnectionProvider(IConnectionData connection)
        {
            if (!connectionProviders.ContainsKey(connection.ConnectionId))
            {
                lock (lockObject)
                {
                    if (!connectionProviders.ContainsKey(connection.ConnectionId))
                    {
                        var connectionProvider = new AzureConnectionProvider(connection, RepositoryFactory,
                            RepositoryFactory, false);

                        connectionProviders.Add(connection.ConnectionId, connectionProvider);
                    }
                }
            }

            // Returns the provider stored for this ConnectionId, whether it was just built here or
            // by an earlier request.
            return connectionProviders[connection.ConnectionId];
        }

        [HttpGet]
        public async Task<List<AzureLocation>> GetAzureLocations(string subscriptionId, int subscriptionConnectionId)
        {
            // Returns a one-entry list built in place; Task.FromResult makes the await complete at
            // once.
            return await Task.FromResult(new List<AzureLocation>
            {
                new AzureLocation{Name = "eastUS"}
            });
        }

        [HttpGet]
        public async Task<List<AzureVmImageResource>> ListAzureVmImageResources(string subscriptionId, int subscriptionConnectionId, string location = null, string publisherName = null, string offerName = null, string skuName = null)
        {
            // The image resources are two fixed entries built in place.
            return new List<AzureVmImageResource>
            {
                new AzureVmImageResource {Name = "FromFile"},
                new AzureVmImageResource {Name = "FromMarket"}
            };
        }

        [HttpGet]
        public async Task<AzureVMImagesOut> ListAzureVmImage(string subscriptionId, int subscriptionConnectionId)
        {
            return new AzureVMImagesOut()
            {
                ImageSources = new List<AzureImageSource>
                {
                    new AzureImageSource{Name = "FromFile"},
                    new AzureImageSource{Name = "FomVMIMage"}
                }
            };
        }

        [HttpGet]
        public async Task<AzureVirtualMachineImage> GetAzureVirtualMachineImage(string subscriptionId, int subscriptionConnectionId, string location, string publisherName, string offerName, string skuName, string version)
        {
            // offerName must be non-null because Trim is called on it; an offerName of " Alpha "
            // gives the name "Alpha-Instance Name", and the source is always FromMarket.
            return await Task.FromResult(new AzureVirtualMachineImage()
            {
                Name =  $"{offerName.Trim()}-Instance Name",
                ImageSource = AzureVirtualMachineImageSource.FromMarket
            });
        }

        [HttpPost]
        public async Task<OperationResultOut> CloneAzureVmImage(string subscriptionId, string name, List<ParamVal> input)
        {
            return await Task.FromResult(new OperationResultOut());
        }

        /// <summary>
        /// Reads the list under one tenant-cache key; GetOrAdd seeds an empty list, and the ??
        /// guards against a null result. When the list is empty, a single sample entry is added and
        /// the list is stored again with a 300-second lifetime, so later calls within that window
        /// get the filled list.
        /// </summary>
        private async Task<List<AzureResourceGroup>> LoadAzureResourceGroups(string subscriptionId, ConnectedUserInfo connectedUserInfo, VConnectDataContext context, ISubscriptionConnectionsData connectionData, long resourceGroupId)
        {
            const string resourceGroupListCacheKey = "AzureResourceGroups";

            var cache = CacheFactory.GetTenantCache<List<AzureResourceGroup>>();
            var resourceGroupList = cache.GetOrAdd(resourceGroupListCacheKey, new List<AzureResourceGroup>()) ?? new List<AzureResourceGroup>();
            if (!resourceGroupList.Any())
            {
                resourceGroupList.Add(new AzureResourceGroup
                {
                    Name = "SampleResourceName",
                    TotalNumberOfResources = 3,
                    NumerOfVMs = 1,
                    LocationsInResources = new List<string>
                    {
                        "West Us"
                    },
                    TenantId = "232sf3-sse-2351fd3-0dfe",
                    SubscriptionId = "s3f-32fsf-4-4fdf-dfdf-3sff"
                });
                // Clear empties every entry of this tenant cache, including whatever GetOrAdd just
                // placed under the key, before the filled list is added.
                cache.Clear();
                cache.Add(resourceGroupListCacheKey, resourceGroupList, TimeSpan.FromSeconds(300));
            }
            
            return resourceGroupList;
        }

        [HttpPost]
        [CacheOutput(ServerTimeSpan = 300)]
        public async Task<List<AzureResourceOut>> GetAzureResources(string subscriptionId, ResourceFilter filter)
        {
            // Three fixed virtual machine entries; the output is cached for 300 seconds and
            // cleared by DeleteAzureResourceGroup and DeleteAzureResource.
            return new List<AzureResourceOut>
            {
                new AzureResourceOut
                {
                    Name = "NewVM",
                    ResourceType = AzureServiceType.VirtualMachine,
                    Location = "East US",
                    ControllingType = ControllingType.Selt,
                    Status = "Powered Off"
                },
                new AzureResourceOut
                {
                    Name = "NewVM1",
                    ResourceType = AzureServiceType.VirtualMachine,
                    Location = "East US",
                    ControllingType = ControllingType.Selt,
                    Status = "Powered Off"
                },
                new AzureResourceOut
                {
                    Name = "NewVM3",
                    ResourceType = AzureServiceType.VirtualMachine,
                    Location = "East US",
                    ControllingType = ControllingType.Selt,
                    Status = "Powered Off"
                }
            };
        }

        [HttpPost]
        public async Task<OperationResultOut> CreateAzureResourceGroup(string subscriptionId,
            CreateAzureResourceGroupInput input)
        {
            return await Task.FromResult(new OperationResultOut());
        }

        /// <summary>
        /// Clears the cached GetAzureResources output and completes with a default
        /// OperationResultOut.
        /// </summary>
        [HttpDelete]
        [InvalidateCacheOutput(nameof(GetAzureResources))]
        public async Task<OperationResultOut> DeleteAzureResourceGroup(string subscriptionId, int subscriptionConnectionId, long resourceGroupId, string azureResourceGroup)
        {
            return await Task.FromResult(new OperationResultOut());
        }

        [HttpPost]
        [InvalidateCacheOutput(nameof(GetAzureResources))]
        public async Task<OperationResultOut> DeleteAzureResource(string subscriptionId, AzureResourceOut resource)
        {
            return await Task.FromResult(new OperationResultOut());
        }


        [HttpPost]
        public async Task<OperationResultOut> CreateOrUpdateResources(string subscriptionId, AzureResourceIn resource)
        {
            return await Task.FromResult(new OperationResultOut());
        }
        #endregion

        [HttpGet]
        [CacheOutput(ServerTimeSpan = 30)]
        public List<VirtualNetworkOut> GetNetworks(string subscriptionId)
        {
            // Network reads are cached for only 30 seconds; the vCenter network write actions
            // below clear GetNetworks.
            return NetworksService.GetNetworks(subscriptionId);
        }

        [HttpGet]
        [CacheOutput(ServerTimeSpan = 30)]
        public VCenterVirtualNetworkOut GetVCenterVirtualNetwork(string subscriptionId, string resourceGroupName,
            string networkName)
        {
            return NetworksService.GetVCenterVirtualNetwork(subscriptionId, resourceGroupName, networkName);
        }

        [HttpPost]
        [CacheOutput(ServerTimeSpan = 30)]
        public VCenterVirtualNetworkOut GetVCenterVirtualNetwork(string subscriptionId,
            VCenterNetworkInput input)
        {
            // CreatedOrUpdatedBy is overwritten with the signed-in user's name, whatever the
            // client sent, before the service sees the input; every network action that takes an
            // input stamps it the same way.
            input.CreatedOrUpdatedBy = CurrentUserName;
            return NetworksService.GetVCenterVirtualNetwork(subscriptionId, input);
        }

        [HttpPost]
        [CacheOutput(ServerTimeSpan = 30)]
        public SpfVirtualNetworkOut GetSpfVirtualNetwork(string subscriptionId,
            SpfNetworkInput input)
        {
            input.CreatedOrUpdatedBy = CurrentUserName;
            return NetworksService.GetSpfVirtualNetwork(subscriptionId, input);
        }

        [HttpPost]
        [CacheOutput(ServerTimeSpan = 30)]
        public AzureVirtualNetworkOut GetAzureVirtualNetwork(string subscriptionId,
            AzureNetworkInput input)
        {
            input.CreatedOrUpdatedBy = CurrentUserName;
            return NetworksService.GetAzureVirtualNetwork(subscriptionId, input);
        }

        [HttpPost]
        [InvalidateCacheOutput(nameof(GetNetworks))]
        [InvalidateCacheOutput(nameof(GetConnectionNetworks))]
        public OperationResultOut CreateVCenterNetwork(string subscriptionId, VCenterNetworkInput input)
        {
            input.CreatedOrUpdatedBy = CurrentUserName;

            // The feature name comes from VConnectConstants.ProductFeatures indexed by
            // input.ConnectionType, so the connection type in the request decides which feature
            // license is checked.
            VConnectLicenseManager.CheckFeatureLicenseViolations(
                VConnectConstants.ProductFeatures[input.ConnectionType]);
            return NetworksService.CreateOrUpdateVMwareNetwork(subscriptionId, input);
        }

        [HttpPost]
        [InvalidateCacheOutput(nameof(GetNetworks))]
        [InvalidateCacheOutput(nameof(GetConnectionNetworks))]
        public void UpdateVCenterNetwork(string subscriptionId, VCenterNetworkInput input)
        {
            input.CreatedOrUpdatedBy = CurrentUserName;

            VConnectLicenseManager.CheckFeatureLicenseViolations(
                VConnectConstants.ProductFeatures[input.ConnectionType]);
            // Update calls the same create-or-update method as create but discards its
            // OperationResultOut.
            NetworksService.CreateOrUpdateVMwareNetwork(subscriptionId, input);
        }

        [HttpPost]
        [InvalidateCacheOutput(nameof(GetNetworks))]
        [InvalidateCacheOutput(nameof(GetConnectionNetworks))]
        public void DeleteVCenterNetwork(string subscriptionId, VCenterNetworkInput input)
        {
            input.CreatedOrUpdatedBy = CurrentUserName;

            VConnectLicenseManager.CheckFeatureLicenseViolations(
                VConnectConstants.ProductFeatures[input.ConnectionType]);
            // Deletion also passes the license check for the connection type's feature before the
            // service removes the network.
            NetworksService.DeleteVMWareNetwork(subscriptionId, input);
        }
        #endregion
    }
}
