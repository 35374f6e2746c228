/*
 * Reads and writes discovered resources, the parent-to-child links between them, per-subscription
 * request definitions, deployment request workflows and workflow operations through Entity
 * Framework sets on this context. Nearly every write method calls SaveChanges itself, so each add,
 * update or delete is committed right away, together with anything else already pending on the
 * context. Lookups that must find one row use SingleOrDefault and throw when duplicates exist,
 * while link and operation lookups use FirstOrDefault. The search helpers apply the same ID, name,
 * type and subtype filters either to a database query or to an already projected in-memory list.
 */
using System.Data.Entity;
using System.Linq;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Api.Data.Discovery;
using System;
using System.Collections.Generic;
using SelbeLix.WAP.VConnect.Public.Contracts.Discovery;
using SelbeLix.Operations.Persistence.Sql.DataModel;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.VConnect.DataContracts.WorkFlowOperations;
using System.Data.Entity.Infrastructure;

namespace SelbeLix.WAP.VConnect.Api.DataContext
{
    using SelbeLix.Operations.Persistence.Sql;
    using SelbeLix.WAP.VConnect.Persistence.Sql;
	using SelbeLix.WAP.VConnect.Persistence.Sql.Data.Workflows;
	using SelbeLix.WAP.VConnect.Public.Contracts;

	public partial class VConnectDataContext
    {
        #region DiscoveredResources
        /// <summary>
        /// An iterator: nothing is read until the caller enumerates the result, and each
        /// enumeration walks data again. Both steps copy the same set of fields. ResourceData is
        /// not among them, so the raw bytes come only from GetDiscoveredResourceData.
        /// </summary>
        IEnumerable<DiscoveredResourceOut> Project(IEnumerable<DiscoveredResourceData> data)
        {
            var query = from r in data
                        select new
                        {
                            ConfigState = r.ConfigState,
                            DiscoveredDate = r.DiscoveredDate,
                            DiscoveryJobId = r.DiscoveryJobId,
                            Id = r.Id,
                            ManagedResourceId = r.ManagedResourceId,
                            PlatformConnectionId = r.PlatformConnectionId,
                            ResourceName = r.ResourceName,
                            ResourceType = r.ResourceType,
                            ResourceTypeString = r.ResourceTypeString,
                            RuntimeState = r.RuntimeState,
                            SourcePath = r.SourcePath,
                            SourceContainer = r.SourceContainer,
                            SourceUniqueId = r.SourceUniqueId,
                            Location = r.Location,
                            ResourceSubType = r.ResourceSubType,
                            ResourceSku = r.ResourceSku,
                            ResourceVersion = r.ResourceVersion,

                            Datacenter = r.Datacenter,
                            Cluster = r.Cluster,
                            TenantId = r.TenantId,
                            ResourceGroup = r.ResourceGroup,

                            Config1Name = r.Config1Name,
                            Config1 = r.Config1,
                            Config2Name = r.Config2Name,
                            Config2 = r.Config2,
                            Config3Name = r.Config3Name,
                            Config3 = r.Config3,
                            Config4Name = r.Config4Name,
                            Config4 = r.Config4,
                            Config5Name = r.Config5Name,
                            Config5 = r.Config5,
                            Config6Name = r.Config6Name,
                            Config6 = r.Config6,
                            Config7Name = r.Config7Name,
                            Config7 = r.Config7,
                            Config8Name = r.Config8Name,
                            Config8 = r.Config8,
                            Config9Name = r.Config9Name,
                            Config9 = r.Config9,
                            Config10Name = r.Config10Name,
                            Config10 = r.Config10,

                            PlatformConnectionType = r.PlatformConnectionType,
                            PlatformConnectionTypeString = r.PlatformConnectionTypeString,
                            DiscoveryRootResourceId = r.DiscoveryRootResourceId
                        };

            foreach (var d in query)
                yield return new DiscoveredResourceOut
                {
                    ConfigState = d.ConfigState,
                    DiscoveredDate = d.DiscoveredDate,
                    DiscoveryJobId = d.DiscoveryJobId,
                    Id = d.Id,
                    ManagedResourceId = d.ManagedResourceId,
                    PlatformConnectionId = d.PlatformConnectionId,
                    ResourceName = d.ResourceName,
                    ResourceType = d.ResourceType,
                    ResourceTypeString = d.ResourceTypeString,
                    RuntimeState = d.RuntimeState,
                    SourcePath = d.SourcePath,
                    SourceContainer = d.SourceContainer,
                    SourceUniqueId = d.SourceUniqueId,
                    Datacenter = d.Datacenter,
                    Cluster = d.Cluster,
                    Config1Name = d.Config1Name,
                    Config1 = d.Config1,
                    Config2Name = d.Config2Name,
                    Config2 = d.Config2,
                    Config3Name = d.Config3Name,
                    Config3 = d.Config3,
                    Config4Name = d.Config4Name,
                    Config4 = d.Config4,
                    Config5Name = d.Config5Name,
                    Config5 = d.Config5,
                    Config6Name = d.Config6Name,
                    Config6 = d.Config6,
                    Config7Name = d.Config7Name,
                    Config7 = d.Config7,
                    Config8Name = d.Config8Name,
                    Config8 = d.Config8,
                    Config9Name = d.Config9Name,
                    Config9 = d.Config9,
                    Config10Name = d.Config10Name,
                    Config10 = d.Config10,
                    DiscoveryRootResourceId = d.DiscoveryRootResourceId,
                    PlatformConnectionType = d.PlatformConnectionType,
                    PlatformConnectionTypeString = d.PlatformConnectionTypeString,
                    Location = d.Location,
                    ResourceGroup = d.ResourceGroup,
                    ResourceSku = d.ResourceSku,
                    ResourceVersion = d.ResourceVersion,
                    ResourceSubType = d.ResourceSubType,
                    TenantId = d.TenantId
                };
        }

