/*
 * Tenant-facing Web API actions for resource templates, VM operations, snapshots and backup
 * schedules. Most actions forward straight to a base-class override, an internal helper or a
 * service, sometimes after a license check, so the logic here lies mainly in the attributes and
 * the template listing. Read actions carry server-side output-cache attributes with lifetimes in
 * seconds. Write actions invalidate named caches ("GetResourceTemplates", "VirtualMachines",
 * "VirtualMachine", "GetVirtualMachines", "GetSnapshots", "GetBackupSchedules") so later reads are
 * not answered from stale entries. GetAllResourceTemplatesForTenant builds its list from the
 * tenant's own templates plus global templates, which enter either by scope or through IDs stored
 * as JSON in the subscription's connection custom properties.
 */
using SelbeLix.Api;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Snapshots;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using Microsoft.WindowsAzure.Management.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using OutputCache = WebAPI.OutputCache;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public sealed partial class TenantController : AdminTenantCommonController
    {
        #region Resource Templates
        /// <summary>
        /// Returns null in two cases: when the database setting fails validation, and when anything
        /// inside the try throws. In the second case the exception message is written to the call
        /// log and is not passed on to the caller.
        /// </summary>
        [HttpGet]
        [CallLog]
        public ResourceTemplateInfo GetResourceTemplateById(string subscriptionId, long resourceTemplateId)
        {
            UpdateCallLogMessageStatus("GetResourceTemplateById: [resourceTemplateId:{0}]".FormatInvariantCulture(resourceTemplateId));

            try
            {
                if (!RepositoryFactory.ValidateDbSetting())
                {
                    return null;
                }

                using (var dataContext = GetDataContext())
                {
                    // The lookup runs only over GetAllTenantResourceTemplates(subscriptionId), so
                    // an ID outside that set yields no match. The FirstOrDefault result is wrapped
                    // in ResourceTemplateInfo even when nothing matched, and any exception from
                    // that constructor is caught below.
                    return new ResourceTemplateInfo(dataContext.GetAllTenantResourceTemplates(subscriptionId).AsQueryable().FirstOrDefault(rt => rt.Id == resourceTemplateId));
                }
            }
            catch (System.Exception ex)
            {
                UpdateCallLogMessageStatus("Invalid resource template id [message={0}]".FormatInvariantCulture(ex.Message));
            }

            return null;
        }
        /// <summary>
        /// Builds the tenant's template list in a fixed order: tenant-only templates first, then
        /// qualifying global templates in the order GetGlobalResourceTemplates returns them.
        /// Returns null instead of an empty list when the database setting fails validation.
        /// </summary>
        [HttpGet]
        public List<ResourceTemplateInfo> GetAllResourceTemplatesForTenant(string subscriptionId)
        {
            if (!RepositoryFactory.ValidateDbSetting())
            {
                return null;
            }

            using (VConnectDataContext dbContext = this.GetDataContext())
            {
                List<ResourceTemplateInfo> result = new List<ResourceTemplateInfo>();

                // All tenant specific templates
                foreach (var template in dbContext.GetTenantOnlyResourceTemplates(subscriptionId).ToList())
                {
                    result.Add(new ResourceTemplateInfo(template));
                }

                // All global templates
                List<ResourceTemplateData> allGlobalTemplates = dbContext.GetGlobalResourceTemplates().ToList();

                // Each connection info can carry a ResourceTemplates custom property holding a
                // JSON list of ResourceTemplateBasicInfo. Only the ResourceTemplateId of each
                // entry is used below.
                var allSubscriptionConnectionInfos = GetSubscriptionConnectionInfos(subscriptionId);

                // Templates already shared with the tenant
                var globalSharedTemplets = new List<ResourceTemplateBasicInfo>();
                // Stays empty when no connection has the property. In that case only Tenant-scoped
                // global templates are added below.
                var globalSharedTempletids = new List<long>();

                foreach (var item in allSubscriptionConnectionInfos)
                {
                    // Connections whose property is null or empty add nothing and are skipped.
                    var sharedGlobalTemplatesData = item.GetCustomProperty(VConnectConstants.CustomProperties.ResourceTemplates);
                    if (!string.IsNullOrEmpty(sharedGlobalTemplatesData))
                    {
                        // Lists from all connections accumulate in globalSharedTemplets, and the
                        // distinct ID list is rebuilt from the whole accumulation after each one.
                        // After the loop it therefore holds every ID from every connection.
                        // Example: connections listing [3, 7] and [7, 9] end with IDs 3, 7 and 9.
                        globalSharedTemplets.AddRange(JsonConvert.DeserializeObject<List<ResourceTemplateBasicInfo>>(sharedGlobalTemplatesData));

                        //get all Ids
                        globalSharedTempletids = globalSharedTemplets.Select(x => x.ResourceTemplateId).Distinct().ToList();
                    }
                }

                foreach (var tenantVisibleGlobalTemplate in allGlobalTemplates)
                {
                    // Global templates with Tenant scope are added with no check against the
                    // shared IDs or against templates already in the result.
                    if (tenantVisibleGlobalTemplate.Scope == ResourceTemplateScopeType.Tenant)
                    {
                        result.Add(new ResourceTemplateInfo(tenantVisibleGlobalTemplate)); //add tenant rsc templates
                    }
                    else if (globalSharedTempletids.Contains(tenantVisibleGlobalTemplate.Id) &&
                                               !result.Any(r => r.Id == tenantVisibleGlobalTemplate.Id))
                    {
                        // Other global templates are added only when a connection lists their ID
                        // and the result does not already hold that ID. With the Distinct above, a
                        // template shared by several connections therefore appears once.
                        result.Add(new ResourceTemplateInfo(tenantVisibleGlobalTemplate));
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Imports/Creates the resource template.
        /// </summary>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="input">The input.</param>
        [CallLog]
        [HttpPost]
        [OutputCache.InvalidateCacheOutput("GetResourceTemplates")]
        public async Task ImportResourceTemplate(string subscriptionId, ResourceTemplateImportData input)
        {
            // The action is only a routed, logged and cache-invalidating entry point; all import
            // work is in ImportResourceTemplateInternal.
            await ImportResourceTemplateInternal(subscriptionId, input);
        }

        /// <summary>
        /// Deletes the resource template.
        /// </summary>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="resourceTemplateRef">The resource template ref.</param>
        [CallLog]
        [HttpPost]
        [OutputCache.InvalidateCacheOutput("GetResourceTemplates")]
        public async Task DeleteResourceTemplate(string subscriptionId,
                                                 ResourceTemplateRef resourceTemplateRef)
        {
            // Delegates to DeleteResourceTemplateAsync. The attribute clears the
            // "GetResourceTemplates" cache so a later listing does not return the deleted template
            // from cache.
            await DeleteResourceTemplateAsync(subscriptionId, resourceTemplateRef);
        }

        /// <summary>
        /// Clones the resource template.
        /// </summary>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="input">Inout to clone a resource template which has Name and Description.</param>
        [CallLog]
        [HttpPost]
        [OutputCache.InvalidateCacheOutput("GetResourceTemplates")]
        public async Task CloneResourceTemplate(string subscriptionId,
                                          ResourceTemplateCloneInput input)
        {
            // The argument order is swapped here: the helper takes the input first and the
            // subscription ID second.
            await CloneResourceTemplateAsync(input, subscriptionId);
        }

        /// <summary>
        /// Edits the resource template.
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="input">The input.</param>
        [CallLog]
        [HttpPost]
        [OutputCache.InvalidateCacheOutput("GetResourceTemplates")]
        public async Task EditResourceTemplate(string subscriptionId,
                                         ResourceTemplateEditInput input)
        {
            // Delegates to EditResourceTemplateInternal and invalidates the same
            // "GetResourceTemplates" cache as import, delete and clone.
            await EditResourceTemplateInternal(subscriptionId, input);
        }

        /// <summary>
        /// Exports the resource template.
        /// </summary>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="resourceTemplateId">The resource template id.</param>
        [HttpGet]
        public ResourceTemplateExportData ExportResourceTemplate(string subscriptionId,
                                                                 long resourceTemplateId)
        {
            using (var dbContext = GetDataContext())
            {
                // Matches only a template whose Scope is Tenant and whose ScopeId equals the
                // caller's subscription ID. Templates of any other scope, and those of other
                // subscriptions, give a null result.
                var resourceTemplate = dbContext.ResourceTemplates.FirstOrDefault(
                    e => e.Id == resourceTemplateId &&
                         e.Scope == ResourceTemplateScopeType.Tenant &&
                         e.ScopeId == subscriptionId);

                if (resourceTemplate != null)
                {
                    // Only the stored template JSON is exported; the name and other columns are
                    // left out.
                    return new ResourceTemplateExportData() { TemplateJson = resourceTemplate.ResourceTemplateJson };
                }
            }

            return null;
        }

        /// <summary>
        /// The ActionName attribute routes this action as "GetResourceTemplateParams". The
        /// subscription ID is not used, and the work is done by the single-argument overload.
        /// </summary>
        [HttpPost]
        [ActionName("GetResourceTemplateParams")]
        public ParamDef GetResourceTemplateParams(string subscriptionId, ResourceTemplateParamsInput input)
        {
            return GetResourceTemplateParams(input);
        }
        #endregion

        #region VM Operations
 
        /// <summary>
        /// These VM overrides call the base implementation unchanged. What they add is a 600-second
        /// server-side output cache, so repeated identical requests within that window can be
        /// answered from the cache.
        /// </summary>
        [HttpPost]
        [OutputCache.CacheOutput(ServerTimeSpan = 600)]
        public override string DownloadRDP(string subscriptionId, DownloadRDPInput input)
        {
            return base.DownloadRDP(subscriptionId, input);
        }

        [HttpPost]
        [OutputCache.CacheOutput(ServerTimeSpan = 600)]
        public override string GetAwsWindowsVMPassword(string subscriptionId, AwsVMOperationInput input)
        {
            return base.GetAwsWindowsVMPassword(subscriptionId, input);
        }

        [HttpPost]
        [OutputCache.CacheOutput(ServerTimeSpan = 600)]
        public override string DownloadAwsKeyPair(string subscriptionId, AwsVMOperationInput input)
        {
            return base.DownloadAwsKeyPair(subscriptionId, input);
        }

        [HttpPost]
        [OutputCache.CacheOutput(ServerTimeSpan = 600)]
        public override string DownloadConsoleConnect(string subscriptionId, VMOperationInput input)
        {
            return base.DownloadConsoleConnect(subscriptionId, input);
        }

        /// <summary>
        /// The subscription ID is not passed on; only the command ID and the literal true go to
        /// VMService.
        /// </summary>
        [HttpGet]
        public ParamDef GetVMCustomCommandParameters(string subscriptionId, int commandId)
        {
            return this.VMService.GetVMCustomCommandParameters(commandId, true);
        }

        /// <summary>
        /// Runs the base implementation and clears the "VirtualMachines" cache so VM listings are
        /// rebuilt after the command.
        /// </summary>
        [HttpPost]
        [OutputCache.InvalidateCacheOutput("VirtualMachines")]
        public override CustomCommandResultOut ExecuteVMCustomCommand(string subscriptionId, VMCustomCommandInput input)
        {
            return base.ExecuteVMCustomCommand(subscriptionId, input);
        }

        [HttpPost]
        [System.Web.Mvc.OutputCache(Duration = 0)]
        public byte[] GetScreenShot(string subscriptionId, ScreenshotInput input)
        {
            return this.VMService.GetScreenShot(subscriptionId, input);
        }


        /// <summary>
        /// A power operation clears both the single-VM cache and the "GetVirtualMachines" cache.
        /// </summary>
        [HttpPost]
        [OutputCache.InvalidateCacheOutput("VirtualMachine")]
        [OutputCache.InvalidateCacheOutput("GetVirtualMachines")]
        public override async Task<VMOperationResultOut> VMPowerOperation(string subscriptionId, VMOperationInput vmOperationInput)
        {
            return await base.VMPowerOperation(subscriptionId, vmOperationInput);
        }

        /// <summary>
        /// The three disk-operation actions below clear both "VirtualMachines" and
        /// "VirtualMachine". The order of the attributes varies between them, but each applies
        /// both.
        /// </summary>
        [HttpPost]
        [OutputCache.InvalidateCacheOutput("VirtualMachines")]
        [OutputCache.InvalidateCacheOutput("VirtualMachine")]
        public async Task<OperationResultOut> VCenterVMDiskOperation(string subscriptionId, VCenterVMDiskOperationInput input)
        {
            return await this.VCenterVMDiskOperationAsync(subscriptionId, input);
        }

        [OutputCache.InvalidateCacheOutput("VirtualMachines")]
        [OutputCache.InvalidateCacheOutput("VirtualMachine")]
        [HttpPost]
        public async Task<OperationResultOut> AzureVMDiskOperation(string subscriptionId, AzureVMDiskOperationInput input)
        {
            // Unlike the SPF variant below, the Azure disk operation does not pass CurrentUserName
            // to the service.
            return await VirtualMachineDisksService.AzureVMDiskOperation(subscriptionId, input);
        }

        [OutputCache.InvalidateCacheOutput("VirtualMachine")]
        [HttpPost]
        [OutputCache.InvalidateCacheOutput("VirtualMachines")]
        public async Task<OperationResultOut> SpfVMDiskOperation(string subscriptionId, SpfVMDiskOperationInput input)
        {
            return await VirtualMachineDisksService.SpfVMDiskOperation(subscriptionId, input, CurrentUserName);
        }

        #endregion

        #region Snapshots
        /// <summary>
        /// Results are cached for 30 seconds. Only VMConfigDataId is taken from the input, and no
        /// license check runs on this read.
        /// </summary>
        [HttpPost]
        [OutputCache.CacheOutput(ServerTimeSpan = 30)]
        public List<SnapshotInfo> GetSnapshots(string subscriptionId, SnapshotInput input)
        {
            return this.SnapshotsService.GetSnapshots(subscriptionId, input.VMConfigDataId);
        }

        [HttpPost]
        [OutputCache.InvalidateCacheOutput("GetSnapshots")]
        public VMOperationResultOut CreateSnapshot(string subscriptionId, SnapshotInput input)
        {
            // The Snapshots feature license is checked before the service call, so a violation
            // stops the operation before any snapshot work starts. The same check guards revert,
            // remove and remove-all, and each of them clears the "GetSnapshots" cache.
            VConnectLicenseManager.CheckFeatureLicenseViolations(VConnectLicenseManager.Features.Names.Snapshots);
            return this.SnapshotsService.CreateSnapshot(subscriptionId, input);
        }

        [HttpPost]
        [OutputCache.InvalidateCacheOutput("GetSnapshots")]
        public LongRunningJobInfo RevertToSnapshot(string subscriptionId, SnapshotInput input)
        {
            VConnectLicenseManager.CheckFeatureLicenseViolations(VConnectLicenseManager.Features.Names.Snapshots);
            return this.SnapshotsService.RevertToSnapshot(subscriptionId, input);
        }

        [HttpPost]
        [OutputCache.InvalidateCacheOutput("GetSnapshots")]
        public LongRunningJobInfo RemoveSnapshot(string subscriptionId, SnapshotInput input)
        {
            VConnectLicenseManager.CheckFeatureLicenseViolations(VConnectLicenseManager.Features.Names.Snapshots);
            return this.SnapshotsService.RemoveSnapshot(subscriptionId, input);
        }

        [HttpPost]
        [OutputCache.InvalidateCacheOutput("GetSnapshots")]
        public LongRunningJobInfo RemoveAllSnapshots(string subscriptionId, VMOperationInput input)
        {
            VConnectLicenseManager.CheckFeatureLicenseViolations(VConnectLicenseManager.Features.Names.Snapshots);
            // Takes a VMOperationInput rather than a SnapshotInput, since it acts on all of a VM's
            // snapshots.
            return this.SnapshotsService.RemoveAllSnapshots(subscriptionId, input);
        }
        #endregion

        [HttpPost]
        [OutputCache.CacheOutput(ServerTimeSpan = 300)]
        public List<BackupScheduleOut> GetBackupSchedules(string subscriptionId, BackupScheduleIn input)
        {
            // In demo mode an empty list is returned before the license check runs. The 300-second
            // cache can then hold that empty result like any other.
            if (Utils.IsDemoMode)
            {
                return new List<BackupScheduleOut>();
            }

            VConnectLicenseManager.CheckLicenseViolations();

            // Only the connection ID and the connection type are taken from the input.
            return BackupSchedulesService.GetBackupSchedules(subscriptionId, input.BackupConnectionId, input.BackupConnectionType);
        }

        [HttpGet]
        public List<BackupConnectionBasicInfo> GetBackupConnections(string subscriptionId)
        {
            // As with schedules, demo mode returns an empty list before any license check.
            if (Utils.IsDemoMode)
            {
                return new List<BackupConnectionBasicInfo>();
            }

            VConnectLicenseManager.CheckLicenseViolations();

            return BackupSchedulesService.GetBackupConnections(subscriptionId);
        }

        [HttpPost]
        [OutputCache.InvalidateCacheOutput("GetBackupSchedules")]
        public async Task<LongRunningJobInfo> CreateBackupSchedule(string subscriptionId, CreateBackupScheduleIn input)
        {
            VConnectLicenseManager.CheckLicenseViolations();

            // The current user name is passed to the service along with the input. The attribute
            // clears the "GetBackupSchedules" cache so the new schedule appears in later reads.
            return await BackupSchedulesService.Create(subscriptionId, input, CurrentUserName);
        }

        [HttpPost]
        [OutputCache.InvalidateCacheOutput("GetBackupSchedules")]
        public LongRunningJobInfo UpdateBackupSchedule(string subscriptionId, UpdateBackupScheduleIn input)
        {
            // The connection-type feature check runs before the general license check, so either
            // failure stops the update before the service is called.
            CheckConnectionTypeFeature(input.BackupConnectionType);
            VConnectLicenseManager.CheckLicenseViolations();

            return BackupSchedulesService.Update(subscriptionId, input, CurrentUserName);
        }

        [HttpPost]
        [OutputCache.InvalidateCacheOutput("GetBackupSchedules")]
        public OperationResultOut DeleteBackupSchedule(string subscriptionId, BackupScheduleIn input)
        {
            VConnectLicenseManager.CheckLicenseViolations();

            return BackupSchedulesService.Delete(subscriptionId, input, CurrentUserName);
        }

        [HttpPost]
        [OutputCache.InvalidateCacheOutput("GetBackupSchedules")]
        public OperationResultOut RunBackupSchedule(string subscriptionId, BackupScheduleIn input)
        {
            VConnectLicenseManager.CheckLicenseViolations();

            // The current user name is recorded as the one who ran the schedule.
            var runBy = CurrentUserName;

            return BackupSchedulesService.Run(subscriptionId, input, runBy);
        }

        [HttpPost]
        public CreateBackupScheduleOptions GetCreateBackupScheduleOptions(string subscriptionId, GetBackupCreateOptionsInput input)
        {
            // The same two checks as in the update action, in the same order, run before the
            // creation options are fetched.
            CheckConnectionTypeFeature(input.BackupConnectionType);
            VConnectLicenseManager.CheckLicenseViolations();

            return BackupSchedulesService.GetCreateBackupScheduleOptions(subscriptionId, input);
        }
    }
}
