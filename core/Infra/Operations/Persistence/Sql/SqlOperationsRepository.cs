/*
 * Stores and loads deployments and their operations through Entity Framework, using a context from
 * the injected factory. Each public method opens its own context and disposes it before returning,
 * so no tracked entity lives on between calls. Inserts check for an existing id, then add and
 * save. Updates load the stored row, copy the caller's fields onto it and save, using RowVersion
 * for the concurrency check. Agents claim work in steps: a NotStarted deployment becomes Started,
 * its operations are queued, and each queued operation is taken in Order and marked Executing.
 */
namespace SelbeLix.Infra.Operations.Persistence.Sql
{
    using SelbeLix.Infra.Operations.Common;
    using SelbeLix.Infra.Operations.Common.DomainModel;
    using SelbeLix.Infra.Operations.Common.OperationContracts;
    using SelbeLix.Infra.Operations.Persistence.Sql;
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Data.Entity.Core;
    using System.Data.Entity.Infrastructure;
    using System.Linq;
    using System.Linq.Expressions;

    public class SqlOperationsRepository : IOperationsRepository
    {
        /// <summary>
        /// Context factory shared by every method; each call creates and disposes a fresh context
        /// from it.
        /// </summary>
        private IOperationsDBContextFactory _factory;
        public SqlOperationsRepository(IOperationsDBContextFactory factory)
        {
            this._factory = factory;
        }
        public OperationInfo Add(IOperationData operationData)
        {
            using(var context = _factory.Create())
            {
                // Throws a plain Exception when any stored operation already has this OperationId;
                // otherwise the mapped entity is saved and returned as an OperationInfo.
                if (context.Operations.Count(op => op.OperationId == operationData.OperationId) > 0)
                {
                    throw new Exception("Operation with the same OperationId already exists: " + operationData.OperationId);
                }
                var od = context.Operations.Add(operationData.ToOperationData());
                context.SaveChanges();

                return od.ToOperationInfo();
            }
           
        }

        /// <summary>
        /// Each incoming operation is copied into a new OperationData and forced to Queued,
        /// whatever status it came with. The owning deployment is also set to Queued, and all of it
        /// is written by one SaveChanges, so a duplicate found partway through saves nothing.
        /// </summary>
        public IDeploymentData QueueDeploymentOperationsForExecution(long deploymentId, IEnumerable<IOperationData> operations)
        {
            using (var context = _factory.Create())
            {
                foreach (var operationData in operations)
                {
                    // The count runs against the database, so an operation added earlier in this
                    // loop but not yet saved is not counted.
                    if (context.Operations.Count(op => op.OperationId == operationData.OperationId) > 0)
                    {
                        throw new Exception("Operation with the same OperationId already exists: " + operationData.OperationId);
                    }
                    var operation = new OperationData(operationData);
                    operation.ExecutionStatus = OperationExecutionStatus.Queued;

                    context.Operations.Add(operation);
                }

                // Single throws when no deployment has this id, which also discards the queued
                // operations.
                var dep = context.Deployments.Single(d => d.DeploymentId == deploymentId);
                dep.Status = OperationExecutionStatus.Queued;

                context.SaveChanges();
                // Returns the tracked entity itself, not a mapped info object.
                return dep;
            }
            
        }

        /// <summary>
        /// Unlike QueueDeploymentOperationsForExecution, keeps each operation's own status through
        /// ToOperationData. One SaveChanges covers the batch, so a duplicate anywhere means none
        /// are stored.
        /// </summary>
        public void AddOperations(IEnumerable<IOperationData> operations)
        {
            using (var context = _factory.Create())
            {
                foreach(var operationData in operations)
                {
                    if (context.Operations.Count(op => op.OperationId == operationData.OperationId) > 0)
                    {
                        throw new Exception("Operation with the same OperationId already exists: " + operationData.OperationId);
                    }
                    var operation = context.Operations.Add(operationData.ToOperationData());
                }

                context.SaveChanges();
            }
        }