        public IDiscoveredResourceData GetDiscoveredResource(long discoveredResourceId)
        {
            // Returns null when no row has the ID and throws if more than one does.
            return DiscoveredResources.SingleOrDefault(r => r.Id == discoveredResourceId);
        }

        public byte[] GetDiscoveredResourceData(long discoveredResourceId)
        {
            // Selecting only ResourceData keeps the query to that one column. The result is null
            // when the row is missing.
            return DiscoveredResources.Where(r => r.Id == discoveredResourceId).Select(r => r.ResourceData).SingleOrDefault();
        }

        public IDiscoveredResourceData GetDiscoveredResourceBySourceId(long jobId, string sourceUniqueId)
        {
            // The match is on SourceUniqueId within the given discovery job. If several rows
            // share the value, SingleOrDefault throws.
            return DiscoveredResources.SingleOrDefault(r => r.DiscoveryJobId == jobId && r.SourceUniqueId == sourceUniqueId);
        }

        /// <summary>
        /// SaveChanges runs before linking because the link is built from resource.Id, which is
        /// read only after the insert is saved. The two saves are separate, so if the link insert
        /// fails, the new resource stays stored without a parent link.
        /// </summary>
        public IDiscoveredResourceData AddDiscoveredLinkedResource(long parentId, IDiscoveredResourceData data)
        {
            var resource = DiscoveredResources.Add(new DiscoveredResourceData(data));
            SaveChanges();

            AddDiscoveredLinkedResource(parentId, resource.Id);

            return resource;
        }

        /// <summary>
        /// No existing-link check is made here. A second call with the same pair tries to add a
        /// second row, while IsDiscoveredResourcesLinked reports whether the pair already exists.
        /// </summary>
        public void AddDiscoveredLinkedResource(long parentId, long linkedResourceId)
        {
            var parentLinkedResource = new DiscoveredLinkedResourceData()
            {
                ParentId = parentId,
                LinkedResourceId = linkedResourceId
            };
            DiscoveredLinkedResources.Add(parentLinkedResource);
            SaveChanges();
        }

