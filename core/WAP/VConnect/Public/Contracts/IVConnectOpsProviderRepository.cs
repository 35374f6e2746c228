namespace SelbeLix.WAP.VConnect.Public.Contracts
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using SelbeLix.WAP.VConnect.Public.Contracts.Assets;
    using SelbeLix.WAP.VConnect.Public.Contracts.Discovery;
    using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
    using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
    using SelbeLix.WAP.VConnect.Api.Data;

    /// <summary>
    /// IVConnectOpsProviderRepository.
    /// </summary>
    public interface IVConnectOpsProviderRepository : IBaseRepository, IDisposable
    {
        /// <summary>
        /// Returns the total discovery jobs in the system.
        /// </summary>
        /// <returns>Returns the total number of discovery jobs in the system</returns>
        int CountDiscoveryJobs();

        /// <summary>
        /// Gets the resource configs with the given name and type.
        /// </summary>
        /// <param name="subscriptionId">Subscription id.</param>
        /// <param name="connectionId">Connection id.</param>
        /// <param name="name">Resource name.</param>
        /// <param name="type">Resource config type.</param>
        /// <returns>Matching resource configs.</returns>
        IEnumerable<IResourceConfigData> GetResourceConfigWithName(string subscriptionId, int connectionId, string name, ResourceConfigType type);

        /// <summary>
        /// Returns the total number of discovered resources for the given job
        /// </summary>
        /// <param name="jobId">Discovery job id.</param>
        /// <returns>Number of discovered resources.</returns>
        int CountDiscoveredResources(long jobId);

        /// <summary>
        /// Returns the lat discovery jobs of the given type; in desc order
        /// </summary>
        /// <param name="platformConnectionId">Platform connection id.</param>
        /// <param name="take">The number of objects to return</param>
        /// <param name="lessThanOrEqualId">Descending id value</param>
        /// <returns>Collection of discovery jobs.</returns>
        IEnumerable<IDiscoveryJobData> GetPlatformDiscoveryJobsLatest(int platformConnectionId, int take = 10, long? lessThanOrEqualId = null);

        /// <summary>
        /// Returns the lat discovery jobs of the given type; in desc order
        /// </summary>
        /// <param name="take">The number of objects to return</param>
        /// <param name="lessThanOrEqualId">Descending id value</param>
        /// <returns>Collection of discovery jobs.</returns>
        IEnumerable<IDiscoveryJobData> GetDiscoveryJobsLatest(int take = 10, long? lessThanOrEqualId = null);

        /// <summary>
        /// Returns the given single discovery job
        /// </summary>
        /// <param name="jobId">Discovery job id.</param>
        /// <returns>Discovery job.</returns>
        IDiscoveryJobData GetDiscoveryJob(long jobId);

        /// <summary>
        /// Gets the discovered resources of a given type for the given platform
        /// </summary>
        /// <param name="take">The number of objects to return</param>
        /// <param name="jobId">Discovery job id.</param>
        /// <param name="platformConnectionId">Platform connection id.</param>
        /// <param name="greaterThanOrEqualId">Ascending id value</param>
        /// <returns>Collection of Discovered Resource.</returns>
        IEnumerable<DiscoveredResourceOut> GetPlatformDiscoveredResources(int platformConnectionId, long jobId, long greaterThanOrEqualId = 0, int take = 100);

        /// <summary>
        /// Gets the most recent instances of the discovered resource
        /// </summary>
        /// <param name="lessThanOrEqualId">Descending id value</param>
        /// <param name="take">The number of objects to return</param>
        /// <returns>Collection of Discovered Resource.</returns>
        IEnumerable<DiscoveredResourceOut> GetAllDiscoveredResources(long? lessThanOrEqualId = null, int take = 100);

        /// <summary>
        /// Gets the discovered resources of a given type for the given platform
        /// </summary>
        /// <param name="jobId">Discovery job id.</param>
        /// <param name="greaterThanOrEqualId">Ascending id value</param>
        /// <param name="take">The number of objects to return</param>
        /// <returns>Collection of Discovered Resource.</returns>
        IEnumerable<DiscoveredResourceOut> GetDiscoveredResources(long jobId, long greaterThanOrEqualId = 0, int take = 100);

        /// <summary>
        /// Gets the most recent instances of the discovered resource.
        /// </summary>
        /// <param name="lessThanOrEqualId">Descending id value</param>
        /// <param name="take">The number of objects to return</param>
        /// <returns>Collection of Discovered Resource.</returns>
        IEnumerable<DiscoveredResourceOut> GetDiscoveredResourcesLatest(long? lessThanOrEqualId = null, int take = 100);

        /// <summary>
        /// Gets distinct discovered resources
        /// </summary>
        /// <param name="take">The number of objects to return</param>
        /// <param name="lessThanOrEqualId">Descending id value</param>
        /// <returns>Collection of Discovered Resource.</returns>
        IEnumerable<DiscoveredResourceOut> GetUniqueDiscoveredResources(int take = 1000, long? lessThanOrEqualId = null);

        /// <summary>
        /// Gets the discovered resources summary  of the given discovery job
        /// </summary>
        /// <param name="jobId">Discovery job id.</param>
        /// <returns>Resource types summary.</returns>
        DiscoveryResourceTypesSummary GetDiscoveredResourceTypeSummary(long jobId);

        /// <summary>
        /// TGets the most recent discovered resources summary 
        /// </summary>
        /// <returns>Resource types summary.</returns>
        DiscoveryResourceTypesSummary GetDiscoveredResourceTypeSummary();

        /// <summary>
        /// Gets number of resources discovered for each connection
        /// </summary>
        /// <returns>Resource types summary per connection.</returns>
        Dictionary<string, DiscoveryResourceTypesSummary> GetDiscoveredConnectionSummary();

        /// <summary>
        /// Creates a new discovery job
        /// </summary>
        /// <param name="data">Discovery job.</param>
        /// <returns>Added discovery job.</returns>
        IDiscoveryJobData AddDiscoveryJob(IDiscoveryJobData data);

        /// <summary>
        /// Updates the discovery job; this will update all the child discovery reousrces
        /// </summary>
        /// <param name="data">Discovery job.</param>
        void UpdateDiscoveryJob(IDiscoveryJobData data);

        /// <summary>
        /// Deletes the discovery job; this will also delete all the associated discovery resources 
        /// </summary>
        /// <param name="jobId">Discovery job id.</param>
        void DeleteDiscoveryJob(long jobId);

        /// <summary>
        /// Add a new discovery resource
        /// </summary>
        /// <param name="data">Discovered resource.</param>
        /// <returns>Added discovered resource.</returns>
        IDiscoveredResourceData AddDiscoveredResource(IDiscoveredResourceData data);

        /// <summary>
        /// Update an existing discovery resource
        /// </summary>
        /// <param name="data">Discovered resource.</param>
        void UpdateDiscoveredResource(IDiscoveredResourceData data);

        /// <summary>
        /// Delete an existing discovery resource; this will also delte all the associated discovery resources whcih
        /// are currently linked
        /// </summary>
        /// <param name="discoveredResourceId">Discovered resource id.</param>
        void DeleteDiscoveredResource(long discoveredResourceId);

        /// <summary>
        /// Retrieve the given discovered resource
        /// </summary>
        /// <param name="discoveredResourceId">Discovered resource id.</param>
        /// <returns>Discovered resource.</returns>
        IDiscoveredResourceData GetDiscoveredResource(long discoveredResourceId);

        /// <summary>
        /// Retrieves the discovered data for a given task
        /// </summary>
        /// <param name="discoveredResourceId">Discovered resource id.</param>
        /// <returns>Discovered data.</returns>
        byte[] GetDiscoveredResourceData(long discoveredResourceId);
        
        /// <summary>
        /// Retrieve the given discovered resource
        /// </summary>
        /// <param name="jobId">Discovery job id.</param>
        /// <param name="sourceUniqueId">Unique id of the resource at the source.</param> 
        /// <returns>IDiscoveredResourceData</returns>
        IDiscoveredResourceData GetDiscoveredResourceBySourceId(long jobId, string sourceUniqueId);

        /// <summary>
        /// Create a new linked resource with the exising resource; wehre the existing resource forms
        /// the parent and the new resouce is the child which is linked to its parent
        /// </summary>
        /// <param name="parentId">Parent resource id.</param>
        /// <param name="data">Linked resource.</param>
        /// <returns>Added linked resource.</returns>
        IDiscoveredResourceData AddDiscoveredLinkedResource(long parentId, IDiscoveredResourceData data);

        /// <summary>
        /// Link an existing resource as the child of an existing parent resource
        /// </summary>
        /// <param name="parentId">Parent resource id.</param>
        /// <param name="linkedResourceId">Linked resource id.</param>
        void AddDiscoveredLinkedResource(long parentId, long linkedResourceId);

        /// <summary>
        /// Read an existing linked resource
        /// </summary>
        /// <param name="parentId">Parent resource id.</param>
        /// <param name="linkedResourceId">Linked resource id.</param>
        /// <returns>Linked resource.</returns>
        IDiscoveredLinkedResourceData GetDiscoveredLinkedResource(long parentId, long linkedResourceId);

        /// <summary>
        /// Checks whether the given resources are linked
        /// </summary>
        /// <param name="parentId">Parent resource id.</param>
        /// <param name="linkedResourceId">Linked resource id.</param>
        /// <returns>True if linked, false otherwise.</returns>
        bool IsDiscoveredResourcesLinked(long parentId, long linkedResourceId);

        /// <summary>
        /// Read all the linked resources for a given discovery resource
        /// </summary>
        /// <param name="parentId">Parent resource id.</param>
        /// <param name="take">The number of objects to return</param>
        /// <param name="lessThanOrEqualId">Descending id value</param>
        /// <returns>Collection of linked resources.</returns>
        IEnumerable<IDiscoveredResourceData> GetDiscoveredLinkedResources(long parentId, int take = 10, long? lessThanOrEqualId = null);

        /// <summary>
        /// Remove a discovered linked resources
        /// </summary>
        /// <param name="parentId">Parent resource id.</param>
        /// <param name="linkedResourceId">Linked resource id.</param>
        void DeleteDiscoveredLinkedResource(long parentId, long linkedResourceId);

        /// <summary>
        /// Get all the Defined Assets
        /// </summary>
        /// <returns>Collection of assets.</returns>
        IEnumerable<IAutomationAssetData> GetAssets();

        /// <summary>
        /// Get all the Assets by type, optionally narrowed to scope and scopeId
        /// </summary>
        /// <param name="type">Asset type.</param>
        /// <param name="scope">Asset scope.</param>
        /// <param name="scopeId">Scope id.</param>
        /// <returns>Collection of assets.</returns>
        IEnumerable<IAutomationAssetData> GetAssets(AssetType type, AssetScopeType scope, string scopeId = null);

        /// <summary>
        /// Get the vsphere connection for the given connection id.
        /// </summary>
        /// <param name="connectionId">connection id.</param>
        /// <returns>Connection data.</returns>
        IVSphereConnectionData GetVSphereConnection(int connectionId);

        /// <summary>
        /// Get the connection for the given connection id.
        /// </summary>
        /// <param name="connectionId">connection id.</param>
        /// <returns>Connection data.</returns>
        IConnectionData GetPlatformConnection(int connectionId);

        /// <summary>
        /// Get the connections matching the given filter.
        /// </summary>
        /// <param name="filter">Optional filter</param>
        /// <returns>All connections.</returns>
        IEnumerable<IConnectionData> GetPlatformConnections(System.Linq.Expressions.Expression<Func<IConnectionData, bool>> filter = null);

        /// <summary>
        /// Get the connections for the given connection type.
        /// </summary>
        /// <param name="connectionType">Connection type.</param>
        /// <returns>All connections.</returns>
        IEnumerable<IConnectionData> GetPlatformConnections(ConnectionTypeEnum connectionType);

        /// <summary>
        /// Get the networks for the given connection.
        /// </summary>
        /// <param name="connectionId">Connection id.</param>
        /// <param name="connectionType">Connection type.</param>
        /// <returns>Networks Json.</returns>
        string GetConnectionNetworksJson(int connectionId, ConnectionTypeEnum connectionType);

        /// <summary>
        /// Gets the Additional config settings in a strongly typed manner
        /// </summary>
        /// <returns>IAdditionalConfigSettings</returns>
        IAdditionalConfigSettings GetAdditionalSettings();

        /// <summary>
        /// Get the user properties for annotations.
        /// </summary>
        /// <returns>list of user properties for annotations.</returns>
        List<string> GetUserPropertiesForAnnotations();

        /// <summary>
        /// Get the compute instance max cores and memory by id.
        /// </summary>
        /// <param name="computeInstanceId">compute instance id.</param>
        /// <returns>Compute Instance data.</returns>
        IComputeInstanceData GetComputeInstance(int computeInstanceId);

        /// <summary>
        /// Get the compute instance max cores and memory from a set of compute instances in the given group.
        /// </summary>
        /// <param name="cpuCores">cpuCores.</param>
        /// <param name="memoryMB">memoryMB.</param>
        /// <param name="ciGroup">the group name to search within such as Azure, CustomFlexible, or CustomFixed </param>
        /// <returns>Compute Instance data.</returns>
        IComputeInstanceData GetComputeInstance(int cpuCores, long memoryMB, string ciGroup);

        /// <summary>
        /// Get the compute instance max cores and memory by name.
        /// </summary>
        /// <param name="computeInstanceName">compute instance name.</param>
        /// <param name="ciGroup">the group name to search within such as Azure, CustomFlexible, or CustomFixed </param>
        /// <returns>Compute Instance data.</returns>
        IComputeInstanceData GetComputeInstance(string computeInstanceName, string ciGroup);

        /// <summary>
        /// Get all the compute instances.
        /// </summary>
        /// <returns>Collection of compute instances data.</returns>
        IEnumerable<IComputeInstanceData> GetComputeInstances(string computeInstanceGroup = null);

        /// <summary>
        /// Get all the compute instances.
        /// </summary>
        /// <returns>Collection of compute instances data.</returns>
        IEnumerable<IComputeInstanceData> GetComputeInstances(System.Linq.Expressions.Expression<Func<IComputeInstanceData, bool>> filter);

        /// <summary>
        /// Add a compute instance to the list of compute instances which we send to the template resolution
        /// if that user provided compute instance doesnt already exist as a fixed compute instance
        /// </summary>
        /// <param name="input">name of the custom user provided cpu and mem string; used as the name in the final list
        /// if this is the first time this given custom cpu and mem is being added.</param>
        /// <returns>A IComputeInstanceData; either a newly discovered one based on the custom cpu and mem submitted or an existing one with the requested cpu and mem</returns>
        IComputeInstanceData AddCustomComputeInstanceIfNotExists(string input);

        /// <summary>
        /// Add a compute instance to the list of compute instances which we send to the template resolution
        /// if that user provided compute instance doesnt already exist as a fixed compute instance
        /// </summary>
        /// <param name="cpuCores">the number of cpu cores requested in this compute instance.</param>
        /// <param name="memoryMB">the amount of memeory in megabyte required for this compute instance.</param>
        /// <returns>A IComputeInstanceData; either a newly discovered one based on the custom cpu and mem submitted or an existing one with the requested cpu and mem</returns>
        IComputeInstanceData AddCustomComputeInstanceIfNotExists(int cpuCores, long memoryMB);

        /// <summary>
        /// Get the subscription quota and usages by subscriptionId.
        /// </summary>
        /// <param name="subscriptionId">Id of the subscription to get usage and quota of.</param>
        /// <returns>Subscription data structure.</returns>
        ISubscriptionQuotaUsage GetSubscriptionQuotaUsageInfo(string subscriptionId);

        /// <summary>
        /// Get subscription data by id.
        /// </summary>
        /// <param name="subscriptionId">Subscription id.</param>
        /// <returns>Subscription data.</returns>
        ISubscriptionData GetSubscriptionData(string subscriptionId);

        /// <summary>
        /// Get subscription connection data for the given connection id.
        /// </summary>
        /// <param name="subscriptionId">Subscription id.</param>
        /// <param name="connectionId">connection id.</param>
        /// <param name="connectionType">connectionType.</param>
        /// <returns>Subscription connection data.</returns>
        ISubscriptionConnectionsData GetSubscriptionConnectionData(string subscriptionId, int connectionId, ConnectionTypeEnum connectionType);

        /// <summary>
        /// Get subscription connection data for the given connection id.
        /// </summary>
        /// <param name="subscriptionId">Subscription id.</param>
        /// <param name="connectionId">connection id.</param>
        /// <param name="connectionType">connectionType.</param>
        /// <returns>Subscription connection data.</returns>
        ISubscriptionConnectionsData GetSubscriptionConnectionInfo(string subscriptionId, int connectionId, ConnectionTypeEnum connectionType);

        /// <summary>
        /// Get subscription connection data for the given connection name.
        /// </summary>
        /// <param name="subscriptionId">Subscription id.</param>
        /// <param name="connectionType">connectionType.</param>
        /// <param name="connectionName">connection Name.</param>
        /// <returns>Subscription connection data.</returns>
        ISubscriptionConnectionsData GetSubscriptionConnectionInfo(string subscriptionId, ConnectionTypeEnum connectionType, string connectionName);

        /// <summary>
        /// Get all subscription connection data for the given subscription.
        /// </summary>
        /// <param name="subscriptionId">Subscription id.</param>
        /// <returns>Subscription connection data.</returns>
        IEnumerable<ISubscriptionConnectionsData> GetSubscriptionConnectionInfos(string subscriptionId);
    
        /// <summary>
        /// Get all subscription connection data for the given connection type.
        /// </summary>
        /// <param name="subscriptionId">Subscription id.</param>
        /// <param name="connectionType">connectionType.</param>
        /// <returns>Subscription connection data.</returns>
        IEnumerable<ISubscriptionConnectionsData> GetSubscriptionConnectionInfos(string subscriptionId, ConnectionTypeEnum connectionType);

        /// <summary>
        /// Gets a single VMConfigData object.
        /// </summary>
        /// <param name="subscriptionId">subscription id.</param>
        /// <param name="vmConfigDataId">vmConfigDataId.</param>
        /// <returns>VMConfigData.o</returns>
        IVMConfigData GetVMConfig(string subscriptionId, int vmConfigDataId);

        /// <summary>
        /// Get the network template.
        /// </summary>
        /// <param name="networkTemplateId">NetworkTemplate Id.</param>
        /// <returns>Resource template data.</returns>
        IResourceTemplateData GetResourceTemplateData(long networkTemplateId);

        /// <summary>
        /// Gets a single ResourceConfigData (network, firewall, loadbalancer, etc) object.
        /// </summary>
        /// <param name="resourceConfigDataId">resourceConfigDataId</param>
        /// <returns>ResourceConfigData.</returns>
        IResourceConfigData GetResourceConfig(long resourceConfigDataId);

        /// <summary>
        /// Gets a single VMConfigData object.
        /// </summary>
        /// <param name="subscriptionId">subscription id.</param>
        /// <param name="tenantResourceGroupId">tenantResourceGroupId.</param>
        /// <param name="platformConnectionId">Subscription connection id.</param>
        /// <param name="vmName">vmName.</param>
        /// <returns>VMConfigData.</returns>
        IVMConfigData GetVMConfig(string subscriptionId, long tenantResourceGroupId, long platformConnectionId, string vmName);

        /// <summary>
        /// Get all the vm configs in a creating state for a given connection type.
        /// </summary>
        /// <param name="connectionType">Type of the connection to get the vm configs for.</param>
        /// <returns>List of creating vm configs.</returns>
        IQueryable<IVMConfigData> GetVMConfigsInCreatingStatus(ConnectionTypeEnum connectionType);

        /// <summary>
        /// Checks if the vmName exists in the provided subscription.
        /// </summary>
        /// <param name="subscriptionId">subscriptionId</param>
        /// <param name="vmName">vmName</param>
        /// <returns>True if VM name exists, false otherwise.</returns>
        bool IsVmNameExists(string subscriptionId, string vmName);

        /// <summary>
        /// Gets the VMTemplate def for a given template id.
        /// </summary>
        /// <param name="templateId">template id.</param>
        /// <returns>VM template def.</returns>
        IVSphereVMTemplateDefData GetVMTemplateDef(int templateId);

        /// <summary>
        /// Gets the VMTemplate def for a given template name.
        /// </summary>
        /// <param name="templateName">template name.</param>
        /// <returns>VM template def.</returns>
        IVSphereVMTemplateDefData GetVMTemplateDef(string templateName);

        /// <summary>
        /// Gets all the VMTemplate defs.
        /// </summary>
        /// <returns>IEnumerable of VMTemplateDefData.</returns>
        IEnumerable<IVSphereVMTemplateDefData> GetVMTemplateDefs();

        /// <summary>
        /// Gets all the VMTemplate defs that are enabled based on the filter.
        /// </summary>
        /// <returns>IEnumerable of VMTemplateDefData.</returns>
        IQueryable<IVSphereVMTemplateDefData> GetVMTemplateDefs(bool isEnabled);

        /// <summary>
        /// Gets all the VMTemplate defs that are enabled based on the filter.
        /// </summary>
        /// <returns>IEnumerable of VMTemplateDefData.</returns>
        IQueryable<IVSphereVMTemplateDefData> GetVMTemplateDefs(int connectionId, bool isEnabled);

        /// <summary>
        /// Gets all the VMTemplate defs that are enabled based on the filter.
        /// </summary>
        /// <returns>IEnumerable of VMTemplateDefData.</returns>
        IQueryable<IVSphereVMTemplateDefData> GetVMTemplateDefs(ConnectionTypeEnum connectionType, int connectionId, bool isEnabled);

        /// <summary>
        /// Gets all the VM Templates based on the list of IDs provided
        /// </summary>
        /// <param name="vmTemplateIds">VM template ids.</param>
        /// <returns>IEnumerable of VMTemplateDefData.</returns>
        IEnumerable<IVSphereVMTemplateDefData> GetVMTemplateDefs(List<int> vmTemplateIds);

        /// <summary>
        /// Gets the VMTemplateParamSpec.
        /// </summary>
        /// <param name="vmTemplateId">vmTemplateId.</param>
        /// <returns>VMTemplateParamSpecData.</returns>
        IVMTemplateParamSpecData GetVMTemplateParamSpec(int vmTemplateId);

        /// <summary>
        /// Get all the vm template param specs.
        /// </summary>
        /// <returns>VM template param specs.</returns>
        IEnumerable<IVMTemplateParamSpecData> GetVMTemplatesParamSpecs();

        /// <summary>
        /// Gets the VM runtime data.
        /// </summary>
        /// <param name="vmConfigDataId">vmConfigDataId.</param>
        /// <returns>VMRuntimeData.</returns>
        IVMRuntimeData GetVMRuntimeData(int vmConfigDataId);

        /// <summary>
        /// Adds the VM runtime data.
        /// </summary>
        /// <param name="runtimeData">runtimeData.</param>
        /// <returns>VMRuntimeData.</returns>
        IVMRuntimeData AddVMRuntimeData(IVMRuntimeData runtimeData);

        /// <summary>
        /// Adds or Updates a VMRuntimeDevices Object.
        /// </summary>
        /// <param name="devicesData">VMRuntimeDevices.</param>
        void AddOrUpdateVMRuntimeDevices(IVMRuntimeDevicesData devicesData);

        /// <summary>
        /// Removes a vm runtime devices object.
        /// </summary>
        /// <param name="devicesData">Device to be removed</param>
        void RemoveVMRuntimeDevices(IVMRuntimeDevicesData devicesData);

        /// <summary>
        /// Get the VM runtime devices data.
        /// </summary>
        /// <param name="vmConfigDataId">vmConfigDataId.</param>
        /// <returns>VM runtime data.</returns>
        IEnumerable<IVMRuntimeDevicesData> GetVMRuntimeDevicesData(int vmConfigDataId);

        /// <summary>
        /// Get the raw usages for all the subscriptions, iterate thru this collection
        /// to collect the usage metrics.
        /// </summary>
        /// <returns>Collection of raw usage data.</returns>
#pragma warning disable SA1623 // Property summary documentation should match accessors
        IEnumerable<IRawUsageData> GetRawUsages();
#pragma warning restore SA1623 // Property summary documentation should match accessors

        /// <summary>
        /// Get the raw usages for all the subscriptions, iterate thru this collection
        /// to collect the usage metrics.
        /// </summary>
        /// <param name="filter">The condition used for filtering the data.</param>
        /// <returns>Collection of raw usage data.</returns>
        IEnumerable<IRawUsageData> GetRawUsages(System.Linq.Expressions.Expression<Func<IRawUsageData, bool>> filter);

        /// <summary>
        /// Get the last raw usage item for the given VM.
        /// </summary>
        /// <param name="vmConfigId">vmConfigId</param>
        /// <returns>Last raw usage data.</returns>
        IRawUsageData GetLastRawUsage(long vmConfigId);

        /// <summary>
        /// Get the raw usages counts.
        /// </summary>
        /// <param name="filter">The condition used for filtering the data.</param>
        /// <returns>Number of raw usage entries.</returns>
        int GetRawUsagesCount(System.Linq.Expressions.Expression<Func<IRawUsageData, bool>> filter);

        /// <summary>
        /// Add a new entry in rawusages.
        /// </summary>
        /// <param name="rawUsageData">rawUsageData.</param>
        void AddRawUsage(IRawUsageData rawUsageData);

        /// <summary>
        /// Get the CreateResourcePoolPerTenant setting.
        /// </summary>
        /// <returns>true if setting found true, false otherwise</returns>
        bool IsCreateResourcePoolPerTenant();

        /// <summary>
        /// Gets the Hide cpu memory input setting.
        /// </summary>
        /// <returns>true if the values need to be hided for the tenant admin.</returns>
        bool IsHideCpuAndMemoryInputFieldForTenants();

        /// <summary>
        /// Update the last operation info.
        /// </summary>
        /// <param name="vmConfig">IVMConfigData.</param>
        /// <param name="opMessage">Operation message to save.</param>
        /// <param name="stackTrace">stackTrace.</param>
        /// <param name="opTime">optional operation time</param>
        /// <param name="logLevel">Optional log level for the operation</param>
        /// <param name="server">Optional server name</param>
        void UpdateVMConfigLastOperation(IVMConfigData vmConfig, string opMessage, string stackTrace = null, DateTime? opTime = null, string logLevel = "INFO", string server = null);

        /// <summary>
        /// Get the next available ip in pool.
        /// </summary>
        /// <param name="v">VM config data.</param>
        /// <param name="ipAddressPoolName">pool name.</param>
        /// <returns>IIpAddressAssignmentInfo.</returns>
        IIpAddressAssignmentInfo GetNextAvailableIp(IVMConfigData v, string ipAddressPoolName);

        /// <summary>
        /// Get the ip address allocations.
        /// </summary>
        /// <param name="linkedVMConfigDataId">linkedVMConfigDataId.</param>
        /// <param name="isAllocated">If only fetching allocated ip addresses.</param>
        /// <param name="isReserved">If only fetching reserved ip addresses.</param>
        /// <returns>Enumerable of IpAddressAllocation.</returns>
        IEnumerable<IIpAddressAllocationData> GetIpAddressAllocations(int linkedVMConfigDataId, System.Boolean isAllocated, System.Boolean isReserved);

        /// <summary>
        /// Get all the ip pool names.
        /// </summary>
        /// <returns>IEnumerable of pool names.</returns>
        IEnumerable<string> GetIpPoolNames();

        /// <summary>
        /// Get an operation template.
        /// </summary>
        /// <param name="opId">operation id to search.</param>
        /// <returns>Operations template.</returns>
        OperationsTemplateOut GetOperationTemplate(int opId);

        /// <summary>
        /// Gets the directory with all the ops templates for this connection.
        /// </summary>
        /// <param name="connectionId">connectionId.</param>
        /// <param name="connectionType">connectionType.</param>
        /// <returns>directory path.</returns>
        string GetOperationTemplatesDir(int connectionId, ConnectionTypeEnum connectionType);

        /// <summary>
        /// Determine if the datastores need to be filtered by the real free space in the underlying the vsphere.
        /// </summary>
        /// <returns>true if needs to.</returns>
        bool IsSelectDataStoreUsingRealFreeSpace();

        /// <summary>
        /// Gets the Datastore names csv string.
        /// </summary>
        /// <param name="connectionId">connectionId.</param>
        /// <param name="connectionType">connectionType.</param>
        /// <returns>datastore csv.</returns>
        string GetVCenterConnectionDatastoresString(int connectionId, ConnectionTypeEnum connectionType);

        /// <summary>
        /// Updates the resourceconfigdata record in an error state with only the message.
        /// </summary>
        /// <param name="resourceConfigDataId">resourceConfigDataId.</param>
        /// <param name="opMessage">opMessage.</param>
        void UpdateResourceConfigOnError(int resourceConfigDataId, string opMessage);

        /// <summary>
        /// determines if the compute instances should be sync'ed from the underlying platform "in real time"
        /// Applys to VCenter (if compute instancing is enabled) and SPF currently.
        /// </summary>
        /// <returns>true if compute instances are synced in real time.</returns>
        bool IsSyncRealTimeComputeInstance();
    }
}