        public void Update(IOperationData operationData)
        {
            using (var context = _factory.Create())
            {
                // Single throws when no stored operation has this OperationId.
                OperationData od = context.Operations.Single(op => op.OperationId == operationData.OperationId);
                if (operationData.RowVersion != null)
                {
                    od.RowVersion = operationData.RowVersion;
                    // Setting the original value to the caller's RowVersion makes the save check
                    // the row against the version the caller last read. When the caller passes
                    // null, the check uses the freshly loaded version, so this write is applied
                    // over any earlier change.
                    context.Entry(od).Property("RowVersion").OriginalValue = operationData.RowVersion;
                }
                // Only these fields are copied; OperationId, DeploymentId and Order keep their
                // stored values.
                od.AssignedAgentId = operationData.AssignedAgentId;
                od.AsyncState = operationData.AsyncState;
                od.StartTime = operationData.StartTime;
                od.CompletedTime = operationData.CompletedTime;
                od.ExecutionStatus = operationData.ExecutionStatus;
                od.InputParameters = operationData.InputParameters;
                od.PercentComplete = operationData.PercentComplete;
                od.ResultException = operationData.ResultException;
                od.ResultMessage = operationData.ResultMessage;
                od.ResultData = operationData.ResultData;
                od.ResultStatus = operationData.ResultStatus;
                od.ResultTimestamp = operationData.ResultTimestamp;
                od.RetryCount = operationData.RetryCount;
                od.MaxRetryAttempts = operationData.MaxRetryAttempts;

                context.SaveChanges();
                // Hands the post-save RowVersion back to the caller so its next Update passes the
                // current version.
                operationData.RowVersion = od.RowVersion;
            }
        }

        public DeploymentInfo Add(IDeploymentData deploymentInfo)
        {
            using (var context = _factory.Create())
            {
                // Throws a plain Exception when the DeploymentId is already stored.
                if (context.Deployments.Count(op => op.DeploymentId == deploymentInfo.DeploymentId) > 0)
                {
                    throw new Exception("Deployment with the same Id already exists: " + deploymentInfo.DeploymentId);
                }
                var dep = context.Deployments.Add(deploymentInfo.ToDeploymentData());
                context.SaveChanges();

                return dep.ToDeploymentInfo();
            }
        }

        public void Update(IDeploymentData deploymentData)
        {
            using (var context = _factory.Create())
            {
                var deployment = context.Deployments.Single(op => op.DeploymentId == deploymentData.DeploymentId);
                // Descriptive fields can change only while the stored deployment is still
                // NotStarted. After it has been claimed, only the status and result fields below
                // are taken from the caller.
                if (deployment.Status == OperationExecutionStatus.NotStarted)
                {
                    deployment.DeploymentName = deploymentData.DeploymentName;
                    deployment.ResourceId = deploymentData.ResourceId;
                    deployment.ResourceName = deploymentData.ResourceName;
                    deployment.ResourceType = deploymentData.ResourceType;
                    deployment.OperationTemplateJson = deploymentData.OperationTemplateJson;
                    deployment.InputParameters = deploymentData.InputParameters;
                    deployment.OwnerEmailId = deploymentData.OwnerEmailId;
                    deployment.OwnerId = deploymentData.OwnerId;
                    deployment.CreatedOn = deploymentData.CreatedOn;
                }
                deployment.Status = deploymentData.Status;
                deployment.Message = deploymentData.Message;
                deployment.Exception = deploymentData.Exception;
                // InputParameters is assigned again here, so it is overwritten in every status,
                // not only NotStarted.
                deployment.InputParameters = deploymentData.InputParameters;
                deployment.StartTime = deploymentData.StartTime;
                deployment.CompletedTime = deploymentData.CompletedTime;
                if (deploymentData.RowVersion != null)
                {
                    deployment.RowVersion = deploymentData.RowVersion;
                    // Same RowVersion handling as the operation Update: a stale caller version
                    // makes SaveChanges fail instead of silently overwriting.
                    context.Entry(deployment).Property("RowVersion").OriginalValue = deploymentData.RowVersion;
                }

                context.SaveChanges();
                deploymentData.RowVersion = deployment.RowVersion;
            }
        }

       