        public IDiscoveredLinkedResourceData GetDiscoveredLinkedResource(long parentId, long linkedResourceId)
        {
            // Uses FirstOrDefault, so duplicate links return one of them instead of throwing.
            return DiscoveredLinkedResources.FirstOrDefault(r => r.ParentId == parentId && r.LinkedResourceId == linkedResourceId);
        }

        public bool IsDiscoveredResourcesLinked(long parentId, long linkedResourceId)
        {
            return DiscoveredLinkedResources.Any(r => r.ParentId == parentId && r.LinkedResourceId == linkedResourceId);
        }

        /// <summary>
        /// Pages through links newest first by LinkedResourceId, with the bound inclusive. Example:
        /// linked IDs 10, 8, 5 and 3 with take 2 return 10 and 8. Passing 7 next returns 5 and 3,
        /// while passing 8 would return 8 again.
        /// </summary>
        public IEnumerable<IDiscoveredResourceData> GetDiscoveredLinkedResources(long parentId, int take = 50, long? lessThanOrEqualId = null)
        {
            var resourceList = new List<IDiscoveredResourceData>();
            // Include loads each LinkedResource in the same query, so the later Select does not
            // fetch them one at a time.
            var links = DiscoveredLinkedResources.Include("LinkedResource").Where(r => r.ParentId == parentId);
            if (lessThanOrEqualId.HasValue)
                links = links.Where(r => r.LinkedResourceId <= lessThanOrEqualId.Value);
            // ToList runs the ordered, limited SQL query. The Select then picks the resources from
            // the loaded links in memory.
            foreach (var resource in links.OrderByDescending(r => r.LinkedResourceId).Take(take).ToList().Select(l => l.LinkedResource))
                resourceList.Add(resource as IDiscoveredResourceData);

            return resourceList;
        }

        public void DeleteDiscoveredLinkedResource(long parentId, long linkedResourceId)
        {
            // A missing link is ignored. Only the first matching row is removed.
            var parentLinkedResource = DiscoveredLinkedResources.FirstOrDefault(l => l.ParentId == parentId && l.LinkedResourceId == linkedResourceId);
            if (parentLinkedResource != null)
            {
                DiscoveredLinkedResources.Remove(parentLinkedResource);
                SaveChanges();
            }
        }

        /// <summary>
        /// Each set filter narrows the query with AND, and all of it runs in the database once the
        /// caller enumerates. A ResourceId that is null or 0 adds no ID filter. Text filters are
        /// case-insensitive substring matches because both sides are lowered, so a filter of "web"
        /// matches "MyWebApp".
        /// </summary>
        IQueryable<DiscoveredResourceData> SearchDiscoveredResources(DiscoveredResourceQuery discoveredResourceFilter, IQueryable<DiscoveredResourceData> query)
        {
            if (discoveredResourceFilter.ResourceId.HasValue)
            {
                if (discoveredResourceFilter.ResourceId.Value != 0)
                {
                    query = query.Where(c => c.Id == discoveredResourceFilter.ResourceId);
                }
            }

            if (!String.IsNullOrEmpty(discoveredResourceFilter.ResourceName))
            {
                query = query.Where(c => c.ResourceName.ToLower().Contains(discoveredResourceFilter.ResourceName.ToLower()));
            }
            // The ResourceType filter is matched against ResourceTypeString, not the ResourceType
            // field.
            if (!String.IsNullOrEmpty(discoveredResourceFilter.ResourceType))
            {
                query = query.Where(c => c.ResourceTypeString.ToLower().Contains(discoveredResourceFilter.ResourceType.ToLower()));
            }

            if (!String.IsNullOrEmpty(discoveredResourceFilter.ResourceSubType))
            {
                query = query.Where(c => c.ResourceSubType.ToLower().Contains(discoveredResourceFilter.ResourceSubType.ToLower()));
            }

            return query;
        }

