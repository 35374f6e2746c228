/*
 * Service methods that read, create and update resource configuration records through a repository
 * or context supplied by the caller. The read methods and two of the update methods wrap a new
 * ResourceConfigsRepository around that context for each call. AddResourceConfig builds a new
 * record in the queued configuring state and links it to a matching resource group. The update
 * methods change properties, the operation status or a state, and then save through the context
 * they were given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Api.Data.ResourceConfigs;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.ResourceConfig;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceGroups;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Newtonsoft.Json;

namespace SelbeLix.WAP.VConnect.Api.Service
{
	public class ResourceConfigsService : AbstractService
	{
		public ResourceConfigsService(bool isAdmin) : base(isAdmin) {}

		/// <summary>
		/// Each call builds a new ResourceConfigsRepository over the caller's context, so no
		/// repository is kept between calls. Filtering is done by that repository.
		/// </summary>
		public List<ResourceConfigData> GetResourceConfigsByType(ResourceConfigType resourceType, IVConnectRepository context) {
			var repo = new ResourceConfigsRepository(context);
			return repo.GetResourceConfigs(resourceType);
		}

		public ResourceConfigData GetResourceConfig(long resourceConfigId, IVConnectRepository context) {
			var repo = new ResourceConfigsRepository(context);
			return repo.GetResourceConfig(resourceConfigId);
		}

		public ResourceConfigData GetResourceConfigByName(string resourceName, string subscriptionId,string resourceGroupName, IVConnectRepository context) {
			var repo = new ResourceConfigsRepository(context);
			return repo.GetResourceConfigByName(resourceName, subscriptionId, resourceGroupName);
		}

		public ResourceConfigData GetCreatedResourceConfigByName(string resourceName, string subscriptionId, string resourceGroupName, ResourceConfigType type, IVConnectRepository context)
		{
			var repo = new ResourceConfigsRepository(context);
			return repo.GetCreatedResourceConfigByName(resourceName, subscriptionId, resourceGroupName, type);
		}

		public List<ResourceConfigData> GetResourceConfigs(string subscriptionId, ResourceConfigType resourceType, IVConnectRepository context)
		{
			var repository = new ResourceConfigsRepository(context);
			return repository.GetResourceConfigs(subscriptionId, resourceType);
		}

		public List<ResourceConfigData> GetResourceConfigByConnection(string subscriptionId, int connectionId, IVConnectRepository context)
		{
			var repository = new ResourceConfigsRepository(context);
			return repository.GetResourceConfigsBySubscriptionConnection(subscriptionId, connectionId);
		}

		public ResourceConfigData AddResourceConfig(ResourceConfigIn resourceConfigIn, IVConnectRepository context) {

            // One timestamp is taken so that CreateTime, LastConfigUpdatedTime and
            // LastOperationTime come out exactly equal on a new record.
            var now = DateTime.UtcNow;
			// A new record starts as Configuring with Created as its desired state, and its
			// operation status is Queued.
			var data = new ResourceConfigData {
				ResourceName = resourceConfigIn.ResourceName,
				ResourceType = resourceConfigIn.ResourceType,
				SubscriptionId = resourceConfigIn.SubscriptionId,
				ConnectionId = resourceConfigIn.ConnectionId,
				ConnectionType = resourceConfigIn.ConnectionType,
				CreateTime = now,
				LastConfigUpdatedTime = now,
				LastOperationTime = now,
				CurrentState = ResourceConfigState.Configuring,
				DesiredState = ResourceConfigState.Created,
				OperationStatus = ResourceConfigOperationStatus.Queued,
				UpdatedByUser = resourceConfigIn.CreatedOrUpdatedByUser,
                UITemplateId = resourceConfigIn.UITemplateId
            };

			// Find relevant resource group
			var resourceGroup = context.ResourceGroups.FirstOrDefault(rg => rg.SubscriptionId == resourceConfigIn.SubscriptionId && rg.Name == resourceConfigIn.ResourceGroupName);
			// If no group matches both the subscription id and the group name, ResourceGroup stays
			// unset and the record is still added.
			if (resourceGroup != null) {
				data.ResourceGroup = resourceGroup;
			}

			var repo = new ResourceConfigsRepository(context);
			return repo.AddResourceConfig(data);
		}

		/// <summary>
		/// Both overloads replace the whole CustomPropertiesString rather than merging into it, and
		/// stamp LastConfigUpdatedTime. They differ only in the context type that saves the change.
		/// </summary>
		public void UpdateResourceConfigProperties(ResourceConfigData data, IResourceInfo resource, IVConnectRepository context) {

			data.CustomPropertiesString = GetInputProperties(resource);
			data.LastConfigUpdatedTime = DateTime.UtcNow;
			context.SaveChanges();
		}

		public void UpdateResourceConfigProperties(IResourceConfigData data, IResourceInfo resource, IVConnectOpsProviderRepository context)
		{
			data.CustomPropertiesString = GetInputProperties(resource);
			data.LastConfigUpdatedTime = DateTime.UtcNow;
			context.SaveChanges();
		}

        private string GetInputProperties(IResourceInfo input)
        {
            // The mapping is driven by the IResourceInfo type, not by the runtime type of the
            // input, and the result's ToString() is the value that gets stored.
            return DataMapper.GetInputProperties(input, typeof(IResourceInfo)).ToString();
        }

        /// <summary>
        /// This overload sets DesiredState, while the other two set CurrentState. For an unknown id
        /// it returns null and saves nothing.
        /// </summary>
        public ResourceConfigData UpdateResourceConfigOpStatus(long resourceConfigId, ResourceConfigOperationStatus opStatus, ResourceConfigState desiredState, IVConnectRepository context) {
			
			var repo = new ResourceConfigsRepository(context);
			var data = repo.GetResourceConfig(resourceConfigId);
			if (data == null) {
				return null;
			}

			data.OperationStatus = opStatus;
			data.DesiredState = desiredState;
			repo.SaveChanges();
			return data;
		}

		public void UpdateResourceConfigOpStatus(long resourceConfigId, ResourceConfigOperationStatus opStatus, ResourceConfigState currentState, IVConnectOpsProviderRepository context)
		{
            // The lookup goes straight through the ops-provider context. A missing id returns
            // quietly without saving.
            var data = context.GetResourceConfig(resourceConfigId);
            if(data == null)
            {
                return;
            }

            data.CurrentState = currentState;
            data.OperationStatus = opStatus;
			context.SaveChanges();
		}

        /// <summary>
        /// Skips the lookup because the caller passes the record itself, and the change is
        /// persisted through the context's SaveChanges.
        /// </summary>
        public void UpdateResourceConfigOpStatus(ResourceConfigData resourceConfigData, ResourceConfigOperationStatus opStatus, ResourceConfigState currentState, IVConnectRepository context)
        {
            resourceConfigData.OperationStatus = opStatus;
            resourceConfigData.CurrentState = currentState;
            context.SaveChanges();
        }
    }
}