        public DeploymentInfo GetDeployment(long deploymentId)
        {
            using (var context = _factory.Create())
            {
                // Single throws when the id is not found.
                var deployment = context.Deployments.Single(d => d.DeploymentId == deploymentId);
                return deployment.ToDeploymentInfo();
            }
        }

        /// <summary>
        /// An iterator, so the context is created only when the caller starts enumerating, and it
        /// is disposed when enumeration ends. ToList loads every row before the first yield.
        /// </summary>
        public IEnumerable<OperationInfo> GetDeploymentOperations(long deploymentId)
        {
            using (var context = _factory.Create())
            {
                var operations = context.Operations.Where(d => d.DeploymentId == deploymentId).ToList();

                foreach (var op in operations)
                {
                    yield return op.ToOperationInfo();
                }
            }
        }
        public OperationInfo GetOperation(long operationId)
        {
            using (var context = _factory.Create())
            {
                var op = context.Operations.Single(d => d.OperationId == operationId);
                return op.ToOperationInfo();
            }
        }

        public IEnumerable<DeploymentInfo> GetDeployments(Expression<Func<IDeploymentData, bool>> filter)
        {
            using (var context = _factory.Create())
            {
                // The filter is translated to SQL. Only the 50 highest DeploymentIds that match
                // are returned, newest first by id.
                var deployments = context.Deployments.Where(filter).OrderByDescending(d => d.DeploymentId).Take(50).ToList();

                
                foreach (var d in deployments)
                {
                    yield return d.ToDeploymentInfo();
                }
            }
        }

        /// <summary>
        /// Returns the stored entities as IDeploymentData rather than mapped info objects. Paging
        /// defaults to skip 0, take 25; for example, skip 50 with take null returns matching rows
        /// 51 to 75 in sort order.
        /// </summary>
        public IList<IDeploymentData> GetDeploymentsWithSortAndFilter(Expression<Func<IDeploymentData, bool>> filter,
            string sortProperty, int? skip, int? take)
        {
            using (var context = _factory.Create())

            {
                IQueryable<IDeploymentData> deployments = context.Deployments;
                deployments = deployments.Where(filter);
                // Sorting must come before Skip, because Entity Framework only allows Skip on an
                // ordered query. ApplySort always supplies an ordering.
                deployments = ApplySort(deployments, sortProperty);

                deployments = deployments.Skip(skip ?? 0).Take(take ?? 25);

                var res = deployments.ToList();

                return res;
            }
        }

        /// <summary>
        /// A null or empty sortProperty falls back to DeploymentId descending. Any other text is
        /// parsed by System.Linq.Dynamic.Core as an ordering expression, such as a property name
        /// optionally followed by "desc".
        /// </summary>
        private static IQueryable<IDeploymentData> ApplySort(IQueryable<IDeploymentData> query, string sortProperty)
        {
            if (string.IsNullOrEmpty(sortProperty))
            {
                return query.OrderByDescending(d => d.DeploymentId);
            }
            return System.Linq.Dynamic.Core.DynamicQueryableExtensions.OrderBy(query, sortProperty);
        }

        public void PurgeDeployments(long retentionPeriod)
        {
            using (var context = _factory.Create())
            {
                // A period of zero days disables purging.
                if (retentionPeriod == 0)
                {
                    // if Retention period is not set then ignore.
                    return;
                }

                // retentionPeriod is in days. For example, 30 removes every deployment created on
                // or before the moment 30 days before now (UTC). A negative value moves the cutoff
                // into the future.
                var fromDate = DateTime.UtcNow.AddDays(-retentionPeriod);
                var entriesToRemove = context.Deployments.Where(d => d.CreatedOn <= fromDate);
                // RemoveRange enumerates the query, so the matching rows are loaded before they
                // are marked for deletion.
                context.Deployments.RemoveRange(entriesToRemove);
                context.SaveChanges();
            }
        }