        /// <summary>
        /// Applies the same rules as SearchDiscoveredResources to an in-memory list. Each step
        /// builds a new list, so the caller's list is left as it was.
        /// </summary>
        List<DiscoveredResourceOut> SearchDiscoveredResourcesLatest(DiscoveredResourceQuery discoveredResourceFilter, List<DiscoveredResourceOut> query)
        {
            if (discoveredResourceFilter.ResourceId.HasValue)
            {
                if (discoveredResourceFilter.ResourceId.Value != 0)
                {
                    query = query.Where(c => c.Id == discoveredResourceFilter.ResourceId).ToList();
                }
            }

            if (!String.IsNullOrEmpty(discoveredResourceFilter.ResourceName))
            {
                // A null field is treated as an empty string, so that row fails any non-empty
                // filter instead of throwing.
                query = query.Where(c => (c.ResourceName == null ? "" : c.ResourceName.ToLower()).Contains(discoveredResourceFilter.ResourceName.ToLower())).ToList();
            }
            if (!String.IsNullOrEmpty(discoveredResourceFilter.ResourceType))
            {
                query = query.Where(c => (c.ResourceTypeString == null ? "" : c.ResourceTypeString.ToLower()).Contains(discoveredResourceFilter.ResourceType.ToLower())).ToList();
            }

            if (!String.IsNullOrEmpty(discoveredResourceFilter.ResourceSubType))
            {
                query = query.Where(c => (c.ResourceSubType == null ? "" : c.ResourceSubType.ToLower()).Contains(discoveredResourceFilter.ResourceSubType.ToLower())).ToList();
            }

            return query;
        }

        #endregion

        #region Workflows
		public DbSet<SubscriptionRequestDefinition> SubscriptionRequestDefinitions { get; set; }
		public DbSet<SelbeLix.Operations.Persistence.Sql.DataModel.DeploymentRequestWorkflow> DeploymentRequestWorkflows {
			get;
			set;
		}
		public DbSet<WorkFlowOperation> WorkFlowOperations { get; set; }

		/// <summary>
		/// Always inserts, without checking whether the subscription and request type pair exists.
		/// A second row for the pair would make GetSubscriptionRequestDefinition throw, whereas
		/// UpdateOrAddSubscriptionRequestDefinition keeps the pair to one row.
		/// </summary>
		public SubscriptionRequestDefinition AddSubscriptionRequestDefinition(string subscriptionId, string requestType, long requestDefId)
        {
            var subReqDef = new SubscriptionRequestDefinition
            {
                RequestType = requestType,
                RequestDefinitionId = requestDefId,
                SubscriptionId = subscriptionId
            };

            SubscriptionRequestDefinitions.Add(subReqDef);
            SaveChanges();

            return subReqDef;
        }

        /// <summary>
        /// Upserts on the subscription and request type pair. An existing row only gets its
        /// RequestDefinitionId replaced, and a missing one is inserted.
        /// </summary>
        public SubscriptionRequestDefinition UpdateOrAddSubscriptionRequestDefinition(string subscriptionId, string requestType, long requestDefId)
        {
            SubscriptionRequestDefinition requestDefinition = GetSubscriptionRequestDefinition(subscriptionId, requestType);
            if (requestDefinition != null)
            {
                requestDefinition.RequestDefinitionId = requestDefId;
            }
            else
                requestDefinition = AddSubscriptionRequestDefinition(subscriptionId, requestType, requestDefId);
            // Commits the update branch. In the add branch the row is already saved, so this call
            // writes only whatever else is pending.
            SaveChanges();
            return requestDefinition;
        }

        public IEnumerable<SubscriptionRequestDefinition> GetSubscriptionRequestDefinitions(string subscriptionId)
        {
            // ToList runs the query here, so callers get a finished list rather than a live query.
            return SubscriptionRequestDefinitions.Where(rt => rt.SubscriptionId == subscriptionId).ToList();
        }

