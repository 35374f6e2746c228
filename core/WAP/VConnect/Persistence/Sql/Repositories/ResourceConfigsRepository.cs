/*
 * Queries and stores resource configuration rows through the shared repository context. The read
 * methods differ mainly in how they filter by lifecycle: some return every state, some exclude
 * Deleted, and others keep only Active rows whose operation status is Succeeded. AddResourceConfig
 * saves at once, while changes to rows returned by the getters are written only when SaveChanges
 * is called.
 */
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.VConnect.Api.Data.ResourceConfigs;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.Persistence.Sql.Repositories
{
    public class ResourceConfigsRepository
    {
        private readonly IVConnectRepository _dbContext;

        public ResourceConfigsRepository(IVConnectRepository dbContext)
        {
            _dbContext = dbContext;
        }


        /// <summary>
        /// Not limited by subscription or state, so Deleted rows of this type are included.
        /// </summary>
        public List<ResourceConfigData> GetResourceConfigs(ResourceConfigType resourceType)
        {
            return _dbContext.ResourceConfigs.Where(rc => rc.ResourceType == resourceType).ToList();
        }

        /// <summary>
        /// Excludes only Deleted rows; rows in any other state are returned whatever their
        /// operation status.
        /// </summary>
        public List<ResourceConfigData> GetResourceConfigs(string subscriptionId, ResourceConfigType resourceType)
        {
            return _dbContext.ResourceConfigs.Where(rc => rc.SubscriptionId == subscriptionId &&
                                                          rc.ResourceType == resourceType &&
                                                          rc.CurrentState != ResourceConfigState.Deleted).ToList();
        }

        /// <summary>
        /// Narrowest filter: a name is listed only when its row is Active and its operation status
        /// is Succeeded, so rows in any other state or status are left out.
        /// </summary>
        public List<string> GetResourcesName(string subscriptionId, int connectionId, ResourceConfigType resourceType)
        {
            return _dbContext.ResourceConfigs.Where(rc => rc.SubscriptionId == subscriptionId &&
                                                          rc.ConnectionId == connectionId &&
                                                          rc.ResourceType == resourceType &&
                                                          rc.CurrentState == ResourceConfigState.Active &&
                                                          rc.OperationStatus == ResourceConfigOperationStatus.Succeeded).Select
                (rc => rc.ResourceName).ToList();           
        }

        public ResourceConfigData GetResourceConfig(long resourceConfigId)
        {
            // Returns null when the Id is unknown; no state filter applies.
            return _dbContext.ResourceConfigs.FirstOrDefault(rc => rc.Id == resourceConfigId);
        }

        public ResourceConfigData GetResourceConfigByName(string resourceName, string subscriptionId, string resourceGroupName)
        {
            // Matches on name, subscription and resource group name regardless of type or state,
            // so a Deleted row can be returned. Include loads the ResourceGroup navigation on the
            // result.
            return _dbContext.ResourceConfigs.Include("ResourceGroup")
                        .FirstOrDefault(rc => rc.ResourceName == resourceName &&
                                              rc.SubscriptionId == subscriptionId &&
                                              rc.ResourceGroup.Name == resourceGroupName);
        }

        public ResourceConfigData GetCreatedResourceConfigByName(string resourceName, string subscriptionId, string resourceGroupName, ResourceConfigType type)
        {
            // Like GetResourceConfigByName, but also requires the given type and the Active state;
            // operation status is not checked.
            return _dbContext.ResourceConfigs.Include("ResourceGroup")
                        .FirstOrDefault(rc => rc.ResourceName == resourceName && rc.ResourceType == type && 
                                              rc.SubscriptionId == subscriptionId &&
                                              rc.ResourceGroup.Name == resourceGroupName && rc.CurrentState == ResourceConfigState.Active);
        }

        public List<ResourceConfigData> GetResourceConfigsBySubscriptionConnection(string subscriptionId, int connectionId)
        {
            return _dbContext.ResourceConfigs.Where(rc => rc.SubscriptionId == subscriptionId &&
                                                          rc.ConnectionId == connectionId &&
                                                          rc.CurrentState == ResourceConfigState.Active &&
                                                          rc.OperationStatus == ResourceConfigOperationStatus.Succeeded).ToList();

        }

        public ResourceConfigData AddResourceConfig(ResourceConfigData resourceConfig)
        {
            // Returns the entity handed back by the Add call, after SaveChanges has run.
            var newResourceConfig = _dbContext.ResourceConfigs.Add(resourceConfig);
            _dbContext.SaveChanges();

            return newResourceConfig;
        }

        public int SaveChanges()
        {
            return _dbContext.SaveChanges();
        }
    }
}