        public IEnumerable<OperationInfo> GetOperations(Expression<Func<IOperationData, bool>> filter)
        {
            using (var context = _factory.Create())
            {
                // Unlike GetDeployments, there is no row limit; all matching operations are
                // loaded.
                var deployments = context.Operations.Where(filter).ToList();

                foreach (var d in deployments)
                {
                    yield return d.ToOperationInfo();
                }
            }
        }

        public int GetDeploymentsCount(Expression<Func<IDeploymentData, bool>> filter)
        {
            using (var context = _factory.Create())
            {
                // The count runs in the database; no rows are loaded.
                var count = context.Deployments.Count(filter);
                
                return count;
            }
        }

        public int GetOperationsCount(Expression<Func<IOperationData, bool>> filter)
        {
            using (var context = _factory.Create())
            {
                var count = context.Operations.Count(filter);

                return count;
            }
        }

        public DeploymentInfo FetchDeploymentForExecution(string agentId)
        {
            using (var context = _factory.Create())
            {
                // Candidates are matched on StatusString, compared with the enum value's name
                // text. All NotStarted deployments are loaded, then tried one at a time.
                var deployments = context.Deployments.
                    Where(d => d.StatusString == OperationExecutionStatus.NotStarted.ToString()).ToList();
                foreach (var deployment in deployments)
                {

                    // A claim that loses to another agent is expected to surface here as
                    // DbUpdateConcurrencyException, through the RowVersion concurrency check. The loop then
                    // tries the next deployment, and null is returned only when every candidate
                    // was taken or none existed.
                    try
                    {
                        deployment.AssignedAgentId = agentId;
                        deployment.Status = OperationExecutionStatus.Started;
                        // Marks this deployment Started and assigned to the agent; this save is
                        // where a competing claim fails.
                        context.SaveChanges();

                        return deployment.ToDeploymentInfo();
                    }
                    catch (DbUpdateConcurrencyException)
                    {
                        // Ignore Exception. Another instance claimed the operation while we were trying to update our local instance
                        context.Entry(deployment).State = EntityState.Detached;
                    }
                }
                return null;
            }
        }

        public OperationInfo FetchNextOperationToExecute(string agentId, long deploymentId)
        {
            using (var context = _factory.Create())
            {
                // Picks the queued operation with the lowest Order in the deployment; null when
                // none is queued.
                var op = context.Operations
                    .Where(o => o.DeploymentId == deploymentId && 
                    o.ExecutionStatus == OperationExecutionStatus.Queued)
                    .OrderBy(d => d.Order)
                    .FirstOrDefault();
                if (op == null)
                {
                    return null;
                }
                try
                {
                    op.AssignedAgentId = agentId;
                    op.ExecutionStatus = OperationExecutionStatus.Executing;
                    op.StartTime = DateTime.UtcNow;
                    // RetryCount is set to 1 on every claim, whatever its previous value.
                    op.RetryCount = 1;
                    context.SaveChanges();

                    return op.ToOperationInfo();
                }
                catch (UpdateException)
                {
                    // The catch only rethrows, so any failure from SaveChanges reaches the caller
                    // unchanged.
                    throw;
                }
            }
        }

        public void RetryDeployment(long id)
        {
            using (var context = _factory.Create())
            {
                // Find looks the deployment up by primary key.
                var deployment = context.Deployments.Find(id);

                if (deployment == null)
                {
                    var errorMessage = string.Format("Couldn't find Deployment with id {0}. Please contact Administrator.", id);
                    throw new ApplicationException(errorMessage);
                }
                else if (deployment.Status == OperationExecutionStatus.Queued ||
                   deployment.Status == OperationExecutionStatus.Started ||
                   deployment.Status == OperationExecutionStatus.NotStarted ||
                   deployment.Status == OperationExecutionStatus.Executing)
                    {
                    var errorMessage = string.Format("Deployment with id {0} is currently in {1} state and cannot be retried. Please try again later.", id, deployment.Status.ToString());
                    throw new ApplicationException(errorMessage);
                }

                deployment.Status = OperationExecutionStatus.Retrying;

                // Only operations that are Faulted, Rollback, Cancelled or Skipped are reset to
                // Retrying with RetryCount 0. Others, such as Completed, keep their status.
                foreach (var operation in deployment.Operations)
                {
                    if (operation.ExecutionStatus == OperationExecutionStatus.Faulted ||
                        operation.ExecutionStatus == OperationExecutionStatus.Rollback ||
                        operation.ExecutionStatus == OperationExecutionStatus.Cancelled ||
                        operation.ExecutionStatus == OperationExecutionStatus.Skipped)
                    {
                        operation.ExecutionStatus = OperationExecutionStatus.Retrying;
                        operation.RetryCount = 0;
                    }
                }

                context.SaveChanges();
            }
        }

