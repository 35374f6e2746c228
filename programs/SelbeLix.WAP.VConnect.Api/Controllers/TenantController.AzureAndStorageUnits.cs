/*
 * Serves the tenant-facing Azure and dedup-storage actions of TenantController: cloning a gallery
 * ARM template into a new resource template, deleting and listing Azure resource groups, listing
 * and deleting storage units through the data-domain service, reading resource template deploy
 * options and listing Azure VM image versions. Most actions run the license and feature checks
 * first. For non-admin callers they then run CheckIfUserHasAccess against the connection and
 * tenant, and only after that resolve a subscription connection from the data context. Each action
 * opens its own data context and disposes it before returning, so calls share only controller
 * members such as IsAdmin and VMService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Common.Service;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Azure;
using SelbeLix.WAP.VConnect.DataContracts.DataContracts.Azure;
using SelbeLix.WAP.VConnect.DataContracts.DataDomain;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.Platforms.Azure;
using SelbeLix.WAP.VConnect.Platforms.DataDomain;
using SelbeLix.WAP.VConnect.Public.Contracts;
using Microsoft.Azure.Management.Compute;
using Microsoft.WindowsAzure.Storage.Table;
using m = SelbeLix.WAP.VConnect.ApiClient.DataContracts;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    /// <summary>
    /// Tenant Controller
    /// </summary>
    public sealed partial class TenantController : AdminTenantCommonController
    {
        #region resource templates

        /// <summary>
        /// Reads exactly one gallery entry whose PartitionKey equals input.TemplateId within the
        /// repository filter, downloads its JSON and saves it as a new group-scoped ARM resource
        /// template owned by the current user under subscriptionId. The parameter definition of the
        /// saved template is then refreshed by UpdateArmResourceTemplateParams and returned.
        /// </summary>
        public async Task<ResourceTemplateParamDef> DeployArmTemplateFromGallery(CloneRepoArmTemplateInput input, string subscriptionId)
        {
            using (VConnectDataContext dataContext = this.GetDataContext())
            {
                var tableRef = GetRepositoryTable(dataContext);

                string filterCondition = BuildRepositoryFilter(dataContext);
                string templateCondition = TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal,
                    input.TemplateId);
                // The template-id condition is combined with the repository filter using the
                // operator string from ResourceStringDecoder, giving one filter string for the
                // query below.
                filterCondition = TableQuery.CombineFilters(filterCondition, ResourceStringDecoder.GetString(690796190), templateCondition);

                var query = new TableQuery<StoredTemplateDetailsTableEntity>().Where(filterCondition);
                // Single throws when no entry or more than one entry matches, so an unknown or
                // duplicated TemplateId ends the request before anything is downloaded or saved.
                var four = tableRef.ExecuteQuery(query).Single();

                var userInfo = SelbeLix.Api.SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);

                var settingValue = GetRepositorySettingValue(dataContext);
                // The download URL is the stored content URL with the repository setting value
                // appended directly, with no separator inserted between them.
                var sourceSasUrl = $"{four.StoredTemplateContentDownloadUrl}{settingValue}";

                string json;
                using (var wc = new System.Net.WebClient())
                {
                    // A network or HTTP failure in DownloadString throws here, before any resource
                    // template row is added.
                    json = wc.DownloadString(sourceSasUrl);
                }

                var armTemplate = Template.LoadFromJson(json);
                // The parameter definition comes from the template's merged parameters, with null
                // as the first argument, and is serialized by ParamDefHelper.GetJson so it can be
                // stored next to the raw JSON.
                var paramDef = ApiClient.DataContracts.ParamDefHelper
                    .GetJson(GetArmTemplateMergedParameters(null, armTemplate));
                
                // store fresh downloaded template details
                var artr = dataContext.AddResourceTemplate(input.Name ?? four.TemplateName, json, ResourceTemplateType.ArmTemplate,
                    userInfo.UserId, paramDef, subscriptionId, scope: ResourceTemplateScopeType.Group);
                // When input.Name is null the gallery entry's TemplateName names the new template.
                // The row is saved before its parameter definition is built and updated, so a
                // failure in the later update leaves the template stored.
                await dataContext.SaveChangesAsync();

                ResourceTemplateParamDef ags = CommonVirtualMachineService.GetArmResourceTemplateParamDef(artr);
                // ags is passed with subscriptionId, the same open data context and IsAdmin, and
                // that same instance is what the method returns.
                await this.UpdateArmResourceTemplateParams(subscriptionId, ags, dataContext, this.IsAdmin);

                return ags;
            }
        }

        #endregion resource templates

        #region delete azure resource group

        // Deletes the given Azure resource group of the subscription connection.
        public async Task<m.OperationResultOut> DeleteAzureResourceGroup(string connectionId, long tenantId, int platformSpecifier, string resourceGroupName)
        {
            // The user name is taken before the license checks and is only used later as an
            // argument to DeleteResourceGroup.
            string userName = SelbeLix.Api.SelbeLixApi.GetCurrentUserName(HttpContext.Current);
            using (VConnectDataContext dataContext = this.GetDataContext())
            {
                // License violations and the feature check run before any access check or database
                // lookup.
                Api.License.VConnectLicenseManager.CheckLicenseViolations();
                Api.License.VConnectLicenseManager.CheckFeatureValidity(ResourceStringDecoder.GetString(690809081));

                ConnectedUserInfo userInfo = SelbeLix.Api.SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);
                // Admins skip the per-connection access check here, and they also pass the
                // resource group rule below unconditionally.
                if (!IsAdmin)
                    CheckIfUserHasAccess(dataContext, userInfo, connectionId, tenantId);
                
                SubscriptionConnectionInfo subscriptionConnection = dataContext.GetSubscriptionConnectionInfo(connectionId, platformSpecifier);
                // Single throws unless exactly one platform connection has the subscription
                // connection's ConnectionId.
                PlatformConnectionData platformConnection = dataContext.PlatformConnections.Single(p => p.ConnectionId == subscriptionConnection.ConnectionId);
                string defaultLocation = new AzureConnection(platformConnection).DefaultLocation;
                
                bool isCustomRg = IsAzureSubscriptionExclusiveToTenant(platformConnection, connectionId);
                // The default group name is connectionId, then a ResourceStringDecoder string,
                // then the connection's default location, and it is compared with
                // resourceGroupName ignoring case.
                var resourceGroupDb = connectionId + ResourceStringDecoder.GetString(690795599) + defaultLocation;
                // A non-admin passes when the subscription is exclusive to the tenant or the name
                // is the default group. Otherwise the name must appear in the comma-separated
                // allow list held in a custom property.
                if (!(isCustomRg || resourceGroupDb.Equals(resourceGroupName, StringComparison.OrdinalIgnoreCase) || IsAdmin))
                {
                    var allowedResourceGroups =
                        subscriptionConnection.GetCustomProperty(ResourceStringDecoder.GetString(690797316))
                            ?.Split(new[] {','},
                                StringSplitOptions.RemoveEmptyEntries);
                    // A missing custom property yields a null array, and "!= true" treats that
                    // like a name not in the list, so the request is refused. Empty entries are
                    // dropped, so "rg1,,RG2" allows rg1 and rg2 in any case.
                    if (allowedResourceGroups?.Contains(resourceGroupName, StringComparer.OrdinalIgnoreCase) != true)
                    {
                        throw new InvalidOperationException(
                            $"You do not have required permissions on the resource group '{resourceGroupName}'.");
                    }
                }

                // isCustomRg is forwarded so the provider knows whether the subscription is
                // exclusive to the tenant.
                var result = await this.GetOrCreateConnectionProvider(platformConnection).DeleteResourceGroup(connectionId, resourceGroupName, userName, isCustomRg);

                // ResultMessage fills both ErrorDetails and ErrorMessage whether or not the delete
                // succeeded, so only IsSuccess tells the outcomes apart.
                var retVal=new m.OperationResultOut
                {
                    Command = "DeleteAzureResourceGroup",
                    ErrorDetails = result.ResultMessage,
                    ErrorMessage = result.ResultMessage,
                    IsSuccess = result.IsCompletedSuccessfully
                };
                return retVal;
            }
        }

        #endregion delete azure resource group

        #region azure resource group

        // Returns the resource groups of the Azure subscription connections of the given connection, without duplicate names.
        [System.Web.Http.HttpPost]
        [WebAPI.OutputCache.CacheOutput(ServerTimeSpan = 300)]
        public async Task<List<AzureResourceGroup>> GetAzureResourceGroups(string connectionId, long subscriptionId, int platformSpecifier)
        {
            // The CacheOutput attribute caches the result on the server for 300 seconds, so
            // repeated calls within that window can be answered without running this body or its
            // access check.
            var retVal=new List<AzureResourceGroup>();
            Api.License.VConnectLicenseManager.CheckLicenseViolations();
            Api.License.VConnectLicenseManager.CheckFeatureValidity(ResourceStringDecoder.GetString(690809081));

            ConnectedUserInfo userInfo = SelbeLix.Api.SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);
            using (VConnectDataContext dataContext=this.GetDataContext())
            {
                if (!IsAdmin)
                    CheckIfUserHasAccess(dataContext, userInfo, connectionId, subscriptionId);

                // A platformSpecifier of 0 loads the groups of every Azure subscription connection
                // of connectionId in turn, each awaited before the next. Any other value loads
                // only the one matching subscription connection.
                if (platformSpecifier == 0)
                {
                    var subscriptionConnections = dataContext.GetSubscriptionConnectionInfos(connectionId, ConnectionTypeEnum.Azure);
                    foreach (var subcription in subscriptionConnections)
                    {
                        var groups = await this.LoadAzureResourceGroups(connectionId, userInfo, dataContext, subcription, subscriptionId);
                        retVal.AddRange(groups);
                    }
                }
                else
                {
                    var subscriptionConnection = dataContext.GetSubscriptionConnectionInfo(connectionId, platformSpecifier);
                    var groups = await this.LoadAzureResourceGroups(connectionId, userInfo, dataContext, subscriptionConnection, subscriptionId);
                    retVal.AddRange(groups);
                }
            }

            // Duplicates are removed by exact, case-sensitive Name, keeping the first occurrence
            // in load order. For example, rg-a from two subscriptions gives one entry, while rg-a
            // and RG-A both remain.
            return retVal.GroupBy(o => o.Name).Select(o => o.FirstOrDefault()).ToList();
        }

        #endregion azure resource group

        #region Dedup Storage Unit

        /// <summary>
        /// Lists storage units from the data-domain service of the subscription connection chosen
        /// by subscriptionId and platformSpecifier, after the tenant access check for non-admins.
        /// </summary>
        public async Task<List<StorageUnit>> ListDedupStorageUnits(string subscriptionId, long tenantId, int platformSpecifier)
        {
            using (VConnectDataContext dataContext = this.GetDataContext())
            {
                if (!IsAdmin)
                {
                    CheckIfUserHasAccess(dataContext, SelbeLix.Api.SelbeLixApi.GetCurrentUserInfo(HttpContext.Current), subscriptionId, tenantId);
                }

                // The cast throws InvalidCastException when the stored connection is not a
                // DataDomainConnection. The listing below runs through Task.Run, and the data
                // context stays open until that await completes.
                var dataDomainConnectionInfo = (DataDomainConnection)dataContext.GetSubscriptionConnectionInfo(subscriptionId, platformSpecifier);

                // ReSharper disable once HeapView.CanAvoidClosure
                var storageUnits = await Task.Run(() => this.GetDataDomainService(dataContext, dataDomainConnectionInfo).ListDdBoostStorageUnits(dataContext));

                return storageUnits;
            }
        }

        /// <summary>
        /// Deletes dedup storage unit.
        /// </summary>
        /// <param name="subscriptionId">Data Domain subscription id.</param>
        /// <param name="tenantId">TenantId to which Data Domain id is mapped.</param>
        /// <param name="storageUnitName">Name of the data domain storage unit.</param>
        /// <param name="platformSpecifier">The platform specifier of the subscription connection.</param>
        /// <returns>Returns a string if storage unit deletion was successful.</returns>
        public async Task<string> DeleteDdBoostStorageUnit(string subscriptionId, long tenantId, string storageUnitName, int platformSpecifier)
        {
            // Same access check and connection resolution as ListDedupStorageUnits, but it deletes
            // the named storage unit instead of listing.
            using (VConnectDataContext dataContext = this.GetDataContext())
            {
                if (!IsAdmin)
                {
                    CheckIfUserHasAccess(dataContext, SelbeLix.Api.SelbeLixApi.GetCurrentUserInfo(HttpContext.Current), subscriptionId, tenantId);
                }

                var dataDomainConnectionInfo = (DataDomainConnection)dataContext.GetSubscriptionConnectionInfo(subscriptionId, platformSpecifier);

                // The string from the service's DeleteDdBoostStorageUnit is returned unchanged.
                string result = await Task.Run(() => this.GetDataDomainService(dataContext, dataDomainConnectionInfo).DeleteDdBoostStorageUnit(storageUnitName));
                return result;
            }
        }

        #endregion Dedup Storage Unit

        #region Execute Resource Template Methods

        /// <summary>
        /// The get resource template deploy options.
        /// </summary>
        /// <param name="connectionId">
        /// The connection id.
        /// </param>
        /// <param name="tenantId">
        /// The tenant id.
        /// </param>
        /// <returns>
        /// The <see cref="ResourceTemplateDeployOptions"/>.
        /// </returns>
        [System.Web.Http.HttpGet]
        [SelbeLix.Api.CallLog]
        public async Task<ResourceTemplateDeployOptions> GetResourceTemplateDeployOptions(
            string connectionId,
            long? tenantId)
        {

            // The call log is tagged with connectionId and an empty method name before any check,
            // so a failure below is still logged against this subscription.
            this.UpdateCallLogSubscriptionAndMethodProperties(connectionId, "");

            try
            {
                Api.License.VConnectLicenseManager.CheckLicenseViolations();
                Api.License.VConnectLicenseManager.CheckFeatureValidity(ResourceStringDecoder.GetString(690809081));
                // A null tenantId is passed to VMService unchanged.
                ResourceTemplateDeployOptions rtdo = this.VMService.GetResourceTemplateDeployOptions(connectionId, tenantId);
                // Only ARM templates get their parameters refreshed. Each one uses its own data
                // context, disposed after its update, and the updates are awaited one at a time.
                foreach (ResourceTemplateParamDef rtpds in rtdo.ResourceTemplates)
                {
                    if (rtpds.TemplateType == ResourceTemplateType.ArmTemplate)
                    {
                        using (var db = this.GetDataContext())
                        {
                            await this.UpdateArmResourceTemplateParams(connectionId, rtpds, db, IsAdmin);
                        }
                    }
                }

                return rtdo;
            }
            catch (Exception ex)
            {
                // The message is written to the call log, and "throw;" then rethrows the original
                // exception with its stack trace intact.
                this.UpdateCallLogMessageStatus($"Error: {ex.Message}");
                throw;
            }
        }
        #endregion

        #region GetAzureVmImages

        /// <summary>
        /// Lists the image versions that Azure offers for one publisher, offer and SKU in regionId,
        /// using a compute client built from the subscription connection.
        /// </summary>
        public async Task<List<AzureVmImageResource>> GetAzureVmImages(string connectionId, int platformSpecifier, 
            string regionId, string publisher, string offer, string sku)
        {
            Api.License.VConnectLicenseManager.CheckLicenseViolations();
            Api.License.VConnectLicenseManager.CheckFeatureValidity(ResourceStringDecoder.GetString(690809081));
            var list = new List<AzureVmImageResource>();
            using (var db = this.GetDataContext())
            {
                var subscriptionConnection = db.GetSubscriptionConnectionInfo(connectionId, platformSpecifier);
                var computeManagementClient =
                    await this.GetComputeManagementClient(subscriptionConnection);
                var images = computeManagementClient.VirtualMachineImages.List(regionId, publisher, offer, sku);

                // Each image's Name becomes ImageVersion, while Offer, Publisher and Sku are
                // copied from the arguments, so all entries share those three values. An empty
                // listing gives an empty list.
                list.AddRange(images.Select(image => new AzureVmImageResource()
                {
                    Offer = offer,
                    Publisher = publisher,
                    Sku = sku,
                    ImageVersion = image.Name
                }));
            
                return list;
            }
        }

        #endregion GetAzureVmImages
    }
}