        public SubscriptionRequestDefinition GetSubscriptionRequestDefinition(string subscriptionId, string requestType)
        {
            return SubscriptionRequestDefinitions.SingleOrDefault(rt => rt.SubscriptionId == subscriptionId && rt.RequestType == requestType);
        }

        public void DeleteSubscriptionRequestDefinition(string subscriptionId, string requestType)
        {
            // Does nothing when no definition matches.
            SubscriptionRequestDefinition definition = GetSubscriptionRequestDefinition(subscriptionId, requestType);
            if (definition != null)
            {
                SubscriptionRequestDefinitions.Remove(definition);
                SaveChanges();
            }
        }

        public DeploymentRequestWorkflow GetDeploymentRequestWorkFlow(long requestFormId)
        {
            // Expects at most one workflow per RequestFormId. Null means none exists, and
            // duplicates throw.
            return DeploymentRequestWorkflows.SingleOrDefault(rt => rt.RequestFormId == requestFormId);
        }

		public IEnumerable<WorkFlowOperation> GetWorkFlowOperations()
		{
			// Deletion is a flag: rows with IsDeleted are left out here and in the name and enum
			// lookups, but they stay in the table.
			return WorkFlowOperations.Where(x => !x.IsDeleted).ToList();
		}

		public WorkFlowOperation GetWorkFlowOperationByName(string operationName)
		{
			// Both sides are lowered, so names match regardless of case.
			return WorkFlowOperations.FirstOrDefault(x => x.OperationName.ToLower() == operationName.ToLower() && !x.IsDeleted);
		}

		public WorkFlowOperation GetWorkFlowOperationByEnum(WorkFlowOperationsEnum operation)
		{
			// Both sides are cast to int, so the stored Operation and the WorkFlowOperationsEnum
			// argument are matched by numeric value.
			return WorkFlowOperations.FirstOrDefault(x => (int)x.Operation == (int)operation && !x.IsDeleted);
		}

		public void AddWorkFlowOperations(List<WorkFlowOperation> workFlowOperations)
		{
			// The whole batch is committed by one SaveChanges call.
			WorkFlowOperations.AddRange(workFlowOperations);
			SaveChanges();
		}

		/// <summary>
		/// Matches incoming items to stored, non-deleted operations by WorkFlowOperationId. Items
		/// with no match are skipped, not inserted. Only Operation, IsUserDefinedOperation and
		/// IsEnabled are copied, plus a new UpdatedDate. Other fields such as OperationName and
		/// IsDeleted are not changed.
		/// </summary>
		public void UpdateWorkFlowOperations(List<WorkFlowOperation> workFlowOperations)
		{
			IEnumerable<WorkFlowOperation> currentWorkFlowOperations = GetWorkFlowOperations();
			// A null input list saves nothing.
			if (workFlowOperations != null && currentWorkFlowOperations != null)
			{
				foreach (WorkFlowOperation operation in workFlowOperations)
				{
					// Searches the already loaded list in memory, so each lookup adds no database
					// round trip.
					WorkFlowOperation updateOperation = currentWorkFlowOperations.FirstOrDefault(x => x.WorkFlowOperationId == operation.WorkFlowOperationId);
					if (updateOperation != null)
					{
						// These entities came from the context's own query, so setting their
						// properties is enough for SaveChanges to write them.
						updateOperation.Operation = operation.Operation;
						updateOperation.IsUserDefinedOperation = operation.IsUserDefinedOperation;
						updateOperation.IsEnabled = operation.IsEnabled;
						// The timestamp is taken in UTC.
						updateOperation.UpdatedDate = DateTime.UtcNow;
					}
				}

				// One save after the loop commits all matched updates together. It also runs when
				// nothing matched.
				SaveChanges();
			}
		}
		#endregion

	}
}