        public int GetDeploymentsCount(OperationExecutionStatus status)
        {
            using (var context = _factory.Create())
            {
                // Compares Status with the given value and counts in the database.
                var count = context.Deployments.Count(d => d.Status == status);

                return count;
            }
        }

        public int GetOperationsCount(long deploymentId, Func<OperationInfo, bool> filter)
        {
            using (var context = _factory.Create())
            {
                // The filter is a delegate, not an expression, so every operation of the
                // deployment is loaded and mapped, and the filter runs in memory.
                var operations = context.Operations.Where(o => o.DeploymentId == deploymentId).ToList();
                var selection = operations.Select<OperationData, OperationInfo>(SqlDataMapper.ToOperationInfo);
                return selection.Count(filter);
            }
        }

        public IEnumerable<OperationInfo> GetOperations(long deploymentId, Func<OperationInfo, bool> filter)
        {
            using (var context = _factory.Create())
            {
                var operations = context.Operations.Where(o => o.DeploymentId == deploymentId).ToList();
                var selection = operations.Select<OperationData, OperationInfo>(SqlDataMapper.ToOperationInfo);
                // The list was fully loaded before the context was disposed. The deferred Where
                // runs only over in-memory objects when the caller enumerates it.
                return selection.Where(filter);
            }
        }


        public IEnumerable<DeploymentInfo> GetAgentActiveDeploymentInfos(string agentId)
        {
            using (var context = _factory.Create())
            {
                // Active means Started, Queued, Executing or Retrying for this agent; NotStarted
                // deployments are not included.
                var deployments = context.Deployments.Where(d => (d.AssignedAgentId == agentId) &&
                (d.Status == OperationExecutionStatus.Started ||
                d.Status == OperationExecutionStatus.Queued ||
                d.Status == OperationExecutionStatus.Executing ||
                d.Status == OperationExecutionStatus.Retrying)).ToList();

                foreach (var d in deployments)
                {
                    yield return d.ToDeploymentInfo();
                }
            }
        }

        public IEnumerable<DeploymentInfo> GetAgentDeploymentsWithStatus(string agentId,
            OperationExecutionStatus status)
        {
            using (var context = _factory.Create())
            {
                // Returns the agent's deployments with exactly the given status, mapped after all
                // matching rows are loaded.
                var deployments = context.Deployments.Where(d => (d.AssignedAgentId == agentId) &&
                (d.Status == status)).ToList();

                foreach (var d in deployments)
                {
                    yield return d.ToDeploymentInfo();
                }
            }
        }

        public int GetNotCompletedOperationsCount(string agentId, long deploymentId)
        {
            using (var context = _factory.Create())
            {
                // Counts this agent's operations in the deployment whose status is not Completed,
                // Skipped, Cancelled or Faulted. Statuses such as Queued, Executing, Retrying or
                // Rollback are all counted. The casts compare the enum's numeric values.
                return context.Operations.Count(d=> d.AssignedAgentId == agentId &&
                    d.DeploymentId == deploymentId &&
                    (int)d.ExecutionStatus != (int)OperationExecutionStatus.Completed &&
                    (int)d.ExecutionStatus != (int)OperationExecutionStatus.Skipped &&
                    (int)d.ExecutionStatus != (int)OperationExecutionStatus.Cancelled &&
                    (int)d.ExecutionStatus != (int)OperationExecutionStatus.Faulted);
            }
        }
    }
}
