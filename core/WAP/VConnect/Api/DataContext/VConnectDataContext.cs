/*
 * Gives Entity Framework access to quotas, queued emails, performance metrics, resource status
 * history, VM images, resource configurations and discovery jobs, and holds the string keys used
 * to name stored settings and their groups. Metric sets flow in through
 * AddResourcePerformanceMetrics, which stores each sample window not already present. Status
 * history is built by AnalyseAddResourceStatusChange. It seeds a first record when none exists and
 * then hands off to AnalyseStatusChange. That method fills gaps in the samples, orders them, and
 * records each Running/Stopped transition, closing the previous opposite-status record first. Most
 * write methods call SaveChanges per row, so later queries in the same loop see earlier inserts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure.Annotations;
using System.Data.Entity.ModelConfiguration;
using System.Linq;

using System.Web;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.ApiClient;
using SelbeLix.WAP.VConnect.Api.Data.Discovery;
using SelbeLix.WAP.VConnect.Api.Data.ResourceConfigs;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Api.Data.Quota;
using SelbeLix.WAP.VConnect.Api.Extensions;

using SelbeLix.WAP.VConnect.Persistence.Sql.Data;

using System.ComponentModel.DataAnnotations.Schema;
using SelbeLix.WAP.VConnect.Common;

using Microsoft.WindowsAzure.Management.Monitoring.ResourceProvider.DataContracts;

using SelbeLix.WAP.VConnect.ScriptExtensions;

using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Discovery;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Persistence.Sql;
namespace SelbeLix.WAP.VConnect.Api.DataContext
{
    /// <summary>
    /// The class provides the EF methods to access all the db tables
    /// </summary>
    public partial class VConnectDataContext : DbContext, IVConnectRepository, IVConnectDataContext, IVConnectOpsProviderRepository, IBaseRepository, IOperationsDBContext
    {
        #region Private members


        #endregion

        #region Settings constants declaration

        public DbSet<QuotaData> Quotas { get; set; }

        /// <summary>
        /// Returns one Id per name, in input order, with one query per name; duplicate names give
        /// duplicate ids. Every name must exist in Quotas, because FirstOrDefault yields null for
        /// an unknown name and reading Id then throws.
        /// </summary>
        public List<int> GetQuotaIds(string[] quotaNames)
        {
            var quotaIds = new List<int>();

            foreach (var quotaName in quotaNames)
            {
                quotaIds.Add(Quotas.FirstOrDefault(q => q.Name == quotaName).Id);
            }
            return quotaIds;
        }

        /// <summary>
        /// Each constant's value is the key string itself, and a value can differ from its
        /// constant's name, so look up settings through the constant rather than by retyping its
        /// name.
        /// </summary>
        public const string FinalizeVmNameScriptSetting = "FinalizeVmNameScript";
        public const string PreValidateVmNameScriptSetting = "PreValidateVmNameScript";
        
        //SettingsGroupNames
        public const string AdditionalSettingsGroupName = "AdditionalSettings";
        /// <summary>
        /// Group names under which the individual setting keys below are organised.
        /// </summary>
        public const string VersionSettingsGroupName = "VersionSettings";
        public const string MiscSettingsGroupName = "MiscSettings";
        public const string BillingSettingsGroupName = "UsageAndBilling";
        public const string RequestManagementSettingsGroupName = "RequestManagementSettings";
        public const string MailNotificationSettingsGroup = "MailNotificationSettingsGroup";
        public const string DeploymentRequestSettingsGroup = "DeploymentRequestSettingsGroup";
        public const string ServiceRequestSettingsGroup = "ServiceRequestSettingsGroup";

        //AdditionalSettings        
        public const string UsageTrackerEnabledSetting = "UsageTrackerEnabled";
        public const string UsageTrackerUrlSetting = "UsageTrackerUrl";
        public const string UsageTrackerLastUploadAttemptedTimeSetting = "UsageTrackerLastUploadAttemptedTime";
        public const string UsageTrackerUploadIntervalMinutesSetting = "UsageTrackerUploadIntervalMinutes";
        public const string BackupStatusUpdaterScheduledTaskTimeIntervalSetting = "BackupStatusUpdaterScheduledTaskTimeInterval";
        public const string IsBackupSchedulesMigratedSetting = "IsBackupSchedulesMigrated";
        public const string IsRestorePointsMigratedSetting = "IsRestorePointsMigrated";
        public const string CurrentConfiguredDBVersionSetting = "CurrentConfiguredDBVersion";
        public const string AutoRemoveNotFoundVMsSetting = "AutoRemoveNotFoundVMs";
        public const string IsAutoSyncSubscriptionAssetsSetting = "IsAutoSyncSubscriptionAssets";
        public const string IsSyncVMsOnSubFolderSetting = "IsSyncVMsOnSubFolder";
        public const string IsDisableTenantVMCreationSetting = "IsDisableTenantVMCreation";
        public const string CustomPropertiesToDisplaySetting = "CustomPropertiesToDisplay";

        public const string BillingMeterNamesSetting = "BillingMeterNames";
        public const string BillingPropertyNamesSetting = "BillingPropertyNames";

        public const string DeploymentRequestDefaultCustomParamsSetting = "DeploymentRequestDefaultCustomParams";
        public const string IsAllowCustomSizeInDeploymentRequestSetting = "IsAllowCustomSizeInDeploymentRequest";
        public const string IsAllowParallelDeploymentForDeploymentRequestSetting = "IsAllowParallelDeploymentForDeploymentRequest";
        public const string IsAllowDocumentUploadInDeploymentRequestSetting = "IsAllowDocumentUploadInDeploymentRequest";
        public const string IsAllowDocumentUploadInServiceRequestSetting = "IsAllowDocumentUploadInServiceRequest";

        public const string IsRequestManagementWorkflowsEnabledSetting = "IsRequestManagementWorkflowsEnabled";
        /// <summary>
        /// The constant name and its value differ: the stored key is "IsWorkflowOperationsEnabled".
        /// </summary>
        public const string IsRMSEnabledForWorkflowOperationsSetting = "IsWorkflowOperationsEnabled";

        public const string IsCreateResourcePoolPerTenantSetting = "IsCreateResourcePoolPerTenant";
        public const string IsDeleteVMsOnSubscriptionDeleteSetting = "IsDeleteVMsOnSubscriptionDelete";
        public const string IsHideVMNameInputFieldForTenantsSetting = "IsHideVMNameInputFieldForTenants";
        public const string IsHideCpuAndMemoryInputFieldForTenantsSetting = "IsHideCpuAndMemoryInputFieldForTenants";
        public const string IsComputeInstanceSliderEnabledSetting = "IsComputeInstanceSliderEnabled";
        public const string MemorySliderIncrementValueSetting = "MemorySliderIncrementValue";
        public const string MemorySliderMinimumValueSetting = "MemorySliderMinimumValue";
        public const string CpuCoresMaximumValueSetting = "CpuCoresMaximumValue";
        public const string MemorySliderMaximumValueSetting = "MemorySliderMaximumValue";
        public const string DefaultParamSpecNamesSetting = "DefaultParamSpecNames";
        public const string DefaultComputeInstanceSizeSelectionSetting = "DefaultComputeInstanceSizeSelection";
        
        public const string IsHideTenantResourceGroupTabSetting = "IsHideTenantResourceGroupTab";
        public const string IsHideTenantResourceTemplateTabSetting = "IsHideTenantResourceTemplateTab";
        public const string IsHideTenantDeploymentsTabSetting = "IsHideTenantDeploymentsTab";
        public const string IsAllowTenantToRetryDeploymentSetting = "IsAllowTenantToRetryDeployment";
        public const string IsAllowTenantToUpdateDeploymentParamsSetting = "IsAllowTenantToUpdateDeploymentParams";

        public const string IsUseUtcTimeZoneSetting = "IsUseUtcTimeZone";
        public const string IsUse24HrTimeFormatSetting = "IsUse24HrTimeFormat";
        public const string IsHideTenantDeploymentRequestsTabSetting = "IsHideTenantDeploymentRequestsTab";

        public const string ScriptsFolderSetting = "ScriptsFolder";

        public const string IsHideTenantNetworksTabSetting = "IsHideTenantNetworksTab";
        public const string IsBackupSettingsMigratedSetting = "IsBackupSettingsMigrated";
        public const string IsSelectDataStoreUsingRealFreeSpaceSetting = "IsSelectDataStoreUsingRealFreeSpace";
        public const string IsEnableAzureStorageClientSetting = "IsEnableAzureStorageClient";
        public const string IsAutoSuspendIdleVMSetting = "IsAutoSuspendIdleVM";
        public const string AutoSuspendIdleVMIntervalMinutesSetting = "AutoSuspendIdleVMIntervalMinutes";
        public const string AutoSuspendIdleVMCPUThresholdSetting = "AutoSuspendIdleVMCPUThreshold";
        public const string ArmTemplateScriptsFolderPathSettings = "ArmTemplateScriptsFolderPath";
        public const string StorageConnectionStringSettings = "StorageConnectionString";

        public const string IsCalculateDeploymentRequestCostEstimationEnabledSetting = "IsCalculateDeploymentRequestCostEstimationEnabled";

        public const string DurationForPersistingUsageRecords = "DurationForPersistingUsageRecords";
        public const string SupportedFileFormatsToUpload = "SupportedFileFormatsToUpload";

        public const string DeploymentRequest_MemoryUnitType = "DeploymentRequest_MemoryUnitType";
        public const string DeploymentRequest_CoreUnitDisplayName = "DeploymentRequest_CoreUnitDisplayName";
        
        public const string IsShowVMExpiryFeatureSettings = "IsShowVMExpiryFeatureSettings";
        public const string IsShowVMDecommissionFeatureSettings = "IsShowVMDecommissionFeatureSettings";

        public const string LicenseInvalidatedDateSetting = "LicenseInvalidatedDate";

        public const string ApprovalRequestsForPastDays = "ApprovalRequestsForPastDays";
        public const string AvailableLatestVersion = "AvailableLatestVersion";
        public const string SMTPHost = "SMTPHost";
        public const string SMTPPort = "SMTPPort";
        public const string SMTPIsUseSSL = "SMTPIsUseSSL";
        public const string SMTPUserId = "SMTPUserId";
        public const string SMTPPassword = "SMTPPassword";
        public const string SmeEmailIds = "SmeEmailIds";
        public const string HelpDeskEmailIds = "HelpDeskEmailIds";
        public const string IsSyncRealTimeComputeInstanceSetting = "IsSyncRealTimeComputeInstance";
        public const string VMwareVimSignedAssemblyLocation = "VMwareVimSignedAssemblyLocation";
        public const string DeploymentsTempFilesPath = "DeploymentsTempFilesPath";
        public const string UserPropertiesForAnnotationsSetting = "UserPropertiesForAnnotations";
        public const string IsVMCreationFollowWorkflow = "IsVMCreationFollowWorkflow";
        public const string AzureTemplatesTableStoreConnectionSetting = "AzureTemplatesTableStoreConnection";
        public const string AzureTemplatesTableStoreTableNameSetting = "AzureTemplatesTableStoreTableName";
        public const string AzureTemplatesTableStoreCategorySetting = "AzureTemplatesTableStoreCategory";
        public const string AzureTemplatesTableStoreSASQueryStringSetting = "AzureTemplatesTableStoreSASQueryString";
        
        /// <summary>
        /// Holds the same string as AdditionalSettingsGroupName.
        /// </summary>
        public const string protectPurpose = "AdditionalSettings";

        public const string XaaSConnectionLabel = "XaaSConnectionLabel";

        //Guacamole Settings
        public const string IsGuacamoleServerEnabled = "IsGuacamoleServerEnabled";
        public const string GuacamoleServerUrl = "GuacamoleServerUrl";
        public const string GuacamoleProperties = "GuacamoleProperties";
        public const string GuacamoleServerSecurityKey = "GuacamoleServerSecurityKey";
        public const string GuacamoleDefaultProperties = "GuacamoleDefaultProperties";
        #endregion

        #region Email

        /// <summary>
        /// Queue of outgoing emails held as rows.
        /// </summary>
        public DbSet<EmailDispatchQueueData> EmailDispatchQueue { get; set; }

        #endregion

        #region Metrics

        public DbSet<ResourcePerformanceMetricData> ResourcePerformanceMetrics { get; set; }

        public DbSet<ResourceStatusChangeData> ResourceStatusChanges { get; set; }

        /// <summary>
        /// Matches on all four fields exactly, so the DateTime values must be equal to the tick.
        /// AddMetricValue uses this to tell whether a sample window is already stored.
        /// </summary>
        public ResourcePerformanceMetricData GetResourcePerformanceMetricData(int resourceConfigId, DateTime startTime,
            DateTime endTime, string resourceMetricName)
        {
            return ResourcePerformanceMetrics.FirstOrDefault(p =>
                    p.ResourceConfigId == resourceConfigId && p.StartTime == startTime && p.EndTime == endTime &&
                    p.ResourceMetricName == resourceMetricName);
        }

        /// <summary>
        /// An empty list raises SelbeLixOpError before anything is written. Each set is then stored
        /// on its own, and every new sample is saved as it is added, so a failure partway leaves
        /// the earlier samples in the database.
        /// </summary>
        public void AddResourcePerformanceMetrics(VMConfigData vmConfig, List<ResourceMetricSet> resourceMetrics)
        {
            if (resourceMetrics.Count == 0)
            {
                throw new SelbeLixOpError(String.Format("Resource Performance Metrics is empty and cannot be added to the database"));
            }

            foreach (var resourceMetricSet in resourceMetrics)
            {
                AddMetricValue(vmConfig, resourceMetricSet);
            }
        }

        /// <summary>
        /// Each sample is stored as a window that ends at its TimeCreated and is one TimeGrain
        /// long. A window already stored under the same config, name and times is skipped without
        /// updating its value. Total is kept as a string in MetricValue.
        /// </summary>
        private void AddMetricValue(VMConfigData vmConfig, ResourceMetricSet resourceMetrics)
        {
            var resourceMetricName = resourceMetrics.DisplayName;
            var timeGrain = resourceMetrics.TimeGrain;

            foreach (var resourceMetricSample in resourceMetrics.Payload)
            {
                // Example: TimeCreated 10:05 with a TimeGrain of 5 minutes gives a window from
                // 10:00 to 10:05.
                var startTime = resourceMetricSample.TimeCreated - timeGrain;
                var endTime = resourceMetricSample.TimeCreated;

                var dbMetric = GetResourcePerformanceMetricData(vmConfig.Id, startTime,
                    endTime, resourceMetricName);

                if (dbMetric == null)
                {
                    var newMetric = new ResourcePerformanceMetricData
                    {
                        ResourceConfigId = vmConfig.Id,
                        ResourceMetricName = resourceMetricName,
                        MetricValue = resourceMetricSample.Total.ToString(),
                        StartTime = startTime,
                        EndTime = endTime
                    };

                    ResourcePerformanceMetrics.Add(newMetric);
                    // Saving per sample makes the database lookup above see this row. Without it,
                    // a repeated sample later in the same payload would be inserted a second time.
                    SaveChanges();
                }
            }
        }

        /// <summary>
        /// Exact match on config, start time and status. AddResourceStatusChange uses it to avoid
        /// inserting the same transition twice.
        /// </summary>
        public ResourceStatusChangeData GetResourceStatusChange(int resourceConfigId, DateTime startTime,
            ResourceConfigOperationStatus status)
        {
            return ResourceStatusChanges.FirstOrDefault(rc =>
                rc.ResourceConfigId == resourceConfigId && rc.StartTime == startTime &&
                rc.ResourceStatus == status);
        }

        /// <summary>
        /// Returns the record with the latest StartTime for the config, or null when it has no
        /// history.
        /// </summary>
        public ResourceStatusChangeData GetLastResourceStatusChange(int resourceConfigId)
        {
            return ResourceStatusChanges.OrderByDescending(r => r.StartTime)
                .FirstOrDefault(rc => rc.ResourceConfigId == resourceConfigId);
        }

        /// <summary>
        /// The payload must hold at least one sample. With no history, a first record is seeded
        /// from the first sample: a Total of zero or less means Stopped, anything else Running. The
        /// status now known is then passed on, so that sample does not count as a change.
        /// </summary>
        public void AnalyseAddResourceStatusChange(int resourceConfigId, ResourceMetricSet resourceMetrics)
        {
            var lastResourceStatusChange = GetLastResourceStatusChange(resourceConfigId);
            var newResourceStatusChange = new ResourceStatusChangeData();
            if (lastResourceStatusChange == null)
            {
                // This is the first sample in the payload's current order; gap filling and sorting
                // happen later, inside AnalyseStatusChange.
                var firstResourceMetricSample = resourceMetrics.Payload.First();
                newResourceStatusChange = new ResourceStatusChangeData
                {
                    ResourceConfigId = resourceConfigId,
                    ResourceConfigStatus = ResourceConfigStatusType.RunTimePower,
                    StartTime = firstResourceMetricSample.TimeCreated,
                    ResourceStatus = firstResourceMetricSample.Total <= 0
                        ? ResourceConfigOperationStatus.Stopped
                        : ResourceConfigOperationStatus.Running
                };
                ResourceStatusChanges.Add(newResourceStatusChange);
                SaveChanges();
            }

            // Chooses the seeded status when history was empty, else the status of the latest
            // stored record.
            var resourceConfigOpStatus = lastResourceStatusChange == null
                ? newResourceStatusChange.ResourceStatus
                : lastResourceStatusChange.ResourceStatus;

            AnalyseStatusChange(resourceConfigId, resourceMetrics, resourceConfigOpStatus);
        }

        /// <summary>
        /// Closes the previous record before checking for a duplicate. That closing step therefore
        /// runs even when an identical transition already exists and nothing new is inserted.
        /// </summary>
        private void AddResourceStatusChange(ResourceConfigOperationStatus status, int vmConfigId,
            DateTime startTime)
        {
            CheckAndUpdatePrevResourceStatus(status, vmConfigId, startTime);

            if (GetResourceStatusChange(vmConfigId, startTime, status) != null)
            {
                return;
            }
            var resourceStatusChange = new ResourceStatusChangeData
            {
                ResourceConfigId = vmConfigId,
                ResourceConfigStatus = ResourceConfigStatusType.RunTimePower,
                StartTime = startTime,
                ResourceStatus = status
            };
            ResourceStatusChanges.Add(resourceStatusChange);
            SaveChanges();
        }

        /// <summary>
        /// Only the opposite status is closed. Stopped maps to Running, and every other status maps
        /// to Stopped. Example: the latest record is Running from 10:00 and a Stopped transition
        /// arrives at 10:30, so the Running record gets EndTime 10:30. If the latest record already
        /// has the new status, or there is none, nothing changes.
        /// </summary>
        private void CheckAndUpdatePrevResourceStatus(ResourceConfigOperationStatus status, int vmConfigId, DateTime startTime)
        {
            var lastResourceStatusChange = GetLastResourceStatusChange(vmConfigId);

            if (lastResourceStatusChange == null)
            {
                return;
            }

            var lastStatus = status == ResourceConfigOperationStatus.Stopped
                ? ResourceConfigOperationStatus.Running
                : ResourceConfigOperationStatus.Stopped;
            if (lastResourceStatusChange.ResourceStatus == lastStatus)
            {
                lastResourceStatusChange.EndTime = startTime;
                SaveChanges();
            }
        }

        /// <summary>
        /// Walks the samples in time order and tracks the current status locally, so only changes
        /// produce records. Example: lastStatus Running with Totals 5, 0, 0, 3 at 10:00, 10:05,
        /// 10:10 and 10:15 records Stopped at 10:05 and Running at 10:15.
        /// </summary>
        public void AnalyseStatusChange(int vmConfigId, ResourceMetricSet resourceMetrics, ResourceConfigOperationStatus lastStatus)
        {
            var resourceConfigOpStatus = lastStatus;

            // The return value is not needed because the payload is changed in place. This call
            // must run before the loop so that gaps count as Stopped and the samples are in time
            // order.
            CalculateMissingPerformanceMetrics(resourceMetrics);

            foreach (var resourceMetricSample in resourceMetrics.Payload)
            {
                // A Total above zero means Running; zero or negative means Stopped.
                var status = resourceMetricSample.Total > 0
                    ? ResourceConfigOperationStatus.Running
                    : ResourceConfigOperationStatus.Stopped;

                if (resourceConfigOpStatus != status)
                {
                    AddResourceStatusChange(status, vmConfigId, resourceMetricSample.TimeCreated);
                    resourceConfigOpStatus = status;
                }
            }
        }


        /// <summary>
        /// Bounds come from the first and last samples as they currently stand, so an unordered
        /// payload can give a wrong range. An empty payload throws on First. TimeGrain must be
        /// positive for the loop to advance.
        /// </summary>
        private ResourceMetricSet CalculateMissingPerformanceMetrics(ResourceMetricSet resourceMetrics)
        {
            var minTime = resourceMetrics.Payload.First().TimeCreated;
            var maxTime = resourceMetrics.Payload.Last().TimeCreated;
            var timeGrain = resourceMetrics.TimeGrain;

            // Steps from minTime to maxTime inclusive. Example: samples at 10:00 and 10:15 with a
            // 5-minute grain get zero-valued samples added at 10:05 and 10:10.
            for (DateTime grainStartTime = minTime; grainStartTime <= maxTime; grainStartTime += timeGrain)
            {
                if (resourceMetrics.Payload.FirstOrDefault(r => r.TimeCreated == grainStartTime) == null)
                {
                    // A filler sample has all values at zero and Count 1, so AnalyseStatusChange
                    // reads it as Stopped.
                    var missingSample = new ResourceMetricSample
                    {
                        TimeCreated = grainStartTime,
                        Total = 0,
                        Maximum = 0,
                        Minimum = 0,
                        Count = 1
                    };

                    resourceMetrics.Payload.Add(missingSample);

                }
            }

            // The sorted list is materialised before Clear, then copied back. This keeps the
            // caller's Payload collection instance but in time order.
            var orderedSamples = resourceMetrics.Payload.OrderBy(r => r.TimeCreated).ToList();
            resourceMetrics.Payload.Clear();
            foreach (var orderedSample in orderedSamples)
            {
                resourceMetrics.Payload.Add(orderedSample);
            }

            return resourceMetrics;
        }

        #endregion

        #region VMImages
        public DbSet<VMImagesData> VMImages { get; set; }

        /// <summary>
        /// Rows are treated as duplicates on location, publisher, sku and version only. An image
        /// that differs just in Offer is therefore not added.
        /// </summary>
        public void AddVMImages(VMImageDetails vmImage)
        {
            if (VMImages.FirstOrDefault(i => i.Location == vmImage.Location && i.Publisher == vmImage.PublisherName
                && i.Sku == vmImage.Skus && i.Version == vmImage.Version) == null)
            {
                VMImages.Add(new VMImagesData
                {
                    Publisher = vmImage.PublisherName,
                    Offer = vmImage.Offer,
                    Sku = vmImage.Skus,
                    Version = vmImage.Version,
                    Location = vmImage.Location
                });
                SaveChanges();
            }            
        }

        /// <summary>
        /// ToList runs the query before copying. Order is copied from the row, although AddVMImages
        /// does not set it.
        /// </summary>
        public List<AzureVMImages> GetAllVMImages(string Location)
        {
            var result = new List<AzureVMImages>();
            foreach(var vmImage in VMImages.Where(i => i.Location == Location).ToList())
            {
                result.Add(new AzureVMImages
                {
                    Publisher = vmImage.Publisher,
                    Offer = vmImage.Offer,
                    Sku = vmImage.Sku,
                    Version = vmImage.Version,
                    Location = vmImage.Location,
                    Order = vmImage.Order
                });
            }

            return result;
        }

        /// <summary>
        /// Removes every image row for the location and saves. A location with no rows removes
        /// nothing.
        /// </summary>
        public void DeleteVMImages(string location)
        {
            var vmImages = VMImages.Where(i => i.Location == location).ToList();
            if(vmImages != null)
            {
                VMImages.RemoveRange(vmImages);
                SaveChanges();
            }
        }
        #endregion

        #region VConnectCore

        public DbSet<ResourceConfigData> ResourceConfigs { get; set; }

        /// <summary>
        /// Returns null when no row has that Id.
        /// </summary>
        public IResourceConfigData GetResourceConfig(long resourceConfigDataId)
        {
            return ResourceConfigs.FirstOrDefault(v => v.Id == resourceConfigDataId);
        }
        /// <summary>
        /// Returns a query that runs only when enumerated, so this context must still be alive at
        /// that point.
        /// </summary>
        public IEnumerable<IResourceConfigData> GetResourceConfigWithName(string subscriptionId, int connectionId, string name, ResourceConfigType type)
        {
            return ResourceConfigs.Where(rc => rc.SubscriptionId == subscriptionId
                                               && rc.ConnectionId == connectionId
                                               && rc.ResourceName == name
                                               && rc.ResourceType == type);
        }

        /// <summary>
        /// The row stays in the table; only its state becomes Error and its operation status
        /// Failed. The Id must exist, since a missing row leaves the variable null and the first
        /// assignment throws.
        /// </summary>
        public void UpdateResourceConfigOnError(int ResourceConfigDataId, string opMessage)
        {
            var resourceConfigDataToBeDeleted = ResourceConfigs.FirstOrDefault(rc => rc.Id == ResourceConfigDataId);

            resourceConfigDataToBeDeleted.CurrentState = ResourceConfigState.Error;
            resourceConfigDataToBeDeleted.OperationStatus = ResourceConfigOperationStatus.Failed;

            SaveChanges();
        }
        #endregion

        #region Discovery
        /// <summary>
        /// Discovery jobs together with the resources and linked resources they find.
        /// </summary>
        public DbSet<DiscoveryJobData> DiscoveryJobs { get; set; }
        public DbSet<DiscoveredResourceData> DiscoveredResources { get; set; }
        public DbSet<DiscoveredLinkedResourceData> DiscoveredLinkedResources { get; set; }

        /// <summary>
        /// Copies the incoming data into a new entity and returns the tracked instance, so values
        /// EF writes back during SaveChanges show on the returned object.
        /// </summary>
        public IDiscoveryJobData AddDiscoveryJob(IDiscoveryJobData data)
        {
            var newData = DiscoveryJobs.Add(new DiscoveryJobData(data));
            SaveChanges();
            return newData;
        }

        public void UpdateDiscoveryJob(IDiscoveryJobData data)
        {
            // Single throws unless exactly one job has this Id.
            var discoveryJobForDb = DiscoveryJobs.Single(r => r.Id == data.Id);
            discoveryJobForDb.StartDate = data.StartDate;
            discoveryJobForDb.CompletedDate = data.CompletedDate;
            // A null Messages keeps the stored text, while the other fields are overwritten even
            // with null.
            discoveryJobForDb.Messages = data.Messages ?? discoveryJobForDb.Messages;
            discoveryJobForDb.DiscoveryJobDeploymentId = data.DiscoveryJobDeploymentId;
            discoveryJobForDb.SubmittedByUser = data.SubmittedByUser;
            SaveChanges();
        }
        #endregion
    }
}
