/*
 * A data-access contract that extends IVConnectOpsProviderRepository. It covers connections,
 * subscriptions, app settings, compute instances, VM configurations, usage records, IP
 * allocations, agent health and resource groups. It only declares signatures, so how records are
 * stored or fetched is left to implementations. Members returning IQueryable leave further
 * filtering to the caller, while the rest return lists, enumerables or single records.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Linq;

using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using SelbeLix.WAP.VConnect.DataContracts.ResourceGroups;


namespace SelbeLix.WAP.VConnect.DataContracts
{

    public interface IVConnectRepository : IVConnectOpsProviderRepository
    {
		/// <summary>
		/// Takes an expression tree rather than a delegate, so an implementation can inspect or
		/// translate the predicate instead of only invoking it.
		/// </summary>
		IEnumerable<ConnectionBasicInfo> GetAllConnectionBasicInfos(Expression<Func<IConnectionData, bool>> filter);

        List<ConnectionBasicInfo> GetConnectionBasicInfos(string subscriptionId);

        ConnectionBasicInfo GetConnectionBasicInfo(
			string subscriptionId, int subscriptionConnectionId);

		SubscriptionConnectionInfo GetSubscriptionConnectionInfo(
			string subscriptionId, int subscriptionConnectionId);

		/// <summary>
		/// connectionType defaults to null when it is omitted, so callers may leave it out; what a
		/// null value selects is decided by the implementation.
		/// </summary>
		List<SubscriptionConnectionInfo> GetSubscriptionConnectionInfos(
			string subscriptionId, ConnectionTypeEnum? connectionType = null);

		/// <summary>
		/// Shares its name with the two-argument overload above but adds a connection type and
		/// returns ISubscriptionConnectionsData instead of SubscriptionConnectionInfo. The compiler
		/// picks between them by argument count.
		/// </summary>
		ISubscriptionConnectionsData GetSubscriptionConnectionInfo(
			string subscriptionId, int connectionId, ConnectionTypeEnum connectionType);

		void AddAppSetting(IAppSettingData setting);

		IAppSettingData GetAppSetting(string settingsGroup, string key);

        IEnumerable<AppSettingInfo> GetAppSettingsInfo(string settingsGroup);

		/// <summary>
		/// The class and new() constraints let an implementation create a fresh T. The overload
		/// below instead takes an existing object and returns a bool.
		/// </summary>
		T GetAppSettings<T>() where T : class, new();

		bool GetAppSettings<T>(object setting);

		T SaveAppSettings<T>(T settings);

		void SaveAdditionalSettings(AdditionalConfigSettings settings);

		IComputeInstanceData GetComputeInstance(int cpuCores, int memoryMB);

		IEnumerable<IComputeInstanceData> GetComputeInstances(List<int> computeInstanceIds);
		
		IComputeInstanceData AddComputeInstance(ComputeInstanceInput input);

		IVSphereConnectionData AddConnectionAndLicenseAndSave(VSphereConnectionInfo connection);

		void AddSubscription(SelbeLix.ApiClient.DataContracts.Subscription receivedSub);

		void AddUsageRecord(IUsageRecordData usageRecord);

		void AddUsageRecords(IEnumerable<IUsageRecordData> usageRecords);

		IVMConfigData AddVMConfig(
			string subscriptionId, CreateVMConfigInput input,
			SubscriptionQuotaUsage quotaUsage, string currentUser);

		IEnumerable<IVMConfigData> AddVMConfigs(string subscriptionId,
            List<CreateVMConfigInput> input, SubscriptionQuotaUsage quotaUsage, string currentUser);
		
		void CleanupSubscriptionResources(string subscriptionId);
		
		void DeleteConnection(int connectionId);
		
		void DeleteSubscription(string subscriptionId);
		
		/// <summary>
		/// IQueryable lets callers add Where, Select or paging before anything runs, so the query
		/// provider can execute the combined query.
		/// </summary>
		IQueryable<IVMConfigData> GetAllVMConfigs();
		
		/// <summary>
		/// The two GetVMConfigsWithName overloads differ only by the subscriptionId argument.
		/// </summary>
		IQueryable<IVMConfigData> GetVMConfigsWithName(
			string vmName, ConnectionTypeEnum connectionType, int connectionId);

		IQueryable<IVMConfigData> GetVMConfigsWithName(
			string vmName, string subscriptionId,
			ConnectionTypeEnum connectionType,
			int connectionId);

		int GetCurrentConfiguredDBVersion();

		IEnumerable<IVSphereConnectionData> GetVSphereConnections();

		DateTime? GetLastProcessedBillingUsageTime();
		
		SelbeLix.ApiClient.DataContracts.Subscription GetSubscription(string subscriptionId);
		
		SubscriptionQuotaUsage GetSubscriptionQuotaUsage(string subscriptionId);

		List<SelbeLix.ApiClient.DataContracts.Subscription> GetSubscriptions();
		
		SubscriptionVUserOut GetSubscriptionVUser(string subscriptionId);
		
		IResourceCommandData GetResourceCommand(int commmandId);

		/// <summary>
		/// params accepts any number of subscription ids, including none.
		/// </summary>
		IQueryable<IVMConfigData> GetVMConfigs(params string[] subscriptionIds);

		List<string> GetVMCustomPropertiesToDisplay();

		bool IsComputeInstanceSliderEnabled();
		int GetMemorySliderIncrementValue();
		int GetMemorySliderMinimumValue();

		bool IsUsageTrackerEnabled();

		bool IsDeleteVMsOnSubscriptionDelete();

		void Remove(int templateId);

		void RemoveParamSpec(int id);

		void UpdateConnection(VSphereConnectionInfo connection);

        void UpdateCurrentConfiguredDBVersion(int newDBVersion);

		void UpdateLicense(int vSphereConnectionId, LicenseInfoOut license);

		void UpdateSubscription(SelbeLix.ApiClient.DataContracts.Subscription receivedSub);

		bool UpdateSubscriptionVUserPassword(string subscriptionId, string newPassowrd);

		void UpdateUsageTrackerLastUploadAttemptedTimestamp(DateTime timestamp);

		DateTime UsageTrackerLastUploadAttemptedTimestamp();

		TimeSpan UsageTrackerUploadInterval();

		string UsageTrackerUrl();

		bool IsAutoRemoveNotFoundVMs();
		bool IsHideVMNameInputFieldForTenants();
        IEnumerable<IIpAddressAllocationData> GetIpAddressAllocations();

        IAgentHealthData GetAgentHealth(int id);
        /// <summary>
        /// Looks up agent health by the pair of agent id and machine name, instead of by the
        /// numeric id that the overload above takes.
        /// </summary>
        IAgentHealthData GetAgentHealth(string agentId, string machineName);
        IEnumerable<IAgentHealthData> GetAllAgentHealths();
	    void AddAgentHealth(IAgentHealthData ah);
	    void AddOrUpdateAgentHealth(IAgentHealthData ah);
        void DeleteAgentHealthsOfMachine(string machineName);

        List<ResourceGroupInfo> GetSubscriptionResourceGroups(string subscriptionId);
	}
}
