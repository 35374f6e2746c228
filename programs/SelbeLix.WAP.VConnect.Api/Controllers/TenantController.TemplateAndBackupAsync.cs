/*
 * Tenant-scoped operations on resource templates, Azure resource groups, VM restore points and
 * vCenter VM disks, mostly handed on to services and the data context. Template clone and delete
 * first record the subscription and method name in the call log, then run the license checks, then
 * write a success or failure status to the same call log. Cloning copies a template in one of two
 * ways, chosen by its type. Resource group lookup picks an admin-wide or tenant-wide query from
 * the id and the caller's role.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using SelbeLix.Api;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.DataContracts.DataContracts.Azure;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using SelbeLix.WAP.VConnect.Platforms.Azure;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public sealed partial class TenantController : AdminTenantCommonController
    {
        /// <summary>
        /// Copies a tenant template under a new name, using the input JSON when given and otherwise
        /// the stored JSON.
        /// </summary>
        public async Task CloneResourceTemplateAsync(ResourceTemplateCloneInput input, string id)
        {
            // Logged before the license checks, so the call log names this method even when a
            // check throws; those checks sit outside the try, so the catch below does not record
            // their failures.
            this.UpdateCallLogSubscriptionAndMethodProperties(id, "CloneResourceTemplateAsync");
            VConnectLicenseManager.CheckLicenseViolations();
            VConnectLicenseManager.CheckFeatureValidity(SelbeLix.WAP.VConnectServices.Protection.LicenseFeatures.CreateResourceTemplate);
            try
            {
                using (var ctx = GetDataContext())
                { 
                    // The template is found only when it belongs to this tenant, meaning Tenant
                    // scope with ScopeId equal to id. A template with the same id in any other
                    // scope gives null and ends in InvalidOperationException.
                    var templateDetail = ctx.ResourceTemplates.FirstOrDefault(r => r.Id == input.ResourceTemplateId && r.Scope == ResourceTemplateScopeType.Tenant && r.ScopeId == id);
                    
                    if (templateDetail != null)
                    {
                        // VM templates are copied by re-importing a renamed manifest, which goes
                        // through the same import path as a fresh template.
                        if (templateDetail.TemplateType == ResourceTemplateType.VConnectVmTemplate)
                        {
                            // The method property is tagged with the branch taken, here ":User",
                            // and ":Custom" in the user-defined branch.
                            this.UpdateCallLogSubscriptionAndMethodProperties(id, "CloneResourceTemplateAsync:User");
                            // Non-empty input JSON wins over the stored template JSON.
                            if (!string.IsNullOrEmpty(input.ResourceTemplateJson))
                            {
                                // The JSON is read as a V1 manifest so that only its Name changes
                                // before it is serialized again.
                                var cloningTemplate = CustomJsonSerializer.DeserializeJson<ResourceTemplateManifestV1>(input.ResourceTemplateJson);
                                
                                // Update it's template name before creating it.
                                cloningTemplate.Name = input.Name;

                                var createParams = new ResourceTemplateImportData()
                                {
                                    TemplateJson = ResourceTemplatesService.GetResourceTemplateJson(cloningTemplate),
                                };

                                // Import the cloned template
                                await this.ImportResourceTemplate(id, createParams);
                            }
                            else
                            {
                                // Clone the inherited template
                                var cloningTemplate = CustomJsonSerializer.DeserializeJson<ResourceTemplateManifestV1>(templateDetail.ResourceTemplateJson);
                                
                                // Update it's template name before creating it.
                                cloningTemplate.Name = input.Name;

                                // Same import as above, built from the stored JSON instead of the
                                // input.
                                var createParams = new ResourceTemplateImportData()
                                {
                                    TemplateJson = ResourceTemplatesService.GetResourceTemplateJson(cloningTemplate),
                                };

                                await this.ImportResourceTemplate(id, createParams);
                            }
                        }
                        else if(templateDetail.TemplateType == ResourceTemplateType.UserDefined)
                        {
                            this.UpdateCallLogSubscriptionAndMethodProperties(id, "CloneResourceTemplateAsync:Custom");

                            // The current user's id is saved as the owner of the new user-defined
                            // template.
                            var loggedInUser = SelbeLixApi.GetCurrentUserInfo(System.Web.HttpContext.Current);

                            // The copy takes the requested name; the JSON comes from the input,
                            // falling back to the stored JSON when the input is empty.
                            ctx.AddResourceTemplate(input.Name, string.IsNullOrEmpty(input.ResourceTemplateJson) ? templateDetail.ResourceTemplateJson : input.ResourceTemplateJson, ResourceTemplateType.UserDefined, loggedInUser.UserId, templateDetail.TemplateParametersJson, id, ResourceTemplateScopeType.Tenant);
                            // Until this save, the new template exists only in the context, and
                            // disposing it without saving would discard it.
                            await ctx.SaveChangesAsync();
                        }
                        else
                            throw new NotSupportedException(string.Format(AdminResources.RsTemplate_NotSupported, templateDetail.TemplateType));
                    }
                    else
                    throw new InvalidOperationException(string.Format(AdminResources.RsTemplate_Missing, input.ResourceTemplateId));
                }
                // Written only after the using block has ended, so the success status follows a
                // completed clone.
                UpdateCallLogMessageStatus(AdminResources.RsTemplate_Cloned);
            }
            catch (Exception ex)
            {
                // Every failure, including a missing or unsupported template, is recorded in the
                // call log and then passed on to the caller.
                UpdateCallLogMessageStatus(string.Format("Cloning the resource template failed: {0}", ex.Message));
                throw;
            }
        }
        /// <summary>
        /// Removes a tenant's template by id and records the outcome in the call log.
        /// </summary>
        public async Task DeleteResourceTemplateAsync(string id, ResourceTemplateRef input)
        {
            try
            {
                this.UpdateCallLogSubscriptionAndMethodProperties(id, "DeleteResourceTemplateAsync");
                VConnectLicenseManager.CheckLicenseViolations();
                // The delete path checks the same license feature as creation,
                // CreateResourceTemplate.
                VConnectLicenseManager.CheckFeatureValidity(SelbeLix.WAP.VConnectServices.Protection.LicenseFeatures.CreateResourceTemplate);
                // Unlike the clone path, the license checks here sit inside the try, so their
                // failures also reach the catch and the call log.
                using (var ctx = GetDataContext())
                {
                    // The tenant id and the template id are both passed, so the data context can
                    // limit the delete to this tenant.
                    ctx.DeleteResourceTemplate(id, input.ResourceTemplateId);
                    await ctx.SaveChangesAsync();
                }
                UpdateCallLogMessageStatus(AdminResources.RsTemplate_Deleted);
            }
            catch (Exception ex)
            {
                // The failure text carries the exception message to the call log, and the catch
                // block ends there.
                UpdateCallLogMessageStatus(string.Format("Deleting the resource template failed: {0}", ex.Message));
            }
        }
        /// <summary>
        /// Returns Azure resource groups through the provider for the connection's stored platform
        /// connection, optionally filtered by name.
        /// </summary>
        public async Task<List<AzureResourceGroup>> GetResourceGroupsAsync(ISubscriptionConnectionsData connection, VConnectDataContext dataContext, long id, string resourceGroupName = null)
        {
            var connectionData = dataContext.PlatformConnections.FirstOrDefault(platform => platform.ConnectionId == connection.ConnectionId);
            // The provider must be an AzureConnectionProvider; any other type makes the casts
            // below throw InvalidCastException.
            var connectionProvider = GetOrCreateConnectionProvider(connectionData);

            // Only an admin calling with id 0 gets the full list. For example, an admin with id 0
            // uses GetResourceGroups, while id 5 or a non-admin with id 0 uses
            // GetTenantResourceGroups.
            if (id == 0 && IsAdmin)
                return await ((AzureConnectionProvider)connectionProvider).GetResourceGroups(resourceGroupName);
            return await ((AzureConnectionProvider)connectionProvider).GetTenantResourceGroups(resourceGroupName);
        }

        public async Task<List<BackupRestorePointOut>> GetRestorePointsForVmAsync(string id, int vmId)
        {
            // Only the license-violation check applies here; the restore-point listing itself is
            // done by RestorePointsService.
            VConnectLicenseManager.CheckLicenseViolations();

            return await RestorePointsService.GetRestorePoints(id, vmId);
        }

        public async Task<LongRunningJobInfo> RestoreVMAsync(string id, BackupRestorePointIn input)
        {
            VConnectLicenseManager.CheckLicenseViolations();

            // The current user name goes with the restore request, and the service returns a
            // long-running job handle rather than waiting for the restore.
            return await RestorePointsService.RestoreVM(id, input, CurrentUserName);
        }

        public async Task<OperationResultOut> VCenterVMDiskOperationAsync(string tenantId, VCenterVMDiskOperationInput input)
        {
            // Passes the tenant id and disk operation input straight to VirtualMachineDisksService
            // and returns its result.
            return await VirtualMachineDisksService.VCenterVMDiskOperation(tenantId, input);
        }

    }

}
